/*
 * Shows a ranked list of up to ten users of one gender, chosen with two image toggles, with
 * buttons on each row to send a point or open a chat. The constructor and the toggle handlers set
 * `mode` and call `loadData`, which asks the Firebase service for a ranking table mapping place to
 * auth id. `downloadUsersData` turns each entry into a `UserObject` in `listuser`, and
 * `displayusers` sorts that list by place and fills ten fixed slots of XAML controls. The click
 * handlers then read `listuser` by position or read a button's `ClassId`, so they rely on the last
 * loaded ranking and the current `mode`.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Threading.Tasks;
using FFImageLoading.Forms;
using BrataTec.Helpers;
using BrataTec.Models;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace BrataTec
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class TopTenPage : ContentPage
    {
        /// <summary>
        /// Resolved once from the DependencyService in the constructor; every load, point, chat
        /// animation and property read goes through it.
        /// </summary>
        private IFirebaseServices _firebaseService;
        /// <summary>
        /// One entry per ranked user, holding its place and user object. It is cleared and refilled
        /// on each load and sorted by place before display, and the handlers index it by position.
        /// </summary>
        private List<ToptenObject> listuser;
        /// <summary>
        /// Collects the same user objects as `listuser`, but in the ranking table's enumeration
        /// order and without a place.
        /// </summary>
        private List<UserObject> listuserobj;
        /// <summary>
        /// Latest ranking table from `getTopTen`, with keys that `Convert.ToInt32` parses as places
        /// and values whose `ToString` gives auth ids.
        /// </summary>
        private Hashtable toplist;
        /// <summary>
        /// Starts as the signed-in user's id, but `downloadUsersData` overwrites it with each
        /// ranked auth id in turn.
        /// </summary>
        private string userId;
        private View congratulationView;
        /// <summary>
        /// Gender code of the ranking on screen, "F" or "M"; it is sent to `getTopTen`, `sendPoint`
        /// and the metadata path, and compared with the signed-in user's gender.
        /// </summary>
        private string mode;

        /// <summary>
        /// Nothing loads unless a user is signed in, and then the opposite gender's ranking is the
        /// default.
        /// </summary>
        public TopTenPage()
        {
            _firebaseService = DependencyService.Get<IFirebaseServices>();
            InitializeComponent();

            // Read before any load, so the field holds the signed-in id until `downloadUsersData`
            // replaces it.
            userId = _firebaseService.GetUserId();
            listuser = new List<ToptenObject>();
            listuserobj = new List<UserObject>();

            if (CurrentUser.IsUserSigned())
            {
                // A woman sees the male ranking first, so `mode` becomes "M" and the male icon
                // gets the red image.
                if (CurrentUser.User.getGender == "F")
                {
                    mode = "M";
                    Female.Source = ImageSource.FromResource("BrataTec.Images.woman.png", sourceAssembly: null);
                    Male.Source = ImageSource.FromResource("BrataTec.Images.MaleRed.png", sourceAssembly: null);
                }

                // If the gender is neither "F" nor "M", neither branch runs, `mode` stays null,
                // and `loadData` still runs with that null mode.
                if (CurrentUser.User.getGender == "M")
                {
                    mode = "F";
                    Female.Source = ImageSource.FromResource("BrataTec.Images.FemaleRed.png", sourceAssembly: null);
                    Male.Source = ImageSource.FromResource("BrataTec.Images.male.png", sourceAssembly: null);
                }
                loadData();
            }
        }

        /// <summary>
        /// Shows the female ranking; tapping the toggle that is already selected does nothing, so
        /// no second load is started.
        /// </summary>
        private void Handle_Clicked_Women(object sender, EventArgs e)
        {
            if (mode != "F")
            {
                mode = "F";
                Female.Source = ImageSource.FromResource("BrataTec.Images.FemaleRed.png", sourceAssembly: null);
                Male.Source = ImageSource.FromResource("BrataTec.Images.male.png", sourceAssembly: null);
                loadData();
            }
        }

        /// <summary>
        /// Mirror of the women handler for "M"; the icons are swapped before `mode` changes, which
        /// makes no difference since both run on the UI thread.
        /// </summary>
        private void Handle_Clicked_Men(object sender, EventArgs e)
        {
            if (mode != "M")
            {
                Female.Source = ImageSource.FromResource("BrataTec.Images.woman.png", sourceAssembly: null);
                Male.Source = ImageSource.FromResource("BrataTec.Images.MaleRed.png", sourceAssembly: null);
                mode = "M";
                loadData();
            }
        }

        /// <summary>
        /// Loads only when `RoutineManager` reports a logged-in user who can vote; otherwise the
        /// slots keep what they showed before.
        /// </summary>
        private void loadData()
        {
            if (RoutineManager.Instance.ifLoggedInAndCanVote())
            {
                // After a 350 ms delay on a worker thread, the request is posted back to the main
                // thread, so the service call and its callback start from the UI thread.
                Task.Run(async () =>
                {
                    await Task.Delay(350);
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        _firebaseService.getTopTen(mode, delegate (Hashtable list)
                        {
                            // The grid is made visible before user data is fetched, so it can show
                            // old slot contents briefly; an empty ranking hides it.
                            toplist = list;
                            maingrid.IsVisible = list.Count > 0;
                            downloadUsersData(toplist);
                        });
                    });
                });
            }
        }

        /// <summary>
        /// Recolours the navigation bar of the app's main page each time this page appears; other
        /// pages may set their own colours later.
        /// </summary>
        protected override void OnAppearing()
        {
            base.OnAppearing();
            Application.Current.MainPage.SetValue(NavigationPage.BarBackgroundColorProperty, Color.FromHex("#EB5757"));
            Application.Current.MainPage.SetValue(NavigationPage.BarTextColorProperty, Color.White);
        }

        /// <summary>
        /// Clears both lists and then fills them from the ranking, so rows from an earlier mode
        /// don't stay behind. If the table is empty the loop never runs, `displayusers` isn't
        /// called and the activity indicator stays as it was.
        /// </summary>
        private void downloadUsersData(Hashtable list)
        {
            listuser.Clear();
            listuserobj.Clear();
            foreach (string key in list.Keys)
            {
                // The value is the ranked user's auth id; it is written to the `userId` field, not
                // to a local.
                userId = list[key].ToString();
                UserObject userobj = UserObject.GetUserObjectByAuthId(userId);
                // The key is the place as text, for example "3" gives place 3. A key that isn't an
                // integer makes `Convert.ToInt32` throw here.
                int place = Convert.ToInt32(key);
                listuser.Add(new ToptenObject(place, userobj));
                listuserobj.Add(userobj);
                // `listuser` grows by one per key, so the counts match only on the last key. For a
                // table of 10 entries, display happens once, after the tenth user is added.
                if (list.Count == listuser.Count)
                {
                    // Posted to the main thread because these calls update controls and the loop
                    // may not be running on it.
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        displayusers(listuser);
                        AI.IsRunning = false;
                        AI.IsVisible = false;
                    });
                }
            }
        }

        /// <summary>
        /// Uses the auth id that `displayusers` stored in this button's `ClassId`, so it stays
        /// right for whichever row the button is in. The button is disabled before the send so a
        /// second tap can't send again.
        /// </summary>
        private void giftbutton_Clicked(object sender, EventArgs e)
        {
            (sender as AnimatedImage).IsEnabled = false;

            string userID = (sender as AnimatedImage).ClassId; ;

            Task.Run(async () =>
            {
                // The send is awaited off the UI thread, and the animation starts on the main
                // thread only after it finishes; `sender` is captured by the closures.
                await _firebaseService.sendPoint(userID, this.mode);

                Device.BeginInvokeOnMainThread(() =>
                {
                    _firebaseService.GetChatsAnimations().Animate(sender as View);
                });
            });
        }

        /// <summary>
        /// Reads the user at index 1 of the sorted `listuser`, which is the second place, together
        /// with the current `mode`. Indexing throws if the ranking holds fewer entries.
        /// </summary>
        private void giftbutton1_Clicked(object sender, EventArgs e)
        {
            string userID = listuser[1].User.AuthID;
            (sender as AnimatedImage).IsEnabled = false;

            Task.Run(async () =>
            {
                await _firebaseService.sendPoint(userID, mode);

                Device.BeginInvokeOnMainThread(() =>
                {

                    _firebaseService.GetChatsAnimations().Animate(sender as View);
                });
            });
        }

        /// <summary>
        /// Same as the handler above, but for index 2 of the sorted list.
        /// </summary>
        private void giftbutton2_Clicked(object sender, EventArgs e)
        {
            string userID = listuser[2].User.AuthID;
            (sender as AnimatedImage).IsEnabled = false;

            Task.Run(async () =>
            {
                await _firebaseService.sendPoint(userID, mode);

                Device.BeginInvokeOnMainThread(() =>
                {
                    _firebaseService.GetChatsAnimations().Animate(sender as View);
                });
            });
        }

        /// <summary>
        /// Same pattern for index 3.
        /// </summary>
        private void giftbutton3_Clicked(object sender, EventArgs e)
        {
            string userID = listuser[3].User.AuthID;
            (sender as AnimatedImage).IsEnabled = false;

            Task.Run(async () =>
            {
                await _firebaseService.sendPoint(userID, mode);

                Device.BeginInvokeOnMainThread(() =>
                {
                    _firebaseService.GetChatsAnimations().Animate(sender as View);
                });
            });
        }

        /// <summary>
        /// Same pattern for index 4.
        /// </summary>
        private void giftbutton4_Clicked(object sender, EventArgs e)
        {
            string userID = listuser[4].User.AuthID;
            (sender as AnimatedImage).IsEnabled = false;

            Task.Run(async () =>
            {
                await _firebaseService.sendPoint(userID, mode);

                Device.BeginInvokeOnMainThread(() =>
                {
                    _firebaseService.GetChatsAnimations().Animate(sender as View);
                });
            });
        }

        /// <summary>
        /// Same pattern for index 5.
        /// </summary>
        private void giftbutton5_Clicked(object sender, EventArgs e)
        {
            string userID = listuser[5].User.AuthID;
            (sender as AnimatedImage).IsEnabled = false;

            Task.Run(async () =>
            {
                await _firebaseService.sendPoint(userID, mode);

                Device.BeginInvokeOnMainThread(() =>
                {
                    _firebaseService.GetChatsAnimations().Animate(sender as View);
                });
            });
        }

        /// <summary>
        /// Same pattern for index 6.
        /// </summary>
        private void giftbutton6_Clicked(object sender, EventArgs e)
        {
            string userID = listuser[6].User.AuthID;
            (sender as AnimatedImage).IsEnabled = false;

            Task.Run(async () =>
            {
                await _firebaseService.sendPoint(userID, mode);

                Device.BeginInvokeOnMainThread(() =>
                {
                    _firebaseService.GetChatsAnimations().Animate(sender as View);
                });
            });
        }

        /// <summary>
        /// Same pattern for index 7.
        /// </summary>
        private void giftbutton7_Clicked(object sender, EventArgs e)
        {
            string userID = listuser[7].User.AuthID;
            (sender as AnimatedImage).IsEnabled = false;

            Task.Run(async () =>
            {
                await _firebaseService.sendPoint(userID, mode);

                Device.BeginInvokeOnMainThread(() =>
                {
                    _firebaseService.GetChatsAnimations().Animate(sender as View);
                });
            });
        }

        /// <summary>
        /// Same pattern for index 8.
        /// </summary>
        private void giftbutton8_Clicked(object sender, EventArgs e)
        {
            string userID = listuser[8].User.AuthID;
            (sender as AnimatedImage).IsEnabled = false;

            Task.Run(async () =>
            {
                await _firebaseService.sendPoint(userID, mode);

                Device.BeginInvokeOnMainThread(() =>
                {
                    _firebaseService.GetChatsAnimations().Animate(sender as View);
                });
            });
        }

        /// <summary>
        /// Same pattern for index 9, the last index of a ten-entry list.
        /// </summary>
        private void giftbutton9_Clicked(object sender, EventArgs e)
        {
            string userID = listuser[9].User.AuthID;
            (sender as AnimatedImage).IsEnabled = false;

            Task.Run(async () =>
            {
                await _firebaseService.sendPoint(userID, mode);

                Device.BeginInvokeOnMainThread(() =>
                {
                    _firebaseService.GetChatsAnimations().Animate(sender as View);
                });
            });
        }

        /// <summary>
        /// Chat handlers 1 to 10 map to indices 0 to 9 of the sorted `listuser` and pass the
        /// matching chat button to `chatbutton`.
        /// </summary>
        private void chatbutton1(object sender, EventArgs e)
        {
            string userId = listuser[0].User.AuthID;
            UserObject obj = listuser[0].User;

            chatbutton(userId, chatButton1, obj);
        }

        private void chatbutton2(object sender, EventArgs e)
        {
            string userId = listuser[1].User.AuthID;
            UserObject obj = listuser[1].User;

            chatbutton(userId, chatButton2, obj);
        }

        private void chatbutton3(object sender, EventArgs e)
        {
            string userId = listuser[2].User.AuthID;
            UserObject obj = listuser[2].User;

            chatbutton(userId, chatButton3, obj);
        }

        private void chatbutton4(object sender, EventArgs e)
        {
            string userId = listuser[3].User.AuthID;
            UserObject obj = listuser[3].User;

            chatbutton(userId, chatButton4, obj);
        }

        private void chatbutton5(object sender, EventArgs e)
        {
            string userId = listuser[4].User.AuthID;
            UserObject obj = listuser[4].User;

            chatbutton(userId, chatButton5, obj);
        }

        private void chatbutton6(object sender, EventArgs e)
        {
            string userId = listuser[5].User.AuthID;
            UserObject obj = listuser[5].User;

            chatbutton(userId, chatButton6, obj);
        }

        private void chatbutton7(object sender, EventArgs e)
        {
            string userId = listuser[6].User.AuthID;
            UserObject obj = listuser[6].User;

            chatbutton(userId, chatButton7, obj);
        }

        private void chatbutton8(object sender, EventArgs e)
        {
            string userId = listuser[7].User.AuthID;
            UserObject obj = listuser[7].User;

            chatbutton(userId, chatButton8, obj);
        }

        private void chatbutton9(object sender, EventArgs e)
        {
            string userId = listuser[8].User.AuthID;
            UserObject obj = listuser[8].User;

            chatbutton(userId, chatButton9, obj);
        }

        private void chatbutton10(object sender, EventArgs e)
        {
            string userId = listuser[9].User.AuthID;
            UserObject obj = listuser[9].User;

            chatbutton(userId, chatButton10, obj);
        }

        /// <summary>
        /// Disables the button while it works. If a chat was already bought in either direction, it
        /// opens the chat and re-enables the button in the callback. Otherwise, after 350 ms, it
        /// writes the server timestamp into both bought-chat lists, re-enables the button and shows
        /// a message, so the next tap on this user takes the first branch.
        /// </summary>
        private void chatbutton(string userID, AnimatedImage chatButton, UserObject obj)
        {
            chatButton.IsEnabled = false;

            if (ListsManager.Instance.WhoIBoughtChatList.ContainsKey(userID) || ListsManager.Instance.WhoBoughtMeChatList.ContainsKey(userID))
            {
                Chat.StartMeChatWith(obj, () => {
                    chatButton.IsEnabled = true;
                });
            }
            else
            {
                Task.Run(async () => {
                    await Task.Delay(350);

                    Device.BeginInvokeOnMainThread(() => {
                        chatButton.IsEnabled = true;
                        // Both lists get entries for this user, which is what the `ContainsKey`
                        // check above looks for.
                        ListsManager.Instance.WhoIBoughtChatList[userID] = ServerDateTimeManager.Instance.GetCurrentTimeStamp().ToString();
                        ListsManager.Instance.WhoBoughtMeChatList[userID] = ServerDateTimeManager.Instance.GetCurrentTimeStamp().ToString();
                        CommonUIManager.Instance.ShowWarningWithMessageInWindowStack(BoughtMessage.TITLE_HEADER, BoughtMessage.MESSAGE2, "Ok", null);
                    });
                });
            }
        }


        /// <summary>
        /// Clears the cached field if one is set, and returns a newly built label on every call.
        /// </summary>
        private View getCongratulationView()
        {
            if (congratulationView != null)
            {
                congratulationView = null;
            }

            return new Label()
            {
                Text = "WOW! IT'S YOU!",
                HorizontalOptions = LayoutOptions.StartAndExpand,
                TextColor = Color.FromHex("#000000")
            };
        }

        /// <summary>
        /// Reads one value under the top-ten metadata path for the current mode and this auth id,
        /// and puts it in front of the label text with a hyphen. Each call adds another prefix, for
        /// example "5-5-Anna" after two calls on "Anna".
        /// </summary>
        private void addDebugInfoInLabel(Label label, string authId)
        {
            _firebaseService.readAnySingleProperty("/metatop10/" + mode + "/" + authId, delegate (string value)
            {
                label.Text = value + "-" + label.Text;
            });
        }

        /// <summary>
        /// Puts the ranking into the ten fixed slots. The incoming list is `listuser` itself, so
        /// the in-place sort below also orders `l`.
        /// </summary>
        private void displayusers(List<ToptenObject> l)
        {
            // Sorted by place because the table's keys come out in no set order. For example,
            // places 3, 1, 2 become 1, 2, 3, so slot i shows the (i+1)th place.
            listuser.Sort(delegate (ToptenObject x, ToptenObject y)
            {
                return x.place.CompareTo(y.place);
            });

            // Each array below holds one control per slot in screen order. More than ten entries
            // would run past the end. With fewer entries the extra slots are hidden, so no old row
            // shows and no tap reaches a slot past the list.
            CachedImage[] images =
                {
                     userPicture,
                     userPicture2,
                     userPicture3,
                     userPicture4,
                     userPicture5,
                     userPicture6,
                     userPicture7,
                     userPicture8,
                     userPicture9,
                     userPicture10,
                };

            Label[] nameLabels =
                {
                    name1,
                    name2,
                    name3,
                    name4,
                    name5,
                    name6,
                    name7,
                    name8,
                    name9,
                    name10
                };


            Label[] ageLabels =
                {
                    age1,
                    age2,
                    age3,
                    age4,
                    age5,
                    age6,
                    age7,
                    age8,
                    age9,
                    age10
                };

            AnimatedImage[] chatButtons =
                {
                    chatButton1,
                    chatButton2,
                    chatButton3,
                    chatButton4,
                    chatButton5,
                    chatButton6,
                    chatButton7,
                    chatButton8,
                    chatButton9,
                    chatButton10
                };

            CachedImage[] animationImages =
                {
                    animationImage1,
                    animationImage2,
                    animationImage3,
                    animationImage4,
                    animationImage5,
                    animationImage6,
                    animationImage7,
                    animationImage8,
                    animationImage9,
                    animationImage10
                };

            AnimatedImage[] giftButtons =
                {
                    giftButton1,
                    giftButton2,
                    giftButton3,
                    giftButton4,
                    giftButton5,
                    giftButton6,
                    giftButton7,
                    giftButton8,
                    giftButton9,
                    giftButton10
                };

            Frame[] onlineIndicators =
                {
                    availabilitys,
                    availability2,
                    availability3,
                    availability4,
                    availability5,
                    availability6,
                    availability7,
                    availability8,
                    availability9,
                    availability10
                };

            // Uses the image's grandparent as the slot's row. For a list of 7, rows 0 to 6 are
            // shown and rows 7 to 9 are hidden.
            for (int i = 0; i < images.Length; i++)
            {
                ((View)images[i].Parent.Parent).IsVisible = i < l.Count;
            }

            for(int i =0; i < l.Count; i++)
            {
                images[i].Source = l[i].User.getImageURL;
                nameLabels[i].Text = l[i].User.Name;
                // The age text begins with a comma so it reads after the name label, as in ", 25".
                ageLabels[i].Text = ", " + l[i].User.GetAge();
                // Stores the row's auth id so `giftbutton_Clicked` can find its target without
                // indexing `listuser`.
                giftButtons[i].ClassId = l[i].User.AuthID;

                // A row counts as the viewer's own only when the auth id matches and the ranking
                // on screen is the viewer's gender. The chat and gift buttons are then hidden and
                // disabled, and the animation image is shown.
                if (CurrentUser.User.AuthID.Equals(l[i].User.getUserId) && mode.Equals(CurrentUser.User.getGender))
                {
                    chatButtons[i].IsEnabled = false;
                    giftButtons[i].IsEnabled = false;

                    chatButtons[i].IsVisible = false;
                    giftButtons[i].IsVisible = false;
                    animationImages[i].IsVisible = true;
                }
                else
                {
                    // Every other row has its buttons enabled and shown again, which undoes an
                    // own-row state left in this slot by an earlier load.
                    chatButtons[i].IsEnabled = true;
                    giftButtons[i].IsEnabled = true;

                    chatButtons[i].IsVisible = true;
                    giftButtons[i].IsVisible = true;
                    animationImages[i].IsVisible = false;
                }

                // The colour comes from `OnlineManager` for this auth id and is read once per
                // display, so it doesn't change until the next load.
                onlineIndicators[i].BackgroundColor = OnlineManager.Instance.GetUserOnlineColor(l[i].User.AuthID);
            }
        }

        protected override bool OnBackButtonPressed()
        {
            return base.OnBackButtonPressed();
        }

        /// <summary>
        /// Disables the tapped button for 650 ms and then re-enables it on the main thread, so
        /// quick repeated taps are ignored.
        /// </summary>
        private void TapGestureRecognizer_Tapped(object sender, EventArgs e)
        {
            (sender as AnimatedButton).IsEnabled = false;

            Task.Run(async () =>
            {
                await Task.Delay(650);

                Device.BeginInvokeOnMainThread(() => { (sender as AnimatedButton).IsEnabled = true; });
            });
        }
    }
}
