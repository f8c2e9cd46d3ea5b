using System.Reflection;
using Bunit;
using DigitalClay3D.Components;
using DigitalClay3D.Components.Layout;
using DigitalClay3D.Models;
using DigitalClay3D.Services;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.AspNetCore.Components.Web;
using PointerEventArgs = Microsoft.AspNetCore.Components.Web.PointerEventArgs;
using Xunit;

namespace DigitalClay3D.Tests;

public class EditorTests
{
    // The SVG sits at (10, 20) on screen, drawn at twice its 360 px viewBox.
    private static BunitContext Context()
    {
        var ctx = TestApp.NewContext();
        ctx.JSInterop.Setup<double[]>("layerCanvasBinder.getRect", _ => true).SetResult([10, 20, 720, 720]);
        return ctx;
    }

    // The main screen, with its model and the View menu item that shows the profile dock.
    private static (IRenderedComponent<MainLayout>, CeramicModel) Host(BunitContext ctx)
    {
        var cut = ctx.Render<MainLayout>();
        return (cut, (CeramicModel)typeof(MainLayout).GetField("model", BindingFlags.NonPublic | BindingFlags.Instance)!.GetValue(cut.Instance)!);
    }

    private static PointerEventArgs At(double svgX, double svgY) => new() { ClientX = 10 + 2 * svgX, ClientY = 20 + 2 * svgY };

    // Profile canvas: 100 mm diameter across 304 px about x = 192; 150 mm height across 312 px up from y = 328.
    private static PointerEventArgs Mm(double x, double y) => At(192 + x * 3.04, 328 - y * 2.08);

    [Fact]
    public void Profile_drag_clamps_undo_redo_history_add_and_metrics()
    {
        using var ctx = Context();
        var (main, model) = Host(ctx);
        var pts = model.RevolutionProfile;
        main.InvokeAsync(() =>
        {
            (model.HeightMm, model.DiameterMm) = (150, 100);
            pts.Clear();
            pts.AddRange([new() { X = 30, Y = 0 }, new() { X = 40, Y = 75 }, new() { X = 25, Y = 150 }]);
        });
        main.FindAll(".menu-title").First(b => b.TextContent.Trim() == "View").Click();
        main.FindAll(".menu-item").First(b => b.TextContent == "Show profile editor").Click();
        var cut = main.FindComponent<ProfileEditor>();
        Assert.Equal("80", cut.Find(".pe-widest").TextContent);

        // Grabbed 1 mm right of and 2 mm above the point: the offset stays under the pointer.
        cut.FindAll(".pe-handle")[1].PointerDown(Mm(41, 77));
        cut.Find("svg").PointerMove(Mm(46, 97));
        Assert.Equal(45, pts[1].X, 6);
        Assert.Equal(95, pts[1].Y, 6);
        cut.Find("svg").PointerMove(Mm(90, 300));
        cut.Find("svg").PointerUp();
        Assert.Equal((50, 150), (pts[1].X, pts[1].Y));
        cut.Find("svg").PointerMove(Mm(10, 10));
        Assert.Equal(50, pts[1].X);
        Assert.Equal("100", cut.Find(".pe-widest").TextContent);

        cut.Find(".pe-undo").Click();
        Assert.Equal((40, 75), (pts[1].X, pts[1].Y));
        Assert.Equal("80", cut.Find(".pe-widest").TextContent);
        cut.Find(".pe-redo").Click();
        Assert.Equal((50, 150), (pts[1].X, pts[1].Y));
        Assert.Equal("100", cut.Find(".pe-widest").TextContent);

        cut.Find(".pe-add").Click();
        cut.Find("svg").Click(new MouseEventArgs { ClientX = Mm(20, 100).ClientX, ClientY = Mm(20, 100).ClientY });
        // Inserted in height order, before the two points at the top.
        Assert.Equal(4, cut.FindAll(".pe-handle").Count);
        Assert.Equal(20, pts[1].X, 6);
        Assert.Equal(100, pts[1].Y, 6);

        for (int i = 0; i < 101; i++) cut.FindAll(".pe-handle")[0].PointerDown(Mm(30, 0));
        cut.Find(".pe-history-toggle").Click();
        Assert.Equal(100, cut.FindAll(".pe-history li").Count);
    }

    // The main screen with the multi-object loft setting on: it creates the model's first layer.
    private static (IRenderedComponent<MultiObjectLayerEditor>, DrawnCrossSection) Layer(BunitContext ctx)
    {
        ctx.Services.GetRequiredService<AppSettingsService>().ExperimentalMultiObjectLoft = true;
        var (main, model) = Host(ctx);
        Assert.Single(model.DrawnLayers);
        return (main.FindComponent<MultiObjectLayerEditor>(), model.DrawnLayers[0]);
    }

    // Layer canvas: the 0-1 sketch square fills the 360 px viewBox, Z up.
    private static PointerEventArgs Sk(double x, double z) => At(x * 360, (1 - z) * 360);

    [Fact]
    public void Layer_move_clamps_to_sketch_and_adding_stops_at_max()
    {
        using var ctx = Context();
        var (cut, layer) = Layer(ctx);
        for (int i = 0; i < LoftPrimitive.MaxPerLayer; i++) cut.Find(".layer-add").Click();
        Assert.Equal(LoftPrimitive.MaxPerLayer, layer.Primitives.Count);
        Assert.True(cut.Find(".layer-add").HasAttribute("disabled"));

        var p = layer.Primitives[0];
        cut.FindAll(".layer-prim")[0].PointerDown(Sk(0.52, 0.49));
        cut.Find("svg").PointerMove(Sk(0.32, 0.29));
        Assert.Equal((0.3, 0.3), (Math.Round(p.CenterX, 9), Math.Round(p.CenterZ, 9)));
        cut.Find("svg").PointerMove(Sk(1.5, -0.4));
        Assert.Equal((1.0, 0.0), (p.CenterX, p.CenterZ));
        cut.Find("svg").PointerUp();
        cut.Find("svg").PointerMove(Sk(0.5, 0.5));
        Assert.Equal(1.0, p.CenterX);
    }

    [Theory]
    [InlineData("NE", 1, 1)]
    [InlineData("SW", -1, -1)]
    public void Layer_resize_from_each_corner(string corner, int sx, int sz)
    {
        using var ctx = Context();
        var (cut, layer) = Layer(ctx);
        cut.Find(".layer-add").Click();
        var p = layer.Primitives[0]; // 0.08 wide, 0.05 high
        cut.Find($".layer-handle[data-corner={corner}]").PointerDown(Sk(0.5, 0.5));

        cut.Find("svg").PointerMove(Sk(0.5 + sx * 0.1, 0.5 + sz * 0.1));
        Assert.Equal((0.18, 0.15), (Math.Round(p.Width, 9), Math.Round(p.Height, 9)));
        // Pulled far inwards: each axis loses at most half its size on this move.
        cut.Find("svg").PointerMove(Sk(0.5 - sx * 0.4, 0.5 - sz * 0.4));
        Assert.Equal((0.09, 0.075), (Math.Round(p.Width, 9), Math.Round(p.Height, 9)));
        cut.Find("svg").PointerMove(Sk(0.5 + sx * 3, 0.5 + sz * 3));
        Assert.Equal((1.0, 1.0), (p.Width, p.Height));
        cut.Find("svg").PointerUp();

        // The canvas has moved 100 px right: the next resize starts from where the pointer now is on it.
        ctx.JSInterop.Setup<double[]>("layerCanvasBinder.getRect", _ => true).SetResult([110, 20, 720, 720]);
        PointerEventArgs Moved(PointerEventArgs e) => new() { ClientX = e.ClientX + 100, ClientY = e.ClientY };
        cut.Find($".layer-handle[data-corner={corner}]").PointerDown(Moved(Sk(0.5, 0.5)));
        cut.Find("svg").PointerMove(Moved(Sk(0.5 - sx * 0.1, 0.5 - sz * 0.1)));
        Assert.Equal((0.9, 0.9), (Math.Round(p.Width, 9), Math.Round(p.Height, 9)));
    }
}
