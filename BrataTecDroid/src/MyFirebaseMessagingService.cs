/*
 * Firebase Cloud Messaging services. The messaging service marks that a new message arrived and,
 * when the message carries a notification payload, adds its title and body to CurrentUser's
 * notifications. The instance-id service stores each refreshed registration token in
 * CurrentUser.FcmToken.
 */
using System.Linq;

using Android.App;
using Android.Content;
using Android.Net;
using Android.OS;
using Firebase.Iid;
using Firebase.Messaging;

using Android.Media;
using Android.Support.V4.App;

namespace BrataTec.Droid
{
    [Service]
    [IntentFilter(new[] { "com.google.firebase.MESSAGING_EVENT" })]
    public class MyFirebaseMessagingService : FirebaseMessagingService
    {

        public static string TAG = "MyFirebaseMessagingService";

        public override void OnMessageReceived(RemoteMessage message)
        {
            // Set before the payload check, so data-only messages also raise the flag even though
            // they add no notification.
            CurrentUser.newmessage = true;
            Android.Util.Log.Debug(TAG, "From: " + message.From);
            var notification = message.GetNotification();
            if (notification == null)
            {
                return;
            }
            Android.Util.Log.Debug(TAG, "Notification Message Body: " + notification.Body);

            // The "from" value is only logged below, so id is still null when AddNotification is
            // called.
            string id = null;

            if (message.Data != null && message.Data.ContainsKey("from"))
            {
                Android.Util.Log.Debug(TAG, "Notification Data.from: " + message.Data["from"]);
            }
            CurrentUser.AddNotification(notification.Title, notification.Body, id);

        }

        public class NotifcationBox
        {
            public string me;
            public NotifcationBox()
            {
                me = ToString();
            }
        }

        void SendNotification(string messageBody)
        {
            var intent = new Intent(this, typeof(MainActivity));
            intent.AddFlags(ActivityFlags.ClearTop);
            // ClearTop brings an already running MainActivity forward instead of stacking a new
            // one, and OneShot lets the pending intent fire only once.
            var pendingIntent = PendingIntent.GetActivity(this, 0 /*Request code*/, intent, PendingIntentFlags.OneShot);

            var defaultSoundUri = RingtoneManager.GetDefaultUri(RingtoneType.Notification);
            var builder = new NotificationCompat.Builder(this)
                .SetSmallIcon(Resource.Drawable.icon)
                .SetContentTitle("Votemee")
                .SetContentText(messageBody)
                .SetAutoCancel(true)
                .SetSound(defaultSoundUri)
                .SetContentIntent(pendingIntent);

            var notificationManager = NotificationManager.FromContext(this);
            // The fixed id 0 makes each new notification replace the one shown before.
            notificationManager.Notify(0 /* ID of notification */, builder.Build());
        }
    }

    [Service()]
    [IntentFilter(new[] { "com.google.firebase.INSTANCE_ID_EVENT" })]
    class MyFirebaseIIDService : FirebaseInstanceIdService
    {
        const string TAG = "MyFirebaseIIDService";

        public override void OnTokenRefresh()
        {
            var refreshedToken = FirebaseInstanceId.Instance.Token;
            Android.Util.Log.Debug(TAG, "Refreshed token received");
            SendRegistrationToServer(refreshedToken);

            // The token is stored on CurrentUser after SendRegistrationToServer, which only writes
            // a log entry.
            CurrentUser.FcmToken = refreshedToken;
        }

        void SendRegistrationToServer(string token)
        {
            Android.Util.Log.Debug(TAG, "SendRegistrationToServer token received");
        }
    }
}
