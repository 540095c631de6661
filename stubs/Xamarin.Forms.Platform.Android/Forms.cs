// Stand-in for Xamarin.Forms.Platform.Android's Forms class: Init installs a headless platform
// (main-thread loop, platform services, Application.Properties store, system resources) and
// answers the app's alerts through the device host.
using System.Linq;
using Android.Content;
using Android.OS;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Platform.Android;

namespace Xamarin.Forms
{
    public static class Forms
    {
        static readonly object alerts = new object();

        public static void Init(Context activity, Bundle bundle)
        {
            global::Android.App.Application.SynchronizationContext = MainLoop.Current;
            Device.PlatformServices = new PlatformServices();
            Device.Info = new ScreenInfo();
            Device.SetIdiom(TargetIdiom.Phone);
            DependencyService.Register<IDeserializer, Deserializer>();
            DependencyService.Register<ISystemResourcesProvider, SystemResourcesProvider>();

            MessagingCenter.Subscribe<Page, AlertArguments>(alerts, Page.AlertSignalName, (page, alert) =>
            {
                var buttons = string.Join("/", new[] { alert.Accept, alert.Cancel }.Where(b => b != null));
                Platform.Android.Platform.Output?.Invoke($"ALERT {alert.Title}: {alert.Message} [{buttons}]");
                var accept = Platform.Android.Platform.Answer();
                // The user answers after the alert has shown, not inside the call that showed it.
                MainLoop.Current.Post(_ => alert.SetResult(accept), null);
            });
        }
    }
}
