/*
 * Tests ClayonImportService on the same relaxed-JSON sample, given either as text or as a zip
 * holding it. It checks the warnings and the LastError messages for odd, partial or unreadable
 * input. It also checks the Import menu route in MainLayout, which shows the .clayon picker only
 * after AppSettingsService.ExperimentalClayonImport is set. Service() resolves from a new provider
 * each time, so LastError starts fresh per test.
 */
using System.IO.Compression;
using System.Text;
using Bunit;
using DigitalClay3D.Components.Layout;
using DigitalClay3D.Models;
using DigitalClay3D.Services;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.Extensions.DependencyInjection;
using Xunit;

namespace DigitalClay3D.Tests;

public class ClayonImportTests
{
    /// <summary>
    /// The body has three numeric points and one string entry that the import skips. The comment
    /// and trailing comma mean the service must read JSON leniently. The sample also raises
    /// warnings naming shapeFlow and scale.
    /// </summary>
    private const string Valid = """
        { "printerSettings": { "launchHeight": 55, "shapeFlow": 1.2 },
          "chosenShape": { "scale": [100, 200, 500], "colour": { "hex": "#ff0000" }, "is evaluated at": 1.0,
            "resolution": { "lateral": 4, "apical smoothness": 2 }, "interior clamps": { "min": 0.2 },
            "body": [[0, 0, 0], [2, 1, 0], [0, 2, 1], "skipped"] },
          // comments and trailing commas are allowed
        }
        """;

    /// <summary>
    /// A new provider per call, so each test sees its own service and LastError.
    /// </summary>
    private static ClayonImportService Service() => TestApp.NewServices().GetRequiredService<ClayonImportService>();

    private static byte[] Zip(string text)
    {
        var ms = new MemoryStream();
        // leaveOpen keeps the MemoryStream usable after the archive is disposed. The writer is
        // disposed first, flushing the text into the entry, then the archive writes its directory,
        // and only after both does ToArray read a complete zip.
        using (var zip = new ZipArchive(ms, ZipArchiveMode.Create, true))
        using (var w = new StreamWriter(zip.CreateEntry("vase.clayon").Open()))
            w.Write(text);
        return ms.ToArray();
    }

    [Theory]
    [InlineData(false)]
    [InlineData(true)]
    public void Valid_file_as_text_or_zip_builds_the_model(bool zipped)
    {
        var svc = Service();
        // Both routes use the same file name and manufacturer, so the assertions below must hold
        // for either.
        var r = zipped ? svc.TryImportBytes(Zip(Valid), "vase.clayon", "Creality") : svc.TryImportText(Valid, "vase.clayon", "Creality");

        Assert.NotNull(r);
        var m = r.Model;
        Assert.Equal(CeramicModel.LaunchHeightMaxMm, m.LaunchHeightMm);
        Assert.Equal(new Rgb(255, 0, 0), m.Rgb);
        Assert.Equal(CeramicModel.RadiusMaxMm, m.DiameterMm, 6);
        Assert.Equal("Creality", m.PrinterPreset.Manufacturer);
        // 4 segments over the 3 readable points; the widest point meets half the diameter.
        Assert.Equal(5, m.RevolutionProfile.Count);
        Assert.Equal(CeramicModel.RadiusMaxMm / 2, m.RevolutionProfile.Max(p => p.X), 6);
        Assert.Equal(0, m.RevolutionProfile[0].Y);
        Assert.Equal(30, m.RevolutionProfile[0].X, 6); // held at the 0.2 interior clamp
        Assert.Equal(150, m.RevolutionProfile[2].X, 6);
        Assert.Equal(75, m.RevolutionProfile[2].Y, 6);
        Assert.Contains(r.Warnings, w => w.Contains("shapeFlow"));
        Assert.Contains(r.Warnings, w => w.Contains("scale"));
    }

    [Fact]
    public void The_alternate_wall_convention_shifts_the_heights()
    {
        // Only the "is evaluated at" value changes, from 1.0 to 1.5. The middle height must become
        // 75 × WallConventionND / CsTwistApexShiftFullResolution, and 1.5 must be accepted without
        // a warning about that key.
        var r = Service().TryImportText(Valid.Replace("\"is evaluated at\": 1.0", "\"is evaluated at\": 1.5"), "vase.clayon", "Creality");

        Assert.NotNull(r);
        Assert.Equal(75 * ClayPhysics.WallConventionND / ClayPhysics.CsTwistApexShiftFullResolution, r.Model.RevolutionProfile[2].Y, 6);
        Assert.DoesNotContain(r.Warnings, w => w.Contains("'is evaluated at'"));
    }

    /// <summary>
    /// The rows cover a missing chosenShape, a chosenShape that is an array, a shape with no "is
    /// evaluated at", and one whose value is a string. Every row must still return a result
    /// carrying the matching warning.
    /// </summary>
    [Theory]
    [InlineData("""{ "printerSettings": {} }""", "Chosen Shape is missing")]
    [InlineData("""{ "printerSettings": {}, "chosenShape": [1] }""", "Chosen Shape is missing")]
    [InlineData("""{ "chosenShape": { "body": [[1, 0, 0], [1, 9, 0]] } }""", "'is evaluated at'")]
    [InlineData("""{ "printerSettings": {}, "chosenShape": { "is evaluated at": "high" } }""", "'is evaluated at'")]
    public void Missing_or_odd_parts_warn_and_still_import(string json, string warning)
    {
        var r = Service().TryImportText(json, "odd.clayon", "Creality");

        Assert.NotNull(r);
        Assert.Contains(r.Warnings, w => w.Contains(warning));
        // When the chosen shape is missing or not an object, the diameter must stay at a new
        // CeramicModel's default.
        if (warning.StartsWith("Chosen"))
            Assert.Equal(new CeramicModel().DiameterMm, r.Model.DiameterMm);
    }

    [Theory]
    [InlineData(new byte[] { 0, 255, 3, 7 })]
    [InlineData(new byte[] { (byte)'P', (byte)'K', 3, 4, 9, 9 })]
    public void Unreadable_bytes_fail_with_a_reason(byte[] bytes)
    {
        var svc = Service();
        // Bytes that are neither readable text nor a complete archive give null, and LastError
        // names the file.
        Assert.Null(svc.TryImportBytes(bytes, "bad.clayon", "Creality"));
        Assert.Contains("bad.clayon", svc.LastError);
        // The same service is reused, and LastError must now hold the second call's message: a
        // proper zip whose entry is not JSON.
        Assert.Null(svc.TryImportBytes(Zip("not json"), "bad.clayon", "Creality"));
        Assert.Contains("not a readable .clayon", svc.LastError);
    }

    [Fact]
    public void Import_menu_offers_clayon_only_with_the_setting_and_imports_through_the_page()
    {
        using var ctx = TestApp.NewContext();
        var cut = ctx.Render<MainLayout>();
        // Clicks Import and keeps only the file inputs whose markup mentions .clayon. The returned
        // count shows whether the .clayon option is offered at all.
        IReadOnlyList<IRenderedComponent<InputFile>> OpenImport()
        {
            cut.FindAll("button.menu-title").Single(b => b.TextContent == "Import").Click();
            return cut.FindComponents<InputFile>().Where(f => f.Markup.Contains(".clayon")).ToList();
        }
        // In a new context the setting is off, so no .clayon input may appear.
        Assert.Empty(OpenImport());

        ctx.Services.GetRequiredService<AppSettingsService>().ExperimentalClayonImport = true;
        cut.FindAll("button.menu-title").Single(b => b.TextContent == "Import").Click();
        // The malformed text must surface on the page as the same "not a readable .clayon" message
        // the service gives.
        OpenImport().Single().UploadFiles(InputFileContent.CreateFromBinary(Encoding.UTF8.GetBytes("{oops"), "bad.clayon"));
        cut.WaitForAssertion(() => Assert.Contains("not a readable .clayon", cut.Markup));

        OpenImport().Single().UploadFiles(InputFileContent.CreateFromText(Valid, "vase.clayon"));
        // Through the page, Valid must import with exactly two warnings, and the shapeFlow one
        // must be shown in the markup.
        cut.WaitForAssertion(() => Assert.Contains("Imported 'vase.clayon' with 2 warning(s).", cut.Find(".status-line").TextContent));
        Assert.Contains("shapeFlow", cut.Markup);
    }
}
