/*
 * Code-behind for another list cell, built the same way from compiled XAML.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace BrataTec.Cells
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class OutgoingChatCell : ViewCell
    {
        public OutgoingChatCell()
        {
            InitializeComponent();
        }
    }
}
