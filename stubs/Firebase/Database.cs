// Stand-in for Firebase.Database (Xamarin.Firebase.Database): the realtime database as a JSON
// tree (the stand-in's data member "database"), with references, Push ids ordered by time, value
// listeners (until removed) and single-value listeners, LimitToLast, and children in Firebase key
// order (integer keys first, by number, then the others by text).
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Gms.Tasks;
using Newtonsoft.Json.Linq;

namespace Firebase.Database
{
    public interface IValueEventListener
    {
        void OnCancelled(DatabaseError error);
        void OnDataChange(DataSnapshot snapshot);
    }

    public class DatabaseError : Java.Lang.Object
    {
    }

    public class FirebaseDatabase : Java.Lang.Object
    {
        static readonly FirebaseDatabase instance = new FirebaseDatabase();

        /// <summary>
        /// The url is ignored in this stub, so every call gives one shared database, unlike
        /// Firebase, which keeps one instance for each URL.
        /// </summary>
        public static FirebaseDatabase GetInstance(string url) => instance;

        public DatabaseReference GetReference(string path) => new DatabaseReference(new string[0]).Child(path);
    }

    public class Query : Java.Lang.Object
    {
        static readonly List<Query> listening = new List<Query>();
        internal readonly string[] Path;
        readonly int limit;
        IValueEventListener listener;

        internal Query(string[] path, int limit = 0) { Path = path; this.limit = limit; }

        public Query LimitToLast(int limit) => new Query(Path, limit);

        /// <summary>
        /// This stub never calls OnCancelled because it has no access rules, unlike Firebase, which
        /// cancels a listener whose read is denied.
        /// </summary>
        public IValueEventListener AddValueEventListener(IValueEventListener listener)
        {
            DataSnapshot snapshot;
            lock (Store.Lock)
            {
                listening.Add(new Query(Path, limit) { listener = listener });
                snapshot = Snapshot();
            }
            Store.Post(() => listener.OnDataChange(snapshot));
            return listener;
        }

        /// <summary>
        /// This stub drops the listener from every query it was added to, unlike Firebase, which
        /// removes it only from the query this is called on.
        /// </summary>
        public void RemoveEventListener(IValueEventListener listener)
        {
            lock (Store.Lock)
                listening.RemoveAll(q => q.listener == listener);
        }

        public void AddListenerForSingleValueEvent(IValueEventListener listener)
        {
            DataSnapshot snapshot;
            lock (Store.Lock)
                snapshot = Snapshot();
            Store.Post(() => listener.OnDataChange(snapshot));
        }

        /// <summary>Callers hold the lock.</summary>
        DataSnapshot Snapshot()
        {
            JToken node = Store.Member("database");
            foreach (var key in Path)
                node = (node as JObject)?[key];
            if (limit > 0 && node is JObject o)
                node = new JObject(DataSnapshot.Ordered(o).Skip(Math.Max(0, o.Count - limit)));
            return new DataSnapshot(Path.LastOrDefault(), node?.DeepClone());
        }

        /// <summary>Writes value (null removes) at path and tells the listeners of the paths above and below.</summary>
        internal static void Write(string[] path, JToken value)
        {
            var notices = new List<(IValueEventListener, DataSnapshot)>();
            lock (Store.Lock)
            {
                var nodes = new List<JObject> { Store.Member("database") };
                foreach (var key in path.Take(path.Length - 1))
                {
                    if (!(nodes.Last()[key] is JObject next))
                        nodes.Last()[key] = next = new JObject();
                    nodes.Add(next);
                }
                var old = nodes.Last()[path.Last()];
                if (value == null || value is JObject { Count: 0 })
                    nodes.Last().Remove(path.Last());
                else
                    nodes.Last()[path.Last()] = value;
                for (int i = nodes.Count - 1; i > 0 && nodes[i].Count == 0; i--)
                    nodes[i - 1].Remove(path[i - 1]);
                if (JToken.DeepEquals(old, nodes.Last()[path.Last()]))
                    return;
                Store.Save();
                foreach (var q in listening.Where(q => q.Path.Zip(path, (a, b) => a == b).All(same => same)))
                    notices.Add((q.listener, q.Snapshot()));
            }
            foreach (var (listener, snapshot) in notices)
                Store.Post(() => listener.OnDataChange(snapshot));
        }
    }

    public class DatabaseReference : Query
    {
        const string PushChars = "-0123456789ABCDEFGHIJKLMNOPQRSTUVWXYZ_abcdefghijklmnopqrstuvwxyz";
        static readonly Random random = new Random();
        static readonly int[] lastRandom = new int[12];
        static long lastPushTime;

        internal DatabaseReference(string[] path) : base(path) { }

        public string Key => Path.LastOrDefault();

        /// <summary>
        /// The path is not checked for characters Firebase forbids in keys, such as '.', '#', '$',
        /// '[' or ']', which Firebase rejects with an exception.
        /// </summary>
        public DatabaseReference Child(string path) => new DatabaseReference(Path.Concat(path.Split('/', StringSplitOptions.RemoveEmptyEntries)).ToArray());

        /// <summary>A child with a new key: 8 characters of time in milliseconds, then 12 random ones (counted up within one millisecond).</summary>
        public DatabaseReference Push()
        {
            var id = new char[20];
            lock (Store.Lock)
            {
                var now = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();
                if (now == lastPushTime)
                {
                    int i = 11;
                    for (; lastRandom[i] == 63; i--)
                        lastRandom[i] = 0;
                    lastRandom[i]++;
                }
                else
                    for (int i = 0; i < 12; i++)
                        lastRandom[i] = random.Next(64);
                lastPushTime = now;
                for (int i = 7; i >= 0; i--, now /= 64)
                    id[i] = PushChars[(int)(now % 64)];
                for (int i = 0; i < 12; i++)
                    id[8 + i] = PushChars[lastRandom[i]];
            }
            return Child(new string(id));
        }

        /// <summary>
        /// The write is done before this returns, and the Task is already complete, unlike
        /// Firebase, whose Task completes only once the server has the write.
        /// </summary>
        public Task SetValue(Java.Lang.Object value)
        {
            Write(Path, Store.ToJson(value));
            return new Task(null);
        }

        public System.Threading.Tasks.Task RemoveValueAsync()
        {
            Write(Path, null);
            return System.Threading.Tasks.Task.CompletedTask;
        }
    }

    public class DataSnapshot : Java.Lang.Object
    {
        readonly JToken node;

        internal DataSnapshot(string key, JToken node) { Key = key; this.node = node; }

        public string Key { get; }

        public Java.Lang.Object Value => Store.ToJava(node);

        public Java.Lang.IIterable Children => new ChildList((node is JObject o ? Ordered(o) : Enumerable.Empty<JProperty>()).Select(p => new DataSnapshot(p.Name, p.Value)).ToList());

        public DataSnapshot Child(string path)
        {
            var child = node;
            foreach (var key in path.Split('/', StringSplitOptions.RemoveEmptyEntries))
                child = (child as JObject)?[key];
            return new DataSnapshot(path.Split('/').Last(), child);
        }

        internal static IEnumerable<JProperty> Ordered(JObject o) => o.Properties().OrderBy(p => p.Name, KeyOrder.Instance);

        class KeyOrder : IComparer<string>
        {
            public static readonly KeyOrder Instance = new KeyOrder();

            static bool IsInteger(string key, out int n) => int.TryParse(key, out n) && n.ToString() == key;

            public int Compare(string a, string b)
            {
                bool ia = IsInteger(a, out var x), ib = IsInteger(b, out var y);
                return ia && ib ? x.CompareTo(y) : ia ? -1 : ib ? 1 : string.CompareOrdinal(a, b);
            }
        }

        class ChildList : Java.Lang.Object, Java.Lang.IIterable, Java.Util.IIterator
        {
            readonly List<DataSnapshot> items;
            int next;

            public ChildList(List<DataSnapshot> items) { this.items = items; }

            public Java.Util.IIterator Iterator() => new ChildList(items);
            public bool HasNext => next < items.Count;
            public Java.Lang.Object Next() => items[next++];
        }
    }
}
