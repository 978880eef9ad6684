using System.Text;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging;
using Hostpanel.Sdk.Base;
using Hostpanel.Sdk.Plugins;
using Hostpanel.Sdk.Plugins.Endpoints;
using Hostpanel.Sdk.Plugins.Enums;
using Hostpanel.Sdk.Plugins.Host;
using Hostpanel.Sdk.Plugins.Payment;
using Hostpanel.Sdk.Plugins.Store;

namespace Renrelia.Hostpanel.Plugins.Idram.Application;

using Renrelia.Hostpanel.Plugins.Idram.Application.Interfaces;
using Renrelia.Hostpanel.Plugins.Idram.Domain;
using Renrelia.Hostpanel.Plugins.Idram.Domain.Enums;
using Renrelia.Hostpanel.Plugins.Idram.Infrastructure.Configuration;
using Renrelia.Hostpanel.Plugins.Idram.Infrastructure.Storage;

/// <summary>
/// The Idram redirect gateway (Armenia): the host builds a one-shot EBPayment form aimed at Idram's payment page,
/// the payer pays at Idram, and Idram calls the plugin back to pre-check and then confirm the order.
/// </summary>
public sealed class IdramPaymentGateway : PaymentGatewayBase, IPaymentPlugin, IPluginEndpoints
{
    /// <summary>Gateway identifier, unchanged on reinstall so orders stay bound to the gateway.</summary>
    public const string PluginId = "idram";

    /// <summary>Idram's ISO 4217 numeric code for the Armenian Dram, the only currency the gateway bills in.</summary>
    public const string ArmenianDram = "051";

    /// <summary>Longest order number the payment form may carry, per Idram's field limit.</summary>
    private const int MaxBillNoLength = 64;

    /// <summary>Longest order description the payment form may carry, per Idram's field limit.</summary>
    private const int MaxDescriptionLength = 255;

    private readonly ILogger<IdramPaymentGateway> _logger;
    private readonly IIdramOrderBook _orders;
    private readonly IIdramPaidLedger _ledger;

    /// <summary>Initializes the gateway over its configuration and a shared plugin store.</summary>
    /// <param name="configuration">The effective host configuration (plugin defaults plus the host overrides).</param>
    /// <param name="logger">Diagnostic logger for Idram-specific failures.</param>
    /// <param name="store">Key/value persistence the registered-order book and the paid ledger share.</param>
    public IdramPaymentGateway(IConfiguration configuration, ILogger<IdramPaymentGateway> logger, IPluginStore store)
        : base(PluginId, configuration, logger)
    {
        ArgumentNullException.ThrowIfNull(store);
        _logger = logger;
        _orders = new IdramOrderBook(store);
        _ledger = new IdramPaidLedger(store);
    }

    /// <summary>Idram bills in the Armenian Dram, Idram's numeric code carried in the payment form's <c>EDP_AMOUNT</c>.</summary>
    public string CurrencyCode => ArmenianDram;

    /// <summary>
    /// Registers a one-shot EBPayment form for an order, presenting it without any network call. The order is
    /// registered first, so the pre-check the payer's own submit triggers sees the amount the host charged.
    /// </summary>
    /// <param name="instruction">The order to present.</param>
    /// <param name="ct">Cancels the operation.</param>
    /// <returns>The session carrying the auto-submitting payment form.</returns>
    /// <exception cref="System.ArgumentNullException"><paramref name="instruction"/> is <see langword="null"/>.</exception>
    /// <exception cref="System.ArgumentException"><paramref name="instruction"/> carries no order number.</exception>
    /// <exception cref="System.InvalidOperationException">The order is already paid, or the plugin configuration is invalid.</exception>
    /// <exception cref="System.Threading.Tasks.TaskCanceledException">The operation was cancelled.</exception>
    public async Task<PaymentSession> CreatePaymentAsync(PaymentInstruction instruction, CancellationToken ct)
    {
        ArgumentNullException.ThrowIfNull(instruction);
        // The form is built before any store access, so a blank or over-long order number, a
        // missing account or a refused payment URL throws before anything is read or registered.
        var form = BuildFormPost(instruction);

        // A paid bill is refused before registering, so no new form is presented for an order the
        // ledger has already confirmed.
        if (await _ledger.FindAsync(instruction.OrderNumber, ct) is not null)
        {
            throw new InvalidOperationException($"Idram order '{instruction.OrderNumber}' is already paid.");
        }
        // Registered before the payer can reach Idram, so a pre-check arriving at any moment finds the amount the
        // host charged; re-presenting an order simply restates the authoritative amount.
        await _orders.RegisterAsync(instruction.OrderNumber, instruction.AmountMinor, ct);

        // The session id is the bill number itself, which is what GetStatusAsync later receives as
        // the gateway order id.
        return new PaymentSession(instruction.OrderNumber, form.Action, form);
    }

    /// <summary>
    /// The one-shot EBPayment form for an order: the merchant's account, the amount in Idram's wire format, the
    /// order number, the description, and the checkout language, posted to Idram's payment endpoint so the payer
    /// is handed straight to Idram to choose their payment method.
    /// </summary>
    /// <param name="instruction">The order being presented.</param>
    /// <returns>The form the host renders so the payer is handed to Idram.</returns>
    /// <exception cref="System.ArgumentNullException"><paramref name="instruction"/> is <see langword="null"/>.</exception>
    /// <exception cref="System.ArgumentException"><paramref name="instruction"/> carries no order number, or an over-long one.</exception>
    /// <exception cref="System.InvalidOperationException">The plugin configuration leaves Idram without an account or an invalid payment URL.</exception>
    internal PaymentFormPost BuildFormPost(PaymentInstruction instruction)
    {
        ArgumentNullException.ThrowIfNull(instruction);
        ArgumentException.ThrowIfNullOrWhiteSpace(instruction.OrderNumber);
        // Length is counted in UTF-16 characters, so a 64-character order number passes and a
        // 65-character one is refused.
        if (instruction.OrderNumber.Length > MaxBillNoLength)
        {
            throw new ArgumentException($"The order number is longer than {MaxBillNoLength} characters.", nameof(instruction));
        }

        var recAccount = Require(IdramConfigKeys.RecAccount);
        // Precedence is the payer's ISO language, then the admin wire code, then Armenian; each
        // lookup that yields null falls through to the next.
        var language = IdramLanguageCodes.FromIso(instruction.Language)
            ?? IdramLanguageCodes.FromWire(GetConfig(IdramConfigKeys.Language)) ?? IdramLanguage.Armenian;

        var fields = new List<KeyValuePair<string, string>>
        {
            new(IdramFormFields.Language, IdramLanguageCodes.ToWire(language)),
            new(IdramFormFields.RecAccount, recAccount),
            new(IdramFormFields.Description, CleanDescription(instruction.Description, instruction.OrderNumber)),
            new(IdramFormFields.Amount, IdramAmount.ToWire(instruction.AmountMinor, ArmenianDram)),
            new(IdramFormFields.BillNo, instruction.OrderNumber),
        };
        // The email field is optional and is left out entirely when cleaning yields null, rather
        // than posted empty.
        if (IdramPayerEmail.Clean(instruction.PayerEmail) is { } email)
        {
            fields.Add(new(IdramFormFields.Email, email));
        }

        return new PaymentFormPost(ResolvePaymentUrl(), fields);
    }

    /// <summary>
    /// Handles one Idram callback: transport resolution lives here, the checksums, the pre-check and the
    /// confirmation — including the paid-exactly-once ledger — in <see cref="IdramCallbackProcessor"/>. Every
    /// undecodable, unverifiable or contradictory request is answered <c>REJECTED</c>, and the reason is logged
    /// rather than returned.
    /// </summary>
    /// <param name="call">The request, with the raw POSTed form as its body.</param>
    /// <param name="ct">Cancels the operation.</param>
    /// <returns>The plain-text body and status Idram reads as that verdict.</returns>
    /// <exception cref="System.ArgumentNullException"><paramref name="call"/> is <see langword="null"/>.</exception>
    /// <exception cref="System.OperationCanceledException">The operation was cancelled.</exception>
    public async Task<PluginReply> HandleAsync(PluginCall call, CancellationToken ct)
    {
        ArgumentNullException.ThrowIfNull(call);
        // Only the callback area is answered; any other area gets a 403 problem rather than
        // Idram's REJECTED body.
        if (call.Area != PluginArea.Callback)
        {
            return PluginReply.Problem(403, "idram_callback_only", null);
        }

        var form = IdramFormBody.Parse(call.Body.Span);
        var result = await HandleCallbackAsync(form, ct);

        // A confirmed payment names an order the host should read, so its pending order carries it. The request
        // is advisory, so a failure here is logged and swallowed — it must never turn Idram's reply into a decline.
        if (result is { Verdict: IdramCallbackVerdict.PaymentConfirmed, BillNo: { } billNo })
        {
            await RequestOrderReadAsync(call.Host, billNo, ct);
        }
        // The status is always 200; the verdict travels only in the body, which Idram reads as OK
        // or REJECTED.
        return PluginReply.Raw(200, Encoding.UTF8.GetBytes(result.ResponseBody), "text/plain; charset=utf-8");
    }

    /// <summary>
    /// Asks the host to read a freshly confirmed Idram order into its pending-order table, through the read-only
    /// payment capability. A host without that capability — or one whose request fails — leaves the confirmation
    /// reply exactly as it decided it.
    /// </summary>
    /// <param name="host">The host capability exchange.</param>
    /// <param name="billNo">The Idram bill number the host is asked to read, which is the host's order number.</param>
    /// <param name="ct">Cancels the operation.</param>
    private async Task RequestOrderReadAsync(IPluginHostApi host, string billNo, CancellationToken ct)
    {
        if (host is not IPluginHostPaymentApi payment)
        {
            return;
        }
        try
        {
            await payment.RequestOrderReadAsync(billNo, ct);
        }
        catch (Exception ex) when (ex is not OperationCanceledException)
        {
            _logger.LogWarning(ex, "Idram order read request failed for a confirmed payment; the host will read it on its own schedule.");
        }
    }

    /// <summary>
    /// Decides one already-decoded Idram callback form against this installation's stored credential: the
    /// routine sits between the transport — which resolves the call and reads the raw POSTed form — and the
    /// reply, staying independently testable. The fields, the checksums, the pre-check and the confirmation
    /// are <see cref="IdramCallbackProcessor"/>'s.
    /// </summary>
    /// <param name="form">The parsed <c>application/x-www-form-urlencoded</c> form Idram posted.</param>
    /// <param name="ct">Cancels the operation.</param>
    /// <returns>The verdict, with the body and status Idram reads as it.</returns>
    /// <exception cref="System.ArgumentNullException"><paramref name="form"/> is <see langword="null"/>.</exception>
    /// <exception cref="System.OperationCanceledException">The operation was cancelled.</exception>
    internal async Task<IdramCallbackResult> HandleCallbackAsync(IReadOnlyDictionary<string, string> form, CancellationToken ct)
    {
        ArgumentNullException.ThrowIfNull(form);
        // Settings are read directly rather than through Require, so a missing account or secret
        // yields a REJECTED reply instead of an exception.
        var recAccount = GetConfig(IdramConfigKeys.RecAccount);
        var secretKey = GetConfig(IdramConfigKeys.SecretKey);
        if (string.IsNullOrWhiteSpace(recAccount) || string.IsNullOrWhiteSpace(secretKey))
        {
            // Only the key names are logged, never their values, so the secret stays out of the
            // log.
            _logger.LogError("Idram callback refused: {Key} and {Secret} settings are not both configured.", IdramConfigKeys.RecAccount, IdramConfigKeys.SecretKey);
            return IdramCallbackResult.Reject("plugin is not configured");
        }

        // A processor is built per call from the current settings, so a changed account or secret
        // applies from the next callback.
        var processor = new IdramCallbackProcessor(_orders, _ledger, recAccount, secretKey);
        var result = await processor.ProcessAsync(form, ct);
        if (result.Verdict == IdramCallbackVerdict.Rejected)
        {
            // The reason stays in the log; Idram only ever sees the REJECTED body.
            _logger.LogWarning("Idram callback refused: {Reason}.", result.Reason);
        }
        return result;
    }

    /// <summary>
    /// This installation's record of an order: paid once the confirmation has completed, registered when only the
    /// host presented it, otherwise unknown — never naming a saved method, since Idram stores none.
    /// </summary>
    /// <param name="gatewayOrderId">The Idram bill number.</param>
    /// <param name="ct">Cancels the operation.</param>
    /// <returns>The current status.</returns>
    /// <exception cref="System.ArgumentException"><paramref name="gatewayOrderId"/> is empty.</exception>
    /// <exception cref="System.OperationCanceledException">The operation was cancelled.</exception>
    public async Task<GatewayPaymentStatus> GetStatusAsync(string gatewayOrderId, CancellationToken ct)
    {
        ArgumentException.ThrowIfNullOrWhiteSpace(gatewayOrderId);
        // The ledger is consulted first, so a bill present in both stores reports Paid, with its
        // transaction id and the amount recorded at confirmation.
        var paid = await _ledger.FindAsync(gatewayOrderId, ct);
        if (paid is not null)
        {
            return new GatewayPaymentStatus(GatewayPaymentState.Paid, paid.TransactionId, IdramRawStatus.Paid, paid.AmountMinor, ArmenianDram, null);
        }
        var registered = await _orders.FindAsync(gatewayOrderId, ct);
        // An unpaid bill carries no transaction or amount; the raw status only tells whether this
        // installation ever presented it.
        return new GatewayPaymentStatus(GatewayPaymentState.Unpaid, null, registered is null ? IdramRawStatus.Unknown : IdramRawStatus.Registered);
    }

    /// <summary>
    /// Idram's merchant API has no refund operation: a call is refused with an explanation rather than forged into
    /// a refund that never reached the gateway. Refund the payer in the Idram merchant cabinet or by asking Idram
    /// support.
    /// </summary>
    /// <param name="instruction">The refund being requested.</param>
    /// <param name="ct">Cancels the operation.</param>
    /// <returns>Never returns normally: the operation is not supported.</returns>
    /// <exception cref="System.ArgumentNullException"><paramref name="instruction"/> is <see langword="null"/>.</exception>
    /// <exception cref="System.NotSupportedException">Always: Idram offers no refund over its API.</exception>
    public Task<string> RefundAsync(RefundInstruction instruction, CancellationToken ct)
    {
        ArgumentNullException.ThrowIfNull(instruction);
        _ = ct;
        throw new NotSupportedException("Idram's merchant API has no refund operation. Refund the payer in the Idram merchant cabinet or through Idram support.");
    }

    /// <summary>
    /// A required admin setting, failing with a readable reason rather than producing a broken redirect. The
    /// callback reads its settings directly and rejects the request instead of throwing when they are missing.
    /// </summary>
    /// <param name="key">The managed key.</param>
    /// <returns>The setting value.</returns>
    private string Require(string key)
    {
        var value = GetConfig(key);
        if (!string.IsNullOrWhiteSpace(value))
        {
            return value;
        }
        // The message names the key, never its value.
        throw new InvalidOperationException("Idram: '" + key + "' setting is required.");
    }

    /// <summary>
    /// Idram's payment address from the admin setting, or the default when the setting is blank. A value that is
    /// not an absolute <c>https</c> address on an Idram host is refused rather than POSTed toward whatever it names.
    /// </summary>
    /// <returns>The endpoint the auto-submitting form is built toward.</returns>
    /// <exception cref="System.InvalidOperationException">The setting is anything other than an absolute <c>https</c> address on an Idram host.</exception>
    private string ResolvePaymentUrl()
    {
        // Trimming makes a whitespace-only setting count as unset, so it falls back to the default
        // endpoint.
        var configured = GetConfig(IdramConfigKeys.PaymentUrl)?.Trim();
        if (string.IsNullOrEmpty(configured))
        {
            return IdramPaymentUrl.Production;
        }

        // Anything other than an absolute https address on an Idram host throws, so the form is
        // never aimed elsewhere.
        if (!IdramPaymentUrl.IsAllowed(configured))
        {
            throw new InvalidOperationException($"Idram: '{IdramConfigKeys.PaymentUrl}' setting must be an absolute https address on an Idram host.");
        }
        return configured;
    }

    /// <summary>
    /// The order description the payment form carries: control characters have no place in a form field, so any
    /// are replaced with spaces (the payer may type anything into the order notes). A description the cleaning
    /// leaves empty falls back to the order number; anything longer than Idram's field limit is cut, without
    /// splitting a surrogate pair.
    /// </summary>
    /// <param name="description">The host-supplied description.</param>
    /// <param name="fallback">The order number, used when the cleaned description is empty.</param>
    /// <returns>The description to carry in the form.</returns>
    private static string CleanDescription(string description, string fallback)
    {
        var builder = new StringBuilder();
        var raw = description ?? string.Empty;
        for (var i = 0; i < raw.Length; i++)
        {
            var character = raw[i];
            // Control characters become spaces rather than being dropped, so "a\nb" reads "a b"
            // and the words stay apart.
            builder.Append(char.IsControl(character) ? ' ' : character);
        }
        // Trimming after replacement also removes leading and trailing control characters, so a
        // description of only line breaks ends up empty.
        var cleaned = builder.ToString().Trim();
        if (cleaned.Length == 0)
        {
            // The fallback is the order number, already checked to be at most 64 characters, so it
            // always fits the 255 limit.
            cleaned = fallback;
        }
        if (cleaned.Length <= MaxDescriptionLength)
        {
            return cleaned;
        }
        // When index 254, the last kept character, is a high surrogate, its low half would be cut
        // off, so 254 characters are kept instead of 255.
        var cut = char.IsHighSurrogate(cleaned[MaxDescriptionLength - 1]) ? MaxDescriptionLength - 1 : MaxDescriptionLength;
        return cleaned[..cut];
    }

}
