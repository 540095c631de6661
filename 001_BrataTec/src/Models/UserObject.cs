using System;
using System.Globalization;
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
        /// the cache. Returns the service's error, null on success.
        /// </summary>
        public string AddCreditsAndPoints(int value, IFirebaseServices firebaseService)
        {
            Points = (GetPoints + value).ToString();
            return addCredits(value, firebaseService);
        }

        /// <summary>
        /// Adds value credits (a negative value spends them) and saves the user on the server and in
        /// the cache. Returns the service's error, null on success.
        /// </summary>
        public string addCredits(int value, IFirebaseServices firebaseService)
        {
            Credits = (GetCredits + value).ToString();
            var error = firebaseService.saveUser(this);
            saveLocally();
            return error;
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
