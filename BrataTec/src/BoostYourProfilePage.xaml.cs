/*
 * Shows the signed-in user's name, age, address, photo and vote description, and offers four
 * in-app purchases. Each purchase handler follows the same sequence: connect to the billing
 * service, request one fixed product id with the user's auth id in the payload, and show an alert.
 * On a non-null result, the handler records the purchase through the Firebase service via
 * setUserPurchase, then disconnects in a finally block. All members read the shared static
 * CurrentUser.User, so a user must be set before this page is built.
 */
using System;
using BrataTec.Helpers;
using BrataTec.Models;
using Xamarin.Forms;
using Plugin.InAppBilling;
using Plugin.InAppBilling.Abstractions;

namespace BrataTec
{
    public partial class BoostYourProfilePage : ContentPage
    {
        IFirebaseServices _firebaseService;
        public BoostYourProfilePage()
        {
            // Resolved before any handler can run, because setUserPurchase calls it after each
            // successful purchase.
            this._firebaseService = DependencyService.Get<IFirebaseServices>();

            InitializeComponent();

            userNameLabel.Text = CurrentUser.User.Name;
            // The leading comma lets the age read on from the name label, so an age of 25 displays
            // as ", 25".
            userAgeLabel.Text = ", " + CurrentUser.User.GetAge();
            locatioNameLabel.Text = CurrentUser.User.GeoAddress;
            userImage.Source = CurrentUser.User.getImageURL;

            StatusManager.Instance.Refresh();

            // The fallback text shows only when both the bio is empty and the points are zero. A
            // user with points but no bio goes to the else branch and gets an empty second label.
            if (String.IsNullOrEmpty(CurrentUser.User.Bio) && CurrentUser.User.GetPoints == 0)
            {
                userDescriptionLabel.Text = "Nobody voted you yet!";
            }
            else
            {
                userDescriptionLabel.Text = "People think that your photo is";

                userDescriptionLabel2.Text = CurrentUser.User.Bio;

                lookingtxt.Text = "!";
            }
            // The bar colors are set on the application's main page, not on this page, so they
            // stay after leaving here unless other code resets them.
            Application.Current.MainPage.SetValue(NavigationPage.BarBackgroundColorProperty, Color.FromHex("#EB5757"));


            Application.Current.MainPage.SetValue(NavigationPage.BarTextColorProperty, Color.White);




        }
        /// <summary>
        /// Builds one purchase record from the given product id and the current user's auth id and
        /// hands it to the Firebase service. The result of the save is neither awaited nor checked
        /// here.
        /// </summary>
        public void setUserPurchase(string purchaseId)
        {
            UserPrirchasesObject userPrirchasesObject = new UserPrirchasesObject();
            userPrirchasesObject.Title = "Boost me purchase";
            userPrirchasesObject.PurchaseId = purchaseId;
            // Whole seconds since the Unix epoch in UTC, stored as decimal text.
            userPrirchasesObject.unixtime = new DateTimeOffset(DateTime.UtcNow).ToUnixTimeSeconds().ToString();

            userPrirchasesObject.UserID = CurrentUser.User.AuthID;
            _firebaseService.saveUsersPurchases(userPrirchasesObject);

        }
        /// <summary>
        /// An async void event handler, so the try/catch is what keeps billing errors from escaping
        /// unhandled.
        /// </summary>
        async void fifteenshowings_Clicked(System.Object sender, System.EventArgs e)
        {
            try
            {

                // The billing connection must be open before PurchaseAsync is called.
                await CrossInAppBilling.Current.ConnectAsync();

                // The payload carries the user's auth id, so the store transaction is tied to this
                // account.
                var purchase = await CrossInAppBilling.Current.PurchaseAsync("15n", ItemType.InAppPurchase,
                                                                             "payload:" + CurrentUser.User.AuthID);

                //Possibility that a null came through.
                if (purchase == null)
                {
                    //did not purchase
                    await DisplayAlert("Error", "Not purchased", "OK");


                }
                else
                {
                    //purchased!
                    await DisplayAlert("Success", "Purchased!", "OK");

                    // Runs only after the success alert is dismissed, so the record is saved after
                    // the user taps OK.
                    setUserPurchase("15n");
                }

            }
            catch (Exception ex)
            {
                // Any exception from connect, purchase or the alert is shown with its message, and
                // no record is saved.
                await DisplayAlert("Error", "Not purchased: " + ex.Message, "OK");

            }
            finally
            {
                // Runs on every path (success, null or exception), so each ConnectAsync is paired
                // with a disconnect.
                await CrossInAppBilling.Current.DisconnectAsync();
            }
        }
        /// <summary>
        /// Same flow as fifteenshowings_Clicked, using product id "50n" for both the purchase and
        /// the saved record.
        /// </summary>
        async void fiftyshowings_Clicked(System.Object sender, System.EventArgs e)
        {
            try
            {

                await CrossInAppBilling.Current.ConnectAsync();

                var purchase = await CrossInAppBilling.Current.PurchaseAsync("50n", ItemType.InAppPurchase,
                                                                             "payload:" + CurrentUser.User.AuthID);

                //Possibility that a null came through.
                if (purchase == null)
                {
                    //did not purchase
                    await DisplayAlert("Error", "Not purchased", "OK");
                }
                else
                {
                    //purchased!
                    await DisplayAlert("Success", "Purchased!", "OK");


                    setUserPurchase("50n");
                }

            }
            catch (Exception ex)
            {
                await DisplayAlert("Error", "Not purchased: " + ex.Message, "OK");

            }
            finally
            {

                await CrossInAppBilling.Current.DisconnectAsync();
            }
        }
        /// <summary>
        /// Same flow as fifteenshowings_Clicked, using product id "100n".
        /// </summary>
        async void onehundren_Clicked(System.Object sender, System.EventArgs e)
        {
            try
            {

                await CrossInAppBilling.Current.ConnectAsync();

                var purchase = await CrossInAppBilling.Current.PurchaseAsync("100n", ItemType.InAppPurchase,
                                                                             "payload:" + CurrentUser.User.AuthID);

                //Possibility that a null came through.
                if (purchase == null)
                {
                    //did not purchase

                    await DisplayAlert("Error", "Not purchased", "OK");

                }
                else
                {
                    //purchased!
                    await DisplayAlert("Success", "Purchased!", "OK");

                    setUserPurchase("100n");
                }

            }
            catch (Exception ex)
            {
                await DisplayAlert("Error", "Not purchased: " + ex.Message, "OK");

            }
            finally
            {

                await CrossInAppBilling.Current.DisconnectAsync();
            }
        }
        /// <summary>
        /// Same flow as fifteenshowings_Clicked, using product id "100.3n". It is still requested
        /// as an InAppPurchase item type.
        /// </summary>
        async void threemonths_Clicked(System.Object sender, System.EventArgs e)
        {
            try
            {

                await CrossInAppBilling.Current.ConnectAsync();

                var purchase = await CrossInAppBilling.Current.PurchaseAsync("100.3n", ItemType.InAppPurchase,
                                                                             "payload:" + CurrentUser.User.AuthID);

                //Possibility that a null came through.
                if (purchase == null)
                {
                    //did not purchase
                    await DisplayAlert("Error", "Not purchased", "OK");

                }
                else
                {
                    //purchased!
                    await DisplayAlert("Success", "Purchased!", "OK");

                    setUserPurchase("100.3n");
                }

            }
            catch (Exception ex)
            {
                await DisplayAlert("Error", "Not purchased: " + ex.Message, "OK");

            }
            finally
            {

                await CrossInAppBilling.Current.DisconnectAsync();
            }
        }




    }
}
