/*
 * Tests FileService for .claydesign save and load and for OBJ export, and LibraryService for
 * saving, listing, loading and deleting. It also covers BuildPlatePresets, CrossSectionTemplates,
 * and the File, Import, Export and Library menus of MainLayout. All files go under
 * TestApp.AppData. Radius gives a drawn point's distance from the vertical axis in the X–Z plane,
 * which the template tests compare with 0.7 and 0.35.
 */
using System.Globalization;
using Bunit;
using DigitalClay3D.Components.Layout;
using DigitalClay3D.Models;
using DigitalClay3D.Services;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.Extensions.DependencyInjection;
using Xunit;

namespace DigitalClay3D.Tests;

public class LibraryTests
{
    private static double Radius(DrawnPoint p) => Math.Sqrt(p.X * p.X + p.Z * p.Z);

    [Fact]
    public async Task ClaydesignRoundTripKeepsProfileTextureAndPlate_NullGivesFreshModel()
    {
        var files = TestApp.NewServices().GetRequiredService<FileService>();
        var model = new CeramicModel { Name = "Vase" };
        model.RevolutionProfile.Add(new ProfilePoint { X = 1.5, Y = 2.5 });
        model.Texture.Type2D = Texture2DType.Checkerboard;
        model.Texture.TextureAmplitude = 4.25;
        // The bot16 preset must give a round 150 mm plate that survives the save and load round
        // trip.
        BuildPlatePresets.ApplyTo(model.BuildPlate, BuildPlatePresets.All.Single(p => p.Key == "bot16"));
        var path = Path.Combine(TestApp.AppData, "vase.claydesign");

        await files.SaveModelAsync(model, path);
        var back = await files.LoadModelAsync(path);

        Assert.Equal((1.5, 2.5), (back.RevolutionProfile.Single().X, back.RevolutionProfile.Single().Y));
        Assert.Equal((Texture2DType.Checkerboard, 4.25), (back.Texture.Type2D, back.Texture.TextureAmplitude));
        Assert.Equal(("bot16", BuildPlateShape.Round, 150.0), (back.BuildPlate.PresetKey, back.BuildPlate.Shape, back.BuildPlate.DiameterMm));

        // A file holding JSON null must load as a new CeramicModel, with an empty name and no
        // profile points.
        await File.WriteAllTextAsync(path, "null");
        var fresh = await files.LoadModelAsync(path);
        Assert.Equal("", fresh.Name);
        Assert.Empty(fresh.RevolutionProfile);
    }

    [Fact]
    public async Task ExportObjWritesVerticesAndOneBasedFaces()
    {
        var files = TestApp.NewServices().GetRequiredService<FileService>();
        var path = Path.Combine(TestApp.AppData, "tri.obj");
        // The culture is restored in finally so later tests do not run under de-DE.
        var culture = CultureInfo.CurrentCulture;
        CultureInfo.CurrentCulture = new CultureInfo("de-DE"); // comma decimals must not reach the file
        // Vertices are flat x, y, z triples and faces are index triples. OBJ counts from 1, so
        // indices 0, 1, 2 must come out as "f 1 2 3", with six-decimal coordinates.
        try { await files.ExportObjAsync([0, 0, 0, 1.5, 0, 0, 0, 2, 0], [0, 1, 2], path); }
        finally { CultureInfo.CurrentCulture = culture; }

        Assert.Equal(
            ["v 0.000000 0.000000 0.000000", "v 1.500000 0.000000 0.000000", "v 0.000000 2.000000 0.000000", "f 1 2 3"],
            await File.ReadAllLinesAsync(path));
    }

    [Fact]
    public async Task LibrarySavesListsNewestFirstAndDeletes()
    {
        var lib = TestApp.NewServices().GetRequiredService<LibraryService>();
        // The library folder must lie under app data and start empty.
        Assert.StartsWith(TestApp.AppData, lib.FolderPath);
        Assert.Empty(await lib.ListAsync());

        // Bowl's four image bytes become Bowl.png. Cup's empty array leaves it with no thumbnail,
        // so its ThumbnailPath is null.
        var bowl = (await lib.SaveFromViewportAsync(new CeramicModel { Name = "Bowl" }, [0x89, 0x50, 0x4E, 0x47]))!;
        // Bowl is backdated five minutes so it is older than Cup however fast the test runs, which
        // fixes the newest-first order.
        File.SetLastWriteTimeUtc(bowl.ProjectPath, DateTime.UtcNow.AddMinutes(-5));
        var cup = (await lib.SaveFromViewportAsync(new CeramicModel { Name = "Cup a/b", TemplateCategory = "Cups" }, []))!;

        // A slash in the name is replaced by an underscore in both the entry name and the file
        // name.
        Assert.Equal("Cup a_b", cup.Name);
        Assert.Equal(Path.Combine(lib.FolderPath, "Cup a_b.claydesign"), cup.ProjectPath);
        var list = await lib.ListAsync();
        Assert.Equal(["Cup a_b", "Bowl"], list.Select(e => e.Name));
        // A model with no TemplateCategory is listed as Uncategorized.
        Assert.Equal(["Cups", "Uncategorized"], list.Select(e => e.Category));
        Assert.Equal([null, Path.Combine(lib.FolderPath, "Bowl.png")], list.Select(e => e.ThumbnailPath));

        // A leftover .tmp file beside Bowl's project must be removed by DeleteAsync together with
        // the project and its PNG, leaving only Cup's file.
        var tmp = Path.Combine(lib.FolderPath, "Bowl.claydesign.tmp");
        await File.WriteAllTextAsync(tmp, "");
        Assert.True(await lib.DeleteAsync(bowl.ProjectPath));
        Assert.Equal(["Cup a_b.claydesign"], Directory.GetFiles(lib.FolderPath).Select(Path.GetFileName));
        // Deleting an entry that is already gone still returns true.
        Assert.True(await lib.DeleteAsync(bowl.ProjectPath));

        // A truncated file is listed as Uncategorized beside the others, and does not open.
        await File.WriteAllTextAsync(Path.Combine(lib.FolderPath, "Broken.claydesign"), "{\"Name\":");
        list = await lib.ListAsync();
        // Broken was written last, so newest-first puts it ahead of Cup.
        Assert.Equal([("Broken", "Uncategorized"), ("Cup a_b", "Cups")], list.Select(e => (e.Name, e.Category)));
        Assert.Null(await lib.LoadModelAsync(list[0]));
    }

    [Fact]
    public async Task MainScreenMenusSaveListOpenDeleteImportAndExport()
    {
        using var ctx = TestApp.NewContext();
        var cut = ctx.Render<MainLayout>();
        string Status() => cut.Find(".status-line").TextContent;
        // Menu clicks the title, then retries inside WaitForAssertion until an item starting with
        // the given text has rendered and been clicked.
        void Menu(string title, string item)
        {
            cut.FindAll(".menu-title").First(b => b.TextContent.Trim() == title).Click();
            cut.WaitForAssertion(() => cut.FindAll(".menu-item").First(b => b.TextContent.Trim().StartsWith(item)).Click());
        }
        // Exports the current model to UserModels/<stem>.claydesign and reads back its Name. This
        // shows which model the page currently holds.
        async Task<string> ExportedName(string stem)
        {
            Menu("Export", "Clay project");
            var path = Path.Combine(TestApp.AppData, "UserModels", stem + ".claydesign");
            cut.WaitForAssertion(() => Assert.Equal($"Exported to {path}", Status()));
            return (await ctx.Services.GetRequiredService<FileService>().LoadModelAsync(path)).Name;
        }

        Menu("File", "Save to library");
        cut.Find(".prompt-input").Input("Tall vase");
        cut.Find(".prompt-ok").Click();
        cut.WaitForAssertion(() => Assert.Equal("Saved 'Tall vase' to the library.", Status()));

        cut.FindAll(".menu-title").First(b => b.TextContent.Trim() == "Import").Click();
        // A valid project import makes its model current, which the Export check named "other"
        // then confirms.
        cut.WaitForComponent<InputFile>().UploadFiles(InputFileContent.CreateFromText("{\"Name\":\"Other\"}", "other.claydesign"));
        cut.WaitForAssertion(() => Assert.Equal("Imported 'other.claydesign'.", Status()));
        Assert.Equal("Other", await ExportedName("other"));
        cut.FindAll(".menu-title").First(b => b.TextContent.Trim() == "Import").Click();
        // Text that is not JSON must give a status starting with "could not be imported".
        cut.WaitForComponent<InputFile>().UploadFiles(InputFileContent.CreateFromText("not json", "bad.claydesign"));
        cut.WaitForAssertion(() => Assert.StartsWith("'bad.claydesign' could not be imported", Status()));

        Menu("File", "Library");
        // Only the saved vase is listed; the imported model was never saved to the library.
        cut.WaitForAssertion(() => Assert.Equal("Tall vase", cut.Find(".library-name").TextContent));
        Assert.Equal("Uncategorized", cut.Find(".library-category").TextContent);
        cut.Find(".library-open").Click();
        // Opening an entry closes the panel and makes that model current, so the export that
        // follows reads back "Tall vase".
        cut.WaitForAssertion(() => Assert.Empty(cut.FindAll(".library-panel")));
        Assert.Equal("Tall vase", await ExportedName("Tall vase"));

        Menu("File", "Library");
        cut.WaitForAssertion(() => cut.Find(".library-delete").Click());
        // Cancelling the confirmation keeps the entry, and confirming removes it from both the
        // panel and the library folder.
        cut.Find(".confirm-cancel").Click();
        Assert.Single(cut.FindAll(".library-entry"));
        cut.Find(".library-delete").Click();
        cut.Find(".confirm-ok").Click();
        cut.WaitForAssertion(() => Assert.Empty(cut.FindAll(".library-entry")));
        Assert.Empty(await ctx.Services.GetRequiredService<LibraryService>().ListAsync());
    }

    [Fact]
    public void PresetSnapsPlateKeepsVisible_ManufacturersOnceInOrder()
    {
        // Visible is set before applying any preset and must survive both applications. The second
        // preset replaces all of the first's fields: a rectangle of 255 × 210 mm, diameter 255 mm,
        // height 220 mm.
        var plate = new BuildPlate { Visible = true };
        BuildPlatePresets.ApplyTo(plate, BuildPlatePresets.All.Single(p => p.Key == "bot16"));
        BuildPlatePresets.ApplyTo(plate, BuildPlatePresets.All.Single(p => p.Key == "prusamk45"));

        Assert.Equal(("prusamk45", BuildPlateShape.Rectangle, 255.0, 210.0, 255.0, 220.0, true),
            (plate.PresetKey, plate.Shape, plate.WidthMm, plate.DepthMm, plate.DiameterMm, plate.HeightMm, plate.Visible));
        // Manufacturers must appear once each, in this fixed order.
        Assert.Equal(["Bambu Lab", "Creality", "Anycubic", "Prusa Research", "Delta printer (3D Printer Bot)"],
            BuildPlatePresets.Manufacturers);
    }

    [Fact]
    public void TemplatesBuildClosedOutlinesOfTheirShape()
    {
        foreach (var t in CrossSectionTemplates.All)
        {
            var pts = t.Build(t.DefaultValue);
            // Every template at its default value must be closed: the last point repeats the
            // first.
            Assert.Equal((pts[0].X, pts[0].Z), (pts[^1].X, pts[^1].Z));
            Assert.Equal(0.7, pts.Max(Radius), 2); // sampled curves may miss the exact extreme
            // The outline goes once round the centre.
            var turn = 0.0;
            // IEEERemainder wraps each angle step into [−π, π], so crossing the ±π seam counts as
            // a small step. For example, going from 3.1 to −3.1 gives a raw −6.2, which becomes
            // about +0.08. A total of ±2π means exactly one turn in either direction.
            for (var i = 1; i < pts.Count; i++)
                turn += Math.IEEERemainder(Math.Atan2(pts[i].Z, pts[i].X) - Math.Atan2(pts[i - 1].Z, pts[i - 1].X), 2 * Math.PI);
            Assert.Equal(2 * Math.PI, Math.Abs(turn), 6);
        }

        // At parameter 0 the Circle has 65 points, 64 distinct plus the closing repeat. The
        // polygons have their corner count plus one. Every point must lie on radius 0.7.
        var build = (string name) => CrossSectionTemplates.All.Single(t => t.Name == name).Build(0);
        Assert.Equal([65, 5, 7, 4], new[] { "Circle", "Square", "Hexagon", "Triangle" }.Select(n => build(n).Count));
        Assert.All(new[] { "Circle", "Square", "Hexagon", "Triangle" }.SelectMany(build), p => Assert.Equal(0.7, Radius(p), 6));

        var star = CrossSectionTemplates.All.Single(t => t.Name == "Star");
        // The closing point is dropped, and only points at radius 0.7 or 0.35 are kept. These must
        // be ten corners alternating outer and inner, starting outer, so any points sampled
        // between corners are ignored.
        var corners = star.Build(star.DefaultValue).SkipLast(1).Select(Radius)
            .Where(r => Math.Abs(r - 0.7) < 1e-9 || Math.Abs(r - 0.35) < 1e-9).ToList();
        Assert.Equal(10, corners.Count);
        Assert.All(Enumerable.Range(0, 10), i => Assert.Equal(i % 2 == 0 ? 0.7 : 0.35, corners[i], 9));
    }

    [Theory]
    [InlineData("Star")]
    [InlineData("Bobbin")]
    public void ParameterChangesPointCountWithinRange(string name)
    {
        var t = CrossSectionTemplates.All.Single(x => x.Name == name);
        var counts = new[] { t.MinValue, t.DefaultValue, t.MaxValue }.Select(v => t.Build(v).Count).ToList();
        // Going from the minimum through the default to the maximum parameter must strictly raise
        // the point count.
        Assert.True(counts[0] < counts[1] && counts[1] < counts[2], string.Join(",", counts));
    }
}
