using System.Globalization;
using System.IO.Compression;
using System.Text;
using System.Text.Json;
using DigitalClay3D.Models;
using DigitalClay3D.Services;

namespace DigitalClay3D.Services;

/// <summary>
/// The topic-specific result of parsing one CLAYON file: the authored model plus optional
/// fallback warnings beyond "is it valid at all".
/// </summary>
public sealed class ClayonImportResult
{
    public CeramicModel Model { get; init; } = null!;
    public List<string> Warnings { get; init; } = [];
    public string SourceFileName { get; init; } = "";
}

/// <summary>
/// Imports ClayOn XR's shareable clay-form format. Design-time only, opt-in toggle.
/// </summary>
public partial class ClayonImportService
{
    /// <summary>
    /// Property names must match exactly; trailing commas and comments are tolerated.
    /// </summary>
    private static readonly JsonSerializerOptions ParseOpts = new() { PropertyNameCaseInsensitive = false, AllowTrailingCommas = true, ReadCommentHandling = JsonCommentHandling.Skip };

    private static void ApplyPrinterSettings(JsonElement settings, CeramicModel model, List<string> warnings)
    {
        if (settings.ValueKind != JsonValueKind.Object)
        {
            // No printer setting is changed; the preset already on the model stays in place.
            warnings.Add($"printerSettings is missing or the wrong type; left at printer preset '{model.PrinterPreset.DisplayName()}'.");
            return;
        }

        // shapeFlow is only reported in a warning and never written to the model.
        if (settings.TryGetProperty("shapeFlow", out var flowEl) && flowEl.ValueKind == JsonValueKind.Number)
        {
            // A .clayon shapeFlow is measured against ClayOn XR's own nozzle diameter, so it is not
            // carried over; the printer preset's own nozzle diameter and shape rate are kept.
            warnings.Add($"printerSettings.shapeFlow ({flowEl.GetDouble().ToString(CultureInfo.InvariantCulture)} as ClayOn XR measures it) is not used directly; the '{model.PrinterPreset.DisplayName()}' preset's own nozzle diameter/shape rate is used as-is.");
        }

        // Out-of-range launch heights are clamped into the model's allowed range, not rejected.
        if (settings.TryGetProperty("launchHeight", out var launchEl) && launchEl.ValueKind == JsonValueKind.Number)
            model.LaunchHeightMm = Math.Clamp(launchEl.GetDouble(), CeramicModel.LaunchHeightMinMm, CeramicModel.LaunchHeightMaxMm);
    }

    private static void ApplyShapeDesign(JsonElement shape, CeramicModel model, List<string> warnings)
    {
        if (shape.ValueKind != JsonValueKind.Object)
        {
            warnings.Add("Chosen Shape is missing or the wrong type; the default Barrel/Limit sphere was kept.");
            return;
        }

        Vec3 scale = shape.TryGetProperty("scale", out var scaleEl) ? GeometryUtil.Vec3Json(scaleEl, Vec3.One) : Vec3.One;
        // Index 1 is height, while 0 and 2 are the horizontal axes.
        if (scale[0] > ClayPhysics.MaxAxisUnits || scale[2] > ClayPhysics.MaxAxisUnits || scale[1] > ClayPhysics.MaxHeightUnits)
            warnings.Add($"Chosen Shape's scale ([{scale[0]}, {scale[1]}, {scale[2]}]) exceeds this ruleset's max dimensions ({CeramicModel.RadiusMinMm}-{CeramicModel.RadiusMaxMm} mm diameter, {CeramicModel.HeightMinMm}-{CeramicModel.HeightMaxMm} mm height); clamped.");

        double maxZ = ClayPhysics.MaxAxisUnits;
        // Only the z-axis scale sets the diameter; a larger x scale just triggers the warning
        // above.
        float diameter = (float)Math.Clamp(scale[2], CeramicModel.RadiusMinMm, CeramicModel.RadiusMaxMm);

        if (shape.TryGetProperty("colour", out var colorEl)
            && colorEl.ValueKind == JsonValueKind.Object
            && colorEl.TryGetProperty("hex", out var hexEl)
            && hexEl.ValueKind == JsonValueKind.String
            && hexEl.GetString() is { } hex)
        {
            // The back-end material is set first because the front-end colour is derived from it.
            model.LMaterial = ColorConversions.BackFromHex(hex);
            // Derived from the back-end value just parsed off the file, never the reverse.
            model.Rgb = ColorConversions.FrontFromBack(model.LMaterial, hex);
        }

        double apex = shape.TryGetProperty("is evaluated at", out var apexEl) && apexEl.ValueKind == JsonValueKind.Number
            ? apexEl.GetDouble()
            : double.NaN;
        // The check passes only for values up to 1.0 or exactly 1.5; NaN from a missing value
        // fails it and warns.
        if (apex is not (<= 1.0 or 1.5))
        {
            warnings.Add(
                $"Chosen Shape's 'is evaluated at' value is missing, or isn't a recognized "
                + $"ClayOn XR wall convention (1.0 or 1.5 - anything hand-edited, or {ClayPhysics.JsToleranceTestApexShift} (JS) vs "
                + $"{ClayPhysics.CsTwistApexShiftFullResolution} (C#, full-resolution build) for the opposite variant's body - to work out which brush "
                + $"strength this was designed against); imported anyway, but its actual field scale can't be confirmed from the file alone. If the exported arrows flow the wrong way after "
                + $"this import, this is one key to check against the file itself.");
        }

        double lateral = shape.TryGetProperty("resolution", out var resEl) ? GeometryUtil.GetDoubleOrDefault(resEl, "lateral", 0) : 0;
        double apicalSmooth = shape.TryGetProperty("resolution", out var resEl2) ? GeometryUtil.GetDoubleOrDefault(resEl2, "apical smoothness", 0) : 0;
        // The segment count is at least 1, taken from the larger of lateral and apical smoothness.
        SetProfileFromPoints(model, SegmentCount: Math.Max(1, (int)Math.Round(Math.Max(lateral, apicalSmooth))), InteriorClamps: shape.TryGetProperty("interior clamps", out var clampsEl) ? clampsEl : ClampRowDefaults(), MaxZ: maxZ, ApexShift: Math.Abs(apex - 2) < 1e-9 ? ClayPhysics.WallConventionND / ClayPhysics.CsTwistApexShiftFullResolution : 1, BodyEval: shape.TryGetProperty("body", out var bodyEl) ? bodyEl : default, Diameter: diameter);
    }
}
