namespace Renrelia.Hostpanel.Plugins.Idram.Domain.Enums;

/// <summary>
/// Idram's <c>EDP_LANGUAGE</c> checkout codes.
/// </summary>
internal enum IdramLanguage
{
    /// <summary>Checkout in Armenian (wire code <c>AM</c>), the default.</summary>
    Armenian = 1,

    /// <summary>Checkout in English (wire code <c>EN</c>).</summary>
    English = 2,

    /// <summary>Checkout in Russian (wire code <c>RU</c>).</summary>
    Russian = 3,
}
