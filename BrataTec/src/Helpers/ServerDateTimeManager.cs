namespace BrataTec.Helpers
{
    /// <summary>
    /// The time that purchases are stamped with.
    /// </summary>
    public class ServerDateTimeManager
    {
        public static ServerDateTimeManager Instance { get; } = new ServerDateTimeManager();

        /// <summary>
        /// Now in Unix seconds.
        /// </summary>
        public long GetCurrentTimeStamp()
        {
            return RoutineManager.UnixTimestamp();
        }
    }
}
