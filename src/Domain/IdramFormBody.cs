using System.Text;

namespace Renrelia.Hostpanel.Plugins.Idram.Domain;

/// <summary>
/// Reads Idram's notifications: a form-encoded POST, not a JSON one.
///
/// <para>
/// Pure text in, parsed pairs out, so the field and checksum tests can run
/// against real notification bodies without standing a host up.
/// </para>
/// </summary>
internal static class IdramFormBody
{
    /// <summary>
    /// Splits a form-encoded body into its pairs, keyed in ordinal case.
    /// Percent-decoded as HTML form encoding says: <c>+</c> is a space.
    ///
    /// <para>
    /// A duplicated name keeps its first value. These bodies carry one of each
    /// field, so a repeat is either a mistake or an attempt to have one field
    /// read one way here and the signed string read another.
    /// </para>
    /// </summary>
    public static IReadOnlyDictionary<string, string> Parse(ReadOnlySpan<byte> body)
    {
        var parsed = new Dictionary<string, string>(StringComparer.Ordinal);
        var text   = Encoding.UTF8.GetString(body);

        // Empty pairs from "&&" or a trailing "&" are dropped here.
        foreach (var pair in text.Split('&', StringSplitOptions.RemoveEmptyEntries))
        {
            var separator = pair.IndexOf('=');
            // A pair without "=" yields its name with an empty value. Example: "a=1&b&a=2" gives
            // a=1 and b empty.
            var name      = Decode(separator < 0 ? pair : pair[..separator]);
            var value     = separator < 0 ? string.Empty : Decode(pair[(separator + 1)..]);

            // A pair with an empty name, such as "=x", is ignored.
            if (name.Length > 0)
                parsed.TryAdd(name, value);
        }

        return parsed;
    }

    /// <summary>
    /// "+" becomes a space before unescaping, so an encoded "%2B" still decodes to a literal plus.
    /// </summary>
    private static string Decode(string token) => Uri.UnescapeDataString(token.Replace('+', ' '));
}
