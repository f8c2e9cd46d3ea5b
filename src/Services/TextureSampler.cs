using DigitalClay3D.Models;

namespace DigitalClay3D.Services;

/// <summary>
/// Per-vase pre-computed sampler for texture deformation. The constructor hoists invariants
/// (band math, thresholds, twist and cell rotation) so per-vertex work stays light.
/// </summary>
public class TextureSampler
{
    /// <summary>
    /// Settings captured at construction; the other fields are readonly, so their values stay fixed
    /// for the life of this sampler.
    /// </summary>
    private readonly TextureSettings _t;
    private readonly TextureGraph _graph;
    private readonly bool _has1D;
    private readonly bool _has2D;
    private readonly bool _bandActive;
    private readonly int _bandTotal;
    private readonly double _height;
    private readonly double _radiusBase;

    private readonly double _bumpHeight;
    private readonly double _sparse;
    private readonly double _twistRadPerHeight;
    private readonly double _cellRotRad;
    private readonly double _cellsAround;
    private readonly double _cellsTall;

    internal TextureSampler(TextureSettings t, CeramicModel model)
    {
        _t = t;
    }

    /// <summary>
    /// True when either a 1D or a 2D texture part is present; callers can skip per-vertex sampling
    /// when false.
    /// </summary>
    public bool HasTexture => _has1D || _has2D;

    /// <summary>
    /// Exposes the cell count around the vase so callers can align with the sampler's cell layout.
    /// </summary>
    public double CellsAround => _cellsAround;
}
