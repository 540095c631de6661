/*
 * Code-behind whose click handler opens ForgetPasswordConfirm, which then leads to LoginPage.
 */
using System;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace BrataTec
{
    public partial class ForgetPasswordVerify : ContentPage
    {
        public ForgetPasswordVerify()
        {
            InitializeComponent();
        }
        
        void Handle_Clicked(object sender, System.EventArgs e)
        {
            // Each click builds and pushes a new page instance.
            Navigation.PushAsync(new ForgetPasswordConfirm());
        }

    }
}
