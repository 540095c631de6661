/*
 * Shows a chat with one respondent. The constructor stores the chat, builds the XAML controls,
 * gets the Firebase service, fills the header from the respondent's user record and online status,
 * then binds a ChatPageViewModel. On each appearance the page recolors the navigation bar and
 * marks the chat seen. Tapping the list drops input focus, and tapping the photo opens a picture
 * viewer for the stored user id.
 */
using System;
using FFImageLoading.Forms;
using BrataTec.Helpers;
using BrataTec.Models;
using BrataTec.Pages;
using BrataTec.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace BrataTec 
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ChatPage : ContentPage
    {
        IFirebaseServices _firebaseService;
        Chat chat;
        string userId;

        public ChatPage(Chat chat)
        {
            // Set first, because GetChatInfo reads the respondent id from it.
            this.chat = chat;
            InitializeComponent();

            _firebaseService = DependencyService.Get<IFirebaseServices>();
            // Runs after InitializeComponent because it writes to the named controls, which that
            // call creates.
            GetChatInfo();

            BindingContext = new ChatPageViewModel(chat);
        }


        protected override void OnAppearing()
        {
            base.OnAppearing();

            Application.Current.MainPage.SetValue(NavigationPage.BarBackgroundColorProperty, Color.FromHex("#EB5757"));
            Application.Current.MainPage.SetValue(NavigationPage.BarTextColorProperty, Color.White);
            _firebaseService.SetChatSeen(chat);
        }

        public void OnListTapped(object sender, ItemTappedEventArgs e)
        {
            chatInput.UnFocusEntry();
        }

        void GetChatInfo()
        {
            string authId = chat.GetUserRespondentId;
            UserObject user = UserObject.GetUserObjectByAuthId(authId);
            userNameLabel.Text = user.Name;
            userAgeLabel.Text = ", " + user.GetAge();
            locatioNameLabel.Text = user.GeoAddress;
            ImageSource imageSource = ImageSource.FromUri(new Uri(user.getImageURL));
            userPhoto.Source = imageSource;
            // Kept so userPicture_Clicked can open this respondent's pictures.
            userId = user.getUserId;
            ActivityLabel.Text = OnlineManager.Instance.GetUserOnlineString(authId);
            availabilityIcon.BackgroundColor = OnlineManager.Instance.GetUserOnlineColor(authId);
        }


        void userPicture_Clicked(System.Object sender, System.EventArgs e)
        {
            RoutineManager.Instance.Navigate(sender, new PictureViewerPage(userId));
        }
    }
}
