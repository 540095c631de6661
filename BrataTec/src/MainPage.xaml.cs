/*
 * Shows a splash screen that fades in its labels, then decides whether the stored user list needs
 * a refresh and sends the app to a profile or login page. The constructor starts a background
 * sequence: animate, wait, then DownloadThings. DownloadThings either refreshes through the voting
 * data manager's loading operator or just waits a second, and both paths end in DelayedAction.
 * DelayedAction starts a once-a-minute online ping, swaps the main page on the UI thread, and
 * starts list downloads for signed-in users.
 */
using System;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace BrataTec
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MainPage : ContentPage
    {
        /// <summary>
        /// Fetched once as the global instance; DelayedAction calls it to check the sign-in state.
        /// </summary>
        IFirebaseServices _firebaseService;

        public MainPage()
        {
            InitializeComponent();

            _firebaseService = DependencyService.Get<IFirebaseServices>(DependencyFetchTarget.GlobalInstance);

            appVersionLabel.Text = "v." + AppInfo.VersionString + " (" +  AppInfo.BuildString + ")";

            StartRoutine();
        }

        void StartRoutine()
        {
            // Runs off the UI thread so the delays don't block the constructor. Each UI change is
            // marshalled to the main thread.
            Task.Run(async () =>
            {

                Device.BeginInvokeOnMainThread(() =>
                {
                    animationImage.IsVisible = true;
                });

                await Task.Delay(100);

                // This main-thread lambda isn't awaited, so the 2000 ms delay below overlaps the
                // two sequential 500 ms fades.
                Device.BeginInvokeOnMainThread(async () =>
                    {
                        await motoLabel.FadeTo(1,500);
                        await appVersionLabel.FadeTo(1,500);
                    });

                await Task.Delay(2000);

                // Runs on this pool thread about 2.1 s after construction.
                DownloadThings();
                    
            });
        }

        void DownloadThings()
        {
            // Hour number since the Unix epoch: 1,700,000,000 s / 3600 gives 472222 by integer
            // division, so t changes once per UTC hour.
            long t = new DateTimeOffset(DateTime.UtcNow).ToUnixTimeSeconds() / 3600;

            long oldt = 0;
            // With no stored value, oldt stays 0 and can't match the current hour, so a first
            // launch refreshes.
            if (Application.Current.Properties.ContainsKey("DownloadUsers"))
            {
                oldt = (long)Application.Current.Properties["DownloadUsers"];
            }

            int countOfRecords = Models.ProtoUserObject.GetCountProtoUserObjects();

            // Refresh when the last refresh fell in another hour or the local store has no
            // records; otherwise go straight to navigation.
            if ((oldt != t) || (countOfRecords < 1))
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    appVersionLabel.Text = "v." + AppInfo.VersionString + " (" + AppInfo.BuildString + ") " + oldt.ToString() + "\r\nLet's refresh: " + countOfRecords.ToString();
                });

                // Installed before LoadingOperatorStart is called. When run, it waits a second,
                // navigates via DelayedAction, then replaces itself with LoadUsersOfGender, so
                // later calls load users instead of navigating again.
                Helpers.VotingPageDataManager.loadingOperator = () => {
                    Task.Run(async () =>
                    {
                        await Task.Delay(1000);

                        DelayedAction();

                        await Task.Yield();

                        Helpers.VotingPageDataManager.loadingOperator = Helpers.VotingPageDataManager.Instance.LoadUsersOfGender;
                    }, 
                                           new System.Threading.CancellationToken());

                };
                Helpers.VotingPageDataManager.Instance.LoadingOperatorStart();

                // The hour is recorded right after the load starts, not after it finishes, and
                // SavePropertiesAsync is not awaited.
                Application.Current.Properties["DownloadUsers"] = t;
                Application.Current.SavePropertiesAsync();
            }
            else
            {

                // Same one-second pause as the refresh path before navigating.
                Task.Run(async () =>
                {
                    await Task.Delay(1000);

                    DelayedAction();

                }, new System.Threading.CancellationToken());
                
            }
        }

        void DelayedAction()
        {
            Task.Run(async () =>
                {
                    //send online statuses from time to time

                    Task.Run(async () =>
                    {
                        // Runs for the life of the process and reports the user signed in at the
                        // time as online once a minute (nobody while signed out), so a sign-in
                        // later in the run is reported too. Nothing stops it.
                        while (true)
                        {
                            await Task.Delay(60 * 1000);

                            Helpers.RoutineManager.ImOnline();
                        }
                    });

                    // The downloads below run on this pool thread without waiting for the queued
                    // page swap.
                    if (_firebaseService.IsUserSigned())
                    {
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            // A signed-in account whose CurrentUser.User is not loaded still lands
                            // on the login page.
                            if (CurrentUser.User != null)
                            {
                                Helpers.VotingPageDataManager.Instance.LoadUsersOfGender();
                                Application.Current.MainPage = new NavigationPage(new ProfilePage());
                            }
                            else
                            {

                                Application.Current.MainPage = new NavigationPage(new LoginPage(false));
                            }
                        });

                        await Task.Yield();
                        Helpers.ListsManager.Instance.DownloadAll();
                        Helpers.RoutineManager.Instance.RefreshCurrentUserLevel();
                    }
                    else
                    {
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            // Signed-out users get a login page with a red bar, unlike the
                            // signed-in fallback above, which keeps default bar colors.
                            Application.Current.MainPage = new NavigationPage(new LoginPage(false))
                            {
                                BarBackgroundColor = Color.FromHex("#EB5757"),
                                BarTextColor = Color.White
                            };
                        });
                    }
                }
                                       , new System.Threading.CancellationToken());
        }
    }
}
