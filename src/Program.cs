using UIKit;

namespace DigitalClay3D;

public class Program
{
    // This is the main entry point of the application.
    static void Main(string[] args)
    {
        // A null principal class means the default UIApplication is used, with AppDelegate as its
        // delegate.
        UIApplication.Main(args, null, typeof(AppDelegate));
    }
}
