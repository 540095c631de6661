using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using BrataTec.Models;
using Xamarin.Forms;

namespace BrataTec.Helpers
{
    /// <summary>
    /// The voting queue and the votes. The queue is made from the local cache: the users of the
    /// gender the signed-in user votes, without that user, or every user for a guest; users not yet
    /// shown come first. The cards go round it.
    /// </summary>
    public class VotingPageDataManager
    {
        public static VotingPageDataManager Instance { get; } = new VotingPageDataManager();

        /// <summary>
        /// Runs each time the users have been downloaded into the cache.
        /// </summary>
        public static Action loadingOperator = Instance.LoadUsersOfGender;

        List<UserObject> queue;
        string queueOwner;
        int currentIndex;
        readonly HashSet<string> showed = new HashSet<string>();

        /// <summary>
        /// Copies the users into the local cache (and again whenever they change on the server),
        /// then runs loadingOperator.
        /// </summary>
        public void LoadingOperatorStart()
        {
            CurrentUser.FirebaseServices.DownloadUsers(() => loadingOperator?.Invoke());
        }

        /// <summary>
        /// Makes the queue for the signed-in user (or the guest) from the cache; the card shown now
        /// keeps its place. Also refreshes the online reports of the users.
        /// </summary>
        public void LoadUsersOfGender()
        {
            var me = CurrentUser.User;
            var shownId = queue != null && queue.Count > 0 ? queue[currentIndex % queue.Count].AuthID : null;
            var users = ProtoUserObject.GetAllProtoUserObjects().Select(p => new UserObject().initWithProtoObject(p));
            var list = users.Where(u => me == null || (u.AuthID != me.AuthID && u.Gender == me.VoteGender))
                .OrderBy(u => showed.Contains(u.AuthID)).ToList();
            currentIndex = Math.Max(list.FindIndex(u => u.AuthID == shownId), 0);
            queue = list;
            queueOwner = me?.AuthID;
            OnlineManager.Instance.Refresh();
        }

        /// <summary>
        /// The user on the card now; null when the queue is empty.
        /// </summary>
        public UserObject currentUser
        {
            get { return userAt(currentIndex); }
        }

        public UserObject nextUser
        {
            get { return userAt(currentIndex + 1); }
        }

        UserObject userAt(int index)
        {
            if (queue == null || queueOwner != CurrentUser.User?.AuthID)
            {
                LoadUsersOfGender();
            }
            return queue.Count == 0 ? null : queue[index % queue.Count];
        }

        public void IncrementCurrentIndex()
        {
            currentIndex++;
        }

        /// <summary>
        /// Marks the user as shown, so a new queue puts the users not shown yet first.
        /// </summary>
        public void ShowedUser(string authId)
        {
            showed.Add(authId);
        }

        public void VoteEverage(string votedId)
        {
            vote(Constant.Average, votedId, ListsManager.Instance.WhoIVotedEverageList);
        }

        public void VoteGood(string votedId)
        {
            vote(Constant.Good, votedId, ListsManager.Instance.WhoIVotedGoodList);
        }

        public void VoteVerygood(string votedId)
        {
            vote(Constant.VeryGood, votedId, ListsManager.Instance.WhoIVotedVeryGoodList);
        }

        /// <summary>
        /// Stores the perfect vote, then calls back with votedId when votedId had voted the user
        /// perfect already (a perfect match), else with null. The vote enters WhoIVotedPerfectList
        /// only after the callback's main-thread work, which reads whether it was there before.
        /// </summary>
        public void VotePerfect(Action<string> callback, string votedId)
        {
            var lists = ListsManager.Instance;
            lists.DownloadWhoIVotedPerfectList((mine) =>
            {
                lists.DownloadPerfectList((votedMe) =>
                {
                    vote(Constant.Perfect, votedId, null);
                    callback?.Invoke(votedMe.ContainsKey(votedId) ? votedId : null);
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        mine[votedId] = RoutineManager.UnixTimeStamp();
                    });
                });
            });
        }

        /// <summary>
        /// Stores the vote both ways, adds it to the user's list and counts it for the day: the 50th
        /// vote of a day adds 10,000 credits to the voter.
        /// </summary>
        void vote(string mark, string votedId, Hashtable list)
        {
            var me = CurrentUser.User;
            var voteObject = new VoteObject(mark, votedId, me.AuthID);
            CurrentUser.FirebaseServices.saveVote(voteObject);
            if (list != null)
            {
                list[votedId] = voteObject.unixtime;
            }

            var properties = Application.Current.Properties;
            var day = me.AuthID + " " + RoutineManager.dateFormat(DateTime.Today);
            if (!properties.ContainsKey(Constant.DailyVotesDay) || !day.Equals(properties[Constant.DailyVotesDay]))
            {
                properties[Constant.DailyVotesDay] = day;
                properties[Constant.DailyVotesCounter] = 0;
            }
            int votes = Convert.ToInt32(properties[Constant.DailyVotesCounter]) + 1;
            properties[Constant.DailyVotesCounter] = votes;
            Application.Current.SavePropertiesAsync();
            if (votes == 50)
            {
                me.addCredits(10000, CurrentUser.FirebaseServices);
            }
        }

        /// <summary>
        /// Downloads again the perfect lists and the bought lists, after a purchase.
        /// </summary>
        public void UpdatePerfectAndBoughtLists()
        {
            var lists = ListsManager.Instance;
            lists.DownloadPerfectList();
            lists.DownloadWhoIVotedPerfectList();
            lists.DownloadBoughtList();
            lists.DownloadBoughtChatList();
            lists.DownloadWhoBoughtMeChatList();
        }

        /// <summary>
        /// The picture address of a cached user; null when there is none.
        /// </summary>
        public string PictureOf(string userId)
        {
            var user = UserObject.GetUserObjectByAuthId(userId);
            return string.IsNullOrEmpty(user?.ImageURL) ? null : user.ImageURL;
        }
    }
}
