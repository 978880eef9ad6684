namespace Renrelia.Hostpanel.Plugins.Idram.Domain;

/// <summary>
/// The values this plugin writes into a payment status's raw-status string.
/// </summary>
internal static class IdramRawStatus
{
    /// <summary>The plugin has accepted a confirmation for the bill.</summary>
    public const string Paid = "paid";

    /// <summary>The host presented the bill to the gateway but no confirmation has been accepted.</summary>
    public const string Registered = "registered";

    /// <summary>The bill is unknown to this installation.</summary>
    public const string Unknown = "unknown";
}
