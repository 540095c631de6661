/*
 * Runs a login screen that offers Facebook sign-in, email sign-in, guest play and sign-up.
 * Touching the Facebook button puts the page into a waiting state. The nested view model's
 * commands then handle the success, error, cancel and ready callbacks. Success authenticates the
 * token through the Firebase service and passes the outcome to OnFaceBookLoggedIn. Ready calls
 * fbReady, which waits for CurrentUser.User, authenticates again and shows either a profile form
 * or a "Continue as" view. FBLogin_Done then sends a user who already has an image URL to
 * ProfilePage, or first creates the user from the Facebook data and the chosen gender.
 */
using FFImageLoading.Forms;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows.Input;
using BrataTec.Helpers;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace BrataTec
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class LoginPage : ContentPage
    {
        /// <summary>
        /// Resolved once in the constructor and used by fbReady to authenticate the stored Facebook
        /// token.
        /// </summary>
        IFirebaseServices _firebaseService;
        /// <summary>
        /// While this is null, UserPicture returns the Facebook button's picture instead.
        /// </summary>
        string _uploadedPicture = null;

        /// <summary>
        /// Command holder used as the page's BindingContext; it routes Facebook callbacks back to
        /// the owning page.
        /// </summary>
        public class LoginViewModel
        {
            public ICommand OnFacebookLoginSuccessCmd { private set; get; }
            public ICommand OnFacebookLoginErrorCmd { private set; get; }
            public ICommand OnFacebookLoginCancelCmd { private set; get; }
            public ICommand OnFacebookLoginReadyCmd { private set; get; }

            /// <summary>
            /// Set by the success command so the ready command can pass the same token to fbReady;
            /// it stays null if ready fires before success.
            /// </summary>
            public string AuthToken;

            public LoginViewModel(LoginPage page)
            {
                // The result handed to OnFaceBookLoggedIn is an error text, where null means
                // authentication succeeded.
                OnFacebookLoginSuccessCmd = new Command<string>((authToken) =>
                {
                    var _fb = DependencyService.Get<IFirebaseServices>();
                    this.AuthToken = authToken;
                    _fb.FbAuth(authToken, (result) =>
                    {
                        page.OnFaceBookLoggedIn(result);
                    });
                });

                // The error and cancel commands both restore the default buttons before alerting,
                // so the user can retry.
                OnFacebookLoginErrorCmd = new Command<string>((err) =>
                {
                    page.switchUIonDefault();
                    DisplayAlert("Error", "Authentication failed: " + err);
                });

                OnFacebookLoginCancelCmd = new Command(() =>
                {
                    page.switchUIonDefault();
                    DisplayAlert("Cancel", "Authentication cancelled by the user.");
                });

                OnFacebookLoginReadyCmd = new Command(() =>
                {
                    page.fbReady(this.AuthToken);
                });
            }

            /// <summary>
            /// The view model is not a page, so alerts are shown through the application's current
            /// main page.
            /// </summary>
            void DisplayAlert(string title, string msg)
            {
                (Application.Current as App).MainPage.DisplayAlert(title, msg, "OK");
            }
        }

        public LoginPage(bool popup = false)
        {
            InitializeComponent();
            _firebaseService = DependencyService.Get<IFirebaseServices>();
            // The popup argument only sets whether the agreement popup starts out visible.
            popupReportView.IsVisible = popup;

            // Order matters: FBLogin_Done maps index 0 to "M" and any other index to "F".
            List<string> genders = new List<string>();
            genders.Add("I am a Man");
            genders.Add("I am a Woman");

            genderPicker.ItemsSource = genders;
            this.BindingContext = new LoginViewModel(this);
            switchUIonDefault();

            // After a 150 ms delay on a background task, the page switches to the waiting state;
            // that switch is posted to the main thread because it changes controls.
            fbLoginButton.OnTouch = () =>
            {
                Task.Run(async () =>
                {
                    await Task.Delay(150);
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        switchUIonFBLoginWait();
                    });
                });
            };
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            Application.Current.MainPage.SetValue(NavigationPage.BarBackgroundColorProperty, Color.FromHex("#EB5757"));
            Application.Current.MainPage.SetValue(NavigationPage.BarTextColorProperty, Color.White);

            // Runs on every appearance, so returning to this page ends any earlier Facebook
            // session held by the button.
            FBLogout();
        }

        void FBLogin_Done(object sender, EventArgs e)
        {
            FbLoginIndicator.IsVisible = true;
            FbLoginIndicator.IsRunning = true;


            // A non-empty image URL means the profile already exists: voting data is loaded, list
            // downloads start after a yield so they run asynchronously, and the main page is
            // replaced.
            if (!string.IsNullOrEmpty(CurrentUser.User.ImageURL))
            {
                VotingPageDataManager.Instance.LoadUsersOfGender();
                Task.Run(async () =>
                {
                    await Task.Yield();
                    ListsManager.Instance.DownloadAll();
                });
                Device.BeginInvokeOnMainThread(() =>
                {
                    FbLoginIndicator.IsVisible = true;
                    FbLoginIndicator.IsRunning = true;

                    Application.Current.MainPage = new NavigationPage(new ProfilePage())
                    {
                        BarBackgroundColor = Color.FromHex("#EB5757"),
                        BarTextColor = Color.White
                    };
                });
            }
            else
            {
                // SelectedIndex is -1 when no gender is chosen, so the user cannot be created
                // until one is picked.
                if (genderPicker.SelectedIndex < 0)
                {
                    DisplayAlert("Error", "Please, select gender and check that the birthday field is allright", "OK");
                    return;
                }
                // A null sender skips user creation entirely.
                if (sender != null)
                {
                    // The callback loads the users of the chosen gender, then replaces the main
                    // page on the UI thread, since it may run off that thread.
                    CurrentUser.Instance.CreateUserFromFb(nameEntry.Text, birthdayPicker.Date, fbLoginButton.UserEmail, UserPicture, genderPicker.SelectedIndex == 0 ? "M" : "F", () =>
                    {
                        VotingPageDataManager.Instance.LoadUsersOfGender();
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            Application.Current.MainPage = new NavigationPage(new ProfilePage())
                            {
                                BarBackgroundColor = Color.FromHex("#EB5757"),
                                BarTextColor = Color.White
                            };
                        });
                    });

                    uploadThePicture();
                }
            }
        }

        void Handle_loginWithEmail_Clicked(object sender, EventArgs e)
        {
            // Navigation is ignored while the indicator is visible, that is, during a Facebook
            // wait.
            if(!FbLoginIndicator.IsVisible)
                Navigation.PushAsync(new SigninPage());
        }

        void Handle_playAsGuest_Clicked(object sender, EventArgs e)
        {
            if (!FbLoginIndicator.IsVisible)
                Navigation.PushAsync(new VotingPage());
        }

        void Handle_signUp_Clicked(object sender, EventArgs e)
        {
            // The popup is shown and then hidden again at once by Handle_Agree, which pushes
            // SignupPage.
            popupReportView.IsVisible = true;
            Handle_Agree(null, null);

        }

        void Handle_Agree(object sender, EventArgs e)
        {
            popupReportView.IsVisible = false;
            Navigation.PushAsync(new SignupPage(), true);
        }

        void Handle_Disagree(object sender, EventArgs e)
        {
            popupReportView.IsVisible = false;
        }

        void Handle_Donothing(object sender, EventArgs e)
        {

        }

        /// <summary>
        /// Default state: every button is enabled and the indicator is hidden;
        /// switchUIonFBLoginWait below is its exact opposite.
        /// </summary>
        void switchUIonDefault()
        {
            signUpButton.IsEnabled = true;
            playAsGuestButton.IsEnabled = true;

            FbLoginIndicator.IsRunning = false;
            FbLoginIndicator.IsVisible = false;
            fbLoginButton.IsEnabled = true;
        }

        void switchUIonFBLoginWait()
        {
            signUpButton.IsEnabled = false;
            playAsGuestButton.IsEnabled = false;

            FbLoginIndicator.IsRunning = true;
            FbLoginIndicator.IsVisible = true;
            fbLoginButton.IsEnabled = false;
        }

        public void WaitUserID(Action ready)
        {
            // Polls once per second on a background task for as long as CurrentUser.User is null,
            // then runs ready on the main thread.
            Task.Run(async () =>
            {
                while (CurrentUser.User == null)
                {
                    await Task.Delay(1000);
                }

                Device.BeginInvokeOnMainThread(() =>
                {
                    ready?.Invoke();
                });
            });
        }

        public void fbReady(string fbAuthToken)
        {
            WaitUserID(() =>
            {
                _firebaseService.FbAuth(fbAuthToken, (result) =>
                {
                    // A null result means success. An empty image URL means a new profile, so the
                    // form shows the picture, the name, the gender picker and a birthday preset to
                    // twenty years before today.
                    if (result == null)
                    {
                        if (string.IsNullOrEmpty(CurrentUser.User.ImageURL))
                        {
                            defaultView.IsVisible = false;
                            FbLoginIndicator.IsVisible = false;

                            FaceBookLoadingView.IsVisible = true;
                            genderPicker.IsVisible = true;
                            fbImage.Source = fbLoginButton.UserPic;
                            nameEntry.Text = fbLoginButton.UserName;
                            birthdayPicker.Date = DateTime.Today.AddYears(-20);
                            return;
                        }
                        else
                        {
                            //on continue view
                            defaultView.IsVisible = false;
                            FaceBookLoadingView.IsVisible = true;
                            fbImage.Source = fbLoginButton.UserPic;
                            nameEntry.Text = fbLoginButton.UserName;
                            nameEntry.IsVisible = false;
                            FbLoginIndicator.IsVisible = false;
                            birthdayPicker.IsVisible = false;
                            genderPicker.IsVisible = false;
                            signupButton.Text = "Continue as " + nameEntry.Text;
                        }
                    }
                    else
                    {
                        // A non-null result is an error message; the buttons return to their
                        // default state so the user can try again.
                        switchUIonDefault();
                        DisplayAlert("Error", result, "OK");
                    }
                });
            });
        }

        /// <summary>
        /// A null error means the Facebook sign-in succeeded, so the page stays in the waiting
        /// state until fbReady swaps the view; an error restores the default buttons.
        /// </summary>
        public void OnFaceBookLoggedIn(string error)
        {
            if (error != null)
            {
                switchUIonDefault();
                DisplayAlert("Error", error, "OK");
            }
            else
            {
                switchUIonFBLoginWait();
            }
        }

        public string UserPicture
        {
            get
            {
                // Prefers an uploaded picture when one is set, otherwise the Facebook one;
                // FBLogin_Done passes this to user creation.
                if (_uploadedPicture == null)
                    return fbLoginButton.UserPic;
                else
                    return _uploadedPicture;
            }
        }

        public async void uploadThePicture()
        {
        }

        void eula_Tapped(object sender, EventArgs e)
        {
            // Opens the licence agreement page through the routine manager.
            RoutineManager.OpenUrl("https://app.example/eula");
        }

        public void FBLogout()
        {
            // The null-conditional call skips logout when the button has no LogOut handler
            // assigned.
            fbLoginButton.LogOut?.Invoke();
        }
    }
}
