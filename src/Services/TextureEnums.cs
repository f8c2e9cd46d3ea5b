namespace DigitalClay3D.Services;

/// <summary>How a <see cref="MathNode"/> combines its two inputs.</summary>
public enum MathOp
{
    Add,
    Subtract,
    Multiply,
    Minimum,
    Maximum,
    Blend,
}

/// <summary>A direction on the surface: up the height (0..1) or around the circumference (U, 0..1).</summary>
public enum SurfaceAxis
{
    Height,
    Circumference,
}

/// <summary>How a 0..1 blend runs from one end to the other.</summary>
public enum CurveShape
{
    /// <summary>Straight line.</summary>
    Linear,
    /// <summary>Smoothstep: eases in and out.</summary>
    Smooth,
    /// <summary>Smootherstep: stays flatter near both ends than Smooth.</summary>
    Flat,
}

/// <summary>
/// How a bump grid treats vertical strip boundaries. The stored value is
/// <see cref="DigitalClay3D.Models.TextureSettings.VerticalBoundaryPolicyIndex"/>.
/// </summary>
public enum VerticalBoundaryPolicy
{
    /// <summary>Columns are spaced evenly and wrap across the seam.</summary>
    Wrap,
    /// <summary>Columns follow the stock sketch's brick strips instead of the wrap seam.</summary>
    IgnoreSeam,
}

/// <summary>The built-in deformations that <see cref="TexturePresets"/> offers.</summary>
public enum DeformationPreset
{
    None,
    CheckboardIn,
    CheckboardOut,
}
