/*
 * Holds no behavior of its own. The four ICommand properties are bindable, stored with GetValue
 * and SetValue so a page can bind its handlers to them. OnTouch, LogOut, Permissions and the user
 * fields are plain properties that take no part in binding.
 */
using System;
using System.Windows.Input;
using Xamarin.Forms;

namespace BrataTec
{
    /// <summary>
    /// The Facebook login button; its renderer runs the SDK's login and reports through the
    /// commands and fills the user's data.
    /// </summary>
    public class FacebookLoginButton : View
    {
        public static readonly BindableProperty OnSuccessProperty =
            BindableProperty.Create(nameof(OnSuccess), typeof(ICommand), typeof(FacebookLoginButton));

        public static readonly BindableProperty OnErrorProperty =
            BindableProperty.Create(nameof(OnError), typeof(ICommand), typeof(FacebookLoginButton));

        public static readonly BindableProperty OnReadyProperty =
            BindableProperty.Create(nameof(OnReady), typeof(ICommand), typeof(FacebookLoginButton));

        public static readonly BindableProperty OnCancelProperty =
            BindableProperty.Create(nameof(OnCancel), typeof(ICommand), typeof(FacebookLoginButton));

        public ICommand OnSuccess
        {
            get { return (ICommand)GetValue(OnSuccessProperty); }
            set { SetValue(OnSuccessProperty, value); }
        }

        public ICommand OnError
        {
            get { return (ICommand)GetValue(OnErrorProperty); }
            set { SetValue(OnErrorProperty, value); }
        }

        public ICommand OnReady
        {
            get { return (ICommand)GetValue(OnReadyProperty); }
            set { SetValue(OnReadyProperty, value); }
        }

        public ICommand OnCancel
        {
            get { return (ICommand)GetValue(OnCancelProperty); }
            set { SetValue(OnCancelProperty, value); }
        }

        /// <summary>
        /// Plain actions, not bindable, so only code can set them, and nothing in this class
        /// invokes them.
        /// </summary>
        public Action OnTouch { get; set; }
        public Action LogOut { get; set; }

        /// <summary>
        /// Each instance gets its own array holding these two permission names by default.
        /// </summary>
        public string[] Permissions { get; set; } = { "public_profile", "email" };

        /// <summary>
        /// These have no change notification, so a binding to them does not update when they are
        /// filled.
        /// </summary>
        public string UserId { get; set; }
        public string Token { get; set; }
        public string UserName { get; set; }
        public string UserEmail { get; set; }
        public string UserPic { get; set; }
    }
}
