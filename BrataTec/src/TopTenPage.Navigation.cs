/*
 * Routes taps on the top-ten page to other pages. A face button opens the category chooser, and
 * ten picture handlers each build a picture viewer for the user at a fixed index in listuser. Each
 * picture handler passes that viewer, with the tapped control, to navigate, which forwards both to
 * the shared RoutineManager instance.
 */
using System;
using Xamarin.Essentials;
using BrataTec.Pages;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using FFImageLoading.Forms;
using Plugin.Media;
using Plugin.Media.Abstractions;
using Plugin.InAppBilling;
using System.Net.Http;

namespace BrataTec
{
    public partial class TopTenPage : ContentPage
    {
        /// <summary>
        /// Pushes straight onto this page's own Navigation stack rather than going through navigate
        /// and RoutineManager as the picture handlers do.
        /// </summary>
        private void Facebutton_Clicked(object sender, EventArgs e)
        {
            this.Navigation.PushAsync(new BrataTec.ChooseCategoryPage());
        }

        /// <summary>
        /// Each handler is bound to one ranked slot, so the index must match that slot's position
        /// in listuser. The slots past the entries of listuser are hidden, so they take no tap.
        /// </summary>
        private void userPicture_Clicked(object sender, EventArgs e)
        {
            navigate(sender, new Pages.PictureViewerPage(listuser[0].User.getUserId));
        }

        /// <summary>
        /// The number after Clicked equals the listuser index, so userPicture_Clicked3 opens
        /// listuser[3], the fourth ranked user.
        /// </summary>
        private void userPicture_Clicked1(object sender, EventArgs e)
        {
            navigate(sender, new Pages.PictureViewerPage(listuser[1].User.getUserId));
        }

        private void userPicture_Clicked2(object sender, EventArgs e)
        {
            navigate(sender, new Pages.PictureViewerPage(listuser[2].User.getUserId));
        }

        private void userPicture_Clicked3(object sender, EventArgs e)
        {
            navigate(sender, new Pages.PictureViewerPage(listuser[3].User.getUserId));
        }

        private void userPicture_Clicked4(object sender, EventArgs e)
        {
            navigate(sender, new Pages.PictureViewerPage(listuser[4].User.getUserId));
        }

        private void userPicture_Clicked5(object sender, EventArgs e)
        {
            navigate(sender, new Pages.PictureViewerPage(listuser[5].User.getUserId));
        }

        private void userPicture_Clicked6(object sender, EventArgs e)
        {
            navigate(sender, new Pages.PictureViewerPage(listuser[6].User.getUserId));
        }

        private void userPicture_Clicked7(object sender, EventArgs e)
        {
            navigate(sender, new Pages.PictureViewerPage(listuser[7].User.getUserId));
        }

        private void userPicture_Clicked8(object sender, EventArgs e)
        {
            navigate(sender, new Pages.PictureViewerPage(listuser[8].User.getUserId));
        }

        /// <summary>
        /// The last slot, index nine, is the tenth entry and the end of the ranking.
        /// </summary>
        private void userPicture_Clicked9(object sender, EventArgs e)
        {
            navigate(sender, new Pages.PictureViewerPage(listuser[9].User.getUserId));
        }
        /// <summary>
        /// Every picture handler goes through this method, so changing it changes how all ten slots
        /// navigate.
        /// </summary>
        private void navigate(object button, Page page)
        {
            BrataTec.Helpers.RoutineManager.Instance.Navigate(button, page);
        }
    }
}
