using System.Collections.Concurrent;
using BrataTec.Models;
using Xamarin.Forms;

namespace BrataTec.Helpers
{
    /// <summary>
    /// Online presence from the last reports (RoutineManager.ImOnline writes Users/id/LastOnline, in
    /// Unix seconds, every minute): a user reported within the last two minutes is online. The
    /// reports are read in the background, so a getter answers from the last one read.
    /// </summary>
    public class OnlineManager
    {
        public static OnlineManager Instance { get; } = new OnlineManager();

        const long OnlineWindow = 120;

        readonly ConcurrentDictionary<string, long> lastReports = new ConcurrentDictionary<string, long>();

        public Color GetUserOnlineColor(string userId)
        {
            return IsOnline(userId) ? Color.FromHex("#27AE60") : Color.FromHex("#BDBDBD");
        }

        public string GetUserOnlineString(string userId)
        {
            return IsOnline(userId) ? "Online" : "Offline";
        }

        /// <summary>
        /// Reads again the reports of every cached user.
        /// </summary>
        internal void Refresh()
        {
            foreach (var user in ProtoUserObject.GetAllProtoUserObjects())
            {
                read(user.AuthID);
            }
        }

        bool IsOnline(string userId)
        {
            if (userId == null)
            {
                return false;
            }
            read(userId);
            long last;
            return lastReports.TryGetValue(userId, out last) && RoutineManager.UnixTimestamp() - last < OnlineWindow;
        }

        void read(string userId)
        {
            CurrentUser.FirebaseServices.readAnySingleProperty("Users/" + userId + "/LastOnline", (value) =>
            {
                long last;
                if (long.TryParse(value, out last))
                {
                    lastReports[userId] = last;
                }
            });
        }
    }
}
