namespace Renrelia.Hostpanel.Plugins.Idram.Domain.Enums;

/// <summary>
/// Idram's <c>EDP_LANGUAGE</c> checkout codes.
/// </summary>
internal enum IdramLanguage
{
    /// <summary>Checkout in Armenian (wire value <c>1</c>), the default.</summary>
    Armenian = 1,

    /// <summary>Checkout in English (wire value <c>2</c>).</summary>
    English = 2,

    /// <summary>Checkout in Russian (wire value <c>3</c>).</summary>
    Russian = 3,
}
