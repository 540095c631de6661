// Stand-in for Xamarin.Facebook (the Facebook Android SDK binding): sign-in, plain. The device's
// Facebook account comes from FACEBOOK_STUB_ACCOUNT ("id;name;email"); unset means the user
// cancels the login. The login "activity" is started through Activity.Current and its result
// comes back through the app's OnActivityResult and the CallbackManager, as on a phone. An
// access token is Base64 of UTF-8 "id;name;email", which the Firebase stand-in's
// FacebookAuthProvider reads, and which the Graph "me" request answers from.
using System;
using System.Collections.Generic;
using System.Text;
using Android.App;
using Android.Content;
using Android.OS;
using Org.Json;

namespace Xamarin.Facebook
{
    public interface ICallbackManager
    {
        bool OnActivityResult(int requestCode, int resultCode, Intent data);
    }

    public static class CallbackManagerFactory
    {
        public static ICallbackManager Create() => new CallbackManagerImpl();
    }

    class CallbackManagerImpl : Java.Lang.Object, ICallbackManager
    {
        internal readonly Dictionary<int, Func<int, Intent, bool>> Callbacks = new Dictionary<int, Func<int, Intent, bool>>();

        public bool OnActivityResult(int requestCode, int resultCode, Intent data) =>
            Callbacks.TryGetValue(requestCode, out var callback) && callback(resultCode, data);
    }

    public interface IFacebookCallback
    {
        void OnCancel();
        void OnError(FacebookException error);
        void OnSuccess(Java.Lang.Object result);
    }

    public class FacebookException : Exception
    {
        public FacebookException(string message) : base(message) { }
    }

    public class AccessToken : Java.Lang.Object
    {
        internal AccessToken(string token, string userId) { Token = token; UserId = userId; }

        public string Token { get; }
        public string UserId { get; }

        /// <summary>The account the token was issued for: id, name, e-mail.</summary>
        internal string[] Account => Encoding.UTF8.GetString(Convert.FromBase64String(Token)).Split(';');
    }

    public class Profile : Java.Lang.Object
    {
        internal Profile(string id) { Id = id; }

        public static Profile CurrentProfile { get; internal set; }

        public string Id { get; }

        public Android.Net.Uri GetProfilePictureUri(int width, int height) =>
            Android.Net.Uri.Parse($"https://graph.facebook.com/{Id}/picture?height={height}&width={width}");
    }

    /// <summary>A Graph API request; only the "me" request: the fields asked for (id,name by default) of the token's account.</summary>
    public class GraphRequest : Java.Lang.Object
    {
        readonly AccessToken accessToken;
        readonly IGraphJSONObjectCallback callback;

        GraphRequest(AccessToken accessToken, IGraphJSONObjectCallback callback) { this.accessToken = accessToken; this.callback = callback; }

        public Bundle Parameters { get; set; }

        public static GraphRequest NewMeRequest(AccessToken accessToken, IGraphJSONObjectCallback callback) => new GraphRequest(accessToken, callback);

        public void ExecuteAsync()
        {
            var me = new JSONObject();
            var account = accessToken.Account;
            foreach (var field in (Parameters?.GetString("fields") ?? "id,name").Split(','))
            {
                var i = Array.IndexOf(new[] { "id", "name", "email" }, field.Trim());
                if (i >= 0)
                    me.Put(field.Trim(), account[i]);
            }
            var context = Application.SynchronizationContext;
            if (context != null)
                context.Post(_ => callback.OnCompleted(me, new GraphResponse()), null);
            else
                callback.OnCompleted(me, new GraphResponse());
        }

        public interface IGraphJSONObjectCallback
        {
            void OnCompleted(JSONObject @object, GraphResponse response);
        }
    }

    public class GraphResponse : Java.Lang.Object
    {
    }
}

namespace Xamarin.Facebook.Login
{
    public enum LoginBehavior { NativeWithFallback }

    public class LoginResult : Java.Lang.Object
    {
        internal LoginResult(AccessToken accessToken) { AccessToken = accessToken; }

        public AccessToken AccessToken { get; }
    }

    public class LoginManager : Java.Lang.Object
    {
        /// <summary>The request code of the login activity (the SDK's 0xface).</summary>
        internal const int RequestCode = 0xface;

        public static LoginManager Instance { get; } = new LoginManager();

        public void LogOut() => Profile.CurrentProfile = null;

        /// <summary>Starts the login activity: the Facebook app signs in the device's account, or the user cancels, after a second as a person takes.</summary>
        internal void LogIn(Activity activity) =>
            activity.StartActivityForResult(new Intent("com.facebook.LOGIN"), RequestCode, intent =>
            {
                System.Threading.Thread.Sleep(1000);
                var account = Environment.GetEnvironmentVariable("FACEBOOK_STUB_ACCOUNT");
                return account == null ? (Result.Canceled, null) : (Result.Ok, new Intent().PutExtra("account", account));
            });

        internal bool OnActivityResult(int resultCode, Intent data, IFacebookCallback callback)
        {
            if (resultCode != (int)Result.Ok)
            {
                callback.OnCancel();
                return true;
            }
            var account = data.GetStringExtra("account").Split(';');
            if (account.Length != 3)
            {
                callback.OnError(new FacebookException("The Facebook account is not id;name;email"));
                return true;
            }
            var token = new AccessToken(Convert.ToBase64String(Encoding.UTF8.GetBytes(string.Join(";", account))), account[0]);
            Profile.CurrentProfile = new Profile(account[0]);
            callback.OnSuccess(new LoginResult(token));
            return true;
        }
    }
}

namespace Xamarin.Facebook.Login.Widget
{
    /// <summary>The Facebook button: a click starts the login.</summary>
    public class LoginButton : Android.Widget.Button
    {
        public LoginButton(Context context) : base(context)
        {
            Click += (s, e) => LoginManager.Instance.LogIn(Activity.Current);
        }

        public LoginBehavior LoginBehavior { get; set; }

        public void SetReadPermissions(params string[] permissions) { }

        public void RegisterCallback(ICallbackManager callbackManager, IFacebookCallback callback) =>
            ((CallbackManagerImpl)callbackManager).Callbacks[LoginManager.RequestCode] = (resultCode, data) => LoginManager.Instance.OnActivityResult(resultCode, data, callback);

        public void UnregisterCallback(ICallbackManager callbackManager) =>
            ((CallbackManagerImpl)callbackManager).Callbacks.Remove(LoginManager.RequestCode);
    }
}
