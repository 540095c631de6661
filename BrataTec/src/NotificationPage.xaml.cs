/*
 * Shows the signed-in user's notifications. When the page appears it recolors the navigation bar
 * and, if the routine manager allows, waits on a background task and asks the service from
 * DependencyService for the user's notifications. Each returned notification becomes a bindable
 * object with a Unix time. These go into a list that the callback fills and the display step sorts
 * and passes to NotificationView. Spinner and label updates run on the main thread.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Threading.Tasks;
using BrataTec.Helpers;
using BrataTec.Models;
using static BrataTec.Views.NotificationView;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace BrataTec
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class NotificationPage : ContentPage
    {
        private IFirebaseServices _firebaseService;

        string userId;

        List<BindNotificationObject> listuser;

        public NotificationPage()
        {
            InitializeComponent();

            _firebaseService = DependencyService.Get<IFirebaseServices>();
            userId = _firebaseService.GetUserId();
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            Application.Current.MainPage.SetValue(NavigationPage.BarBackgroundColorProperty, Color.FromHex("#EB5757"));
            Application.Current.MainPage.SetValue(NavigationPage.BarTextColorProperty, Color.White);

            if (RoutineManager.Instance.ifLoggedInAndCanVote())
            {
                // Recreated on each appearance so a repeat visit does not append to the previous
                // results.
                listuser = new List<BindNotificationObject>();
                _ = Task.Run(async () =>
                  {
                      await Task.Delay(350);

                      getNotificationData();


                  });
            }
        }

        private void getNotificationData()
        {

            if (CurrentUser.IsUserSigned())
            {
                _ = Task.Run(async () =>
                {
                    await Task.Delay(350);

                    _firebaseService.getUserNotifications(CurrentUser.User.AuthID, (Hashtable list) =>
                    {
                        // An empty result hides the spinner, shows a placeholder and stops before
                        // the list is touched.
                        if (list.Count < 1)
                        {
                            Device.BeginInvokeOnMainThread(async () =>
                             {
                                 activityIndicator.IsRunning = false;
                                 activityIndicator.IsVisible = false;
                                 informationLabel.IsVisible = true;
                                 informationLabel.Text = "Nothing to show yet";
                             });

                            return;
                        }

                        Device.BeginInvokeOnMainThread(async () =>
                         {
                             activityIndicator.IsRunning = false;
                             activityIndicator.IsVisible = false;
                             informationLabel.IsVisible = false;

                         });

                        int unixTimestamp;
                        // The notifications are the Hashtable's keys, and its values are not read.
                        foreach (NotificationObject notif in list.Keys)
                        {
                            // Drops the last three characters before parsing, so "1700000000123"
                            // becomes 1700000000. A string shorter than three characters makes
                            // Substring throw.
                            unixTimestamp = Int32.Parse(notif.time.Substring(0,notif.time.Length - 3));
                            BindNotificationObject obj = new BindNotificationObject(notif, unixTimestamp);
                            listuser.Add(obj);
                        }

                        displayNotificationlist();
                    });


                });


            }
            else
            {
                // Without a signed-in user no request is made, and only the placeholder text is
                // shown.
                Device.BeginInvokeOnMainThread(async () =>
                 {
                     activityIndicator.IsRunning = false;
                     activityIndicator.IsVisible = false;
                     informationLabel.IsVisible = true;
                     informationLabel.Text = "No data to display";

                 });
            }

        }

        private void displayNotificationlist()
        {
            // Compares y to x so the order is descending and newest comes first: times 100, 300,
            // 200 become 300, 200, 100.
            listuser.Sort((x, y) => y.unixtime.CompareTo(x.unixtime));
            NotificationView.setTheList(listuser);
        }
    }
}
