namespace DigitalClay3D.Models;

/// <summary>
/// Configuration for a surface effect applied in UI edge-drawing mode.
/// </summary>
public class SurfaceEffectSettings
{
    // ── Effect type ──
    public SurfaceEffectType Type { get; set; } = SurfaceEffectType.GentleWaves;

    // ── Unhollow Area (applies to all Voronoi effects) ──

    public VoronoiUnhollowArea UnhollowArea { get; set; } = VoronoiUnhollowArea.None;

    /// <summary>
    /// Single range value – used when RangeGradient is false (UnhollowArea != GraduatedRange).
    /// </summary>
    public double UnhollowRange { get; set; } = 0.2;

    /// <summary>
    /// Bottom range value – used when RangeGradient is true (UnhollowArea == GraduatedRange).
    /// </summary>
    public double UnhollowRangeBottom { get; set; } = 0.1;

    /// <summary>
    /// Top range value – used when RangeGradient is true (UnhollowArea == GraduatedRange).
    /// </summary>
    public double UnhollowRangeTop { get; set; } = 0.3;

    // ── Voronoi fields ──

    public VoronoiCellShape CellShape { get; set; } = VoronoiCellShape.Round;
    /// <summary>
    /// The Voronoi fields below only matter when Type selects a Voronoi effect.
    /// </summary>
    public VoronoiSeedPattern Pattern { get; set; } = VoronoiSeedPattern.Random;
    public VoronoiCarveCurve CarveCurve { get; set; } = VoronoiCarveCurve.Straight;
    public double Width { get; set; } = 0.15;
    /// <summary>
    /// Density is an integer count of cells, not a fraction like Width and Depth.
    /// </summary>
    public int Density { get; set; } = 20;
    public double Depth { get; set; } = 0.25;
    public double Jitter { get; set; } = 0;
    public double Anisotropy { get; set; } = 0;
    public double Twist { get; set; } = 0;
    public double RandomDepth { get; set; } = 0;
    /// <summary>
    /// With the defaults, carve depth runs from 0.2 at the bottom to 1.0 at the top.
    /// </summary>
    public double DepthGradientTop { get; set; } = 1.0;
    public double DepthGradientBottom { get; set; } = 0.2;
    public bool Invert { get; set; } = false;
    /// <summary>
    /// A fixed seed keeps random patterns repeatable between runs; the default is zero.
    /// </summary>
    public int RandomSeed { get; set; } = 0;

    // ── Organic Surface edge treatment ──

    public double EdgeSoftness { get; set; } = 0;
    /// <summary>
    /// Edge treatment fields apply to the Organic Surface effect; RaiseHeight only matters when
    /// RaiseEdges is true.
    /// </summary>
    public double BorderNoise { get; set; } = 0;
    public bool RaiseEdges { get; set; } = false;
    public double RaiseHeight { get; set; } = 0.3;

    // ── Cut Through ──

    public bool CutThrough { get; set; } = false;
    /// <summary>
    /// CutAmount and CutEdgeRounding are read only when CutThrough is true.
    /// </summary>
    public double CutAmount { get; set; } = 0.5;
    /// <summary>Rounding of the top and bottom edges where the cuts meet the surface. 0 = sharp, 1 = very rounded.</summary>
    public double CutEdgeRounding { get; set; } = 0;

    // ── Truchet Cut ──
    public TruchetCutShape TruchetCut { get; set; } = TruchetCutShape.None;
    /// <summary>
    /// Tube radius only matters when TruchetCut is not None.
    /// </summary>
    public double TruchetTubeRadius { get; set; } = 0.15;

    // ── Strip Weave ──
    public double StripWidth { get; set; } = 0.25;
    /// <summary>
    /// StripGap is the space between strips; with defaults each strip plus gap spans 0.33.
    /// </summary>
    public double StripGap { get; set; } = 0.08;
    public double StripDepth { get; set; } = 0.15;
    public bool StripDiagonal { get; set; } = false;

    // ── 3D Printer Facets ──
    /// <summary>Number of facets around the circumference of the printed tube.</summary>
    public int FacetSegmentsAround { get; set; } = 8;
    /// <summary>Number of facet rings tall along each tube.</summary>
    public int FacetRingsTall { get; set; } = 20;
    /// <summary>Strength of the facet appearance. 0 = smooth, 1 = fully faceted.</summary>
    public double FacetFlatness { get; set; } = 0.5;
}
