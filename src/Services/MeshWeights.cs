namespace DigitalClay3D.Services;

/// <summary>
/// Sampling of the shape profile along the axis.
/// </summary>
public static class MeshWeights
{
    /// <summary>
    /// Height subdivisions of the shape profile.
    /// </summary>
    public const int ShapeProfileSubdivHeight = 64;

    /// <summary>
    /// Trapezoid-rule weight of a sample along the axis: half at the foot and the rim, whole between.
    /// A single sample (lastIndex 0) weighs 1.
    /// </summary>
    public static double ShapeProfileAxisWeightSafe(int index, int lastIndex)
        => lastIndex <= 0 ? 1 : index == 0 || index == lastIndex ? 0.5 : 1;
}
