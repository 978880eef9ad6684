namespace Renrelia.Hostpanel.Plugins.Idram.Domain;

/// <summary>
/// A confirmation the ledger has accepted. The first confirmation for a bill is
/// the truth, and the raw transaction id is kept rather than a digest of it.
/// </summary>
/// <param name="BillNo">The order this confirmation settled.</param>
/// <param name="AmountMinor">What Idram reported paid, in minor units.</param>
/// <param name="TransactionId">Idram's transaction id, kept raw.</param>
internal sealed record IdramPaidRecord(string BillNo, long AmountMinor, string TransactionId);
