/*
 * Tests of the Facebook login. The phone's FACEBOOK_STUB_ACCOUNT setting supplies the account as
 * id;name;email. A new account stops at a form prefilled from Facebook, a known one gets a
 * Continue button, and a cancelled login brings back an alert and enabled buttons.
 */
using System;
using System.Linq;
using System.Text.RegularExpressions;
using Xunit;

namespace BrataTec.Tests
{
    public class FacebookTests
    {
        /// <summary>
        /// This Graph picture URL for account 1001 is expected twice: as the form's fbImage and as
        /// the stored ImageURL.
        /// </summary>
        const string Picture = "https://graph.facebook.com/1001/picture?height=200&width=200";

        [Fact]
        public void ANewAccountFillsTheFormAndAKnownOneContinuesToTheProfile()
        {
            var phone = new Phone();
            phone.Settings["FACEBOOK_STUB_ACCOUNT"] = "1001;Bea Fb;bea@example.com";
            // Quits at the form: signed in, with no profile yet (Done without a gender saves nothing).
            var form = phone.Run("waitfor Create New Account", "tap fbLoginButton", "waitfor genderPicker", "tap Done");
            Assert.Contains("ALERT Error: Please, select gender and check that the birthday field is allright", form);
            // The whole Firebase dump must not contain the Facebook name, so tapping Done without
            // a gender has saved nothing.
            Assert.DoesNotContain("Bea Fb", phone.Firebase.ToString());
            // pick genderPicker 1 makes Bea a woman (stored Gender F, VoteGender M). After logging
            // out, the second login shows Continue as Bea Fb.
            var screen = phone.Run(new[]
            {
                "waitfor Create New Account", "tap fbLoginButton", "waitfor genderPicker", "pick genderPicker 1", "tap Done", "waitfor PAGE ProfilePage"
            }.Concat(Phone.LogOut).Concat(new[] { "tap fbLoginButton", "waitfor Continue as", "tap Continue as Bea Fb", "waitfor PAGE ProfilePage" }));

            // The form is prefilled with the Facebook name and a birthday exactly 20 years back,
            // while the gender picker still shows its Your Gender placeholder.
            Assert.Matches($@"(?s)FbLoginIndicator:.*fbImage: {Regex.Escape(Picture)}\n  nameEntry: Bea Fb\n  birthdayPicker: {DateTime.Today.AddYears(-20):yyyy-MM-dd}\n  genderPicker: Your Gender\n  signupButton: Done\n", form);
            // The second run must show LoginPage before any ProfilePage, so quitting at the form
            // left no profile to open.
            Assert.Matches(@"(?s)^(.(?!PAGE ProfilePage))*PAGE LoginPage", screen);
            Assert.Matches(@"(?s)PAGE ProfilePage[^\n]*\n[^\n]*\n  userNameLabel: Bea Fb\n.*signupButton: Continue as Bea Fb\n.*PAGE ProfilePage[^\n]*\n[^\n]*\n  userNameLabel: Bea Fb\n", screen);
            var profile = phone.Profile("bea@example.com");
            Assert.Equal(new[] { "Bea Fb", "F", "M", Picture, "1000" }, new[] { "Name", "Gender", "VoteGender", "ImageURL", "Credits" }.Select(k => (string)profile[k]));
        }

        [Fact]
        public void ACancelledLoginShowsTheCancelAlertAndEnablesTheButtonsAgain()
        {
            var screen = new Phone().Run("waitfor Create New Account", "tap fbLoginButton", "waitfor ALERT Cancel", "tap Create New Account");

            Assert.Matches(@"(?s)FbLoginIndicator:.*ALERT Cancel: Authentication cancelled by the user\..*PAGE SignupPage", screen);
            // No button may stay disabled at any point after the cancel.
            Assert.DoesNotContain("DISABLED", screen);
        }
    }
}
