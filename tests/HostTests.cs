/*
 * Tests the platform host. One test runs the built program as a child process and fetches its
 * Blazor host page over HTTP. The others launch in process through AppDelegate.FinishedLaunching
 * and check the window frame against Preferences keys Window.X, Window.Y, Window.Width and
 * Window.Height. Each window test calls TestApp.NewAppData before launching, and the process test
 * hands the folder it returns to the child through MAUI_APP_DATA_DIR.
 */
using System.Diagnostics;
using System.Net;
using System.Net.Sockets;
using Microsoft.Maui;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Graphics;
using Microsoft.Maui.Storage;
using UIKit;
using Xunit;

namespace DigitalClay3D.Tests;

public class HostTests
{
    /// <summary>
    /// The frame a first launch gets, and the one expected whenever a saved frame is rejected.
    /// </summary>
    static readonly (double X, double Y, double W, double H) Defaults = (100, 50, 1400, 900);

    // The platform's launch: AppDelegate → MauiProgram → App.CreateWindow → the window's native frame.
    static Window Launch()
    {
        var appDelegate = new AppDelegate();
        appDelegate.FinishedLaunching(new UIApplication(), null);
        return ((Application)appDelegate.Application).Windows[0];
    }

    static (double, double, double, double) Frame(Window w) => (w.X, w.Y, w.Width, w.Height);

    /// <summary>
    /// NaN defaults make a missing key visible. Tuple equality uses double.Equals, so NaN would
    /// only match NaN and never the expected numbers.
    /// </summary>
    static (double, double, double, double) Saved() => (Preferences.Get("Window.X", double.NaN),
        Preferences.Get("Window.Y", double.NaN), Preferences.Get("Window.Width", double.NaN), Preferences.Get("Window.Height", double.NaN));

    static void Save(double x, double y, double w, double h)
    {
        Preferences.Set("Window.X", x);
        Preferences.Set("Window.Y", y);
        Preferences.Set("Window.Width", w);
        Preferences.Set("Window.Height", h);
    }

    [Fact]
    public async Task Start_ServesHostPage()
    {
        // The program as `dotnet run --project src` starts it: src's own build output, on a free port.
        var config = Path.GetFileName(Path.GetDirectoryName(AppContext.BaseDirectory.TrimEnd('/'))!);
        var dll = Path.GetFullPath(Path.Combine(AppContext.BaseDirectory, "../../../../src/bin", config, "net10.0/DigitalClay3D.dll"));
        // Port 0 lets the OS pick a free port. The listener is stopped at once so the child can
        // bind that port.
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        int port = ((IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();
        var start = new ProcessStartInfo("dotnet", [dll]) { RedirectStandardOutput = true };
        start.Environment["MAUI_BLAZOR_PORT"] = port.ToString();
        start.Environment["MAUI_APP_DATA_DIR"] = TestApp.NewAppData();
        using var process = Process.Start(start)!;
        try
        {
            using var http = new HttpClient { BaseAddress = new Uri($"http://127.0.0.1:{port}/") };
            string? page = null;
            // Polls up to 150 times at 200 ms intervals, about 30 s, while the child starts. If it
            // never answers, page stays null and the next assertion fails.
            for (int i = 0; page is null && i < 150; i++)
                try { page = await http.GetStringAsync("/"); }
                catch (HttpRequestException) { await Task.Delay(200); }
            Assert.Contains("<div id=\"app\">Loading...</div>", page);
            Assert.Contains("_framework/blazor.webview.js", page);
            Assert.Contains("\"#app\"", await http.GetStringAsync("_framework/blazor.webview.js"));
        }
        finally
        {
            // Runs even when an assertion fails, so the child and anything it started are not left
            // running.
            process.Kill(entireProcessTree: true);
        }
    }

    [Fact]
    public void FirstLaunch_OpensAtDefaults_AndSavesAllFourKeys()
    {
        TestApp.NewAppData();
        var window = Launch();
        Assert.Equal(Defaults, Frame(window));
        ((IWindow)window).FrameChanged(new Rect(120, 60, 1200, 800));
        // One frame change must write all four keys with the new rectangle's values.
        Assert.Equal((120d, 60d, 1200d, 800d), Saved());
    }

    /// <summary>
    /// The second row fails on a width of 150 and the third on x = −1000. A rejected set must give
    /// all four defaults, not just the bad value replaced.
    /// </summary>
    [Theory]
    [InlineData(300, 200, 1000, 700, true)]
    [InlineData(300, 200, 150, 700, false)]
    [InlineData(-1000, 200, 1000, 700, false)]
    public void Launch_RestoresSaneSavedValues_ElseDefaults(double x, double y, double w, double h, bool sane)
    {
        TestApp.NewAppData();
        Save(x, y, w, h);
        Assert.Equal(sane ? (x, y, w, h) : Defaults, Frame(Launch()));
    }

    [Fact]
    public void SizeChangeToMinimisedFrame_KeepsSavedValues()
    {
        TestApp.NewAppData();
        Save(300, 200, 1000, 700);
        var window = Launch();
        ((IWindow)window).FrameChanged(new Rect(-32000, -32000, 160, 28));
        // The window follows the minimised frame while the saved keys keep the last normal frame,
        // which the restore test shows a later launch would use.
        Assert.Equal(-32000, window.X);
        Assert.Equal((300d, 200d, 1000d, 700d), Saved());
    }
}
