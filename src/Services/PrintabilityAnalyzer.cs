using DigitalClay3D.Models;

namespace DigitalClay3D.Services;

/// <summary>
/// What one printer family tolerates: the steepest incline it prints unsupported, as the horizontal
/// share of the surface normal (0 = plumb wall), and the nozzle's reach in millimetres, the shallowest
/// ledge it can still lay a bead under.
/// </summary>
public sealed record PrintabilityProfile(double OverhangIncline, double NozzleReachMm)
{
    public static PrintabilityProfile For(PrinterFamily family) => family switch
    {
        PrinterFamily.DuctileFormComplex => new(0.60, 4),
        PrinterFamily.DuctileFormSimple => new(0.50, 6),
        PrinterFamily.BrittleFormComplex => new(0.70, 8),
        PrinterFamily.BrittleFormSimple => new(0.60, 10),
        PrinterFamily.SqueezeVolume => new(0.70, 12),
        _ => new(0.50, 4),
    };
}

/// <summary>
/// Limits of a printer profile, in the terms the overhang march measures.
/// </summary>
public static class PrintabilityAnalyzer
{
    /// <summary>
    /// The ledge depth, in world units, under which the nozzle cannot reach: its reach, but never
    /// more than the piece is tall.
    /// </summary>
    public static double OverhangBlockerFraction(PrintabilityProfile profile, double height)
        => Math.Min(profile.NozzleReachMm / AxialRevolveProfile.WorldUnitMm, height);

    /// <summary>
    /// The steepest overhang fraction the family prints without support.
    /// </summary>
    public static double OverhangIncline(PrintabilityProfile profile) => profile.OverhangIncline;
}

/// <summary>
/// Material limits shared by every printer family.
/// </summary>
public static class Printability
{
    /// <summary>
    /// Self-weight pressure, in percent of the wet clay's yield stress, at which the wall squeezes
    /// out and collapses.
    /// </summary>
    public const double SqueezeCollapsePct = 100.0;
}

/// <summary>
/// Printability checks injected into the main screen.
/// </summary>
public class PrintabilityCheck
{
}
