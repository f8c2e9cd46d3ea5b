using Bunit;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Maui.Storage;
using Xunit;

// MAUI's Preferences/FileSystem and the app-data setting are process-wide.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace DigitalClay3D.Tests;

/// <summary>
/// The program's own registrations (MauiProgram) on a fresh app-data folder per call.
/// </summary>
public static class TestApp
{
    /// <summary>The app-data folder of the last New* call.</summary>
    public static string AppData { get; private set; } = "";

    /// <summary>A bUnit context (JSInterop loose) carrying MauiProgram's registrations as the web view host does.</summary>
    public static BunitContext NewContext()
    {
        var maui = NewServices();
        var context = new BunitContext();
        context.JSInterop.Mode = JSRuntimeMode.Loose;
        context.Services.AddMauiAppServices(maui);
        return context;
    }

    /// <summary>MauiProgram's service provider.</summary>
    public static IServiceProvider NewServices()
    {
        NewAppData();
        return MauiProgram.CreateMauiApp().Services;
    }

    /// <summary>A fresh app-data folder, set as MAUI_APP_DATA_DIR, with Preferences/FileSystem installed there.</summary>
    public static string NewAppData()
    {
        AppData = Directory.CreateTempSubdirectory("dc3d-test-").FullName;
        Environment.SetEnvironmentVariable("MAUI_APP_DATA_DIR", AppData);
        AppDataStandIn.Install("DigitalClay3D");
        return AppData;
    }
}
