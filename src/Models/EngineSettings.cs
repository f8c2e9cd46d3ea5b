namespace DigitalClay3D.Models;

/// <summary>
/// 3D printer configuration for g-code export.
/// </summary>
public class PrinterConfig
{
    /// <summary>
    /// Defaults describe one bed-slinger printer; every value here can be replaced per user, so
    /// nothing should assume these numbers.
    /// </summary>
    public string Name { get; set; } = "FlashForge Creator Pro";
    public PrinterArchitecture Architecture { get; set; } = PrinterArchitecture.BedSlinger;
    public double LineWidth { get; set; } = 0.4;
    public double LayerHeight { get; set; } = 0.2;
    public double PrinterSpeed { get; set; } = 60.0;
    public double ExtrusionRatio { get; set; } = 0.03;
    public double SkirtOffset { get; set; } = 3.0;
    /// <summary>
    /// Center X and Y fix where the skirt and print sit on the bed; with these defaults the part
    /// centers at (80, 40).
    /// </summary>
    public double PrinterCenterX { get; set; } = 80.0;
    public double PrinterCenterY { get; set; } = 40.0;
    /// <summary>
    /// Empty head and end g-code means no extra start or end commands are written beyond what
    /// export emits itself.
    /// </summary>
    public string HeadGCode { get; set; } = "";
    public string EndGCode { get; set; } = "";

    /// <summary>
    /// Null until a printer with a known maker is chosen; readers fall back to DefaultManufacturer.
    /// </summary>
    public string? Manufacturer { get; set; }
    public const string DefaultManufacturer = "FlashForge";
}

/// <summary>
/// 3D viewport perspective settings.
/// </summary>
public class PerspectiveSettings
{
    public VisualizationMode Mode { get; set; } = VisualizationMode.Flat;
    public bool ShowGrid { get; set; } = true;
    public bool ShowAxes { get; set; } = true;
}
