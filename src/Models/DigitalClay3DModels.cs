/*
 * Declares plain enums for export and import formats, modeling and lofting modes, mesh quality,
 * canvas drawing, blade orientation, falloff profiles, contour designs, printer families,
 * warnings, and texture and surface options. No member sets an explicit value or carries an
 * attribute. Each member's value is therefore its zero-based position, and each type's default is
 * its first member.
 */
using System.ComponentModel.DataAnnotations;
using System.Text.Json.Serialization;

namespace DigitalClay3D.Models
{
    // ── Export ───────────────────────────────────────────────────────────────

    public enum ExportFormat
    {
        /// <summary>
        /// StlAscii is 0, so an unset ExportFormat defaults to ASCII STL.
        /// </summary>
        StlAscii,
        StlBinary,
        Obj,
        GCode,
        ClayProject
    }

    // ── Import ───────────────────────────────────────────────────────────────

    public enum ImportFormat { Stl, Obj, Bmp, ClayProject }

    // ── Mode ─────────────────────────────────────────────────────────────────

    public enum ModelingMode { Revolution, Lofting, Intelligent }

    // ── Loft: Multi Object ───────────────────────────────────────────────────

    public enum LoftingMode { SingleObject, MultiObject }

    public enum LoftPrimitiveShape { Round, Square }

    // ── Mesh quality ─────────────────────────────────────────────────────────
    /// <summary>
    /// Mesh tessellation quality level.
    /// </summary>
    public enum MeshQuality
    {
        /// <summary>
        /// Members rise from Low at 0 to Ultra at 4, so a comparison such as quality &gt;=
        /// MeshQuality.High follows declaration order. Inserting a level shifts every later value.
        /// </summary>
        Low,

        Medium,

        High,

        VeryHigh,

        Ultra
    }

    // ── Canvas primitives ────────────────────────────────────────────────────

    public enum BuildPlateShape { Rectangle, Round }

    public enum DrawShapeStyle  { Smooth,  Polygon }

    public enum DrawMode        { Half, Quarter, Windmill, Free }

    // ── Blade tool ───────────────────────────────────────────────────────────

    public enum BladeOrientation { Curved, Straight, FinePoint, Horizontal, Angled }

    // ── Draw-tool falloff profiles ────────────────────────────────────────────

    public enum CarveFalloffProfile
    {
        /// <summary>
        /// Bell is 0 and is the default profile. Adding members at the end keeps existing numbers
        /// stable, while inserting them earlier shifts the numbers of every member after.
        /// </summary>
        Bell,
        Cone,
        Hemi,
        Flat,
        Spike,
        Star,
        Heart,
        Diamond,
        Triangle,
        Square,
        Hexagon
    }

    // ── Contour Loft ─────────────────────────────────────────────────────────
    public enum ContourDesignType
    {
        Origin,
        Zigzag,
        Sine,
        Square
    }

    public enum PatternDirection
    {
        Horizontal,
        Vertical
    }

    // ── Printability ─────────────────────────────────────────────────────────

    public enum PrinterFamily
    {
        /// <summary>
        /// Unknown is 0, so a PrinterFamily that was never set reads as Unknown.
        /// </summary>
        Unknown,
        BambuLab,
        Creality,
        Anycubic,
        PrusaClassic,
        Flashforge,
        ThresholdFlow,
        DuctileFormComplex,
        DuctileFormSimple,
        BrittleFormComplex,
        BrittleFormSimple,
        SqueezeVolume
    }

    /// <summary>
    /// Warning is 0 and Blocked is 1, so the default severity is Warning.
    /// </summary>
    public enum WarningSeverity { Warning, Blocked }

    // ── Profile and view ─────────────────────────────────────────────────────

    public enum ProfileMode { Line }

    /// <summary>
    /// A single-member enum such as this one has only one named value, which is also its default.
    /// </summary>
    public enum PointInterpolation { CatmullRom }

    public enum VisualizationMode { Baseline, Flat }

    public enum PrinterArchitecture { BedSlinger }

    // ── Pottery marks ────────────────────────────────────────────────────────

    public enum PotteryMarkType { Relief }

    public enum PotteryToolShape { Circle, Round }

    /// <summary>
    /// None is 1 here, so the default PunchPattern is Single, not None.
    /// </summary>
    public enum PunchPattern { Single, None }

    // ── Texture ──────────────────────────────────────────────────────────────

    public enum TextureDimension { None }

    public enum Texture1DType { SmoothSymmetric, MultiplyPeak, GlazePeak, GlazeWave }

    public enum Texture2DType { Contour, FineDiagonal, Diagonal, Horizontal, Vertical, Checkerboard, XMesh, CrossSectional, Islands }

    // ── Surface effects ──────────────────────────────────────────────────────

    public enum SurfaceEffectType { GentleWaves }

    /// <summary>
    /// As with TextureDimension, the lone None member is also the default.
    /// </summary>
    public enum VoronoiUnhollowArea { None }

    public enum VoronoiCellShape { Round }

    public enum VoronoiSeedPattern { Random }

    public enum VoronoiCarveCurve { Straight }

    /// <summary>
    /// Like the other single-member enums above, None is both the only named value and the default.
    /// </summary>
    public enum TruchetCutShape { None }
}
