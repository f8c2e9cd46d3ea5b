using DigitalClay3D.Models;

namespace DigitalClay3D.Services;

/// <summary>
/// Everything a texture node needs to know to compute its value at a single point
/// on a shape's surface. This is the boundary between the graph (which is pure
/// math) and the geometry (which owns the units) — nodes work in 0..1 fractions,
/// and the shape layer translates millimetres into these.
/// </summary>
public class SurfaceContext
{
    /// <summary>Angle around the shape, in radians. 0..2π spans the full circumference.</summary>
    public double Theta;

    /// <summary>Height up the shape as 0..1 of its body (foot to shoulder).</summary>
    public double HeightRatio;

    /// <summary>
    /// Distance from the shape's core axis to this point, normalized as a 0..1 ratio.
    /// </summary>
    public double R;

    /// <summary>Absolute height up the body, in mm — for features that are defined in real distance.</summary>
    public double HeightMm;

    /// <summary>
    /// Radius of the surface before the texture adds its detail, in mm.
    /// </summary>
    public double RadiusBaseMm;
    /// <summary>
    /// Carries the global texture settings that nodes such as BumpGridNode read during evaluation.
    /// </summary>
    public TextureSettings Settings = new();

    /// <summary>Phase around the surface in 0..1 of a full revolution — the x-axis convenience.</summary>
    public double U => Theta / (2.0 * Math.PI);

    /// <summary>Phase up the surface in 0..1 — the y-axis convenience.</summary>
    public double V => HeightRatio;

    /// <summary>A copy of this point moved to another angle and height ratio, for warping nodes.</summary>
    public SurfaceContext At(double theta, double heightRatio)
    {
        var c = (SurfaceContext)MemberwiseClone();
        c.Theta = theta;
        c.HeightRatio = heightRatio;
        return c;
    }
}
