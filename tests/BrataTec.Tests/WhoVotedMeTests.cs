/*
 * Drives a copied phone through scripted sign-ins, votes and taps on the who-voted-me screens,
 * then checks the rendered screens, stored credits and purchase records. Each screen is picked by
 * the command count recorded just before the steps that follow it, so adding or removing a command
 * shifts those indexes. A second run edits the stored data, writes it back and replays a shorter
 * script whose screens are picked by fixed positions.
 */
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Xunit;

namespace BrataTec.Tests
{
    public class WhoVotedMeTests
    {
        [Fact]
        public void CountsAndListsNewestFirstAndAPerfectVoterUncoveredForMoreThan1000Credits()
        {
            var phone = Voters.Copy();
            var commands = Phone.SignIn(Voters.Bob).Concat(new[] { "waitfor PAGE ProfilePage", "tap whovotedme", "wait 1" }).ToList();
            // Holds Bob's view before anyone has voted. Each later index is likewise the number of
            // commands queued so far, used as a key into screens.
            var nobody = commands.Count;
            commands.AddRange(new[] { "back", "tap voting", "tap Start Voting!", "wait 1.5" }
                .Concat(Voters.Vote("goodButton")).Concat(Voters.Vote("veryGoodButton")).Concat(Voters.Vote("perfectButton")).Concat(Voters.Leave)
                .Concat(Voters.StartVoting(Voters.Carl)).Concat(Voters.Vote("goodButton")).Concat(Voters.Vote("perfectButton")).Concat(Voters.Leave)
                .Concat(Phone.SignIn(Voters.Ana)).Concat(new[] { "waitfor PAGE ProfilePage", "tap whovotedme", "wait 1" }));
            // By this point Bob has voted Good, Very good and Perfect, and Carl has voted Good and
            // Perfect. That gives the Perfect 2, Very good 1, Good 2 and Average 0 counts checked
            // on Ana's screen.
            var counts = commands.Count;
            commands.AddRange(new[] { "tap GOOD", "wait 1" });
            var good = commands.Count;
            commands.AddRange(new[] { "back", "tap AVERAGE", "wait 1" });
            var average = commands.Count;
            commands.AddRange(new[] { "back", "tap PERFECT", "wait 1" });
            var covered = commands.Count;
            commands.AddRange(new[] { "tap 1000 Credits", "wait 1" });
            var screens = Voters.Screens(phone.Run(commands));

            Assert.Contains("username: Bob, nobody voted you yet!", screens[nobody]);
            Assert.Matches(@"username: People think that your photo is\n(?s).*PerfectsNumber: 2\n.*VerygoodNumber: 1\n.*GoodNumber: 2\n.*EverageNumber: 0\n", screens[counts]);
            // Carl voted after Bob, so Carl appearing first shows the newest-first order.
            Assert.Equal(new[] { "Carl", "Bob" }, Regex.Matches(screens[good], @"\| (\w+) \| , \| \d+ \|").Select(m => m.Groups[1].Value));
            Assert.Contains("emtyListMessage: Nobody voted you yet", screens[average]);
            Assert.Equal(2, Regex.Matches(screens[covered], @"Unlock now to see this person! \| 1000 Credits").Count);
            // After the purchase, one Perfect row is still covered and the row below it shows Bob.
            Assert.Matches(@"- [^\n]*Unlock now to see this person![^\n]*\n    - [^\n]*\| Bob \|", screens[commands.Count]);
            // This is Ana's balance after paying 1000 credits; the purchase is also stored under
            // iVoted/ana/Bought/bob.
            Assert.Equal("140", (string)phone.Profile(Voters.Ana)["Credits"]);
            string ana = phone.UserId(Voters.Ana), bob = phone.UserId(Voters.Bob);
            Assert.NotNull(phone.Database($"iVoted/{ana}/Bought/{bob}"));

            // With fewer than 1,000 credits the unlock is refused and the shop opens; Bob stays uncovered.
            // Also a Good voter who signed up on another phone since this phone's cache was filled.
            var data = phone.Firebase;
            data["firestore"]["Votemee/main/Users/" + ana]["Credits"] = "999";
            // Reusing Bob's stored Good value gives the new voter an entry in the same form as a
            // real vote.
            data["database"]["Votes"][ana]["Good"]["newVoterOfAnotherPhone"] = (string)phone.Database($"Votes/{ana}/Good/{bob}");
            // The edits are written back to the phone's data file before the next Run.
            File.WriteAllText(phone.DataFile, data.ToString());
            var again = phone.Run(new[] { "waitfor PAGE ProfilePage", "tap whovotedme", "wait 1", "tap PERFECT", "wait 1", "tap 1000 Credits", "wait 1",
                "back", "back", "tap GOOD", "wait 1", "back", "back", "waitfor PAGE ProfilePage", "tap voting", "tap Start Voting!", "wait 1.5" }
                .Concat(Voters.Vote("averageButton")).Concat(Voters.Vote("averageButton")).Concat(Voters.Leave)
                .Concat(Phone.SignIn(Voters.Bob)).Concat(new[] { "waitfor PAGE ProfilePage", "tap whovotedme", "wait 1" }).ToArray());
            var againScreens = Voters.Screens(again);

            Assert.DoesNotContain("EXCEPTION", again);
            // The Good list comes after eleven commands. The voter from the other phone adds no
            // named row, so only Carl and Bob match.
            Assert.Equal(new[] { "Carl", "Bob" }, Regex.Matches(againScreens[11], @"\| (\w+) \| , \| \d+ \|").Select(m => m.Groups[1].Value));
            // Bob, voted only Average, has the status word the votes give.
            Assert.Matches(@"username: People think that your photo is\n  status: average\n  lookingtxt: !\n(?s).*EverageNumber: 1\n", againScreens.Last());
            // Five commands in, the Perfect list still shows Bob uncovered from the earlier
            // purchase.
            Assert.Contains("| Bob |", againScreens[5]);
            Assert.Matches(@"ALERT Sorry: You need to have 1000 Credits \[OK\]\n(?s).*PAGE ShopPage", again);
            Assert.DoesNotContain("Do you want to unlock", again);
            Assert.Equal("999", (string)phone.Profile(Voters.Ana)["Credits"]);
            // The refused unlock stored no purchase, so Bob remains the only bought entry.
            Assert.Single(phone.Database($"iVoted/{ana}/Bought").Children());
        }
    }
}
