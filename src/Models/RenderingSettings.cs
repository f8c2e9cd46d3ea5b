/*
 * Mutable scene, environment, material and lighting options held as plain properties with no
 * validation or initial values of their own. Colors, modes and color spaces are strings, so
 * whatever code reads them decides which values are accepted. Lighting combines ambient and
 * hemisphere settings with five LightSettings objects and scene-wide shadow options.
 */
namespace DigitalClay3D.Models;

public class RenderingSettings
{
    // Scene-level settings
    public string ToneMapping
    {
        get;
        set;
    }

    /// <summary>
    /// Numeric settings are 0 until assigned, so exposure, field of view and clip distances read as
    /// zero until set.
    /// </summary>
    public double ToneMappingExposure
    {
        get;
        set;
    }

    public string OutputColorSpace
    {
        get;
        set;
    }

    public string BackgroundMode
    {
        get;
        set;
    }

    public string BackgroundColor
    {
        get;
        set;
    }

    public double CameraFov
    {
        get;
        set;
    }

    /// <summary>
    /// Nothing here checks that CameraNear is above 0 or below CameraFar.
    /// </summary>
    public double CameraNear
    {
        get;
        set;
    }

    public double CameraFar
    {
        get;
        set;
    }

    // Environment
    public string EnvSkyColor
    {
        get;
        set;
    }

    public string EnvMidColor
    {
        get;
        set;
    }

    public string EnvHorizonColor
    {
        get;
        set;
    }

    public string EnvGroundColor
    {
        get;
        set;
    }

    // Material-level settings
    public double Roughness
    {
        get;
        set;
    }

    public double Metalness
    {
        get;
        set;
    }

    public double EnvMapIntensity
    {
        get;
        set;
    }

    public bool FlatShading
    {
        get;
        set;
    }

    public string MaterialSide
    {
        get;
        set;
    }

    // Emissive
    public string EmissiveColor
    {
        get;
        set;
    }

    public double EmissiveIntensity
    {
        get;
        set;
    }

    // Advanced material properties
    public double Clearcoat
    {
        get;
        set;
    }

    public double ClearcoatRoughness
    {
        get;
        set;
    }

    public double IOR
    {
        get;
        set;
    }

    public double Sheen
    {
        get;
        set;
    }

    public string SheenColor
    {
        get;
        set;
    }

    public double SheenRoughness
    {
        get;
        set;
    }

    // Hemisphere light (sky vs ground)
    public double HemiIntensity
    {
        get;
        set;
    }

    public string HemiSkyColor
    {
        get;
        set;
    }

    public string HemiGroundColor
    {
        get;
        set;
    }

    // Lights
    public double AmbientIntensity
    {
        get;
        set;
    }

    public string AmbientColor
    {
        get;
        set;
    }

    /// <summary>
    /// Key, Side, Fill, Rim and Bounce hold references, so assigning one LightSettings to two of
    /// them makes both share every change.
    /// </summary>
    public LightSettings Key
    {
        get;
        set;
    }

    public LightSettings Side
    {
        get;
        set;
    }

    public LightSettings Fill
    {
        get;
        set;
    }

    public LightSettings Rim
    {
        get;
        set;
    }

    public LightSettings Bounce
    {
        get;
        set;
    }

    public string ShadowType
    {
        get;
        set;
    }

    /// <summary>
    /// Separate from each LightSettings.ShadowMapSize, and nothing in this class keeps the two in
    /// sync.
    /// </summary>
    public int ShadowMapSize
    {
        get;
        set;
    }

    public bool Wireframe
    {
        get;
        set;
    }
}
