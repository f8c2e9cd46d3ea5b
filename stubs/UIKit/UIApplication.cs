// Stand-in for UIKit.UIApplication (Mac Catalyst / iOS). There is no UIKit here: Main creates the
// delegate, lets it finish launching, then serves the window's BlazorWebView until SIGINT/SIGTERM.
using Microsoft.AspNetCore.Components.WebView.Maui;
using Microsoft.Maui;

namespace UIKit;

public class UIApplication
{
    public static void Main(string[] args, Type? principalClass, Type? delegateClass)
    {
        var appDelegate = (MauiUIApplicationDelegate)Activator.CreateInstance(delegateClass!)!;
        appDelegate.FinishedLaunching(new UIApplication(), null);
        BlazorWebViewHost.Run(args, appDelegate);
    }
}
