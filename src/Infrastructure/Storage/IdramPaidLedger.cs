using Hostpanel.Sdk.Plugins.Store;
using Renrelia.Hostpanel.Plugins.Idram.Application.Interfaces;
using Renrelia.Hostpanel.Plugins.Idram.Domain;

namespace Renrelia.Hostpanel.Plugins.Idram.Infrastructure.Storage;

/// <summary>
/// First-wins guard for confirmations. For a paid bill the first confirmation
/// is the truth; a later one -- the same transaction resubmitted, or a
/// different one against a settled bill -- must change nothing.
///
/// <para>
/// Where the host offers an atomic set-if-absent, the check-and-record is one
/// host call: only the writer that stored the record reports success, and only
/// that one is allowed to credit the order.
/// </para>
/// </summary>
internal sealed class IdramPaidLedger : IIdramPaidLedger
{
    private readonly IPluginStore _store;

    public IdramPaidLedger(IPluginStore store)
    {
        ArgumentNullException.ThrowIfNull(store);
        _store = store;
    }

    public async Task<IdramPaidRecord?> FindAsync(string billNo, CancellationToken ct)
    {
        var stored = await _store.GetAsync(IdramStoreKeys.Paid(billNo), ct);
        return stored is null ? null : IdramStoreCodec.Read<IdramPaidRecord>(stored);
    }

    public async Task<bool> TryRecordPaidAsync(string billNo, long amountMinor, string transactionId, CancellationToken ct)
    {
        var key    = IdramStoreKeys.Paid(billNo);
        var record = new IdramPaidRecord(billNo, amountMinor, transactionId);

        // A successful claim is the only path that lets the caller credit the order with fresh
        // data.
        if (await TryClaimAsync(key, IdramStoreCodec.Write(record), ct))
            return true;

        // Already settled. It counts as recorded only when this confirmation is
        // the very one that was recorded -- the entry for a different
        // transaction (or amount) is not the same request replayed.
        var existing = await FindAsync(billNo, ct);
        // Example: a bill recorded at 5000 minor units under transaction T1 returns true for T1 at
        // 5000. It returns false for T2 at 5000 and for T1 at 4000. A corrupt record reads as null
        // and also returns false.
        return existing is not null
            && existing.AmountMinor == amountMinor
            && string.Equals(existing.TransactionId, transactionId, StringComparison.Ordinal);
    }

    private async Task<bool> TryClaimAsync(string key, string value, CancellationToken ct)
    {
        // The bool from SetIfAbsentAsync is the whole verdict; no read follows it.
        if (_store is IPluginStoreAdvanced advanced)
            return await advanced.SetIfAbsentAsync(key, value, ct: ct);

        // No atomic primitive on this host: fall back to check-then-write.
        if (await _store.GetAsync(key, ct) is not null)
            return false;

        await _store.SetAsync(key, value, ct);
        return true;
    }
}
