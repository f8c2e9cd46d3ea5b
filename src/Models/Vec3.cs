namespace DigitalClay3D.Models;

/// <summary>
/// Three numbers read off a file (a scale or a point); index 0 is x, 1 is y, 2 is z.
/// </summary>
public readonly record struct Vec3(double X, double Y, double Z)
{
    public static Vec3 One { get; } = new(1, 1, 1);

    public double this[int i] => i switch { 0 => X, 1 => Y, 2 => Z, _ => throw new IndexOutOfRangeException() };
}
