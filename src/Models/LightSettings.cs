/*
 * Mutable settings for one light: an optional name, a position, intensity, a color string and
 * shadow parameters, with no initial values of their own.
 */
namespace DigitalClay3D.Models;

public class LightSettings
{
    /// <summary>
    /// Nullable, so a light may be left unnamed.
    /// </summary>
    public string? Name
    {
        get;
        set;
    }
    /// <summary>
    /// X, Y and Z start at 0 unless set, so an unset light sits at the origin.
    /// </summary>
    public double X
    {
        get;
        set;
    }

    public double Y
    {
        get;
        set;
    }

    public double Z
    {
        get;
        set;
    }

    public double Intensity
    {
        get;
        set;
    }

    public string Color
    {
        get;
        set;
    }

    public bool CastShadow
    {
        get;
        set;
    }

    public double ShadowBias
    {
        get;
        set;
    }

    public double ShadowNormalBias
    {
        get;
        set;
    }

    public int ShadowMapSize
    {
        get;
        set;
    }
}
