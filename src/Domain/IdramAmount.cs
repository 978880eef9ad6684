using Hostpanel.Sdk.Plugins.Payment;

namespace Renrelia.Hostpanel.Plugins.Idram.Domain;

/// <summary>
/// The exactness rules that hold between the order's minor units and the wire
/// decimal Idram puts in a bill, the pre-check and the confirmation. Every
/// comparison is made in minor units.
/// </summary>
internal static class IdramAmount
{
    /// <summary>
    /// The exact wire amount for an order total. Refuses a non-positive total.
    /// </summary>
    public static string ToWire(long amountMinor, string currency)
    {
        // Zero and negative totals throw here, while the parse below only returns false for them.
        // A bill is never written for a non-positive amount.
        ArgumentOutOfRangeException.ThrowIfNegativeOrZero(amountMinor);
        return PluginMoney.ToDecimalText(amountMinor, currency);
    }

    /// <summary>
    /// Parses a wire amount back into minor units. Any refusal leaves the order
    /// uncredited rather than crediting what was not charged.
    /// </summary>
    public static bool TryParseMinor(string wire, string currency, out long amountMinor)
    {
        // Set before any return, so the out value is 0 on every refusal.
        amountMinor = 0;
        if (string.IsNullOrEmpty(wire))
            return false;

        try
        {
            var parsed = PluginMoney.ToMinorUnits(wire, currency);
            // A parse of zero or less is refused too, so a credited amount is always at least one
            // minor unit.
            if (parsed <= 0)
                return false;

            amountMinor = parsed;
            return true;
        }
        catch (Exception ex) when (ex is FormatException or OverflowException)
        {
            // A non-decimal wire value or a figure past what a 64-bit ledger
            // holds: no legitimate payment looks like either.
            return false;
        }
    }
}
