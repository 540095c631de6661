/*
 * Shows users keyed in a Hashtable of auth id to a unixtime value, sorted by largest unixtime
 * first. The constructor stores the table. Each OnAppearing waits 350 ms on a background task,
 * then downloadUsersData rebuilds listuser from the table. Once every key has an entry, it hands
 * the sorted list to MatchesView on the main thread. A null or empty table instead hides the
 * activity indicator and shows the empty-list message.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

using BrataTec.Views;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace BrataTec
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AveragePage : ContentPage
    {
        /// <summary>
        /// Built anew on each appearance.
        /// </summary>
        List<WhoVLView.BindObject> listuser;

        Hashtable list = new Hashtable();
        public AveragePage(Hashtable list)
        {
            this.list = list;
            InitializeComponent();

            listuser = new List<WhoVLView.BindObject>();

            // With a null table the message starts hidden; downloadUsersData shows it later on
            // appearance.
            if (list == null)
            {
                emtyListMessage.IsVisible = false;
            }
        }
        protected override void OnAppearing()
        {
            base.OnAppearing();
            Task.Run(async () =>
            {
                await Task.Delay(350);
                downloadUsersData(list);
            });
        }
        void downloadUsersData(Hashtable list)
        {
            // Clearing first keeps repeated appearances from duplicating entries.
            listuser.Clear();
            if (list == null || list.Count < 1)
            {
                Task.Run(() => 
                {
                    // UI changes go through BeginInvokeOnMainThread because this method runs on a
                    // Task.Run thread.
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        AI.IsRunning = false;
                        AI.IsVisible = false;
                        emtyListMessage.IsVisible = true;
                    });
                });
                return;
            }

            foreach (string s in list.Keys)
            {
                UserObject userObject = UserObject.GetUserObjectByAuthId(s);
                int unixtime = 0;
                try
                {
                    // A value that can't be converted leaves unixtime at 0, so that user sorts
                    // after any positive time.
                    unixtime = Convert.ToInt32(list[s]);
                }catch(Exception) { }

                WhoVLView.BindObject bindObject = new WhoVLView.BindObject(userObject, unixtime);

                listuser.Add(bindObject);

                // True only on the last key, so the display runs once per load; with 3 keys, on
                // the third pass.
                if (list.Count == listuser.Count)
                {
                    //Download finished
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        displayAveragelist();
                        AI.IsRunning = false;
                        AI.IsVisible = false;
                    });
                }
            }

        }

        void displayAveragelist()
        {
            listuser.Sort(delegate (WhoVLView.BindObject x, WhoVLView.BindObject y)
            {
                // Comparing y to x gives descending order: times 100 and 200 put 200 first.
                return y.unixtime.CompareTo(x.unixtime);
            });

            // A voter the user cache doesn't hold yet is left out, as MyMatchPage does.
            MatchesView.setTheList(listuser.FindAll(u => u.User != null));
        }

        /// <summary>
        /// The button stays disabled until PushAsync finishes, so a double tap can't push two
        /// pages.
        /// </summary>
        void boost_YourProfile(object sender, EventArgs e)
        {
            (sender as AnimatedButton).IsEnabled = false;
            Task.Run(async () =>
            {
                await Task.Delay(50);
                Device.BeginInvokeOnMainThread(async () =>
                {
                    await Navigation.PushAsync(new BoostYourProfilePage());
                    (sender as AnimatedButton).IsEnabled = true;
                });
            });
        }
    }
}
