// Stand-in for the host panel's plugin SDK: the capabilities a host hands a plugin with a call.
namespace Hostpanel.Sdk.Plugins.Host;

public interface IPluginHostApi
{
}

/// <summary>A host that lets a payment plugin ask it to read an order's status.</summary>
public interface IPluginHostPaymentApi : IPluginHostApi
{
    Task RequestOrderReadAsync(string orderNumber, CancellationToken ct);
}
