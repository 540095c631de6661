// Stand-in for Firebase.Messaging and Firebase.Iid (Xamarin.Firebase.Messaging, .Iid): the
// topics this device subscribed to (data member "topics"), the services that receive pushed
// messages and refreshed tokens, and the instance id (data member "instanceId") whose tokens
// the app stores.
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace Firebase.Messaging
{
    public class FirebaseMessaging : Java.Lang.Object
    {
        public const string InstanceIdScope = "FCM";

        public static FirebaseMessaging Instance { get; } = new FirebaseMessaging();

        static JObject Topics => Store.Member("topics");

        /// <summary>The topics this device receives. (Stand-in only: the server's view, which the device host checks.)</summary>
        public IReadOnlyCollection<string> SubscribedTopics
        {
            get { lock (Store.Lock) return Topics.Properties().Select(p => p.Name).ToList(); }
        }

        public void SubscribeToTopic(string topic) => SetTopic(topic, true);

        public void UnsubscribeFromTopic(string topic) => SetTopic(topic, false);

        static void SetTopic(string topic, bool subscribed)
        {
            if (string.IsNullOrEmpty(topic))
                throw new ArgumentException("Invalid topic name: " + topic);
            lock (Store.Lock)
            {
                if (subscribed)
                    Topics[topic] = true;
                else
                    Topics.Remove(topic);
                Store.Save();
            }
        }
    }

    public class FirebaseMessagingService : Android.App.Service
    {
        public virtual void OnMessageReceived(RemoteMessage message)
        {
        }
    }

    public class RemoteMessage : Java.Lang.Object
    {
        readonly Notification notification;

        /// <summary>A message as the server pushes it: from a sender or "/topics/NAME", with a notification.</summary>
        public RemoteMessage(string from, string title, string body)
        {
            From = from;
            notification = new Notification(title, body);
        }

        public string From { get; }
        public IDictionary<string, string> Data { get; } = new Dictionary<string, string>();

        public Notification GetNotification() => notification;

        public class Notification : Java.Lang.Object
        {
            internal Notification(string title, string body) { Title = title; Body = body; }

            public string Title { get; }
            public string Body { get; }
        }
    }
}

namespace Firebase.Iid
{
    public class FirebaseInstanceId : Java.Lang.Object
    {
        public static FirebaseInstanceId Instance { get; } = new FirebaseInstanceId();

        string Id
        {
            get
            {
                lock (Store.Lock)
                {
                    if (Store.Data["instanceId"] == null)
                    {
                        Store.Data["instanceId"] = Store.RandomId(22);
                        Store.Save();
                    }
                    return (string)Store.Data["instanceId"];
                }
            }
        }

        /// <summary>The token for the app's own project.</summary>
        public string Token => GetToken("", "*");

        /// <summary>A token is the instance id with what it was issued for.</summary>
        public string GetToken(string authorizedEntity, string scope) => $"{Id}:{scope}{authorizedEntity}";

        public void DeleteInstanceId()
        {
            lock (Store.Lock)
            {
                Store.Data.Remove("instanceId");
                Store.Save();
            }
        }
    }

    public class FirebaseInstanceIdService : Android.App.Service
    {
        public virtual void OnTokenRefresh()
        {
        }
    }
}
