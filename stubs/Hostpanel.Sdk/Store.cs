// Stand-in for the host panel's plugin SDK: the key/value store a host hands a plugin, and an in-memory one.
namespace Hostpanel.Sdk.Plugins.Store;

public interface IPluginStore
{
    Task<string?> GetAsync(string key, CancellationToken ct);

    Task SetAsync(string key, string value, CancellationToken ct);

    Task RemoveAsync(string key, CancellationToken ct);
}

/// <summary>A store with entries that expire and an atomic write-if-absent.</summary>
public interface IPluginStoreAdvanced : IPluginStore
{
    Task SetAsync(string key, string value, TimeSpan? timeToLive, CancellationToken ct);

    /// <summary>Writes the entry only when the key holds none, in one atomic step; true when it wrote.</summary>
    Task<bool> SetIfAbsentAsync(string key, string value, TimeSpan? timeToLive = null, CancellationToken ct = default);
}

public static class PluginStoreLimits
{
    /// <summary>The longest time to live the host keeps an entry for.</summary>
    public static readonly TimeSpan MaxTimeToLive = TimeSpan.FromDays(30);
}

/// <summary>The store a host hands a plugin, held in memory; an entry past its time to live reads as absent.</summary>
public sealed class InMemoryPluginStore : IPluginStoreAdvanced
{
    private readonly Dictionary<string, (string Value, DateTimeOffset? Expires)> _entries = new(StringComparer.Ordinal);

    public Task<string?> GetAsync(string key, CancellationToken ct)
    {
        lock (_entries)
            return Task.FromResult(Live(key));
    }

    public Task SetAsync(string key, string value, CancellationToken ct) => SetAsync(key, value, null, ct);

    public Task SetAsync(string key, string value, TimeSpan? timeToLive, CancellationToken ct)
    {
        lock (_entries)
            _entries[key] = (value, DateTimeOffset.UtcNow + timeToLive);
        return Task.CompletedTask;
    }

    public Task<bool> SetIfAbsentAsync(string key, string value, TimeSpan? timeToLive = null, CancellationToken ct = default)
    {
        lock (_entries)
        {
            if (Live(key) is not null)
                return Task.FromResult(false);
            _entries[key] = (value, DateTimeOffset.UtcNow + timeToLive);
            return Task.FromResult(true);
        }
    }

    public Task RemoveAsync(string key, CancellationToken ct)
    {
        lock (_entries)
            _entries.Remove(key);
        return Task.CompletedTask;
    }

    /// <summary>The entry's value, or null when there is none or it has expired; called under the lock.</summary>
    private string? Live(string key)
    {
        if (!_entries.TryGetValue(key, out var entry))
            return null;
        if (entry.Expires <= DateTimeOffset.UtcNow)
        {
            _entries.Remove(key);
            return null;
        }
        return entry.Value;
    }
}
