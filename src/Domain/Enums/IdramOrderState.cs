namespace Renrelia.Hostpanel.Plugins.Idram.Domain.Enums;

/// <summary>
/// Idram's per-order state.
/// </summary>
internal enum IdramOrderState
{
    /// <summary>
    /// The order has been registered; no payment has been confirmed yet.
    /// </summary>
    Registered = 1,

    /// <summary>
    /// Payment for the order has been confirmed.
    /// </summary>
    Paid = 2,
}
