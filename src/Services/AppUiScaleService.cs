namespace DigitalClay3D.Services;

/// <summary>
/// Bounds of the UI text scale setting.
/// </summary>
public static class AppUiScaleService
{
    public const double MinScale = 0.75;
    public const double MaxScale = 1.5;
}
