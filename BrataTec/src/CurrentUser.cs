using System;
using System.Threading.Tasks;
using BrataTec.Helpers;
using Xamarin.Forms;

namespace BrataTec
{
    /// <summary>
    /// The signed-in user. User follows the signed-in account: it is null while nobody is signed in,
    /// is loaded from the local cache when the account changes and is then refreshed from the server,
    /// where an account without a profile reads as an empty profile.
    /// </summary>
    public class CurrentUser
    {
        public static CurrentUser Instance { get; } = new CurrentUser();

        public static string FcmToken;

        public static bool newmessage;

        public static IFirebaseServices FirebaseServices
        {
            get { return DependencyService.Get<IFirebaseServices>(); }
        }

        static UserObject _user;
        static string loadedId;

        public static UserObject User
        {
            get
            {
                if (FirebaseServices.GetUserId() != loadedId)
                {
                    Instance.Refresh();
                    Instance.RefreshUserData();
                }
                return _user;
            }
        }

        public static bool IsUserSigned()
        {
            return FirebaseServices.IsUserSigned();
        }

        /// <summary>
        /// An in-app notice of a pushed message: the voting page shows its chat bubble.
        /// </summary>
        public static void AddNotification(string title, string body, string id)
        {
            Device.BeginInvokeOnMainThread(() =>
            {
                Instance.VotingPageDeligator?.Invoke();
            });
        }

        /// <summary>
        /// Set by the voting page while it is shown.
        /// </summary>
        public Action VotingPageDeligator;

        /// <summary>
        /// Loads the signed-in account's user from the local cache (null when it has none).
        /// </summary>
        public void Refresh()
        {
            var id = FirebaseServices.GetUserId();
            use(id == null ? null : UserObject.GetUserObjectByAuthId(id), id);
        }

        /// <summary>
        /// Reads the profile from Firestore and the flags ChatBadge and NotificationsEnabled from
        /// Users/id in the realtime database; the result becomes User unless another user was set
        /// meanwhile. Then ready runs. It waits for the profile changes under way
        /// (UserObject.update), so it reads what they saved.
        /// </summary>
        public void RefreshUserData(Action ready = null)
        {
            var before = _user;
            var id = FirebaseServices.GetUserId();
            if (id == null)
            {
                return;
            }
            Task.Run(async () =>
            {
                await UserObject.Reading.WaitAsync();
                var error = FirebaseServices.getUser(id, (user) =>
                {
                    FirebaseServices.readAnySingleProperty("Users/" + id + "/ChatBadge", (badge) =>
                    {
                        FirebaseServices.readAnySingleProperty("Users/" + id + "/NotificationsEnabled", (notifications) =>
                        {
                            if (_user == before && id == loadedId)
                            {
                                user.ChatBadge = badge;
                                user.NotificationsEnabled = notifications;
                                _user = user;
                            }
                            UserObject.Reading.Release();
                            ready?.Invoke();
                        });
                    });
                });
                if (error != null)
                {
                    UserObject.Reading.Release();
                }
            });
        }

        /// <summary>
        /// A new e-mail user with 1,000 credits, cached locally and made the current user; the
        /// callback then saves it on the server.
        /// </summary>
        public void initUser(string userId, string email, string birthday, string name, string gender, string likeGender, string wantGender, Action callback)
        {
            var user = newUser(userId, email, birthday, name, gender, likeGender, wantGender);
            user.saveLocally();
            use(user, userId);
            callback?.Invoke();
        }

        /// <summary>
        /// A new user from the Facebook form, with the Facebook picture, voting the other gender; saved
        /// on the server and in the cache, made the current user, then ready runs.
        /// </summary>
        public void CreateUserFromFb(string name, DateTime birthday, string email, string picture, string gender, Action ready)
        {
            var other = gender == "M" ? "F" : "M";
            var user = newUser(FirebaseServices.GetUserId(), email, RoutineManager.dateFormat(birthday), name, gender, other, other);
            user.ImageURL = picture;
            FirebaseServices.saveUser(user);
            user.saveLocally();
            use(user, user.AuthID);
            ready?.Invoke();
        }

        static UserObject newUser(string userId, string email, string birthday, string name, string gender, string likeGender, string wantGender)
        {
            return new UserObject
            {
                AuthID = userId,
                Email = email,
                Birthday = birthday,
                Name = name,
                Gender = gender,
                PreferGender = likeGender,
                VoteGender = wantGender,
                Credits = "1000",
                Points = "0",
                Level = "1",
                Bio = "",
                ImageURL = "",
                NotificationsEnabled = "false",
                ChatBadge = "false",
                RegTimestamp = RoutineManager.UnixTimeStamp()
            };
        }

        /// <summary>
        /// Makes user the current one for account id and loads what belongs to it: the lists and the
        /// voting queue.
        /// </summary>
        static void use(UserObject user, string id)
        {
            loadedId = id;
            _user = user;
            if (id != null)
            {
                ListsManager.Instance.DownloadAll();
                VotingPageDataManager.Instance.LoadUsersOfGender();
            }
        }
    }
}
