/*
 * Android renderer for the shared ChatEntry control, registered through the assembly attribute.
 * Once the native edit field exists, it sets fixed padding and a transparent background on it.
 */
using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Widget;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using View = Android.Views.View;

[assembly: ExportRenderer(typeof(BrataTec.CustomControls.ChatEntry), typeof(BrataTec.Droid.EntryChat))]
namespace BrataTec.Droid
{
    public class EntryChat : EntryRenderer
    {
        public EntryChat(Context context) : base(context)
        {

        }

        protected override void OnElementChanged(ElementChangedEventArgs<Entry> e)
        {
            base.OnElementChanged(e);

            if (Control != null)
            {
                // Padding is left, top, right, bottom in pixels; the wide 150 on the right keeps
                // typed text well short of the right edge.
                Control.SetPadding(10, 20, 150, 20);
                Control.Background = new ColorDrawable(Android.Graphics.Color.Transparent);  //Hides the underline
            }
        }
    }
}
