// Stand-in for the host panel's plugin SDK: its enumerations.
namespace Hostpanel.Sdk.Plugins.Enums;

/// <summary>Where the host routed a call from.</summary>
public enum PluginArea
{
    /// <summary>A payment provider calling back.</summary>
    Callback,

    /// <summary>The panel's administration.</summary>
    Admin,
}

public enum GatewayPaymentState
{
    Unpaid,
    Paid,
}
