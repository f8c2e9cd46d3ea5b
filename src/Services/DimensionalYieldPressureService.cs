using DigitalClay3D.Models;

namespace DigitalClay3D.Services;

/// <summary>
/// Self-weight pressure of wet clay along a revolved wall. A thin wall carries all the clay above it:
/// at height y the load is rho·g·w·∫2πr ds over the wall above, spread over the ring 2πr(y)·w and
/// tilted by the wall's slope, so thickness and 2π cancel.
/// </summary>
public static class DimensionalYieldPressureService
{
    private const double ClayDensity = 1800;   // kg/m³, wet stoneware
    private const double YieldStressPa = 5000; // Pa, wet printing clay
    private const double Gravity = 9.81;

    /// <summary>
    /// Fills uMag with the pressure at uMag.Length evenly spaced heights of the profile (millimetres),
    /// as a share of the yield stress times the axis weight; uDirQ is 1 where the load presses down on
    /// the wall, 0 where nothing lies above. The load is integrated over subdivHeight slices.
    /// </summary>
    public static void ComputeProfileUCurve(IReadOnlyList<ProfilePoint> uPoints, int subdivHeight, Span<float> uMag, Span<float> uDirQ)
    {
        int n = uMag.Length;
        if (n == 0) return;
        var pts = uPoints.OrderBy(p => p.Y).ToList();
        double y0 = pts[0].Y, y1 = pts[^1].Y;
        int slices = Math.Max(1, subdivHeight);

        double R(double y)
        {
            for (int i = 0; i < pts.Count - 1; i++)
            {
                if (pts[i + 1].Y < y) continue;
                double dy = pts[i + 1].Y - pts[i].Y;
                // A flat run (the floor) reads as its outer end, the wall standing on it.
                return dy <= 1e-9 ? pts[i + 1].X : pts[i].X + (pts[i + 1].X - pts[i].X) * (y - pts[i].Y) / dy;
            }
            return pts[^1].X;
        }

        double h = (y1 - y0) / slices;
        for (int i = 0; i < n; i++)
        {
            double y = n == 1 ? y0 : y0 + (y1 - y0) * i / (n - 1);
            double ds = (y1 - y) / slices, load = 0; // ∫ r ds above y, mm²
            for (int k = 0; k < slices; k++)
            {
                double ra = R(y + k * ds), rb = R(y + (k + 1) * ds);
                load += (ra + rb) / 2 * Math.Sqrt(ds * ds + (rb - ra) * (rb - ra));
            }
            double r = R(y);
            double slope = h > 0 ? (R(Math.Min(y + h, y1)) - R(Math.Max(y - h, y0))) / (Math.Min(y + h, y1) - Math.Max(y - h, y0)) : 0;
            // mm → m for the load height.
            double pressure = r > 1e-9 ? ClayDensity * Gravity * load / r * Math.Sqrt(1 + slope * slope) * 1e-3 : 0;
            uMag[i] = (float)(pressure / YieldStressPa * MeshWeights.ShapeProfileAxisWeightSafe(i, n - 1));
            uDirQ[i] = pressure > 0 ? 1f : 0f;
        }
    }
}
