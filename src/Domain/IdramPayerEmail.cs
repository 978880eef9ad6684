namespace Renrelia.Hostpanel.Plugins.Idram.Domain;

/// <summary>
/// The payer email passed on to Idram.
///
/// <para>
/// <c>EDP_EMAIL</c> is free text and it is the customer's to give. The check
/// caps the length, pins the shape, and declines anything that would not be
/// one value.
/// </para>
/// </summary>
internal static class IdramPayerEmail
{
    /// <summary>Longest accepted email, per RFC 5321.</summary>
    public const int MaxLength = 254;

    /// <summary>
    /// The trimmed email when it is exactly one line of printable text with a
    /// single <c>@</c> that has text on both sides; otherwise <c>null</c>. A
    /// domain without a dot still passes -- this decides what Idram receives,
    /// not who gets charged.
    /// </summary>
    public static string? Clean(string? email)
    {
        // Trimming comes before the length cap, so surrounding spaces do not count toward the 254
        // characters.
        var candidate = email?.Trim();
        if (string.IsNullOrEmpty(candidate) || candidate.Length > MaxLength)
            return null;

        // No control characters, no space: one value, one line.
        if (candidate.Any(character => char.IsControl(character) || char.IsWhiteSpace(character)))
            return null;

        // Exactly one @ with its local part before it and its domain after.
        int at = candidate.IndexOf('@');
        // at > 0 requires a local part, at < Length - 1 requires a domain, and equality with
        // LastIndexOf rules out a second "@". Example: "a@b" passes; "@b", "a@" and "a@b@c" return
        // null.
        return at > 0 && at < candidate.Length - 1 && at == candidate.LastIndexOf('@')
            ? candidate
            : null;
    }
}
