namespace Renrelia.Hostpanel.Plugins.Idram.Infrastructure.Configuration;

/// <summary>
/// Configuration keys used by the Idram gateway plugin, bound from admin-managed settings.
/// </summary>
internal static class IdramConfigKeys
{
    /// <summary>The merchant's Idram account (<c>EDP_REC_ACCOUNT</c>), Idram's public merchant identity.</summary>
    public const string RecAccount = "EDP_REC_ACCOUNT";

    /// <summary>The shared secret (<c>SECRET_KEY</c>) the callback checksums are verified with. Never logged.</summary>
    public const string SecretKey = "SECRET_KEY";

    /// <summary>The checkout language (<c>EDP_LANGUAGE</c>), one of the wire codes AM, EN or RU; Armenian when unset.</summary>
    public const string Language = "EDP_LANGUAGE";

    /// <summary>The payment endpoint the form is posted to; defaults to Idram's payment page when unset.</summary>
    public const string PaymentUrl = "PAYMENT_URL";
}
