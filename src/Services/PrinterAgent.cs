using DigitalClay3D.Models;

namespace DigitalClay3D.Services;

/// <summary>
/// Deposition rules of the squeeze (volumetric) printers.
/// </summary>
public static class PrinterAgent
{
    /// <summary>
    /// Width of a squeeze printer's bead as a share of the piece's height: the bead is sized to the
    /// piece, so a taller piece is laid with a wider line.
    /// </summary>
    public const double SqueezeMinLedgeFraction = 0.01;

    // Layer height of a squeeze printer, in millimetres.
    private const double SqueezeLayerMm = 2.5;

    /// <summary>
    /// True when one layer at slope dR/dY steps out further than the bead below is wide, so the new
    /// line has no ledge to sit on. height is in world units.
    /// </summary>
    public static bool ExceedsSqueezeLedgeFloor(double dRdY, double height)
        => Math.Abs(dRdY) * SqueezeLayerMm / AxialRevolveProfile.WorldUnitMm > SqueezeMinLedgeFraction * height;
}
