/*
 * Code-behind for a page that only loads its XAML-defined layout.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace BrataTec
{
    public partial class FiltersPage:ContentPage
    {
        public FiltersPage()
        {
            InitializeComponent();
        }
    }
}
