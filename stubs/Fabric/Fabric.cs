// Stand-in for Fabric and its Crashlytics kit (Xamarin bindings of io.fabric.sdk.android and
// Crashlytics): kits started with the app; Crashlytics reports unhandled exceptions, here to stderr.
using System;
using Android.Content;

namespace Fabric
{
    public abstract class Kit : Java.Lang.Object
    {
    }

    public class Fabric : Java.Lang.Object
    {
        public static void With(Context context, params Kit[] kits)
        {
        }
    }
}

namespace Crashlytics
{
    public class Crashlytics : global::Fabric.Kit
    {
        public static void HandleManagedExceptions(bool handle)
        {
            if (!handle)
                return;
            AppDomain.CurrentDomain.UnhandledException += (s, e) => Console.Error.WriteLine("Crashlytics: unhandled exception: " + e.ExceptionObject);
        }
    }
}
