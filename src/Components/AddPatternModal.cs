namespace DigitalClay3D.Components;

/// <summary>
/// View helpers of the pattern dialog; the layer editor shares its canvas mapping.
/// </summary>
public static class AddPatternModal
{
    public static class Vm
    {
        // The layer canvas is a 360x360 viewBox showing the 0-1 sketch square, Z pointing up.
        private const double ViewSize = 360;

        /// <summary>Converts client pixels to sketch X/Z through the canvas's on-screen rect.</summary>
        public static (double X, double Z) LayerClientToSketch(double clientX, double clientY,
            double rectLeft, double rectTop, double rectWidth, double rectHeight)
        {
            double vx = (clientX - rectLeft) * ViewSize / rectWidth;
            double vy = (clientY - rectTop) * ViewSize / rectHeight;
            return (vx / ViewSize, 1 - vy / ViewSize);
        }
    }
}
