namespace Renrelia.Hostpanel.Plugins.Idram.Domain.Enums;

/// <summary>
/// What the callback processor decided about one Idram request; each variant owns a fixed reply shape read by
/// the gateway's callback endpoint.
/// </summary>
public enum IdramCallbackVerdict
{
    /// <summary>
    /// A pre-check that verified against a registered order: the processor answers <c>OK</c>.
    /// </summary>
    PreCheckAccepted = 1,

    /// <summary>
    /// A confirmation recorded by the paid ledger: the processor answers <c>OK</c> and the order is charged exactly
    /// once, even when Idram retries or reposts the same bill.
    /// </summary>
    PaymentConfirmed = 2,

    /// <summary>
    /// Anything else — a stranger's form, a forged checksum, a contradictory field set or a changed amount. Idram
    /// reads only the body, so every refusal speaks the one contract body.
    /// </summary>
    Rejected = 3,
}
