// The example host: does the host panel's part for the Idram gateway. Settings come from KEY=value arguments,
// and the gateway is driven one command a line from standard input, only through IPaymentPlugin and IPluginEndpoints.
using System.Text;
using Hostpanel.Sdk.Plugins;
using Hostpanel.Sdk.Plugins.Endpoints;
using Hostpanel.Sdk.Plugins.Enums;
using Hostpanel.Sdk.Plugins.Host;
using Hostpanel.Sdk.Plugins.Payment;
using Hostpanel.Sdk.Plugins.Store;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging;
using Renrelia.Hostpanel.Plugins.Idram.Application;
using Renrelia.Hostpanel.Plugins.Idram.Domain;

// Settings are read from the command-line arguments only, so any setting not passed stays unset
// for the gateway.
var configuration = new ConfigurationBuilder().AddCommandLine(args).Build();
using var loggers = LoggerFactory.Create(logging => logging.AddConsole());
// The in-memory store means registered orders and recorded payments last only as long as this
// process runs.
var gateway = new IdramPaymentGateway(configuration, loggers.CreateLogger<IdramPaymentGateway>(), new InMemoryPluginStore());
IPaymentPlugin payments = gateway;
IPluginEndpoints endpoints = gateway;
// ExampleHost goes into every PluginCall as the host side, so when a callback confirms a payment
// the order read it asks for is printed here.
var host = new ExampleHost(payments);

// The loop ends when standard input closes, because ReadLine then returns null and the property
// pattern no longer matches.
while (Console.ReadLine() is { } line)
{
    // Splitting on single spaces means an empty line gives one empty word, which the first case
    // skips, and doubled spaces give empty words.
    var words = line.Split(' ');
    try
    {
        // A missing word throws IndexOutOfRangeException and a bad number throws FormatException;
        // both reach the catch below, and the loop goes on to the next line.
        switch (words[0])
        {
            case "":
                break;
            case "pay":
                // Words are order, amount in minor units, language, email, then the rest of the
                // line as description; "-" leaves language or email null. For example "pay ORDER-1
                // 150000 en - Hosting plan" gives language "en", no email and description "Hosting
                // plan".
                var instruction = new PaymentInstruction(words[1], long.Parse(words[2]), string.Join(' ', words[5..]), Given(words[3]), Given(words[4]));
                var session = await payments.CreatePaymentAsync(instruction, CancellationToken.None);
                Console.WriteLine($"session {session.SessionId}, form to {session.Form.Action}");
                foreach (var field in session.Form.Fields)
                    Console.WriteLine($"  {field.Key}={field.Value}");
                // The link carries the same fields as a query string on the form's action, which
                // is the same data as the posted form.
                Console.WriteLine("link " + new IdramRedirectForm(session.Form.Action, session.Form.Fields).ToQueryUrl());
                break;
            case "call":
                // The area name is parsed case-insensitively, and the third word, or an empty body
                // when it is absent, is the UTF-8 body, so the body must contain no spaces, as in
                // "call callback EDP_PRECHECK=YES&EDP_BILL_NO=ORDER-1".
                var call = new PluginCall(Enum.Parse<PluginArea>(words[1], ignoreCase: true), Encoding.UTF8.GetBytes(words.ElementAtOrDefault(2) ?? ""), host);
                var reply = await endpoints.HandleAsync(call, CancellationToken.None);
                Console.WriteLine($"{reply.Status} {reply.ContentType}: {Encoding.UTF8.GetString(reply.Body)}");
                break;
            case "status":
                Console.WriteLine(ExampleHost.Describe(await payments.GetStatusAsync(words[1], CancellationToken.None)));
                break;
            case "refund":
                // The gateway refuses refunds with NotSupportedException, so this command always
                // ends in the error line below.
                Console.WriteLine(await payments.RefundAsync(new RefundInstruction(words[1], long.Parse(words[2])), CancellationToken.None));
                break;
            default:
                Console.WriteLine("commands: pay, call, status, refund");
                break;
        }
    }
    catch (Exception ex)
    {
        Console.WriteLine("error: " + ex.Message);
    }
}

static string? Given(string word) => word == "-" ? null : word;

/// <summary>The host's side of a call: reads the order a confirmed payment names, as a panel would.</summary>
internal sealed class ExampleHost(IPaymentPlugin payments) : IPluginHostPaymentApi
{
    /// <summary>
    /// The gateway calls this through the PluginCall host, and it reads the status back through the
    /// same payments plugin that handled the callback.
    /// </summary>
    public async Task RequestOrderReadAsync(string orderNumber, CancellationToken ct)
        => Console.WriteLine($"host reads order {orderNumber}: {Describe(await payments.GetStatusAsync(orderNumber, ct))}");

    /// <summary>
    /// A null transaction or amount shows as "-" and a null currency as nothing, and TrimEnd
    /// removes the trailing space this leaves, giving for example "Unpaid, transaction -, raw
    /// status unknown, amount -".
    /// </summary>
    public static string Describe(GatewayPaymentStatus status)
        => $"{status.State}, transaction {status.TransactionId ?? "-"}, raw status {status.RawStatus}, amount {status.AmountMinor?.ToString() ?? "-"} {status.Currency ?? ""}".TrimEnd();
}
