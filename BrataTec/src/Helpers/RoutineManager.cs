using System;
using System.Collections;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using BrataTec.Models;
using Firebase.Storage;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace BrataTec.Helpers
{
    /// <summary>
    /// Routines shared by the pages: time, links, the sign-in gate, navigation, purchases paid with
    /// credits, notifications, the picture upload and the level.
    /// </summary>
    public class RoutineManager
    {
        public static RoutineManager Instance { get; } = new RoutineManager();

        /// <summary>
        /// How birthdays are written (dateFormat) and read (UserObject.GetAge).
        /// </summary>
        internal const string BirthdayFormat = "yyyy-MM-dd";

        IFirebaseServices _firebaseService
        {
            get { return CurrentUser.FirebaseServices; }
        }

        /// <summary>
        /// Now in Unix seconds, as text.
        /// </summary>
        public static string UnixTimeStamp()
        {
            return UnixTimestamp().ToString();
        }

        /// <summary>
        /// Now in Unix seconds.
        /// </summary>
        public static long UnixTimestamp()
        {
            return DateTimeOffset.UtcNow.ToUnixTimeSeconds();
        }

        /// <summary>
        /// Local time of a Unix seconds text; DateTime.MinValue when it is not a number.
        /// </summary>
        public static DateTime UnixTimeStampToDateTime(string unixTimeStamp)
        {
            long seconds;
            return long.TryParse(unixTimeStamp, out seconds) ? DateTimeOffset.FromUnixTimeSeconds(seconds).LocalDateTime : DateTime.MinValue;
        }

        /// <summary>
        /// How long ago a Unix seconds time was, e.g. "just now", "5 minutes ago", "1 day ago".
        /// </summary>
        public static string EventTimeString(long unixTime)
        {
            var seconds = UnixTimestamp() - unixTime;
            if (seconds < 60)
            {
                return "just now";
            }
            if (seconds < 3600)
            {
                return ago(seconds / 60, "minute");
            }
            if (seconds < 86400)
            {
                return ago(seconds / 3600, "hour");
            }
            return ago(seconds / 86400, "day");
        }

        /// <summary>
        /// The same for a Unix seconds text; empty when it is not a number.
        /// </summary>
        public static string EventTimeString(string unixTime)
        {
            long seconds;
            return long.TryParse(unixTime, out seconds) ? EventTimeString(seconds) : "";
        }

        static string ago(long count, string unit)
        {
            return count + " " + unit + (count == 1 ? "" : "s") + " ago";
        }

        /// <summary>
        /// A birthday as stored in the profile.
        /// </summary>
        public static string dateFormat(DateTime date)
        {
            return date.ToString(BirthdayFormat, CultureInfo.InvariantCulture);
        }

        public static void OpenUrl(string url)
        {
            Device.OpenUri(new Uri(url));
        }

        public static void Vibrate()
        {
            Vibration.Vibrate();
        }

        /// <summary>
        /// Reports the signed-in user online now, under Users/id/LastOnline, and refreshes the other
        /// users' reports.
        /// </summary>
        public static void ImOnline()
        {
            var service = CurrentUser.FirebaseServices;
            service.saveUserProperty(service.GetUserId(), "LastOnline", UnixTimeStamp());
            OnlineManager.Instance.Refresh();
        }

        /// <summary>
        /// True for a signed-in user. Otherwise false, and an alert offers the guest to sign in.
        /// </summary>
        public bool ifLoggedIn()
        {
            if (CurrentUser.User == null)
            {
                Device.BeginInvokeOnMainThread(async () =>
                {
                    if (await Application.Current.MainPage.DisplayAlert("Sign in", "Sign in or create an account to vote, chat and send gifts", "Sign in", "Later"))
                    {
                        Application.Current.MainPage = new NavigationPage(new LoginPage());
                    }
                });
                return false;
            }
            return true;
        }

        /// <summary>
        /// True for a signed-in user with a photo. Otherwise false, and an alert offers a guest to sign
        /// in, or a user without a photo to add one.
        /// </summary>
        public bool ifLoggedInAndCanVote()
        {
            if (!ifLoggedIn())
            {
                return false;
            }
            var user = CurrentUser.User;
            if (string.IsNullOrEmpty(user.ImageURL))
            {
                Device.BeginInvokeOnMainThread(async () =>
                {
                    if (await Application.Current.MainPage.DisplayAlert("Add your photo", "You have to add your photo to vote, chat and send gifts", "Add photo", "Later"))
                    {
                        await Application.Current.MainPage.Navigation.PushAsync(new AddPhotoPage());
                    }
                });
                return false;
            }
            return true;
        }

        /// <summary>
        /// Pushes page; the tapped view stays disabled until the push is done, so a double tap pushes
        /// it once.
        /// </summary>
        public void Navigate(object sender, Page page)
        {
            var view = sender as VisualElement;
            if (view != null)
            {
                view.IsEnabled = false;
            }
            Device.BeginInvokeOnMainThread(async () =>
            {
                await Application.Current.MainPage.Navigation.PushAsync(page);
                if (view != null)
                {
                    view.IsEnabled = true;
                }
            });
        }

        /// <summary>
        /// Opens the chat with userId for 10,000 credits: takes them and stores the BoughtChat vote.
        /// Returns null on success, else the message to show.
        /// </summary>
        public string BuyChat(string userId)
        {
            return buy(userId, 10000, Constant.BoughtChat, ListsManager.Instance.WhoIBoughtChatList);
        }

        /// <summary>
        /// Uncovers a perfect voter for 1,000 credits: takes them and stores the Bought vote. False
        /// when the credits are short or the service fails.
        /// </summary>
        public bool BuyUser(string userId)
        {
            return buy(userId, 1000, Constant.Bought, ListsManager.Instance.WhoIBoughtList) == null;
        }

        /// <summary>
        /// Takes price credits and stores the mark vote for userId, which then enters list. Returns
        /// null on success, else the message to show.
        /// </summary>
        string buy(string userId, int price, string mark, Hashtable list)
        {
            var me = CurrentUser.User;
            if (me.GetCredits < price)
            {
                return "You need to have " + price + " Credits";
            }
            var error = me.addCredits(-price, _firebaseService) ?? _firebaseService.saveVote(new VoteObject(mark, userId, me.AuthID));
            if (error == null)
            {
                list[userId] = UnixTimeStamp();
            }
            return error;
        }

        public void NotifyAboutGifts(string receiverId)
        {
            var me = CurrentUser.User;
            Notify(receiverId, "CustomCustomGift", me.AuthID, "You received a gift!", me.Name + " sent you a gift.");
        }

        /// <summary>
        /// The voter stays unknown: perfect voters are covered until unlocked.
        /// </summary>
        public void NotifyAboutPerfectVote(string votedId, string gender)
        {
            Notify(votedId, "PerfectVote", null, "Perfect!", "Somebody voted your photo Perfect!");
        }

        /// <summary>
        /// Tells the partner of a perfect match about it.
        /// </summary>
        public void NotifyAboutPerfectMatch(string partnerId)
        {
            var me = CurrentUser.User;
            Notify(partnerId, "PerfectMatch", me.AuthID, "Perfect Match!", "You and " + me.Name + " voted each other Perfect!");
        }

        /// <summary>
        /// Tells the signed-in user about their perfect match with partnerId.
        /// </summary>
        public void NotifyAboutMePerfectMatch(string partnerName, string partnerId)
        {
            Notify(CurrentUser.User.AuthID, "PerfectMatch", partnerId, "Perfect Match!", "You and " + partnerName + " voted each other Perfect!");
        }

        public void NotifyAboutMessage(string receiverId, string title, string text)
        {
            Notify(receiverId, "OpenedChat", CurrentUser.User.AuthID, title, text);
        }

        /// <summary>
        /// Stores a notification of kind dataObj for its receiver under
        /// UsersNotifications/receiver/key (the key begins with the time, so keys sort by time), with
        /// its time in milliseconds, and sets the receiver's NotificationsEnabled flag.
        /// </summary>
        internal void Notify(string receiverId, string dataObj, string partnerId, string title, string message)
        {
            if (string.IsNullOrEmpty(receiverId))
            {
                return;
            }
            var time = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds().ToString();
            _firebaseService.saveUserNotification(new NotificationObject
            {
                notificationID = time + "-" + Guid.NewGuid().ToString("N").Substring(0, 6),
                title = title,
                message = message,
                dataObj = dataObj,
                userto = receiverId,
                partnerId = partnerId,
                time = time,
                wasSeen = "false"
            });
            _firebaseService.saveUserProperty(receiverId, "NotificationsEnabled", "true");
            if (receiverId == CurrentUser.User?.AuthID)
            {
                CurrentUser.User.NotificationsEnabled = "true";
            }
        }

        /// <summary>
        /// Uploads a picture of the signed-in user to storage; its address, or null when the upload
        /// fails.
        /// </summary>
        public async Task<string> UploadImageToFirebase(Stream image)
        {
            try
            {
                var reference = FirebaseStorage.Instance.Reference.Child("Users").Child(CurrentUser.User.AuthID).Child(UnixTimeStamp() + ".jpg");
                await reference.PutStreamAsync(image);
                return (await reference.GetDownloadUrlAsync()).ToString();
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// The level follows the points of the user's profile on the server: level 1, plus one for
        /// each threshold (the Key of each entry of LevelsDescriptions/gender/Face) the points have
        /// reached. Each level passed adds 10,000 credits and a ChangeLevel notification with that
        /// level's title and message. It works on the current user as read again from the server,
        /// so no read of the user still under way can put the old level back.
        /// </summary>
        public void RefreshCurrentUserLevel()
        {
            var id = _firebaseService.GetUserId();
            if (id == null)
            {
                return;
            }
            // Reading User starts the loading of the account's user before the read below.
            var loading = CurrentUser.User;
            CurrentUser.Instance.RefreshUserData(() =>
            {
                var me = CurrentUser.User;
                if (me?.AuthID != id)
                {
                    return;
                }
                _firebaseService.getLevelsDescriptions(me.Gender, "Face", (levels) =>
                {
                    var reached = levels.Where(l => l.Key <= me.GetPoints).ToList();
                    int level = 1 + reached.Count;
                    int old;
                    if (!int.TryParse(me.Level, out old))
                    {
                        old = 1;
                    }
                    if (level <= old)
                    {
                        return;
                    }
                    me.update(_firebaseService, (user) =>
                    {
                        user.Level = level.ToString();
                        user.Credits = (user.GetCredits + 10000 * (level - old)).ToString();
                    });
                    for (int passed = old + 1; passed <= level; passed++)
                    {
                        Notify(id, "ChangeLevel", id, reached[passed - 2].Title, reached[passed - 2].Message);
                    }
                });
            });
        }
    }
}
