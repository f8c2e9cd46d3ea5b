using System.Text.Json.Serialization;
using DigitalClay3D.Models;

namespace DigitalClay3D.Services;

/// <summary>
/// A node that warps its upstream 2D texture by rotating surface coordinates around the vase
/// axis. <c>Θ' = Θ + DegreesPerHeight · P1 + SnapToCellsAround · round(P2 · cellsAround) · 360/cellsAround</c>.
/// With <c>SnapToCellsAround = 1</c>, each integer P2 crossing maps the texture onto an adjacent cell.
/// </summary>
public class TwistWarpNode : TextureNode
{
    /// <summary>
    /// Upstream texture being warped; when null, Children yields nothing, so graph walks see this
    /// node as a leaf.
    /// </summary>
    public TextureNode? Input;

    /// <summary>Active-coordinate twist applied per unit height. Range −10 to 10.</summary>
    public double DegreesPerHeight = 0.0;

    /// <summary>Snap, in cells around. 0 = smooth twist; 1 = jump to adjacent cell per height band.</summary>
    public double SnapToCellsAround = 0.0;

    /// <summary>
    /// Parameterless constructor marked for System.Text.Json so the node can be rebuilt from saved
    /// graphs with field defaults.
    /// </summary>
    [JsonConstructor]
    public TwistWarpNode() { }

    /// <summary>
    /// P1 and P2 are the height ratio. cellsAround is the input bump grid's CellsAround; any other
    /// input counts as one cell, so the snap turns by whole revolutions and has no effect.
    /// </summary>
    public override double Evaluate(SurfaceContext ctx)
    {
        if (Input == null) return 0.0;
        var cellsAround = Input is BumpGridNode { CellsAround: > 0 } grid ? grid.CellsAround : 1.0;
        var deg = DegreesPerHeight * ctx.HeightRatio
                  + SnapToCellsAround * Math.Round(ctx.HeightRatio * cellsAround) * 360.0 / cellsAround;
        return Input.Evaluate(ctx.At(ctx.Theta + deg * Math.PI / 180.0, ctx.HeightRatio));
    }

    /// <summary>
    /// Yields at most one child, the Input, letting generic graph traversal reach the upstream
    /// node.
    /// </summary>
    public override IEnumerable<TextureNode> Children
    {
        get { if (Input != null) yield return Input; }
    }
}

/// <summary>
/// A node that warps its upstream 2D texture by rotating surface coordinates around the vase
/// axis with a per-height sine wave: <c>Θ' = Θ + sin((P1 · Frequency + Phase) · π) · AmplitudeDegrees</c>.
/// </summary>
public class SineWarpNode : TextureNode
{
    /// <summary>
    /// Upstream texture being warped; null leaves this node with no children.
    /// </summary>
    public TextureNode? Input;

    /// <summary>Wave depth in degrees of rotation. Range 0.1 to 360.</summary>
    public double AmplitudeDegrees = 30.0;

    /// <summary>Cycles per unit height. 1.0 = one full sine cycle over the whole vase.</summary>
    public double Frequency = 1.0;

    /// <summary>Phase offset (cycles fraction, 0..1).</summary>
    public double Phase = 0.0;

    /// <summary>If true, warp angular rotation (Θ); if false, warp height (P1).</summary>
    public bool WarpTheta = false;

    [JsonConstructor]
    public SineWarpNode() { }

    /// <summary>A height warp moves P1 by the wave's degrees as a fraction of 360.</summary>
    public override double Evaluate(SurfaceContext ctx)
    {
        if (Input == null) return 0.0;
        var deg = Math.Sin((ctx.HeightRatio * Frequency + Phase) * Math.PI) * AmplitudeDegrees;
        return WarpTheta
            ? Input.Evaluate(ctx.At(ctx.Theta + deg * Math.PI / 180.0, ctx.HeightRatio))
            : Input.Evaluate(ctx.At(ctx.Theta, ctx.HeightRatio + deg / 360.0));
    }

    /// <summary>
    /// At most one child; with Frequency 1 and Phase 0, P1 = 0.5 gives sin(0.5π) = 1, the full
    /// AmplitudeDegrees.
    /// </summary>
    public override IEnumerable<TextureNode> Children
    {
        get { if (Input != null) yield return Input; }
    }
}

/// <summary>
/// A node that linearly translates its upstream 2D map's entry coordinates by
/// <c>(DeltaTheta, DeltaHeight)</c>. Looking up the input at <c>(Θ − DeltaTheta,
/// P1 − DeltaHeight)</c> effectively shifts the input texture by the given delta in the world.
/// </summary>
public class OffsetWarpNode : TextureNode
{
    /// <summary>
    /// Upstream texture being shifted; null leaves this node with no children.
    /// </summary>
    public TextureNode? Input;

    /// <summary>Angular offset in degrees, applied around the vase. Range −360 to 360.</summary>
    public double DeltaTheta = 0.0;

    /// <summary>Height offset, applied along the vase axis. Range −1 to 1.</summary>
    public double DeltaHeight = 0.0;

    [JsonConstructor]
    public OffsetWarpNode() { }

    public override double Evaluate(SurfaceContext ctx)
        => Input?.Evaluate(ctx.At(ctx.Theta - DeltaTheta * Math.PI / 180.0, ctx.HeightRatio - DeltaHeight)) ?? 0.0;

    /// <summary>
    /// Example: DeltaTheta 90 means the input is read at Θ − 90, so a feature at 0° appears at 90°.
    /// </summary>
    public override IEnumerable<TextureNode> Children
    {
        get { if (Input != null) yield return Input; }
    }
}
