using DigitalClay3D.Models;

namespace DigitalClay3D.Services;

/// <summary>
/// Built-in texture effect definitions. Each preset is a function that builds and returns a fresh
/// <see cref="TextureGraph"/>.
/// </summary>
public static class TexturePresets
{
    /// <summary>
    /// Each entry is a factory, so every lookup builds a new graph and callers can edit it without
    /// touching other users. Keys are the preset identifiers; all three use depth 3.0.
    /// </summary>
    public static readonly Dictionary<string, Func<TextureGraph>> Registry = new()
    {
        ["none"] = () => TextureGraph.LegacyTexture(DeformationPreset.None, 3.0),
        ["checkboard-in"] = () => TextureGraph.LegacyTexture(DeformationPreset.CheckboardIn, 3.0),
        ["checkboard-out"] = () => TextureGraph.LegacyTexture(DeformationPreset.CheckboardOut, 3.0),
    };
}
