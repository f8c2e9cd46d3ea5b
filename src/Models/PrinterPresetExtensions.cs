namespace DigitalClay3D.Models;

/// <summary>
/// A printer preset is one entry of <see cref="BuildPlatePresets.All"/>, stored by its key.
/// </summary>
public static class PrinterPresetExtensions
{
    /// <summary>
    /// The preset whose key matches (case-insensitive), else the first catalog entry.
    /// </summary>
    public static BuildPlatePreset FromStorageValue(string stored) =>
        BuildPlatePresets.All.FirstOrDefault(p => string.Equals(p.Key, stored, StringComparison.OrdinalIgnoreCase))
        ?? BuildPlatePresets.All[0];

    public static string DisplayName(this BuildPlatePreset preset) => $"{preset.Manufacturer} {preset.Model}";
}
