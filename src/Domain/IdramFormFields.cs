namespace Renrelia.Hostpanel.Plugins.Idram.Domain;

/// <summary>
/// The field names of Idram's EBPayment form: the ones the merchant posts when presenting a payment, and the
/// fields of the pre-check and confirmation callbacks Idram posts back.
/// </summary>
internal static class IdramFormFields
{
    /// <summary>The merchant's internal Idram account.</summary>
    public const string RecAccount = "EDP_REC_ACCOUNT";

    /// <summary>The charge amount in Idram's wire format.</summary>
    public const string Amount = "EDP_AMOUNT";

    /// <summary>The merchant's order number, at most 64 characters.</summary>
    public const string BillNo = "EDP_BILL_NO";

    /// <summary>The checkout language (AM Armenian, EN English, RU Russian).</summary>
    public const string Language = "EDP_LANGUAGE";

    /// <summary>The order description, at most 255 characters.</summary>
    public const string Description = "EDP_DESCRIPTION";

    /// <summary>The payer's email, sent with the payment form.</summary>
    public const string Email = "EDP_EMAIL";

    /// <summary>Marks a callback as the pre-check rather than the confirmation (<see cref="PreCheckYes"/>).</summary>
    public const string PreCheck = "EDP_PRECHECK";

    /// <summary>The payer's Idram account.</summary>
    public const string PayerAccount = "EDP_PAYER_ACCOUNT";

    /// <summary>Idram's transaction id, present on confirmations only.</summary>
    public const string TransId = "EDP_TRANS_ID";

    /// <summary>The payment instant, present on confirmations only.</summary>
    public const string TransDate = "EDP_TRANS_DATE";

    /// <summary>The callback signature: Checksum1 on a pre-check, Checksum2 on a confirmation.</summary>
    public const string Checksum = "EDP_CHECKSUM";

    /// <summary>
    /// The value of <see cref="PreCheck"/> on a pre-check.
    /// </summary>
    public const string PreCheckYes = "YES";

    /// <summary>
    /// The body Idram's contract reads as approval — on a pre-check and on a confirmation alike.
    /// </summary>
    public const string AcceptBody = "OK";

    /// <summary>
    /// The refusal body, answered for every failure of any kind rather than naming a reason.
    /// </summary>
    public const string RejectBody = "REJECTED";
}
