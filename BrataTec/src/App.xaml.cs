/*
 * Sets up the Xamarin.Forms application: both constructors run one shared routine that loads the
 * XAML, initializes the flow list view library and installs the main page with a red navigation
 * bar and white bar text.
 */
using DLToolkit.Forms.Controls;
using BrataTec.Pages;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace BrataTec
{
    public partial class App : Application
    {
        public static string KEY_MESSAGE = "GetMessageToChat";
        public static string ApplicationName = "Votemee";
        public static string DatabasePath = string.Empty;

        public static int ScreenHeight { get; set; }
        public static int ScreenWidth { get; set; }

        public static Thickness TopMarginCorrection = new Thickness(0, 0, 0, 0);

        void VotemeeInit()
        {
            InitializeComponent();
            FlowListView.Init();
            MainPage = new MainPage();
            MainPage.SetValue(NavigationPage.BarBackgroundColorProperty, Color.FromHex("#EB5757"));
            MainPage.SetValue(NavigationPage.BarTextColorProperty, Color.White);
        }

        public App()
        {
            VotemeeInit();
        }

        public App(string databasePath)
        {
            // Stored before the shared setup runs, so the path is already set while the main page
            // is built; the parameterless constructor leaves it empty.
            DatabasePath = databasePath;
            VotemeeInit();
        }

        protected override void OnStart()
        {
        }

        protected override void OnSleep()
        {
        }

        protected override void OnResume()
        {
        }
    }
}
