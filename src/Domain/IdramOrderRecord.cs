namespace Renrelia.Hostpanel.Plugins.Idram.Domain;

/// <summary>
/// An order accepted for payment but not yet resolved by Idram. Live only
/// between the bridge's accept and the confirmation it has to match against.
/// </summary>
/// <param name="BillNo">The PSP order id Idram echoes back as <c>EDP_BILL_NO</c>.</param>
/// <param name="AmountMinor">What the order owed, in its own currency's minor units.</param>
internal sealed record IdramOrderRecord(string BillNo, long AmountMinor);
