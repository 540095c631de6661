/*
 * Drives a voting screen that shows one user at a time by alternating between two View1 cards, so
 * the next user is loaded into the hidden card while the current one is on top. The page also
 * hosts the report popup and the toolbar buttons for profile, notifications, top ten and chats.
 * Opening a chat with the displayed user can cost credits; when the user is sent to the shop, the
 * pending request is kept in chatRequestUser and resumed in OnAppearing. The chat icon and spinner
 * are looked up through whichever card is current.
 */
using System;
using System.Threading.Tasks;
using BrataTec.Helpers;
using BrataTec.Models;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace BrataTec
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class VotingPage : ContentPage
    {
        /// <summary>
        /// Shared source of the current and next user to show; switchToNext advances its index
        /// before the cards swap.
        /// </summary>
        private VotingPageDataManager dataManager = VotingPageDataManager.Instance;
        private IFirebaseServices _firebaseService;
        private ListsManager lm;
        /// <summary>
        /// Only its parity matters for picking a card: an even count makes views[0] current and an
        /// odd count makes views[1] current.
        /// </summary>
        public int viewsCounter = 0;

        /// <summary>
        /// Set by ShowReportPopup and read by Report_Clicked, so the popup must be opened through
        /// ShowReportPopup before a report is sent.
        /// </summary>
        UserObject reporteduser;
        /// <summary>
        /// The two cards, filled in the constructor from view1 and view2; they swap roles on every
        /// switchToNext.
        /// </summary>
        private View1[] views = new View1[2];
        /// <summary>
        /// With viewsCounter 0 this is views[0]; after one switchToNext, viewsCounter is 1 and it
        /// becomes views[1].
        /// </summary>
        public View1 currentView
        {
            get
            {
                return views[viewsCounter % 2];

            }
        }
        /// <summary>
        /// Always the card opposite currentView: with viewsCounter 1, (1 + 1) % 2 = 0 gives
        /// views[0].
        /// </summary>
        public View1 nextView
        {
            get
            {
                return views[(1 + viewsCounter) % 2];

            }
        }
        /// <summary>
        /// Resolved through currentView on every access, so code that runs after a swap reaches the
        /// button on the newly current card.
        /// </summary>
        private AnimatedImage chatIconButton
        {
            get
            {

                return currentView.ChatIconButton;

            }
        }
        private ActivityIndicator waitingWheelChat
        {
            get
            {

                return currentView.WaitingWheelChat;

            } 
        }
        /// <summary>
        /// Exposed as a property so XAML bound to this page can read the margin too; the
        /// constructor also applies it to MainGrid.
        /// </summary>
        public Thickness TopMarginChanger {
            get {
                return App.TopMarginCorrection;

            }
        }
        public UserObject UserDisplayed;
        /// <summary>
        /// Holds the user whose chat purchase is pending; OnAppearing resumes the purchase when
        /// this is set and the balance has reached 10000 credits.
        /// </summary>
        private UserObject chatRequestUser;
        public VotingPage()
        {
            // BindingContext is set before InitializeComponent so bindings created from the XAML
            // resolve against this page right away.
            BindingContext = this;
            InitializeComponent();
            MainGrid.Margin =TopMarginChanger;
            lm = ListsManager.Instance;

            // Both cards must be assigned before currentView or nextView is used, because those
            // properties index this array.
            views[0] = view1;
            views[1]=view2;
            views[0].setParentVotingPage(this);
            views[1].setParentVotingPage(this);
            views[0].setBackgroundVotingColor(1);
            views[1].setBackgroundVotingColor(2);

            _firebaseService = DependencyService.Get<IFirebaseServices>();
            toptenbanner.IsVisible = false;
            StatusManager.Instance.Refresh();
            // If there is no current user, the null-conditional gives null, which never equals
            // "true", so the bubble stays hidden.
            notificationbubble.IsVisible = "true".Equals(CurrentUser.User?.NotificationsEnabled);
            MessageBubble.IsVisible = "true".Equals(CurrentUser.User?.ChatBadge);
            waitingWheel.IsRunning = false;
            waitingWheel.IsVisible = false;
            
            // The first user goes into views[0], which is current while viewsCounter is 0;
            // preloadNext then fills views[1] with the following user.
            currentView.setUser(dataManager.currentUser,viewsCounter);
            displayUser();
            viewsContainer.RaiseChild(currentView);
            currentView.IsVisible = true;
            preloadNext();

        }
        /// <summary>
        /// Only clears the report text; unlike Handle_Tapped, it leaves the popup open.
        /// </summary>
        void NothingHappening(System.Object sender, System.EventArgs e)
        {
            reportDescription.Text = "";
        }

        /// <summary>
        /// Steps: advance the data index, flip the parity so the preloaded card becomes current,
        /// and raise it above the other card. The card that was just shown then becomes nextView
        /// and has its image reset. The order matters, because currentView and nextView are
        /// recomputed from viewsCounter.
        /// </summary>
        public void switchToNext()
        {
            dataManager.IncrementCurrentIndex();
            viewsCounter++;
            viewsContainer.RaiseChild(currentView);
           
            nextView.resetImage();
          
            // displayUser and preloadNext read dataManager after the index moved, so the new
            // current user is recorded and the following user goes into the hidden card.
            Device.BeginInvokeOnMainThread(async () =>
            {
                displayUser();
               
                preloadNext();
               
            });
         

        }
        public void preloadNext()
        {
            // Filled with dataManager.nextUser while the card sits below the current one in
            // viewsContainer.
            nextView.setUser(dataManager.nextUser, viewsCounter);

            Device.BeginInvokeOnMainThread(() =>
            {

                nextView.IsVisible = true;
                // A zero-length translation snaps the card back to its resting position.
                nextView.TranslateTo(0, 0, 0);

            });
           
        }
        /// <summary>
        /// Closes the report popup and drops any typed text, so an abandoned report is not carried
        /// into the next one.
        /// </summary>
        void Handle_Tapped(System.Object sender, System.EventArgs e)
        {
            popupReportView.IsVisible = false;
            reportDescription.Text = "";
        }

        protected override void OnDisappearing()
        {

            base.OnDisappearing();
            // Cleared so the chat-badge callback does not reach this page while it is off screen;
            // OnAppearing installs it again.
            CurrentUser.Instance.VotingPageDeligator = null;
       
        }
        
        protected override void OnAppearing()
        {
          
            base.OnAppearing();
            // Lets CurrentUser show the message bubble on this page while it is visible.
            CurrentUser.Instance.VotingPageDeligator = () =>
            {
                
                MessageBubble.IsVisible = true;
            };
           
            NavigationPage.SetHasNavigationBar(this, false);
            
            Application.Current.MainPage.SetValue(NavigationPage.BarBackgroundColorProperty, Color.White);
            Application.Current.MainPage.SetValue(NavigationPage.BarTextColorProperty, Color.Black);
            // Resumes a chat purchase that was held back for lack of credits. With enough credits
            // it buys the chat now; otherwise it drops the request and re-enables the chat icon
            // that ChatIconClicked left disabled.
            if (chatRequestUser != null)
            {
                if (CurrentUser.User.GetCredits >= 10000)
                {
                    chatRequest(chatRequestUser);

                }
                else
                {
                    chatRequestUser = null;
                    chatIconButton.IsVisible = true;
                    chatIconButton.IsEnabled = true;
                }
            }
            
            // Checks the page-level spinner after 5 seconds, and again 10 seconds later. If it is
            // still running after about 15 seconds, the app root is replaced by a fresh
            // VotingPage.
            Task.Run(async () => {

                await Task.Delay(5000);
                if (waitingWheel.IsRunning)
                {
                    await Task.Delay(10000);
                    if (waitingWheel.IsRunning)
                    {
                        await Task.Yield();
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            Application.Current.MainPage = new NavigationPage(new VotingPage());
                        });
                    }
                   
                    
                }
            });

            
            lm.DownloadiVote();
            // A list that is null gives a null Count, which never equals 0, so the welcome alert
            // appears only when all four lists are present and empty.
            if (lm.WhoIVotedVeryGoodList?.Count == 0)
            {
                if (lm.WhoIVotedGoodList?.Count == 0)
                {
                    if (lm.WhoIVotedPerfectList?.Count == 0)
                    {
                        if (lm.WhoIVotedEverageList?.Count == 0)
                        {
                            Device.BeginInvokeOnMainThread(() =>
                            {
                                DisplayAlert("Welcome!", "Vote 50 people and earn 10.000 credits every 24 hours!", "OK");
                            });
                        
                        }
                    }
                }
            }
            
           


        }

        /// <summary>
        /// Needs a non-empty description and a reporteduser set earlier by ShowReportPopup. The
        /// report records both users' AuthIDs and the time, is sent through the Firebase service,
        /// and then the popup closes with a success alert.
        /// </summary>
        void Report_Clicked(System.Object sender, System.EventArgs e)
        {

            //You can't send the report without filling the description
            if (String.IsNullOrEmpty(reportDescription.Text))
            {
                DisplayAlert("", "You have to enter the discription", "OK");
                return;
            }
            ReportsObject reportObject = new ReportsObject();
            //add description as why to the reportObject
            reportObject.why = reportDescription.Text;
            //add getAuthID as reporterId to the reportObject
            reportObject.reporterId = CurrentUser.User.AuthID;
            //add getAuthID as reportedId to the reportObject
            reportObject.reportedId = reporteduser.AuthID;
            //add when to the reportObject
            long currentDate = new DateTimeOffset(DateTime.UtcNow).ToUnixTimeSeconds();
            // Stored as Unix seconds in decimal text, so a time 1,000 seconds after the epoch is
            // saved as "1000".
            reportObject.when = currentDate.ToString();
            //send this report to firebase database
            _firebaseService.reportedUser(reportObject);

            //close report pop up
            popupReportView.IsVisible = false;
            reportDescription.Text = "";
            DisplayAlert("Success", "Your report successfully submited", "OK");
        }

        /// <summary>
        /// The user is kept in a field because Report_Clicked runs later, from the popup's own
        /// button.
        /// </summary>
        public void ShowReportPopup(UserObject user)
        {

            popupReportView.IsVisible = true;
            //to store the reporting user in temp
            reporteduser = user;
        }


        /// <summary>
        /// Replaces the application root with the profile page instead of pushing it, so this page
        /// leaves the navigation stack.
        /// </summary>
        async void More_Clicked(System.Object sender, System.EventArgs e)
        {
            if (!RoutineManager.Instance.ifLoggedIn())
            {
                return;
            }
            // Disabled during the pulse animation so repeated taps do not start another page
            // change.
            more.IsEnabled = false;
            try
            {
                await more.ScaleTo(1.2, 10);
                await more.ScaleTo(1.0, 10);
            }
            catch (Exception err)
            {
                //do nothing
            }
            //open profile page
            Application.Current.MainPage = new NavigationPage(new ProfilePage());
            more.IsEnabled = true;
        }


        /// <summary>
        /// Clears the unread-notifications flag both locally and on the server before opening the
        /// notifications page. The button stays disabled until the push has finished.
        /// </summary>
        void Notifications_Clicked(System.Object sender, System.EventArgs e)
        {
            if (!RoutineManager.Instance.ifLoggedIn())
            {
                return;
            }
            notifications.IsEnabled = false;
            CurrentUser.User.NotificationsEnabled = "false";
            notificationbubble.IsVisible = false;
            _firebaseService.saveUserProperty(CurrentUser.User.AuthID, "NotificationsEnabled", "false");
            //to prevent double click
          
            
            Task.Run(() =>
            {
                Device.BeginInvokeOnMainThread(async () =>
                {
                    try
                    {
                        await notifications.ScaleTo(1.2, 10);
                        await notifications.ScaleTo(1.0, 10);
                    }
                    catch (Exception err)
                    {
                        //do nothing
                    }
                    //open notifications page
                    await Navigation.PushAsync(new NotificationPage());
                    //release the lock for reuse
                    notifications.IsEnabled = true;
                });
            });
           


        }
        /// <summary>
        /// The sender is disabled until TopTenPage has been pushed, and the push runs on the main
        /// thread after a 50 ms delay.
        /// </summary>
        void Topten_Clicked(object sender, EventArgs e)
        {
            //lock the button to prevent race condition
            (sender as AnimatedImage).IsEnabled = false;
            //just required to execute on new thread, no dependency
            Task.Run(async () =>
            {
                //required delayed task
                await Task.Delay(50);
                //execute the UI changes on main thread
                Device.BeginInvokeOnMainThread(async () =>
                {
                    //execute the required method
                    await Navigation.PushAsync(new TopTenPage());
                    //release the lock for reuse
                    (sender as AnimatedImage).IsEnabled = true;
                });
            });
        }
        /// <summary>
        /// Clears the chat badge locally and on the server, then opens the chats list. It uses the
        /// same disable, delay and push pattern as Topten_Clicked.
        /// </summary>
        void Allchats_Clicked(object sender, EventArgs e)
        {
            if (!RoutineManager.Instance.ifLoggedIn())
            {
                return;
            }
            //lock the button to prevent race condition
            MessageBubble.IsVisible = false;
            CurrentUser.User.ChatBadge = "false";
            _firebaseService.saveUserProperty(CurrentUser.User.AuthID, "ChatBadge", "false");
            (sender as AnimatedImage).IsEnabled = false;
            //just required to execute on new thread, no dependency
            Task.Run(async () =>
            {
                //required delayed task
                await Task.Delay(50);
                //execute the UI changes on main thread
                Device.BeginInvokeOnMainThread(async () =>
                {
                    //execute the required method
                    await Navigation.PushAsync(new AllChatsPage());
                    //release the lock for reuse
                    (sender as AnimatedImage).IsEnabled = true;
                    
                });
            });
        }
        /// <summary>
        /// Records the card's user in UserDisplayed; it must run after the index changes so the
        /// field matches the current card.
        /// </summary>
        internal void displayUser()
        {
            UserDisplayed = dataManager.currentUser;
        }

        /// <summary>
        /// Does nothing unless RoutineManager allows voting. All work runs on the main thread. If
        /// either side already bought the chat, it opens the chat without charging; otherwise it
        /// calls BuyChat, where a null result means success. Every path that ends here puts the
        /// chat icon back and stops the spinner.
        /// </summary>
        private void chatRequest(UserObject user)
        {
            
            if (RoutineManager.Instance.ifLoggedInAndCanVote())
            {
                Task.Run(() =>
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        chatRequestUser = user;
                        // Both bought-chat lists must be loaded before they are checked; otherwise
                        // the code falls through to buying the chat.
                        if (ListsManager.Instance.WhoIBoughtChatList != null && ListsManager.Instance.WhoBoughtMeChatList != null)
                        {
                            if (ListsManager.Instance.WhoIBoughtChatList.ContainsKey(user.AuthID) ||//I have bought chat between us, subscribe to it
                 ListsManager.Instance.WhoBoughtMeChatList.ContainsKey(user.AuthID))//they have bought chat between us, subscribe to it
                            {
                                try
                                {
                                    // The callback resets the pending request and the icon state
                                    // once the chat attempt finishes.
                                    Models.Chat.StartMeChatWith(user, () =>
                                    {
                                        user = null;
                                        chatRequestUser = null;
                                        chatIconButton.IsVisible = true;
                                        chatIconButton.IsEnabled = true;
                                        waitingWheelChat.IsVisible = false;
                                        waitingWheelChat.IsRunning = false;
                                    });
                                }
                                catch (Exception)
                                {
                                    // The same reset runs if starting the chat throws, so the icon
                                    // does not stay hidden behind a spinning wheel.
                                    chatRequestUser = null;
                                    chatIconButton.IsVisible = true;
                                    chatIconButton.IsEnabled = true;
                                    waitingWheelChat.IsVisible = false;
                                    waitingWheelChat.IsRunning = false;
                                }
                                return;
                            }

                        }
                        // A non-null response is a message for the user and is shown in the alert
                        // below.
                        var response = RoutineManager.Instance.BuyChat(user.AuthID);
                        if (response == null)
                        {

                            Models.Chat.StartMeChatWith(user, () =>
                            {
                                user = null;
                                chatRequestUser = null;
                                chatIconButton.IsVisible = true;
                                chatIconButton.IsEnabled = true;
                                waitingWheelChat.IsVisible = false;
                                waitingWheelChat.IsRunning = false;
                            });
                        }
                        else
                        {
                            chatIconButton.IsVisible = true;
                            chatIconButton.IsEnabled = true;
                            waitingWheelChat.IsVisible = false;
                            waitingWheelChat.IsRunning = false;
                            DisplayAlert("Sorry", response, "OK");
                        }
                    });
                });


            }
        }
        /// <summary>
        /// Shows the spinner first. An existing bought chat opens directly. Otherwise the user is
        /// asked to spend 10000 credits. Too few credits leaves chatRequestUser set and opens the
        /// shop, so OnAppearing can finish the purchase; declining clears the request.
        /// </summary>
        public async void ChatIconClicked(UserObject user)
        {
            if (RoutineManager.Instance.ifLoggedInAndCanVote())//open chat button clicked
            {
                chatRequestUser = user;
                Device.BeginInvokeOnMainThread(async () =>
                {
                    await Task.Yield();
                    chatIconButton.IsVisible = false;
                    waitingWheelChat.IsVisible = true;
                    waitingWheelChat.IsRunning = true;

                });

                
                // The lookup uses AuthID in either direction, so a chat bought by either user is
                // reused without a new charge.
                if (ListsManager.Instance.WhoIBoughtChatList != null && ListsManager.Instance.WhoBoughtMeChatList != null)
                {
                    if (ListsManager.Instance.WhoIBoughtChatList.ContainsKey(user.AuthID) ||//I have bought chat between us, subscribe to it
     ListsManager.Instance.WhoBoughtMeChatList.ContainsKey(user.AuthID))//they have bought chat between us, subscribe to it
                    {
                        Models.Chat.StartMeChatWith(user, () =>
                        {
                            chatRequestUser = null;
                            chatIconButton.IsVisible = true;
                            waitingWheelChat.IsVisible = false;
                            waitingWheelChat.IsRunning = false;
                            chatIconButton.IsEnabled = true;
                         
                        });
                       
                        return;
                    }

                }

                if (await Application.Current.MainPage.DisplayAlert("", "Open the chat with this person for 10000 credits?", "Yes", "No") && user != null)// chat buy request
                {
                    chatIconButton.IsVisible = true;
                    // The icon stays disabled until chatRequest finishes or OnAppearing re-enables
                    // it.
                    chatIconButton.IsEnabled = false;
                    if (CurrentUser.User.GetCredits < 10000)
                    {

                        // Kept set on purpose so that returning from the shop with at least 10000
                        // credits resumes this purchase in OnAppearing.
                        chatRequestUser = user;
                        await Application.Current.MainPage.DisplayAlert("Sorry", "You need to have 10000 Credits", "OK");

                        Application.Current.MainPage.Navigation.PushAsync(new ShopPage("10.000", 10000));
                        waitingWheelChat.IsVisible = false;
                        waitingWheelChat.IsRunning = false;
                        return;
                    }
                    // The balance was already checked above; chatRequest still runs its own login
                    // and vote check before buying.
                    chatRequest(user);
                }
                else
                {
                    // Declining drops the pending request, so OnAppearing will not try to buy
                    // later.
                    chatRequestUser = null;
                    Device.BeginInvokeOnMainThread(async () =>
                    {
                        await Task.Yield();
                        chatIconButton.IsVisible = true;

                        waitingWheelChat.IsVisible = false;
                        waitingWheelChat.IsRunning = false;


                    });

                }


            }
        }

    }
}
