// Chats (JOBS.md 13) and push messages (18), on the device host with users made through the app.
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using Newtonsoft.Json.Linq;
using Xunit;
using Xunit.Abstractions;

namespace BrataTec.Tests
{
    /// <summary>
    /// Each test starts a new Phone, so no host process, HOME folder or Firebase data is shared
    /// between tests.
    /// </summary>
    public class ChatTests
    {
        readonly ITestOutputHelper log;

        public ChatTests(ITestOutputHelper log) => this.log = log;

        /// <summary>
        /// From ChatPage, three back presses and a wait land on ProfilePage, which Phone.LogOut
        /// expects as its starting page.
        /// </summary>
        static readonly string[] ToProfile = { "back", "back", "back", "waitfor PAGE ProfilePage" };

        /// <summary>
        /// Writes the host's whole printout to the test log, then fails if it holds TIMEOUT or
        /// DISABLED anywhere, so one bad step in a long command list fails the test.
        /// </summary>
        string Run(Phone phone, IEnumerable<string> commands)
        {
            var screen = phone.Run(commands);
            log.WriteLine(screen);
            Assert.DoesNotContain("TIMEOUT", screen);
            Assert.DoesNotContain("DISABLED", screen);
            return screen;
        }

        [Fact]
        public void ChatIsBoughtOnceForItsPriceThenCarriesMessagesBothWays()
        {
            var phone = new Phone();
            phone.HasPicture();
            // The next start raises Bob to level 2, which adds the 10,000 credits a chat costs.
            phone.PutServerData("LevelsDescriptions/M/Face/0", JObject.FromObject(new { Title = "Level 2", Message = "Up" }));
            // Short of credits: No leaves all as it was; Yes offers the credits shop, which ends unpaid.
            var short_ = Run(phone, GiftTests.TwoUsers().Concat(GiftTests.Voting("Ana")).Concat(new[]
            {
                "answer no", "tap chatIconButton", "tap chatIconButton", "waitfor PAGE ShopPage", "tap buyButton",
                "back", "waitfor PAGE VotingPage", "answer no", "tap chatIconButton"
            }));
            // Back from the shop, the dropped request gives the chat icon back to the top card (both cards show one).
            var backFromShop = Voters.Screens(short_).SkipWhile(s => !s.StartsWith("PAGE ShopPage")).First(s => s.StartsWith("PAGE VotingPage"));
            Assert.Equal(2, Regex.Matches(backFromShop, "chatIconButton:").Count);
            // Splitting on the prompt gives one more piece than it has matches, so 4 pieces means
            // 3 prompts: the first tap answered No, the second went on to the shop, and the last
            // one after coming back was answered No.
            Assert.Equal(3, short_.Split("Open the chat with this person for 10000 credits?").Length - 1);
            Assert.Matches(@"ALERT : Open the chat with this person for 10000 credits\? \[Yes/No\]\nPAGE VotingPage(.*\n)*"
                + @"ALERT : Open the chat with this person for 10000 credits\? \[Yes/No\]\nALERT Sorry: You need to have 10000 Credits \[OK\]\n"
                + @"PAGE ShopPage ""Shop""\n(.*\n)*  creditsLabel: 10,000 CREDITS\n(.*\n)*ALERT Not purchased: Please try again", short_);
            Assert.DoesNotContain("PAGE ChatPage", short_);
            // Neither the failed No answers nor the unpaid shop visit may write a chat or a vote.
            Assert.Null(phone.Database("Chats"));
            Assert.Null(phone.Database("iVoted"));
            // Bob still has his starting 1000, short of the 10,000 the prompt asks for.
            Assert.Equal("1000", (string)phone.Profile("bob@example.com")["Credits"]);
            string ana = phone.UserId("ana@example.com"), bob = phone.UserId("bob@example.com");

            var bought = Run(phone, new[] { "waitfor PAGE ProfilePage" }.Concat(GiftTests.Voting("Ana")).Concat(new[]
            {
                "tap chatIconButton", "waitfor PAGE ChatPage", "type chatTextInput Hello", "tap chatInput",
                "back", "waitfor PAGE VotingPage", "tap chatIconButton", "waitfor PAGE ChatPage"
            }).Concat(ToProfile).Concat(Phone.LogOut).Concat(Phone.SignIn("ana@example.com")).Concat(new[] { "waitfor PAGE ProfilePage" })
                .Concat(GiftTests.Voting("Bob")).Concat(new[] { "screen", "tap allChatsButton", "waitfor PAGE AllChatsPage", "tap Bob", "waitfor Hello", "back" }));
            // Single throws unless Bob has exactly one chat, so a second purchase would also fail
            // here.
            var chats = (JObject)phone.Database("Chats/" + bob);
            var id = chats.Properties().Single().Name;
            // Read before the reply run, so it shows the seen state straight after Ana opened the
            // chat.
            var seen = (string)phone.Database($"Chats/{ana}/{id}/seenStatus");

            var replied = Run(phone, new[] { "waitfor PAGE ProfilePage" }.Concat(GiftTests.Voting("Bob")).Concat(new[]
            {
                "tap chatIconButton", "waitfor PAGE ChatPage", "type chatTextInput Hi Bob", "tap chatInput", "wait 1"
            }).Concat(ToProfile).Concat(Phone.LogOut).Concat(Phone.SignIn("bob@example.com")).Concat(new[] { "waitfor PAGE ProfilePage" })
                .Concat(GiftTests.Voting("Ana")).Concat(new[] { "screen", "tap allChatsButton", "waitfor PAGE AllChatsPage", "tap Ana", "waitfor Hi Bob" }));

            // Bought once, for 10,000 credits, with the BoughtChat vote both ways; reopened without asking.
            Assert.Equal(1, bought.Split("Open the chat with this person").Length - 1);
            // The level-up adds 10,000 and the chat takes 10,000, so 1000 + 10000 - 10000 leaves
            // 1000 again.
            Assert.Equal("1000", (string)phone.Profile("bob@example.com")["Credits"]);
            Assert.NotNull(phone.Database($"iVoted/{bob}/BoughtChat/{ana}"));
            Assert.NotNull(phone.Database($"Votes/{ana}/BoughtChat/{bob}"));
            // Both users list the chat under the same id.
            Assert.Equal(new[] { id }, ((JObject)phone.Database("Chats/" + ana)).Properties().Select(p => p.Name));
            Assert.Equal("Ana", (string)chats[id]["RespondentName"]);
            // Sent at once as outgoing; the other side gets the bubble, the list row and the message as incoming.
            Assert.Matches(@"PAGE ChatPage(.*\n)*  userNameLabel: Ana\n(.*\n)*    - just now \| Hello\n", bought);
            // Ana's list row shows the sender and the last message between bars.
            Assert.Matches(@"PAGE VotingPage(.*\n)*  MessageBubble:.*\n(.*\n)*PAGE AllChatsPage ""All my chats""\n(.*\n)*    - .*\| Bob \| Hello \|", bought);
            Assert.Matches(@"PAGE ChatPage(.*\n)*  userNameLabel: Bob\n(.*\n)*    - Hello \| just now\n", bought);
            // Opening the chat marks it seen by both.
            Assert.Contains(ana, seen);
            Assert.Contains(bob, seen);
            // The reply reaches Bob: bubble, list row with the last message, and the incoming message above his own.
            Assert.Matches(@"PAGE VotingPage(.*\n)*  MessageBubble:.*\n(.*\n)*PAGE AllChatsPage(.*\n)*    - .*\| Ana \| Hi Bob \|", replied);
            // The newest message comes first, directly above Bob's earlier Hello, whose time is
            // matched loosely because it was sent in an earlier run.
            Assert.Matches(@"    - Hi Bob \| just now\n    - [\w ]+ \| Hello\n", replied);
            Assert.DoesNotContain("Open the chat", replied);
            // The thread keeps its messages in the order sent, so the first Text is Bob's and the
            // second is Ana's.
            Assert.Equal(new[] { "Hello", "Hi Bob" }, ((JObject)phone.Database("ChatsThreads/" + id)).Properties().Select(p => (string)p.Value["Text"]));
            Assert.Equal("Hi Bob", (string)phone.Database($"Chats/{bob}/{id}/LastMessage"));
            // This is read from Ana's copy of the chat, and she sent the last message.
            Assert.Equal(ana, (string)phone.Database($"Chats/{ana}/{id}/LastMessageUserId"));
        }

        [Fact]
        public void PushedMessageShowsTheChatBubbleOnTheVotingPage()
        {
            var phone = new Phone();
            // Sign-up goes through phone.Run directly, so its output is neither logged nor checked
            // for TIMEOUT.
            phone.Run(Phone.SignUp("Ana", "ana@example.com", true));
            // The push is sent only after screen has printed the VotingPage once, giving a
            // printout from before and one from after it arrives.
            var screen = Run(phone, new[] { "waitfor PAGE ProfilePage", "tap voting", "tap Face", "waitfor PAGE VotingPage", "screen",
                $"push {phone.UserId("ana@example.com")} Chat|New message" });

            // The last piece follows the VotingPage printed after the push, and the one before it
            // is the earlier screen printout; this assumes the push prints the page again.
            var shown = screen.Split("PAGE VotingPage");
            // No bubble may show before any message arrives.
            Assert.DoesNotContain("MessageBubble", shown[^2]);
            Assert.Contains("  MessageBubble:", shown[^1]);
            // The host's own note on a failed push must be absent, so the bubble cannot have come
            // from somewhere else.
            Assert.DoesNotContain("PUSH not delivered", screen);
        }
    }
}
