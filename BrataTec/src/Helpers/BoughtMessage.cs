namespace BrataTec.Helpers
{
    /// <summary>
    /// The message shown when a chat of the top ten has been recorded as open.
    /// </summary>
    public static class BoughtMessage
    {
        public const string TITLE_HEADER = "Chat";

        public const string MESSAGE2 = "The chat with this person is open now. Tap the chat button again to start it.";
    }
}
