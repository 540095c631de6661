/*
 * Shows the current user beside a matched user whose details arrive asynchronously, by id, from
 * the constructor's fetch. Chat pops this page without animation and opens a chat on the main
 * thread, using the fetched user or a lookup by id; Later pushes a voting page.
 */
using System;
using BrataTec.Helpers;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace BrataTec {
    [XamlCompilation (XamlCompilationOptions.Compile)]
    public partial class WellDonePage : ContentPage {
		private string matchUserId;
		private UserObject respondentUser;
		private IFirebaseServices _firebaseService;
		public WellDonePage(string matchUserId) {
			_firebaseService = DependencyService.Get<IFirebaseServices>();
			InitializeComponent();
			this.matchUserId = matchUserId;
			username.Text = CurrentUser.User.Name + "!";
			mypic.Source = CurrentUser.User.getImageURL;

			// Callback fills matchpic and matchname; until it runs, respondentUser stays null and
			// the chat opens with the user as the local cache holds them.
			_firebaseService.getUser(this.matchUserId, (user) => {
				respondentUser = user;
				matchpic.Source = user.getImageURL;
				matchname.Text = user.getName;
				RoutineManager.Vibrate();
			});

		}

		protected override void OnAppearing() {
			base.OnAppearing();
			// The bar colours are set on the app's main page, not on this page.
			Application.Current.MainPage.SetValue(NavigationPage.BarBackgroundColorProperty, Color.FromHex("#EB5757"));
			Application.Current.MainPage.SetValue(NavigationPage.BarTextColorProperty, Color.White);
		}

		void Chat_Clicked(object sender, EventArgs e) {
			// Blocks repeat taps; only the completion callback passed to StartMeChatWith enables
			// the button again.
			chat.IsEnabled = false;

			Navigation.PopAsync(false);
			// The pop is not awaited; the background task yields, then openchatPage marshals back
			// to the main thread.
			System.Threading.Tasks.Task.Run(async () => {
				await System.Threading.Tasks.Task.Yield();
				openchatPage();
			});
		}

		private void openchatPage() {
			Device.BeginInvokeOnMainThread(() => {
				Models.Chat.StartMeChatWith(respondentUser ?? UserObject.GetUserObjectByAuthId(matchUserId), () => {chat.IsEnabled = true;});
			});
		}

		void Later_Clicked(object sender, EventArgs e) {
			Navigation.PushAsync(new VotingPage());
		}
	}
}
