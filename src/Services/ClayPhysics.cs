using DigitalClay3D.Models;

namespace DigitalClay3D.Services;

/// <summary>
/// Limits and wall-convention values used when reading a .clayon shape.
/// </summary>
public static class ClayPhysics
{
    /// <summary>Largest horizontal scale (mm) a shape may have: the model's largest diameter.</summary>
    public const double MaxAxisUnits = CeramicModel.RadiusMaxMm;
    /// <summary>Largest height scale (mm) a shape may have.</summary>
    public const double MaxHeightUnits = CeramicModel.HeightMaxMm;

    /// <summary>"is evaluated at" value of a body built by the JS tolerance test.</summary>
    public const double JsToleranceTestApexShift = 2.5;
    /// <summary>"is evaluated at" value of a body built by the full-resolution C# build.</summary>
    public const double CsTwistApexShiftFullResolution = 2.0;
    /// <summary>The wall convention a full-resolution body's heights are rescaled to.</summary>
    public const double WallConventionND = 1.5;
}
