using System.Linq;

namespace BrataTec.Helpers
{
    /// <summary>
    /// The signed-in user's status word (Bio): the vote they received most, "perfect", "very good",
    /// "good" or "average" (a tie goes to the better vote); empty with no votes.
    /// </summary>
    public class StatusManager
    {
        public static StatusManager Instance { get; } = new StatusManager();

        /// <summary>
        /// Sets Bio from the downloaded who-voted-me lists (nothing happens before they are
        /// downloaded); a new word is saved and the user gets a ChangeStatus notification.
        /// </summary>
        public void Refresh()
        {
            var me = CurrentUser.User;
            var lists = ListsManager.Instance;
            var votes = new[] { lists.WhoVotedMePerfectList, lists.WhoVotedMeVerygoodList, lists.WhoVotedMeGoodList, lists.WhoVotedMeEverageList };
            if (me == null || votes.Contains(null))
            {
                return;
            }
            var words = new[] { "perfect", "very good", "good", "average" };
            var most = votes.Select((list, i) => new { list.Count, Word = words[i] }).OrderByDescending(v => v.Count).First();
            var bio = most.Count == 0 ? "" : most.Word;
            if (bio == (me.Bio ?? ""))
            {
                return;
            }
            me.update(CurrentUser.FirebaseServices, (user) => user.Bio = bio);
            if (bio != "")
            {
                RoutineManager.Instance.Notify(me.AuthID, "ChangeStatus", me.AuthID, "Your status changed", "People think that your photo is " + bio + "!");
            }
        }
    }
}
