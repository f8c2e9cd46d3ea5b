using DigitalClay3D.Services;
using Microsoft.Extensions.Logging;

namespace DigitalClay3D;

public static class MauiProgram
{
    public static MauiApp CreateMauiApp()
    {
        var builder = MauiApp.CreateBuilder();
        builder
            .UseMauiApp<App>()
            .ConfigureFonts(fonts =>
            {
                fonts.AddFont("OpenSans-Regular.ttf", "OpenSansRegular");
            });

        builder.Services.AddMauiBlazorWebView();
        builder.Services.AddLocalization();

        builder.Services.AddSingleton<FileService>();
        builder.Services.AddSingleton<GCodeService>();
        builder.Services.AddSingleton<PrintabilityCheck>();
        builder.Services.AddSingleton<AnalysisService>();
        builder.Services.AddSingleton<SurfaceEffectService>();
        builder.Services.AddSingleton<TextureService>();
        builder.Services.AddSingleton<PathSimulationService>();
        builder.Services.AddSingleton<ModelingService>();
        builder.Services.AddSingleton<SdfLoftService>();
        builder.Services.AddSingleton<PatternLibraryService>();
        builder.Services.AddSingleton<LibraryService>();
        builder.Services.AddSingleton<ClayonImportService>();
        builder.Services.AddSingleton<LicenseService>();
        builder.Services.AddSingleton<AppSettingsService>();
        builder.Services.AddSingleton<LocalizationService>();
        builder.Services.AddSingleton<PrinterConfigService>();
        // Takes IJSRuntime, which exists per Blazor circuit.
        builder.Services.AddScoped<DocumentationService>();

#if DEBUG
        builder.Logging.AddDebug();
#endif

        return builder.Build();
    }
}
