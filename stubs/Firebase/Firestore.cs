// Stand-in for Firebase.Firestore (Xamarin.Firebase.Firestore): documents kept in the stand-in's
// data (member "firestore", document path -> fields), Set, Get, and collection snapshot listeners
// called at once and on each change of the collection until removed.
using System.Collections.Generic;
using System.Linq;
using Android.Gms.Tasks;
using Newtonsoft.Json.Linq;

namespace Firebase.Firestore
{
    public interface IEventListener
    {
        void OnEvent(Java.Lang.Object value, FirebaseFirestoreException error);
    }

    public class FirebaseFirestoreException : FirebaseException
    {
        public FirebaseFirestoreException(string message) : base(message) { }
    }

    public interface IListenerRegistration
    {
        void Remove();
    }

    class ListenerRegistration : Java.Lang.Object, IListenerRegistration
    {
        readonly System.Action remove;

        internal ListenerRegistration(System.Action remove) { this.remove = remove; }

        public void Remove() => remove();
    }

    public class FirebaseFirestore : Java.Lang.Object
    {
        public static FirebaseFirestore Instance { get; } = new FirebaseFirestore();

        public CollectionReference Collection(string collectionPath) => new CollectionReference(collectionPath);
    }

    public class CollectionReference : Java.Lang.Object
    {
        static readonly List<(string Path, IEventListener Listener)> listening = new List<(string, IEventListener)>();
        readonly string path;

        internal CollectionReference(string path) { this.path = path; }

        public DocumentReference Document(string documentPath) => new DocumentReference(path + "/" + documentPath);

        public IListenerRegistration AddSnapshotListener(IEventListener listener)
        {
            QuerySnapshot snapshot;
            lock (Store.Lock)
            {
                listening.Add((path, listener));
                snapshot = Snapshot(path);
            }
            // Listeners here only ever get a null error, whereas Firestore passes an exception
            // when the listen fails.
            Store.Post(() => listener.OnEvent(snapshot, null));
            return new ListenerRegistration(() =>
            {
                lock (Store.Lock)
                    listening.Remove((path, listener));
            });
        }

        /// <summary>Callers hold the lock.</summary>
        static QuerySnapshot Snapshot(string path) => new QuerySnapshot(Store.Member("firestore").Properties()
            .Where(p => p.Name.StartsWith(path + "/") && p.Name.IndexOf('/', path.Length + 1) < 0)
            .OrderBy(p => p.Name, System.StringComparer.Ordinal)
            .Select(p => new DocumentSnapshot((JObject)p.Value.DeepClone())).ToList());

        internal static void Changed(string path)
        {
            List<(IEventListener, QuerySnapshot)> notices;
            lock (Store.Lock)
                notices = listening.Where(l => l.Path == path).Select(l => (l.Listener, Snapshot(path))).ToList();
            foreach (var (listener, snapshot) in notices)
                Store.Post(() => listener.OnEvent(snapshot, null));
        }
    }

    public class DocumentReference : Java.Lang.Object
    {
        readonly string path;

        internal DocumentReference(string path) { this.path = path; }

        public CollectionReference Collection(string collectionPath) => new CollectionReference(path + "/" + collectionPath);

        public Task Set(Java.Lang.Object data)
        {
            lock (Store.Lock)
            {
                Store.Member("firestore")[path] = Store.ToJson(data);
                Store.Save();
            }
            CollectionReference.Changed(path.Substring(0, path.LastIndexOf('/')));
            // The returned task is already finished, with a null result, whereas Firestore's
            // completes only once the write is committed.
            return new Task(null);
        }

        public Task Get()
        {
            // This task is finished on return, while Firestore's read completes later.
            lock (Store.Lock)
                return new Task(new DocumentSnapshot((Store.Member("firestore")[path] as JObject)?.DeepClone() as JObject));
        }
    }

    public class DocumentSnapshot : Java.Lang.Object
    {
        readonly JObject fields;

        internal DocumentSnapshot(JObject fields) { this.fields = fields; }

        public Java.Lang.Object Get(string field) => Store.ToJava(fields?[field]);
    }

    public class QuerySnapshot : Java.Lang.Object
    {
        internal QuerySnapshot(IList<DocumentSnapshot> documents) { Documents = documents; }

        public IList<DocumentSnapshot> Documents { get; }
    }
}
