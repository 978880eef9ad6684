/*
 * These tests check that the callback area answers Idram's pre-check and confirmation posts with
 * OK or REJECTED, and that a refused post changes nothing. Each test builds a fresh harness,
 * registers ORDER-1 with PayAsync where it needs to, and posts forms from Idram.PreCheck or
 * Idram.Confirmation with one field changed. The harness requires every reply to be HTTP 200, so a
 * refusal shows only in the body text.
 */
using Hostpanel.Sdk.Plugins.Enums;

namespace Renrelia.Hostpanel.Plugins.Idram.Tests;

/// <summary>The rules behind Idram's pre-check and confirmation.</summary>
public class CallbackTests
{
    /// <summary>
    /// Each fault spoils one part of an otherwise valid confirmation: the signing secret, the
    /// checksum format, the receiving account, a required field, or an amount other than the
    /// registered 1500.00.
    /// </summary>
    [Theory]
    [InlineData("checksum mismatch")]
    [InlineData("checksum not hex")]
    [InlineData("another account")]
    [InlineData("missing field")]
    [InlineData("amount differs")]
    public async Task ConfirmationIsRejected(string fault)
    {
        var idram = new Idram();
        await idram.PayAsync();
        var form = fault switch
        {
            "checksum mismatch" => Idram.Confirmation(secret: "other"),
            "another account" => Idram.Confirmation(account: "999999"),
            "amount differs" => Idram.Confirmation(amount: "1400.00"),
            _ => Idram.Confirmation(),
        };
        // Thirty-two characters is the length of an MD5 hex digest, so the only thing wrong here
        // is that the characters are not hex.
        if (fault == "checksum not hex")
            form["EDP_CHECKSUM"] = new string('Z', 32);
        if (fault == "missing field")
            form.Remove("EDP_PAYER_ACCOUNT");

        // A refused confirmation must leave the order Unpaid and must never ask the host to read
        // the order.
        Assert.Equal("REJECTED", await idram.CallAsync(form));
        Assert.Equal(GatewayPaymentState.Unpaid, (await idram.StatusAsync()).State);
        Assert.Empty(idram.OrdersRead);
    }

    [Fact]
    public async Task AReplayIsAcknowledgedAndAnotherTransactionOnAPaidBillRejected()
    {
        var idram = new Idram();
        await idram.PayAsync();
        // The first confirmation records T-1 as the transaction for the bill.
        await idram.CallAsync(Idram.Confirmation("T-1"));

        // Sending the same transaction again is acknowledged with OK, but a second transaction on
        // a paid bill is refused, and T-1 stays recorded.
        Assert.Equal("OK", await idram.CallAsync(Idram.Confirmation("T-1")));
        Assert.Equal("REJECTED", await idram.CallAsync(Idram.Confirmation("T-2")));
        Assert.Equal("T-1", (await idram.StatusAsync()).TransactionId);
    }

    [Theory]
    [InlineData("missing field")]
    [InlineData("another account")]
    [InlineData("invalid amount")]
    [InlineData("amount differs")]
    public async Task PreCheckIsRejected(string fault)
    {
        var idram = new Idram();
        await idram.PayAsync();
        var form = fault switch
        {
            "another account" => Idram.PreCheck(account: "999999"),
            "invalid amount" => Idram.PreCheck(amount: "15,00"),
            "amount differs" => Idram.PreCheck(amount: "1400.00"),
            _ => Idram.PreCheck(),
        };
        if (fault == "missing field")
            form.Remove("EDP_BILL_NO");

        Assert.Equal("REJECTED", await idram.CallAsync(form));
    }

    [Fact]
    public async Task ABillNotRecordedIsRejectedAndSoIsAPreCheckForAPaidOne()
    {
        var idram = new Idram();

        // PayAsync was never called, so ORDER-1 was never registered, and both posts are refused
        // even though they carry a plausible amount.
        Assert.Equal("REJECTED", await idram.CallAsync(Idram.PreCheck(amount: "1000.00")));
        Assert.Equal("REJECTED", await idram.CallAsync(Idram.Confirmation(amount: "1000.00")));
        Assert.Equal(GatewayPaymentState.Unpaid, (await idram.StatusAsync()).State);

        await idram.PayAsync();
        await idram.CallAsync(Idram.Confirmation());
        // After the bill is paid, a new pre-check for it is refused.
        Assert.Equal("REJECTED", await idram.CallAsync(Idram.PreCheck()));
    }

    [Theory]
    [InlineData("EDP_REC_ACCOUNT")]
    [InlineData("SECRET_KEY")]
    public async Task CallbackIsRejectedWhenASettingIsUnset(string setting)
    {
        // The tuple sets that one setting to null, so it reads as unset; the post must then come
        // back REJECTED rather than throw.
        var idram = new Idram(null, (setting, null));

        Assert.Equal("REJECTED", await idram.CallAsync(Idram.PreCheck(bill: "NEVER")));
    }
}
