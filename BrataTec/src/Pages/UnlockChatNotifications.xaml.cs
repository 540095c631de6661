/*
 * Xamarin.Forms content view whose layout comes entirely from its XAML markup.
 */
using Newtonsoft.Json;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace BrataTec.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class UnlockChatNotifications : ContentView
	{
		public UnlockChatNotifications ()
		{
			// Builds the XAML-declared controls; named elements stay null until this runs.
			InitializeComponent ();
		}
    }
}
