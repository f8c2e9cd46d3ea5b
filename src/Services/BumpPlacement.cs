namespace DigitalClay3D.Services;

/// <summary>The layout and shape of a bump grid, as <see cref="BumpGridNode"/> hands them over.</summary>
public class BumpPlacementConfiguration
{
    public double CellsAround { get; set; }
    public double CellsTall { get; set; }
    public BumpGridNode.Packing PackingMode { get; set; } = BumpGridNode.Packing.Hex;
    public BumpGridNode.Shape ShapeMode { get; set; } = BumpGridNode.Shape.Bump;
    public double FootprintExpansion { get; set; } = 1.0;
    public double WidthFactor { get; set; } = 1.0;
    public double SharpnessOverride { get; set; }
    public double TailAsymmetry { get; set; }
    public double Jitter { get; set; }
    public int JitterSeed { get; set; }
}

/// <summary>Places shaped bumps on a grid over the surface and evaluates their height.</summary>
public static class BumpPlacement
{
    /// <summary>A value in 0..1 that depends only on the cell and the seed.</summary>
    public static double StableBumpJitterUnit(int column, int row, int seed)
    {
        unchecked
        {
            var h = (uint)column * 0x8DA6B343u ^ (uint)row * 0xD8163841u ^ (uint)seed * 0xCB1AB31Fu;
            h ^= h >> 16; h *= 0x7FEB352Du; h ^= h >> 15; h *= 0x846CA68Bu; h ^= h >> 16;
            return h / (double)uint.MaxValue;
        }
    }

    /// <summary>
    /// The tallest bump (0..1) over the point. Columns run evenly around (CellsAround, wrapping at the
    /// seam) or one per strip of <paramref name="verticalStripUsOverride"/>; rows run up (CellsTall).
    /// Hex and Brick packing shift odd rows by half a cell. A bump spans its cell times the footprint
    /// expansion, the scale multiplier and its jitter (±Jitter), and WidthFactor across; TailAsymmetry
    /// stretches its upper half and shrinks its lower. Points within the rounding epsilon of a bump's
    /// edge count as outside it.
    /// </summary>
    public static double EvaluateBumpModel(
        double axisU,
        double axisH,
        BumpPlacementConfiguration configuration,
        Func<int, int, int, double> jitterAtIndices,
        Func<double, bool> gridStripGreaterThanZero,
        double footprintScaleMultiplier,
        double bumpExtentRoundingEpsilon,
        double[]? verticalStripUsOverride)
    {
        var c = configuration;
        if (!gridStripGreaterThanZero(c.CellsAround) || !gridStripGreaterThanZero(c.CellsTall)) return 0.0;
        var u = axisU - Math.Floor(axisU);
        var strips = verticalStripUsOverride;
        var columns = strips?.Length ?? Math.Max(1, (int)Math.Round(c.CellsAround));
        var x = strips != null ? StripCoordinate(u, strips) : u * columns;
        var y = axisH * c.CellsTall;
        // Sharpness 0 derives from density: finer grids get steeper bumps.
        var k = c.SharpnessOverride > 0 ? c.SharpnessOverride : Math.Max(1.0, Math.Sqrt(columns * c.CellsTall) / 4.0);
        var best = 0.0;
        var row0 = (int)Math.Floor(y);
        for (var row = row0 - 1; row <= row0 + 1; row++)
        {
            var shift = c.PackingMode != BumpGridNode.Packing.Square && (row & 1) == 1 ? 0.5 : 0.0;
            var col0 = (int)Math.Floor(x - shift);
            for (var col = col0 - 1; col <= col0 + 1; col++)
            {
                var jitter = 2.0 * jitterAtIndices((col % columns + columns) % columns, row, c.JitterSeed) - 1.0;
                var size = 0.5 * footprintScaleMultiplier * c.FootprintExpansion * (1.0 + c.Jitter * jitter);
                var dx = x - (col + 0.5 + shift);
                var dy = y - (row + 0.5);
                var nx = dx / (size * c.WidthFactor);
                var ny = dy / (size * (1.0 + c.TailAsymmetry * Math.Sign(dy)));
                best = Math.Max(best, Profile(c.ShapeMode, nx, ny, k, 1.0 - bumpExtentRoundingEpsilon));
            }
        }
        return best;
    }

    // The height of one bump at normalised offsets (±1 = its edge).
    private static double Profile(BumpGridNode.Shape shape, double nx, double ny, double k, double edge)
    {
        var d = Math.Sqrt(nx * nx + ny * ny);
        var square = Math.Max(Math.Abs(nx), Math.Abs(ny));
        return shape switch
        {
            BumpGridNode.Shape.Pyramid => square >= edge ? 0.0 : 1.0 - square,
            _ when d >= edge || double.IsNaN(d) => 0.0,
            BumpGridNode.Shape.Spike => Math.Pow(1.0 - d, k),
            BumpGridNode.Shape.FlatTop => Math.Min(1.0, (1.0 - d) * k),
            BumpGridNode.Shape.Scale => (1.0 - d) * (0.5 + 0.5 * ny),
            _ => Math.Pow(1.0 - d * d, k),
        };
    }

    // Strip i spans strips[i]..strips[i + 1] (the last wraps to strips[0] + 1); the coordinate is
    // i plus the fraction across that strip.
    private static double StripCoordinate(double u, double[] strips)
    {
        if (u < strips[0]) u += 1.0;
        var i = Array.FindLastIndex(strips, b => b <= u);
        var next = i + 1 < strips.Length ? strips[i + 1] : strips[0] + 1.0;
        return i + (u - strips[i]) / Math.Max(next - strips[i], 1e-9);
    }
}
