using Xamarin.Forms;

namespace BrataTec
{
    /// <summary>
    /// Keys and settings of the app. The Firebase ids, the URL and the policy addresses are neutral
    /// placeholders: the Firebase stand-in and the host's browser accept any value.
    /// </summary>
    public static class Constant
    {
        // Local SQLite file in the app's private folder
        public const string DBName = "Votemee.db3";

        // Firebase project
        public const string FirebaseAppID = "1:000000000000:android:0000000000000000";
        public const string FirebaseApiKey = "placeholder-api-key";
        public const string FirebaseURL = "https://votemee.firebase.example";
        // Firestore profiles live under <FirestoreRoot>/<FirestoreBranch>/Users/<id>
        public const string FirestoreRoot = "Votemee";
        public const string FirestoreBranch = "main";

        // Realtime database branches of the votes: iVoted/<voter>/<mark>/<voted> and Votes/<voted>/<mark>/<voter>
        public const string iVotedKey = "iVoted";
        public const string VotesKey = "Votes";

        // Vote marks; Bought marks a perfect voter unlocked for 1,000 credits, BoughtChat a chat opened
        public const string Perfect = "Perfect";
        public const string VeryGood = "VeryGood";
        public const string Good = "Good";
        public const string Average = "Average";
        public const string Bought = "Bought";
        public const string BoughtChat = "BoughtChat";

        // Application.Properties keys: ten skips a day, 50 votes a day earn 10,000 credits
        public const string TenSkipsCounter = "TenSkipsCounter";
        public const string TenSkipsPerDay = "TenSkipsPerDay";
        public const string DailyVotesDay = "DailyVotesDay";
        public const string DailyVotesCounter = "DailyVotesCounter";

        // Background of seen and not yet seen notifications and chats
        public static readonly Color ColorNotificationSeen = Color.White;
        public static readonly Color ColorNotificationNotSeen = Color.FromHex("#FDE2E2");

        public const string PrivacyPolicyURL = "https://app.example/privacy";
        public const string TermsOfUseURL = "https://app.example/terms";
        public const string HelpAndSupprotURL = "https://app.example/help";
    }
}
