using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;
using SQLite;

namespace BrataTec.Models
{
    //Prototype UserObject contains a subset of UserObject properties
    public class ProtoUserObject
    {
        /// <summary>
        /// Unique db id of proto user
        /// </summary>
        /// <value>The identifier.</value>
        [PrimaryKey, AutoIncrement]
        public int Id { get; set; }
        /// <summary>
        /// Unique auth identifier of current user
        /// </summary>
        /// <value>The auth identifier.</value>
        [Indexed]
        public string AuthID { get; set; }// Lookup column
        /// <summary>
        /// User full name
        /// </summary>
        /// <value>The name.</value>
        public string Name { get; set; }
        /// <summary>
        /// User Email
        /// </summary>
        public string Email { get; set; }
        /// <summary>
        /// User password
        /// </summary>
        public string Password { get; set; }
        /// <summary>
        /// User birthday
        /// </summary>
        public string Birthday { get; set; }
        /// <summary>
        /// User Gender
        /// </summary>
        public string Gender { get; set; }
        /// <summary>
        /// User search prefered Gender
        /// </summary>
        public string PreferGender { get; set; }
        /// <summary>
        /// User casting vote Gender
        /// </summary>
        public string VoteGender { get; set; }
        /// <summary>
        /// User credits
        /// </summary>
        public string Credits { get; set; }
        /// <summary>
        /// Current user Geo Address
        /// </summary>
        /// <value>The geo address.</value>
        public string GeoAddress { get; set; }
        /// <summary>
        /// User bio description
        /// </summary>
        /// <value>The biography.</value>
        public string Bio { get; set; }
        /// <summary>
        /// User image
        /// </summary>
        /// <value>The image URL.</value>
        public string ImageURL { get; set; }
        /// <summary>
        /// User Voting Points
        /// </summary>
        /// <value>The points.</value>
        public string Points { get; set; }
        /// <summary>
        /// User level
        /// </summary>
        /// <value>The level.</value>
        public string Level { get; set; }
        /// <summary>
        /// To send to user any notifications setting
        /// </summary>
        /// <value>The notifications enabled.</value>
        public string NotificationsEnabled { get; set; }
        /// <summary>
        /// Chat badge count
        /// </summary>
        /// <value>The chat badge.</value>
        public string ChatBadge { get; set; }
        /// <summary>
        /// Geo longitude
        /// </summary>
        /// <value>The lon.</value>
        public string Lon { get; set; }
        /// <summary>
        /// Geo latitude
        /// </summary>
        /// <value>The lat.</value>
        public string Lat { get; set; }
        /// <summary>
        /// Time when this user registered
        /// </summary>
        /// <value>The reg timestamp.</value>
        public string RegTimestamp { get; set; }

        /// <summary>
        /// Returns the first row whose AuthID matches uid, or null when none match. Because LIKE is
        /// used, '%' or '_' in uid act as wildcards.
        /// </summary>
        public static ProtoUserObject GetProtoUserObjectByAuthId(string uid)
        {
            using (var connection = new SQLiteConnection(App.DatabasePath))
            {
                // Creates the table on first use, so the query works on a fresh database.
                connection.CreateTable<ProtoUserObject>();
                var result = connection.Query<ProtoUserObject>("select * from ProtoUserObject where AuthID like ?", uid);
                if (result.Count > 0)
                {
                    try
                    {
                        return result[0];
                    }
                    catch (Exception)
                    {
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Loads every row; the table is created first so an empty database returns an empty list.
        /// </summary>
        public static List<ProtoUserObject> GetAllProtoUserObjects()
        {
            using (var connection = new SQLiteConnection(App.DatabasePath))
            {
                connection.CreateTable<ProtoUserObject>();
                var result = connection.Query<ProtoUserObject>("select * from ProtoUserObject");
                return result;
            }
        }

        /// <summary>
        /// Counts by loading all rows into memory instead of running a count query.
        /// </summary>
        public static int GetCountProtoUserObjects()
        {
            return ProtoUserObject.GetAllProtoUserObjects().Count;
        }
    }
}
