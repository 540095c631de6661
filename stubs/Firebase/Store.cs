// Stand-in for the Firebase servers behind the SDK: one JSON document holding the realtime
// database tree (member "database", Firebase's export form), the Firestore documents, the
// accounts and the tokens subscribed to each messaging topic. It is loaded from the file named by
// FIREBASE_STUB_DATA at start and saved there on each change; without it, it lives in memory.
// What the SDK keeps on the phone (the signed-in account, the instance id) is kept apart, in
// firebase-device.json in the app's folder (MyDocuments), as the SDK keeps it in the app's
// private storage. One lock guards both. Listener callbacks run on the main thread when the host installed
// Application.SynchronizationContext, else inline.
using System;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace Firebase
{
    internal static class Store
    {
        internal static readonly object Lock = new object();
        internal static readonly string File = Environment.GetEnvironmentVariable("FIREBASE_STUB_DATA");
        internal static readonly JObject Data = Load();
        static readonly string DeviceFile = System.IO.Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments, Environment.SpecialFolderOption.Create), "firebase-device.json");
        internal static readonly JObject Device = System.IO.File.Exists(DeviceFile) ? JObject.Parse(System.IO.File.ReadAllText(DeviceFile)) : new JObject();
        static readonly Random random = new Random();

        static JObject Load()
        {
            var data = File != null && System.IO.File.Exists(File) ? JObject.Parse(System.IO.File.ReadAllText(File)) : new JObject();
            if (data["database"] != null)
                data["database"] = Normalize(data["database"]);
            return data;
        }

        /// <summary>An exported tree may hold arrays (sequential number keys) and nulls: as keys and absences.</summary>
        static JToken Normalize(JToken t) => t switch
        {
            JArray a => new JObject(a.Select((v, i) => new JProperty(i.ToString(), Normalize(v))).Where(p => p.Value.Type != JTokenType.Null)),
            JObject o => new JObject(o.Properties().Where(p => p.Value.Type != JTokenType.Null).Select(p => new JProperty(p.Name, Normalize(p.Value)))),
            _ => t
        };

        /// <summary>A member of the document, made when missing. Callers hold the lock.</summary>
        internal static JObject Member(string name) => Data[name] as JObject ?? (JObject)(Data[name] = new JObject());

        /// <summary>Callers hold the lock.</summary>
        internal static void Save()
        {
            if (File != null)
                System.IO.File.WriteAllText(File, Data.ToString());
        }

        /// <summary>Callers hold the lock.</summary>
        internal static void SaveDevice() => System.IO.File.WriteAllText(DeviceFile, Device.ToString());

        internal static void Post(Action callback)
        {
            var context = Android.App.Application.SynchronizationContext;
            if (context != null)
                context.Post(_ => callback(), null);
            else
                callback();
        }

        internal static string RandomId(int length)
        {
            const string chars = "ABCDEFGHIJKLMNOPQRSTUVWXYZabcdefghijklmnopqrstuvwxyz0123456789";
            lock (random)
                return new string(Enumerable.Range(0, length).Select(_ => chars[random.Next(chars.Length)]).ToArray());
        }

        /// <summary>A value the app writes: a HashMap becomes a JSON object, a string or number a value.</summary>
        internal static JToken ToJson(Java.Lang.Object value) => value switch
        {
            null => null,
            Java.Util.HashMap map => new JObject(map.KeySet().Select(k => new JProperty(k.ToString(), ToJson(map.Get(k))))),
            Java.Lang.Boxed boxed => new JValue(boxed.Value),
            _ => new JValue(value.ToString())
        };

        /// <summary>A value the app reads: an object as a JavaDictionary, a leaf as a Java value.</summary>
        internal static Java.Lang.Object ToJava(JToken token) => token switch
        {
            null => null,
            JObject o => new Android.Runtime.JavaDictionary(o.Properties().ToDictionary(p => p.Name, p => ToJava(p.Value))),
            JValue v when v.Type == JTokenType.String => new Java.Lang.String((string)v),
            JValue v when v.Type == JTokenType.Null => null,
            JValue v => new Java.Lang.Boxed(v.Value),
            _ => new Java.Lang.String(token.ToString())
        };
    }

    public class FirebaseException : Exception
    {
        public FirebaseException(string message) : base(message) { }
    }
}
