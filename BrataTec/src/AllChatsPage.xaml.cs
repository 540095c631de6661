/*
 * Code-behind for a chat list page: the constructor shows a loading indicator and binds a view
 * model, appearing hides the indicator and recolors the navigation bar, and tapping a chat pushes
 * a ChatPage for it.
 */
using BrataTec.Models;
using System;
using BrataTec.ViewModels;
using Xamarin.Forms;
using FFImageLoading.Forms;
using BrataTec.Helpers;

namespace BrataTec
{
    public partial class AllChatsPage : ContentPage
    {

        /// <summary>
        /// Static, so every instance shares it; it stops a second tap from pushing another page
        /// until the current push finishes.
        /// </summary>
        static bool canNavigate = true;

        public AllChatsPage()
        {
            InitializeComponent();
            
			AI.IsRunning = true;
			AI.IsVisible = true;
            
            // Shown when the shared chat list is null or empty, and checked only at construction.
            emtyListMessage.IsVisible = (ListsManager.Instance.MyChatList == null || ListsManager.Instance.MyChatList.Count < 1);

            // Set to a no-op while the page exists; OnDisappearing resets it to null.
            ListsManager.Instance.chatRefreshDelegate = new Action(() => { });

            var viewModel = new AllChatsPageViewModel();

            BindingContext = viewModel;

        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            ListsManager.Instance.chatRefreshDelegate = null;
        }
        protected override void OnAppearing()
        {
            base.OnAppearing();
            Application.Current.MainPage.SetValue(NavigationPage.BarBackgroundColorProperty, Color.FromHex("#EB5757"));

            Application.Current.MainPage.SetValue(NavigationPage.BarTextColorProperty, Color.White);
            

			AI.IsRunning = false;
			AI.IsVisible = false;
        }
        void Handle_ItemTapped(object sender, Xamarin.Forms.ItemTappedEventArgs e)
        {
            if (canNavigate)
            {
                // Cleared before dispatching, so taps arriving during the push are ignored.
                canNavigate = false;
                Device.BeginInvokeOnMainThread(async () =>
                {
                var chat = (Chat)e.Item;
                
                    await Navigation.PushAsync(new ChatPage(chat));

                    canNavigate = true;

                });
            }
        }
        void TapGestureRecognizer_Tapped(object sender, EventArgs e)
        {
		}
    }
}
