// Stand-in for Firebase.Messaging and Firebase.Iid (Xamarin.Firebase.Messaging, .Iid): the
// tokens subscribed to each topic (server data member "topics", topic -> token -> true), the
// services that receive pushed messages and refreshed tokens, and the phone's instance id
// ("instanceId" of Store.Device) whose tokens the app stores.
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

        /// <summary>The topics this device's token receives. (Stand-in only: the server's view, which the device host checks.)</summary>
        public IReadOnlyCollection<string> SubscribedTopics
        {
            get
            {
                var token = Iid.FirebaseInstanceId.Instance.Token;
                lock (Store.Lock) return Topics.Properties().Where(p => p.Value[token] != null).Select(p => p.Name).ToList();
            }
        }

        public void SubscribeToTopic(string topic) => SetTopic(topic, true);

        public void UnsubscribeFromTopic(string topic) => SetTopic(topic, false);

        static void SetTopic(string topic, bool subscribed)
        {
            if (string.IsNullOrEmpty(topic))
                throw new ArgumentException("Invalid topic name: " + topic);
            var token = Iid.FirebaseInstanceId.Instance.Token;
            lock (Store.Lock)
            {
                var tokens = Topics[topic] as JObject ?? (JObject)(Topics[topic] = new JObject());
                if (subscribed)
                    tokens[token] = true;
                else
                    tokens.Remove(token);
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
                    if (Store.Device["instanceId"] == null)
                    {
                        Store.Device["instanceId"] = Store.RandomId(22);
                        Store.SaveDevice();
                    }
                    return (string)Store.Device["instanceId"];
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
                Store.Device.Remove("instanceId");
                Store.SaveDevice();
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
