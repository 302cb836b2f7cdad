namespace Norrador.Core.Extensions.StringExtensions;

/// <summary>
/// String helpers.
/// </summary>
public static class StringExtensions
{
    /// <summary>
    /// True when the string has at least one character.
    /// </summary>
    public static bool IsNotNullOrEmpty(this string? value) => !string.IsNullOrEmpty(value);
}
