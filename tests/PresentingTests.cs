/*
 * These tests cover the checks and shaping CreatePaymentAsync applies before it returns Idram's
 * form. FieldAsync presents a payment with a given description, language or email and returns one
 * field's value, or null when the field is absent. Refusals show up as exceptions:
 * InvalidOperationException for a paid order or bad settings, and ArgumentException for a bad
 * order number.
 */
namespace Renrelia.Hostpanel.Plugins.Idram.Tests;

/// <summary>The rules that shape or refuse the payment form.</summary>
public class PresentingTests
{
    private static async Task<string?> FieldAsync(Idram idram, string name, string description = "Hosting", string? language = null, string? email = null)
    {
        var session = await idram.PayAsync(description: description, language: language, email: email);
        return session.Form.Fields.Where(field => field.Key == name).Select(field => field.Value).SingleOrDefault();
    }

    [Fact]
    public async Task PayingAPaidOrderThrows()
    {
        var idram = new Idram();
        await idram.PayAsync();
        await idram.CallAsync(Idram.Confirmation());

        await Assert.ThrowsAsync<InvalidOperationException>(() => idram.PayAsync());
    }

    [Theory]
    [InlineData(" ")]
    [InlineData("12345678901234567890123456789012345678901234567890123456789012345")]
    public async Task ABlankOrOverLongOrderNumberThrows(string order)
    {
        await Assert.ThrowsAsync<ArgumentException>(() => new Idram().PayAsync(order));
    }

    [Fact]
    public async Task NoAccountThrows()
    {
        await Assert.ThrowsAsync<InvalidOperationException>(() => new Idram(null, ("EDP_REC_ACCOUNT", null)).PayAsync());
    }

    [Theory]
    [InlineData("https://evil.example/Payment/GetPayment")]
    [InlineData("http://banking.idram.am/Payment/GetPayment")]
    [InlineData("https://banking.idram.am:8443/Payment/GetPayment")]
    public async Task APaymentUrlOffIdramsGateThrows(string url)
    {
        await Assert.ThrowsAsync<InvalidOperationException>(() => new Idram(null, ("PAYMENT_URL", url)).PayAsync());
    }

    [Theory]
    [InlineData("ru", "EN", "RU")]
    [InlineData("en-US", "ru", "RU")]
    [InlineData(null, null, "AM")]
    public async Task LanguageComesFromTheOrderThenTheSettingThenArmenian(string? iso, string? setting, string expected)
    {
        var idram = new Idram(null, ("EDP_LANGUAGE", setting));

        Assert.Equal(expected, await FieldAsync(idram, "EDP_LANGUAGE", language: iso));
    }

    [Fact]
    public async Task DescriptionIsCleanedFallsBackToTheOrderAndIsCut()
    {
        // The leading tab and trailing space are trimmed, "\n" becomes one space and "\r\n" two,
        // so each control character turns into a space.
        Assert.Equal("a b  c", await FieldAsync(new Idram(), "EDP_DESCRIPTION", "\ta\nb\r\nc "));
        // A description that is blank after cleaning falls back to the order number.
        Assert.Equal(Idram.Order, await FieldAsync(new Idram(), "EDP_DESCRIPTION", "\r\n"));
        // Descriptions are cut to 255 characters.
        Assert.Equal(new string('d', 255), await FieldAsync(new Idram(), "EDP_DESCRIPTION", new string('d', 300)));
        // The emoji is a two-character surrogate pair at positions 255 and 256, so cutting at 255
        // would split it; the whole pair is dropped, leaving 254 characters.
        Assert.Equal(new string('d', 254), await FieldAsync(new Idram(), "EDP_DESCRIPTION", new string('d', 254) + "\U0001F600x"));
    }

    [Fact]
    public async Task AnEmailCleaningRefusesIsLeftOut()
    {
        // An email with two "@" signs is left out of the form rather than stopping the payment.
        Assert.Null(await FieldAsync(new Idram(), "EDP_EMAIL", email: "a@b@c"));
    }
}
