/*
 * Shows a list of users, each with a relative time and an online color, and handles gift, chat and
 * picture taps on its rows. Callers fill the list through setTheList, and the constructor binds
 * that collection to MatchesListView. Each tap handler reads the target user ID from the tapped
 * element's ClassId. Chat opens directly when a purchase exists in either direction; otherwise it
 * costs 10000 credits after a confirmation and balance check.
 */
using FFImageLoading.Forms;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using BrataTec.Helpers;
using BrataTec.Models;
using BrataTec.Pages;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace BrataTec.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class WhoVLView : ContentView
    {
        /// <summary>
        /// Row item pairing a user with a Unix timestamp; timeago and ColorOfAvailability are
        /// computed on every read rather than stored.
        /// </summary>
        public class BindObject
        {
            public UserObject User { get; set; }
            public int unixtime;
            public string timeago
            {
                get
                {
                    return RoutineManager.EventTimeString(unixtime);
                }
            }
            public BindObject(UserObject obj, int uni)
            {
                this.User = obj;
                this.unixtime = uni;
            }
            public Color ColorOfAvailability
            {
                get
                {
                    return BrataTec.Helpers.OnlineManager.Instance.GetUserOnlineColor(this.User.AuthID);
                }
            }
        }

        /// <summary>
        /// Bound as the list view's ItemsSource, so each Add here appears in the list without
        /// rebinding.
        /// </summary>
        ObservableCollection<BindObject> list = new ObservableCollection<BindObject>();
        IFirebaseServices _firebaseService;
        public WhoVLView()
        {
            InitializeComponent();
            _firebaseService = DependencyService.Get<IFirebaseServices>();
            _firebaseService.GetUserId();
            this.MatchesListView.ItemsSource = list;
        }

        /// <summary>
        /// Appends copies of the given items without clearing first, so repeated calls accumulate
        /// rows; an exception on one item is ignored and the loop continues.
        /// </summary>
        public void setTheList(List<BindObject> matchesList)
        {
            foreach (BindObject item in matchesList)
            {
                try
                {
                    list.Add(new BindObject(item.User, item.unixtime));
                }
                catch (Exception)
                {

                }
            }
        }

        private void giftbutton_Clicked(object sender, EventArgs e)
        {
            (sender as AnimatedImage).IsEnabled = false;
            var userID = (sender as AnimatedImage).ClassId;
            // The tapped image stays disabled until the gift page push finishes, blocking repeat
            // taps; the push runs on the main thread after a 50 ms delay.
            Task.Run(async () =>
            {
                await Task.Delay(50);
                Device.BeginInvokeOnMainThread(async () =>
                {
                    await Navigation.PushAsync(new GiftsShopPage(userID));
                    (sender as AnimatedImage).IsEnabled = true;
                });

            });
        }

        private async void chatbutton_Clicked(object sender, EventArgs e)
        {
            (sender as AnimatedImage).IsEnabled = false;
            
            var userID = ((sender as AnimatedImage)).ClassId;

            // A key in either dictionary counts as an existing purchase, so nothing is charged;
            // the user is fetched through the Firebase service and the refresh indicator runs
            // until the chat callback fires.
            if (ListsManager.Instance.WhoIBoughtChatList.ContainsKey(userID) || ListsManager.Instance.WhoBoughtMeChatList.ContainsKey(userID))
            {
                 MatchesListView.BeginRefresh();
                _firebaseService.getUser(userID, (obj) =>
                {
                    Chat.StartMeChatWith(obj, () =>
                    {
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            (sender as AnimatedImage).IsEnabled = true;
                            MatchesListView.EndRefresh();
                        });
                    });
                });
            }
            else
            {
                var result = await Application.Current.MainPage.DisplayAlert("", "Open the chat with this person for 10000 credits?", "Yes", "No");
                if (result)
                {
                    // The balance is checked before BuyChat; with 9999 credits the shop page opens
                    // and the method returns with nothing bought.
                    if (CurrentUser.User.GetCredits < 10000) {
                        await Application.Current.MainPage.DisplayAlert("Sorry", "You need to have 10000 Credits", "OK");
                        _ = Application.Current.MainPage.Navigation.PushAsync(new ShopPage("10.000", 10000));
                        ((sender as AnimatedImage)).IsEnabled = true;
                        return;
                    }
                    
                    RoutineManager.Instance.BuyChat(userID);

                    MatchesListView.BeginRefresh();
                    var obj = ProtoUserObject.GetProtoUserObjectByAuthId(userID);

                    // Unlike the already-bought path, this path looks the user up locally by auth
                    // ID.
                    Chat.StartMeChatWith(UserObject.GetUserObjectByAuthId(userID), () =>
                    {
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            (sender as AnimatedImage).IsEnabled = true;
                            MatchesListView.EndRefresh();
                        });
                    });
                }
                (sender as AnimatedImage).IsEnabled = true;
            }
        }
        private void userPicture_Clicked(object sender, EventArgs e)
        {
            // Navigate is not awaited, so the view is re-enabled as soon as the call returns.
            this.IsEnabled = false;
            var userID = (sender as View).ClassId;
            BrataTec.Helpers.RoutineManager.Instance.Navigate(sender, new PictureViewerPage(userID));

            this.IsEnabled = true;
        }
    }
}
