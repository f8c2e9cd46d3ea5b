/*
 * Tests AnalysisService on revolved outlines built by Vessel, and the Tools › Analyse menu of
 * MainLayout. Each Analyse call resolves the service from a new provider, so nothing carries over
 * between analyses. Overhangs keeps only the warnings tied to a printer family, which the overhang
 * cases check. The other assertions cover the whole warning list, the 0–100 stability score and
 * the collapse flag.
 */
using System.Reflection;
using Bunit;
using DigitalClay3D.Components.Layout;
using DigitalClay3D.Models;
using DigitalClay3D.Services;
using Microsoft.Extensions.DependencyInjection;
using Xunit;
using static DigitalClay3D.Models.PrinterFamily;

namespace DigitalClay3D.Tests;

public class AnalysisTests
{
    /// <summary>
    /// A straight wall of radius 50 mm up to 140 mm, then a flare out to radius 100 mm at 180 mm:
    /// 50 mm outward over a 40 mm rise. Through Vessel this gives a model 180 mm high and 200 mm
    /// wide.
    /// </summary>
    private static readonly (double r, double y)[] TopFlare = [(50, 0), (50, 140), (100, 180)];

    // A revolved outline in millimetres (radius, height); the model's height and diameter follow it.
    private static CeramicModel Vessel(params (double r, double y)[] pts)
    {
        var m = new CeramicModel { RevolutionProfile = pts.Select(p => new ProfilePoint { X = p.r, Y = p.y }).ToList() };
        // An empty list leaves the model's own size as it is, because Max throws on an empty
        // sequence.
        if (pts.Length > 0) { m.HeightMm = pts.Max(p => p.y); m.DiameterMm = 2 * pts.Max(p => p.r); }
        return m;
    }

    private static AnalysisResult Analyse(CeramicModel m) =>
        TestApp.NewServices().GetRequiredService<AnalysisService>().Analyze(m);

    /// <summary>
    /// A warning counts as an overhang here when its TargetFamily is anything other than Unknown.
    /// </summary>
    private static IEnumerable<AnalysisWarning> Overhangs(AnalysisResult r) => r.Warnings.Where(w => w.TargetFamily != Unknown);

    [Fact]
    public void Cylinder_NoOverhang_HighScore_NoCollapse()
    {
        var r = Analyse(Vessel((50, 0), (50, 50), (50, 100)));
        Assert.Empty(r.Warnings);
        Assert.Equal(100, r.StabilityScore);
        Assert.False(r.WillCollapse);
    }

    [Fact]
    public void TopFlare_WarnsPerFamily_LowersScore_AtFlareHeight()
    {
        var r = Analyse(Vessel(TopFlare));
        Assert.Equal(new Dictionary<PrinterFamily, WarningSeverity>
        {
            [DuctileFormComplex] = WarningSeverity.Blocked, [DuctileFormSimple] = WarningSeverity.Blocked,
            [BrittleFormComplex] = WarningSeverity.Warning, [BrittleFormSimple] = WarningSeverity.Warning,
            [SqueezeVolume] = WarningSeverity.Warning,
        }, Overhangs(r).ToDictionary(w => w.TargetFamily, w => w.Severity));
        Assert.True(r.WillCollapse);
        Assert.True(r.StabilityScore < 50);
        // HeightPosition is a fraction of the height. The flare starts at 140 of 180 mm, about
        // 0.78, so every family warning must lie between there and the top.
        Assert.All(Overhangs(r), w => Assert.InRange(w.HeightPosition, 140 / 180.0, 1));

        // A steep flare low on the form under a gentle one at the top: the squeeze check reads the steep one.
        var low = Overhangs(Analyse(Vessel((50, 0), (100, 30), (100, 170), (102, 180)))).Single(w => w.TargetFamily == SqueezeVolume);
        // The low flare moves 50 mm outward over a 30 mm rise, while the top one moves only 2 mm
        // over 10 mm. The squeeze warning must therefore sit at or below 30/180 ≈ 0.17.
        Assert.InRange(low.HeightPosition, 0, 30 / 180.0);
    }

    [Theory]
    [InlineData(2, 180, 200)]
    [InlineData(3, 0, 200)]
    public void FewPointsOrZeroSize_SkipsOverhangCheck(int points, double heightMm, double diameterMm)
    {
        // Take trims the outline. With 2 points the profile is cut short, and with 3 points the
        // (100, 40) flare remains but the height is forced to 0. In both cases the diameter stays
        // 200, and no family warning may appear.
        var m = Vessel([.. new (double, double)[] { (50, 0), (100, 40), (100, 180) }.Take(points)]);
        m.HeightMm = heightMm;
        m.DiameterMm = diameterMm;
        Assert.Empty(Overhangs(Analyse(m)));
    }

    [Theory]
    [InlineData(200, WarningSeverity.Warning)]
    [InlineData(300, WarningSeverity.Blocked)]
    public void PressureCheck_WarnsFrom60_BlocksPastCollapse(double heightMm, WarningSeverity expected)
    {
        // A straight wall of radius 50 mm, so only the height varies. 200 mm must give a Warning
        // and 300 mm a Blocked pressure warning, and only Blocked counts as a collapse.
        var r = Analyse(Vessel((50, 0), (50, heightMm / 2), (50, heightMm)));
        var w = Assert.Single(r.Warnings);
        Assert.Equal(("Pressure Manifolds", expected), (w.NodeName, w.Severity));
        Assert.Equal(expected == WarningSeverity.Blocked, r.WillCollapse);
    }

    [Fact]
    public void MainScreen_ToolsAnalyse_ShowsResult_StoresLastAnalysis()
    {
        using var ctx = TestApp.NewContext();
        var cut = ctx.Render<MainLayout>();
        // Reads the layout's private model field so the test can edit the very object the page
        // analyses. If that field is renamed, GetField returns null and the test fails on the next
        // line.
        var field = typeof(MainLayout).GetField("model", BindingFlags.NonPublic | BindingFlags.Instance)!;
        var model = (CeramicModel)field.GetValue(cut.Instance)!;
        var flare = Vessel(TopFlare);
        (model.RevolutionProfile, model.HeightMm, model.DiameterMm) = (flare.RevolutionProfile, flare.HeightMm, flare.DiameterMm);

        // The flare's profile and size have been copied into the existing model, not into a new
        // object, so the menu's Analyse runs on the flare. The result is expected on
        // model.LastAnalysis, with its summary, its score to whole numbers and one list item per
        // warning.
        cut.FindAll(".menu-title").Single(b => b.TextContent == "Tools").Click();
        cut.FindAll(".menu-item").Single(b => b.TextContent == "Analyse").Click();

        var result = Assert.IsType<AnalysisResult>(model.LastAnalysis);
        Assert.Equal(result.Summary, cut.Find(".analysis-summary").TextContent);
        Assert.Contains($"{result.StabilityScore:F0} / 100", cut.Find(".analysis-score").TextContent);
        var items = cut.FindAll(".analysis-warning");
        Assert.Equal(result.Warnings.Count, items.Count);
        // The DuctileFormComplex Blocked warning from the flare test must appear in the rendered
        // list.
        Assert.Contains(items, li => li.TextContent.Contains("Blocked") && li.TextContent.Contains("DuctileFormComplex"));
    }
}
