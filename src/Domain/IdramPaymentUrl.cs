namespace Renrelia.Hostpanel.Plugins.Idram.Domain;

/// <summary>
/// The URLs a configured bridge endpoint is allowed to name.
///
/// <para>
/// <see cref="Infrastructure.Configuration.IdramConfigKeys.PaymentUrl"/> is the form the shopper's browser is
/// sent to with the bill number, amount and email. Only an endpoint on Idram's
/// own host is accepted.
/// </para>
/// </summary>
internal static class IdramPaymentUrl
{
    /// <summary>Idram's production endpoint.</summary>
    public const string Production = "https://banking.idram.am/Payment/GetPayment";

    /// <summary>
    /// Matched on host alone, ignoring case, so any path on this host passes.
    /// </summary>
    public static readonly IReadOnlyList<string> AllowedHosts = ["banking.idram.am"];

    /// <summary>
    /// Whether an endpoint is on a host Idram serves its gate on.
    /// </summary>
    public static bool IsAllowed(string url)
    {
        // Relative or unparsable text fails here rather than throwing. Example: an http URL, or
        // https on port 8443, is refused below.
        if (!Uri.TryCreate(url, UriKind.Absolute, out var parsed))
            return false;

        // No userinfo: the form goes to this host or not at all.
        // The default port: a URL naming another one is not Idram's gate.
        return parsed.Scheme == Uri.UriSchemeHttps
            && parsed.UserInfo.Length == 0
            && parsed.IsDefaultPort
            && AllowedHosts.Contains(parsed.Host, StringComparer.OrdinalIgnoreCase);
    }
}
