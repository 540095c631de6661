using System;
using Xamarin.Forms;

namespace BrataTec.Helpers
{
    public class CommonUIManager
    {
        public static CommonUIManager Instance { get; } = new CommonUIManager();

        /// <summary>
        /// Shows a message over the page on top, on the main thread; closed runs once it is
        /// dismissed.
        /// </summary>
        public void ShowWarningWithMessageInWindowStack(string title, string message, string cancel, Action closed)
        {
            Device.BeginInvokeOnMainThread(async () =>
            {
                await Application.Current.MainPage.DisplayAlert(title, message, cancel);
                closed?.Invoke();
            });
        }
    }
}
