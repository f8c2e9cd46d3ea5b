using System.Collections.Generic;
using System.Linq;

namespace DigitalClay3D.Models;

/// <summary>
/// A reusable catalog entry for a common 3D-printer bed footprint. Selecting a preset snaps the active
/// build plate's shape and dimensions in one call.
/// </summary>
public record BuildPlatePreset(
    string Key,
    string Manufacturer,
    string Model,
    BuildPlateShape Shape,
    double WidthMm,
    double DepthMm,
    double DiameterMm,
    double HeightMm,
    PrinterFamily Family = PrinterFamily.Unknown);

/// <summary>
/// Catalog of built-in printer presets.
/// </summary>
public static class BuildPlatePresets
{
    /// <summary>
    /// Built-in catalog of desktop FDM printers. Round-bed printers list their bounding cylinder.
    /// </summary>
    public static readonly IReadOnlyList<BuildPlatePreset> All = new List<BuildPlatePreset>
    {
        new("x1c", "Bambu Lab", "X1 Carbon", BuildPlateShape.Rectangle, 256.0, 256.0, 256.0, 256.0, PrinterFamily.BambuLab),
        new("p1s", "Bambu Lab", "P1S", BuildPlateShape.Rectangle, 256.0, 256.0, 256.0, 256.0, PrinterFamily.BambuLab),
        new("ender", "Creality", "Ender-3 / Ender-5", BuildPlateShape.Rectangle, 220.0, 220.0, 220.0, 250.0, PrinterFamily.Creality),
        new("kobra", "Anycubic", "Kobra", BuildPlateShape.Rectangle, 250.0, 220.0, 250.0, 250.0, PrinterFamily.Anycubic),
        new("prusamini", "Prusa Research", "Mini / Mini+", BuildPlateShape.Rectangle, 180.0, 180.0, 180.0, 180.0, PrinterFamily.PrusaClassic),
        new("prusamk45", "Prusa Research", "MK4 / MK4S", BuildPlateShape.Rectangle, 255.0, 210.0, 255.0, 220.0, PrinterFamily.PrusaClassic),
        new("bot16", "Delta printer (3D Printer Bot)", "16—mini", BuildPlateShape.Round, 150.0, 150.0, 150.0, 150.0, PrinterFamily.Flashforge),
    };

    /// <summary>
    /// Distinct keeps first-seen order, so "Bambu Lab" is listed once even though two presets name
    /// it.
    /// </summary>
    public static IEnumerable<string> Manufacturers => All.Select(p => p.Manufacturer).Distinct();

    /// <summary>
    /// Snap the given plate to the preset's shape and footprint dimensions.
    /// </summary>
    public static void ApplyTo(BuildPlate plate, BuildPlatePreset preset)
    {
        // Copies key, shape and all four dimensions; Visible is left as it was.
        plate.PresetKey = preset.Key;
        // Both width/depth and diameter are always copied, so switching shape later keeps sensible
        // dimensions.
        plate.Shape = preset.Shape;
        plate.WidthMm = preset.WidthMm;
        plate.DepthMm = preset.DepthMm;
        plate.DiameterMm = preset.DiameterMm;
        plate.HeightMm = preset.HeightMm;
    }
}
