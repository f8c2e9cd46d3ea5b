/*
 * Holds a fixed, ordered list of closed cross-section shapes for pickers to show by name and
 * glyph. Each entry's Build delegate produces the shape's points from one integer; entries with a
 * ParameterLabel pass it on as a segment count, and the others ignore it.
 */
using DigitalClay3D.Models;

namespace DigitalClay3D.Services;

/// <summary>
/// Cross-section templates - closed polygons, unlike the open polylines of
/// <see cref="ProfileTemplates"/>.
/// </summary>
public static class CrossSectionTemplates
{
    /// <summary>
    /// The one size argument passed to every shape builder.
    /// </summary>
    private const double R = 0.7;

    /// <summary>
    /// The range fields apply only when ParameterLabel is set; for Star the integer defaults to 36
    /// and ranges from 20 to 80.
    /// </summary>
    public sealed record Template(
        string Name,
        string Glyph,
        Func<int, List<DrawnPoint>> Build,
        string? ParameterLabel = null,
        int DefaultValue = 0,
        int MinValue = 0,
        int MaxValue = 0);

    /// <summary>
    /// Its order is the order callers receive through All.
    /// </summary>
    private static readonly IReadOnlyList<Template> _all = new List<Template>
    {
        new("Circle", "\u25ef", _ => ShapeTemplates.Circle(R)),
        new("Square", "\u25a1", _ => ShapeTemplates.Square(R)),
        new("Hexagon", "\u2b21", _ => ShapeTemplates.Hexagon(R)),
        new("Triangle", "\u25b3", _ => ShapeTemplates.Triangle(R)),
        new("Heart", "\u2661", _ => ShapeTemplates.Heart(R)),
        new("Star", "\u2606", segments => ShapeTemplates.Star(R, inner: 0.35, points: 5, segments: segments),
            ParameterLabel: "Sides", DefaultValue: 36, MinValue: 20, MaxValue: 80),
        new("Rounded Square", "\u25a2", _ => ShapeTemplates.RoundedSquare(R)),
        new("Rounded Hexagon", "\u2b22", _ => ShapeTemplates.RoundedHexagon(R)),
        new("Bobbin", "\u29d6", segments => ShapeTemplates.Bobbin(R, segments: segments),
            ParameterLabel: "Sides", DefaultValue: 43, MinValue: 20, MaxValue: 80),
        new("Rounded Triangle", "\u25b5", _ => ShapeTemplates.RoundedTriangle(R)),
        new("Rounded Winged", "\u2731", _ => ShapeTemplates.RoundedWinged(R))
    };

    public static IReadOnlyList<Template> All => _all;
}
