/*
 * Xamarin.Forms page whose UI comes from XAML compiled at build time.
 */
using Xamarin.Forms.Xaml;

namespace BrataTec
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class PrivacyPolicyPage : Xamarin.Forms.ContentPage
	{
		public PrivacyPolicyPage()
		{
			InitializeComponent();
		}
	}
}
