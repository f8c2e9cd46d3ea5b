/*
 * Operator nodes that evaluate their child nodes at the same surface point and reshape or combine
 * the results into one value. A child left null reads as 0. PowerNode, MaskBandNode and
 * PowerEnvelopeNode clamp that input to 0..1, and the band and envelope nodes also read the
 * point's own height or angle from the context.
 */
namespace DigitalClay3D.Services;

/// <summary>Combines two child nodes.</summary>
public class MathNode : TextureNode
{
    public MathOp Operation = MathOp.Add;
    public TextureNode? A;
    public TextureNode? B;
    public TextureNode? Weight;

    public override double Evaluate(SurfaceContext ctx)
    {
        var a = A?.Evaluate(ctx) ?? 0.0;

        var b = B?.Evaluate(ctx) ?? 0.0;
        return Operation switch
        {
            MathOp.Add => a + b,
            MathOp.Subtract => a - b,
            MathOp.Multiply => a * b,
            MathOp.Minimum => Math.Min(a, b),
            MathOp.Maximum => Math.Max(a, b),
            // Weight 0 gives A and 1 gives B.
            MathOp.Blend => a + (b - a) * (Weight?.Evaluate(ctx) ?? 0.0),
            _ => a,
        };
    }
}

/// <summary>Raises its input to a power, which is how gradients get more or less pronounced.</summary>
public class PowerNode : TextureNode
{
    public TextureNode? Input;
    public double Exponent = 2.0;

    public override double Evaluate(SurfaceContext ctx)
    {
        var raw = Input?.Evaluate(ctx) ?? 0.0;
        // Clamping first keeps Math.Pow off negative bases, which give NaN for fractional
        // exponents; e.g. raw 0.5 with Exponent 2 gives 0.25, and raw -0.3 gives 0.
        var clamped = Math.Min(1.0, Math.Max(0.0, raw));
        return Math.Pow(clamped, Exponent);
    }
}

/// <summary>Restricts its input to the Min..Max range.</summary>
public class ClampNode : TextureNode
{
    public TextureNode? Input;
    public double Min;
    public double Max = 1.0;

    public override double Evaluate(SurfaceContext ctx)
    {
        var v = Input?.Evaluate(ctx) ?? 0.0;
        return Math.Min(Max, Math.Max(Min, v));
    }
}

public class RemapNode : TextureNode
{
    public TextureNode? Input;
    public double InMin;
    public double InMax = 1.0;
    public double OutMin;
    public double OutMax = 1.0;
    public bool Clamp = true;

    public override double Evaluate(SurfaceContext ctx)
    {
        var raw = Input?.Evaluate(ctx) ?? 0.0;
        // The 1e-12 term stops a divide by zero when InMin equals InMax; e.g. InMin 0, InMax 1,
        // OutMin 2, OutMax 4 and raw 0.5 give t about 0.5 and an output of 3.
        var t = (raw - InMin) / (InMax - InMin + 1e-12);
        // Without clamping, inputs outside InMin..InMax extrapolate past OutMin..OutMax.
        if (Clamp) t = Math.Min(1.0, Math.Max(0.0, t));

        return OutMin + t * (OutMax - OutMin);
    }
}

/// <summary>Hard or soft edge between 0 and 1.</summary>
public class ThresholdNode : TextureNode
{
    public TextureNode? Input;
    public double Edge = 0.5;
    public double Softness = 0.05;

    public override double Evaluate(SurfaceContext ctx)
    {
        var raw = Input?.Evaluate(ctx) ?? 0.0;
        return ProceduralMath.SoftHalfPlane(raw, Edge, Softness);
    }
}

public class MaskBandNode : TextureNode
{
    public TextureNode? Input;
    public double Start = 0.35;
    public double End = 0.65;
    public double FadeIn = 0.08;
    public double FadeOut = 0.12;

    public override double Evaluate(SurfaceContext ctx)
    {
        var raw = Input?.Evaluate(ctx) ?? 0.0;
        // The window is taken over the point's height ratio, not over the input, so the input only
        // scales the band.
        return ProceduralMath.FadedInterval(ctx.HeightRatio, Start, End, FadeIn, FadeOut)
             * Math.Min(1.0, Math.Max(0.0, raw));
    }
}

public class PowerEnvelopeNode : TextureNode
{
    public TextureNode? Input;
    public SurfaceAxis Along = SurfaceAxis.Height;
    public double Start;
    public double End = 1.0;
    public double Power = 6.0;

    public override double Evaluate(SurfaceContext ctx)
    {
        var raw = Input?.Evaluate(ctx) ?? 0.0;
        // U is the angle as 0..1 of a turn; any Along value other than Circumference reads height.
        var s = Along == SurfaceAxis.Circumference ? ctx.U : ctx.HeightRatio;
        return ProceduralMath.PowerEnvelope(s, Start, End, Power) * Math.Min(1.0, Math.Max(0.0, raw));
    }
}
