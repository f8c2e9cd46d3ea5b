using DigitalClay3D.Models;

namespace DigitalClay3D.Services;

/// <summary>
/// Closed cross-section outlines centred on the axis, X and Z in the section plane. The farthest
/// point of every shape lies at radius r, and the last point repeats the first to close the outline.
/// </summary>
public static class ShapeTemplates
{
    /// <summary>
    /// Sample count of the smooth outlines; rounded corners use CornerSteps points per corner.
    /// </summary>
    private const int Steps = 64;
    private const int CornerSteps = 8;

    public static List<DrawnPoint> Circle(double r) => Polar(Steps, _ => r);

    public static List<DrawnPoint> Square(double r) => Polygon(r, 4);

    public static List<DrawnPoint> Hexagon(double r) => Polygon(r, 6);

    public static List<DrawnPoint> Triangle(double r) => Polygon(r, 3);

    /// <summary>
    /// The classic parametric heart, centred on its bounding box and scaled to radius r.
    /// </summary>
    public static List<DrawnPoint> Heart(double r)
    {
        var pts = new List<(double X, double Z)>();
        for (var i = 0; i < Steps; i++)
        {
            var t = 2 * Math.PI * i / Steps;
            pts.Add((16 * Math.Pow(Math.Sin(t), 3),
                13 * Math.Cos(t) - 5 * Math.Cos(2 * t) - 2 * Math.Cos(3 * t) - Math.Cos(4 * t)));
        }
        var cx = (pts.Max(p => p.X) + pts.Min(p => p.X)) / 2;
        var cz = (pts.Max(p => p.Z) + pts.Min(p => p.Z)) / 2;
        var scale = r / pts.Max(p => Math.Sqrt((p.X - cx) * (p.X - cx) + (p.Z - cz) * (p.Z - cz)));
        return Close(pts.Select(p => new DrawnPoint { X = (p.X - cx) * scale, Z = (p.Z - cz) * scale }));
    }

    /// <summary>
    /// Star whose tips lie at r and valleys at inner; segments is the total point count, rounded
    /// down to a whole number of points on each of the 2 × points edges (at least one).
    /// </summary>
    public static List<DrawnPoint> Star(double r, double inner, int points, int segments)
    {
        var perEdge = Math.Max(1, segments / (2 * points));
        var corners = Enumerable.Range(0, 2 * points)
            .Select(k => At(k % 2 == 0 ? r : inner, Math.PI / 2 + Math.PI * k / points)).ToList();
        var outline = new List<DrawnPoint>();
        for (var k = 0; k < corners.Count; k++)
        {
            var a = corners[k];
            var b = corners[(k + 1) % corners.Count];
            for (var s = 0; s < perEdge; s++)
            {
                var f = (double)s / perEdge;
                outline.Add(new DrawnPoint { X = a.X + (b.X - a.X) * f, Z = a.Z + (b.Z - a.Z) * f });
            }
        }
        return Close(outline);
    }

    public static List<DrawnPoint> RoundedSquare(double r) => RoundedPolygon(r, 4);

    public static List<DrawnPoint> RoundedHexagon(double r) => RoundedPolygon(r, 6);

    /// <summary>
    /// Bobbin (waisted) outline: full radius along Z, pinched to 60 % along X.
    /// </summary>
    public static List<DrawnPoint> Bobbin(double r, int segments) =>
        Polar(Math.Max(3, segments), a => r * (0.6 + 0.4 * Math.Sin(a) * Math.Sin(a)));

    public static List<DrawnPoint> RoundedTriangle(double r) => RoundedPolygon(r, 3);

    /// <summary>
    /// Four rounded wings between 40 % and 100 % of r.
    /// </summary>
    public static List<DrawnPoint> RoundedWinged(double r) =>
        Polar(Steps, a => r * (0.7 + 0.3 * Math.Cos(4 * a)));

    /// <summary>
    /// Regular n-gon with its corners at radius r, the first corner at the top.
    /// </summary>
    private static List<DrawnPoint> Polygon(double r, int sides) =>
        Close(Enumerable.Range(0, sides).Select(k => At(r, Math.PI / 2 + 2 * Math.PI * k / sides)));

    /// <summary>
    /// Regular n-gon whose corners are arcs of a quarter of r, pulled in so each arc touches radius r.
    /// </summary>
    private static List<DrawnPoint> RoundedPolygon(double r, int sides)
    {
        var c = r / 4;
        var half = Math.PI / sides;
        var outline = new List<DrawnPoint>();
        for (var k = 0; k < sides; k++)
        {
            var corner = Math.PI / 2 + 2 * Math.PI * k / sides;
            var centre = At(r - c, corner);
            for (var s = 0; s <= CornerSteps; s++)
            {
                var arc = At(c, corner - half + 2 * half * s / CornerSteps);
                outline.Add(new DrawnPoint { X = centre.X + arc.X, Z = centre.Z + arc.Z });
            }
        }
        return Close(outline);
    }

    private static List<DrawnPoint> Polar(int count, Func<double, double> radius) =>
        Close(Enumerable.Range(0, count).Select(i => 2 * Math.PI * i / count).Select(a => At(radius(a), a)));

    private static DrawnPoint At(double radius, double angle) =>
        new() { X = radius * Math.Cos(angle), Z = radius * Math.Sin(angle) };

    private static List<DrawnPoint> Close(IEnumerable<DrawnPoint> points)
    {
        var list = points.ToList();
        list.Add(new DrawnPoint { X = list[0].X, Z = list[0].Z });
        return list;
    }
}
