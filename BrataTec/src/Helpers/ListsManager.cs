using System;
using System.Collections;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading;
using BrataTec.Models;

namespace BrataTec.Helpers
{
    /// <summary>
    /// The signed-in user's lists as the service returns them: user id to the time of the vote (Unix
    /// seconds text), or to the GiftObject for the gifts. The vote lists stay null until their first
    /// download; the others start empty.
    /// </summary>
    public class ListsManager
    {
        public static ListsManager Instance { get; } = new ListsManager();

        public Hashtable WhoVotedMePerfectList;
        public Hashtable WhoVotedMeVerygoodList;
        public Hashtable WhoVotedMeGoodList;
        public Hashtable WhoVotedMeEverageList;

        public Hashtable WhoIVotedPerfectList;
        public Hashtable WhoIVotedVeryGoodList;
        public Hashtable WhoIVotedGoodList;
        public Hashtable WhoIVotedEverageList;

        // Perfect voters I uncovered, chats I opened, chats opened with me, gifts sent to me
        public Hashtable WhoIBoughtList = new Hashtable();
        public Hashtable WhoIBoughtChatList = new Hashtable();
        public Hashtable WhoBoughtMeChatList = new Hashtable();
        public Hashtable WhoSendMeGiftList = new Hashtable();

        /// <summary>
        /// The signed-in user's chats, newest message first, kept current while the app runs.
        /// </summary>
        public ObservableCollection<Chat> MyChatList { get; } = new ObservableCollection<Chat>();

        /// <summary>
        /// Called after each change of MyChatList.
        /// </summary>
        public Action chatRefreshDelegate;

        string chatsUserId;

        IFirebaseServices _firebaseService
        {
            get { return CurrentUser.FirebaseServices; }
        }

        string userId
        {
            get { return _firebaseService.GetUserId(); }
        }

        public void DownloadPerfectList(Action<Hashtable> ready = null)
        {
            _firebaseService.getWhoVotedMe(Constant.Perfect, userId, (list) => { WhoVotedMePerfectList = list; ready?.Invoke(list); });
        }

        public void DownloadVerygoodList(Action<Hashtable> ready = null)
        {
            _firebaseService.getWhoVotedMe(Constant.VeryGood, userId, (list) => { WhoVotedMeVerygoodList = list; ready?.Invoke(list); });
        }

        public void DownloadGoodList(Action<Hashtable> ready = null)
        {
            _firebaseService.getWhoVotedMe(Constant.Good, userId, (list) => { WhoVotedMeGoodList = list; ready?.Invoke(list); });
        }

        public void DownloadEverageList(Action<Hashtable> ready = null)
        {
            _firebaseService.getWhoVotedMe(Constant.Average, userId, (list) => { WhoVotedMeEverageList = list; ready?.Invoke(list); });
        }

        public void DownloadWhoIVotedPerfectList(Action<Hashtable> ready = null)
        {
            _firebaseService.getWhoIVoted(Constant.Perfect, userId, (list) => { WhoIVotedPerfectList = list; ready?.Invoke(list); });
        }

        public void DownloadBoughtList(Action<Hashtable> ready = null)
        {
            _firebaseService.getWhoIVoted(Constant.Bought, userId, (list) => { WhoIBoughtList = list; ready?.Invoke(list); });
        }

        public void DownloadBoughtChatList(Action<Hashtable> ready = null)
        {
            _firebaseService.getWhoIVoted(Constant.BoughtChat, userId, (list) => { WhoIBoughtChatList = list; ready?.Invoke(list); });
        }

        public void DownloadWhoBoughtMeChatList()
        {
            _firebaseService.getWhoVotedMe(Constant.BoughtChat, userId, (list) => { WhoBoughtMeChatList = list; });
        }

        public void DownloadGiftList()
        {
            _firebaseService.getUsersGifts(userId, (list) => { WhoSendMeGiftList = list; });
        }

        /// <summary>
        /// The four lists of whom the user voted.
        /// </summary>
        public void DownloadiVote()
        {
            DownloadWhoIVotedPerfectList();
            _firebaseService.getWhoIVoted(Constant.VeryGood, userId, (list) => { WhoIVotedVeryGoodList = list; });
            _firebaseService.getWhoIVoted(Constant.Good, userId, (list) => { WhoIVotedGoodList = list; });
            _firebaseService.getWhoIVoted(Constant.Average, userId, (list) => { WhoIVotedEverageList = list; });
        }

        /// <summary>
        /// Every list of the signed-in user, and MyChatList kept current from now on. Once the four
        /// who-voted-me lists are in, the status word follows them.
        /// </summary>
        public void DownloadAll()
        {
            int voteLists = 4;
            Action<Hashtable> voteListReady = (list) =>
            {
                if (Interlocked.Decrement(ref voteLists) == 0)
                {
                    StatusManager.Instance.Refresh();
                }
            };
            DownloadPerfectList(voteListReady);
            DownloadVerygoodList(voteListReady);
            DownloadGoodList(voteListReady);
            DownloadEverageList(voteListReady);
            DownloadiVote();
            DownloadBoughtList();
            DownloadBoughtChatList();
            DownloadWhoBoughtMeChatList();
            DownloadGiftList();

            var id = userId;
            if (id == null || id == chatsUserId)
            {
                return;
            }
            chatsUserId = id;
            _firebaseService.GetChatsAutorefresh(id, (chats) =>
            {
                // A listener of an account signed out since then is ignored.
                if (id != userId)
                {
                    return;
                }
                MyChatList.Clear();
                foreach (var chat in chats.OrderByDescending(c => c.LastMesssageDatetime))
                {
                    chat.RespondentUser = UserObject.GetUserObjectByAuthId(chat.GetUserRespondentId);
                    MyChatList.Add(chat);
                }
                chatRefreshDelegate?.Invoke();
            });
        }
    }
}
