namespace DigitalClay3D.Models;

/// <summary>
/// A vessel outline revolved about the vertical axis, read in world units: one unit is
/// <see cref="CeramicModel.RadiusMaxMm"/>, so every radius a model may have lies within
/// 0..<see cref="CeramicModel.MaxRadius"/>. It reads the editor's points (millimetres) each time, so
/// it always shows the profile as it is now.
/// </summary>
public class AxialRevolveProfile(IReadOnlyList<ProfilePoint> source)
{
    public const double WorldUnitMm = CeramicModel.RadiusMaxMm;

    public IReadOnlyList<RevolvePoint> ProfilePoints
        => source.Select(p => new RevolvePoint(p.X / WorldUnitMm, p.Y / WorldUnitMm)).ToList();
}

/// <summary>
/// One outline point: distance from the axis and height, both in world units.
/// </summary>
public readonly record struct RevolvePoint(double Radius, double Y);
