using Renrelia.Hostpanel.Plugins.Idram.Domain.Enums;

namespace Renrelia.Hostpanel.Plugins.Idram.Domain;

/// <summary>
/// What the handler hands back for one callback: the verdict, and the body to
/// send verbatim. The body is carried rather than recomputed so that what the
/// bridge returns is decided in exactly one place.
/// </summary>
/// <param name="Verdict">The outcome the bridge translates into state.</param>
/// <param name="ResponseBody">
/// The line to send back verbatim. <c>OK</c> is the acknowledgement; anything
/// else is read as a refusal.
/// </param>
/// <param name="Reason">Human-readable reason on rejections, for the module log only.</param>
/// <param name="BillNo">The order involved; null when no order could be identified.</param>
public sealed record IdramCallbackResult(IdramCallbackVerdict Verdict, string ResponseBody, string? Reason = null, string? BillNo = null)
{
    /// <summary>An acknowledgement whose body never names an order.</summary>
    internal static IdramCallbackResult Accept(IdramCallbackVerdict verdict)
        => new(verdict, IdramFormFields.AcceptBody);

    /// <summary>A confirmation that credits the order.</summary>
    internal static IdramCallbackResult Confirm(string billNo)
        => new(IdramCallbackVerdict.PaymentConfirmed, IdramFormFields.AcceptBody, BillNo: billNo);

    /// <summary>A refusal Idram will fail the payment on.</summary>
    internal static IdramCallbackResult Reject(string reason)
        => new(IdramCallbackVerdict.Rejected, IdramFormFields.RejectBody, reason);
}
