/*
 * Pairs a UserObject with an integer place, storing both unchanged as the constructor receives
 * them.
 */
using FFImageLoading.Forms;
using Xamarin.Forms;

namespace BrataTec
{
    public partial class TopTenPage : ContentPage
    {
        public class ToptenObject
        {
            public UserObject User { get; set; }
            /// <summary>
            /// A public field, unlike the User property beside it.
            /// </summary>
            public int place;

            public ToptenObject(int place, UserObject user)
            {
                this.User = user;
                this.place = place;
            }
        }
    }
}
