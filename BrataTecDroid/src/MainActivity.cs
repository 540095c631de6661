/*
 * Starts the Android side of a Xamarin.Forms app. The launcher activity sets up crash reporting,
 * image caching, current-activity tracking, the Facebook callback manager and Forms. It then loads
 * the shared App with a local database path and records the screen size in density-independent
 * units. Once per process, it reuses or creates the default Firebase app and registers the
 * Firebase service. A background task resets the instance ID, stores a messaging token on the
 * current user and subscribes to two topics, while activity and permission results are passed on
 * to the Facebook, billing and permissions plugins.
 */
using System;
using System.IO;

using Android.App;
using Android.Content.PM;
using Android.OS;
using Firebase;
using Firebase.Iid;
using Android.Runtime;
using Plugin.Permissions;
using Firebase.Messaging;
using System.Threading.Tasks;
using Plugin.InAppBilling;
using Plugin.CurrentActivity;
using Xamarin.Forms;
using FFImageLoading.Forms.Platform;
using Xamarin.Facebook;

[assembly: Xamarin.Forms.Dependency(typeof(BrataTec.Droid.FirebaseServices))]
namespace BrataTec.Droid
{
    [Activity(Label = "Votemee", Icon = "@mipmap/ic_launcher", Theme = "@style/MainTheme", MainLauncher = true, ConfigurationChanges = ConfigChanges.ScreenSize | ConfigChanges.Orientation, ScreenOrientation = ScreenOrientation.Portrait)]
    public class MainActivity : Xamarin.Forms.Platform.Android.FormsAppCompatActivity
    {
        public static FirebaseApp app;
        /// <summary>
        /// Created on each OnCreate and read in OnActivityResult, so Facebook login results reach
        /// the manager of the latest activity.
        /// </summary>
        public static ICallbackManager CallbackManager;

        [Obsolete]
        protected override void OnCreate(Bundle savedInstanceState)
        {
            Fabric.Fabric.With(this, new Crashlytics.Crashlytics());

            Crashlytics.Crashlytics.HandleManagedExceptions(true);

            // The tab and toolbar layouts are assigned before base.OnCreate so the base activity
            // can use them when it builds its views.
            TabLayoutResource = Resource.Layout.Tabbar;
            ToolbarResource = Resource.Layout.Toolbar;

            base.OnCreate(savedInstanceState);

            CachedImageRenderer.Init(true);
            CrossCurrentActivity.Current.Init(this, savedInstanceState);
            CrossCurrentActivity.Current.Activity = this;

            CallbackManager = CallbackManagerFactory.Create();

            // Forms must be initialized before LoadApplication below creates the App.
            Forms.Init(this, savedInstanceState);

            var docFolder = System.Environment.GetFolderPath(System.Environment.SpecialFolder.MyDocuments);
            string dbPath = Path.Combine(docFolder, Constant.DBName);
            
            // The static app survives a re-created activity, so the Firebase setup only runs the
            // first time in the process; each new activity loads the application again.
            if (app == null)
            {
                var options = new FirebaseOptions.Builder()
                    .SetApplicationId(Constant.FirebaseAppID)
                    .SetApiKey(Constant.FirebaseApiKey)
                    .SetDatabaseUrl(Constant.FirebaseURL)
                    .Build();

                // Any app already named "[DEFAULT]" is reused instead of being initialized a
                // second time; the options built above are used only when no such app exists.
                bool isKeyExist = false;
                var appList = FirebaseApp.GetApps(Android.App.Application.Context);
                foreach (var apps in appList)
                {
                    if (apps.Name == "[DEFAULT]")
                    {
                        isKeyExist = true;
                        app = apps;
                    }
                }
                if (!isKeyExist)
                {
                    app = FirebaseApp.InitializeApp(Android.App.Application.Context, options);
                }

                DependencyService.Register<FirebaseServices>();
            }
            LoadApplication(new App(dbPath));
            // Pixels are divided by density to give density-independent units, e.g. 1920 px at
            // density 3.0 gives 640.
            App.ScreenHeight = (int)(this.Resources.DisplayMetrics.HeightPixels / this.Resources.DisplayMetrics.Density);
            App.ScreenWidth = (int)(this.Resources.DisplayMetrics.WidthPixels / this.Resources.DisplayMetrics.Density);

            // Runs off the UI thread because the instance ID and token calls below block while
            // they talk to Firebase.
            Task.Run(() => {

                var iid1 = FirebaseInstanceId.Instance;
                if (iid1 != null)
                {
                    try
                    {
                        // Deleting the instance ID makes the calls below produce fresh tokens; a
                        // failed delete is ignored so token retrieval still goes ahead.
                        iid1.DeleteInstanceId();
                    }
                    catch (Exception)
                    {
                        
                    }
                    var iid1Token = iid1.Token;
                    // Requests a token scoped to the sender ID from resources, and this is the
                    // token stored on CurrentUser, while the plain Token is only logged.
                    var iid2Token = iid1.GetToken(GetString(Resource.String.gcm_defaultSenderId), FirebaseMessaging.InstanceIdScope);
                    Android.Util.Log.Debug("FCM", "Iid1: {0}, iid2: {1}", iid1Token, iid2Token);
                    CurrentUser.FcmToken = iid2Token;
                    try
                    {
                        FirebaseMessaging.Instance.SubscribeToTopic("chats");
                        FirebaseMessaging.Instance.SubscribeToTopic("news");
                    }
                    catch (Exception)
                    {

                    }
                }
                else
                {
                    throw new Exception("Firebase APP is wrong: check google-json");
                }

            });

        }

        private void init()
        {

        }

        public override void OnRequestPermissionsResult(int requestCode, string[] permissions, [GeneratedEnum] Permission[] grantResults)
        {
            // Passes the result to the permissions plugin so its pending permission requests can
            // complete.
            PermissionsImplementation.Current.OnRequestPermissionsResult(requestCode, permissions, grantResults);
            Android.Util.Log.Debug("Permissions", "requestCode: {0}, permissions: {1}, grantResults:{2}", requestCode, permissions, grantResults);
        }

        protected override void OnActivityResult(int requestCode, Result resultCode, Android.Content.Intent data)
        {
            base.OnActivityResult(requestCode, resultCode, data);
            // The Facebook SDK takes the result code as an int, so the enum is converted before it
            // is forwarded.
            CallbackManager.OnActivityResult(requestCode, Convert.ToInt32(resultCode), data);
            InAppBillingImplementation.HandleActivityResult(requestCode, resultCode, data);
        }
        
    }
}
