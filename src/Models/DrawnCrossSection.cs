namespace DigitalClay3D.Models;

/// <summary>
/// Mathematically represents a cross-section drawn by the user.
/// Points are stored as (distance from center axis, height ratio 0-1).
/// </summary>
public class DrawnCrossSection
{
    /// What fraction of the model's total height this cross-section covers (0–1).
    /// The rest distributes content evenly. Default is 1.0 (fills everything).
    public double HeightRatio { get; set; } = 1.0;

    /// How to fill the cross-section at each height level.
    public DrawMode Mode { get; set; } = DrawMode.Free;

    /// Shape style preset for the cross-section outline.
    public DrawShapeStyle Style { get; set; } = DrawShapeStyle.Smooth;

    /// Array of boundary points - X is distance from center (always >= 0), Z is normalized height [0,1].
    /// Ordered from center outward (increasing X).
    public List<DrawnPoint> Points { get; set; } = [];

    /// Primitive shapes placed within this cross-section. Each primitive defines
    /// an area where this cross-section's treatment applies (overriding shape steps).
    public List<LoftPrimitive> Primitives { get; set; } = [];

    /// The area the primitives live in, in their coordinates (X and Y are its lower corner).
    public LayerSketch Sketch { get; set; } = new();

    // =========================================================================
    // Height-axis scaling (user-targeted additive scale, default 1.0)
    // =========================================================================

    /// <summary>
    /// User-controlled additive scale for this cross-section.
    /// Values: 1.0 = normal, >1.0 = grows, &lt;1.0 = shrinks.
    /// This is a target multiplier — cell distributions propagate it gradually
    /// over their height range via additive blending in HollowGenerator.
    /// </summary>
    public double Scale { get; set; } = 1.0;
}

/// <summary>
/// A rectangle in primitive coordinates; by default the whole 0-1 square.
/// </summary>
public class LayerSketch
{
    public double X { get; set; }
    public double Y { get; set; }
    public double Width { get; set; } = 1;
    public double Height { get; set; } = 1;
}

/// <summary>
/// A 2D point stored as distance from center axis and normalized height.
/// </summary>
public class DrawnPoint
{
    /// <summary>Distance from center axis (0 to model radius)</summary>
    public double X { get; set; }

    /// <summary>Normalized height [0,1] where 0 = bottom, 1 = top</summary>
    public double Z { get; set; }
}

/// <summary>
/// A parametric primitive shape placed within a loft cross-section.
/// </summary>
public class LoftPrimitive
{
    /// <summary>
    /// CenterX and CenterZ are normalized to the model, while Width and Height are in model units,
    /// so the two scales differ.
    /// </summary>
    public LoftPrimitiveShape Shape { get; set; } = LoftPrimitiveShape.Round;

    /// Center X: 0 = model axis, 1 = model edge (dummy range 0-1).
    public double CenterX { get; set; } = 0.5;

    /// Center Z: 0 = bottom, 1 = top (dummy range 0-1).
    public double CenterZ { get; set; } = 0.5;

    /// Width in model units. 0 = no extent on this axis.
    public double Width { get; set; } = 0.08;

    /// Height (Z extent) in model units. 0 = no extent.
    public double Height { get; set; } = 0.05;

    /// Rotation in degrees (dummy).
    public double RotationDeg { get; set; } = 0;

    /// Maximum stackable primitives per Loft layer.
    public const int MaxPerLayer = 8;
}
