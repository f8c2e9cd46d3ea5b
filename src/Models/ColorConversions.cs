using System.Globalization;

namespace DigitalClay3D.Models;

/// <summary>
/// Linear-light material colour, each channel 0..1: the value the renderer works with.
/// </summary>
public record LMaterial(double R, double G, double B);

/// <summary>
/// Display colour, 8-bit sRGB channels.
/// </summary>
public record Rgb(byte R, byte G, byte B);

/// <summary>
/// Converts between a "#rrggbb" hex colour, the linear material value and the display colour.
/// </summary>
public static class ColorConversions
{
    /// <summary>
    /// Parses "#rrggbb" (or "rrggbb") and decodes the sRGB channels to linear light. A value that
    /// doesn't parse gives mid grey.
    /// </summary>
    public static LMaterial BackFromHex(string hex)
    {
        string h = hex.Trim().TrimStart('#');
        if (h.Length != 6 || !int.TryParse(h, NumberStyles.HexNumber, CultureInfo.InvariantCulture, out int v))
            v = 0x808080;
        return new LMaterial(ToLinear((v >> 16) & 0xff), ToLinear((v >> 8) & 0xff), ToLinear(v & 0xff));
    }

    /// <summary>
    /// Encodes the material back to sRGB. The hex colour is used only when there is no material.
    /// </summary>
    public static Rgb FrontFromBack(LMaterial? back, string hex)
    {
        back ??= BackFromHex(hex);
        return new Rgb(ToSrgb(back.R), ToSrgb(back.G), ToSrgb(back.B));
    }

    private static double ToLinear(int c)
    {
        double s = c / 255.0;
        return s <= 0.04045 ? s / 12.92 : Math.Pow((s + 0.055) / 1.055, 2.4);
    }

    private static byte ToSrgb(double l)
    {
        l = Math.Clamp(l, 0, 1);
        double s = l <= 0.0031308 ? l * 12.92 : 1.055 * Math.Pow(l, 1 / 2.4) - 0.055;
        return (byte)Math.Round(s * 255);
    }
}
