using Renrelia.Hostpanel.Plugins.Idram.Domain.Enums;

namespace Renrelia.Hostpanel.Plugins.Idram.Domain;

/// <summary>
/// The codes Idram uses for the languages it bills in. The wire code and the
/// code a platform puts on an order are not the same spelling.
/// </summary>
internal static class IdramLanguageCodes
{
    /// <summary>
    /// FromWire trims and upper-cases before matching, so " am " and "Am" both read as Armenian.
    /// These constants must therefore stay upper case, or nothing will match them.
    /// </summary>
    public const string ArmenianWire = "AM";
    public const string EnglishWire  = "EN";
    public const string RussianWire  = "RU";

    /// <summary>
    /// FromIso trims and lower-cases before matching, so these must stay lower case. A tagged code
    /// such as "en-US" matches none of them and gives null.
    /// </summary>
    public const string ArmenianIso = "hy";
    public const string EnglishIso  = "en";
    public const string RussianIso  = "ru";

    /// <summary>The wire code, for the language Idram will bill in.</summary>
    public static string ToWire(IdramLanguage language) => language switch
    {
        IdramLanguage.Armenian => ArmenianWire,
        IdramLanguage.English  => EnglishWire,
        IdramLanguage.Russian  => RussianWire,
        _ => throw new ArgumentOutOfRangeException(nameof(language), language, "Not an Idram language.")
    };

    /// <summary>The language a wire code names, or <c>null</c> for any code Idram does not use.</summary>
    public static IdramLanguage? FromWire(string? code) => code?.Trim().ToUpperInvariant() switch
    {
        ArmenianWire => IdramLanguage.Armenian,
        EnglishWire  => IdramLanguage.English,
        RussianWire  => IdramLanguage.Russian,
        _            => null
    };

    /// <summary>
    /// The language an ISO 639-1 code names, for a platform that does not use
    /// Idram's spelling. Only a bare code matches; one with a region suffix
    /// does not.
    /// </summary>
    public static IdramLanguage? FromIso(string? iso) => iso?.Trim().ToLowerInvariant() switch
    {
        ArmenianIso => IdramLanguage.Armenian,
        EnglishIso  => IdramLanguage.English,
        RussianIso  => IdramLanguage.Russian,
        _           => null
    };
}
