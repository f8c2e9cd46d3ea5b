namespace DigitalClay3D.Rendering;

/// <summary>
/// Shapes handed to the canvas through JS interop (see permanencePaint in app.js).
/// </summary>
public static class CanvasInterop
{
    /// <summary>
    /// One colour and the pixel runs painted with it, as flat (x, y, width, height) quadruples.
    /// </summary>
    public sealed record PixelPaint(string Color, int[] Runs);
}
