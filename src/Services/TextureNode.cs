using DigitalClay3D.Models;

namespace DigitalClay3D.Services;

/// <summary>
/// A node in a texture's procedural graph. Evaluating the root node at a point on
/// the surface yields a value the shape layer turns into radial displacement.
/// </summary>
public abstract class TextureNode
{
    public string Label { get; set; } = "";

    /// <summary>
    /// Called once per surface point, so implementations should not keep per-call state.
    /// </summary>
    public abstract double Evaluate(SurfaceContext ctx);

    /// <summary>
    /// The base implementation yields no children. None of the node types here override it, so
    /// walking a tree through Children visits only the root.
    /// </summary>
    public virtual IEnumerable<TextureNode> Children
    {
        get
        {
            yield break;
        }
    }
}

public class TextureGraph
{
    public string Name { get; set; } = "";
    public string Description { get; set; } = "";
    public TextureNode? Root { get; set; }

    /// <summary>
    /// A built-in deformation as a graph. None is flat; CheckboardIn/Out alternate between 0 and
    /// −depth/+depth over 12 cells around and 8 up (the sign of sin around × sin up, stepped).
    /// </summary>
    public static TextureGraph LegacyTexture(DeformationPreset preset, double depth)
    {
        if (preset == DeformationPreset.None)
            return new TextureGraph { Name = "None", Description = "Flat", Root = new ConstantNode { Value = 0.0 } };
        var cells = new MathNode
        {
            Operation = MathOp.Multiply,
            A = new SineNode { Along = SurfaceAxis.Circumference, Frequency = 6 },
            B = new SineNode { Along = SurfaceAxis.Height, Frequency = 4 },
        };
        var pressIn = preset == DeformationPreset.CheckboardIn;
        return new TextureGraph
        {
            Name = pressIn ? "Checkboard In" : "Checkboard Out",
            Description = pressIn ? "Checkerboard pressed in" : "Checkerboard pressed out",
            Root = new MathNode
            {
                Operation = MathOp.Multiply,
                A = new ThresholdNode { Input = cells, Edge = 0.0, Softness = 0.01 },
                B = new ConstantNode { Value = pressIn ? -depth : depth },
            },
        };
    }
}

/// <summary>A flat value, the same everywhere.</summary>
public class ConstantNode : TextureNode
{
    public double Value;

    public override double Evaluate(SurfaceContext ctx) => Value;
}

/// <summary>Blends between two values along an axis of the surface.</summary>
public class GradientNode : TextureNode
{
    /// <summary>What runs along the gradient. Height is 0..1; Circumference wraps around once.</summary>
    public SurfaceAxis Along = SurfaceAxis.Height;
    public double Start;
    public double End;

    /// <summary>How one edge reaches the other.</summary>
    public CurveShape Curve = CurveShape.Smooth;

    public override double Evaluate(SurfaceContext ctx)
    {
        // With Circumference, U runs from 0 to 1 around one revolution. For example, a Theta of π
        // gives a raw value of 0.5.
        var raw = Along == SurfaceAxis.Height ? ctx.HeightRatio : ctx.U;
        var t = PointCurve.Shape(raw, 0, 1, Curve);
        // For example, with a Linear curve, raw 0.5, Start 1 and End 2, the result is 1.5.
        return Start + t * (End - Start);
    }
}

/// <summary>
/// A wave repeating around the circumference (<see cref="SurfaceAxis.Circumference"/>)
/// or up the height (<see cref="SurfaceAxis.Height"/>) of the surface. Frequency is in
/// periods; Phase offsets the wave in 0..1 of a period. Output is -1..1.
/// </summary>
public class SineNode : TextureNode
{
    public SurfaceAxis Along = SurfaceAxis.Circumference;
    public double Frequency;
    public double Phase;

    public bool ScalesWithDensity;

    public override double Evaluate(SurfaceContext ctx)
    {
        var pos = Along == SurfaceAxis.Circumference ? ctx.U : ctx.HeightRatio;
        // For example, with Frequency 6, U 0.25 and Phase 0, the sine argument is 3π, so the
        // result is 0.
        return Math.Sin(2.0 * Math.PI * (pos * Frequency + Phase));
    }
}

/// <summary>
/// A 2D grid of shaped bumps placed over the surface.
/// </summary>
public class BumpGridNode : TextureNode
{
    /// <summary>target columns around in Aligned mode (0 = use TextureSettings)</summary>
    public double CellsAround;

    /// <summary>target rows up in Aligned mode (0 = use TextureSettings)</summary>
    public double CellsTall;

    /// <summary>Packing mode</summary>
    public Packing PackingMode = Packing.Hex;

    /// <summary>Shape mode</summary>
    public Shape ShapeMode = Shape.Bump;

    /// <summary>footprint expansion (1.0 = normal grid)</summary>
    public double FootprintExpansion = 1.0;

    /// <summary>width factor along the surface</summary>
    public double WidthFactor = 1.0;

    /// <summary>sharpness override (0 = derive from density)</summary>
    public double SharpnessOverride;

    /// <summary>tail asymmetry (signed)</summary>
    public double TailAsymmetry;

    /// <summary>cell-to-cell scale jitter</summary>
    public double Jitter;

    /// <summary>jitter seed</summary>
    public int JitterSeed;

    public enum Packing
    {
        Square,
        Hex,
        Brick,
    }

    public enum Shape
    {
        Bump,
        Spike,
        FlatTop,
        Pyramid,
        Scale,
    }

    public override double Evaluate(SurfaceContext ctx)
    {
        var cfg = new BumpPlacementConfiguration { CellsAround = CellsAround, CellsTall = CellsTall, PackingMode = PackingMode,
            ShapeMode = ShapeMode, FootprintExpansion = FootprintExpansion, WidthFactor = WidthFactor, SharpnessOverride = SharpnessOverride,
            TailAsymmetry = TailAsymmetry, Jitter = Jitter, JitterSeed = JitterSeed };
        var sketch = ctx.Settings.CurrentStockSketch;
        var axes = StockSketchPreviewMath.DominantAxes(sketch);
        // A degenerate sketch with no usable span yields no bumps at all.
        if (axes.containerSpanMm <= 1e-6) return 0.0;

        var interior = StockSketchPreviewMath.SamplePreviewPoint(ctx.HeightRatio, ctx.U, sketch);
        if (interior.localRMm <= 1e-6) return 0.0;

        // Reconstruct the cylindrical radial component from the interior profile,
        // using the sketch boundary profiles.
        var gearMultiplier = ctx.Settings.GearModeIndex switch { 0 => 1, 1 => 3, 2 => 5, 3 => 7, _ => 1 };
        var radiusMinForGear = StockSketchPreviewMath.RadialMinForGearTierMm(gearMultiplier, sketch);
        var boundaryBase = StockSketchPreviewMath.SampleBoundary(ctx.HeightRatio * axes.containerSpanMm, sketch);
        var rBase = StockSketchPreviewMath.PreviewRadialMagnitudeMm(
            boundaryBase,
            radiusMinForGear,
            StockSketchPreviewMath.RadialDisplayCapMm(ctx.Settings));
        // If the sketch boundary gives no radius, the context's base radius is used in its place.
        // In that case oldD becomes 0 and the early return below fires.
        if (rBase <= 1e-6) rBase = ctx.RadiusBaseMm;

        var oldD = (ctx.RadiusBaseMm - rBase) / Math.Max(rBase, 1e-6);
        var newD = (interior.localRMm - rBase) / Math.Max(rBase, 1e-6);
        // This guard also protects the division by oldD in the scale step.
        if (oldD <= 1e-6) return 0.0;

        // If new formula: R_new + r * D_new * (R_new / R_old) == R_new + r * D_old
        // (R_new / R_old) = 1 + (D_new - D_old) / D_old
        var scale = 1.0 + (newD - oldD) / oldD;

        // A vertical strip override is built only under IgnoreSeam. Every other policy passes
        // null.
        var stripUs = (VerticalBoundaryPolicy)ctx.Settings.VerticalBoundaryPolicyIndex switch
        {
            VerticalBoundaryPolicy.IgnoreSeam => TextureGraphIo.TransformationStripUs(
                StockSketchBricks.Us(sketch),
                ctx.Settings.CylinderAxisRotationRadians),
            _ => null,
        };
        return BumpPlacement.EvaluateBumpModel(
            axisU: ctx.U,
            axisH: ctx.HeightRatio,
            configuration: cfg,
            jitterAtIndices: BumpPlacement.StableBumpJitterUnit,
            gridStripGreaterThanZero: z => ctx.Settings.GridStepGreaterThanZero(z),
            footprintScaleMultiplier: scale,
            bumpExtentRoundingEpsilon: 0.001,
            verticalStripUsOverride: stripUs);
    }
}

/// <summary>
/// Smooth, non-repeating variation — useful for breaking up the appearance across
/// a piece without regular tiling.
///
/// Samples noise from two independently placed bands (circumference or height each):
/// frequency, octaves, persistence, and seed for both channels. Wrap controls whether each axis tiles.
/// </summary>
public class NoiseNode : TextureNode
{
    public double Frequency;
    public int Octaves;
    public double Persistence;
    public int Seed;

    public SurfaceAxis AlongA = SurfaceAxis.Circumference;
    public SurfaceAxis AlongB = SurfaceAxis.Height;

    /// <summary>Tile channel A across its periodic domain.</summary>
    public bool TileA = true;

    /// <summary>Tile channel B across its periodic domain.</summary>
    public bool TileB = false;

    public override double Evaluate(SurfaceContext ctx)
    {
        double Channel(
            SurfaceContext c,
            SurfaceAxis axis,
            double freq,
            int octaves,
            double persistence,
            int seed,
            bool tile
        )
        {
            if (!tile)
            {
                // An unwrapped circumference coordinate is stretched by the marker and cane counts
                // from TextureSettings, multiplied by the frequency.
                var coord = axis == SurfaceAxis.Circumference
                    ? c.U * freq * (TextureSettings.UMarkers + TextureSettings.CandyCanes)
                    : c.HeightRatio * freq;
                return NoiseField.FractalNoiseBand(coord, octaves, persistence, seed);
            }

            // When wrapping is on, both surface coordinates are passed so the band noise can be
            // made periodic.
            return StepField.SurfaceWrappedBandNoise(c.HeightRatio, c.U, axis, freq, octaves, persistence, seed);
        }

        var a = Channel(
            ctx,
            AlongA,
            Frequency,
            Octaves,
            Persistence,
            Seed,
            TileA);
        var b = Channel(
            ctx,
            AlongB,
            Frequency,
            Octaves,
            Persistence,
            ~Seed,
            TileB);
        // The output is the mean of the two channels, which keeps it within the range of a single
        // channel.
        return 0.5 * (a + b);
    }
}
