// Stand-in for Mono.Android's Android.App notifications: PendingIntent, Notification and
// NotificationManager; a posted notification is written to stderr as the status bar line.
using Android.Content;

namespace Android.App
{
    public enum PendingIntentFlags { OneShot = 0x40000000 }

    public sealed class PendingIntent : Java.Lang.Object
    {
        public static PendingIntent GetActivity(Context context, int requestCode, Intent intent, PendingIntentFlags flags) => new PendingIntent();
    }

    public class Notification : Java.Lang.Object
    {
        internal string Title;
        internal string Text;
    }

    public class NotificationManager : Java.Lang.Object
    {
        public static NotificationManager FromContext(Context context) => new NotificationManager();

        public void Notify(int id, Notification notification) => Android.Util.Log.Debug("NotificationManager", $"notify {id}: {notification.Title}: {notification.Text}");
    }
}
