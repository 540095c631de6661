using Xamarin.Forms;

namespace BrataTec.CustomControls
{
    /// <summary>
    /// The chat's text entry; the Android EntryChat renderer draws it without an underline.
    /// </summary>
    public class ChatEntry : Entry
    {
    }
}
