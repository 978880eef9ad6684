namespace Renrelia.Hostpanel.Plugins.Idram.Application.Interfaces;

/// <summary>
/// The ledger behind Idram's exactly-once confirmation: which bill numbers this installation has already accepted a
/// payment for, so the plugin — not solely the host ledger — enforces that no order is paid twice.
/// </summary>
internal interface IIdramPaidLedger
{
    /// <summary>
    /// The paid record for a bill number, or <see langword="null"/> when it was never confirmed.
    /// </summary>
    /// <param name="billNo">The Idram bill number to look up.</param>
    /// <param name="ct">Cancels the operation.</param>
    Task<Domain.IdramPaidRecord?> FindAsync(string billNo, CancellationToken ct);

    /// <summary>
    /// Records a confirmed payment, refusing when the bill number was already paid, so a replayed confirmation is
    /// not acknowledged as a fresh payment.
    /// </summary>
    /// <param name="billNo">The Idram bill number.</param>
    /// <param name="amountMinor">The charged amount, in minor units.</param>
    /// <param name="transactionId">Idram's Trans_ID.</param>
    /// <param name="ct">Cancels the operation.</param>
    Task<bool> TryRecordPaidAsync(string billNo, long amountMinor, string transactionId, CancellationToken ct);
}
