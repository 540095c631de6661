/*
 * Recolors the navigation bar when the page appears, and opens a VotingPage when either of two
 * frames is tapped. Each tap handler disables its frame, waits 50 ms off the UI thread, then
 * pushes the page on the main thread.
 */
using System;

using Xamarin.Forms;
using System.Threading.Tasks;

namespace BrataTec
{
    public partial class ChooseCategoryPage : ContentPage
	{
		public ChooseCategoryPage()
		{
			InitializeComponent();
		}

		protected override void OnAppearing()
        {
            base.OnAppearing();
            // The colors are set on the app's main page, not this page, so they restyle the shared
            // navigation bar.
            Application.Current.MainPage.SetValue(NavigationPage.BarBackgroundColorProperty, Color.FromHex("#EB5757"));
            Application.Current.MainPage.SetValue(NavigationPage.BarTextColorProperty, Color.White);
        }

		async void Tap_Body(object sender, EventArgs e)
		{
		}

		void Tap_Face(object sender, EventArgs e)
		{
			(sender as Frame).IsEnabled = false;
			Task.Run(async () =>
			{
				await Task.Delay(50);
				// The frame is re-enabled only after PushAsync completes, which blocks repeat taps
				// from pushing twice.
				Device.BeginInvokeOnMainThread(async () =>
				{
					await Navigation.PushAsync(new VotingPage());
					(sender as Frame).IsEnabled = true;
				});
			});
		}

		void Tap_StartVoting(object sender, EventArgs e)
		{
			(sender as Frame).IsEnabled = false;
			// Same sequence as Tap_Face.
			Task.Run(async () =>
			{
				await Task.Delay(50);
				Device.BeginInvokeOnMainThread(async () =>
				{
					await Navigation.PushAsync(new VotingPage());
					(sender as Frame).IsEnabled = true;
				});
			});
		}
	}
}
