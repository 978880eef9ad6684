// Stand-in for the host panel's plugin SDK: what the host and a payment gateway exchange, and its money conversion.
using System.Globalization;
using Hostpanel.Sdk.Plugins.Enums;

namespace Hostpanel.Sdk.Plugins.Payment;

/// <summary>An order the host asks the gateway to present.</summary>
public sealed record PaymentInstruction(string OrderNumber, long AmountMinor, string Description, string? Language, string? PayerEmail);

/// <summary>A form the host renders and posts to <paramref name="Action"/>.</summary>
public sealed record PaymentFormPost(string Action, IReadOnlyList<KeyValuePair<string, string>> Fields);

public sealed record PaymentSession(string SessionId, string RedirectUrl, PaymentFormPost Form);

public sealed record GatewayPaymentStatus(
    GatewayPaymentState State,
    string? TransactionId,
    string RawStatus,
    long? AmountMinor = null,
    string? Currency = null,
    string? SavedMethod = null);

public sealed record RefundInstruction(string GatewayOrderId, long AmountMinor);

/// <summary>Exact conversion between minor units and invariant decimal text, by the currency's ISO 4217 exponent.</summary>
public static class PluginMoney
{
    /// <summary>The minor-unit exponents of the currencies known here, by ISO 4217 numeric code.</summary>
    private static readonly Dictionary<string, int> Exponents = new() { ["051"] = 2 };

    public static string ToDecimalText(long minor, string currency)
    {
        var exponent = Exponent(currency);
        return (minor / Scale(exponent)).ToString("F" + exponent, CultureInfo.InvariantCulture);
    }

    /// <exception cref="FormatException">The text is not a plain decimal, or has more fraction digits than the currency.</exception>
    /// <exception cref="OverflowException">The figure does not fit a long.</exception>
    public static long ToMinorUnits(string text, string currency)
    {
        var exponent = Exponent(currency);
        var value = decimal.Parse(text, NumberStyles.AllowLeadingSign | NumberStyles.AllowDecimalPoint, CultureInfo.InvariantCulture);
        if (value.Scale > exponent)
            throw new FormatException($"'{text}' has more fraction digits than currency {currency} has.");
        return decimal.ToInt64(value * Scale(exponent));
    }

    private static int Exponent(string currency) => Exponents.TryGetValue(currency, out var exponent)
        ? exponent
        : throw new ArgumentException($"Currency '{currency}' is not known.", nameof(currency));

    private static decimal Scale(int exponent) => (decimal)Math.Pow(10, exponent);
}
