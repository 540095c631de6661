using System;
using System.Globalization;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using BrataTec.Helpers;
using BrataTec.Models;
using SQLite;

namespace BrataTec
{
    /// <summary>
    /// A user's profile. Every public field is a string named like a ProtoUserObject property,
    /// because JavaObjectWrapper copies public fields by name, as text, to and from Firebase; the
    /// getters below are properties so they stay out of that copy.
    /// </summary>
    public class UserObject
    {
        public string AuthID;
        public string Name;
        public string Email;
        public string Password;
        public string Birthday;
        public string Gender;
        public string PreferGender;
        public string VoteGender;
        public string Credits;
        public string GeoAddress;
        public string Bio;
        public string ImageURL;
        public string Points;
        public string Level;
        public string NotificationsEnabled;
        public string ChatBadge;
        public string Lon;
        public string Lat;
        public string RegTimestamp;

        /// <summary>
        /// Copies each field from the ProtoUserObject property of the same name; returns this user.
        /// </summary>
        public UserObject initWithProtoObject(ProtoUserObject proto)
        {
            foreach (var f in GetType().GetFields())
            {
                f.SetValue(this, typeof(ProtoUserObject).GetProperty(f.Name).GetValue(proto));
            }
            return this;
        }

        /// <summary>
        /// The user from the local SQLite cache, or null when the cache has no row for uid.
        /// </summary>
        public static UserObject GetUserObjectByAuthId(string uid)
        {
            var proto = ProtoUserObject.GetProtoUserObjectByAuthId(uid);
            return proto == null ? null : new UserObject().initWithProtoObject(proto);
        }

        /// <summary>
        /// Never null, so callers may compare it with Equals.
        /// </summary>
        public string getImageURL { get { return ImageURL ?? ""; } }

        public string getName { get { return Name; } }

        public string getAge { get { return GetAge(); } }

        public string getGender { get { return Gender; } }

        public string getLevel { get { return Level; } }

        public string getUserId { get { return AuthID; } }

        public string GetID { get { return AuthID; } }

        public string GetAdress { get { return GeoAddress; } }

        public int GetCredits { get { return ToNumber(Credits); } }

        public int GetPoints { get { return ToNumber(Points); } }

        /// <summary>
        /// Whole years since Birthday, written by RoutineManager.dateFormat; empty when it is not set.
        /// </summary>
        public string GetAge()
        {
            DateTime birthday;
            if (!DateTime.TryParseExact(Birthday, RoutineManager.BirthdayFormat, CultureInfo.InvariantCulture, DateTimeStyles.None, out birthday))
            {
                return "";
            }
            var age = DateTime.Today.Year - birthday.Year;
            if (birthday.AddYears(age) > DateTime.Today)
            {
                age--;
            }
            return age.ToString();
        }

        /// <summary>
        /// A vote: the voted user gains value credits and value points, saved on the server and in
        /// the cache. Returns null: the change is under way.
        /// </summary>
        public string AddCreditsAndPoints(int value, IFirebaseServices firebaseService)
        {
            return update(firebaseService, (user) =>
            {
                user.Points = (user.GetPoints + value).ToString();
                user.Credits = (user.GetCredits + value).ToString();
            });
        }

        /// <summary>
        /// Adds value credits (a negative value spends them) and saves the user on the server and in
        /// the cache. Returns null: the change is under way.
        /// </summary>
        public string addCredits(int value, IFirebaseServices firebaseService)
        {
            return update(firebaseService, (user) => user.Credits = (user.GetCredits + value).ToString());
        }

        /// <summary>
        /// One read of a profile into this phone (and its save) at a time, so none starts from a
        /// copy that another is about to replace.
        /// </summary>
        internal static readonly SemaphoreSlim Reading = new SemaphoreSlim(1);

        /// <summary>
        /// Makes change on this copy at once, then on the profile as the server holds it now, and
        /// saves that on the server and in the cache; this copy and, for the signed-in user,
        /// CurrentUser.User take the saved values (but the flags read from the realtime database).
        /// Fields that change leaves alone keep what others saved meanwhile.
        /// </summary>
        internal string update(IFirebaseServices firebaseService, Action<UserObject> change)
        {
            change(this);
            Task.Run(async () =>
            {
                await Reading.WaitAsync();
                var error = firebaseService.getUser(AuthID, (stored) =>
                {
                    try
                    {
                        change(stored);
                        firebaseService.saveUser(stored);
                        stored.saveLocally();
                        foreach (var user in new[] { this, CurrentUser.User }.Where(u => u?.AuthID == AuthID))
                        {
                            foreach (var f in GetType().GetFields().Where(f => f.Name != nameof(ChatBadge) && f.Name != nameof(NotificationsEnabled)))
                            {
                                f.SetValue(user, f.GetValue(stored));
                            }
                        }
                    }
                    finally
                    {
                        Reading.Release();
                    }
                });
                if (error != null)
                {
                    Reading.Release();
                }
            });
            return null;
        }

        /// <summary>
        /// Writes the user to the local cache, inserting or updating its row by AuthID; null fields
        /// are stored empty, as the server stores them.
        /// </summary>
        internal void saveLocally()
        {
            var proto = new ProtoUserObject();
            foreach (var f in GetType().GetFields())
            {
                typeof(ProtoUserObject).GetProperty(f.Name).SetValue(proto, f.GetValue(this) ?? "");
            }
            var exists = ProtoUserObject.GetProtoUserObjectByAuthId(AuthID);
            using (var connection = new SQLiteConnection(App.DatabasePath))
            {
                connection.CreateTable<ProtoUserObject>();
                if (exists != null)
                {
                    proto.Id = exists.Id;
                    connection.Update(proto);
                }
                else
                {
                    connection.Insert(proto);
                }
            }
        }

        static int ToNumber(string value)
        {
            int number;
            return int.TryParse(value, out number) ? number : 0;
        }
    }
}
