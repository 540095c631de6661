using BrataTec.Helpers;

namespace BrataTec
{
    /// <summary>
    /// One vote, stored by saveVote under iVoted/voterId/mark/votedId and Votes/votedId/mark/voterId
    /// with the time it was made, in Unix seconds.
    /// </summary>
    public class VoteObject
    {
        public string voterId;

        public string mark;

        public string votedId;

        public string unixtime;

        public VoteObject(string mark, string votedId, string voterId)
        {
            this.mark = mark;
            this.votedId = votedId;
            this.voterId = voterId;
            unixtime = RoutineManager.UnixTimeStamp();
        }
    }
}
