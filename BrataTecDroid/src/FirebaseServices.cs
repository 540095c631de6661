/*
 * Android implementation of the app's Firebase service interface, built on Firebase Auth,
 * Firestore, the Realtime Database, Cloud Messaging and a local SQLite mirror. Most methods start
 * a Firebase request and return at once: null means the request was issued, and a string is the
 * text of an exception thrown while setting it up. Results arrive later through callbacks that
 * Firebase listeners invoke. Static fields hold state shared by all instances: the cached
 * Firestore root, the latest ID token and the task fetching it, and the live listeners that are
 * swapped out when a subscription is made again. Sign-in paths start a token refresh through
 * callForUserToken and subscribe to a messaging topic named after the user id; GetUserToken later
 * waits on that refresh.
 */
using Android.Gms.Tasks;
using Android.Runtime;
using Firebase;
using Firebase.Auth;
using Firebase.Database;
using Firebase.Firestore;
using Java.Util;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Threading.Tasks;
using BrataTec.Helpers;
using BrataTec.Models;
using Chat = BrataTec.Models.Chat;
using SQLite;
using Firebase.Messaging;

namespace BrataTec.Droid
{
    /// <summary>
    /// A null return seldom means the work has finished: writes are started but not awaited, and
    /// reads report only through their callbacks, which are not called at all if Firebase reports a
    /// failure.
    /// </summary>
    public class FirebaseServices : IFirebaseServices
    {
        /// <summary>
        /// Firestore document that holds every Firestore collection used here. FirestoreRoot builds
        /// it on first use, and because the field is static it is shared by all instances.
        /// </summary>
        static DocumentReference _firestoreRoot;
        /// <summary>
        /// Latest Firebase ID token. The background fetch in callForUserToken sets it and Logout
        /// clears it, so while a fetch is running it can still hold the previous token or null.
        /// </summary>
        static string UserToken;
        /// <summary>
        /// Task of the most recent token fetch. It starts as an already completed task, so
        /// GetUserToken does not block when no fetch was ever started.
        /// </summary>
        static Task _tokenFetch = Task.CompletedTask;
        /// <summary>
        /// Registration of the Firestore users listener, kept so that DownloadUsers can remove it
        /// before it adds the next one.
        /// </summary>
        static IListenerRegistration _usersListener;
        /// <summary>
        /// Reference of the live chats subscription, kept with its listener because
        /// RemoveEventListener is called on this reference.
        /// </summary>
        static DatabaseReference _chatsRef;
        /// <summary>
        /// Listener attached by GetChatsAutorefresh, or null before the first call.
        /// </summary>
        static IValueEventListener _chatsListener;
        /// <summary>
        /// At most one live message listener per chat id that was opened through GetChatMessages.
        /// </summary>
        static readonly Dictionary<string, IValueEventListener> _messagesListeners = new Dictionary<string, IValueEventListener>();

        /// <summary>
        /// Adapts a C# delegate to both the Task success listener and the Firestore snapshot
        /// listener interfaces, so one class serves both one-time Get calls and live snapshot
        /// listeners. It derives from Java.Lang.Object so it can be handed to the Java APIs.
        /// </summary>
        public class SuccessListener : Java.Lang.Object, IOnSuccessListener, IEventListener
        {
            Action<Java.Lang.Object> callback;

            public SuccessListener(Action<Java.Lang.Object> callback)
            {
                this.callback = callback;
            }

            /// <summary>
            /// Snapshot events hand only the result to the callback; the error argument is not
            /// passed on.
            /// </summary>
            public void OnEvent(Java.Lang.Object result, FirebaseFirestoreException error)
            {
                callback(result);
            }

            public void OnSuccess(Java.Lang.Object result)
            {
                callback(result);
            }
        }
        /// <summary>
        /// The collection and document names come from constants; the first call builds the
        /// reference, and every later call returns the same cached one.
        /// </summary>
        public DocumentReference FirestoreRoot
        {
            get
            {
                if (_firestoreRoot == null)
                {
                    _firestoreRoot = FirebaseFirestore.Instance
                                .Collection(Constant.FirestoreRoot)
                                .Document(Constant.FirestoreBranch);
                }
                return _firestoreRoot;
            }
        }

        /// <summary>
        /// Stores the whole user under Users/{AuthID} in Firestore. Because the document id is the
        /// auth id, saving the same user again overwrites the same document. A missing AuthID is
        /// rejected before any Firebase call.
        /// </summary>
        public string saveUser(UserObject user)
        {
            if (string.IsNullOrEmpty(user.AuthID))
            {
                return "Invalid User object: missing ID fieled";
            }
            try
            {
                // Only a missing timestamp is filled, so saving an existing user again keeps the
                // registration time it already has.
                if (string.IsNullOrEmpty(user.RegTimestamp))
                {
                    user.RegTimestamp = RoutineManager.UnixTimeStamp();
                }
                var usersRoot = FirestoreRoot.Collection("Users");
                var currentDoc = usersRoot.Document(user.AuthID);
                // The wrapper turns the model into a Java object that Firestore can store. Set is
                // started but not awaited, so a write that fails later is not reported by the
                // return value.
                currentDoc.Set(new JavaObjectWrapper(user));
            }
            catch (Exception ex)
            {
                return ex.ToString();
            }
            return null;
        }

        /// <summary>
        /// Reads one user document. The callback runs only when Get succeeds and receives either a
        /// filled UserObject or null. The catch here covers only errors raised while building the
        /// request.
        /// </summary>
        public string getUser(string userId, Action<UserObject> callback)
        {
            try
            {
                var usersRoot = FirestoreRoot.Collection("Users");
                var currentDoc = usersRoot.Document(userId);
                currentDoc.Get().AddOnSuccessListener(new SuccessListener((snap) =>
                {
                    // When the wrapper returns null for the snapshot, the callback gets null
                    // instead of a user.
                    var p = JavaObjectWrapper.UserObject(snap as DocumentSnapshot);
                    if (p != null)
                    {
                        UserObject user = new UserObject();
                        user.initWithProtoObject(p);
                        // AuthID is taken from the requested id, not from the document fields, so
                        // the returned user always carries the id it was asked for.
                        user.AuthID = userId;
                        callback(user);
                    }
                    else
                    {
                        callback(null);
                    }
                }));
            }
            catch (Exception ex)
            {
                return ex.ToString();
            }
            return null;
        }

        /// <summary>
        /// Mirrors the Firestore Users collection into the local SQLite table. The listener stays
        /// attached, so every change in the collection rewrites the local rows and calls ready
        /// again, not only the first time.
        /// </summary>
        public string DownloadUsers(Action ready)
        {
            try
            {
                var usersRoot = FirestoreRoot.Collection("Users");
                // A new download replaces the listener of the one before.
                _usersListener?.Remove();
                _usersListener = usersRoot.AddSnapshotListener(new SuccessListener((snapshot) =>
                {
                    // Documents that fail to convert are skipped in the loop below, so one bad
                    // document does not stop the rest from being stored.
                    List<ProtoUserObject> users = new List<ProtoUserObject>();

                    // When the snapshot is not a QuerySnapshot, the list stays empty, but the
                    // table is still created and ready is still called.
                    QuerySnapshot doc = snapshot as QuerySnapshot;
                    if (doc != null)
                    {
                        foreach (var snap in doc.Documents)
                        {
                            try
                            {
                                users.Add(JavaObjectWrapper.UserObject(snap));
                            }
                            catch (Exception )
                            {
                            }
                        }
                    }

                    // A new connection is opened for each snapshot, and the using block disposes
                    // of it after the commit.
                    using (SQLiteConnection rDB = new SQLiteConnection(App.DatabasePath))
                    {
                        // Makes sure the table exists before the first insert, which matters the
                        // first time the app runs.
                        rDB.CreateTable<ProtoUserObject>();
                        // All inserts and updates for one snapshot go into a single transaction
                        // and are committed together.
                        rDB.BeginTransaction();
                        foreach (var u in users)
                        {
                            if (string.IsNullOrEmpty(u.RegTimestamp))
                            {
                                u.RegTimestamp = RoutineManager.UnixTimeStamp();
                            }

                            // Matches rows by auth id. For a user already stored locally with Id
                            // 7, u.Id becomes 7 so Update rewrites that row; a user with no stored
                            // row is inserted as new.
                            var exists = ProtoUserObject.GetProtoUserObjectByAuthId(u.AuthID);
                            if (exists != null)
                            {
                                u.Id = exists.Id;
                                rDB.Update(u);
                            }
                            else
                            {
                                rDB.Insert(u);
                            }
                        }
                        rDB.Commit();
                    }
                    
                    // ready runs on each snapshot after the commit, so callers can read the local
                    // table right away.
                    ready();
                })); ;
            }
            catch (Exception ex)
            {
                return ex.ToString();
            }
            return null;
        }

        /// <summary>
        /// Reads the Availability node as key-to-string pairs. It is a live listener, so the
        /// callback fires again on each change, and every call to this method attaches one more
        /// listener.
        /// </summary>
        public string getPplAvailability(Action<Hashtable> callback)
        {
            try
            {
                DatabaseReference databaseReference = FirebaseDatabase.GetInstance(Constant.FirebaseURL).GetReference("Availability");
                databaseReference.AddValueEventListener(new ValueEventListener(snapshot =>
                {
                    Hashtable ret = new Hashtable();

                    // Each child becomes one entry: its key, and its value converted to a string.
                    // Keys within one snapshot are unique, so Hashtable.Add does not meet a
                    // duplicate.
                    IIterator iterator = snapshot.Children.Iterator();
                    while (iterator.HasNext)
                    {
                        DataSnapshot dataSnapshot = (DataSnapshot)iterator.Next();
                        string fieldKey = dataSnapshot.Key.ToString();
                        string fieldValue = dataSnapshot.Value.ToString();

                        ret.Add(fieldKey, fieldValue);
                    }
                    callback(ret);
                }));
            }
            catch (Exception ex)
            {
                return ex.ToString();
            }
            return null;
        }

        /// <summary>
        /// Writes the report to Reports/{reportedId}. SetValue replaces the node, so a new report
        /// for the same user replaces the one stored before.
        /// </summary>
        public string reportedUser(ReportsObject report)
        {
            try
            {
                DatabaseReference usersReportsReference = FirebaseDatabase.GetInstance(Constant.FirebaseURL).GetReference("Reports");
                DatabaseReference currentUsersReportsDatabase = usersReportsReference.Child(report.reportedId);
                currentUsersReportsDatabase.SetValue(new JavaObjectWrapper(report));
            }
            catch (Exception ex)
            {
                return ex.ToString();
            }
            return null;
        }

        /// <summary>
        /// Purchases are stored per user and keyed by their unixtime string, so two purchases with
        /// the same time value share one node and the later write wins.
        /// </summary>
        public string saveUsersPurchases(UserPrirchasesObject purchase)
        {
            try
            {
                DatabaseReference usersPurchasesReference = FirebaseDatabase.GetInstance(Constant.FirebaseURL).GetReference("UserPurchase");
                DatabaseReference currentPurchasesDatabase = usersPurchasesReference.Child(purchase.UserID).Child(purchase.unixtime);
                
                currentPurchasesDatabase.SetValue(new JavaObjectWrapper(purchase));
            }
            catch (Exception ex)
            {
                return ex.ToString();
            }
            return null;
        }
        /// <summary>
        /// Returns null before the reset email request completes; this method does not report how
        /// the request ends.
        /// </summary>
        public string sendResetPasswordEmail(string email)
        {
            var myFirebase = FirebaseAuth.GetInstance(MainActivity.app);
            myFirebase.SendPasswordResetEmail(email);
            return null;
        }
        /// <summary>
        /// Checks a password reset code; the action gets true if Firebase accepts it and false
        /// otherwise.
        /// </summary>
        public void sendResetPasswordConfirmationCode(string code, Action<bool> action)
        {
            var myFirebase = FirebaseAuth.GetInstance(MainActivity.app);
            myFirebase.VerifyPasswordResetCode(code).AddOnCompleteListener(new AndroidCompleteListener(action));
        }
        /// <summary>
        /// Sets the new password using a reset code; the action receives only whether the task
        /// succeeded.
        /// </summary>
        public void confirmNewPasswordReset(string code, string newPassword, Action<bool> action)
        {
            var myFirebase = FirebaseAuth.GetInstance(MainActivity.app);
            myFirebase.ConfirmPasswordReset(code, newPassword).AddOnCompleteListener(new AndroidCompleteListener(action));
        }

        /// <summary>
        /// Reduces a completed Firebase task to IsSuccessful; the exception of a failed task is not
        /// passed to the action.
        /// </summary>
        class AndroidCompleteListener : Java.Lang.Object, IOnCompleteListener
        {
            Action<bool> action;
            public AndroidCompleteListener(Action<bool> action)
            {
                this.action = action;
            }

            public void OnComplete(Android.Gms.Tasks.Task task)
            {
                action?.Invoke(task.IsSuccessful);
            }
        }

        /// <summary>
        /// The check requires a GiftId, but the storage path is Gifts/{GiftTo}/{unixtime}, so gifts
        /// sent to the same recipient with the same time value overwrite each other.
        /// </summary>
        public string sentGifts(GiftObject gift)
        {
            if (string.IsNullOrEmpty(gift.GiftId))
            {
                return "Invalid User object: missing ID fieled";
            }
            try
            {
                DatabaseReference usersGiftsReference = FirebaseDatabase.GetInstance(Constant.FirebaseURL).GetReference("Gifts");
                DatabaseReference currentUsersGifts = usersGiftsReference.Child(gift.GiftTo ).Child(gift.unixtime);
                currentUsersGifts.SetValue(new JavaObjectWrapper(gift));
            }
            catch (Exception ex)
            {
                return ex.ToString();
            }
            return null;
        }

        /// <summary>
        /// Reads once every gift stored under Gifts/{userId} and maps each child key (the time key
        /// written by sentGifts) to its converted gift object.
        /// </summary>
        public string getUsersGifts(string userId, Action<Hashtable> callback)
        {
            try
            {
                var database = FirebaseDatabase.GetInstance(Constant.FirebaseURL);
                DatabaseReference myRef = database.GetReference("Gifts");
                DatabaseReference userRef = myRef.Child(userId);
                userRef.AddListenerForSingleValueEvent(new ValueEventListener(s =>
                {
                    Hashtable ret = new Hashtable();

                    IIterator it = s.Children.Iterator();
                    while (it.HasNext)
                    {
                        DataSnapshot snap = (DataSnapshot)it.Next();
                        ret.Add(snap.Key, JavaObjectWrapper.giftObject(snap));
                    }

                    callback(ret);
                }));
            }
            catch (Exception ex)
            {
                return ex.ToString();
            }
            return null;
        }

        /// <summary>
        /// Keeps two mirrored indexes of one vote, both holding its unixtime. For voter A giving
        /// mark m to user B at time t, it writes iVoted/A/m/B = t and Votes/B/m/A = t, using the
        /// names held in the two constants, so each side can be listed by getWhoVoted. If the first
        /// write throws, the second is not attempted.
        /// </summary>
        public string saveVote(VoteObject vote)
        {
            try
            {
                DatabaseReference databaseReference = FirebaseDatabase.GetInstance(Constant.FirebaseURL).GetReference(Constant.iVotedKey);
                databaseReference
                    .Child(vote.voterId)
                    .Child(vote.mark)
                    .Child(vote.votedId)
                    .SetValue(vote.unixtime);


                DatabaseReference votesReference = FirebaseDatabase.GetInstance(Constant.FirebaseURL).GetReference(Constant.VotesKey);
                votesReference
                    .Child(vote.votedId)
                    .Child(vote.mark)
                    .Child(vote.voterId)
                    .SetValue(vote.unixtime);
            }
            catch (Exception ex)
            {
                return ex.ToString();
            }
            return null;
        }

        /// <summary>
        /// Exchanges a Facebook access token for a Firebase credential and signs in with it. The
        /// callback receives null on success or the exception message on failure.
        /// </summary>
        public string FbAuth(string authToken, Action<string> callback)
        {
            try
            {
                var account = FacebookAuthProvider.GetCredential(authToken);

                FirebaseAuth.Instance.SignInWithCredential(account).AddOnCompleteListener(new FBDoneListener(callback));
                // This runs right after sign-in is started, not after it completes, so CurrentUser
                // can still be empty or the previous user; in that case no token fetch is started.
                callForUserToken();

            }
            catch (Exception ex)
            {
                return ex.Message;
            }
            return null;
        }
        /// <summary>
        /// Reports the end of a sign-in to a string callback: null on success, the exception
        /// message otherwise.
        /// </summary>
        public class FBDoneListener : Java.Lang.Object, IOnCompleteListener
        {
            Action<string> action;

            public FBDoneListener(Action<string> a)
            {
                action = a;
            }

            public void OnComplete(Android.Gms.Tasks.Task task)
            {
                if (task.IsSuccessful)
                {
                    action?.Invoke(null);
                }
                else
                {
                    action?.Invoke(task.Exception.Message);
                }
            }
        }

        /// <summary>
        /// Besides answering the question, a signed-in result also subscribes to the user's chat
        /// topic and starts a token refresh on every call.
        /// </summary>
        public bool IsUserSigned()
        {
            var auth = FirebaseAuth.GetInstance(MainActivity.app);
            var user = auth.CurrentUser;
            bool ret = user != null;
            if (ret)
            {
                registerForChatNotifications();
                callForUserToken();
            }
            return ret;
        }

        /// <summary>
        /// The topic name is the user's uid, so messages published to that topic reach this device.
        /// It relies on a signed-in user for a non-null id.
        /// </summary>
        void registerForChatNotifications()
        {
            var userid = GetUserId();
            FirebaseMessaging.Instance.SubscribeToTopic(userid);
        }

        /// <summary>
        /// Creates an email account, then starts a token fetch and sends a verification email
        /// without waiting for it. Any exception returns its message, and the topic subscription
        /// runs only after success because the catch returns first.
        /// </summary>
        public async Task<string> SignUp(string email, string password)
        {
            try
            {
                FirebaseAuth auth = FirebaseAuth.GetInstance(MainActivity.app);
                // Both GetInstance calls use the same app, so auth.CurrentUser below is the user
                // just created.
                var user = await FirebaseAuth.GetInstance(MainActivity.app).CreateUserWithEmailAndPasswordAsync(email, password);
                
                callForUserToken();
                auth.CurrentUser.SendEmailVerification();
            }
            catch (Exception ex)
            {
                return ex.Message;
            }

            registerForChatNotifications();
            return null;
        }

        /// <summary>
        /// Signs in with email and password. On failure it returns the exception message and skips
        /// the topic subscription; on success it subscribes and returns null.
        /// </summary>
        public async Task<string> SignIn(string email, string password)
        {
            try
            {
               
                var user = await FirebaseAuth.GetInstance(MainActivity.app).SignInWithEmailAndPasswordAsync(email, password);
                callForUserToken();
            }
            catch (Exception ex)
            {
                return ex.Message;
            }

            registerForChatNotifications();
            return null;
        }

        /// <summary>
        /// Starts a background fetch that forces a fresh ID token and replaces _tokenFetch with it.
        /// It returns UserToken at once, which is still the value from an earlier fetch, not the
        /// one just started. With no signed-in user, nothing starts and _tokenFetch stays as it
        /// was.
        /// </summary>
        string callForUserToken(Action ready = null)
        {
            var user = FirebaseAuth.GetInstance(MainActivity.app).CurrentUser;
            if (user != null)
            {
                _tokenFetch = Task.Run(async () =>
                {
                    // true makes Firebase issue a new token instead of the cached one.
                    var token = await user.GetIdTokenAsync(true);
                    UserToken = token.Token;

                    // ready runs on a thread-pool thread after UserToken has been set.
                    ready?.Invoke();
                });
            }
            return UserToken;
        }
        /// <summary>
        /// The topic is left before signing out, because GetUserId reads the current user and would
        /// return null afterwards. Returns false if any step throws.
        /// </summary>
        public bool Logout()
        {
            try
            {
                var userid = GetUserId();
                FirebaseMessaging.Instance.UnsubscribeFromTopic(userid);

                FirebaseAuth.GetInstance(MainActivity.app).SignOut();
                UserToken = null;
                return true;
            }
            catch (Exception )
            {
                return false;
            } 
        }
        /// <summary>
        /// Returns the uid of the current Firebase user, or null when nobody is signed in.
        /// </summary>
        public string GetUserId()
        {
            var user = FirebaseAuth.GetInstance(MainActivity.app).CurrentUser;
            Task.Delay(500);
            if (user != null)
            {
                return user.Uid;
            }
            return null;
        }
        /// <summary>
        /// Returns the current user's email, or null when nobody is signed in.
        /// </summary>
        public string GetUserEmail()
        {
            var user = FirebaseAuth.GetInstance(MainActivity.app).CurrentUser;
            if (user != null)
            {
                return user.Email;
            }
            return null;
        }

        /// <summary>
        /// Waits for the token fetch to end, so the token is the fresh one, and a failed fetch
        /// throws here. It blocks, so it is called off the main thread.
        /// </summary>
        public string GetUserToken()
        {
            // Starting a fetch first means the wait below covers a new request. With no signed-in
            // user, it waits on the earlier task and returns whatever token is left. Task.Wait
            // wraps a failure in an AggregateException.
            callForUserToken();
            _tokenFetch.Wait();
            return UserToken;
        }

        /// <summary>
        /// Reads the descriptions under LevelsDescriptions/{gender}/{category} once, then sorts
        /// them by their numeric keys before handing the list to the callback.
        /// </summary>
        public string getLevelsDescriptions(string filterGender, string category, Action<List<LevelDescription>> callback)
        {
            try
            {
                var database = FirebaseDatabase.GetInstance(Constant.FirebaseURL);
                DatabaseReference myRef = database.GetReference("LevelsDescriptions");
                DatabaseReference gendRef = myRef.Child(filterGender);
                DatabaseReference categoryRef = gendRef.Child(category);
                categoryRef.AddListenerForSingleValueEvent(new ValueEventListener(s =>
                {
                    List<LevelDescription> ret = new List<LevelDescription>();

                    IIterator it = s.Children.Iterator();
                    while (it.HasNext)
                    {
                        DataSnapshot snap = (DataSnapshot)it.Next();
                        var desc = JavaObjectWrapper.LevelDescriptionObject(snap);
                        // Child keys are expected to be integers; a non-numeric key makes
                        // Convert.ToInt32 throw inside the callback.
                        desc.Key = Convert.ToInt32(snap.Key);
                        ret.Add(desc);
                    }

                    // Sorts numerically: keys 10, 2 and 1 come out as 1, 2, 10, whereas string
                    // order would put 10 before 2.
                    ret.Sort(delegate (LevelDescription x, LevelDescription y)
                    {
                        return x.Key.CompareTo(y.Key);
                    });

                    callback(ret);
                }));

            }
            catch (Exception ex)
            {
                return ex.ToString();
            }
            return null;
        }

        /// <summary>
        /// Lists who gave userId this mark, read from the Votes index that saveVote writes.
        /// </summary>
        public string getWhoVotedMe(string mark, string userId, Action<Hashtable> callback)
        {
            return getWhoVoted(mark, userId, callback, Constant.VotesKey);
        }

        /// <summary>
        /// Lists whom userId gave this mark, read from the iVoted index that saveVote writes.
        /// </summary>
        public string getWhoIVoted(string mark, string userId, Action<Hashtable> callback)
        {
            return getWhoVoted(mark, userId, callback, Constant.iVotedKey);
        }

        /// <summary>
        /// Reads branch/userId/mark once, which is the layout saveVote writes, so the result maps
        /// the other user's id to the vote's time string.
        /// </summary>
        public string getWhoVoted(string mark, string userId, Action<Hashtable> callback, string branch)
        {
            var local = false;
            if (local)
            {
                callback?.Invoke(new Hashtable());
            }
            else
            {
                try
                {
                    DatabaseReference databaseReference = FirebaseDatabase.GetInstance(Constant.FirebaseURL).GetReference(branch);
                    DatabaseReference markReference = databaseReference.Child(userId).Child(mark);

                    markReference.AddListenerForSingleValueEvent(new ValueEventListener(snapshot =>
                    {
                        Hashtable ret = new Hashtable();

                        IIterator iterator = snapshot.Children.Iterator();
                        while (iterator.HasNext)
                        {
                            DataSnapshot dataSnapshot = (DataSnapshot)iterator.Next();
                            try
                            {
                                string fieldKey = dataSnapshot.Key.ToString();
                                // A null value becomes an empty string, and an entry that still
                                // fails is skipped instead of stopping the loop.
                                string fieldValue = dataSnapshot.Value?.ToString() ?? "";
                                ret.Add(fieldKey, fieldValue);
                            }
                            catch (Exception)
                            {
                                continue;
                            }

                        }
                        callback(ret);
                    }));
                }
                catch (Exception ex)
                {
                    return ex.ToString();
                }

            }
            return null;
        }
        /// <summary>
        /// Reads metadata/{preferGender} once as key-to-string pairs.
        /// </summary>
        public string getPpl(string preferGender, Action<Hashtable> callback)
        {
            try
            {
                DatabaseReference databaseReference = FirebaseDatabase.GetInstance(Constant.FirebaseURL)
                    .GetReference("metadata")
                    .Child(preferGender);
                databaseReference.AddListenerForSingleValueEvent(new ValueEventListener(snapshot =>
                {
                    Hashtable ret = new Hashtable();

                    IIterator iterator = snapshot.Children.Iterator();
                    while (iterator.HasNext)
                    {
                        DataSnapshot dataSnapshot = (DataSnapshot)iterator.Next();
                        string fieldKey = dataSnapshot.Key.ToString();
                        string fieldValue = dataSnapshot.Value.ToString();

                        ret.Add(fieldKey, fieldValue);
                    }
                    callback(ret);
                }));
            }
            catch (Exception ex)
            {
                return ex.ToString();
            }
            return null;
        }

        /// <summary>
        /// Same as getPpl, but reads the metadata1d node.
        /// </summary>
        public string getPpl1(string preferGender, Action<Hashtable> callback)
        {
            try
            {
                DatabaseReference databaseReference = FirebaseDatabase.GetInstance(Constant.FirebaseURL)
                    .GetReference("metadata1d")
                    .Child(preferGender);
                databaseReference.AddListenerForSingleValueEvent(new ValueEventListener(snapshot =>
                {
                    Hashtable ret = new Hashtable();

                    IIterator iterator = snapshot.Children.Iterator();
                    while (iterator.HasNext)
                    {
                        DataSnapshot dataSnapshot = (DataSnapshot)iterator.Next();
                        string fieldKey = dataSnapshot.Key.ToString();
                        string fieldValue = dataSnapshot.Value.ToString();

                        ret.Add(fieldKey, fieldValue);
                    }
                    callback(ret);
                }));
            }
            catch (Exception ex)
            {
                return ex.ToString();
            }
            return null;
        }

        /// <summary>
        /// Same as getPpl, but reads TopTen/{preferGender}.
        /// </summary>
        public string getTopTen(string preferGender, Action<Hashtable> callback)
        {
            try
            {
                DatabaseReference databaseReference = FirebaseDatabase.GetInstance(Constant.FirebaseURL)
                    .GetReference("TopTen")
                    .Child(preferGender);
                databaseReference.AddListenerForSingleValueEvent(new ValueEventListener(snapshot =>
                {
                    Hashtable ret = new Hashtable();

                    IIterator iterator = snapshot.Children.Iterator();
                    while (iterator.HasNext)
                    {
                        DataSnapshot dataSnapshot = (DataSnapshot)iterator.Next();
                        string fieldKey = dataSnapshot.Key.ToString();
                        string fieldValue = dataSnapshot.Value.ToString();

                        ret.Add(fieldKey, fieldValue);
                    }
                    callback(ret);
                }));
            }
            catch (Exception ex)
            {
                return ex.ToString();
            }
            return null;
        }

        /// <summary>
        /// Writes one string field at Users/{userId}/{propertyName} in the Realtime Database, a
        /// different store from the Firestore Users collection that saveUser writes.
        /// </summary>
        public string saveUserProperty(string userId, string propertyName, string propertyValue)
        {
            if (string.IsNullOrEmpty(userId))
            {
                return "User ID can not be empty!";
            }
            try
            {
                DatabaseReference databaseReference = FirebaseDatabase.GetInstance(Constant.FirebaseURL)
                    .GetReference("Users");
                databaseReference.Child(userId).Child(propertyName).SetValue(new Java.Lang.String(propertyValue));
            }
            catch (Exception ex)
            {
                return ex.ToString();
            }
            return null;
        }

        /// <summary>
        /// Live version of GetChats: the callback receives the full chat list again each time
        /// anything under Chats/{userId} changes.
        /// </summary>
        string IFirebaseServices.GetChatsAutorefresh(string userId, Action<List<Chat>> callback)
        {
            try
            {
                var database = FirebaseDatabase.GetInstance(Constant.FirebaseURL);
                DatabaseReference chatsRef = database.GetReference("Chats");
                DatabaseReference userChatsRef = chatsRef.Child(userId);
                // A new request replaces the listener of the one before.
                _chatsRef?.RemoveEventListener(_chatsListener);
                _chatsRef = userChatsRef;
                _chatsListener = userChatsRef.AddValueEventListener(new ValueEventListener(snapshot =>
                {
                    List<Chat> chats = new List<Chat>();

                    IIterator iterator = snapshot.Children.Iterator();
                    while (iterator.HasNext)
                    {
                        DataSnapshot dataSnapshot = (DataSnapshot)iterator.Next();
                        // Only children whose value is a map are turned into chats; scalar
                        // children are skipped.
                        if (dataSnapshot.Value is JavaDictionary)
                        {
                            chats.Add(JavaObjectWrapper.ChatObject(dataSnapshot));
                        }
                    }
                    try {
                        // Exceptions thrown by the callback are swallowed, so they do not reach
                        // the Firebase listener dispatch.
                        callback(chats);
                    }
                    catch(Exception) { }
                }));

            }
            catch (Exception ex)
            {
                return ex.ToString();
            }

            return null;
        }

        /// <summary>
        /// Reads the user's chats once, using the same filtering and callback handling as
        /// GetChatsAutorefresh.
        /// </summary>
        string IFirebaseServices.GetChats(string userId, Action<List<Chat>> callback)
        {
            try
            {
                var database = FirebaseDatabase.GetInstance(Constant.FirebaseURL);
                DatabaseReference chatsRef = database.GetReference("Chats");
                DatabaseReference userChatsRef = chatsRef.Child(userId);
                userChatsRef.AddListenerForSingleValueEvent(new ValueEventListener(snapshot =>
                {
                    List<Chat> chats = new List<Chat>();

                    IIterator iterator = snapshot.Children.Iterator();
                    while (iterator.HasNext)
                    {
                        DataSnapshot dataSnapshot = (DataSnapshot)iterator.Next();
                        if (dataSnapshot.Value is JavaDictionary)
                        {
                            chats.Add(JavaObjectWrapper.ChatObject(dataSnapshot));
                        }
                    }
                    try
                    {
                        callback(chats);
                    }   
                    catch(Exception)
                    {

                    }
                }));

            }
            catch (Exception ex)
            {
                return ex.ToString();
            }

            return null;
        }

        /// <summary>
        /// Live listener on ChatsThreads/{chatId}; each change delivers the whole thread again as a
        /// new list.
        /// </summary>
        public string GetChatMessages(string chatId, Action<List<Models.Message>> callback)
        {
            try
            {
                DatabaseReference chatsRef = FirebaseDatabase.GetInstance(Constant.FirebaseURL).GetReference("ChatsThreads");
                DatabaseReference chatRef = chatsRef.Child(chatId);
                // Opening a chat again replaces its listener, so the messages go to the newest page.
                if (_messagesListeners.TryGetValue(chatId, out var oldListener))
                {
                    chatRef.RemoveEventListener(oldListener);
                }
                // The new listener is stored under the chat id, so the next call for the same chat
                // can remove it.
                _messagesListeners[chatId] = chatRef.AddValueEventListener(new ValueEventListener(snapshot =>
                {
                    List<Models.Message> messages = new List<Models.Message>();

                    IIterator iterator = snapshot.Children.Iterator();
                    while (iterator.HasNext)
                    {
                        DataSnapshot dataSnapshot = (DataSnapshot)iterator.Next();
                        // Each message is inserted at the front, so the list is the reverse of
                        // snapshot order. Push keys from SendMessage sort by creation time, so the
                        // newest message comes first.
                        messages.Insert(0, JavaObjectWrapper.MessageObject(dataSnapshot));
                    }

                    callback(messages);
                }));

            }
            catch (Exception ex)
            {
                return ex.ToString();
            }

            return null;
        }

        /// <summary>
        /// Push under the owner creates the chat id, and the same key is reused under the
        /// respondent, so both users' chat lists hold one record with the same ChatId. The callback
        /// runs as soon as the writes are issued, not when they are confirmed.
        /// </summary>
        public async Task<string> CreateChat(Chat chat, Action<Chat> callback)
        {
            try
            {
                CurrentUser.newmessage = true;
                DatabaseReference chatsRef = FirebaseDatabase.GetInstance(Constant.FirebaseURL).GetReference("Chats");
                DatabaseReference chatUserOwner = chatsRef.Child(chat.UserOwnerId).Push();
                DatabaseReference chatUserRespondent = chatsRef.Child(chat.UserRespondentId);

                DatabaseReference newChat = chatUserRespondent.Child(chatUserOwner.Key);

                // ChatId is set before wrapping, so the stored copies carry their own id.
                chat.ChatId = chatUserOwner.Key;
                var jchat = new JavaObjectWrapper(chat);
                chatUserOwner.SetValue(jchat);
                newChat.SetValue(jchat);

                callback(chat);
            }
            catch (Exception ex)
            {
                return ex.Message;
            }

            return null;
        }

        /// <summary>
        /// seenStatus is a dash-joined list of the ids that have seen the chat. Each side's copy is
        /// read once, and the current user's id is appended if it is missing: "" becomes "-u1", and
        /// "uA" becomes "uA-u1". The check is a substring Contains, and chat.seenStatus takes
        /// whichever side is updated last. Always returns null.
        /// </summary>
        public string SetChatSeen(Chat chat)
        {
            var dbRef = FirebaseDatabase.GetInstance(Constant.FirebaseURL);
            DatabaseReference[] chatMetaRefs = new DatabaseReference[2];
            chatMetaRefs[0] = dbRef.GetReference("Chats").Child(chat.UserOwnerId).Child(chat.ChatId).Child("seenStatus");
            chatMetaRefs[1] = dbRef.GetReference("Chats").Child(chat.UserRespondentId).Child(chat.ChatId).Child("seenStatus");

            foreach (DatabaseReference chatMetaRef in chatMetaRefs)
            {
                chatMetaRef.AddListenerForSingleValueEvent(new ValueEventListener(s =>
                {
                    string statusNow = s.Value?.ToString() ?? "";
                    if (!statusNow.Contains(CurrentUser.User.AuthID))
                    {
                        statusNow = $"{statusNow}-{CurrentUser.User.AuthID}";
                        chatMetaRef.SetValue(statusNow);
                        chat.seenStatus = statusNow;
                    }
                }));

            }
            return null;
        }

        /// <summary>
        /// Pushes the message into the chat's thread, then updates the summary fields in both
        /// users' Chats entries. seenStatus is reset to the sender's id alone, so SetChatSeen can
        /// then append each reader's id.
        /// </summary>
        public string SendMessage(Chat chat, Models.Message message)
        {
            try
            {
                var dbRef = FirebaseDatabase.GetInstance(Constant.FirebaseURL);
                DatabaseReference chatsRef = dbRef.GetReference("ChatsThreads").Child(chat.ChatId);
                DatabaseReference chatMsgRef = chatsRef.Push();

                JavaObjectWrapper msgJW = new JavaObjectWrapper(message);
                chatMsgRef.SetValue(msgJW);

                DatabaseReference[] chatMetaRefs = new DatabaseReference[2];
                chatMetaRefs[0] = dbRef.GetReference("Chats").Child(chat.UserOwnerId).Child(chat.ChatId);
                chatMetaRefs[1] = dbRef.GetReference("Chats").Child(chat.UserRespondentId).Child(chat.ChatId);

                // The badge flag is set on a background task after 500 ms, and that work is
                // outside the try below, so its failures are not returned.
                Task.Run(async () =>
                {
                    await Task.Delay(500);

                    // The badge path uses chat.GetUserRespondentId, not UserRespondentId as the
                    // chat summary paths do.
                    var userRespondedRefs = dbRef.GetReference("Users").Child(chat.GetUserRespondentId);
                    userRespondedRefs.Child("ChatBadge").SetValue("true");
                });

                foreach (DatabaseReference chatMetaRef in chatMetaRefs) {
                    DatabaseReference seenStatus = chatMetaRef.Child("seenStatus");
                    seenStatus.SetValue(CurrentUser.User.AuthID);

                    DatabaseReference lmp = chatMetaRef.Child("LastMessage");
                    lmp.SetValue(message.Text);

                    DatabaseReference lmuid = chatMetaRef.Child("LastMessageUserId");
                    lmuid.SetValue(message.OwnerId);

                    DatabaseReference lmt = chatMetaRef.Child("LastMessageTime");
                    lmt.SetValue(message.Created.ToString());

                }
            }
            catch (Exception ex)
            {
                return ex.ToString();
            }

            return null;
        }

        /// <summary>
        /// Reads the last 100 notifications of the user by key order, fills each notification's id
        /// from its key, and returns a Hashtable that maps each notification object to its time.
        /// </summary>
        public string getUserNotifications(string userId, Action<Hashtable> callback)
        {
            try
            {
                var database = FirebaseDatabase.GetInstance(Constant.FirebaseURL);
                DatabaseReference myRef = database.GetReference("UsersNotifications");
                DatabaseReference userRef = myRef.Child(userId);
                userRef.LimitToLast(100).AddListenerForSingleValueEvent(new ValueEventListener(s =>
                {
                    Hashtable ret = new Hashtable();

                    IIterator it = s.Children.Iterator();
                    while (it.HasNext)
                    {
                        DataSnapshot snap = (DataSnapshot)it.Next();
                        string id = snap.Key;
                        NotificationObject notification = JavaObjectWrapper.notificationObject(snap);
                        notification.notificationID = id;
                        // Keying by the object lets two notifications share the same time value
                        // without a duplicate-key error.
                        ret.Add(notification, notification.time);
                    }

                    callback(ret);
                }));
            }
            catch (Exception ex)
            {
                ex.ToString();
                return ex.ToString();
            }
            return null;
        }

        /// <summary>
        /// Writes one string field of a notification stored under the current user's AuthID.
        /// </summary>
        public string saveUserNotificationProperty(string notificationID, string propertyName, string propertyValue)
        {
            try
            {
                DatabaseReference databaseReference = FirebaseDatabase.GetInstance(Constant.FirebaseURL)
                    .GetReference("UsersNotifications");
                databaseReference.Child(CurrentUser.User.AuthID).Child(notificationID).Child(propertyName).SetValue(new Java.Lang.String(propertyValue));
            }
            catch (Exception ex)
            {
                return ex.ToString();
            }
            return null;
        }

        /// <summary>
        /// Stores the notification under its recipient, at
        /// UsersNotifications/{userto}/{notificationID}, replacing any notification already stored
        /// with that id.
        /// </summary>
        public string saveUserNotification(NotificationObject notification)
        {
            if (string.IsNullOrEmpty(notification.notificationID))
            {
                return "Invalid User object: missing ID fieled";
            }
            try
            {
                DatabaseReference databaseReference = FirebaseDatabase.GetInstance(Constant.FirebaseURL)
                    .GetReference("UsersNotifications");
                databaseReference.Child(notification.userto).Child(notification.notificationID).SetValue(new JavaObjectWrapper(notification));
            }
            catch (Exception ex)
            {
                return ex.ToString();
            }
            return null;
        }

        /// <summary>
        /// Reads any path once as a string. A missing value becomes an empty string, so the
        /// callback cannot tell a missing node from an empty one. Always returns null.
        /// </summary>
        public string readAnySingleProperty(string propertyPath, Action<string> callback)
        {
            DatabaseReference databaseRef = FirebaseDatabase.GetInstance(Constant.FirebaseURL)
                    .GetReference(propertyPath);

            databaseRef.AddListenerForSingleValueEvent(new ValueEventListener(s =>
            {
                var prop = s.Value?.ToString() ?? "";
                callback?.Invoke(prop);
            }));
            return null;
        }

        /// <summary>
        /// Starts removing the node at the path and does not wait for the removal to finish.
        /// </summary>
        public void deleteAnySingleProperty(string propertyPath)
        {
            DatabaseReference databaseRef = FirebaseDatabase.GetInstance(Constant.FirebaseURL)
                    .GetReference(propertyPath);
            databaseRef.RemoveValueAsync();
        }

        /// <summary>
        /// Increments a counter at metatop10/{mode}/{userId} by reading it once and writing the
        /// value plus one: a missing node counts as 0 and becomes 1, and 4 becomes 5. The returned
        /// task completes once the write has been issued.
        /// </summary>
        public System.Threading.Tasks.Task sendPoint(string userId, string mode)
        {
            var done = new TaskCompletionSource<bool>();
            DatabaseReference pointRef = FirebaseDatabase.GetInstance(Constant.FirebaseURL)
                    .GetReference("metatop10").Child(mode).Child(userId);
            pointRef.AddListenerForSingleValueEvent(new ValueEventListener(s =>
            {
                pointRef.SetValue(Convert.ToInt32(s.Value?.ToString() ?? "0") + 1);
                done.SetResult(true);
            }));
            return done.Task;
        }

        /// <summary>
        /// Returns a new instance on every call.
        /// </summary>
        public ChatsAnimations GetChatsAnimations()
        {
            return new ChatsAnimations();
        }
    }
}
