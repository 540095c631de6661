using Xamarin.Forms;

namespace BrataTec.Helpers
{
    /// <summary>
    /// The animation played on a tapped button of the top ten.
    /// </summary>
    public class ChatsAnimations
    {
        /// <summary>
        /// A short pulse of the view: it grows and fades a little, then comes back.
        /// </summary>
        public async void Animate(View view)
        {
            await System.Threading.Tasks.Task.WhenAll(view.ScaleTo(1.3, 150), view.FadeTo(0.6, 150));
            await System.Threading.Tasks.Task.WhenAll(view.ScaleTo(1, 150), view.FadeTo(1, 150));
        }
    }
}
