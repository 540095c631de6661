/*
 * Shows the users in a table of auth ids to time values, newest first. The constructor stores the
 * table, and each appearance waits briefly on a background task before calling downloadUsersData.
 * That method turns every entry into a bind object holding the cached user and its time. Once all
 * entries are built, displayGoodlist sorts and filters them on the main thread and hands them to
 * MatchesView. A null or empty table instead hides the activity indicator and shows the empty
 * message.
 */
using System.Collections;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using System.Threading.Tasks;
using System.Collections.Generic;

namespace BrataTec {
    public partial class GoodPagexaml : ContentPage {
        IFirebaseServices _firebaseService;
        Hashtable list = new Hashtable();
        List<Views.WhoVLView.BindObject> listuser;

        public GoodPagexaml(Hashtable list) {
            this.list = list;
            _firebaseService = DependencyService.Get<IFirebaseServices>();

            InitializeComponent();

            listuser = new List<Views.WhoVLView.BindObject>();

            if (list == null) {
                emtyListMessage.IsVisible = false;
            }
        }

        public class BindObject {
            UserObject user;
            public int unixtime;

            public BindObject(UserObject obj, int uni) {
                user = obj;
                unixtime = uni;
            }
        }

        protected override void OnAppearing() {
            base.OnAppearing();

            Task.Run(async () => {
                await Task.Delay(350);

                downloadUsersData(list);
            });

        }

        void downloadUsersData(Hashtable list) {
            // Each appearance builds the list anew.
            listuser.Clear();

            if (list == null || list.Count < 1) {

                Task.Run(() => {
                    Device.BeginInvokeOnMainThread(async () => {
                        AI.IsRunning = false;
                        AI.IsVisible = false;

                        emtyListMessage.IsVisible = true;
                    });
                });

                return;
            }

            // Keys must be strings, and each is an auth id looked up in the user cache.
            foreach (string i in list.Keys) {

                UserObject obj = UserObject.GetUserObjectByAuthId(i);

                int unixtime = 0;
                try {
                    // A missing or non-numeric value leaves the time at 0, so that entry sorts
                    // last.
                    unixtime = System.Convert.ToInt32(list[i]);
                } catch (System.Exception) {

                }

                Views.WhoVLView.BindObject bindobj = new Views.WhoVLView.BindObject(obj, unixtime);


                listuser.Add(bindobj);
                // Hashtable keys are unique, so the counts match only after the last entry is
                // added, and the list is shown once.
                if (list.Count == listuser.Count) {
                    Device.BeginInvokeOnMainThread(() => {
                        displayGoodlist();

                        AI.IsRunning = false;
                        AI.IsVisible = false;
                    });
                }
            }
        }

        void displayGoodlist() {

            // Sorts newest first, so times 300, 100 and 0 come out in that order.
            listuser.Sort((x, y) => y.unixtime.CompareTo(x.unixtime));
            // A voter the user cache doesn't hold yet is left out, as MyMatchPage does.
            MatchesView.setTheList(listuser.FindAll(u => u.User != null));
        }

        void boost_YourProfile(object sender, System.EventArgs e) {

            Task.Run(async () => {
                await Task.Delay(50);

                // The tapped button is enabled again only after the boost page has been pushed.
                Device.BeginInvokeOnMainThread(async () => {
                    await Navigation.PushAsync(new BoostYourProfilePage());

                    (sender as AnimatedButton).IsEnabled = true;
                });
            });
        }
    }
}
