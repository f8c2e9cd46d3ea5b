namespace DigitalClay3D.Models;

/// <summary>
/// 3D point on the vase.
/// </summary>
public record Point3D(double X, double Y, double Z)
{
    /// <summary>
    /// Shared origin instance; records are immutable, so reusing one object is fine.
    /// </summary>
    public static Point3D Zero { get; } = new Point3D(0, 0, 0);
}
