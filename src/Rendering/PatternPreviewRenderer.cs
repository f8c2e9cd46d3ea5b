using DigitalClay3D.Models;
using PixelPaint = DigitalClay3D.Rendering.CanvasInterop.PixelPaint;

namespace DigitalClay3D.Rendering;

/// <summary>
/// Computes the preview pixels of a background pattern. Every generator works on a square of
/// <c>size</c> pixels that repeats the pattern <c>cells</c> times across.
/// </summary>
public static class PatternPreviewRenderer
{
    public enum Mode { MultiplyPeak, GlazePeak, GlazeWave }

    private const string Ink = "#5b4636";
    private const string Edge = "#2e231b";

    /// <summary>
    /// A 1D pattern varies along x only, so it is drawn as full-height columns. Shaded, each column
    /// takes the grey of its profile height (16 levels); unshaded, columns at half height or more are inked.
    /// </summary>
    public static PixelPaint[] Generate1D(Mode mode, int size, double cells, bool shaded)
    {
        var runs = new Dictionary<string, List<int>>();
        string? last = null;
        for (int x = 0; x < size; x++)
        {
            double f = Frac(x * cells / size);
            double h = mode switch
            {
                Mode.GlazePeak => Math.Exp(-Math.Pow((f - 0.5) / 0.15, 2)),
                Mode.GlazeWave => 0.5 - 0.5 * Math.Cos(2 * Math.PI * f),
                _ => Math.Pow(1 - Math.Abs(2 * f - 1), 2),
            };
            string? color = shaded ? Grey((int)Math.Round(h * 15) * 17) : h >= 0.5 ? Ink : null;
            if (color == null) { last = null; continue; }
            if (color == last) { runs[color][^2]++; continue; }
            if (!runs.TryGetValue(color, out var list)) runs[color] = list = [];
            list.AddRange([x, 0, 1, size]);
            last = color;
        }
        return runs.Select(r => new PixelPaint(r.Key, r.Value.ToArray())).ToArray();
    }

    /// <summary>
    /// Stripe-style 2D patterns in one colour. Shaded, the edge pixels of the stripes come back as
    /// a darker stroke; unshaded there is no stroke.
    /// </summary>
    public static (PixelPaint fill, PixelPaint? stroke) Generate2DSingleColorStripes(Texture2DType type, int size, double cells, bool shaded)
    {
        double cell = size / cells;
        bool On(int x, int y) => type switch
        {
            Texture2DType.FineDiagonal => Frac((x + y) / cell) < 0.2,
            Texture2DType.Diagonal => Frac((x + y) / cell) < 0.5,
            Texture2DType.Horizontal => Frac(y / cell) < 0.5,
            Texture2DType.Vertical => Frac(x / cell) < 0.5,
            Texture2DType.Checkerboard => ((int)Math.Floor(x / cell) + (int)Math.Floor(y / cell)) % 2 == 0,
            Texture2DType.XMesh => Frac((x + y) / cell) < 0.15 || Frac((x - y) / cell) < 0.15,
            Texture2DType.CrossSectional => Frac(x / cell) < 0.15 || Frac(y / cell) < 0.15,
            _ => false,
        };
        bool IsEdge(int x, int y) => !On(x - 1, y) || !On(x + 1, y) || !On(x, y - 1) || !On(x, y + 1);

        var fill = Runs(size, On);
        PixelPaint? stroke = shaded ? new PixelPaint(Edge, Runs(size, (x, y) => On(x, y) && IsEdge(x, y))) : null;
        return (new PixelPaint(Ink, fill), stroke);
    }

    /// <summary>
    /// Round islands, one per cell. Shaded, each island is a dome of four grey rings getting lighter
    /// towards its centre; unshaded it is one flat disc.
    /// </summary>
    public static PixelPaint[] GenerateIslands(int size, double cells, bool shaded)
    {
        double cell = size / cells;
        int levels = shaded ? 4 : 1;
        // Level of a pixel: 0 outside an island, 1..levels from the rim inwards.
        int Level(int x, int y)
        {
            double dx = Frac(x / cell) - 0.5, dy = Frac(y / cell) - 0.5;
            double d = Math.Sqrt(dx * dx + dy * dy) / 0.35;
            return d >= 1 ? 0 : 1 + (int)((1 - d) * levels);
        }
        return Enumerable.Range(1, levels)
            .Select(l => new PixelPaint(shaded ? Grey(60 + 45 * l) : Ink, Runs(size, (x, y) => Math.Min(Level(x, y), levels) == l)))
            .ToArray();
    }

    /// <summary>The shape permanencePaint reads: a list of { color, runs }.</summary>
    public static object[] PaintsForJs(PixelPaint[] paints) =>
        paints.Select(p => (object)new { color = p.Color, runs = p.Runs }).ToArray();

    public static object[] PaintsForJs(PixelPaint fill, PixelPaint? stroke) =>
        PaintsForJs(stroke is null ? [fill] : [fill, stroke]);

    /// <summary>Row runs (height 1) of the pixels that pass the test.</summary>
    private static int[] Runs(int size, Func<int, int, bool> on)
    {
        var runs = new List<int>();
        for (int y = 0; y < size; y++)
            for (int x = 0; x < size; x++)
            {
                if (!on(x, y)) continue;
                int start = x;
                while (x + 1 < size && on(x + 1, y)) x++;
                runs.AddRange([start, y, x - start + 1, 1]);
            }
        return runs.ToArray();
    }

    private static double Frac(double v) => v - Math.Floor(v);

    private static string Grey(int v) => $"#{v:x2}{v:x2}{v:x2}";
}
