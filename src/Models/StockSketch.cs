namespace DigitalClay3D.Models;

/// <summary>
/// The stock a bump grid is laid over, as radii at evenly spaced heights from foot to top:
/// the inner boundary the bumps stand on and the previewed surface they rise to, plus the
/// U positions (0..1 around) of its vertical brick seams.
/// </summary>
public class StockSketch
{
    public double HeightMm { get; set; }
    public List<double> BoundaryRadiiMm { get; set; } = new();
    public List<double> SurfaceRadiiMm { get; set; } = new();
    public List<double> BrickUs { get; set; } = new();
}
