// Stand-in for Firebase.Auth (Xamarin.Firebase.Auth): e-mail/password accounts and Facebook
// credentials, kept in the stand-in's data (member "accounts", uid -> e-mail, password hash,
// Facebook id; and "passwordResets", the codes of the reset mails sent, code -> e-mail). The
// signed-in uid is the phone's own ("currentUser" of Store.Device), kept over restarts. The Facebook access
// token is the one the Xamarin.Facebook stand-in hands out: Base64 of UTF-8 "id;name;email".
using System;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using Android.Gms.Tasks;
using Newtonsoft.Json.Linq;

namespace Firebase.Auth
{
    public class FirebaseAuth : Java.Lang.Object
    {
        const string NoUser = "There is no user record corresponding to this identifier. The user may have been deleted.";
        const string WeakPassword = "The given password is invalid. [ Password should be at least 6 characters ]";
        const string BadCode = "The action code is invalid. This can happen if the code is malformed, expired, or has already been used.";

        public static FirebaseAuth Instance { get; } = new FirebaseAuth();

        /// <summary>
        /// The app is ignored in this stub, so every app shares one instance, unlike Firebase,
        /// which keeps one FirebaseAuth for each app.
        /// </summary>
        public static FirebaseAuth GetInstance(FirebaseApp app) => Instance;

        static JObject Accounts => Store.Member("accounts");
        static JObject Resets => Store.Member("passwordResets");

        public FirebaseUser CurrentUser
        {
            get
            {
                lock (Store.Lock)
                {
                    var uid = (string)Store.Device["currentUser"];
                    return uid != null && Accounts[uid] is JObject a ? new FirebaseUser(uid, (string)a["email"]) : null;
                }
            }
        }

        public async System.Threading.Tasks.Task<IAuthResult> CreateUserWithEmailAndPasswordAsync(string email, string password)
        {
            lock (Store.Lock)
            {
                CheckGiven(email, password);
                if (Find(email) != null)
                    throw new FirebaseAuthException("The email address is already in use by another account.");
                if (password.Length < 6)
                    throw new FirebaseAuthException(WeakPassword);
                var uid = Store.RandomId(28);
                Accounts[uid] = new JObject { ["email"] = email, ["password"] = Hash(password) };
                return SignIn(uid);
            }
        }

        public async System.Threading.Tasks.Task<IAuthResult> SignInWithEmailAndPasswordAsync(string email, string password)
        {
            lock (Store.Lock)
            {
                CheckGiven(email, password);
                var account = Find(email) ?? throw new FirebaseAuthException(NoUser);
                if ((string)account.Value["password"] != Hash(password))
                    throw new FirebaseAuthException("The password is invalid or the user does not have a password.");
                return SignIn(account.Name);
            }
        }

        public Task SignInWithCredential(AuthCredential credential)
        {
            lock (Store.Lock)
            {
                string[] fb;
                try { fb = Encoding.UTF8.GetString(Convert.FromBase64String(credential.Token)).Split(';'); }
                catch (FormatException) { fb = new string[0]; }
                if (fb.Length != 3)
                    return new Task(null, new FirebaseAuthException("The supplied auth credential is malformed or has expired."));
                var account = Accounts.Properties().FirstOrDefault(p => (string)p.Value["facebookId"] == fb[0]);
                if (account == null && Find(fb[2]) != null)
                    return new Task(null, new FirebaseAuthException("An account already exists with the same email address but different sign-in credentials. Sign in using a provider associated with this email address."));
                var uid = account?.Name ?? Store.RandomId(28);
                if (account == null)
                    Accounts[uid] = new JObject { ["email"] = fb[2], ["facebookId"] = fb[0] };
                return new Task((Java.Lang.Object)SignIn(uid));
            }
        }

        public Task SendPasswordResetEmail(string email)
        {
            lock (Store.Lock)
            {
                if (Find(email) == null)
                    return new Task(null, new FirebaseAuthException(NoUser));
                var code = Store.RandomId(20);
                Resets[code] = email;
                Store.Save();
                // The reset mail is only logged here, code included, where Firebase sends it to
                // the address.
                Android.Util.Log.Debug("FirebaseAuth", $"password reset mail to {email}, code {code}");
                return new Task(null);
            }
        }

        public Task VerifyPasswordResetCode(string code)
        {
            lock (Store.Lock)
                return code != null && Resets[code] != null ? new Task((string)Resets[code]) : new Task(null, new FirebaseAuthException(BadCode));
        }

        public Task ConfirmPasswordReset(string code, string newPassword)
        {
            lock (Store.Lock)
            {
                if (code == null || Resets[code] == null)
                    return new Task(null, new FirebaseAuthException(BadCode));
                if (string.IsNullOrEmpty(newPassword) || newPassword.Length < 6)
                    return new Task(null, new FirebaseAuthException(WeakPassword));
                Find((string)Resets[code]).Value["password"] = Hash(newPassword);
                Resets.Remove(code);
                Store.Save();
                return new Task(null);
            }
        }

        public void SignOut()
        {
            lock (Store.Lock)
            {
                Store.Device.Remove("currentUser");
                Store.SaveDevice();
            }
        }

        static void CheckGiven(string email, string password)
        {
            if (string.IsNullOrEmpty(email) || string.IsNullOrEmpty(password))
                throw new ArgumentException("Given String is empty or null");
        }

        static JProperty Find(string email) => Accounts.Properties().FirstOrDefault(p => string.Equals((string)p.Value["email"], email, StringComparison.OrdinalIgnoreCase));

        static string Hash(string password) => Convert.ToBase64String(SHA256.HashData(Encoding.UTF8.GetBytes(password)));

        static AuthResult SignIn(string uid)
        {
            Store.Device["currentUser"] = uid;
            Store.Save();
            Store.SaveDevice();
            return new AuthResult();
        }
    }

    public interface IAuthResult
    {
    }

    class AuthResult : Java.Lang.Object, IAuthResult
    {
    }

    public class FirebaseUser : Java.Lang.Object
    {
        internal FirebaseUser(string uid, string email) { Uid = uid; Email = email; }

        public string Uid { get; }
        public string Email { get; }

        public Task SendEmailVerification()
        {
            // This stub only logs, where Firebase sends a verification mail to the user's address.
            Android.Util.Log.Debug("FirebaseAuth", $"verification mail to {Email}");
            return new Task(null);
        }

        /// <summary>
        /// This stub returns 40 random characters and ignores forceRefresh, unlike Firebase, which
        /// returns a signed ID token and refreshes it when asked or expired.
        /// </summary>
        public async System.Threading.Tasks.Task<GetTokenResult> GetIdTokenAsync(bool forceRefresh) => new GetTokenResult(Store.RandomId(40));
    }

    public class GetTokenResult : Java.Lang.Object
    {
        internal GetTokenResult(string token) { Token = token; }
        public string Token { get; }
    }

    public class AuthCredential : Java.Lang.Object
    {
        internal AuthCredential(string token) { Token = token; }
        internal string Token { get; }
    }

    public class FacebookAuthProvider : Java.Lang.Object
    {
        public static AuthCredential GetCredential(string accessToken) => new AuthCredential(accessToken);
    }

    public class FirebaseAuthException : FirebaseException
    {
        public FirebaseAuthException(string message) : base(message) { }
    }
}
