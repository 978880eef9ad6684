using Renrelia.Hostpanel.Plugins.Idram.Application.Interfaces;
using Renrelia.Hostpanel.Plugins.Idram.Domain;
using Renrelia.Hostpanel.Plugins.Idram.Domain.Enums;

namespace Renrelia.Hostpanel.Plugins.Idram.Application;

/// <summary>
/// Resolves which orders Idram's notifications name: the echoed order id
/// against the orders this runtime recorded, and a confirmation against the
/// ledger of the ones already paid.
/// </summary>
internal sealed class IdramCallbackProcessor
{
    private readonly IIdramOrderBook _orders;
    private readonly IIdramPaidLedger _ledger;
    private readonly string _recAccount;
    private readonly string _secretKey;

    /// <summary>
    /// Blank credentials throw at construction, so a misconfigured plugin fails at start rather
    /// than on the first callback.
    /// </summary>
    public IdramCallbackProcessor(IIdramOrderBook orders, IIdramPaidLedger ledger, string recAccount, string secretKey)
    {
        ArgumentNullException.ThrowIfNull(orders);
        ArgumentNullException.ThrowIfNull(ledger);
        ArgumentException.ThrowIfNullOrWhiteSpace(recAccount);
        ArgumentException.ThrowIfNullOrWhiteSpace(secretKey);

        _orders     = orders;
        _ledger     = ledger;
        _recAccount = recAccount;
        _secretKey  = secretKey;
    }

    public async Task<IdramCallbackResult> ProcessAsync(IReadOnlyDictionary<string, string> form, CancellationToken ct)
    {
        ArgumentNullException.ThrowIfNull(form);

        // PrePayment is Idram asking whether an order would be acceptable before
        // it records the payment; PaymentConfirmed is the notification that it
        // was recorded. The precheck flag tells the two apart.
        if (form.TryGetValue(IdramFormFields.PreCheck, out var preCheck) && string.Equals(preCheck, IdramFormFields.PreCheckYes, StringComparison.OrdinalIgnoreCase))
            return await PreCheckAsync(form, ct);

        return await ConfirmAsync(form, ct);
    }

    /// <summary>
    /// A pre-check is accepted when it names this merchant account and a valid
    /// amount, no confirmation has already been recorded against the bill, and
    /// the amount matches the recorded order.
    /// </summary>
    private async Task<IdramCallbackResult> PreCheckAsync(IReadOnlyDictionary<string, string> form, CancellationToken ct)
    {
        // A pre-check is not checksum-verified here. It is answered from stored state only and
        // never writes to the order book or the ledger.
        var account = Read(form, IdramFormFields.RecAccount);
        var amount  = Read(form, IdramFormFields.Amount);
        var billNo  = Read(form, IdramFormFields.BillNo);

        if (account is null || amount is null || billNo is null)
            return IdramCallbackResult.Reject("pre-check is missing a required field");

        if (!string.Equals(account, _recAccount, StringComparison.Ordinal))
            return IdramCallbackResult.Reject("pre-check names another merchant account");

        // The pre-check and the confirmation parse with the same fixed currency code, so both
        // compare amounts on the same scale.
        if (!IdramAmount.TryParseMinor(amount, IdramPaymentGateway.ArmenianDram, out var amountMinor))
            return IdramCallbackResult.Reject("pre-check amount is not a valid amount");

        // The ledger is consulted before the order book because a confirmed bill has already been
        // removed from the book.
        if (await _ledger.FindAsync(billNo, ct) is not null)
            return IdramCallbackResult.Reject("pre-check for an order that is not payable");

        // A bill missing from the book is refused. One this runtime never recorded, or one past
        // retention, has no amount to hold the payment to.
        var order = await _orders.FindAsync(billNo, ct);
        if (order is null)
            return IdramCallbackResult.Reject("pre-check for an order that is not recorded");
        if (order.AmountMinor != amountMinor)
            return IdramCallbackResult.Reject("pre-check amount differs from the order");

        return IdramCallbackResult.Accept(IdramCallbackVerdict.PreCheckAccepted);
    }

    /// <summary>
    /// Nothing is read out of the ledger until the checksum has been verified.
    /// Only the first confirmation for a bill credits it; the amount parsed is
    /// Idram's own wire amount, exact once converted.
    /// </summary>
    private async Task<IdramCallbackResult> ConfirmAsync(IReadOnlyDictionary<string, string> form, CancellationToken ct)
    {
        var account = Read(form, IdramFormFields.RecAccount);
        var amount  = Read(form, IdramFormFields.Amount);
        var billNo  = Read(form, IdramFormFields.BillNo);
        var payer   = Read(form, IdramFormFields.PayerAccount);
        var transId = Read(form, IdramFormFields.TransId);
        var date    = Read(form, IdramFormFields.TransDate);
        var sent    = Read(form, IdramFormFields.Checksum);

        if (account is null || amount is null || billNo is null
            || payer is null || transId is null || date is null || sent is null)
            return IdramCallbackResult.Reject("confirmation is missing a required field");

        // The checksum covers the raw field text before any parsing, so verification does not
        // depend on how the amount is read afterwards.
        var expected = IdramChecksum.Compute(account, amount, _secretKey, billNo, payer, transId, date);
        if (!IdramChecksum.Matches(sent, expected))
            return IdramCallbackResult.Reject("confirmation checksum does not match");

        // The account is checked only after the checksum, so an unverified body is refused the
        // same way whatever account it names.
        if (!string.Equals(account, _recAccount, StringComparison.Ordinal))
            return IdramCallbackResult.Reject("confirmation names another merchant account");

        if (!IdramAmount.TryParseMinor(amount, IdramPaymentGateway.ArmenianDram, out var amountMinor))
            return IdramCallbackResult.Reject("confirmation amount is not a valid amount");

        // A missing order blocks the confirmation unless the ledger already holds the bill, where
        // only a replay of the recorded transaction passes; a recorded order with a different
        // amount blocks it too.
        var order = await _orders.FindAsync(billNo, ct);
        if (order is null && await _ledger.FindAsync(billNo, ct) is null)
            return IdramCallbackResult.Reject("confirmation for an order that is not recorded");
        if (order is not null && order.AmountMinor != amountMinor)
            return IdramCallbackResult.Reject("confirmation amount differs from the order");

        // False covers a different transaction against a paid bill, a different amount, and a
        // corrupt ledger entry.
        if (!await _ledger.TryRecordPaidAsync(billNo, amountMinor, transId, ct))
            return IdramCallbackResult.Reject("confirmation does not match a payable order");

        // The order is resolved; a replay of this confirmation is answered by
        // the ledger from here on.
        await _orders.ForgetAsync(billNo, ct);

        // A replay of the recorded transaction also reaches here, so the bridge can see
        // PaymentConfirmed more than once for one bill.
        return IdramCallbackResult.Confirm(billNo);
    }

    /// <summary>
    /// Blank or whitespace values count as absent, so a field sent empty is refused as missing
    /// instead of being signed as an empty string.
    /// </summary>
    private static string? Read(IReadOnlyDictionary<string, string> form, string name)
        => form.TryGetValue(name, out var value) && !string.IsNullOrWhiteSpace(value) ? value : null;
}
