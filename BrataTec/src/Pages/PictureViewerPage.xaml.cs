/*
 * Shows one member's photo at the main page's width and lets the viewer report that member. The
 * constructor looks up the member by auth id, sets the image and hides reporting for the viewer's
 * own photo. Reportbtn_Clicked opens the report popup. Report_Clicked checks the description,
 * builds a report with both ids and a timestamp, hands it to the Firebase service, then closes the
 * popup and clears the text.
 */
using FFImageLoading.Forms;
using System;
using BrataTec.Models;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace BrataTec.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PictureViewerPage : ContentPage
    {
        /// <summary>
        /// Resolved once in the constructor; Report_Clicked uses it to send reports.
        /// </summary>
        private IFirebaseServices _firebaseService;
        /// <summary>
        /// Auth id of the member whose photo is shown; Report_Clicked saves it as reportedId.
        /// </summary>
        private string userId;

        public PictureViewerPage(string userId)
		{
      InitializeComponent();
            _firebaseService = DependencyService.Get<IFirebaseServices>();

            this.userId = userId;

            UserObject usr = UserObject.GetUserObjectByAuthId(userId);
            myImage.Source = usr.getImageURL;

            // The report button is hidden when the shown photo's URL matches the viewer's own, so
            // members cannot report themselves.
            if (CurrentUser.User.getImageURL.Equals(usr.getImageURL)){
                reportbutton.IsVisible = false;
            }

            // Read once at construction, so later size changes to the main page do not resize the
            // image.
            double newWidth = Application.Current.MainPage.Width;
            myImage.WidthRequest = newWidth;
        }

        void Reportbtn_Clicked(System.Object sender, System.EventArgs e)
        {
            popupReportView.IsVisible = true;
        }
        private void Report_Clicked(object sender, EventArgs e)
        {
            // Whitespace-only text passes this check.
            if (String.IsNullOrEmpty(reportDescription.Text))
            {
                DisplayAlert("", "You have to enter the discription", "OK");
                return;
            }
            ReportsObject reportObject = new ReportsObject();
            reportObject.why = reportDescription.Text;
            reportObject.reporterId = CurrentUser.User.AuthID;
            reportObject.reportedId = userId;
            // The report time is stored as Unix seconds in UTC, written as a string.
            long currentDate = new DateTimeOffset(DateTime.UtcNow).ToUnixTimeSeconds();
            reportObject.when = currentDate.ToString();
            _firebaseService.reportedUser(reportObject);
            // Closing the popup and clearing the text after submitting means the next report
            // starts empty.
            popupReportView.IsVisible = false;
            reportDescription.Text = "";
            DisplayAlert("Success", "Your report successfully submited", "OK");
        }
        /// <summary>
        /// Closes the popup and drops any draft text, so an abandoned report is not kept.
        /// </summary>
        void Handle_Tapped(System.Object sender, System.EventArgs e)
        {
            popupReportView.IsVisible = false;
            reportDescription.Text = "";
        }

        /// <summary>
        /// Only clears the text and leaves the popup's visibility as it is.
        /// </summary>
        void NothingHappening(System.Object sender, System.EventArgs e)
        {
            reportDescription.Text = "";
        }
    }
}
