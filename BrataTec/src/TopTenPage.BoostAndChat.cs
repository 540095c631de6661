/*
 * Handles two button actions on the top-ten page: opening the profile-boost page, and paying 10000
 * credits to open a chat with a listed user. ChatterUp_Clicked disables its button and re-enables
 * it only after the navigation push. ChatLogic finds the user in listuserobj, checks the current
 * user's credits, and asks for confirmation. A confirmed purchase either sends the user to the
 * shop or calls RoutineManager.Instance.BuyChat and then Models.Chat.StartMeChatWith.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using BrataTec.Helpers;
using BrataTec.Models;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using static BrataTec.UserObject;


namespace BrataTec
{
    public partial class TopTenPage : ContentPage
    {
        /// <summary>
        /// Disabling the sender blocks repeated taps while the page is pushed; the sender must be
        /// an AnimatedButton for the casts to work.
        /// </summary>
        private async void ChatterUp_Clicked(object sender, EventArgs e)
        {
            (sender as AnimatedButton).IsEnabled = false;
            await Task.Run(async () =>
            {
                await Task.Delay(50);
                // The push and the re-enable run on the main thread, since Xamarin.Forms UI and
                // navigation calls belong there.
                Device.BeginInvokeOnMainThread(async () =>
                {
                    await Navigation.PushAsync(new BoostYourProfilePage());
                    (sender as AnimatedButton).IsEnabled = true;
                });
            });
        }

        private async void ChatLogic(AnimatedImage chatButton, string userID)
        {
            // First throws if no item in listuserobj has this ID, so the user must be one of the
            // listed items.
            UserObject obj = (from user in listuserobj
                              where user.GetID == userID
                              select user).First();
            // A balance of at least 10000 gets the prompt.
            if (CurrentUser.User.GetCredits >= 10000)
            {
                await Task.Run(async () =>
                {
                    Device.BeginInvokeOnMainThread(async delegate
                    {
                        // A "No" answer skips to the final re-enable, so the button is usable
                        // again either way.
                        if (await Application.Current.MainPage.DisplayAlert("", "Open the chat with this person for 10000 credits?", "Yes", "No"))
                        {
                            // The balance is read again after the user answers, because it may
                            // have changed while the prompt was open; below 10000 the user goes
                            // to the shop instead.
                            if (CurrentUser.User.GetCredits < 10000)
                            {
                                await Application.Current.MainPage.DisplayAlert("Sorry", "You need to have 10000 Credits", "OK");
                                await Application.Current.MainPage.Navigation.PushAsync(new ShopPage("10.000", 10000));
                                chatButton.IsEnabled = true;
                            }
                            else
                            {
                                RoutineManager.Instance.BuyChat(userID);
                                Models.Chat.StartMeChatWith(obj, () =>
                                {
                                    chatButton.IsEnabled = true;
                                });
                            }
                            chatButton.IsEnabled = true;
                        }
                        chatButton.IsEnabled = true;
                    });
                });
            }
            else
            {
                // Below 10000 credits no prompt is shown; the button is only re-enabled on the
                // main thread.
                await Task.Run(() => Device.BeginInvokeOnMainThread(() =>
                {
                    chatButton.IsEnabled = true;
                }));
            }
        }
    }

}
