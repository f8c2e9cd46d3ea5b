/*
 * Exercises the model panel of MainLayout, and the CustomDropdown and PatternPreview components it
 * hosts, through bUnit. RenderMain waits for the licence agreement to finish loading, so every
 * test starts from a settled first render. The helpers read trimmed text, pick panel dropdown
 * entries by position and label, and count the permanencePaint interop calls as a measure of how
 * often the preview repainted. The expected numbers start from the model defaults shown on screen:
 * material 0.00, 0.80 and 1.00, and a 150 mm height that estimates to 800.
 */
using System.Text.Json;
using Bunit;
using DigitalClay3D.Components;
using DigitalClay3D.Components.Layout;
using DigitalClay3D.Models;
using DigitalClay3D.Services;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.DependencyInjection;
using Xunit;

namespace DigitalClay3D.Tests;

public class ModelPanelTests
{
    private static (BunitContext ctx, IRenderedComponent<MainLayout> cut) RenderMain()
    {
        // The context is returned along with the component so that the caller owns it and disposes
        // it.
        var ctx = TestApp.NewContext();
        var cut = ctx.Render<MainLayout>();
        // A fresh install shows the licence agreement, read in OnInitialized.
        cut.WaitForAssertion(() => Assert.True(cut.Find(".eula-text").TextContent != "" || cut.FindAll(".eula-error").Count > 0));
        return (ctx, cut);
    }

    private static string Text(IRenderedComponent<MainLayout> cut, string css) => cut.Find(css).TextContent.Trim();

    private static string[] Material(IRenderedComponent<MainLayout> cut) =>
        [Text(cut, ".model-metallic"), Text(cut, ".model-roughness"), Text(cut, ".model-bump")];

    // Opens the n-th dropdown of the panel and picks the item with that label.
    private static void Pick(IRenderedComponent<MainLayout> cut, int n, string label)
    {
        // n counts only the triggers inside .model-panel. The items are then looked up across the
        // whole page, and Single fails if more than one open item carries the label.
        cut.FindAll(".model-panel .custom-dropdown-trigger")[n].Click();
        cut.FindAll(".custom-dropdown-item").Single(i => i.TextContent == label).Click();
    }

    /// <summary>
    /// Loose interop records every call for the whole life of the context, so tests compare counts
    /// before and after an action rather than absolute totals.
    /// </summary>
    private static int Paints(BunitContext ctx) => ctx.JSInterop.Invocations.Count(i => i.Identifier == "permanencePaint");

    [Fact]
    public void TextureDropdownAppliesTypeDefaults_PanelShowsMaterial_PreviewRepaints()
    {
        var (ctx, cut) = RenderMain();
        using var _ = ctx;
        Assert.Equal(["0.00", "0.80", "1.00"], Material(cut));
        // This baseline is taken after the first render, so later comparisons count only the
        // repaints caused by the picks.
        int paints = Paints(ctx);

        Pick(cut, 0, "1D");
        Assert.Equal(["0.00", "0.80", "0.30"], Material(cut)); // SmoothSymmetric
        var sliders = ctx.JSInterop.Invocations.Last(i => i.Identifier == "slidersActivate");
        // Switching to 1D sends false for TextureDimension. Switching back to 2D sends true, as
        // checked at the end.
        Assert.Equal(new object?[] { "TextureDimension", false }, sliders.Arguments);
        // A pick closes the popover.
        Assert.Empty(cut.FindAll(".custom-dropdown-popover"));

        Pick(cut, 1, "GlazePeak");
        // GlazePeak sets all three values: metallic 0.10, roughness 0.30 and bump 0.50.
        Assert.Equal(["0.10", "0.30", "0.50"], Material(cut));
        var preview = cut.FindComponent<PatternPreview>().Instance;
        Assert.Equal((Texture1DType.GlazePeak, (Texture2DType?)null), (preview.Type1D, preview.Type2D));
        // Changing the 1D type must repaint the preview at least once. The cell stepper below must
        // cause exactly one more repaint.
        Assert.True(Paints(ctx) > paints);
        paints = Paints(ctx);
        cut.FindAll(".model-panel .range-stepper")[0].QuerySelectorAll("button")[1].Click(); // cells + 1
        Assert.Equal(paints + 1, Paints(ctx));

        // Back to 2D: Contour has no metallic default, so the model keeps its own.
        Pick(cut, 0, "2D");
        // Metallic 0.10 and bump 0.50 carry over from GlazePeak, and roughness returns to 0.80.
        Assert.Equal(["0.10", "0.80", "0.50"], Material(cut));
        Assert.Equal(Texture2DType.Contour, cut.FindComponent<PatternPreview>().Instance.Type2D);
        Assert.Equal(true, ctx.JSInterop.Invocations.Last(i => i.Identifier == "slidersActivate").Arguments[1]);

    }

    [Fact]
    public void PresetPickerAppliesPreset_UnknownIdChangesNothing()
    {
        var (ctx, cut) = RenderMain();
        using var _ = ctx;
        cut.Find(".model-preset").Change("vase");
        // Loading the vase preset sets the height to 220 and the diameter to 120, and reports this
        // on the status line.
        Assert.Equal("Preset 'Vase' loaded!", Text(cut, ".status-line"));
        Assert.Equal(["220", "120"], cut.FindAll(".model-size .range-stepper-value").Select(e => e.TextContent));

        // An unknown preset id leaves both the status line and the size as they were.
        cut.Find(".model-preset").Change("nope");
        Assert.Equal("Preset 'Vase' loaded!", Text(cut, ".status-line"));
        Assert.Equal(["220", "120"], cut.FindAll(".model-size .range-stepper-value").Select(e => e.TextContent));
    }

    [Fact]
    public void PrintEstimateIsLayersPlusOverhead_NoLayerHeightGivesZero()
    {
        var (ctx, cut) = RenderMain();
        using var _ = ctx;
        cut.Find(".model-estimate").Click();
        Assert.Equal("800", Text(cut, ".model-print-time")); // 150 mm / 0.2 mm = 750 layers + 50

        // This is the same PrinterConfig instance that MainLayout holds, so changing it here
        // changes what the next estimate reads.
        var config = (PrinterConfig)typeof(MainLayout).GetField("printerConfig", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance)!.GetValue(cut.Instance)!;
        config.LayerHeight = 0;
        cut.Find(".model-estimate").Click();
        // A zero layer height must give a count of 0, not a huge or non-finite number.
        Assert.Equal("0", Text(cut, ".model-print-time"));
    }

    [Fact]
    public void FileNewAppliesDefaults_ChangedDefaultsReachANewSettingsService()
    {
        var (ctx, cut) = RenderMain();
        using var _ = ctx;
        cut.Find(".model-preset").Change("vase");
        var settings = ctx.Services.GetRequiredService<AppSettingsService>();
        // The defaults are changed after the vase preset is loaded, so File > New visibly moves
        // the size from 220/120 to 123/90.
        settings.DefaultHeightMm = 123;
        settings.DefaultDiameterMm = 90;

        cut.FindAll("button.menu-title").Single(b => b.TextContent == "File").Click();
        cut.FindAll("button.menu-item").Single(b => b.TextContent == "New").Click();
        Assert.Equal(["123", "90"], cut.FindAll(".model-size .range-stepper-value").Select(e => e.TextContent));

        var fresh = MauiProgram.CreateMauiApp().Services.GetRequiredService<AppSettingsService>();
        // fresh is a separate instance, so the 123 and 90 can reach it only through state kept
        // outside the first service instance.
        Assert.NotSame(settings, fresh);
        var model = new CeramicModel();
        fresh.ApplyDefaultsToNewModel(model);
        Assert.Equal((123.0, 90.0), (model.HeightMm, model.DiameterMm));
    }

    [Fact]
    public void SteppersEditHeightAndDiameter_StayWithinMinMax_ThenReestimate()
    {
        var (ctx, cut) = RenderMain();
        using var _ = ctx;
        IEnumerable<AngleSharp.Dom.IElement> Buttons(int n) => cut.FindAll(".model-size .range-stepper")[n].QuerySelectorAll("button");
        string Value(int n) => cut.FindAll(".model-size .range-stepper-value")[n].TextContent;

        // The last button steps up: 150 becomes 155. The estimate becomes 155 / 0.2 = 775 layers +
        // 50 = 825, which shows that the estimate ran after the new height was set.
        Buttons(0).Last().Click();
        Assert.Equal("155", Value(0));
        Assert.Equal("825", Text(cut, ".model-print-time")); // OnAfterChange ran after the new height was set
        Buttons(1).First().Click();
        Assert.Equal("95", Value(1));

        // Forty steps of 5 mm would go 200 mm below 155. The value must stop at HeightMinMm.
        for (int i = 0; i < 40; i++) Buttons(0).First().Click();
        Assert.Equal(CeramicModel.HeightMinMm.ToString(), Value(0));
        // The diameter must stop at twice RadiusMaxMm, however many steps go past it.
        for (int i = 0; i < 110; i++) Buttons(1).Last().Click();
        Assert.Equal((CeramicModel.RadiusMaxMm * 2).ToString(), Value(1));
    }

    [Fact]
    public void ViewPickerListsModes_PickSetsViewModeAndCloses()
    {
        var (ctx, cut) = RenderMain();
        using var _ = ctx;
        cut.Find(".view-picker .menu-title").Click();
        // The menu lists every VisualizationMode name in enum order.
        Assert.Equal(Enum.GetNames<VisualizationMode>(), cut.FindAll(".view-picker .menu-item").Select(b => b.TextContent));

        cut.FindAll(".view-picker .menu-item").Single(b => b.TextContent == "Flat").Click();
        Assert.Equal("View: Flat", Text(cut, ".view-picker .menu-title"));
        Assert.Empty(cut.FindAll(".view-picker .menu-drop"));
    }

    [Fact]
    public void TemplateResetRestoresIdentity()
    {
        var (ctx, cut) = RenderMain();
        using var _ = ctx;
        foreach (var (css, v) in new[] { (".tpl-tx", "5"), (".tpl-ty", "-3"), (".tpl-rz", "30"), (".tpl-scale", "2.5") })
            cut.Find(css).Change(v);
        // The value attribute must reflect the edited scale.
        Assert.Equal("2.5", cut.Find(".tpl-scale").GetAttribute("value"));

        cut.Find(".tpl-reset").Click();
        // Reset returns all seven fields to the identity: no translation, no rotation, scale 1.
        Assert.Equal(["0", "0", "0", "0", "0", "0", "1"],
            new[] { "tx", "ty", "tz", "rx", "ry", "rz", "scale" }.Select(f => cut.Find(".tpl-" + f).GetAttribute("value")));
    }

    [Fact]
    public void DropdownClosesOnEscapeAndOutsideClick_DisabledNeverOpens()
    {
        using var ctx = TestApp.NewContext();
        string? picked = null;
        DropdownItem<string>[] items = [new("A", "a"), new("B", "b")];
        // This is a standalone dropdown with two items and "a" selected. picked stays null unless
        // ValueChanged fires.
        var cut = ctx.Render<CustomDropdown<string>>(p => p.Add(d => d.Items, items).Add(d => d.Value, "a")
            .Add(d => d.ValueChanged, v => picked = v));

        cut.Find(".custom-dropdown-trigger").Click();
        // Escape is handled on the dropdown container, and a click on the backdrop also closes the
        // popover. Neither one selects a value.
        cut.Find(".custom-dropdown").KeyDown(new KeyboardEventArgs { Key = "Escape" });
        Assert.Empty(cut.FindAll(".custom-dropdown-popover"));
        cut.Find(".custom-dropdown-trigger").Click();
        cut.Find(".custom-dropdown-backdrop").Click();
        Assert.Empty(cut.FindAll(".custom-dropdown-popover"));
        Assert.Null(picked);

        // A re-render with Disabled set must stop the trigger from opening the popover.
        cut.Render(p => p.Add(d => d.Disabled, true));
        cut.Find(".custom-dropdown-trigger").Click();
        Assert.Empty(cut.FindAll(".custom-dropdown-popover"));
    }

    [Fact]
    public void PreviewPaintsOneStripePerCell_ShadedAddsEdgeStroke()
    {
        using var ctx = TestApp.NewContext();
        // This is a 4 px preview with two cells of horizontal stripes. The re-render with Shaded
        // gives a second paint.
        var cut = ctx.Render<PatternPreview>(p => p.Add(x => x.Type2D, Texture2DType.Horizontal).Add(x => x.Size, 4).Add(x => x.Cells, 2));
        cut.Render(p => p.Add(x => x.Shaded, true));

        const string rows = "[0,0,4,1,0,2,4,1]"; // rows 0 and 2 of a 4 px square, one stripe per cell
        // Exactly two paints are expected. The second repeats the same runs and adds a second
        // colour layer for the edge stroke.
        Assert.Equal(
            [$"[{{\"color\":\"#5b4636\",\"runs\":{rows}}}]",
             $"[{{\"color\":\"#5b4636\",\"runs\":{rows}}},{{\"color\":\"#2e231b\",\"runs\":{rows}}}]"],
            ctx.JSInterop.Invocations.Where(i => i.Identifier == "permanencePaint").Select(i => JsonSerializer.Serialize(i.Arguments[1])));
    }
}
