/*
 * Voting tests on copies of a phone where Ana, Bob and Carl signed up with photos and logged out.
 * Each test drives the host, splits its output into screens, and checks them against the realtime
 * database and the Firestore profiles. Voters builds that phone on first use and supplies command
 * sequences whose waits let each card take input. Screens are numbered by command, so a test reads
 * commands.Count right after adding a command to find the screen that command printed.
 * SetProperties edits the app's saved properties between runs, putting the daily counters in a
 * chosen state.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using System.Text.RegularExpressions;
using Xunit;

namespace BrataTec.Tests
{
    /// <summary>
    /// One phone made once per test run with three users made through the app, each with a photo:
    /// Ana (a woman), then Bob and Carl (men); all logged out. Each test plays on its own copy.
    /// </summary>
    static class Voters
    {
        public const string Ana = "ana@votes.test", Bob = "bob@votes.test", Carl = "carl@votes.test";

        static readonly Lazy<Phone> world = new Lazy<Phone>(() =>
        {
            var phone = new Phone();
            phone.HasPicture();
            // Each user signs up, adds the picture and logs out, so every copy starts on the login
            // page.
            phone.Run(new[] { ("Ana", Ana, true), ("Bob", Bob, false), ("Carl", Carl, false) }
                .SelectMany(u => Phone.SignUp(u.Item1, u.Item2, u.Item3).Concat(Phone.AddPhoto).Concat(Phone.LogOut)));
            return phone;
        });

        public static Phone Copy() => world.Value.Copy();

        /// <summary>From the login page: signs in and opens VotingPage; its first card takes input a second later.</summary>
        public static string[] StartVoting(string email) =>
            Phone.SignIn(email).Concat(new[] { "waitfor PAGE ProfilePage", "tap voting", "tap Start Voting!", "wait 1.5" }).ToArray();

        /// <summary>From VotingPage: back to the profile page, then log out.</summary>
        public static readonly string[] Leave = { "tap more", "waitfor PAGE ProfilePage", "tap logout", "waitfor Create New Account" };

        /// <summary>A tap on a card's button, then the wait until the next card takes input.</summary>
        public static string[] Vote(string button) => new[] { "tap " + button, "wait 1.5" };

        /// <summary>The screens printed: [0] at start, [k] after the k-th command.</summary>
        public static string[] Screens(string output) => Regex.Split(output, "(?m)^(?=PAGE )").Skip(1).ToArray();

        /// <summary>The name on the top card (the card drawn last) of a VotingPage screen.</summary>
        public static string TopCard(string screen) => Regex.Matches(screen, @"userNameLabel: (\w+)").Last().Groups[1].Value;
    }

    public class VotingTests
    {
        /// <summary>Changes the app's Application.Properties file as the app keeps it.</summary>
        static void SetProperties(Phone phone, Action<Dictionary<string, object>> change)
        {
            // The file must already exist, as it does on copies of the prepared phone; changes are
            // made between runs, while no host is running.
            var file = Path.Combine(phone.Home, "Documents", "PropertyStore.forms");
            var serializer = new DataContractSerializer(typeof(Dictionary<string, object>));
            Dictionary<string, object> properties;
            using (var stream = File.OpenRead(file))
                properties = (Dictionary<string, object>)serializer.ReadObject(stream);
            // The whole dictionary is read, changed in place and written back over the file, so
            // keys the change leaves alone keep their values.
            change(properties);
            using (var stream = File.Create(file))
                serializer.WriteObject(stream, properties);
        }

        [Fact]
        public void AGuestSeesTheCardsOfAllUsersButVotingChatAndGiftsAskToSignIn()
        {
            var phone = Voters.Copy();
            var screen = phone.Run("waitfor Create New Account", "tap Play as a guest", "wait 1.5",
                "answer no", "tap goodButton", "answer no", "tap chatIconButton", "answer no", "tap giftIconButton",
                "answer no", "tap allChatsButton", "answer no", "tap notifications", "answer no", "tap more",
                "answer no", "swipe userImage right", "wait 1.5", "swipe userImage left", "wait 1.5", "screen");

            // Seven "answer no" commands each precede an action that asks a guest to sign in: a
            // vote button, chat, gift, all chats, notifications, more and a right swipe.
            Assert.Equal(7, Regex.Matches(screen, "ALERT Sign in: Sign in or create an account to vote, chat and send gifts").Count);
            Assert.DoesNotContain("EXCEPTION", screen);
            Assert.DoesNotMatch("PAGE (Profile|AllChats|Notification)Page", screen);
            var voting = Voters.Screens(screen).Where(s => s.StartsWith("PAGE VotingPage")).ToList();
            Assert.Equal(new[] { "Ana", "Bob", "Carl" }, voting.SelectMany(s => Regex.Matches(s, @"userNameLabel: (\w+)")).Select(m => m.Groups[1].Value).Distinct().OrderBy(n => n));
            // The left swipe moves a guest on to another card, so the first and last VotingPage
            // top cards differ.
            Assert.NotEqual(Voters.TopCard(voting.First()), Voters.TopCard(voting.Last()));
            Assert.Null(phone.Database("Votes"));
            Assert.Null(phone.Database("iVoted"));
            Assert.Equal("1000", (string)phone.Profile(Voters.Ana)["Credits"]);
        }

        [Fact]
        public void VotesAreStoredBothWaysAndPayTheVotedUserAndTheWelcomeShowsUntilTheFirstVote()
        {
            var phone = Voters.Copy();
            // Bob, a man, sees only Ana's card and gives it all four marks. Voting is then opened
            // a second time to check the welcome alert does not come back.
            var screen = phone.Run(Voters.StartVoting(Voters.Bob)
                .Concat(Voters.Vote("goodButton")).Concat(Voters.Vote("veryGoodButton"))
                .Concat(Voters.Vote("averageButton")).Concat(Voters.Vote("perfectButton"))
                .Concat(new[] { "tap more", "waitfor PAGE ProfilePage", "tap voting", "tap Start Voting!", "wait 1" })
                .Concat(Voters.Leave).Concat(Phone.SignIn(Voters.Ana)).Append("waitfor PAGE ProfilePage"));

            Assert.Single(Regex.Matches(screen, "ALERT Welcome!: Vote 50 people and earn 10.000 credits every 24 hours!"));
            Assert.Equal(new[] { "Ana" }, Voters.Screens(screen).Where(s => s.StartsWith("PAGE VotingPage"))
                .SelectMany(s => Regex.Matches(s, @"userNameLabel: (\w+)")).Select(m => m.Groups[1].Value).Distinct());
            Assert.DoesNotContain("PAGE WellDonePage", screen);
            string bob = phone.UserId(Voters.Bob), ana = phone.UserId(Voters.Ana);
            foreach (var mark in new[] { "Good", "VeryGood", "Average", "Perfect" })
            {
                Assert.NotNull(phone.Database($"iVoted/{bob}/{mark}/{ana}"));
                // Each vote is kept under the voter in iVoted and under the voted user in Votes,
                // with equal values.
                Assert.Equal((string)phone.Database($"iVoted/{bob}/{mark}/{ana}"), (string)phone.Database($"Votes/{ana}/{mark}/{bob}"));
            }
            // The four marks raise Ana from 1000 to 1080 credits and from 0 to 80 points; Bob, the
            // voter, keeps 1000.
            Assert.Equal(new[] { "1080", "80" }, new[] { "Credits", "Points" }.Select(k => (string)phone.Profile(Voters.Ana)[k]));
            Assert.Matches(@"^PAGE ProfilePage(?s).*userNameLabel: Ana\n.*creditsLabel: Credits: 1080\n  pointsLabel: Points: 80\n", Voters.Screens(screen).Last());
            Assert.Equal("1000", (string)phone.Profile(Voters.Bob)["Credits"]);

            // A phone whose cache is older than these votes: Ana's sign-in shows the server's
            // figures, and Carl's vote adds to them, not to the cached ones.
            var other = Voters.Copy();
            // The second phone keeps the local files from before the votes but gets the first
            // phone's Firebase data, so its cache and the server disagree.
            File.Copy(phone.DataFile, other.DataFile, true);
            var stale = other.Run(Phone.SignIn(Voters.Ana).Append("waitfor PAGE ProfilePage").Concat(Phone.LogOut)
                .Concat(Voters.StartVoting(Voters.Carl)).Concat(Voters.Vote("goodButton")));
            // Screen 6 is the ProfilePage after SignIn's five commands and the waitfor, and it
            // must show the server's 1080 and 80. Carl's good vote then gives 1090 and 90, adding
            // 10 to each on top of the server's figures.
            Assert.Matches(@"^PAGE ProfilePage(?s).*creditsLabel: Credits: 1080\n  pointsLabel: Points: 80\n", Voters.Screens(stale)[Phone.SignIn(Voters.Ana).Length + 1]);
            Assert.Equal(new[] { "1090", "90" }, new[] { "Credits", "Points" }.Select(k => (string)other.Profile(Voters.Ana)[k]));
        }

        [Fact]
        public void TenSkipsADayThenSorryUntilADayPassedAndTheFiftiethVoteOfADayPays10000Once()
        {
            var phone = Voters.Copy();
            var ana = phone.UserId(Voters.Ana);
            // TenSkipsCounter at 9 within the last hour leaves one skip for today.
            // DailyVotesCounter at 48 is set for Ana's id with today's date, so the second of the
            // three good votes is the fiftieth.
            SetProperties(phone, p =>
            {
                p["TenSkipsCounter"] = 9;
                p["TenSkipsPerDay"] = DateTime.Now.AddHours(-1);
                p["DailyVotesDay"] = ana + " " + DateTime.Today.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture);
                p["DailyVotesCounter"] = 48;
            });
            var commands = Voters.StartVoting(Voters.Ana).ToList();
            // start is the screen after StartVoting's last wait; start + 2 follows the first
            // swipe, and start + 4 the second.
            var start = commands.Count;
            commands.AddRange(new[] { "swipe userImage left", "wait 1.5", "swipe userImage left", "wait 1.5" });
            commands.AddRange(Voters.Vote("goodButton").Concat(Voters.Vote("goodButton")).Concat(Voters.Vote("goodButton")));
            var screens = Voters.Screens(phone.Run(commands));

            // The first swipe is the tenth skip and moves on; the second raises the Sorry alert
            // and leaves the same card on top.
            Assert.NotEqual(Voters.TopCard(screens[start]), Voters.TopCard(screens[start + 2]));
            Assert.Single(screens, s => s.Contains("ALERT Sorry : You're allowed to skip 10 persons every 24 hours"));
            Assert.Equal(Voters.TopCard(screens[start + 2]), Voters.TopCard(screens[start + 4]));
            // 1000 plus one 10000 bonus gives 11000, so the third vote, the fifty-first, paid
            // nothing.
            Assert.Equal("11000", (string)phone.Profile(Voters.Ana)["Credits"]);

            SetProperties(phone, p =>
            {
                // All ten skips are used, but their timestamp is 25 hours old. The vote counter
                // stands at 49 for yesterday, so this vote is not the fiftieth of today and
                // credits stay at 11000.
                p["TenSkipsCounter"] = 10;
                p["TenSkipsPerDay"] = DateTime.Now.AddHours(-25);
                p["DailyVotesDay"] = ana + " " + DateTime.Today.AddDays(-1).ToString("yyyy-MM-dd", CultureInfo.InvariantCulture);
                p["DailyVotesCounter"] = 49;
            });
            // Ana is still signed in from the previous run, so the host starts on ProfilePage;
            // screens 4 and 6 come before and after the swipe.
            var next = phone.Run(new[] { "waitfor PAGE ProfilePage", "tap voting", "tap Start Voting!", "wait 1.5", "swipe userImage left", "wait 1.5" }
                .Concat(Voters.Vote("goodButton")));

            Assert.DoesNotContain("ALERT Sorry", next);
            Assert.NotEqual(Voters.TopCard(Voters.Screens(next)[4]), Voters.TopCard(Voters.Screens(next)[6]));
            Assert.Equal("11000", (string)phone.Profile(Voters.Ana)["Credits"]);
        }

        [Fact]
        public void WithNobodyToVoteTheVotingPageShowsABlankCard()
        {
            var phone = new Phone();
            phone.HasPicture();
            // Ana is the only user, so her voting page has nobody to show, and tapping goodButton
            // must neither throw nor store a vote.
            var screen = phone.Run(Phone.SignUp("Ana", "ana@example.com", true).Concat(Phone.AddPhoto)
                .Concat(new[] { "tap voting", "tap Start Voting!", "wait 1.5", "tap goodButton" }));

            Assert.DoesNotContain("EXCEPTION", screen);
            // An empty userNameLabel on the last VotingPage is the blank card.
            Assert.Matches(@"^PAGE VotingPage(?s).*userNameLabel:\n", Voters.Screens(screen).Last());
            Assert.Null(phone.Database("Votes"));
        }

        [Fact]
        public void AReportNeedsADescriptionThenIsStored()
        {
            var phone = Voters.Copy();
            var screen = phone.Run(Voters.StartVoting(Voters.Bob).Concat(new[]
            {
                "tap BrataTec.Images.reportbtn.png", "tap Submit", "type reportDescription Fake photo", "tap Submit"
            }));

            Assert.Matches(@"ALERT : You have to enter the discription \[OK\]\nPAGE VotingPage(?s).*ALERT Success: Your report successfully submited", screen);
            // Bob reports the card in front of him, which is Ana's, so the report sits under Ana's
            // id with Bob as reporter.
            var report = phone.Database("Reports/" + phone.UserId(Voters.Ana));
            Assert.Equal(new[] { "Fake photo", phone.UserId(Voters.Bob) }, new[] { (string)report["why"], (string)report["reporterId"] });
        }

        [Fact]
        public void APerfectVoteForAPerfectVoterOpensWellDoneOnceWithChatAndLaterAndNotifiesBoth()
        {
            var phone = Voters.Copy();
            // Ana votes perfect on both men; Bob's perfect vote for her then makes a match and
            // must open WellDonePage.
            var commands = Voters.StartVoting(Voters.Ana).Concat(Voters.Vote("perfectButton")).Concat(Voters.Vote("perfectButton"))
                .Concat(Voters.Leave).Concat(Voters.StartVoting(Voters.Bob)).Concat(new[] { "tap perfectButton", "waitfor PAGE WellDonePage" }).ToList();
            // commands.Count right after adding a command is that command's screen number.
            // wellDone is the WellDonePage screen; again is the last screen after Later and one
            // more vote; perfects is the PERFECT tab of whovotedme; chat is the ChatPage.
            var wellDone = commands.Count;
            commands.AddRange(new[] { "tap Later", "wait 1.5", "tap perfectButton", "wait 1.5" });
            var again = commands.Count;
            commands.AddRange(new[] { "tap more", "waitfor PAGE ProfilePage", "tap whovotedme", "wait 1", "tap PERFECT", "wait 1" });
            var perfects = commands.Count;
            commands.AddRange(new[] { "tap chatButton", "waitfor PAGE ChatPage" });
            var chat = commands.Count;
            commands.AddRange(new[] { "back", "back", "back", "waitfor PAGE ProfilePage" }.Concat(Phone.LogOut).Concat(Voters.StartVoting(Voters.Carl)));
            commands.AddRange(new[] { "tap perfectButton", "waitfor PAGE WellDonePage", "tap Chat Now!", "waitfor PAGE ChatPage" });
            var output = phone.Run(commands);
            var screens = Voters.Screens(output);

            string ana = phone.UserId(Voters.Ana), bob = phone.UserId(Voters.Bob), carl = phone.UserId(Voters.Carl);
            Assert.Matches($@"^PAGE WellDonePage(?s).*username: Bob!\n.*mypic: [^\n]*/{bob}/.*matchpic: [^\n]*/{ana}/.*matchname: Ana\n", screens[wellDone]);
            // There is no second WellDonePage: every screen from Later through the next perfect
            // vote and its wait is a VotingPage.
            Assert.All(screens.Skip(wellDone + 1).Take(again - wellDone), s => Assert.StartsWith("PAGE VotingPage", s));
            Assert.Contains("| Ana |", screens[perfects]);
            Assert.Contains("| Perfect Match! |", screens[perfects]);
            Assert.Matches(@"^PAGE ChatPage[^\n]*\n(?:  .*\n)*  userNameLabel: Ana\n", screens[chat]);
            // screens[commands.Count] is the ChatPage that Chat Now! opens from Carl's
            // WellDonePage.
            Assert.Matches(@"^PAGE ChatPage[^\n]*\n(?:  .*\n)*  userNameLabel: Ana\n", screens[commands.Count]);
            Assert.Contains(screens, s => s.StartsWith("PAGE WellDonePage") && s.Contains("username: Carl!"));
            Assert.DoesNotContain("10000 credits", output);
            var notices = phone.Firebase["database"]["UsersNotifications"];
            // Each child of a user's UsersNotifications node is a property whose value is the
            // notice. Only PerfectMatch notices are kept, and their partnerId is read in stored
            // order.
            Func<string, IEnumerable<string>> matches = id => notices[id].Children().Select(n => n.First)
                .Where(n => (string)n["dataObj"] == "PerfectMatch").Select(n => (string)n["partnerId"]);
            // Ana gets one notice per match, Bob's before Carl's; each man gets one notice naming
            // Ana.
            Assert.Equal(new[] { bob, carl }, matches(ana));
            Assert.Equal(new[] { ana }, matches(bob));
            Assert.Equal(new[] { ana }, matches(carl));
        }
    }
}
