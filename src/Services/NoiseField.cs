namespace DigitalClay3D.Services;

/// <summary>Seeded 1D value noise, summed over octaves. Results are in −1..1.</summary>
public static class NoiseField
{
    /// <summary>Fractal noise along <paramref name="coord"/>; the same arguments always give the same value.</summary>
    public static double FractalNoiseBand(double coord, int octaves, double persistence, int seed)
        => Fractal(coord, octaves, persistence, seed, 0);

    /// <summary>
    /// Sums <paramref name="octaves"/> layers, each at twice the frequency and <paramref name="persistence"/>
    /// times the amplitude of the one before. A <paramref name="period"/> above 0 makes the result repeat
    /// every <c>period</c> units of <paramref name="coord"/>.
    /// </summary>
    internal static double Fractal(double coord, int octaves, double persistence, int seed, int period)
    {
        double sum = 0, amp = 1, norm = 0;
        for (var o = 0; o < Math.Max(1, octaves); o++)
        {
            var scale = 1 << o;
            sum += amp * Value(coord * scale, seed + o * 1013, period * scale);
            norm += amp;
            amp *= persistence;
        }
        return norm > 0 ? sum / norm : 0.0;
    }

    private static double Value(double x, int seed, int period)
    {
        var i = (long)Math.Floor(x);
        var f = x - i;
        var s = f * f * (3.0 - 2.0 * f);
        return Lattice(i, seed, period) * (1 - s) + Lattice(i + 1, seed, period) * s;
    }

    // A hashed value in −1..1 for each integer lattice point; wrapped by period when one is given.
    private static double Lattice(long i, int seed, int period)
    {
        if (period > 0) i = ((i % period) + period) % period;
        unchecked
        {
            var h = (uint)i * 0x9E3779B1u ^ (uint)seed * 0x85EBCA77u;
            h ^= h >> 15; h *= 0x2C1B3C6Du; h ^= h >> 12; h *= 0x297A2D39u; h ^= h >> 15;
            return h / (double)uint.MaxValue * 2.0 - 1.0;
        }
    }
}

/// <summary>Band noise on the surface that repeats seamlessly across the wrapped axis.</summary>
public static class StepField
{
    /// <summary>
    /// Fractal noise along <paramref name="axis"/> (U around, or height), with the frequency rounded
    /// to a whole number of periods so the value at 0 equals the value at 1.
    /// </summary>
    public static double SurfaceWrappedBandNoise(double heightRatio, double u, SurfaceAxis axis, double frequency, int octaves, double persistence, int seed)
    {
        var periods = Math.Max(1, (int)Math.Round(frequency));
        var coord = axis == SurfaceAxis.Circumference ? u : heightRatio;
        return NoiseField.Fractal(coord * periods, octaves, persistence, seed, periods);
    }
}
