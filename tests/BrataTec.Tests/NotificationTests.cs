/*
 * Tests of notifications, levels, online status and event ages. Entries are planted in the server
 * data with PutServerData, and Steps returns one screen text per command. The tests then check the
 * notification list order, which pages taps open, the stored wasSeen and level fields, and the
 * text ages that RoutineManager.EventTimeString and NotificationObject.GetTime give.
 */
using System;
using System.Linq;
using System.Text.RegularExpressions;
using BrataTec.Helpers;
using BrataTec.Models;
using Newtonsoft.Json.Linq;
using Xunit;

namespace BrataTec.Tests
{
    public class NotificationTests
    {
        static readonly string[] ToVoting = { "waitfor PAGE ProfilePage", "tap voting", "tap Start Voting!", "waitfor PAGE VotingPage" };

        /// <summary>
        /// These are the properties of the user's node under UsersNotifications. The Database call
        /// returns null when the node is missing, and the cast then fails.
        /// </summary>
        static JProperty[] Notifications(Phone phone, string email) =>
            ((JObject)phone.Database("UsersNotifications/" + phone.UserId(email))).Properties().ToArray();

        [Fact]
        public void NotificationsListNewestFirstAndATapOpensThePageOfItsKindAndMarksItSeen()
        {
            var phone = Users.Matched();
            var ana = phone.UserId("ana@example.com");
            // The key is the time in milliseconds followed by -top10, with the same milliseconds
            // in the time field. The assertions expect this entry to be listed last, as 1 hour
            // ago.
            var hourAgo = DateTimeOffset.UtcNow.AddHours(-1).ToUnixTimeMilliseconds().ToString();
            phone.PutServerData("UsersNotifications/" + ana + "/" + hourAgo + "-top10", new JObject
            {
                ["title"] = "Top 10!", ["message"] = "You are in the top ten", ["dataObj"] = "Top10", ["userto"] = ana, ["time"] = hourAgo, ["wasSeen"] = "false"
            });

            var steps = phone.Steps(ToVoting, "tap notifications", "waitfor Perfect!", "tap Perfect Match!", "waitfor PAGE MyMatchPage", "back",
                "wait 1", "tap Top 10!", "waitfor PAGE TopTenPage", "back", "wait 1", "back");

            // The assertions read the steps this way: 4 is the voting page with the bubble before
            // the list opens, 6 is the list, and 15 is the voting page after the last back.
            Assert.Contains("notificationbubble:", steps[4]);
            Assert.Matches(@"- [^\n]*\| Perfect Match! \| You and Bob voted each other Perfect! \| (just now|\d+ minutes? ago)\n" +
                @"\s+- [^\n]*\| Your status changed \| People think that your photo is perfect! \| (just now|\d+ minutes? ago)\n" +
                @"\s+- [^\n]*\| Perfect! \| Somebody voted your photo Perfect! \| (just now|\d+ minutes? ago)\n" +
                @"\s+- [^\n]*\| Top 10! \| You are in the top ten \| 1 hour ago\n", steps[6]);
            Assert.Equal("false", (string)phone.Database("Users/" + ana + "/NotificationsEnabled"));
            Assert.Contains("Bob", steps[8]);
            // The list still holds four entries after each visit, so opening one removes nothing.
            Assert.Equal(4, Regex.Matches(steps[10], @"\n\s+- ").Count);
            Assert.StartsWith("PAGE TopTenPage", steps[12]);
            Assert.Equal(4, Regex.Matches(steps[14], @"\n\s+- ").Count);
            Assert.Matches(@"^(ALERT .*\n)*PAGE VotingPage", steps[15]);
            Assert.DoesNotContain("notificationbubble", steps[15]);
            var seen = Notifications(phone, "ana@example.com").ToDictionary(n => (string)n.Value["title"], n => (string)n.Value["wasSeen"]);
            // Only the two tapped entries, Perfect Match! and Top 10!, are marked seen.
            Assert.Equal(new[] { "true", "false", "false", "true" }, new[] { "Perfect Match!", "Your status changed", "Perfect!", "Top 10!" }.Select(t => seen[t]));
        }

        [Fact]
        public void PassingALevelThresholdRaisesTheLevelAndRewardsItOnceAndTheStatusFollowsTheVotes()
        {
            var phone = Users.Matched();
            // The thresholds are 50 and 1000. With 50 points Ana passes only the first, so level 2
            // and a single Level two notification are expected.
            phone.PutServerData("LevelsDescriptions/F/Face", new JObject
            {
                ["50"] = new JObject { ["Title"] = "Level two", ["Message"] = "You reached level 2" },
                ["1000"] = new JObject { ["Title"] = "Level three", ["Message"] = "You reached level 3" }
            });
            string[] profileAgain = { "waitfor PAGE ProfilePage", "wait 1", "tap about", "back" };

            var first = phone.Steps(profileAgain);
            var second = phone.Steps(profileAgain);

            foreach (var steps in new[] { first, second })
                Assert.Contains("creditsLabel: Credits: 11050\n  pointsLabel: Points: 50\n  levelLabel: Level: 2\n", steps[4]);
            var ana = phone.Profile("ana@example.com");
            Assert.Equal(new[] { "2", "11050", "perfect" }, new[] { "Level", "Credits", "Bio" }.Select(k => (string)ana[k]));
            var kinds = Notifications(phone, "ana@example.com").Select(n => (string)n.Value["dataObj"] + ":" + n.Value["title"]).ToArray();
            Assert.Single(kinds, "ChangeLevel:Level two");
            Assert.Single(kinds, k => k.StartsWith("ChangeLevel"));
            Assert.Single(kinds, "ChangeStatus:Your status changed");
        }

        [Fact]
        public void UsersShowOnlineWhileTheirLastReportIsRecentAndANewUserHasNoNotifications()
        {
            var phone = Users.Three();
            // Ranks 1 and 2 put Bob behind chatButton1 and Cid behind chatButton2.
            phone.PutServerData("TopTen/M", new JObject { ["1"] = phone.UserId("bob@example.com"), ["2"] = phone.UserId("cid@example.com") });
            var now = DateTimeOffset.UtcNow.ToUnixTimeSeconds();
            // LastOnline is in Unix seconds. A report 30 seconds old must show Online and one 180
            // seconds old Offline.
            phone.PutServerData("Users/" + phone.UserId("bob@example.com") + "/LastOnline", (now - 30).ToString());
            phone.PutServerData("Users/" + phone.UserId("cid@example.com") + "/LastOnline", (now - 180).ToString());

            // In this script, steps[6] is the empty notification list and steps[20] is the
            // all-chats list after waitfor Offline.
            var steps = phone.Steps(ToVoting, "tap notifications", "waitfor Nothing to show yet", "back", "tap topTenButton", "waitfor Cid",
                "tap chatButton1", "tap chatButton1", "waitfor PAGE ChatPage", "back", "tap chatButton2", "tap chatButton2", "waitfor PAGE ChatPage",
                "back", "back", "tap allChatsButton", "waitfor Offline");

            Assert.Contains("informationLabel: Nothing to show yet", steps[6]);
            Assert.Matches(@"- [^\n]*\| Bob \| Online\n", steps[20]);
            Assert.Matches(@"- [^\n]*\| Cid \| Offline\n", steps[20]);
        }

        [Fact]
        public void EventTimesAreCutFromMillisecondsAndToldAsAges()
        {
            var now = DateTimeOffset.UtcNow.ToUnixTimeSeconds();
            // Each step up in unit sits at its boundary. For example, 58 seconds is still just now
            // while 60 is 1 minute ago, and 86398 seconds is 23 hours ago while 86400 is 1 day
            // ago.
            var told = new[] { 58, 60, 3598, 3600, 86398, 86400, 3 * 86400 }.Select(ago => RoutineManager.EventTimeString(now - ago));
            Assert.Equal(new[] { "just now", "1 minute ago", "59 minutes ago", "1 hour ago", "23 hours ago", "1 day ago", "3 days ago" }, told);
            // The stored time is milliseconds: the seconds followed by 999. Cut back to seconds it
            // is 7200 seconds old, which reads as 2 hours ago.
            Assert.Equal("2 hours ago", new NotificationObject { time = (now - 7200) + "999" }.GetTime);
        }
    }
}
