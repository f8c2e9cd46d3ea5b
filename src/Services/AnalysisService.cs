using DigitalClay3D.Extensions;
using DigitalClay3D.Models;

namespace DigitalClay3D.Services;

public partial class AnalysisService
{
    private readonly PrintabilityCheck _printability;

    // Shape-profile overhang analysis, gated by printer family. For a form modelled as a radius graph
    // r(y) over height y it marches the profile at regular intervals, measures the tangent slope dr/dy,
    // and takes the horizontal component of the surface normal, |dr/dy| / sqrt(1 + (dr/dy)^2) - i.e.
    // how far the surface undercuts, as a fraction of its height. Works for straight, curved,
    // S-shape, double-bellied, hollow, trumpet, barrel - any silhouette.
    //
    // Whether that shallowness is a problem is a property of the printer, not of the model:
    //   - a desktop FDM printer physically cannot support a ledge deeper than the nozzle's reach,
    //     so anything under that is a hard blocker that slicer supports cannot rescue cleanly;
    //   - a large-format (LFAM) printer keeps the interlayer liquid for much longer, so an
    //     overhang is fixed by lowering the bed temperature, not by adding support material.
    //
    // So the same float is reported against the limit it actually breaks, starting at 85% of the
    // limit (the model is close enough that a cold day or a stiff clay tips it).
    private void AnalyzeProfileOverhangsForFamily(CeramicModel model, double height, double diameter,
        PrinterFamily family, PrintabilityProfile profile, List<AnalysisWarning> warnings, ref double score)
    {
        // Degenerate dimensions give no meaningful slope, so the check adds no warning and leaves
        // the score untouched.
        if (height <= 1e-6 || diameter <= 1e-6)
            return;

        // The first non-null of Thrown, ShapeProfile and BlownObject is analysed; the other two
        // are ignored even if present.
        AxialRevolveProfile? profileModel = model.Thrown
            ?? model.ShapeProfile
            ?? model.BlownObject;

        // At least three points are needed for a profile to have any curvature worth marching.
        if (profileModel == null || profileModel.ProfilePoints.Count < 3)
            return;

        const double warningFraction = 0.85;

        // Sorted by height so the linear search in SampleRadius can stop at the first segment
        // reaching the target y.
        var ordered = profileModel.ProfilePoints.OrderBy(p => p.Y).ToList();
        double minY = ordered.First().Y;
        double maxY = ordered.Last().Y;
        double span = maxY - minY;
        // All points at one height would make the normalised parameter divide by zero.
        if (span <= 1e-6)
            return;

        // Maps t in [0,1] to a height and linearly interpolates the radius there; e.g. t=0.5 with
        // y from 0 to 10 lands at y=5.
        double SampleRadius(double t)
        {
            double clamped = Math.Clamp(t, 0, 1);
            double yt = minY + clamped * span;
            for (int i = 0; i < ordered.Count - 1; i++)
            {
                if (ordered[i + 1].Y >= yt)
                {
                    var p0 = ordered[i];
                    var p1 = ordered[i + 1];
                    // Coincident heights give a zero denominator, so the lower point's radius is
                    // returned as is.
                    if (Math.Abs(p1.Y - p0.Y) <= 1e-9)
                        return p0.Radius;
                    double a = (yt - p0.Y) / (p1.Y - p0.Y);
                    // The interpolated radius is clamped to [0,1], so the loop below reads it as a
                    // fraction of MaxRadius.
                    return Math.Clamp(p0.Radius + (p1.Radius - p0.Radius) * a, 0, 1);
                }
            }
            // Reached only when yt is above every point, which the clamp on t keeps to rounding
            // cases.
            return ordered.Last().Radius;
        }

        const int sampleCount = 96;
        // The step is in world height units while t is normalised, so the tangent is a world-space
        // slope.
        double step = height / sampleCount;
        double maxOverhangFraction = 0; // |dr/dy| / sqrt(1 + (dr/dy)^2) = horizontal component of the surface normal
        double maxDepthWorld = 0;       // the same ledge, expressed as a radial depth in world units
        // Starts mid-height so a message still has a position when no band beats zero.
        double worstT = 0.5;
        // The slope of the current band, and that of the worst band, which the SqueezeVolume case
        // reads.
        double dRdY = 0;
        double worstDRdY = 0;

        for (int i = 0; i < sampleCount; i++)
        {
            double t0 = i / (double)sampleCount;
            double t1 = (i + 1) / (double)sampleCount;

            double r0 = SampleRadius(t0) / CeramicModel.MaxRadius;
            double r1 = SampleRadius(t1) / CeramicModel.MaxRadius;

            // Skip bands collapsed to the axis (the printed floor).
            if (r0 < 0.01 && r1 < 0.01)
                continue;
            // Sigmoid threshold flow is not limited by slope magnitude - steeper actively helps -
            // so this scalar check does not apply to it.
            if (family == PrinterFamily.ThresholdFlow)
                continue;

            // Bands where no tangent can be formed are skipped rather than counted as flat.
            if (!TryProfileTangent(r0 * CeramicModel.MaxRadius, r1 * CeramicModel.MaxRadius, step, out dRdY))
                continue;

            // Maps any slope into [0,1); e.g. dr/dy = 1 gives 1/sqrt(2), about 0.71.
            double overhangFraction = Math.Abs(dRdY) / Math.Sqrt(1 + dRdY * dRdY);
            if (overhangFraction > maxOverhangFraction)
            {
                maxOverhangFraction = overhangFraction;
                worstDRdY = dRdY;
                // Records the band midpoint; with 96 bands the first band's midpoint is about
                // 0.005.
                worstT = (t0 + t1) / 2;
            }
            maxDepthWorld = Math.Max(maxDepthWorld, (Math.Abs(r1 - r0) * CeramicModel.MaxRadius) / dRdY);
        }

        // World-unit depths are the real, printer-specific limit, resolved via PrintabilityAnalyzer
        // rather than hardcoded here.
        void FlagOverhang(ref double scoreRef, double deductPerPercent, double warnAt)
        {
            string depthText = ModelValueFormatter.FormatWorldLength(maxDepthWorld);
            // The blocker limit comes from the printer profile and model height, not from warnAt.
            double resolvedAt = PrintabilityAnalyzer.OverhangBlockerFraction(profile, height);
            bool depthTooShallow = maxDepthWorld < resolvedAt;

            if (depthTooShallow)
            {
                warnings.Add(new AnalysisWarning
                {
                    NodeName = "Yarn impossible",
                    Message = $"Ledge too shallow: only {depthText}.",
                    HeightPosition = worstT,
                    Severity = WarningSeverity.Blocked,
                    DeductPerPercent = deductPerPercent
                });
            }
            else
            {
                warnings.Add(new AnalysisWarning
                {
                    NodeName = "Yarn risk",
                    Message = $"Ledge {depthText}.",
                    HeightPosition = worstT,
                    Severity = WarningSeverity.Warning,
                    DeductPerPercent = deductPerPercent
                });
            }
        }

        double AdjustedThreshold() => PrintabilityAnalyzer.OverhangIncline(profile);

        // With a limit of 0.5, for example, warnings start at a fraction of 0.425.
        double warnAt = warningFraction * AdjustedThreshold();

        switch (family)
        {
            case PrinterFamily.DuctileFormComplex:
            case PrinterFamily.DuctileFormSimple:
                // Ductile families route through FlagOverhang, which splits into blocked or risk
                // by ledge depth.
                if (maxOverhangFraction >= warnAt)
                    FlagOverhang(ref score, 75, warnAt);
                break;

            case PrinterFamily.BrittleFormComplex:
            case PrinterFamily.BrittleFormSimple:
                // LFAM's nozzle constantly dispenses new clay at room temperature - overhang here is a
                // temperature-management problem you solve by lowering the bed, not a deposition one.
                if (maxOverhangFraction >= warnAt)
                {
                    // Brittle families only ever warn here and never block.
                    warnings.Add(new AnalysisWarning
                    {
                        NodeName = "Overhang",
                        Message = $"{worstT:P0} height - {maxOverhangFraction:P0} incline. Lower bed temp to firm up; supports not required.",
                        HeightPosition = worstT,
                        Severity = WarningSeverity.Warning,
                        DeductPerPercent = 25
                    });
                }
                break;

            case PrinterFamily.SqueezeVolume:
                // Massive volumetric displacement - slope magnitude and steepness alone are fine, but
                // once the ledge is thinner than the extrusion line width the displaced clay forms a
                // cusp the next layer squashes flat. See PrinterAgent.SqueezeMinLedgeFraction.
                if (PrinterAgent.ExceedsSqueezeLedgeFloor(worstDRdY, height))
                {
                    warnings.Add(new AnalysisWarning
                    {
                        NodeName = "Ledge thinner than a layer line",
                        Message = $"{worstT:P0} height - {maxOverhangFraction:P0} incline. Below {PrinterAgent.SqueezeMinLedgeFraction:P1} of the {ModelValueFormatter.Format(height, 1)} height, this squashes flat at a temporary support no mesh can reinforce.",
                        HeightPosition = worstT,
                        Severity = WarningSeverity.Warning,
                        DeductPerPercent = 40
                    });
                }
                break;
        }
    }

    /// <summary>
    /// These checks run the same way for every printer family.
    /// </summary>
    private void AddFamilyAgnosticChecks(CeramicModel model, List<AnalysisWarning> warnings, ref double score)
    {
        // Summed without a cap: ClaySolver itself does no clamping on exerted pressure. Route
        // through the same axis-weight helpers ClaySolver itself uses.
        Span<float> uMag = stackalloc float[Math.Min(model.UPoints.Count, MeshWeights.ShapeProfileSubdivHeight + 1)];
        // Sized with uMag so the two curves stay index-aligned.
        Span<float> uDirQ = stackalloc float[uMag.Length];
        DimensionalYieldPressureService.ComputeProfileUCurve(model.UPoints, MeshWeights.ShapeProfileSubdivHeight, uMag, uDirQ);
        double maxPct = 0;
        for (int i = 0; i < uMag.Length; i++)
        {
            double wt = MeshWeights.ShapeProfileAxisWeightSafe(i, uMag.Length - 1);
            // Near-zero weights are skipped so the division below cannot blow up.
            if (wt < 1e-5)
                continue;
            // The direction flag picks the sign, so maxPct can stay at zero when every sample is
            // negative.
            maxPct = Math.Max(maxPct, (uDirQ[i] > 0.5f ? uMag[i] / wt : -uMag[i] / wt) * 100);
        }

        string pct = maxPct > 0
            ? $"held {Math.Abs(maxPct).ToString("F0")}% of yield"
            : $"yield surpassed by {Math.Abs(maxPct).ToString("F0")}%";

        // The blocking tier is checked first so a value over both thresholds is reported only
        // once, as blocked.
        if (maxPct >= Printability.SqueezeCollapsePct)
        {
            warnings.Add(new AnalysisWarning
            {
                NodeName = "Pressure Manifolds",
                Message = $"Current pressure exceeds the ideal threshold. Height likely exceeded - the clay should crumple downwards if really that much.",
                Severity = WarningSeverity.Blocked,
                DeductPerPercent = (maxPct - Printability.SqueezeCollapsePct) * 2.5
            });
        }
        else if (maxPct >= 60.0)
        {
            warnings.Add(new AnalysisWarning
            {
                NodeName = "Pressure Manifolds",
                Message = $"Pressure {pct} of the material's limit.",
                Severity = WarningSeverity.Warning,
                DeductPerPercent = (maxPct - 60.0) * 1.5
            });
        }
    }

    private static readonly PrinterFamily[] OverhangFamilies =
    [
        PrinterFamily.DuctileFormComplex, PrinterFamily.DuctileFormSimple,
        PrinterFamily.BrittleFormComplex, PrinterFamily.BrittleFormSimple, PrinterFamily.SqueezeVolume
    ];

    /// <summary>
    /// The analyze command: the family-agnostic checks, then the overhang check once for each printer
    /// family it handles. Each warning takes its DeductPerPercent percent off what is left of a score of
    /// 100; any Blocked warning means the piece will collapse.
    /// </summary>
    public AnalysisResult Analyze(CeramicModel model)
    {
        var warnings = new List<AnalysisWarning>();
        double score = 100;
        AddFamilyAgnosticChecks(model, warnings, ref score);
        // The overhang march reads the profile in world units, so the sizes go in the same units.
        double height = model.HeightMm / AxialRevolveProfile.WorldUnitMm;
        double diameter = model.DiameterMm / AxialRevolveProfile.WorldUnitMm;
        foreach (var family in OverhangFamilies)
        {
            int first = warnings.Count;
            AnalyzeProfileOverhangsForFamily(model, height, diameter, family, PrintabilityProfile.For(family), warnings, ref score);
            foreach (var w in warnings.Skip(first))
                w.TargetFamily = family;
        }
        foreach (var w in warnings)
            score -= score * Math.Clamp(w.DeductPerPercent, 0, 100) / 100;
        int blocked = warnings.Count(w => w.Severity == WarningSeverity.Blocked);
        return new AnalysisResult
        {
            WillCollapse = blocked > 0,
            StabilityScore = score,
            Warnings = warnings,
            Summary = warnings.Count == 0
                ? "Printable: no issues found."
                : $"{warnings.Count} warning(s), {blocked} blocking. Stability {score:F0}/100."
        };
    }

    // A plumb band (no change in radius) or a band without height has no slope to measure.
    private static bool TryProfileTangent(double r0, double r1, double step, out double dRdY)
    {
        dRdY = 0;
        if (step <= 1e-12 || Math.Abs(r1 - r0) <= 1e-12)
            return false;
        dRdY = (r1 - r0) / step;
        return true;
    }
}
