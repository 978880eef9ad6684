using System.Security.Cryptography;
using System.Text;

namespace Renrelia.Hostpanel.Plugins.Idram.Domain;

/// <summary>
/// The checksum Idram signs a notification with:
/// <c>REC_ACCOUNT:AMOUNT:SECRET_KEY:BILL_NO:PAYER_ACCOUNT:TRANS_ID:TRANS_DATE</c>,
/// MD5'd and sent as hex.
///
/// <para>
/// The checksum is a fixed format both sides must agree on. MD5 here is
/// Idram's protocol, not a choice.
/// </para>
/// </summary>
internal static class IdramChecksum
{
    private const int DigestLength = 16;

    /// <summary>The MD5 digest Idram computes for the given notification.</summary>
    public static byte[] Compute(
        string recAccount,
        string amount,
        string secretKey,
        string billNo,
        string payerAccount,
        string transId,
        string transDate)
    {
        // Fields are joined exactly as received, with no trimming or reformatting. The amount must
        // stay the wire text, not a reparsed number, or a correct checksum stops matching. A colon
        // inside a field is not escaped.
        var line = string.Join(
            ':',
            recAccount,
            amount,
            secretKey,
            billNo,
            payerAccount,
            transId,
            transDate);

        return MD5.HashData(Encoding.UTF8.GetBytes(line));
    }

    /// <summary>
    /// Whether a received 32-character hex checksum names <paramref name="expected"/>.
    /// Anything that is not exactly that is a non-match rather than an exception:
    /// this is called with attacker-chosen input.
    /// </summary>
    public static bool Matches(string? received, byte[] expected)
    {
        ArgumentNullException.ThrowIfNull(expected);

        // Checking length first means FromHexString only ever sees 32 characters. Short, long and
        // odd-length input is turned away without parsing.
        if (received is null || received.Length != DigestLength * 2)
            return false;

        byte[] given;
        try
        {
            given = Convert.FromHexString(received);
        }
        catch (FormatException)
        {
            return false;
        }

        // The fixed-time comparison keeps the time taken from showing how many leading bytes
        // matched.
        return CryptographicOperations.FixedTimeEquals(given, expected);
    }
}
