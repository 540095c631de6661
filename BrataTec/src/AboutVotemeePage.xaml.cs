/*
 * Code-behind for an about page that shows the app version and gives each tap handler one URL
 * constant to pass to RoutineManager.OpenUrl.
 */
using BrataTec.Helpers;
using System;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace BrataTec
{ 
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class AboutVotemeePage : ContentPage
    {
		public AboutVotemeePage()
		{
            InitializeComponent();
            // This must follow InitializeComponent, which creates versionLabel from the XAML.
            versionLabel.Text = "Version: " + AppInfo.VersionString;
		}

        void TapGestureRecognizer_PrivacyPolicy(object sender, EventArgs e)
        {
            RoutineManager.OpenUrl(Constant.PrivacyPolicyURL);
        }

        void TapGestureRecognizer_HelpAndSupprot(object sender, EventArgs e)
        {
            RoutineManager.OpenUrl(Constant.HelpAndSupprotURL);
        }

        void TapGestureRecognizer_TermsAndConditions(object sender, EventArgs e)
        {
            RoutineManager.OpenUrl(Constant.TermsOfUseURL);
        }
    }
}
