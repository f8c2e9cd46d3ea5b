using DigitalClay3D.Models;

namespace DigitalClay3D.Services;

/// <summary>
/// A built-in vessel: overall size in millimetres and its outline as (radius, height) points in millimetres.
/// </summary>
public sealed record VesselPreset(string Id, string Name, double HeightMm, double DiameterMm, (double R, double Y)[] Profile);

/// <summary>
/// Built-in vessel presets.
/// </summary>
public static class PresetStore
{
    public static readonly IReadOnlyList<VesselPreset> Presets =
    [
        new("cylinder", "Cylinder", 150, 100, [(50, 0), (50, 150)]),
        new("bowl", "Bowl", 80, 160, [(40, 0), (65, 30), (78, 60), (80, 80)]),
        new("vase", "Vase", 220, 120, [(40, 0), (60, 60), (45, 150), (30, 190), (38, 220)]),
        new("mug", "Mug", 100, 85, [(38, 0), (42, 50), (42.5, 100)]),
    ];

    /// <summary>Replaces the target's size and revolution outline with the preset's.</summary>
    public static void Apply(VesselPreset preset, CeramicModel target)
    {
        target.HeightMm = preset.HeightMm;
        target.DiameterMm = preset.DiameterMm;
        target.RevolutionProfile = preset.Profile.Select(p => new ProfilePoint { X = p.R, Y = p.Y }).ToList();
    }
}
