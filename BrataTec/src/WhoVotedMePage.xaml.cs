/*
 * Shows the current user's photo and a vote summary, then fills four counters with the sizes of
 * vote lists fetched through the ListsManager singleton. Each tap on a category frame plays a
 * short scale pulse and pushes a page built from the matching WhoVotedMe list that ListsManager
 * holds. Two animated buttons open the boost page. Every handler disables its sender before
 * navigating and re-enables it once PushAsync returns.
 */
using System;
using System.Threading.Tasks;
using BrataTec.Helpers;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace BrataTec
{
    //| PERFECT | VERY GOOD | GOOD | AVERAGE
    public partial class WhoVotedMePage : ContentPage
    {

        public WhoVotedMePage()
        {
            InitializeComponent();
            userImage.Source = CurrentUser.User.getImageURL;

            // An empty bio together with zero points is treated as "no votes". Otherwise the bio
            // is shown as the verdict, placed between two fixed strings in separate labels.
            if (string.IsNullOrEmpty(CurrentUser.User.Bio) && CurrentUser.User.GetPoints == 0)
            {
                username.Text = CurrentUser.User.Name + ", nobody voted you yet!";
            }
            else
            {
                username.Text = "People think that your photo is";
                status.Text = CurrentUser.User.Bio;
                lookingtxt.Text = "!";
            }



            // The four downloads are started without being awaited, and each callback sets only
            // its own counter, so the counters can fill in any order after the constructor
            // returns.
            ListsManager.Instance.DownloadPerfectList(obj =>
            {
                PerfectsNumber.Text = obj.Count.ToString() ?? "";
            });

            ListsManager.Instance.DownloadVerygoodList(obj =>
            {
                VerygoodNumber.Text = obj.Count.ToString() ?? "";
            });

            ListsManager.Instance.DownloadGoodList(obj =>
            {
                GoodNumber.Text = obj.Count.ToString() ?? "";
            });

            ListsManager.Instance.DownloadEverageList(obj =>
            {
                EverageNumber.Text = obj.Count.ToString() ?? "";
            });

        }

        /// <summary>
        /// Unlike the other category handlers, this one has no delay or thread hop: it animates and
        /// navigates directly in the event handler.
        /// </summary>
        async void clicked_verygood(object sender, EventArgs e)
        {
            (sender as Frame).IsEnabled = false;
            // An animation failure is swallowed so that navigation still takes place.
            try
            {
                await verygood.ScaleTo(1.2, 10U);
                await verygood.ScaleTo(1, 10U);
            }
            catch (Exception)
            {
            }
            // The list is read from ListsManager when the frame is tapped, so the pushed page gets
            // whatever the property holds at that moment.
            await Navigation.PushAsync(new VeryGoodPage(ListsManager.Instance.WhoVotedMeVerygoodList));
            (sender as Frame).IsEnabled = true;
        }

        /// <summary>
        /// Behaves the same as AnimatedButton_Clicked; both open a new BoostYourProfilePage.
        /// </summary>
        private void boost_Profile(object sender, EventArgs e)
        {
            (sender as AnimatedButton).IsEnabled = false;

            // The 50 ms wait runs on a pool thread, so the push has to be marshalled back to the
            // main thread before it touches navigation.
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

        private void clicked_pefect(object sender, EventArgs e)
        {

            (sender as Frame).IsEnabled = false;

            Task.Run(async () =>
            {
                await Task.Delay(50);
                Device.BeginInvokeOnMainThread(async () =>
                {

                    try
                    {
                        await perfect.ScaleTo(1.2, 10U);
                        await perfect.ScaleTo(1, 10U);
                    }
                    catch (Exception)
                    {
                    }

                    // The sender is re-enabled only after the push completes, so it stays disabled
                    // while the page transition runs.
                    await Navigation.PushAsync(new MyMatchPage(ListsManager.Instance.WhoVotedMePerfectList));
                    (sender as Frame).IsEnabled = true;
                });
            });
        }

        /// <summary>
        /// As in the perfect handler, the frame is off until the page has been pushed, so quick
        /// repeated taps push it once.
        /// </summary>
        private void clicked_good(object sender, EventArgs e)
        {
            (sender as Frame).IsEnabled = false;
            Task.Run(async () =>
            {
                await Task.Delay(50);
                Device.BeginInvokeOnMainThread(async () =>
                {

                    try
                    {
                        await good.ScaleTo(1.2, 10U);
                        await good.ScaleTo(1, 10U);
                    }
                    catch (Exception)
                    {
                    }

                    // Passes the good-vote list that ListsManager holds at this point to the new
                    // page.
                    await Navigation.PushAsync(new GoodPagexaml(ListsManager.Instance.WhoVotedMeGoodList));
                    (sender as Frame).IsEnabled = true;
                });

            });
        }

        private void clicked_average(object sender, EventArgs e)
        {
            (sender as Frame).IsEnabled = false;
            Task.Run(async () =>
            {
                await Task.Delay(50);
                Device.BeginInvokeOnMainThread(async () =>
                {
                    try
                    {
                        await average.ScaleTo(1.2, 10U);
                        await average.ScaleTo(1, 10U);
                    }
                    catch (Exception)
                    {
                    }
                    // The average counter and page both use ListsManager's "Everage" members,
                    // spelled that way in the code.
                    await Navigation.PushAsync(new AveragePage(ListsManager.Instance.WhoVotedMeEverageList));
                    (sender as Frame).IsEnabled = true;
                });
            });
        }

        /// <summary>
        /// Same 50 ms delayed, main-thread push as boost_Profile. The button stays disabled until
        /// BoostYourProfilePage has been pushed.
        /// </summary>
        private void AnimatedButton_Clicked(object sender, EventArgs e)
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
