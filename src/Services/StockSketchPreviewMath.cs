using DigitalClay3D.Models;

namespace DigitalClay3D.Services;

/// <summary>Samples a <see cref="StockSketch"/> the way the bump grid preview reads it.</summary>
public static class StockSketchPreviewMath
{
    /// <summary>The sketch's height span and its largest surface radius; a sketch with no surface has no span.</summary>
    public static (double containerSpanMm, double radialSpanMm) DominantAxes(StockSketch sketch)
        => (sketch.SurfaceRadiiMm.Count > 0 ? sketch.HeightMm : 0.0, sketch.SurfaceRadiiMm.DefaultIfEmpty(0).Max());

    /// <summary>
    /// The previewed surface point at a height ratio and U. The sketch is round, so its radius
    /// depends on the height only.
    /// </summary>
    public static (double localRMm, double heightMm) SamplePreviewPoint(double heightRatio, double u, StockSketch sketch)
        => (Interpolate(sketch.SurfaceRadiiMm, heightRatio), heightRatio * sketch.HeightMm);

    /// <summary>
    /// The smallest base radius allowed at a gear tier: the boundary's narrowest radius divided by
    /// the gear multiplier (1, 3, 5 or 7), so higher tiers may reach closer to the axis.
    /// </summary>
    public static double RadialMinForGearTierMm(int gearMultiplier, StockSketch sketch)
        => sketch.BoundaryRadiiMm.DefaultIfEmpty(0).Min() / Math.Max(1, gearMultiplier);

    /// <summary>The inner boundary at an absolute height.</summary>
    public static (double heightMm, double radiusMm) SampleBoundary(double heightMm, StockSketch sketch)
        => (heightMm, Interpolate(sketch.BoundaryRadiiMm, sketch.HeightMm > 0 ? heightMm / sketch.HeightMm : 0));

    /// <summary>The boundary radius held between the gear minimum and the display cap; no boundary gives 0.</summary>
    public static double PreviewRadialMagnitudeMm((double heightMm, double radiusMm) boundary, double radiusMinMm, double capMm)
        => boundary.radiusMm <= 1e-6 ? 0.0 : Math.Min(capMm, Math.Max(radiusMinMm, boundary.radiusMm));

    /// <summary>The largest radius the preview shows: the sketch's widest surface plus the texture amplitude.</summary>
    public static double RadialDisplayCapMm(TextureSettings settings)
        => DominantAxes(settings.CurrentStockSketch).radialSpanMm + settings.TextureAmplitude;

    private static double Interpolate(List<double> radii, double ratio)
    {
        if (radii.Count == 0) return 0.0;
        var x = Math.Clamp(ratio, 0.0, 1.0) * (radii.Count - 1);
        var i = Math.Min((int)x, radii.Count - 1);
        var j = Math.Min(i + 1, radii.Count - 1);
        return radii[i] + (x - i) * (radii[j] - radii[i]);
    }
}

/// <summary>The brick seams of a <see cref="StockSketch"/>.</summary>
public static class StockSketchBricks
{
    /// <summary>U positions (0..1 around) of the vertical seams between bricks.</summary>
    public static IReadOnlyList<double> Us(StockSketch sketch) => sketch.BrickUs;
}
