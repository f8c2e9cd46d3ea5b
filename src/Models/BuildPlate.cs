/*
 * Holds the editable dimensions, shape, preset key and visibility of the printer bed; its defaults
 * describe a 256 mm square bed 256 mm tall under key x1c. Every setter stores the new value only
 * when it differs from the current one.
 */
namespace DigitalClay3D.Models;

public class BuildPlate
{
    private string _presetKey = "x1c";
    private BuildPlateShape _shape = BuildPlateShape.Rectangle;
    private double _widthMm = 256.0;
    private double _depthMm = 256.0;
    private double _diameterMm = 256.0;
    private double _heightMm = 256.0;
    /// <summary>
    /// The plate starts hidden.
    /// </summary>
    private bool _visible = false;

    public string PresetKey
    {
        get => _presetKey;
        // Assigning null leaves the previous key in place, so PresetKey is never null.
        set => _presetKey = value ?? _presetKey;
    }

    public BuildPlateShape Shape
    {
        get => _shape;
        set { if (_shape == value) return; _shape = value; }
    }

    public double WidthMm
    {
        get => _widthMm;
        set { if (_widthMm == value) return; _widthMm = value; }
    }

    public double DepthMm
    {
        get => _depthMm;
        set { if (_depthMm == value) return; _depthMm = value; }
    }

    public double DiameterMm
    {
        get => _diameterMm;
        set { if (_diameterMm == value) return; _diameterMm = value; }
    }

    public double HeightMm
    {
        get => _heightMm;
        set { if (_heightMm == value) return; _heightMm = value; }
    }

    public bool Visible
    {
        get => _visible;
        set { if (_visible == value) return; _visible = value; }
    }
}
