/*
 * Shows a list of notification wrappers and, on tap, opens a page chosen from the notification's
 * dataObj text, then saves the notification as seen through the Firebase service. The
 * `notification` collection is the list's item source and is filled by setTheList. Each tap marks
 * the item in memory, pushes a page on the main thread, then stores the wasSeen flag and
 * re-enables the list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using BrataTec.Helpers;
using BrataTec.Models;
using System.Collections.ObjectModel;

namespace BrataTec.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class NotificationView : ContentView
    {
        /// <summary>
        /// Resolved from DependencyService in the constructor and later used to store the wasSeen
        /// flag for tapped items.
        /// </summary>
        IFirebaseServices _firebaseService;
        /// <summary>
        /// Bound once as ItemsSource in the constructor, so setTheList changes its contents rather
        /// than replacing the collection.
        /// </summary>
        public ObservableCollection<BindNotificationObject> notification { get; set; } = new ObservableCollection<BindNotificationObject>();        

        public NotificationView()
        {
            InitializeComponent();
            _firebaseService = DependencyService.Get<IFirebaseServices>();
            _firebaseService.GetUserId();
            NotificationViewList.ItemsSource = notification;

            NotificationViewList.ItemTapped += delegate (object sender, ItemTappedEventArgs e) {
                // The list is disabled and shows refreshing until the page is pushed, so a second tap cannot
                // push another page while this one is still being handled.
                NotificationViewList.IsEnabled = false;
                NotificationViewList.BeginRefresh();
                // The tapped item is read from the list's SelectedItem, not from the event
                // arguments.
                var selected = NotificationViewList.SelectedItem as BindNotificationObject;
                // Only the in-memory copy changes here. It is stored below, after the page
                // push finishes.
                selected.notification.wasSeen = "true";
                // The short delay and the hop back through BeginInvokeOnMainThread let the tap
                // handler return first, while the navigation calls still run on the UI thread.
                Task.Run(async () => {                    
                    await Task.Delay(50);
                    Device.BeginInvokeOnMainThread(async () => {
                        // Checks run in order and some use Contains, so a dataObj such as
                        // "PerfectMatch_ChangeLevel" matches the first branch and opens
                        // MyMatchPage.
                        if (selected.notification.dataObj.Contains("PerfectMatch"))
                        {
                            await Navigation.PushAsync(new MyMatchPage(ListsManager.Instance.WhoVotedMePerfectList));
                        }
                        else if (selected.notification.dataObj.Equals("CustomCustomGift"))
                        {
                            await Navigation.PushAsync(new MyGiftsPage());
                        }
                        else if (selected.notification.dataObj.Equals("OpenedChat"))
                        {
                        }
                        else if (selected.notification.dataObj.Equals("Top10"))
                        {
                            await Navigation.PushAsync(new TopTenPage());
                        }
                        else if (selected.notification.dataObj.Contains("ChangeLevel"))
                        {
                            await Navigation.PushAsync(new ProfilePage());
                        }
                        else if (selected.notification.dataObj.Contains("ChangeStatus"))
                        {
                            await Navigation.PushAsync(new ProfilePage());
                        }
                        else
                        {
                            // Any dataObj that no branch above matches also opens ProfilePage.
                            await Navigation.PushAsync(new ProfilePage());
                        }
                        // Runs only after the awaited push completes, so the stored flag follows
                        // navigation.
                        _firebaseService.saveUserNotificationProperty(selected.notification.notificationID, "wasSeen", "true");
                        NotificationViewList.EndRefresh();
                        NotificationViewList.IsEnabled = true;
                    });
                });
            };
        }

        /// <summary>
        /// Pairs a notification with a Unix time, and timeago recomputes its display text through
        /// RoutineManager on every read.
        /// </summary>
        public class BindNotificationObject
        {
            public NotificationObject notification { get; set; }
            public int unixtime;
            public string timeago
            {
                get
                {
                    return RoutineManager.EventTimeString(unixtime);
                }
            }

            public BindNotificationObject(NotificationObject obj, int uni)
            {
                notification = obj;
                unixtime = uni;
            }
        }

        /// <summary>
        /// Replaces the items with new wrappers, so a repeat visit shows each notification once. A
        /// null list changes nothing.
        /// </summary>
        public void setTheList(List<BindNotificationObject> list)
        {
            if (list != null)
            {
                notification.Clear();
                foreach (var item in list)
                {
                    notification.Add(new BindNotificationObject(item.notification, item.unixtime));
                }
            }
        }
    }
}
