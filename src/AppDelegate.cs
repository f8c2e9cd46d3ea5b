/*
 * Registers the iOS app delegate, which builds the MAUI app through MauiProgram.
 */
using Foundation;

namespace DigitalClay3D;

[Register("AppDelegate")]
public class AppDelegate : MauiUIApplicationDelegate
{
    protected override MauiApp CreateMauiApp() => MauiProgram.CreateMauiApp();
}
