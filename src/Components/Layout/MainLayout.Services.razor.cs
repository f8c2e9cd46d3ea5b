/*
 * Injects eight services into the layout component through Blazor dependency injection and
 * declares a private record that pairs a letter and a name with three numeric values.
 */
using DigitalClay3D.Models;
using DigitalClay3D.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;
using System.Text.Json;

namespace DigitalClay3D.Components.Layout;

public partial class MainLayout : IDisposable
{
    /// <summary>
    /// Blazor sets these [Inject] properties after construction and before OnInitialized runs, so
    /// they are still null inside a constructor; the null! initializer only silences nullable
    /// warnings.
    /// </summary>
    [Inject] private FileService FileSvc { get; set; } = null!;
    [Inject] private GCodeService GCodeSvc { get; set; } = null!;
    [Inject] private PrintabilityCheck Printability { get; set; } = null!;
    [Inject] private AnalysisService AnalysisSvc { get; set; } = null!;
    [Inject] private SurfaceEffectService EffectSvc { get; set; } = null!;
    [Inject] private TextureService TextureSvc { get; set; } = null!;
    [Inject] private PathSimulationService PathSimSvc { get; set; } = null!;
    [Inject] private ModelingService ModelingSvc { get; set; } = null!;

    private partial record AnatomyPoint(string Letter, string Name,
                        double Hr, double DxMm, double DzMm);
}
