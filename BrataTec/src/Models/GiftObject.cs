/*
 * Holds a gift record with sender, recipient and gift ids plus a time string. Its private click
 * handler only shows a fixed alert on the main page.
 */
using System;
using Newtonsoft.Json;
using Xamarin.Forms;
using BrataTec.Helpers;



using SQLite;

using Xamarin.Forms.Xaml;

namespace BrataTec.Models
{
    public class GiftObject
    {
        public string GiftFrom;
        public string GiftTo;
        public string GiftId;

        public string unixtime;

        private void userPicture_Clicked(object sender, EventArgs e)
        {
            Application.Current.MainPage.DisplayAlert("Votemee", "userPicture", "OK");

        }
    }
}
