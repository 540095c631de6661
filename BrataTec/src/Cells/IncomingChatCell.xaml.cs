/*
 * Code-behind for a list cell whose layout is defined in compiled XAML.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace BrataTec.Cells
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class IncomingChatCell : ViewCell
	{
		public IncomingChatCell()
		{
			InitializeComponent();
		}
	}
}
