// Stand-in for Microsoft.Maui.MauiUIApplicationDelegate (Mac Catalyst / iOS part of MAUI). Finishing the
// launch does what the platform does: Essentials, the MauiApp, the window and its lifecycle, then the
// window's native frame, so Window.SizeChanged fires as it does on a Mac.
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Graphics;
using Microsoft.Maui.Storage;
using UIKit;

namespace Microsoft.Maui;

public abstract class MauiUIApplicationDelegate : IPlatformApplication
{
    public IServiceProvider Services { get; protected set; } = null!;
    public IApplication Application { get; protected set; } = null!;

    protected abstract MauiApp CreateMauiApp();

    public virtual bool FinishedLaunching(UIApplication application, IDictionary<string, object>? launchOptions)
    {
        AppDataStandIn.Install(GetType().Assembly.GetName().Name!);
        IPlatformApplication.Current = this;
        var mauiApp = CreateMauiApp();
        Services = mauiApp.Services;
        Application = Services.GetRequiredService<IApplication>();
        var window = (Window)Application.CreateWindow(new ActivationState(new MauiContext(Services)));
        ((IWindow)window).Created();
        ((IWindow)window).Activated();
        // A window that asks for no frame gets the platform's default one.
        var frame = new Rect(Or(window.X, 0), Or(window.Y, 0), Or(window.Width, 1024), Or(window.Height, 768));
        ((IWindow)window).FrameChanged(frame);
        Console.WriteLine($"Window frame: {window.X},{window.Y} {window.Width}x{window.Height}");
        return true;
    }

    static double Or(double value, double fallback) => double.IsNaN(value) ? fallback : value;
}
