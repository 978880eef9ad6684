/*
 * These tests cover how the gateway uses its store and the small wire parsers it depends on.
 * PlainStore passes only get, set and remove through to an in-memory store, and the gateway must
 * still register and record a payment once through it. Other tests write corrupt JSON straight
 * into the store, and they call IdramFormBody and IdramAmount directly.
 */
using Hostpanel.Sdk.Plugins.Store;
using Renrelia.Hostpanel.Plugins.Idram.Domain;
using Renrelia.Hostpanel.Plugins.Idram.Infrastructure.Storage;

namespace Renrelia.Hostpanel.Plugins.Idram.Tests;

/// <summary>The store paths and the wire formats the jobs rest on.</summary>
public class StorageAndWireTests
{
    /// <summary>A host store with no time to live and no atomic write.</summary>
    private sealed class PlainStore : IPluginStore
    {
        public readonly InMemoryPluginStore Inner = new();
        public Task<string?> GetAsync(string key, CancellationToken ct) => Inner.GetAsync(key, ct);
        public Task SetAsync(string key, string value, CancellationToken ct) => Inner.SetAsync(key, value, ct);
        public Task RemoveAsync(string key, CancellationToken ct) => Inner.RemoveAsync(key, ct);
    }

    [Fact]
    public async Task APlainStoreRegistersAndRecordsThePaymentOnce()
    {
        var idram = new Idram(new PlainStore());
        await idram.PayAsync();

        // Through a plain store, a pre-check for 1400.00 against the registered 1500.00 is
        // refused, the first T-1 confirmation is accepted, a repeat is acknowledged, and T-2 is
        // refused.
        Assert.Equal("REJECTED", await idram.CallAsync(Idram.PreCheck("1400.00")));
        Assert.Equal("OK", await idram.CallAsync(Idram.Confirmation("T-1")));
        Assert.Equal("OK", await idram.CallAsync(Idram.Confirmation("T-1")));
        Assert.Equal("REJECTED", await idram.CallAsync(Idram.Confirmation("T-2")));
        Assert.Equal("T-1", (await idram.StatusAsync()).TransactionId);
    }

    [Fact]
    public async Task ACorruptEntryReadsAsAbsent()
    {
        var store = new InMemoryPluginStore();
        var idram = new Idram(store);
        // Invalid JSON under the order's key reads as an unknown order instead of throwing.
        await store.SetAsync(IdramStoreKeys.Order(Idram.Order), "{not json", CancellationToken.None);
        Assert.Equal("unknown", (await idram.StatusAsync()).RawStatus);

        await idram.PayAsync();
        // Invalid JSON under the paid key makes the confirmation come back refused instead of
        // throwing.
        await store.SetAsync(IdramStoreKeys.Paid(Idram.Order), "{not json", CancellationToken.None);
        Assert.Equal("REJECTED", await idram.CallAsync(Idram.Confirmation()));
    }

    [Fact]
    public void FormBodyKeepsTheFirstValueAndDecodesPlusAsSpace()
    {
        // The first "a" wins, "+" decodes to a space, and "%2B" decodes to a literal plus.
        var form = IdramFormBody.Parse("a=1&b=x+y&a=2&c=%2B"u8);

        Assert.Equal(new Dictionary<string, string> { ["a"] = "1", ["b"] = "x y", ["c"] = "+" }, form);
    }

    [Theory]
    [InlineData("0")]
    [InlineData("-1.00")]
    [InlineData("1e3")]
    [InlineData("99999999999999999999")]
    public void AmountRefusesWhatNoPaymentLooksLike(string wire)
    {
        // Zero, a negative amount, exponent notation and an amount too large are all refused, and
        // minor is left at 0.
        Assert.False(IdramAmount.TryParseMinor(wire, "051", out var minor));
        Assert.Equal(0, minor);
    }
}
