using Hostpanel.Sdk.Plugins.Store;
using Renrelia.Hostpanel.Plugins.Idram.Application.Interfaces;
using Renrelia.Hostpanel.Plugins.Idram.Domain;

namespace Renrelia.Hostpanel.Plugins.Idram.Infrastructure.Storage;

/// <summary>
/// The orders opened or recovered but not yet resolved, held in the plugin's
/// own store. Where the host supports it, every order is written with the same
/// retention so that none outlives the store's longest time to live.
/// </summary>
internal sealed class IdramOrderBook : IIdramOrderBook
{
    private readonly IPluginStore _store;

    public IdramOrderBook(IPluginStore store)
    {
        ArgumentNullException.ThrowIfNull(store);
        _store = store;
    }

    /// <summary>
    /// How long an unresolved order is kept. It exists to bound the store; an
    /// order past it is no longer payable until the host presents it again.
    /// Resolution is by <see cref="ForgetAsync(string, CancellationToken)"/>, not by this clock.
    /// </summary>
    public static readonly TimeSpan Retention = PluginStoreLimits.MaxTimeToLive;

    public async Task RegisterAsync(string billNo, long amountMinor, CancellationToken ct)
    {
        var key   = IdramStoreKeys.Order(billNo);
        var value = IdramStoreCodec.Write(new IdramOrderRecord(billNo, amountMinor));

        // Only the advanced store accepts a time to live. On a plain store an order stays until
        // ForgetAsync removes it.
        if (_store is IPluginStoreAdvanced advanced)
            await advanced.SetAsync(key, value, Retention, ct);
        else
            await _store.SetAsync(key, value, ct);
    }

    public async Task<IdramOrderRecord?> FindAsync(string billNo, CancellationToken ct)
    {
        var stored = await _store.GetAsync(IdramStoreKeys.Order(billNo), ct);
        // The codec returns null for a corrupt entry, so a damaged order reads the same as no
        // order at all.
        return stored is null ? null : IdramStoreCodec.Read<IdramOrderRecord>(stored);
    }

    /// <summary>
    /// In the shown flow this runs only after the ledger has recorded the bill. From then on the
    /// ledger, not this book, answers for it.
    /// </summary>
    public async Task ForgetAsync(string billNo, CancellationToken ct) =>
        await _store.RemoveAsync(IdramStoreKeys.Order(billNo), ct);
}
