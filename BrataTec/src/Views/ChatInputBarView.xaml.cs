/*
 * Runs the page view model's send command when the text entry completes, then clears the entry; on
 * iOS the bar's height follows the entry's height.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using BrataTec.ViewModels;
using BrataTec.CustomControls;

namespace BrataTec.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ChatInputBarView : ContentView
    {
        public ChatInputBarView()
        {
            InitializeComponent();

            // On iOS the bar's requested height tracks the entry's height one way.
            if (Device.RuntimePlatform == "iOS")
                SetBinding(HeightRequestProperty, new Binding(nameof(Height), BindingMode.OneWay, source: chatTextInput));           
        }

        public void Handle_Completed(object sender, EventArgs e)
        {
            // required on iOS
            if (Device.RuntimePlatform == "iOS")                          
                chatTextInput.Focus();
            
            (Parent.Parent.BindingContext as ChatPageViewModel).OnSendCommand.Execute(null);
            chatTextInput.Text = "";
        }

        public void UnFocusEntry()
        {
            chatTextInput?.Unfocus();
        }
    }
}
