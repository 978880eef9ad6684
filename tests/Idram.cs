/*
 * This harness builds the gateway the way the example host does and plays both the panel and
 * Idram. Its constructor lays override settings over a default receiving account and secret, and
 * it gives the gateway an in-memory store unless the caller passes one. PayAsync and StatusAsync
 * drive the payment side. CallAsync form-encodes a body and posts it to the callback area with
 * this object as host, so each order the gateway asks to read is collected in OrdersRead. PreCheck
 * and Confirmation build the bodies Idram would post, and their defaults match the registered
 * order.
 */
using System.Security.Cryptography;
using System.Text;
using Hostpanel.Sdk.Plugins.Endpoints;
using Hostpanel.Sdk.Plugins.Enums;
using Hostpanel.Sdk.Plugins.Host;
using Hostpanel.Sdk.Plugins.Payment;
using Hostpanel.Sdk.Plugins.Store;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging.Abstractions;
using Renrelia.Hostpanel.Plugins.Idram.Application;

namespace Renrelia.Hostpanel.Plugins.Idram.Tests;

/// <summary>The gateway as the example host builds it, and the bodies Idram posts to it.</summary>
internal sealed class Idram : IPluginHostPaymentApi
{
    public const string Account = "100000";
    public const string Secret = "s3cret";
    public const string Order = "ORDER-1";

    public readonly IdramPaymentGateway Gateway;
    public readonly List<string> OrdersRead = [];

    /// <summary>
    /// Later tuples override earlier ones and the defaults; a null Value keeps the key but makes
    /// configuration return null for it, which is how tests unset a setting.
    /// </summary>
    public Idram(IPluginStore? store = null, params (string Key, string? Value)[] settings)
    {
        var values = new Dictionary<string, string?> { ["EDP_REC_ACCOUNT"] = Account, ["SECRET_KEY"] = Secret };
        foreach (var (key, value) in settings)
            values[key] = value;
        var configuration = new ConfigurationBuilder().AddInMemoryCollection(values).Build();
        Gateway = new IdramPaymentGateway(configuration, NullLogger<IdramPaymentGateway>.Instance, store ?? new InMemoryPluginStore());
    }

    public Task RequestOrderReadAsync(string orderNumber, CancellationToken ct)
    {
        OrdersRead.Add(orderNumber);
        return Task.CompletedTask;
    }

    /// <summary>
    /// By default this registers ORDER-1 for 150000 minor units, which the form shows as "1500.00",
    /// the same amount PreCheck and Confirmation send by default.
    /// </summary>
    public Task<PaymentSession> PayAsync(string order = Order, long amountMinor = 150000, string description = "Hosting", string? language = null, string? email = null)
        => Gateway.CreatePaymentAsync(new PaymentInstruction(order, amountMinor, description, language, email), CancellationToken.None);

    public Task<GatewayPaymentStatus> StatusAsync(string order = Order) => Gateway.GetStatusAsync(order, CancellationToken.None);

    /// <summary>Posts a form-encoded body to the callback area and returns the reply body.</summary>
    public async Task<string> CallAsync(Dictionary<string, string> form)
    {
        // Keys and values are percent-escaped and joined with "&", which is the form encoding the
        // callback parser reads.
        var body = string.Join('&', form.Select(field => $"{Uri.EscapeDataString(field.Key)}={Uri.EscapeDataString(field.Value)}"));
        var reply = await Gateway.HandleAsync(new PluginCall(PluginArea.Callback, Encoding.UTF8.GetBytes(body), this), CancellationToken.None);
        // Every callback reply must be 200, so tests compare only the body, such as OK or
        // REJECTED.
        Assert.Equal(200, reply.Status);
        return Encoding.UTF8.GetString(reply.Body);
    }

    /// <summary>
    /// Each default matches the registered order, so a test changes one argument to create exactly
    /// one fault.
    /// </summary>
    public static Dictionary<string, string> PreCheck(string amount = "1500.00", string account = Account, string bill = Order) => new()
    {
        ["EDP_PRECHECK"] = "YES", ["EDP_REC_ACCOUNT"] = account, ["EDP_AMOUNT"] = amount, ["EDP_BILL_NO"] = bill,
    };

    /// <summary>A confirmation signed as Idram signs it: uppercase hex MD5 of the fields joined by colons.</summary>
    public static Dictionary<string, string> Confirmation(string transId = "T-1", string amount = "1500.00", string account = Account, string secret = Secret)
    {
        // The signed values are account, amount, secret, bill, payer account, transaction and
        // date, in that order. A different secret spoils only the checksum, while a different
        // account or amount changes the field and the signature together, so the checksum still
        // matches and only the value check can refuse it.
        string[] signed = [account, amount, secret, Order, "200000", transId, "15/12/2026"];
        return new()
        {
            ["EDP_REC_ACCOUNT"] = account, ["EDP_AMOUNT"] = amount, ["EDP_BILL_NO"] = Order, ["EDP_PAYER_ACCOUNT"] = "200000",
            ["EDP_TRANS_ID"] = transId, ["EDP_TRANS_DATE"] = "15/12/2026",
            ["EDP_CHECKSUM"] = Convert.ToHexString(MD5.HashData(Encoding.UTF8.GetBytes(string.Join(':', signed)))),
        };
    }
}
