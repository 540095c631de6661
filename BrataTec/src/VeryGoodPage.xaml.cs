using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using System.Threading.Tasks;
using System.Collections.Generic;
using System.Collections;
using static BrataTec.Views.WhoVLView;

namespace BrataTec
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class VeryGoodPage : ContentPage
    {
        Hashtable list = new Hashtable();
        List<BindObject> listuser;
        IFirebaseServices _firebaseService;

        /// <summary>
        /// Keys are the auth ids of the voters; each value is read as that voter's vote time.
        /// </summary>
        public VeryGoodPage(Hashtable list)
        {
            _firebaseService = DependencyService.Get<IFirebaseServices>();
            InitializeComponent();
            this.list = list;
            listuser = new List<BindObject>();

            if (list == null)
            {
                emtyListMessage.IsVisible = false;
            }
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            // The load runs off the UI thread after a short delay, so every change to AI, the
            // message or the list is marshalled back through Device.BeginInvokeOnMainThread.
            Task.Run(async () =>
            {
                await Task.Delay(350);
                downloadUsersData(list);
            });
        }

        void downloadUsersData(Hashtable lis)
        {
            // Each appearance builds the list anew.
            listuser.Clear();
            // A null or empty table stops the spinner and shows the "Nobody voted you yet" message
            // instead of the list.
            if (lis == null || lis.Count < 1)//if there is nobody in liked this profile
            {
                Task.Run(() =>
                {
                    Device.BeginInvokeOnMainThread(async () =>//stop loader and present that message empty in this box
                    {
                        AI.IsRunning = false;
                        AI.IsVisible = false;

                        emtyListMessage.IsVisible = true;
                    });
                });
                return;
            }

            foreach (string userId in lis.Keys)//loop tahrough uid od the users who liked this profile and then bind the object to diplay
            {
                UserObject user = UserObject.GetUserObjectByAuthId(userId);
                
                int unixtime=0;
                try
                {
                    // The table value is converted to an int vote time; if it cannot be converted,
                    // unixtime stays 0 instead of the loop aborting.
                    unixtime = Convert.ToInt32(list[userId]);
                }
                catch (Exception)
                { }

                BindObject userBind = new BindObject(user, unixtime);//prepare the variables
                listuser.Add(userBind);//add to the list
                

                if (lis.Count == listuser.Count)//if all people has downloaded then display the list 
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        displayVeryGoodlist();
                        AI.IsRunning = false;
                        AI.IsVisible = false;
                    });
                }
            }


        }

        void displayVeryGoodlist()//bind them to display
        {
            //sort the list
            listuser.Sort((x, y) => y.unixtime.CompareTo(x.unixtime));

            //bind the list to the flowlistview an display it
            // A voter the user cache doesn't hold yet is left out, as MyMatchPage does.
            MatchesView.setTheList(listuser.FindAll(u => u.User != null));

        }

        void boost_YourProfile(object sender, EventArgs e)//if you dont get enough matches boost your profile 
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
