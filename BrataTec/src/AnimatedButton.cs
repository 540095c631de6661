using Xamarin.Forms;

namespace BrataTec
{
    /// <summary>
    /// An image button: its Source is the picture and Clicked runs on a tap.
    /// </summary>
    public class AnimatedButton : ImageButton
    {
    }
}
