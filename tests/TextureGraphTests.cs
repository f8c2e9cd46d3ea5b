/*
 * Checks the texture node graph. Saved editor graphs must build into TextureNode trees, each node
 * kind must compute its value at a point on the surface, presets must behave, and the graph editor
 * opened from the main screen must write its result back to the model. Graphs are written as JSON
 * with single quotes and parsed by G, built by EditorGraphBuilder, and evaluated at SurfaceContext
 * points made by At. At maps u, a fraction of one turn, to Theta in radians, and h to HeightRatio.
 * Ramp appends a linear 0-to-1 gradient node with id g, which the shaping tests wire into their
 * input.
 */
using System.Reflection;
using Bunit;
using DigitalClay3D.Components;
using DigitalClay3D.Components.Layout;
using DigitalClay3D.Models;
using DigitalClay3D.Services;
using Microsoft.AspNetCore.Components.Web;
using Xunit;

namespace DigitalClay3D.Tests;

public class TextureGraphTests
{
    // Saved graphs in single quotes; socket keys are SockHex: In 496e, A 41, B 42, Start 5374617274.
    private static EditorGraph G(string nodes, string root = "r") =>
        EditorGraph.FromJson($"{{'RootNodeId':'{root}','Nodes':[{nodes}]}}".Replace('\'', '"'));

    /// <summary>
    /// The root defaults to the node with id r, and the builder is given null settings.
    /// </summary>
    private static TextureNode? Build(string nodes, string root = "r") => EditorGraphBuilder.Build(G(nodes, root), null);

    /// <summary>
    /// For example, u = 0.25 gives Theta = π/2, a quarter turn.
    /// </summary>
    private static SurfaceContext At(double u, double h) => new() { Theta = u * 2 * Math.PI, HeightRatio = h };

    /// <summary>
    /// The leading comma lets this be appended directly after the root node's object.
    /// </summary>
    private const string Ramp = ",{'Id':'g','TypeKey':'gradient','Numbers':{'Start':0,'End':1},'Choices':{'Curve':'Linear'}}";

    [Theory]
    [InlineData("Linear", 2.75)]
    [InlineData("Smooth", 2.84375)]
    [InlineData("Flat", 2.896484375)]
    public void Gradient_along_height_with_each_curve_and_a_wired_constant_start(string curve, double expected)
    {
        var g = Build($"{{'Id':'r','TypeKey':'gradient','Connections':{{'5374617274':'c'}},'Choices':{{'Curve':'{curve}'}}}},"
                      + "{'Id':'c','TypeKey':'constant','Numbers':{'Value':3}}")!;
        // Each expected value is 3 − f(0.25), where Linear gives 0.25, Smooth gives 3t² − 2t³ =
        // 0.15625, and Flat gives 6t⁵ − 15t⁴ + 10t³ = 0.103515625. So the unwired End sits 1 below
        // the wired Start of 3. The 0.7 around the pot has no effect on a height gradient.
        Assert.Equal(expected, g.Evaluate(At(0.7, 0.25)), 9);
    }

    [Theory]
    [InlineData("Add", true, 5)]
    [InlineData("Subtract", true, 1)]
    [InlineData("Multiply", true, 6)]
    [InlineData("Minimum", true, 2)]
    [InlineData("Maximum", true, 3)]
    [InlineData("Add", false, 4)] // unwired B is the registry's constant 1
    public void Math_each_op(string op, bool wireB, double expected)
    {
        var b = wireB ? ",'42':'b'" : "";
        // A is 3 and B, when wired, is 2. Add gives 5, Subtract 1, Multiply 6, Minimum 2 and
        // Maximum 3.
        var g = Build($"{{'Id':'r','TypeKey':'math','Choices':{{'Op':'{op}'}},'Connections':{{'41':'a'{b}}}}},"
                      + "{'Id':'a','TypeKey':'constant','Numbers':{'Value':3}},{'Id':'b','TypeKey':'constant','Numbers':{'Value':2}}")!;
        Assert.Equal(expected, g.Evaluate(At(0, 0)));
    }

    [Fact]
    public void Math_blend_weighs_A_against_B()
    {
        var blend = new MathNode { Operation = MathOp.Blend, A = new ConstantNode { Value = 3 }, B = new ConstantNode { Value = 2 },
            Weight = new ConstantNode { Value = 0.25 } };
        // A weight of 0.25 moves a quarter of the way from A to B: 3·0.75 + 2·0.25 = 2.75.
        Assert.Equal(2.75, blend.Evaluate(At(0, 0)));
    }

    [Theory]
    [InlineData("'remap','Numbers':{'OutMax':10}", 0.5, 5)]
    [InlineData("'threshold'", 0.5, 0.5)]
    [InlineData("'threshold'", 0.56, 1)]
    [InlineData("'threshold'", 0.44, 0)]
    [InlineData("'maskband'", 0.5, 0.5)] // band 0.35..0.65 of the ramp's 0.5
    [InlineData("'maskband'", 0.39, 0.195)] // halfway up the 0.08 fade-in
    [InlineData("'maskband'", 0.2, 0)]
    [InlineData("'powerenv','Numbers':{'Power':2}", 0.25, 0.1875)] // (1 - 0.5²) · 0.25
    [InlineData("'power'", 0.5, 0.25)]
    public void Shaping_nodes_on_a_height_ramp(string node, double h, double expected)
    {
        // Node r takes the ramp on its In socket, so its input equals h. The 0.3 around the pot is
        // irrelevant here.
        var g = Build($"{{'Id':'r','TypeKey':{node},'Connections':{{'496e':'g'}}}}" + Ramp)!;
        // Remap with OutMax 10 turns 0.5 into 5. Threshold is exactly 0.5 at 0.5 and fully
        // saturated 0.06 either side. Power with no number set squares its input: 0.5 becomes
        // 0.25.
        Assert.Equal(expected, g.Evaluate(At(0.3, h)), 9);
    }

    [Theory]
    [InlineData("Circumference", 1 / 24.0, 0, 1)]
    [InlineData("Height", 1 / 24.0, 0, 0)]
    [InlineData("Height", 0, 1 / 24.0, 1)]
    public void Sine_along_each_axis(string along, double u, double h, double expected) =>
        Assert.Equal(expected, Build($"{{'Id':'r','TypeKey':'sine','Choices':{{'Along':'{along}'}}}}")!.Evaluate(At(u, h)), 9);

    [Fact]
    public void Noise_is_deterministic_per_seed_and_seamless_when_wrapped()
    {
        // Each call builds a new node, so equal results show determinism across separate builds,
        // not cached values.
        TextureNode Noise(int seed, string wrap) =>
            Build($"{{'Id':'r','TypeKey':'noise','Numbers':{{'Seed':{seed}}},'Choices':{{'TileA':'{wrap}'}}}}")!;
        var pts = Enumerable.Range(0, 20).Select(i => At(i * 0.37, i * 0.05)).ToList();
        Assert.Equal(pts.Select(Noise(1, "Yes").Evaluate), pts.Select(Noise(1, "Yes").Evaluate));
        Assert.NotEqual(pts.Select(Noise(1, "Yes").Evaluate), pts.Select(Noise(2, "Yes").Evaluate));
        Assert.All(pts, p => Assert.InRange(Noise(1, "Yes").Evaluate(p), -1, 1));
        // With TileA set to Yes, u = 0 and u = 1 are the same point on the seam and must match to
        // 9 digits. With No they must differ at 6 digits.
        Assert.Equal(Noise(1, "Yes").Evaluate(At(0, 0.4)), Noise(1, "Yes").Evaluate(At(1, 0.4)), 9);
        Assert.NotEqual(Noise(1, "No").Evaluate(At(0, 0.4)), Noise(1, "No").Evaluate(At(1, 0.4)), 6);
    }

    [Theory]
    [InlineData(6)]
    [InlineData(9)]
    public void Bump_grid_cells_around_sets_the_bumps_around(int cells)
    {
        var g = Build($"{{'Id':'r','TypeKey':'bumpgrid','Numbers':{{'CellsAround':{cells},'CellsTall':4}},'Choices':{{'Packing':'Square'}}}}")!;
        var settings = new TextureSettings { CurrentStockSketch = new() { HeightMm = 100, BoundaryRadiiMm = [50, 50], SurfaceRadiiMm = [60, 60] } };
        // The height ratio 0.125 samples the middle of the first of four cell rows. The radius and
        // stock sketch are set on each context, because the bump grid reads them.
        double V(double u, TextureSettings s) { var c = At(u, 0.125); c.RadiusBaseMm = 60; c.Settings = s; return g.Evaluate(c); }
        var row = Enumerable.Range(0, 720).Select(i => V(i / 720.0, settings)).ToList();
        // Pairing each of the 720 samples with the next, and the last with the first, counts every
        // upward crossing of 0.5 around the full ring, seam included. There is one crossing per
        // cell.
        Assert.Equal(cells, row.Zip(row.Skip(1).Append(row[0])).Count(p => p.First < 0.5 && p.Second >= 0.5));
        // 0.5 / cells is the centre of the first cell, where the bump must peak at 1.
        Assert.Equal(1, V(0.5 / cells, settings), 9);
        Assert.Equal(0, V(0.5 / cells, new TextureSettings())); // no stock sketch: flat
    }

    [Fact]
    public void Warp_nodes_follow_their_formulas()
    {
        var around = new SineNode { Frequency = 1 }; // sin(Θ)
        var up = new GradientNode { Start = 0, End = 1, Curve = CurveShape.Linear };
        double Deg(double d) => Math.Sin(d * Math.PI / 180);
        // DegreesPerHeight 10 at half height adds 5°: 20° becomes sin(25°).
        Assert.Equal(Deg(20 + 5), new TwistWarpNode { Input = around, DegreesPerHeight = 10 }.Evaluate(At(20 / 360.0, 0.5)), 9);
        // The sine warp offset is 30° · sin(π·h). At h = 0.5 it shifts Theta by 30°. Without
        // WarpTheta it shifts height by the same amount as a fraction of a turn: 0.25 +
        // sin(π/4)·30/360.
        Assert.Equal(Deg(30), new SineWarpNode { Input = around, WarpTheta = true }.Evaluate(At(0, 0.5)), 9);
        Assert.Equal(0.25 + Math.Sin(0.25 * Math.PI) * 30 / 360, new SineWarpNode { Input = up }.Evaluate(At(0, 0.25)), 9);
        // 90° + 45° = 135°, whose sine equals sin(45°).
        Assert.Equal(Deg(45), new OffsetWarpNode { Input = around, DeltaTheta = 45 }.Evaluate(At(0.25, 0.5)), 9);
        // DeltaHeight 0.1 samples the ramp at 0.5 − 0.1 = 0.4.
        Assert.Equal(0.4, new OffsetWarpNode { Input = up, DeltaHeight = 0.1 }.Evaluate(At(0, 0.5)), 9);
        // Warps with no input evaluate to 0.
        Assert.All(new TextureNode[] { new TwistWarpNode(), new SineWarpNode(), new OffsetWarpNode() }, n => Assert.Equal(0, n.Evaluate(At(0.3, 0.3))));
    }

    [Fact]
    public void Builder_rules()
    {
        // An empty graph, or a root id that matches no node, builds to null.
        Assert.Null(EditorGraphBuilder.Build(new EditorGraph(), null));
        Assert.Null(Build("{'Id':'a','TypeKey':'constant'}", root: "x"));
        // r.A → m, m.A → r closes a loop: m's A falls back to 1, so m = 1 + 1 and r = 2 + 1.
        Assert.Equal(3, Build("{'Id':'r','TypeKey':'math','Connections':{'41':'m'}},{'Id':'m','TypeKey':'math','Connections':{'41':'r'}}")!.Evaluate(At(0, 0)));
        // A connection to an id that does not exist is treated as unwired, so A falls back to 1
        // and r = 1 + 1.
        Assert.Equal(2, Build("{'Id':'r','TypeKey':'math','Connections':{'41':'ghost'}}")!.Evaluate(At(0, 0)));
        var shared = (MathNode)Build("{'Id':'r','TypeKey':'math','Connections':{'41':'n','42':'n'}},{'Id':'n','TypeKey':'noise'}")!;
        // Two sockets wired to the same id get the same built node, not two copies.
        Assert.Same(shared.A, shared.B);
    }

    [Fact]
    public void Presets_none_is_flat_and_checkboards_alternate()
    {
        // Checkboards are sampled at the centres of a 12 by 8 grid of cells. Even cells sit at 3
        // (outward) or −3 (inward), and odd cells stay flat.
        Assert.Equal(0, TexturePresets.Registry["none"]().Root!.Evaluate(At(0.3, 0.6)));
        foreach (var (key, sign) in new[] { ("checkboard-in", -1), ("checkboard-out", 1) })
        {
            var root = TexturePresets.Registry[key]().Root!;
            for (var i = 0; i < 12; i++)
                for (var j = 0; j < 8; j++)
                    Assert.Equal((i + j) % 2 == 0 ? sign * 3.0 : 0, root.Evaluate(At((i + 0.5) / 12, (j + 0.5) / 8)), 9);
        }
    }

    /// <summary>
    /// This is looked up once and reused by every test that needs the private model field.
    /// </summary>
    private static readonly FieldInfo ModelField = typeof(MainLayout).GetField("model", BindingFlags.NonPublic | BindingFlags.Instance)!;

    [Fact]
    public async Task Editor_from_main_screen_edits_the_models_graph()
    {
        using var ctx = TestApp.NewContext();
        var cut = ctx.Render<MainLayout>();
        var model = (CeramicModel)ModelField.GetValue(cut.Instance)!;
        // The saved graph is a single constant 2 as root. It is compared as a string, so Cancel
        // must leave it byte for byte unchanged.
        var saved = G("{'Id':'r','TypeKey':'constant','Numbers':{'Value':2}}").ToJson();
        model.Texture.UserGraphJson = saved;
        void Open()
        {
            cut.FindAll(".menu-title").First(b => b.TextContent == "Tools").Click();
            cut.Find("#menu-texture-graph").Click();
        }

        // Cancel leaves the graph as it was.
        Open();
        cut.Find(".tge-rail-item[data-type=noise]").Click();
        cut.Find(".tge-cancel").Click();
        Assert.Empty(cut.FindAll(".tge-overlay"));
        Assert.Equal(saved, model.Texture.UserGraphJson);

        Open();
        // Only the saved node appears, so the noise node added before Cancel was discarded.
        Assert.Single(cut.FindAll(".tge-node"));
        cut.Find(".tge-rail-item[data-type=math]").Click();
        var math = cut.FindAll(".tge-node")[1].GetAttribute("data-id")!;
        string Node(string id) => $".tge-node[data-id={id}]";
        // This wires the constant's output into the math node's A socket, then makes the math node
        // the root.
        cut.Find(Node("r") + " .tge-out").Click();
        cut.Find(Node(math) + " .tge-in[data-socket=A]").Click();
        cut.Find(Node(math) + " .tge-node-root").Click();
        cut.Find(Node("r") + " input[data-key=Value]").Change("4");
        cut.Find(Node(math) + " select[data-key=Op]").Change("Subtract");

        // Drag the math node 50 px right, then pan by (20, 10) and zoom in: the same drag moves it 40 content units.
        void Drag(double x, double y, double dx)
        {
            cut.Find(Node(math) + " .tge-node-header").MouseDown(new MouseEventArgs { ClientX = x, ClientY = y });
            cut.Find(".tge-canvas").MouseMove(new MouseEventArgs { ClientX = x + dx, ClientY = y });
            cut.Find(".tge-canvas").MouseUp(new MouseEventArgs());
        }
        // At identity the first 50 px drag moves the node 50 content units.
        Drag(100, 100, 50);
        cut.Find(".tge-canvas").MouseDown(new MouseEventArgs { ClientX = 0, ClientY = 0 });
        cut.Find(".tge-canvas").MouseMove(new MouseEventArgs { ClientX = 20, ClientY = 10 });
        cut.Find(".tge-canvas").MouseUp(new MouseEventArgs());
        cut.Find(".tge-zoom-in").Click();
        // After panning by (20, 10) and one zoom step to 1.25, the second 50 px drag moves 50 /
        // 1.25 = 40 units. The starting position of the mouse does not matter, only the distance
        // moved.
        Assert.Equal("translate(20,10) scale(1.25)", cut.Find(".tge-canvas > g").GetAttribute("transform"));
        Drag(300, 300, 50);

        cut.Find(".tge-to-fullscreen").Click();
        Assert.Contains("tge-fullscreen", cut.Find(".tge-overlay").ClassName);
        cut.Find(".tge-to-split").Click();
        // Asking for 92 % yields a width of 85 %, and the host is switched into split layout.
        await cut.InvokeAsync(() => cut.FindComponent<TextureGraphEditor>().Instance.SetSplitWidthPct(92));
        Assert.Equal("width: 85%;", cut.Find(".tge-overlay").GetAttribute("style"));
        Assert.Contains("tge-host-split", cut.Find(".tge-host").ClassName);

        cut.Find(".tge-done").Click();
        Assert.Empty(cut.FindAll(".tge-overlay"));
        var graph = EditorGraph.FromJson(model.Texture.UserGraphJson);
        Assert.Equal(math, graph.RootNodeId);
        // The node's X is the initial 40 plus 50 plus 40 = 130.
        Assert.Equal(40 + 50 + 40, graph.Nodes.Single(n => n.Id == math).X, 9);
        // 4 − 1 = 3, with B unwired.
        Assert.Equal(3, EditorGraphBuilder.Build(graph, null)!.Evaluate(At(0, 0))); // 4 − unwired 1
    }
}
