/*
 * Code-behind for the page that ForgetPasswordVerify pushes; its button handler moves on to
 * LoginPage.
 */
using System;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace BrataTec
{
    public partial class ForgetPasswordConfirm : ContentPage
    {
        public ForgetPasswordConfirm()
        {
            InitializeComponent();
        }

        void verifybuttonClicked(object sender, EventArgs e)
        {
            // Pushes rather than replaces, so earlier pages stay on the stack.
            Navigation.PushAsync(new LoginPage(false));
        }

    }
}
