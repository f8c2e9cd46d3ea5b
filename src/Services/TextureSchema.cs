using DigitalClay3D.Models;

namespace DigitalClay3D.Services;

/// <summary>
/// Material values a texture type suggests. A null value leaves the model's own value as it is.
/// </summary>
public sealed record MaterialDefaults(double? Metallic, double? Roughness, double? BumpStrength);

/// <summary>
/// What a texture type brings with it when it is selected.
/// </summary>
public sealed record TextureSchema(MaterialDefaults MaterialDefaults)
{
    public static TextureSchema For1D(Texture1DType type) => TextureSchemaRegistry.Schemas1D[type];
}

/// <summary>
/// Built-in schemas, one per texture type.
/// </summary>
public static class TextureSchemaRegistry
{
    public static readonly IReadOnlyDictionary<Texture1DType, TextureSchema> Schemas1D = new Dictionary<Texture1DType, TextureSchema>
    {
        [Texture1DType.SmoothSymmetric] = new(new(0.0, 0.8, 0.3)),
        [Texture1DType.MultiplyPeak] = new(new(0.0, 0.85, 0.6)),
        [Texture1DType.GlazePeak] = new(new(0.1, 0.3, 0.5)),
        [Texture1DType.GlazeWave] = new(new(0.1, 0.25, 0.4)),
    };

    public static readonly IReadOnlyDictionary<Texture2DType, TextureSchema> Schemas2D = new Dictionary<Texture2DType, TextureSchema>
    {
        [Texture2DType.Contour] = new(new(null, 0.8, 0.5)),
        [Texture2DType.FineDiagonal] = new(new(0.0, 0.75, 0.3)),
        [Texture2DType.Diagonal] = new(new(0.0, 0.75, 0.5)),
        [Texture2DType.Horizontal] = new(new(0.0, 0.8, 0.5)),
        [Texture2DType.Vertical] = new(new(0.0, 0.8, 0.5)),
        [Texture2DType.Checkerboard] = new(new(0.0, 0.7, 0.6)),
        [Texture2DType.XMesh] = new(new(0.05, 0.65, 0.4)),
        [Texture2DType.CrossSectional] = new(new(0.0, 0.75, 0.45)),
        [Texture2DType.Islands] = new(new(0.0, 0.9, 0.7)),
    };
}
