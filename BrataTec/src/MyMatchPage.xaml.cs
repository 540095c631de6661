/*
 * Shows the current user's perfect-match list. The constructor starts a background load that
 * downloads the perfect list, then the who-I-voted-perfect list, and only then builds one
 * BindObject per user key. The built entries are sorted newest first and handed to MatchesView,
 * whose refresh callback downloads the perfect list again and rebuilds. A user who voted perfect
 * and was voted perfect in return is unlocked for chat and gets a BoughtChat vote saved. The
 * ListsManager singleton's hashtables are the shared state read on each pass.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using BrataTec.Helpers;
using BrataTec.Models;
using BrataTec.Views;
using static BrataTec.Views.PerfectView;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace BrataTec
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MyMatchPage : ContentPage
    {
        private IFirebaseServices _firebaseService;
        private Random random = new Random();
        /// <summary>
        /// Reused on every pass; downloadUsersData clears it before adding, so a refresh replaces
        /// entries rather than appending to them.
        /// </summary>
        private List<BindObject> listuser;

        private Hashtable list = new Hashtable();
        public Hashtable List { get => list; }

        public MyMatchPage(Hashtable list)
        {
            this.list = list;
            _firebaseService = DependencyService.Get<IFirebaseServices>();
            InitializeComponent();
            listuser = new List<BindObject>();
            // Started before loadTheData so the bought-chat table is requested before
            // downloadUsersData checks it for mutual matches.
            ListsManager.Instance.DownloadBoughtChatList(null);

            loadTheData();
        }

        /// <summary>
        /// The list parameter hides the field of the same name; only the argument's keys are read
        /// here.
        /// </summary>
        public void downloadUsersData(Hashtable list, bool callDisplay = true)
        {
            Hashtable PerfectHashtable = ListsManager.Instance.WhoVotedMePerfectList;
            Hashtable WhoIVotedPerfect = ListsManager.Instance.WhoIVotedPerfectList;
            Hashtable WhoIBoughtHash = ListsManager.Instance.WhoIBoughtList;
            Hashtable WhoIBoughtChat = ListsManager.Instance.WhoIBoughtChatList;
            Hashtable WhoBoughtMeChat = ListsManager.Instance.WhoBoughtMeChatList;
            var i = 0;
            listuser.Clear();

            // On an empty list the spinner stops and the empty message shows, and
            // displayPerfectlist is not called.
            if (list.Count < 1)
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    AI.IsRunning = false;
                    AI.IsVisible = false;
                    emtyListMessage.IsVisible = true;
                });
                return;
            }

            foreach (var key in list.Keys)
            {
                var userData = UserObject.GetUserObjectByAuthId((string)key);
                try
                {
                    // Counted before the null check, so keys with no user object still count
                    // toward the completion check below.
                    i++;
                    if (userData != null)
                    {
                        // True for users absent from the bought table; the mutual-vote branch
                        // below can set it true regardless.
                        bool ItIsPerfectMatch = WhoIBoughtHash.ContainsKey(userData.AuthID) == false;

                        bool CanHaveChat = false;
                        bool HaveToCover = false;
                        bool HasBeenBought = false;
                        BindObject tempBinObj = new BindObject(userData, ItIsPerfectMatch, CanHaveChat, HaveToCover, HasBeenBought);

                        if (WhoIBoughtHash.ContainsKey(userData.AuthID))
                        {
                            tempBinObj.enablePictureViewer = true;
                            tempBinObj.unixtime = Convert.ToInt64(WhoIBoughtHash[userData.AuthID].ToString());
                        }

                        if (PerfectHashtable.ContainsKey(userData.AuthID))
                        {
                            // This overrides any bought time set just above, so a voted-me time
                            // wins for sorting.
                            tempBinObj.unixtime = Convert.ToInt64(PerfectHashtable[userData.AuthID].ToString());
                        }

                        if (PerfectHashtable.ContainsKey(userData.AuthID) && WhoIVotedPerfect.ContainsKey(userData.AuthID))
                        {
                            tempBinObj.ItIsPerfectMatch = true;
                            tempBinObj.CanHaveChat = true;
                            tempBinObj.HaveToCover = false;
                            tempBinObj.enablePictureViewer = true;

                            var votedMeTime = Convert.ToInt64(PerfectHashtable[userData.AuthID].ToString());
                            var iVotedTime = Convert.ToInt64(WhoIVotedPerfect[userData.AuthID].ToString());
                            // The later of the two vote times is kept; for example, voted-me 1700
                            // and I-voted 1800 give 1800.
                            tempBinObj.unixtime = votedMeTime > iVotedTime ? votedMeTime : iVotedTime;

                            // The vote is saved unless both chat tables already hold the user, and
                            // the local table is updated at once so later checks see it before a
                            // reload.
                            if (!(WhoIBoughtChat.ContainsKey(userData.AuthID) && WhoBoughtMeChat.ContainsKey(userData.AuthID)))
                            {
                                _firebaseService.saveVote(new VoteObject(Constant.BoughtChat, userData.AuthID, CurrentUser.User.AuthID));
                                WhoIBoughtChat[userData.AuthID] = RoutineManager.UnixTimeStamp();
                            }
                        }
                        listuser.Add(tempBinObj);
                    }

                    // Runs display only after the last key is processed, so the list is shown once
                    // per pass.
                    if (i >= list.Count)
                    {
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            displayPerfectlist();
                            AI.IsRunning = false;
                            AI.IsVisible = false;
                        });
                    }
                }
                catch (Exception)
                {
                }
            }
        }

        private void displayPerfectlist()
        {
            // Sorts newest first by comparing y to x; idx then reflects this sorted position.
            listuser.Sort((x, y) => y.unixtime.CompareTo(x.unixtime));

            for (var i = 0; i < listuser.Count; i++)
            {
                listuser[i].idx = i;
            }

            MatchesView.setTheList(listuser, () =>
            {
                // The refresh reuses the who-I-voted table already loaded rather than downloading
                // it again.
                ListsManager.Instance.DownloadPerfectList((list) =>
                {
                    downloadUsersData(list, false);
                });
            });
        }

        private void loadTheData()
        {
            Task.Run(async () =>
            {
                // Runs off the UI thread after a short delay; the results reach the UI through
                // BeginInvokeOnMainThread in downloadUsersData.
                await Task.Delay(150);

                ListsManager.Instance.DownloadPerfectList((list) =>
                {
                    ListsManager.Instance.DownloadWhoIVotedPerfectList((obj) =>
                    {
                        downloadUsersData(list, true);
                    });
                });

            });
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            Application.Current.MainPage.SetValue(NavigationPage.BarBackgroundColorProperty, Color.FromHex("#EB5757"));
            Application.Current.MainPage.SetValue(NavigationPage.BarTextColorProperty, Color.White);
            // Refreshes both bought tables on each appearance so the next build of the list reads
            // current purchases.
            ListsManager.Instance.DownloadBoughtList(null);
            ListsManager.Instance.DownloadBoughtChatList(null);
        }

        public void setUserPurchase(string purchaseId)
        {
            // The timestamp is UTC seconds since the Unix epoch, stored as a string.
            UserPrirchasesObject userPrirchasesObject = new UserPrirchasesObject
            {
                Title = "Boost me purchase",
                PurchaseId = purchaseId,
                unixtime = new DateTimeOffset(DateTime.UtcNow).ToUnixTimeSeconds().ToString(),
                UserID = CurrentUser.User.AuthID
            };
            _firebaseService.saveUsersPurchases(userPrirchasesObject);

        }
    }
}
