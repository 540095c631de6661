// Stand-in for the Android support library's Android.Support.V4.App.NotificationCompat (package
// Xamarin.Android.Support.Compat), kept in this assembly: the builder of a notification.
using Android.App;
using Android.Content;

namespace Android.Support.V4.App
{
    public class NotificationCompat : Java.Lang.Object
    {
        public class Builder : Java.Lang.Object
        {
            readonly Notification notification = new Notification();

            public Builder(Context context) { }

            /// <summary>
            /// The icon, auto-cancel, sound and content intent are ignored in this stub, whereas
            /// the support library's builder sets each on the notification.
            /// </summary>
            public Builder SetSmallIcon(int icon) => this;
            public Builder SetContentTitle(string title) { notification.Title = title; return this; }
            public Builder SetContentText(string text) { notification.Text = text; return this; }
            public Builder SetAutoCancel(bool autoCancel) => this;
            public Builder SetSound(Android.Net.Uri sound) => this;
            public Builder SetContentIntent(PendingIntent intent) => this;
            public Notification Build() => notification;
        }
    }
}
