// Stand-in for the host panel's plugin SDK: the calls the host makes on a payment gateway.
using Hostpanel.Sdk.Plugins.Payment;

namespace Hostpanel.Sdk.Plugins;

public interface IPaymentPlugin
{
    /// <summary>The ISO 4217 code of the currency the gateway bills in.</summary>
    string CurrencyCode { get; }

    Task<PaymentSession> CreatePaymentAsync(PaymentInstruction instruction, CancellationToken ct);

    Task<GatewayPaymentStatus> GetStatusAsync(string gatewayOrderId, CancellationToken ct);

    Task<string> RefundAsync(RefundInstruction instruction, CancellationToken ct);
}
