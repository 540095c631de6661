/*
 * Builds a list of the gifts other users sent to the current user, newest first, from the shared
 * WhoSendMeGiftList table. The constructor copies that table's GiftObject values into glist, sorts
 * them, fills a map from gift id to embedded image resource, binds the gifts collection to
 * GiftListView and then calls getSenderInformation. That method turns each gift into a BindObject
 * on the main thread, and the bound list updates as they arrive. Tap handlers on each row read the
 * sender's id from ClassId to open the gift shop, a chat or the picture viewer.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using FFImageLoading.Forms;
using BrataTec.Helpers;
using BrataTec.Models;
using BrataTec.Pages;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using System.Threading.Tasks;

namespace BrataTec
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class GiftSectionView : ContentView
    {
        /// <summary>
        /// Bound as GiftListView's ItemsSource, so it is only changed on the main thread.
        /// </summary>
        public ObservableCollection<BindObject> gifts { get; set; } = new ObservableCollection<BindObject>();
        private IFirebaseServices _firebaseService;
        public List<GiftObject> glist;
        Hashtable hashtable = new Hashtable();
        /// <summary>
        /// Maps a gift id to an embedded resource name; ids missing here fall back to the Champagne
        /// image in getSenderInformation.
        /// </summary>
        Dictionary<string, string> images = new Dictionary<string, string>();
        public GiftSectionView()
        {
            InitializeComponent();
            _firebaseService = DependencyService.Get<IFirebaseServices>();
            glist = new List<GiftObject>();
            GiftListView.WidthRequest = 140;
            hashtable = ListsManager.Instance.WhoSendMeGiftList;

            // A null WhoSendMeGiftList (not loaded yet) shows the empty message, as an empty one does.
            emptyListMessage.IsVisible = hashtable == null || hashtable.Count < 1;
            if (hashtable != null)
            {
                foreach (GiftObject value in hashtable.Values)
                {
                    glist.Add(value);
                }
                // Compares the unixtime strings with y before x, so larger values come first:
                // "200" sorts ahead of "150". It is a culture string comparison, not a numeric
                // one.
                glist.Sort((x, y) => string.Compare(y.unixtime, x.unixtime, StringComparison.CurrentCulture));
            }

            images.Add("0.99_1n", "BrataTec.Images.nChampagne.png");
            images.Add("0.99_2n", "BrataTec.Images.nWine.png");
            images.Add("0.99_3n", "BrataTec.Images.nMargarita.png");
            images.Add("0.99_4n", "BrataTec.Images.nCoffee.png");
            images.Add("1.99_1n", "BrataTec.Images.nHeart.png");
            images.Add("1.99_2n", "BrataTec.Images.nKiss.png");
            images.Add("1.99_3n", "BrataTec.Images.nFlower.png");
            images.Add("1.99_4n", "BrataTec.Images.nChocolate.png");
            images.Add("3.99_1n", "BrataTec.Images.nRing.png");
            images.Add("3.99_2n", "BrataTec.Images.nCrown.png");
            images.Add("3.99_3n", "BrataTec.Images.Necklace.png");
            images.Add("10.000", "BrataTec.Images.p10K.png");
            images.Add("50.000", "BrataTec.Images.p50K.png");
            images.Add("100.000n", "BrataTec.Images.p100K.png");
            images.Add("300.000", "BrataTec.Images.p300K.png");
            images.Add("700.000", "BrataTec.Images.p700K.png");
            images.Add("1.000.000", "BrataTec.Images.p1M.png");
            images.Add("3.000.000", "BrataTec.Images.p3M.png");
            images.Add("10.000.000", "BrataTec.Images.p10M.png");

            // Binding happens before getSenderInformation, so rows queued by that method appear as
            // they are added.
            GiftListView.ItemsSource = gifts;
            getSenderInformation();
        }

        void giftbutton_Clicked(System.Object sender, System.EventArgs e)
        {
            (sender as AnimatedImage).IsEnabled = false;
            var userID = (sender as AnimatedImage).ClassId;
            // The push is queued after a 50 ms delay and run on the main thread. The button is
            // re-enabled only after PushAsync completes.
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

        void chatbutton_Clicked(System.Object sender, System.EventArgs e)
        {
            (sender as AnimatedImage).IsEnabled = false;
            string userId = (sender as AnimatedImage).ClassId;
            // A chat opens only with users who appear in either bought-chat list, and the button is
            // enabled again once it has opened. Otherwise the tap does nothing.
            if(ListsManager.Instance.WhoIBoughtChatList.ContainsKey(userId) || ListsManager.Instance.WhoBoughtMeChatList.ContainsKey(userId))
            {
                Models.Chat.StartMeChatWith(UserObject.GetUserObjectByAuthId(userId), () =>
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        (sender as AnimatedImage).IsEnabled = true;
                    });
                });
            }
            else
            {
                (sender as AnimatedImage).IsEnabled = true;
            }

        }

        void getSenderInformation()
        {
            // Sender lookups run on the calling thread, and only the add to the bound collection
            // is marshalled to the main thread. Rows are queued in glist's sorted order.
            foreach (var gift in glist)
            {
                var sender = gift.GiftFrom;
                var giftId = gift.GiftId;
                var t = gift.unixtime;
                var userObject = UserObject.GetUserObjectByAuthId(sender);
                Device.BeginInvokeOnMainThread(() =>
                {
                    string icon = "BrataTec.Images.Champagne.png";
                    if (images.ContainsKey(giftId))
                    {
                        icon = images[giftId];
                    }
                    gifts.Add(new BindObject(userObject, icon, t));
                });
            }
        }

        /// <summary>
        /// Row model for one gift: the sender, an image resource name and the send time in seconds.
        /// </summary>
        public class BindObject
        {
            public UserObject User { set; get; }
            public string gifticon { set; get; }
            public int unixtime;
            /// <summary>
            /// Recomputed on every read, so the text reflects the time at which the binding reads
            /// it.
            /// </summary>
            public string timeago { get { return RoutineManager.EventTimeString(unixtime); } }

            public ImageSource stickersource
            {
                get
                {
                    return ImageSource.FromResource(gifticon);
                }
            }

            /// <summary>
            /// Convert.ToInt32 turns a null string into 0 and throws FormatException on non-numeric
            /// text.
            /// </summary>
            public BindObject(UserObject obj, string icon, string unixtime)
            {
                User = obj;
                gifticon = icon;
                this.unixtime = Convert.ToInt32(unixtime);
            }

            /// <summary>
            /// Asks OnlineManager on each read, with no cached value.
            /// </summary>
            public Color ColorOfAvailability
            {
                get { return OnlineManager.Instance.GetUserOnlineColor(User.AuthID); }
            }

        }

        void userPicture_Clicked(System.Object sender, System.EventArgs e)
        {
            // Disables the whole view during the Navigate call and re-enables it as soon as that
            // call returns.
            this.IsEnabled = false;
            var id = (sender as View).ClassId;
            RoutineManager.Instance.Navigate(sender, new PictureViewerPage(id));
            this.IsEnabled = true;
        }
    }
}
