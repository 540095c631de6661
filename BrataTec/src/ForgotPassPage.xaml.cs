/*
 * Sends a password reset email for the entered address through the Firebase service, which is
 * resolved when the page is built, then opens a confirmation page.
 */
using System;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace BrataTec
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class ForgotPassPage : ContentPage
	{
		IFirebaseServices _firebaseService;
		public ForgotPassPage ()
		{
			_firebaseService = DependencyService.Get<IFirebaseServices>();
			InitializeComponent ();
		}
		private void SendEmailButton_Clicked(object sender, EventArgs e)
		{
			_firebaseService.sendResetPasswordEmail(emailForgotEntry.Text);

			// The confirmation page is pushed right after the reset request call returns, and the
			// push is not awaited.
			Navigation.PushAsync(new ForgetPasswordConfirm());
		}
	}
}
