using Xamarin.Forms;

namespace BrataTec
{
    /// <summary>
    /// An image that is tapped through the TapGestureRecognizer the XAML gives it.
    /// </summary>
    public class AnimatedImage : Image
    {
    }
}
