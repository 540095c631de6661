/*
 * Defines a list cell whose tapped user picture opens a picture viewer page for the user id
 * carried in that image's ClassId.
 */
using System;

using Xamarin.Forms;

using BrataTec.Helpers;
using BrataTec.Pages;

namespace BrataTec.Cells
{
    public partial class AllChatCell : ViewCell
    {

        public AllChatCell()
        {
            InitializeComponent();
        }

        void userPicture_Clicked(object sender, EventArgs e)
        {
            // Reading the id from the tapped image itself lets each cell's picture open its own
            // user.
            string userId = (sender as FFImageLoading.Forms.CachedImage).ClassId;

            RoutineManager.Instance.Navigate(sender, new PictureViewerPage(userId));
        }
    }
}
