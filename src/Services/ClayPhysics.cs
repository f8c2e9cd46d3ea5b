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
    /// <summary>The alternate wall convention; its bodies' heights are scaled by this over the full-resolution value.</summary>
    public const double WallConventionND = 1.5;
}
