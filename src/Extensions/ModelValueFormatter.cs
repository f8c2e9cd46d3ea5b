using System.Globalization;
using DigitalClay3D.Models;

namespace DigitalClay3D.Extensions;

/// <summary>
/// Turns model values into the text that messages show.
/// </summary>
public static class ModelValueFormatter
{
    /// <summary>
    /// A fixed number of decimals in the user's culture.
    /// </summary>
    public static string Format(double value, int decimals)
        => value.ToString("F" + decimals, CultureInfo.CurrentCulture);

    /// <summary>
    /// A length in world units (see <see cref="AxialRevolveProfile.WorldUnitMm"/>) shown in millimetres.
    /// </summary>
    public static string FormatWorldLength(double worldLength)
        => $"{Format(worldLength * AxialRevolveProfile.WorldUnitMm, 1)} mm";
}
