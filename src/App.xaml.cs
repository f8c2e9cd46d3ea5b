using Microsoft.AspNetCore.Components.WebView;
using Microsoft.AspNetCore.Components.WebView.Maui;
using System;

namespace DigitalClay3D;

public partial class App
{
    #region Constants

    private const double LaunchWidth  = 1400;
    private const double LaunchHeight =  900;
    private const double LaunchX      =  100;
    private const double LaunchY      =   50;

    private const double MinSavedWidth  = 600;
    private const double MinSavedHeight = 400;

    private const double AxisMin = -1000;
    private const double AxisMax = 10000;

    /// <summary>
    /// A saved dimension below this is treated as accidental minimization.
    /// </summary>
    private const double MinimizedSizeThreshold = 200;

    /// <summary>
    /// A saved position this far off-screen indicates a bad value from a prior minimize.
    /// </summary>
    private const double MinimizedPosThreshold = -1000;

    private const string PrefKeyX = "Window.X";
    private const string PrefKeyY = "Window.Y";
    private const string PrefKeyW = "Window.Width";
    private const string PrefKeyH = "Window.Height";

    #endregion

    #region Constructor

    public App()
    {
        InitializeComponent();
    }

    #endregion

    #region Overrides

    protected override Window CreateWindow(IActivationState? activationState)
    {
        var blazorWebView = new BlazorWebView { HostPage = "wwwroot/index.html" };
        blazorWebView.RootComponents.Add(new RootComponent
        {
            Selector = "#app",
            ComponentType = typeof(Components.Layout.MainLayout)
        });

        var window = new Window(new ContentPage { Content = blazorWebView });
        RestoreWindowState(window);
        window.SizeChanged += (_, _) => SaveNow(window);
        return window;
    }

    #endregion
    
    #region Private methods

    private static void RestoreWindowState(Window window)
    {
        // NaN as the default marks a missing key, and any comparison with NaN is false, so a
        // single absent value makes the saved state fail the check.
        double x = Preferences.Get(PrefKeyX, double.NaN);
        double y = Preferences.Get(PrefKeyY, double.NaN);
        double w = Preferences.Get(PrefKeyW, double.NaN);
        double h = Preferences.Get(PrefKeyH, double.NaN);
            
        // Treat any out-of-range saved value (including clamped sentinel values
        // from a previous sessions minimize gesture) as a trigger for a full
        // fresh launch so the user always gets a sane window on next open.
        bool savedDataIsSane =
            !double.IsNaN(x) && !double.IsNaN(y) &&
            !double.IsNaN(w) && !double.IsNaN(h) &&
            w >= MinSavedWidth             && h >= MinSavedHeight &&
            x >= AxisMin && x <= AxisMax   && y >= AxisMin && y <= AxisMax &&
            !(w <= MinimizedSizeThreshold || h <= MinimizedSizeThreshold
              || x <= MinimizedPosThreshold || y <= MinimizedPosThreshold);
    
        if (savedDataIsSane)
        {
            // Defer until after first layout pass so platform native window exists.
            window.SizeChanged += OnFirstSizeChanged;
            return;
        }
    
        // For a clean first launch, just set size & position and let MAUI draw it.
        window.Width    = LaunchWidth;
        window.Height   = LaunchHeight;
        window.X        = LaunchX;
        window.Y        = LaunchY;
    }
    
    private static void OnFirstSizeChanged(object? sender, EventArgs e)
    {
        var window = (Window)sender!;
        window.SizeChanged -= OnFirstSizeChanged;

        // Read all four first: setting the size raises SizeChanged, which saves the frame so far.
        double x = Preferences.Get(PrefKeyX, LaunchX);
        double y = Preferences.Get(PrefKeyY, LaunchY);
        double w = Preferences.Get(PrefKeyW, LaunchWidth);
        double h = Preferences.Get(PrefKeyH, LaunchHeight);
        window.X      = x;
        window.Y      = y;
        window.Width  = w;
        window.Height = h;
    }

    private static void SaveNow(Window window)
    {
        double rawX = window.X;
        double rawY = window.Y;
        double rawW = window.Width;
        double rawH = window.Height;
    
        // ---- Minimize / Iconify / Hide → MAUI calls SizeChanged with 0 ----
        // A dimension below 200 px is almost never a real user-chosen size.
        // Keep the stored "normal" values instead so restore brings back correctly.
        bool isMinimized =
            rawW <= MinimizedSizeThreshold ||
            rawH <= MinimizedSizeThreshold ||
            rawX <= MinimizedPosThreshold  ||
            rawY <= MinimizedPosThreshold;
    
        // Returning early leaves the previous session's values in Preferences, so a minimized
        // window never replaces a usable layout.
        if (isMinimized)
            return; // skip — do NOT overwrite stored size/pos
    
        // Clamp to the axis range.
        double x = Math.Clamp(rawX, AxisMin, AxisMax);
        double y = Math.Clamp(rawY, AxisMin, AxisMax);
    
        // Clamp unreasonably tiny sizes to the stored minimums.
        double w = Math.Max(MinSavedWidth,  Math.Min(rawW, 3840));
        double h = Math.Max(MinSavedHeight, Math.Min(rawH, 2160));
    
        // All four keys are written together because RestoreWindowState accepts the saved state
        // only when every one of them is present.
        Preferences.Set(PrefKeyX, x);
        Preferences.Set(PrefKeyY, y);
        Preferences.Set(PrefKeyW, w);
        Preferences.Set(PrefKeyH, h);
    }

    #endregion
}
