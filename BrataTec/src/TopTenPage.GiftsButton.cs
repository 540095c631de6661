/*
 * Opens the gifts shop for the current user when the gifts button is tapped, keeping the button
 * disabled until the page push finishes.
 */
using Firebase;
using FFImageLoading.Transformations;
using FFImageLoading;
using Plugin.Media;
using Plugin.Media.Abstractions;
using FFImageLoading.Forms;
using Plugin.InAppBilling;

using System;
using System.Net.Http;
using DLToolkit.Forms.Controls;
using System.Threading.Tasks;

using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Xamarin.Forms.Internals;
using Xamarin.Essentials;

namespace BrataTec
{
	public partial class TopTenPage : ContentPage
    {
        void OnPageGiftsButtonTapped(object sender, EventArgs args) {
            (sender as AnimatedImage).IsEnabled = false;
            Task.Run(async () => {
                await Task.Delay(50);
                // Navigation must run on the UI thread, and the button is re-enabled only after
                // PushAsync completes, so repeat taps cannot stack extra shop pages.
                Device.BeginInvokeOnMainThread(async () => {
                    await Navigation.PushAsync(new GiftsShopPage(userId));
                    (sender as AnimatedImage).IsEnabled = true;
                });
            });
        }
    }
}
