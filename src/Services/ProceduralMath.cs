namespace DigitalClay3D.Services;

/// <summary>Edges, windows and envelopes shared by the texture nodes. All results are 0..1.</summary>
public static class ProceduralMath
{
    /// <summary>0..1 rising across <c>lo..hi</c> with smoothstep easing; a zero-width ramp is a hard step at <c>hi</c>.</summary>
    public static double Smoothstep(double lo, double hi, double x)
    {
        if (hi <= lo) return x >= hi ? 1.0 : 0.0;
        var t = Math.Clamp((x - lo) / (hi - lo), 0.0, 1.0);
        return t * t * (3.0 - 2.0 * t);
    }

    /// <summary>
    /// 0 below <paramref name="edge"/> and 1 above it, blended over <c>edge ± softness</c>;
    /// e.g. value = edge gives 0.5.
    /// </summary>
    public static double SoftHalfPlane(double value, double edge, double softness)
        => Smoothstep(edge - softness, edge + softness, value);

    /// <summary>
    /// 1 inside <c>start..end</c> and 0 outside, fading in over the first <paramref name="fadeIn"/>
    /// and out over the last <paramref name="fadeOut"/> of the window.
    /// </summary>
    public static double FadedInterval(double t, double start, double end, double fadeIn, double fadeOut)
        => Smoothstep(start, start + fadeIn, t) * (1.0 - Smoothstep(end - fadeOut, end, t));

    /// <summary>
    /// <c>1 − |2x − 1|^power</c> with x = t across <c>start..end</c>, 0 outside: flat near 1 in the
    /// middle of the range for high powers, falling to 0 at both ends.
    /// </summary>
    public static double PowerEnvelope(double t, double start, double end, double power)
    {
        if (end <= start || t < start || t > end) return 0.0;
        var x = (t - start) / (end - start);
        return 1.0 - Math.Pow(Math.Abs(2.0 * x - 1.0), power);
    }
}

/// <summary>Shapes a value's position in a range along a <see cref="CurveShape"/>.</summary>
public static class PointCurve
{
    /// <summary>The position of <paramref name="value"/> in <c>min..max</c> (clamped to 0..1), shaped by <paramref name="curve"/>.</summary>
    public static double Shape(double value, double min, double max, CurveShape curve)
    {
        var t = Math.Clamp((value - min) / (max - min), 0.0, 1.0);
        return curve switch
        {
            CurveShape.Smooth => ProceduralMath.Smoothstep(0.0, 1.0, t),
            CurveShape.Flat => t * t * t * (t * (6.0 * t - 15.0) + 10.0),
            _ => t,
        };
    }
}
