/*
 * Android renderer for the shared FacebookLoginButton: when the native control is first needed it
 * builds a Facebook LoginButton, wires it to the Forms element and registers it with the callback
 * manager shared through MainActivity. Right after creation it queues a call to the element's
 * LogOut action on the main thread, so any existing Facebook session is ended when the button
 * first appears. A successful login flows through MyFacebookCallback in two steps: first the token
 * is handed to the element's OnSuccess command, then a Graph "me" request fills name, e-mail and
 * picture and raises OnReady. Touches are reported to the element without being consumed, and
 * Dispose unregisters from the shared callback manager.
 */
using System;

using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using Xamarin.Forms;
using AL = Android.App.Application;
using Xamarin.Forms.Platform.Android;
using System.Threading.Tasks;

using Xamarin.Facebook;
using Xamarin.Facebook.Login.Widget;
using Xamarin.Facebook.Login;

[assembly: ExportRenderer(typeof(BrataTec.FacebookLoginButton), typeof(BrataTec.Droid.FacebookLoginButtonRenderer))]
namespace BrataTec.Droid
{
    public class FacebookLoginButtonRenderer : ViewRenderer
    {
        /// <summary>
        /// Kept so the native LoginButton is created with the same Android context as the renderer.
        /// </summary>
        Context ctx;
        public LoginButton fbLoginbBtnCtrl;
        bool disposed = false;

        public FacebookLoginButtonRenderer(Context ctx) : base(ctx)
        {
            this.ctx = ctx;
        }

        protected override void OnElementChanged(ElementChangedEventArgs<Xamarin.Forms.View> e)
        {
            base.OnElementChanged(e);
            if (Control == null)
            {
                var fbLoginBtnView = e.NewElement as FacebookLoginButton;

                // NativeWithFallback lets the SDK try the installed Facebook app first and fall
                // back to another login path if that fails.
                fbLoginbBtnCtrl = new LoginButton(ctx) { LoginBehavior = LoginBehavior.NativeWithFallback };

                fbLoginBtnView.LogOut = new Action(() =>
                {
                    LoginManager.Instance.LogOut();
                });


                // Yielding inside Task.Run moves the call off this method; LogOut then runs on the
                // UI thread after setup has finished, and it reads the property at that moment, so
                // a replacement action set in the meantime is the one invoked.
                Task.Run(async () =>
                {
                    await Task.Yield();

                    Device.BeginInvokeOnMainThread(() => fbLoginBtnView.LogOut?.Invoke());
                });





                // Read permissions come from the Forms element and must be set before the user
                // presses the button.
                fbLoginbBtnCtrl.SetReadPermissions(fbLoginBtnView.Permissions);
                //  Event handling
                fbLoginbBtnCtrl.RegisterCallback(MainActivity.CallbackManager, new MyFacebookCallback(Element as FacebookLoginButton));

                // SetNativeControl is what makes Control non-null, so the touch listener below can
                // only be attached after it, and the outer null check stops this setup from
                // running again on later element changes.
                SetNativeControl(fbLoginbBtnCtrl);

                Control.SetOnTouchListener(new MyTouchListener(fbLoginBtnView));

            }


        }
        public class MyTouchListener : Java.Lang.Object, Android.Views.View.IOnTouchListener
        {
            FacebookLoginButton fbLoginBtnView;
            public MyTouchListener(FacebookLoginButton fbLoginBtnView)
            {
                this.fbLoginBtnView = fbLoginBtnView;
            }


            public bool OnTouch(Android.Views.View v, MotionEvent e)
            {
                // Only the finger-up event notifies the element, so one tap raises OnTouch once
                // rather than for every move.
                if (e.Action == MotionEventActions.Up)
                {
                    fbLoginBtnView.OnTouch?.Invoke();
                }
                // Returning false leaves the touch unconsumed, so the LoginButton still handles
                // its own click and starts the login.
                return false;
            }
        }
       

        private class MyFacebookCallback : Java.Lang.Object, IFacebookCallback, GraphRequest.IGraphJSONObjectCallback
        {

            FacebookLoginButton view;
            public MyFacebookCallback(FacebookLoginButton view)
            {
                this.view = view;
            }

            /// <summary>
            /// Casts the SDK result to LoginResult, copies the user id and token onto the view, and
            /// returns the token for the OnSuccess command.
            /// </summary>
            public string getAccessToken(Java.Lang.Object result)
            {
                var loginResult = result as LoginResult;
                view.UserId = loginResult.AccessToken.UserId;
                view.Token = loginResult.AccessToken.Token;
                return loginResult.AccessToken.Token;
            }

            public void OnCancel()
            {
                view.OnCancel?.Execute(null);
            }

            public void OnError(FacebookException fbException)
            {
                view.OnError?.Execute(fbException.Message);
                    }

            /// <summary>
            /// After the token is handed on, the profile is read: the e-mail through the Graph "me"
            /// request, whose answer fills the view and raises OnReady.
            /// </summary>
            public void OnSuccess(Java.Lang.Object result)
            {
                view.OnSuccess?.Execute(getAccessToken(result));
                // Passing this as the Graph callback routes the answer to OnCompleted on the same
                // object, which holds the view.
                var request = GraphRequest.NewMeRequest((result as LoginResult).AccessToken, this);
                request.Parameters = new Bundle();
                // The fields parameter limits the answer to id, name and email, the only values
                // OnCompleted reads.
                request.Parameters.PutString("fields", "id,name,email");
                request.ExecuteAsync();
            }

            public void OnCompleted(Org.Json.JSONObject me, GraphResponse response)
            {
                // OptString gives an empty string instead of throwing when a field is absent, for
                // example when the user has not shared an e-mail.
                view.UserName = me.OptString("name");
                view.UserEmail = me.OptString("email");
                // Asks for a 200 by 200 picture; if no current profile is loaded yet, UserPic
                // becomes null.
                view.UserPic = Profile.CurrentProfile?.GetProfilePictureUri(200, 200).ToString();
                view.OnReady?.Execute(null);
            }
        }

        /// <summary>
        /// Unregisters from the shared callback manager so a disposed button receives no further
        /// login results; the disposed flag prevents doing this twice. The base renderer then
        /// releases the rest.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            try
            {
                // The disposing check means cleanup runs only on an explicit dispose, not from the
                // finalizer.
                if (disposing && !this.disposed)
                {
                    if (Control != null)
                    {
                        (Control as LoginButton).UnregisterCallback(MainActivity.CallbackManager);
                        Control.Dispose();
                    }

                    disposed = true;
                }

            }
            catch (Exception)
            {

            }
            // The base renderer is disposed on every call, even after the flag is set or an
            // exception was swallowed above.
            base.Dispose(disposing);
        }




    }

}
