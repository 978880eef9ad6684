using System.Text.Json;

namespace Renrelia.Hostpanel.Plugins.Idram.Infrastructure.Storage;

/// <summary>
/// Serialises records on their way into the host's string-valued store, and
/// reads them back.
/// </summary>
internal static class IdramStoreCodec
{
    /// <summary>
    /// Property names follow the record parameters, so renaming one makes entries already stored
    /// read back with that field defaulted.
    /// </summary>
    public static string Write<T>(T record) where T : class => JsonSerializer.Serialize(record);

    public static T? Read<T>(string stored) where T : class
    {
        try
        {
            return JsonSerializer.Deserialize<T>(stored);
        }
        catch (JsonException)
        {
            // A corrupt entry reads as absent.
            return null;
        }
    }
}
