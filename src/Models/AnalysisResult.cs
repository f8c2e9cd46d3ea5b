namespace DigitalClay3D.Models;

/// <summary>
/// Result from the analyze command.
/// </summary>
public class AnalysisResult
{
    /// <summary>
    /// WillCollapse and StabilityScore are filled in together by analysis; a fresh instance reads
    /// as stable with score zero.
    /// </summary>
    public bool WillCollapse { get; set; }
    public double StabilityScore { get; set; }
    public string Summary { get; set; } = "";
    public List<AnalysisWarning> Warnings { get; set; } = new();
    /// <summary>
    /// Defaults to local creation time, so an unset result still carries a timestamp.
    /// </summary>
    public DateTime AnalyzedAt { get; set; } = DateTime.Now;
}

/// <summary>
/// A single warning from analysis.
/// </summary>
public class AnalysisWarning
{
    /// <summary>
    /// Short name of the check that raised the warning.
    /// </summary>
    public string NodeName { get; set; } = "";
    public string Message { get; set; } = "";
    /// <summary>
    /// HeightPosition places the warning along the model's height, as a share of it (0 foot, 1 rim).
    /// </summary>
    public double HeightPosition { get; set; }
    public WarningSeverity Severity { get; set; } = WarningSeverity.Warning;
    public PrinterFamily TargetFamily { get; set; }
    /// <summary>
    /// Percent of the stability score this warning takes off.
    /// </summary>
    public double DeductPerPercent { get; set; }
}
