// Stand-in for the host panel's plugin SDK: the base class a payment gateway plugin derives from.
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging;

namespace Hostpanel.Sdk.Base;

/// <summary>The host's base for payment gateways: gives a plugin its settings.</summary>
public abstract class PaymentGatewayBase
{
    private readonly IConfiguration _configuration;

    protected PaymentGatewayBase(string pluginId, IConfiguration configuration, ILogger logger)
    {
        ArgumentNullException.ThrowIfNull(configuration);
        _configuration = configuration;
    }

    /// <summary>The value the host's configuration holds under <paramref name="key"/>, or null when unset.</summary>
    protected string? GetConfig(string key) => _configuration[key];
}
