using System.Text;

namespace Renrelia.Hostpanel.Plugins.Idram.Domain;

/// <summary>
/// An action URL plus the post-body fields needed to send the client to the payment page.
/// <see cref="ToQueryUrl"/> builds a flat GET-redirect URL from the same data.
/// </summary>
public sealed record IdramRedirectForm(
    string ActionUrl,
    IReadOnlyList<KeyValuePair<string, string>> Fields)
{
    /// <summary>
    /// Serialise this form as a <c>GET</c>-redirect URL: action base-URL + percent-encoded
    /// <c>key=value</c> pairs joined by <c>&amp;</c>. Appends with <c>&amp;</c> when the action
    /// URL already carries a query string.
    /// </summary>
    public string ToQueryUrl()
    {
        StringBuilder builder = new(ActionUrl);
        // With no fields, the result still ends in a bare '?' or '&'.
        builder.Append(ActionUrl.Contains('?', StringComparison.Ordinal) ? '&' : '?');
        // Keys and values are escaped so '&' or '=' inside them cannot split pairs, e.g. "a b&c"
        // becomes "a%20b%26c".
        builder.Append(string.Join(
            '&',
            Fields.Select(field => $"{Uri.EscapeDataString(field.Key)}={Uri.EscapeDataString(field.Value)}")));
        return builder.ToString();
    }
}
