namespace DigitalClay3D.Models;

/// <summary>
/// A single vertex on a vase outline. Mutable (not a record) because the editor mutates <c>X</c>, <c>Y</c>,
/// and <c>IsSelected</c> in place during drag.
/// </summary>
public class ProfilePoint
{
    /// <summary>
    /// A new point starts at the origin, unselected, with Catmull-Rom interpolation.
    /// </summary>
    private double _x = 0;
    private double _y = 0;
    private bool _isSelected = false;
    private PointInterpolation _interpolation = PointInterpolation.CatmullRom;

    public double X
    {
        get => _x;
        // Exact double comparison: only a bit-identical value skips the assignment.
        set { if (_x == value) return; _x = value; }
    }

    public double Y
    {
        get => _y;
        set { if (_y == value) return; _y = value; }
    }

    public bool IsSelected
    {
        get => _isSelected;
        set { if (_isSelected == value) return; _isSelected = value; }
    }

    public PointInterpolation Interpolation
    {
        get => _interpolation;
        // Assigning the current mode is a no-op, like the other setters.
        set { if (_interpolation == value) return; _interpolation = value; }
    }
}
