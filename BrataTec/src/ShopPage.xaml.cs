/*
 * Sells one credit pack through the device's app store. The constructor keeps the product id and
 * credit count and shows the count. Buy_Clicked connects to billing, makes the purchase, consumes
 * it, then adds the credits to the signed-in user. Whatever happens, the finally block disconnects
 * and disposes the billing service before the button works again.
 */
using System;
using System.Globalization;
using Plugin.InAppBilling;
using Plugin.InAppBilling.Abstractions;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace BrataTec
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ShopPage : ContentPage
    {
        IFirebaseServices _firebaseService;

        string productId;

        int credits;

        public ShopPage(string productId, int credits)
        {
            InitializeComponent();
            _firebaseService = DependencyService.Get<IFirebaseServices>();

            this.productId = productId;
            this.credits = credits;
            // For example, 10000 credits show as "10,000 CREDITS", the same in every culture.
            creditsLabel.Text = credits.ToString("N0", CultureInfo.InvariantCulture) + " CREDITS";
        }

        /// <summary>
        /// Buys the credit pack from the store; only a purchase the store reports as bought and
        /// consumed adds the credits to the user.
        /// </summary>
        async void Buy_Clicked(object sender, EventArgs e)
        {
            try
            {
                // The button stays disabled until the finally block enables it again, so a second
                // tap cannot start a second purchase meanwhile.
                buyButton.IsEnabled = false;
                await CrossInAppBilling.Current.ConnectAsync();
                // The payload sends the buyer's AuthID along with the purchase.
                var purchase = await CrossInAppBilling.Current.PurchaseAsync(productId, ItemType.InAppPurchase, "payload:" + CurrentUser.User.AuthID);

                if (purchase == null)
                {
                    //didn't purchase tell our user that they need to try again
                    await DisplayAlert("Not purchased", "Please try again", "OK");
                }
                else if (purchase.State == PurchaseState.Purchased)
                {
                    // Consuming the purchase lets the same consumable pack be bought again;
                    // credits are added only when the store returns the consumed item.
                    var consumedItem = await CrossInAppBilling.Current.ConsumePurchaseAsync(purchase.ProductId, purchase.PurchaseToken);
                    if (consumedItem != null)
                    {
                        // addCredits changes this copy at once and saves to the server in the
                        // background, returning null, so the success alert shows before that save
                        // ends.
                        var creditsErrorMessage = CurrentUser.User.addCredits(credits, _firebaseService);
                        if (creditsErrorMessage == null)
                        {
                            await DisplayAlert("Success", "Congrats! " + creditsLabel.Text + " were added!", "OK");
                        }
                        else
                        {
                            await DisplayAlert("Add Creidts Error", creditsErrorMessage, "OK");
                        }
                    }
                    else
                    {
                        await DisplayAlert("Troubles...", "Please, conctaxt the support team, product state is invalid", "OK");
                    }
                }
                else
                {
                    await DisplayAlert("Error", "Purchase failed", "OK");
                }
            }
            catch (Exception ex)
            {
                await DisplayAlert("Error", "Not purchased: " + ex.Message, "OK");
            }
            finally
            {
                //dispose of the billing service
                await CrossInAppBilling.Current.DisconnectAsync();
                CrossInAppBilling.Dispose();
                buyButton.IsEnabled = true;
            }
        }
    }
}
