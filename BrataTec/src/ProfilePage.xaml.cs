/*
 * Shows the signed-in user's profile summary and a menu of pages reached from it. Each appearance
 * paints the navigation bar and reads the labels again from CurrentUser.User, which must be set by
 * then. Each menu button opens a new page through RoutineManager. Logout signs out through the
 * Firebase service taken at construction and replaces the whole navigation with a login page.
 */
using System;
using BrataTec.Helpers;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace BrataTec
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ProfilePage : ContentPage
    {
        IFirebaseServices _firebaseService;

        public ProfilePage()
        {
            InitializeComponent();
            _firebaseService = DependencyService.Get<IFirebaseServices>();
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // These bar properties are set on MainPage on every appearance, so returning to this
            // page restores its colours.
            Application.Current.MainPage.SetValue(NavigationPage.BarBackgroundColorProperty, Color.FromHex("#EB5757"));
            Application.Current.MainPage.SetValue(NavigationPage.BarTextColorProperty, Color.White);

            // Read on every appearance, so credits, points and level changed on other pages show
            // on return.
            userImage.Source = CurrentUser.User.getImageURL;
            userNameLabel.Text = CurrentUser.User.Name;
            // GetAge returns an empty string when the birthday cannot be parsed, leaving only the
            // comma after the name.
            userAgeLabel.Text = ", " + CurrentUser.User.GetAge();
            // GetCredits and GetPoints read 0 when the stored text is not a whole number.
            creditsLabel.Text = "Credits: " + CurrentUser.User.GetCredits;
            pointsLabel.Text = "Points: " + CurrentUser.User.GetPoints;
            levelLabel.Text = "Level: " + CurrentUser.User.getLevel;
        }

        void Voting_Clicked(object sender, EventArgs e)
        {
            RoutineManager.Instance.Navigate(sender, new ChooseCategoryPage());
        }

        void WhoVotedMe_Clicked(object sender, EventArgs e)
        {
            RoutineManager.Instance.Navigate(sender, new WhoVotedMePage());
        }

        void MyGifts_Clicked(object sender, EventArgs e)
        {
            RoutineManager.Instance.Navigate(sender, new MyGiftsPage());
        }

        void AddPhoto_Clicked(object sender, EventArgs e)
        {
            RoutineManager.Instance.Navigate(sender, new AddPhotoPage());
        }

        void Filters_Clicked(object sender, EventArgs e)
        {
            RoutineManager.Instance.Navigate(sender, new FiltersPage());
        }

        void About_Clicked(object sender, EventArgs e)
        {
            RoutineManager.Instance.Navigate(sender, new AboutVotemeePage());
        }

        void HelpAndSupport_Clicked(object sender, EventArgs e)
        {
            RoutineManager.Instance.Navigate(sender, new HelpAndSupportPage());
        }

        void Terms_Clicked(object sender, EventArgs e)
        {
            RoutineManager.Instance.Navigate(sender, new TnCPage());
        }

        void PrivacyPolicy_Clicked(object sender, EventArgs e)
        {
            RoutineManager.Instance.Navigate(sender, new PrivacyPolicyPage());
        }

        void Logout_Clicked(object sender, EventArgs e)
        {
            _firebaseService.Logout();
            // A new NavigationPage replaces the whole stack, so no back step leads to the
            // signed-out profile; its bar gets the same colours that OnAppearing sets.
            Application.Current.MainPage = new NavigationPage(new LoginPage(false))
            {
                BarBackgroundColor = Color.FromHex("#EB5757"),
                BarTextColor = Color.White
            };
        }
    }
}
