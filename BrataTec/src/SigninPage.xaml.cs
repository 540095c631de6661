/*
 * Signs a user in with email and password through the Firebase service from DependencyService, and
 * opens the terms, privacy policy, password reset and sign-up pages. A login tap shows the waiting
 * wheel and runs the sign-in off the UI thread. On success the current user is refreshed and the
 * profile page becomes the app's root. The wheel is hidden after that swap, or after the failure
 * alert closes.
 */
using System;
using System.Threading.Tasks;
using BrataTec.Models;
using Xamarin.Forms;

namespace BrataTec
{
	public partial class SigninPage : ContentPage
	{
        IFirebaseServices _firebaseService;
        public SigninPage()
        {
            _firebaseService = DependencyService.Get<IFirebaseServices>();
			InitializeComponent ();
		}

        void TapOnTermsNConditions(object sender, EventArgs e)
        {
            BrataTec.Helpers.RoutineManager.OpenUrl(Constant.TermsOfUseURL);
        }

        void TapOnPrivacyPolicy(object sender, EventArgs e)
        {
            BrataTec.Helpers.RoutineManager.OpenUrl(Constant.PrivacyPolicyURL);
        }

        void Handle_ForgotPassword_Clicked(object sender, System.EventArgs e)
        {
            Navigation.PushAsync(new ForgotPassPage());
        }

        async Task doFirebaseSignInAsync(Action action)
        {
            // A null email becomes empty and is trimmed, but the password is sent as typed. A null
            // result means success, and any other string is the message shown to the user.
            string errorMessage = await _firebaseService.SignIn((emailEntry.Text ?? string.Empty).Trim(), passEntry.Text);

            if (errorMessage == null)
            {
                ProtoUserObject protoUserObject = ProtoUserObject.GetProtoUserObjectByAuthId(_firebaseService.GetUserId());
                CurrentUser.Instance.Refresh();
                // The profile opens once the server's copy of the user is in (the cache may lack
                // the user or hold old figures).
                CurrentUser.Instance.RefreshUserData(() =>
                Device.BeginInvokeOnMainThread(() =>
                {
                    // Replacing the root page drops the sign-in page and its navigation stack, so
                    // Back cannot return here.
                    Application.Current.MainPage = new NavigationPage(new ProfilePage())
                    {
                        BarBackgroundColor = Color.FromHex("#EB5757"),
                        BarTextColor = Color.White
                    };
                    action?.Invoke();
                }));
            }
            else
            {
                // This code runs on the Task.Run thread, so the alert and the wheel changes are
                // posted to the main thread.
                Device.BeginInvokeOnMainThread(async () =>
                {
                    await DisplayAlert("Login Failed", errorMessage, "OK");
                    waitingWheel.IsRunning = false;
                    waitingWheel.IsVisible = false;
                });
            }
        }

        void Handle_Login_Clicked(object sender, System.EventArgs e)
        {
            waitingWheel.IsRunning = true;
            waitingWheel.IsVisible = true;

            // The callback hides the wheel only after a successful sign-in, because the failure
            // branch hides it itself.
            Task.Run(async () =>
            {
                await doFirebaseSignInAsync(() =>
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        waitingWheel.IsRunning = false;
                        waitingWheel.IsVisible = false;
                    });
                });
            });
        }

        void Handle_Signup_Clicked(object sender, System.EventArgs e)
        {
            Navigation.PushAsync(new LoginPage(popup : false));
        }
	}
}
