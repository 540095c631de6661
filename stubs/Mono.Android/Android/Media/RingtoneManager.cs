// Stand-in for Mono.Android's Android.Media.RingtoneManager: the default sound addresses.
namespace Android.Media
{
    public enum RingtoneType { Notification = 2 }

    public class RingtoneManager : Java.Lang.Object
    {
        public static Android.Net.Uri GetDefaultUri(RingtoneType type) => Android.Net.Uri.Parse("content://settings/system/notification_sound");
    }
}
