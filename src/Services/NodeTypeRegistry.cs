/*
 * Holds the fixed catalogue of node types the graph editor offers, each pairing editor metadata
 * (socket names, numeric fields with ranges, drop-down choices) with a factory that turns a saved
 * EditorNode into a live TextureNode. EditorGraphBuilder looks a type up by key and calls its
 * Build with the node and a resolver that returns the already-built child on a socket, or null.
 * The defaults shown in the editor and the fallbacks the factories pass to en.Num and en.Choice
 * are written separately, so changing one does not change the other.
 */
using DigitalClay3D.Models;
using TN = DigitalClay3D.Services.TextureNode;

namespace DigitalClay3D.Services;

/// <summary>
/// Metadata for one node type, used by the graph editor UI: what its sockets
/// look like, what its inline fields are, and a factory that turns a resolved
/// editor node into a runnable <see cref="TextureNode"/>.
/// </summary>
public class NodeParam
{
    /// <summary>
    /// Key under which the value is stored in EditorNode.Numbers and read back by the factory; it
    /// must match the string the factory passes to en.Num.
    /// </summary>
    public string Key { get; set; } = "";
    /// <summary>
    /// Text shown next to the field; it may differ from Key, as with the bump grid's CellsAround
    /// labelled Around.
    /// </summary>
    public string Label { get; set; } = "";
    /// <summary>
    /// Initial value for the editor field; the factory does not read it, so its own fallback must
    /// be kept equal by hand.
    /// </summary>
    public double Default { get; set; }
    /// <summary>
    /// Min and Max bound the editor field only; the factories here pass the stored number to the
    /// node without applying them, so a hand-edited saved graph can carry values outside this
    /// range.
    /// </summary>
    public double Min { get; set; }
    public double Max { get; set; }
    /// <summary>
    /// Increment for the editor field, e.g. 0.05 for most levels and 1 for counts and seeds;
    /// Octaves, Seed and JitterSeed are cast to int by their factories, which truncates, so 3.7
    /// octaves build as 3.
    /// </summary>
    public double Step { get; set; }
}

/// <summary>
/// A drop-down field: the saved node stores the chosen option text under Key in EditorNode.Choices,
/// and the factory maps that text to an enum or flag.
/// </summary>
public class NodeChoice
{
    public string Key { get; set; } = "";
    public string Label { get; set; } = "";
    /// <summary>
    /// Option preselected in the editor; the factory carries its own fallback literal for a missing
    /// choice. Noise's TileA is true unless the stored text is No, while TileB is true only for
    /// Yes, so an unrecognised value keeps each axis at its default.
    /// </summary>
    public string Default { get; set; } = "";
    /// <summary>
    /// Option strings are matched exactly, case included: Bump Grid's Shape and Packing go through
    /// Enum.TryParse without ignoring case, so they must equal the enum member names, and renaming
    /// an option here without changing its factory makes it fall through to the factory's fallback.
    /// </summary>
    public string[] Options { get; set; } = Array.Empty<string>();
}

/// <summary>
/// One entry in the catalogue: identity and grouping for the editor, its input sockets, its inline
/// fields, and the factory that builds the runtime node.
/// </summary>
public class NodeTypeDef
{
    /// <summary>
    /// Matched against EditorNode.TypeKey when a graph is built; nodes saved under a key that no
    /// longer exists get a bare definition and build as a constant 0.
    /// </summary>
    public string Key { get; set; } = "";
    public string DisplayName { get; set; } = "";
    /// <summary>
    /// Grouping label; the entries here use Source, Combine, Transform and Curve.
    /// </summary>
    public string Category { get; set; } = "";
    public string Description { get; set; } = "";
    /// <summary>
    /// Socket names in display order; each factory converts a name with TextureGraphIo.SockHex and
    /// asks the resolver for that key, so a name listed here without a matching resolver call is
    /// never wired.
    /// </summary>
    public List<string> InputSockets { get; set; } = new();
    public List<NodeParam> Numbers { get; set; } = new();
    public List<NodeChoice> Choices { get; set; } = new();
    /// <summary>
    /// Called with the saved node and a resolver from socket key to built child; the resolver
    /// returns null for an unconnected, dangling or cyclic socket, so the factories here replace a
    /// null child with a ConstantNode or hand it to en.Num. The default Build ignores both
    /// arguments and returns a ConstantNode with Value left at 0, so an unknown type evaluates to 0
    /// everywhere.
    /// </summary>
    public Func<EditorNode, Func<string, TN?>, TN> Build { get; set; }
        = (_, _) => new ConstantNode();
}

public static partial class NodeTypeRegistry
{
    /// <summary>
    /// All exposes the entries in this order. Unconnected single inputs become a constant: 0 for
    /// Remap and Threshold, so they pass a flat 0 through, and 1 for Mask Band and Power Envelope,
    /// so they output their own window or falloff alone, and for Power, which then gives 1. Math
    /// treats both missing operands as 1, so Multiply with only A connected passes A through
    /// unchanged, while Add with nothing connected gives 2.
    /// </summary>
    private static readonly List<NodeTypeDef> _all = new()
    {
        new NodeTypeDef
        {
            // Keys are compared with ordinal equality and the first match wins, so each must be
            // unique and keep the exact casing saved graphs use.
            Key = "constant",
            DisplayName = "Constant",
            Category = "Source",
            Description = "A flat value, the same everywhere",
            Numbers = { new NodeParam { Key = "Value", Label = "Value", Default = 1.0, Min = -10, Max = 10, Step = 0.05 } },
            Build = (en, _) => new ConstantNode { Value = en.Num("Value", 1.0) },
        },
        new NodeTypeDef
        {
            Key = "gradient",
            DisplayName = "Gradient",
            Category = "Source",
            Description = "Blends between two values along an axis",
            InputSockets = { "Start", "End" },
            Choices =
            {
                new NodeChoice { Key = "Along", Label = "Along", Default = "Height", Options = new[] { "Height", "Circumference" } },
                new NodeChoice { Key = "Curve", Label = "Curve", Default = "Smooth", Options = new[] { "Smooth", "Linear", "Flat" } },
            },
            Numbers =
            {
                new NodeParam { Key = "Start", Label = "Start", Default = 1.0, Min = -10, Max = 10, Step = 0.05 },
                new NodeParam { Key = "End", Label = "End", Default = 2.0, Min = -10, Max = 10, Step = 0.05 },
            },
            Build = (en, p) => new GradientNode
            {
                Start = en.Num("Start", 1.0, p(TextureGraphIo.SockHex("Start"))),
                End = en.Num("End", 2.0, p(TextureGraphIo.SockHex("End"))),
                Along = en.Choice("Along", "Height", v => v == "Circumference" ? SurfaceAxis.Circumference : SurfaceAxis.Height),
                Curve = en.Choice("Curve", "Smooth", v => v switch { "Linear" => CurveShape.Linear, "Flat" => CurveShape.Flat, _ => CurveShape.Smooth }),
            },
        },
        new NodeTypeDef
        {
            Key = "math",
            DisplayName = "Math",
            Category = "Combine",
            Description = "Combine two node outputs",
            InputSockets = { "A", "B" },
            Choices = { new NodeChoice { Key = "Op", Label = "Op", Default = "Add",
                Options = new[] { "Add", "Subtract", "Multiply", "Minimum", "Maximum" } } },
            Build = (en, p) => new MathNode
            {
                A = p(TextureGraphIo.SockHex("A")) ?? new ConstantNode { Value = 1.0 },
                B = p(TextureGraphIo.SockHex("B")) ?? new ConstantNode { Value = 1.0 },
                Operation = en.Choice("Op", "Add", v => v switch
                {
                    "Subtract" => MathOp.Subtract,
                    "Multiply" => MathOp.Multiply,
                    "Minimum" => MathOp.Minimum,
                    "Maximum" => MathOp.Maximum,
                    _ => MathOp.Add,
                }),
            },
        },
        new NodeTypeDef
        {
            Key = "remap",
            DisplayName = "Remap",
            Category = "Transform",
            Description = "Map one range of values onto another",
            InputSockets = { "In" },
            Numbers =
            {
                new NodeParam { Key = "InMin", Label = "InMin", Default = 0.0, Min = -10, Max = 10, Step = 0.05 },
                new NodeParam { Key = "InMax", Label = "InMax", Default = 1.0, Min = -10, Max = 10, Step = 0.05 },
                new NodeParam { Key = "OutMin", Label = "OutMin", Default = 0.0, Min = -10, Max = 10, Step = 0.05 },
                new NodeParam { Key = "OutMax", Label = "OutMax", Default = 1.0, Min = -10, Max = 10, Step = 0.05 },
            },
            Build = (en, p) => new RemapNode
            {
                Input = p(TextureGraphIo.SockHex("In")) ?? new ConstantNode { Value = 0.0 },
                InMin = en.Num("InMin"), InMax = en.Num("InMax", defaultValue: 1.0),
                OutMin = en.Num("OutMin"), OutMax = en.Num("OutMax", defaultValue: 1.0),
            },
        },
        new NodeTypeDef
        {
            Key = "threshold",
            DisplayName = "Threshold",
            Category = "Transform",
            Description = "Step between 0 and 1 at a cutoff",
            InputSockets = { "In" },
            Numbers =
            {
                new NodeParam { Key = "Edge", Label = "Edge", Default = 0.5, Min = 0, Max = 1, Step = 0.01 },
                new NodeParam { Key = "Softness", Label = "Softness", Default = 0.05, Min = 0.001, Max = 0.5, Step = 0.005 },
            },
            Build = (en, p) => new ThresholdNode
            {
                Input = p(TextureGraphIo.SockHex("In")) ?? new ConstantNode { Value = 0.0 },
                Edge = en.Num("Edge", 0.5),
                Softness = en.Num("Softness", 0.05),
            },
        },
        new NodeTypeDef
        {
            Key = "maskband",
            DisplayName = "Mask Band",
            Category = "Transform",
            Description = "Keeps a value inside a height window, 0 elsewhere",
            InputSockets = { "In" },
            Numbers =
            {
                new NodeParam { Key = "Start", Label = "Start", Default = 0.35, Min = 0, Max = 1, Step = 0.05 },
                new NodeParam { Key = "End", Label = "End", Default = 0.65, Min = 0, Max = 1, Step = 0.05 },
                new NodeParam { Key = "FadeIn", Label = "FadeIn", Default = 0.08, Min = 0, Max = 0.5, Step = 0.01 },
                new NodeParam { Key = "FadeOut", Label = "FadeOut", Default = 0.12, Min = 0, Max = 0.5, Step = 0.01 },
            },
            Build = (en, p) => new MaskBandNode
            {
                Input = p(TextureGraphIo.SockHex("In")) ?? new ConstantNode { Value = 1.0 },
                Start = en.Num("Start", 0.35), End = en.Num("End", 0.65),
                FadeIn = en.Num("FadeIn", 0.08), FadeOut = en.Num("FadeOut", 0.12),
            },
        },
        new NodeTypeDef
        {
            Key = "powerenv",
            DisplayName = "Power Envelope",
            Category = "Curve",
            Description = "The graph's ^e falloff over a height range",
            InputSockets = { "In" },
            Choices = { new NodeChoice { Key = "Along", Label = "Along", Default = "Height", Options = new[] { "Height", "Circumference" } } },
            Numbers =
            {
                new NodeParam { Key = "Start", Label = "Start", Default = 0.0, Min = 0, Max = 1, Step = 0.05 },
                new NodeParam { Key = "End", Label = "End", Default = 1.0, Min = 0, Max = 1, Step = 0.05 },
                new NodeParam { Key = "Power", Label = "Power", Default = 6.0, Min = 0.5, Max = 12, Step = 0.5 },
            },
            Build = (en, p) => new PowerEnvelopeNode
            {
                Input = p(TextureGraphIo.SockHex("In")) ?? new ConstantNode { Value = 1.0 },
                Start = en.Num("Start"), End = en.Num("End", 1.0),
                Along = en.Choice("Along", "Height", v => v == "Circumference" ? SurfaceAxis.Circumference : SurfaceAxis.Height),
                Power = en.Num("Power", 6.0),
            },
        },
        new NodeTypeDef
        {
            Key = "power",
            DisplayName = "Power",
            Category = "Curve",
            Description = "Raises the value to an exponent",
            InputSockets = { "In" },
            Numbers = { new NodeParam { Key = "Exponent", Label = "Exp", Default = 2.0, Min = 0.1, Max = 6, Step = 0.1 } },
            Build = (en, p) => new PowerNode
            {
                Input = p(TextureGraphIo.SockHex("In")) ?? new ConstantNode { Value = 1.0 },
                Exponent = en.Num("Exponent", 2.0),
            },
        },
        new NodeTypeDef
        {
            Key = "sine",
            DisplayName = "Sine",
            Category = "Source",
            Description = "Repeating waves along an axis",
            Choices = { new NodeChoice { Key = "Along", Label = "Along", Default = "Circumference",
                Options = new[] { "Circumference", "Height" } } },
            Numbers =
            {
                new NodeParam { Key = "Frequency", Label = "Freq", Default = 6.0, Min = 0.5, Max = 30, Step = 0.5 },
                new NodeParam { Key = "Phase", Label = "Phase", Default = 0.0, Min = -1, Max = 1, Step = 0.05 },
            },
            Build = (en, _) =>
            {
                // Sine has no input sockets, so the resolver is ignored. Along maps only the exact
                // text Height to the height axis; anything else, including a missing choice, gives
                // Circumference, the reverse of Gradient's fallback.
                var sn = new SineNode
                {
                    Along = en.Choice("Along", "Circumference",
                        v => v == "Height" ? SurfaceAxis.Height : SurfaceAxis.Circumference),
                    Frequency = en.Num("Frequency", 6.0),
                };
                // Phase is read straight from en.Numbers rather than through en.Num, and only when
                // present, so a node saved without it keeps SineNode's field default of 0.
                if (en.Numbers.TryGetValue("Phase", out var ph)) sn.Phase = ph.Value;
                return sn;
            },
        },
        new NodeTypeDef
        {
            Key = "bumpgrid",
            DisplayName = "Bump Grid",
            Category = "Source",
            Description = "A grid of shaped features (bumps, spikes, tiles…)",
            Choices =
            {
                new NodeChoice { Key = "Shape", Label = "Shape", Default = "Bump",
                    Options = new[] { "Bump", "Spike", "FlatTop", "Pyramid", "Scale" } },
                new NodeChoice { Key = "Packing", Label = "Packing", Default = "Hex",
                    Options = new[] { "Hex", "Square", "Brick" } },
            },
            Numbers =
            {
                new NodeParam { Key = "CellsAround", Label = "Around", Default = 12, Min = 1, Max = 40, Step = 1 },
                new NodeParam { Key = "CellsTall", Label = "Tall", Default = 8, Min = 0.5, Max = 40, Step = 0.5 },
                new NodeParam { Key = "FootprintExpansion", Label = "Footprint", Default = 1.0, Min = 0.5, Max = 1.5, Step = 0.1 },
                new NodeParam { Key = "WidthFactor", Label = "Width", Default = 1.0, Min = 0.2, Max = 2.5, Step = 0.1 },
                new NodeParam { Key = "SharpnessOverride", Label = "Sharpness", Default = 0.0, Min = 0, Max = 16, Step = 1 },
                new NodeParam { Key = "TailAsymmetry", Label = "Asymmetry", Default = 0.0, Min = -0.9, Max = 0.9, Step = 0.1 },
                new NodeParam { Key = "Jitter", Label = "Jitter", Default = 0.0, Min = 0, Max = 1, Step = 0.1 },
                new NodeParam { Key = "JitterSeed", Label = "Seed", Default = 1, Min = 0, Max = 99, Step = 1 },
            },
            Build = (en, _) => new BumpGridNode
            {
                CellsAround = en.Num("CellsAround", 12),
                CellsTall = en.Num("CellsTall", 8),
                PackingMode = Enum.TryParse<BumpGridNode.Packing>(en.Choices.GetValueOrDefault("Packing", "Hex"), out var pk) ? pk : BumpGridNode.Packing.Hex,
                ShapeMode = Enum.TryParse<BumpGridNode.Shape>(en.Choices.GetValueOrDefault("Shape", "Bump"), out var sh) ? sh : BumpGridNode.Shape.Bump,
                FootprintExpansion = en.Num("FootprintExpansion", 1.0),
                WidthFactor = en.Num("WidthFactor", 1.0),
                SharpnessOverride = en.Num("SharpnessOverride"),
                TailAsymmetry = en.Num("TailAsymmetry"),
                Jitter = en.Num("Jitter"),
                JitterSeed = (int)en.Num("JitterSeed", 1),
            },
        },
        new NodeTypeDef
        {
            Key = "noise",
            DisplayName = "Noise",
            Category = "Source",
            Description = "Organic, non-repeating variation",
            Choices =
            {
                new NodeChoice { Key = "AlongA", Label = "X axis", Default = "Circumference",
                    Options = new[] { "Circumference", "Height" } },
                new NodeChoice { Key = "AlongB", Label = "Y axis", Default = "Height",
                    Options = new[] { "Circumference", "Height" } },
                new NodeChoice { Key = "TileA", Label = "Wrap X", Default = "Yes", Options = new[] { "Yes", "No" } },
                new NodeChoice { Key = "TileB", Label = "Wrap Y", Default = "No", Options = new[] { "Yes", "No" } },
            },
            Numbers =
            {
                new NodeParam { Key = "Frequency", Label = "Frequency", Default = 6.0, Min = 0.5, Max = 30, Step = 0.5 },
                new NodeParam { Key = "Octaves", Label = "Octaves", Default = 3, Min = 1, Max = 4, Step = 1 },
                new NodeParam { Key = "Persistence", Label = "Persist", Default = 0.5, Min = 0, Max = 1, Step = 0.05 },
                new NodeParam { Key = "Seed", Label = "Seed", Default = 1, Min = 0, Max = 999, Step = 1 },
            },
            Build = (en, _) => new NoiseNode
            {
                Frequency = en.Num("Frequency", 6.0),
                Octaves = (int)en.Num("Octaves", 3),
                Persistence = en.Num("Persistence", 0.5),
                Seed = (int)en.Num("Seed", 1),
                AlongA = en.Choice("AlongA", "Circumference", v => v == "Height" ? SurfaceAxis.Height : SurfaceAxis.Circumference),
                AlongB = en.Choice("AlongB", "Height", v => v == "Height" ? SurfaceAxis.Height : SurfaceAxis.Circumference),
                TileA = en.Choices.GetValueOrDefault("TileA", "Yes") != "No",
                TileB = en.Choices.GetValueOrDefault("TileB", "No") == "Yes",
            },
        },
    };

    /// <summary>
    /// Read-only view of the same list that lookups use; the definitions have public setters, so
    /// changing one through this view affects every later build.
    /// </summary>
    public static IReadOnlyList<NodeTypeDef> All => _all;

    /// <summary>The type with this key; an unknown key gets a bare definition, whose Build gives a ConstantNode.</summary>
    public static NodeTypeDef For(string typeKey) => _all.FirstOrDefault(d => d.Key == typeKey) ?? new NodeTypeDef { Key = typeKey };
}
