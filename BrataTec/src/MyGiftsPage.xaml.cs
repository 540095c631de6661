/*
 * Shows the gift page laid out in its XAML, which the constructor builds.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace BrataTec
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MyGiftsPage : ContentPage
    {
        public MyGiftsPage()
        {
            InitializeComponent();
        }
    }
}
