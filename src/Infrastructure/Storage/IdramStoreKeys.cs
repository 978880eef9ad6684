using System.Security.Cryptography;
using System.Text;

namespace Renrelia.Hostpanel.Plugins.Idram.Infrastructure.Storage;

/// <summary>
/// Key arithmetic for the plugin's store. Every entry is keyed by a hash of the
/// bill number, never by the number itself -- a bill number is the order id and
/// has no business in a keyspace the host lists.
/// </summary>
internal static class IdramStoreKeys
{
    private const string OrderPrefix = "idram:order:";
    private const string PaidPrefix  = "idram:paid:";

    /// <summary>The recorded order, keyed by <paramref name="billNo"/>'s digest.</summary>
    public static string Order(string billNo) => OrderPrefix + Digest(billNo);

    /// <summary>The recorded confirmation, keyed by <paramref name="billNo"/>'s digest.</summary>
    public static string Paid(string billNo) => PaidPrefix + Digest(billNo);

    /// <summary>
    /// SHA-256 hex is always 64 uppercase characters, so key length is fixed whatever the bill
    /// number. Order and paid entries for one bill share this digest and differ only by prefix.
    /// </summary>
    private static string Digest(string billNo) =>
        Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes(billNo)));
}
