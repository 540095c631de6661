/*
 * Profile-page tests: each drives a copy of a prepared phone through the host, then checks the
 * printed screens, the Firebase data file and the app's local SQLite cache. Users builds its
 * shared phones the first time they are asked for. three signs up three users with photos. matched
 * builds on a copy of three. Made throws with the host's whole output if a run did not end where
 * expected. Three and Matched hand out copies, so a test may change its phone freely. Steps cuts a
 * run's output into one string per command, which the tests index by command number.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using BrataTec.Models;
using SkiaSharp;
using SQLite;
using Xunit;

namespace BrataTec.Tests
{
    /// <summary>
    /// Users made once through the app for the profile, top ten and notification tests, copied onto
    /// each test's own phone; and the steps of a run.
    /// </summary>
    static class Users
    {
        /// <summary>Bob and Cid (men), then Ana (a woman), each with a photo; Ana stays signed in.</summary>
        static readonly Lazy<Phone> three = new Lazy<Phone>(() =>
        {
            var phone = new Phone();
            // The picture must exist before the run, because AddPhoto picks it from the gallery
            // and HasPicture adds the setting that Run passes to the host.
            phone.HasPicture();
            // Ana signs up last and is not logged out, so the run's final page is her ProfilePage,
            // and Made looks for her name there.
            Made(phone, Commands(Phone.SignUp("Bob", "bob@example.com", false), Phone.AddPhoto, Phone.LogOut,
                Phone.SignUp("Cid", "cid@example.com", false), Phone.AddPhoto, Phone.LogOut,
                Phone.SignUp("Ana", "ana@example.com", true), Phone.AddPhoto), "Ana");
            return phone;
        });

        /// <summary>The three after Bob voted Ana perfect, then Ana voted Bob perfect (a perfect match); Ana stays signed in.</summary>
        static readonly Lazy<Phone> matched = new Lazy<Phone>(() =>
        {
            // Starts from a copy of the three, not from three's own phone, so that phone stays as
            // it was for Three().
            var phone = Three();
            // Bob votes Ana perfect and goes back through more; Ana's perfect vote for Bob then
            // makes the match, and the run has to end on WellDonePage.
            Made(phone, Commands("waitfor PAGE ProfilePage", Phone.LogOut, Phone.SignIn("bob@example.com"), Vote("Ana"), "tap more",
                "waitfor PAGE ProfilePage", Phone.LogOut, Phone.SignIn("ana@example.com"), Vote("Bob"), "waitfor PAGE WellDonePage"), "WellDonePage");
            return phone;
        });

        /// <summary>
        /// Each call copies the shared phone's files and settings into a fresh home; only the first
        /// call pays for building it.
        /// </summary>
        public static Phone Three() => three.Value.Copy();

        public static Phone Matched() => matched.Value.Copy();

        /// <summary>From ProfilePage: opens the voting cards and votes the card of name perfect.</summary>
        static string[] Vote(string name) => new[]
        {
            "waitfor PAGE ProfilePage", "tap voting", "tap Start Voting!", "waitfor PAGE VotingPage", "waitfor " + name, "wait 1", "tap perfectButton", "wait 1"
        };

        static void Made(Phone phone, string[] commands, string last)
        {
            var output = phone.Run(commands);
            // Splitting on a newline followed by "PAGE " leaves the text of the last screen
            // printed, from its page name on. So last must appear in the final screen, not just
            // anywhere in the output.
            if (!output.Split("\nPAGE ").Last().Contains(last))
                throw new InvalidOperationException("The users were not made:\n" + output);
        }

        /// <summary>
        /// Each part is either a string[] spliced in as it is, or a single string; any other type
        /// fails the string cast. For example ("a", new[] { "b", "c" }) gives a, b, c.
        /// </summary>
        public static string[] Commands(params object[] parts) => parts.SelectMany(p => p as string[] ?? new[] { (string)p }).ToArray();

        /// <summary>Runs the commands: [0] is what the start showed, [i] what command i printed with the screen after it.</summary>
        public static string[] Steps(this Phone phone, params object[] commands)
        {
            var steps = new List<string>();
            var step = new StringBuilder();
            var inScreen = false;
            foreach (var line in phone.Run(Commands(commands)).Split('\n'))
            {
                // A screen is a "PAGE " line followed by lines indented by two spaces. The first
                // unindented line after a screen closes the step, so ALERT or BROWSER lines
                // printed before a screen fall in the same step as that screen.
                if (inScreen && !line.StartsWith("  "))
                {
                    steps.Add(step.ToString());
                    step.Clear();
                    inScreen = false;
                }
                // The OR keeps inScreen set across the indented lines; only the closing check
                // above clears it.
                inScreen |= line.StartsWith("PAGE ");
                step.Append(line).Append('\n');
            }
            // Whatever follows the last screen, such as the trailing empty line and the host's
            // standard error, becomes a final step.
            steps.Add(step.ToString());
            return steps.ToArray();
        }

        /// <summary>From ProfilePage to the voting page, then its top-ten button.</summary>
        public static readonly string[] ToTopTen = { "waitfor PAGE ProfilePage", "tap voting", "tap Start Voting!", "waitfor PAGE VotingPage", "tap topTenButton" };
    }

    public class ProfileTests
    {
        [Fact]
        public void ProfilePageShowsTheUserAndOpensEachPage()
        {
            var today = DateTime.Today;
            // The age the app should show for the sign-up birthday: years since 1995, less one
            // while today is still before this year's birthday. So a run in March counts one year
            // fewer than a run in May.
            var age = today.Year - 1995 - (today < new DateTime(today.Year, 4, 2) ? 1 : 0);
            var pages = new[] { "WhoVotedMePage", "MyGiftsPage", "AddPhotoPage", "FiltersPage", "AboutVotemeePage", "HelpAndSupportPage", "TnCPage", "PrivacyPolicyPage" };
            var buttons = new[] { "whovotedme", "mygifts", "addphoto", "filters", "about", "helpandsupport", "terms", "privacypolicy" };

            // Step numbers follow the commands: 1 is ProfilePage, 2 ChooseCategoryPage, 4
            // VotingPage and 5 ProfilePage again. After that, each button tap is at 6 + 2i and its
            // back at 7 + 2i.
            var steps = Users.Three().Steps("waitfor PAGE ProfilePage", "tap voting", "tap Start Voting!", "waitfor PAGE VotingPage", "tap more",
                buttons.SelectMany(b => new[] { "tap " + b, "back" }).ToArray());

            Assert.Contains($"userNameLabel: Ana\n  userAgeLabel: , {age}\n  creditsLabel: Credits: 1000\n  pointsLabel: Points: 0\n  levelLabel: Level: 1\n", steps[1]);
            Assert.StartsWith("PAGE ChooseCategoryPage", steps[2]);
            // Any number of ALERT lines may print ahead of VotingPage.
            Assert.Matches(@"^(ALERT .*\n)*PAGE VotingPage", steps[4]);
            Assert.StartsWith("PAGE ProfilePage", steps[5]);
            for (var i = 0; i < pages.Length; i++)
            {
                Assert.StartsWith("PAGE " + pages[i], steps[6 + 2 * i]);
                Assert.StartsWith("PAGE ProfilePage", steps[7 + 2 * i]);
            }
        }

        [Fact]
        public void AddPhotoUploadsTheGalleryOrCameraPictureDownsampledAndSavesItsAddress()
        {
            var phone = new Phone();
            phone.HasPicture(800, 600);
            // SignUp takes steps 1 to 9. Step 10 taps addphoto, 11 picks the gallery picture, 12
            // cancels, 13 to 15 upload it, and 16 to 19 repeat this with the camera image.
            var steps = phone.Steps(Phone.SignUp("Dan", "dan@example.com", false), "tap addphoto", "tap imgPic", "tap cancelButton",
                Phone.AddPhoto.Skip(1).ToArray(), "tap addphoto", "tap BrataTec.Images.take_a_picture.png", "tap uploadButton", "waitfor PAGE ProfilePage");

            Assert.Contains("uploadButton: Upload\n  cancelButton: Cancel\n", steps[11]);
            Assert.Contains("imgPic:", steps[12]);
            Assert.DoesNotContain("uploadButton", steps[12]);
            Assert.Contains("uploadButton: Upload\n", steps[17]);
            Assert.StartsWith("PAGE ProfilePage", steps[19]);
            var url = (string)phone.Profile("dan@example.com")["ImageURL"];
            Assert.Contains("userImage: " + url + "\n", steps[19]);
            Assert.Contains("/Users/" + phone.UserId("dan@example.com") + "/", url);
            // The local SQLite cache in Documents must hold the same address for Dan as Firestore
            // does.
            using (var cache = new SQLiteConnection(Path.Combine(phone.Home, "Documents", "Votemee.db3")))
                Assert.Equal(url, cache.Table<ProtoUserObject>().Single(u => u.Name == "Dan").ImageURL);
            // The 800 by 600 picture must come back as 400 by 300 from the file at the stored
            // address's local path.
            using (var picture = SKBitmap.Decode(new Uri(url).LocalPath))
                Assert.Equal((400, 300), (picture.Width, picture.Height));
        }

        [Fact]
        public void WithoutAPictureNothingChangesAndAFailedUploadSaysSo()
        {
            var phone = new Phone();
            var steps = phone.Steps(Phone.SignUp("Dan", "dan@example.com", false), "tap addphoto", "tap imgPic", "tap BrataTec.Images.take_a_picture.png");
            // Without a picture, neither the gallery tap (step 11) nor the camera tap (step 12)
            // may show an upload button ahead of imgPic on AddPhotoPage.
            Assert.All(new[] { steps[11], steps[12] }, s => Assert.Matches(@"^PAGE AddPhotoPage[^\n]*\n(  (?!uploadButton).*\n)*  imgPic:", s));

            phone.HasPicture();
            // An empty file named after the data file plus ".storage" is written before this run,
            // which then expects the upload error alert and an ImageURL still empty.
            File.WriteAllText(phone.DataFile + ".storage", "");
            // Dan is still signed in from the first run, so the host starts on ProfilePage.
            var screen = phone.Run("waitfor PAGE ProfilePage", "tap addphoto", "tap imgPic", "tap uploadButton", "waitfor ALERT");

            Assert.Contains("ALERT Error: Failed to upload image to the server [OK]\nPAGE AddPhotoPage", screen);
            Assert.Equal("", (string)phone.Profile("dan@example.com")["ImageURL"]);
        }

        [Fact]
        public void PictureViewerShowsThePhotoAndReportsOnlyAnotherUser()
        {
            var phone = Users.Three();
            // Each top-ten list holds a single place, Bob for men and Ana for women.
            phone.PutServerData("TopTen/M", new Newtonsoft.Json.Linq.JObject { ["1"] = phone.UserId("bob@example.com") });
            phone.PutServerData("TopTen/F", new Newtonsoft.Json.Linq.JObject { ["1"] = phone.UserId("ana@example.com") });

            // After ToTopTen's five commands, step 7 is Bob's picture viewer, 9 the empty submit,
            // 11 the filled one, and 15 Ana's own picture from the female list.
            var steps = phone.Steps(Users.ToTopTen, "waitfor Bob", "tap userPicture", "tap reportbutton", "tap Submit",
                "type reportDescription Not a real photo", "tap Submit", "back", "tap Female", "waitfor animationImage1", "tap userPicture");

            Assert.Contains("myImage: " + (string)phone.Profile("bob@example.com")["ImageURL"] + "\n  reportbutton:", steps[7]);
            Assert.StartsWith("ALERT : You have to enter the discription [OK]\n", steps[9]);
            Assert.StartsWith("ALERT Success: Your report successfully submited [OK]\n", steps[11]);
            var report = phone.Database("Reports/" + phone.UserId("bob@example.com"));
            Assert.Equal(("Not a real photo", phone.UserId("ana@example.com")), ((string)report["why"], (string)report["reporterId"]));
            Assert.StartsWith("PAGE PictureViewerPage", steps[15]);
            Assert.Contains("myImage: " + (string)phone.Profile("ana@example.com")["ImageURL"] + "\n", steps[15]);
            Assert.DoesNotContain("reportbutton", steps[15]);
        }

        [Fact]
        public void AboutShowsTheVersionAndTheLinksOpenInTheBrowser()
        {
            var steps = Users.Three().Steps("waitfor PAGE ProfilePage", "tap about", "tap helpandsupport", "tap privacypolicy", "tap Terms and Conditions",
                "back", Phone.LogOut, "tap Login with Email", "tap Terms and Conditions", "tap Privacy Policy");

            Assert.Contains("versionLabel: Version: 1.0\n", steps[2]);
            // The help link prints a BROWSER line and leaves the app on AboutVotemeePage; the
            // login page's links at steps 10 and 11 do the same on SigninPage.
            Assert.StartsWith("BROWSER https://app.example/help\nPAGE AboutVotemeePage", steps[3]);
            Assert.StartsWith("BROWSER https://app.example/privacy\n", steps[4]);
            Assert.StartsWith("BROWSER https://app.example/terms\n", steps[5]);
            Assert.StartsWith("BROWSER https://app.example/terms\nPAGE SigninPage", steps[10]);
            Assert.StartsWith("BROWSER https://app.example/privacy\nPAGE SigninPage", steps[11]);
        }
    }
}
