/*
 * Builds the starting render setup: each call to Defaults returns a new RenderingSettings, so one
 * session can change it without affecting the next. It sets ACES tone mapping, a 45° camera with a
 * 0.1–5000 clip range, a gradient background with four environment colours, and a rough non-metal
 * material (roughness 0.8, metalness 0). Lighting is hemisphere plus ambient, with five positioned
 * lights made by Light.
 */
namespace DigitalClay3D.Models;

/// <summary>
/// The scene, material and light settings a new session starts with.
/// </summary>
public static class ClayonRenderSettings
{
    public static RenderingSettings Defaults() => new()
    {
        ToneMapping = "ACESFilmic",
        ToneMappingExposure = 1.0,
        OutputColorSpace = "srgb",
        BackgroundMode = "gradient",
        BackgroundColor = "#1e1f22",
        CameraFov = 45,
        CameraNear = 0.1,
        CameraFar = 5000,
        EnvSkyColor = "#dfe8f2",
        EnvMidColor = "#9aa4ae",
        EnvHorizonColor = "#c8c2b8",
        EnvGroundColor = "#3a342e",
        Roughness = 0.8,
        Metalness = 0.0,
        EnvMapIntensity = 1.0,
        FlatShading = false,
        MaterialSide = "double",
        EmissiveColor = "#000000",
        EmissiveIntensity = 0,
        Clearcoat = 0,
        ClearcoatRoughness = 0.1,
        IOR = 1.5,
        Sheen = 0,
        SheenColor = "#ffffff",
        SheenRoughness = 1.0,
        HemiIntensity = 0.6,
        HemiSkyColor = "#ffffff",
        HemiGroundColor = "#444444",
        AmbientIntensity = 0.3,
        AmbientColor = "#ffffff",
        Key = Light("Key", 300, 400, 300, 1.2, true),
        Side = Light("Side", -400, 250, 100, 0.5, false),
        Fill = Light("Fill", -200, 150, -300, 0.4, false),
        Rim = Light("Rim", 0, 300, -400, 0.6, false),
        Bounce = Light("Bounce", 0, -200, 0, 0.2, false),
        ShadowType = "PCFSoft",
        ShadowMapSize = 2048,
        Wireframe = false,
    };

    /// <summary>
    /// Every light comes out white with the same shadow biases and a 2048 shadow map. Only the
    /// castShadow argument differs, and in Defaults only Key passes true.
    /// </summary>
    private static LightSettings Light(string name, double x, double y, double z, double intensity, bool castShadow) => new()
    {
        Name = name, X = x, Y = y, Z = z, Intensity = intensity, Color = "#ffffff",
        CastShadow = castShadow, ShadowBias = -0.0005, ShadowNormalBias = 0.02, ShadowMapSize = 2048,
    };
}
