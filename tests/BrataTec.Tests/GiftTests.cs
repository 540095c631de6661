// Gifts and boosting the profile (JOBS.md 14, 15; the credits shop is in ChatTests): on the host the
// store answers unpaid; the paid answer only exists in PaidGiftTests, which runs the app in this process.
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;
using Plugin.InAppBilling;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using Xunit;
using Xunit.Abstractions;

namespace BrataTec.Tests
{
    public class GiftTests
    {
        /// <summary>Ana (woman) and Bob (man), both with a photo; Bob stays signed in on ProfilePage.</summary>
        internal static IEnumerable<string> TwoUsers() =>
            Phone.SignUp("Ana", "ana@example.com", true).Concat(Phone.AddPhoto).Concat(Phone.LogOut)
                .Concat(Phone.SignUp("Bob", "bob@example.com", false)).Concat(Phone.AddPhoto);

        /// <summary>From ProfilePage to the voting page showing that user's card.</summary>
        internal static IEnumerable<string> Voting(string card) => new[] { "tap voting", "tap Face", "waitfor PAGE VotingPage", "waitfor userNameLabel: " + card };

        [Fact]
        public void GiftShopGoesToTheStoreWhichAnswersUnpaid()
        {
            var phone = new Phone();
            phone.HasPicture();
            // Five store taps in all: 0.99_1n, 3.99_3n, 10.000 twice and the special offer. Each
            // should give one Not purchased alert.
            var screen = phone.Run(TwoUsers().Concat(Voting("Ana")).Concat(new[]
            {
                "tap giftIconButton", "waitfor PAGE GiftsShopPage", "tap 0.99_1n", "tap 3.99_3n", "tap 10.000", "tap 10.000",
                "tap BrataTec.Images.specialoffer.png", "screen"
            }));

            // Split yields one more piece than there are matches, so the minus one gives the alert
            // count.
            Assert.Equal(5, screen.Split("ALERT Not purchased: Please try again").Length - 1);
            // The shop page is still showing at the final screen command.
            Assert.Matches(@"PAGE GiftsShopPage ""Gift Shop""\n(.*\n)*  Label: 10,000 CREDITS\n  Button: SEND\n(.*\n)*$", screen);
            Assert.DoesNotContain("DISABLED", screen);
            // An unpaid answer must write no gift, purchase or vote, and Ana's credits stay at
            // their starting 1000.
            Assert.Null(phone.Database("Gifts"));
            Assert.Null(phone.Database("UserPurchase"));
            Assert.Null(phone.Database("iVoted"));
            Assert.Equal("1000", (string)phone.Profile("ana@example.com")["Credits"]);
        }

        [Fact]
        public void BoostOffersEndUnpaidAndTheBoostPageShowsTheUser()
        {
            var phone = new Phone();
            phone.HasPicture();
            var screen = phone.Run(Phone.SignUp("Bob", "bob@example.com", false).Concat(Phone.AddPhoto).Concat(new[]
            {
                "tap mygifts", "waitfor Nobody", "back", "tap voting", "tap Face", "waitfor PAGE VotingPage", "tap topTenButton", "waitfor PAGE TopTenPage",
                "tap boostButton", "waitfor PAGE BoostYourProfilePage", "tap €3.99", "tap €7.99", "tap €14.99", "tap BrataTec.Images.showingsbanner.png"
            }));

            Assert.Contains("emptyListMessage: Nobody sent you a gift yet", screen);
            Assert.Matches(@"PAGE BoostYourProfilePage ""Boost Your Profile""\n  userImage: file:.*\.jpg\n(.*\n)*  userNameLabel: Bob\n  userAgeLabel: , \d+\n(.*\n)*  userDescriptionLabel: Nobody voted you yet!", screen);
            // Four boost taps (three prices and the banner), one error alert each.
            Assert.Equal(4, screen.Split("ALERT Error: Not purchased [OK]").Length - 1);
            Assert.Null(phone.Database("UserPurchase"));
        }
    }

    /// <summary>
    /// xUnit runs this collection when no other tests are running, because the test below writes
    /// process-wide environment variables.
    /// </summary>
    [CollectionDefinition(nameof(PaidGiftTests), DisableParallelization = true)]
    public class PaidStore { }

    /// <summary>
    /// The paid store: the one test that boots the app in this process (once: its statics allow
    /// one boot), with no other test running meanwhile, so its settings reach no other phone.
    /// </summary>
    [Collection(nameof(PaidGiftTests))]
    public class PaidGiftTests
    {
        readonly ITestOutputHelper log;

        public PaidGiftTests(ITestOutputHelper log) => this.log = log;

        [Fact]
        public void PaidGiftsReachTheReceiverAndOpenAFreeChat()
        {
            var phone = new Phone();
            phone.HasPicture();
            // The phone's settings, plus its HOME and data file, become environment variables for
            // the app booted in this process. The earlier values, null where a variable was unset,
            // are saved first. Setting a variable to null in finally removes it again.
            var settings = new Dictionary<string, string>(phone.Settings) { ["HOME"] = phone.Home, ["FIREBASE_STUB_DATA"] = phone.DataFile };
            var before = settings.Keys.ToDictionary(k => k, Environment.GetEnvironmentVariable);
            foreach (var setting in settings)
                Environment.SetEnvironmentVariable(setting.Key, setting.Value);
            var device = new DroidHost.Device();
            // The output of each command is joined in order and logged. A TIMEOUT anywhere fails
            // the test at once.
            string Run(IEnumerable<string> commands)
            {
                var screen = string.Concat(commands.Select(device.Run));
                log.WriteLine(screen);
                Assert.DoesNotContain("TIMEOUT", screen);
                return screen;
            }
            try
            {
                device.Start();
                Run(GiftTests.TwoUsers().Concat(GiftTests.Voting("Ana")).Concat(new[] { "tap giftIconButton", "waitfor PAGE GiftsShopPage" }));
                // From here until the reset below, purchases are answered as paid. The finally
                // block resets the switch too, so it also ends if an assertion throws.
                InAppBillingImplementation.AnswerPaidForTests(true);
                // Two gifts tapped at once: the second comes while the first purchase runs.
                MainLoop.Current.Send(_ => { TapGift("0.99_1n"); TapGift("0.99_2n"); }, null);
                var shop = Run(new[] { "wait 1.2", "tap 10.000" });
                InAppBillingImplementation.AnswerPaidForTests(false);
                var bobChat = Run(new[] { "back", "waitfor PAGE VotingPage", "tap chatIconButton", "waitfor PAGE ChatPage" });
                var ana = Run(new[] { "back", "back", "back", "waitfor PAGE ProfilePage" }.Concat(Phone.LogOut).Concat(Phone.SignIn("ana@example.com"))
                    .Concat(new[] { "waitfor PAGE ProfilePage", "tap mygifts", "waitfor PAGE MyGiftsPage" }));
                var anaChat = Run(new[] { "back" }.Concat(GiftTests.Voting("Bob")).Concat(new[] { "tap chatIconButton", "waitfor PAGE ChatPage" }));

                string ana_ = phone.UserId("ana@example.com"), bob = phone.UserId("bob@example.com");
                // Gifts are ordered by key. Only 0.99_1n and 10.000 are expected, so the second
                // gift tapped at the same moment must not be recorded.
                var gifts = ((JObject)phone.Database("Gifts/" + ana_)).Properties().OrderBy(p => p.Name).Select(p => p.Value).ToList();
                Assert.Equal(new[] { "0.99_1n", "10.000" }, gifts.Select(g => (string)g["GiftId"]));
                Assert.All(gifts, g => Assert.Equal(bob, (string)g["GiftFrom"]));
                Assert.Equal(2, shop.Split("ALERT Success: Congrats! You have sent the gift successfully!").Length - 1);
                // 11000 is the starting 1000 plus the 10,000-credit gift.
                Assert.Equal("11000", (string)phone.Profile("ana@example.com")["Credits"]);
                Assert.Equal(2, ((JObject)phone.Database("UsersNotifications/" + ana_)).Properties().Count(n => (string)n.Value["dataObj"] == "CustomCustomGift"));
                // A paid gift opens the chat both ways: Bob's BoughtChat under iVoted and Ana's
                // under Votes. For that reason neither chat page may show Open the chat.
                Assert.NotNull(phone.Database($"iVoted/{bob}/BoughtChat/{ana_}"));
                Assert.NotNull(phone.Database($"Votes/{ana_}/BoughtChat/{bob}"));
                Assert.Equal(new[] { "0.99_1n", "10.000" }, ((JObject)phone.Database("UserPurchase/" + bob)).Properties().Select(p => (string)p.Value["PurchaseId"]));
                Assert.DoesNotContain("Open the chat", bobChat + anaChat);
                Assert.Contains("userNameLabel: Ana", bobChat);
                Assert.Contains("userNameLabel: Bob", anaChat);
                // Newest first, each with the sender, the time ago and the gift's icon.
                Assert.Matches(@"    - file:.*\.jpg \| Bob \| , \| \d+ \| just now \| Sent you a gift! \|.* BrataTec\.Images\.p10K\.png\n    - file:.*\.jpg \| Bob \| , \| \d+ \| just now \| Sent you a gift! \|.* BrataTec\.Images\.nChampagne\.png\n", ana);
            }
            finally
            {
                InAppBillingImplementation.AnswerPaidForTests(false);
                foreach (var setting in before)
                    Environment.SetEnvironmentVariable(setting.Key, setting.Value);
            }
        }

        /// <summary>A finger on the shop's gift image with that ClassId (it is on the main thread).</summary>
        static void TapGift(string classId)
        {
            // This walks the logical tree of the page on top of the NavigationPage. Single throws
            // unless exactly one view has the ClassId and that view has exactly one tap
            // recognizer.
            var image = All(((NavigationPage)Application.Current.MainPage).CurrentPage).OfType<View>().Single(v => v.ClassId == classId);
            image.GestureRecognizers.OfType<TapGestureRecognizer>().Single().SendTapped(image);
        }

        /// <summary>
        /// Pre-order, depth first: each element comes before its logical children.
        /// </summary>
        static IEnumerable<Element> All(Element element) =>
            new[] { element }.Concat(((IElementController)element).LogicalChildren.SelectMany(All));
    }
}
