using System.Globalization;
using System.IO.Compression;
using System.Text;
using System.Text.Json;
using DigitalClay3D.Models;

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

    /// <summary>Why the last TryImport call gave nothing; null after a successful import.</summary>
    public string? LastError { get; private set; }

    /// <summary>
    /// Reads the file as picked: a zip holding the .clayon JSON (its first file), or the JSON itself.
    /// </summary>
    public ClayonImportResult? TryImportBytes(byte[] bytes, string displayName, string manufacturer)
    {
        try
        {
            Stream stream = new MemoryStream(bytes);
            // "PK" starts every zip archive.
            using var zip = bytes.Length >= 2 && bytes[0] == 'P' && bytes[1] == 'K' ? new ZipArchive(stream, ZipArchiveMode.Read) : null;
            if (zip != null)
            {
                var entry = zip.Entries.FirstOrDefault(e => e.Name != "");
                if (entry == null) { LastError = $"{displayName} is an empty zip archive."; return null; }
                stream = entry.Open();
            }
            // The reader skips a UTF-8 byte order mark.
            using var reader = new StreamReader(stream, Encoding.UTF8);
            return TryImportText(reader.ReadToEnd(), displayName, manufacturer);
        }
        catch (InvalidDataException ex)
        {
            LastError = $"{displayName} is not a readable zip archive: {ex.Message}";
            return null;
        }
    }

    /// <summary>
    /// Builds a new model from the JSON's "printerSettings" and "chosenShape" objects, starting
    /// from the preset of the given printer manufacturer.
    /// </summary>
    public ClayonImportResult? TryImportText(string json, string displayName, string manufacturer)
    {
        LastError = null;
        JsonElement root;
        try
        {
            root = JsonSerializer.Deserialize<JsonElement>(json, ParseOpts);
        }
        catch (JsonException ex)
        {
            LastError = $"{displayName} is not a readable .clayon file: {ex.Message}";
            return null;
        }
        if (root.ValueKind != JsonValueKind.Object)
        {
            LastError = $"{displayName} is not a readable .clayon file: it holds no JSON object.";
            return null;
        }

        var model = new CeramicModel { Name = Path.GetFileNameWithoutExtension(displayName) };
        model.PrinterPreset = BuildPlatePresets.All.FirstOrDefault(p => p.Manufacturer == manufacturer) ?? model.PrinterPreset;
        var warnings = new List<string>();
        ApplyPrinterSettings(root.TryGetProperty("printerSettings", out var settingsEl) ? settingsEl : default, model, warnings);
        ApplyShapeDesign(root.TryGetProperty("chosenShape", out var shapeEl) ? shapeEl : default, model, warnings);
        return new ClayonImportResult { Model = model, Warnings = warnings, SourceFileName = displayName };
    }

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
        if (apex is not (<= 1.0 or ClayPhysics.WallConventionND))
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
        SetProfileFromPoints(model, SegmentCount: Math.Max(1, (int)Math.Round(Math.Max(lateral, apicalSmooth))), InteriorClamps: shape.TryGetProperty("interior clamps", out var clampsEl) ? clampsEl : ClampRowDefaults(), MaxZ: ClayPhysics.MaxAxisUnits, ApexShift: Math.Abs(apex - ClayPhysics.WallConventionND) < 1e-9 ? ClayPhysics.WallConventionND / ClayPhysics.CsTwistApexShiftFullResolution : 1, BodyEval: shape.TryGetProperty("body", out var bodyEl) ? bodyEl : default, Diameter: diameter);
    }

    /// <summary>
    /// Interior clamps used when the file has none: radii from 0 to the full half-diameter.
    /// </summary>
    private static JsonElement ClampRowDefaults() => JsonSerializer.SerializeToElement(new { min = 0.0, max = 1.0 });

    /// <summary>
    /// Sets the diameter and builds the revolution profile from the body's [x, y, z] points: y is the
    /// height and the radius is the distance from the vertical axis. The points are resampled, in file
    /// order, to SegmentCount segments; radii are scaled so the widest point meets the diameter and held
    /// inside the interior clamps (min/max as fractions of the half-diameter); heights take the same
    /// scale times the apex shift, capped at MaxZ. Fewer than two body points leave the profile as it was.
    /// </summary>
    private static void SetProfileFromPoints(CeramicModel model, int SegmentCount, JsonElement InteriorClamps, double MaxZ, double ApexShift, JsonElement BodyEval, float Diameter)
    {
        model.DiameterMm = Diameter;
        if (BodyEval.ValueKind != JsonValueKind.Array) return;
        var none = new Vec3(double.NaN, double.NaN, double.NaN);
        var body = BodyEval.EnumerateArray().Select(e => GeometryUtil.Vec3Json(e, none)).Where(p => !double.IsNaN(p.X)).ToList();
        var radii = body.Select(p => Math.Sqrt(p[0] * p[0] + p[2] * p[2])).ToList();
        if (body.Count < 2 || radii.Max() <= 0) return;

        double halfDiameter = Diameter / 2.0;
        double scale = halfDiameter / radii.Max();
        double minR = GeometryUtil.GetDoubleOrDefault(InteriorClamps, "min", 0) * halfDiameter;
        double maxR = GeometryUtil.GetDoubleOrDefault(InteriorClamps, "max", 1) * halfDiameter;
        var profile = new List<ProfilePoint>();
        for (int i = 0; i <= SegmentCount; i++)
        {
            double u = (double)i * (body.Count - 1) / SegmentCount;
            int a = Math.Min((int)u, body.Count - 2);
            double t = u - a;
            double r = (radii[a] + (radii[a + 1] - radii[a]) * t) * scale;
            double y = (body[a][1] + (body[a + 1][1] - body[a][1]) * t) * scale * ApexShift;
            profile.Add(new ProfilePoint { X = Math.Clamp(r, minR, Math.Max(minR, maxR)), Y = Math.Min(y, MaxZ) });
        }
        model.RevolutionProfile = profile;
        model.HeightMm = Math.Clamp(profile.Max(p => p.Y), CeramicModel.HeightMinMm, CeramicModel.HeightMaxMm);
    }
}
