/*
 * Tests of sign-up, sign-in, password reset and start-up. Each test drives a Phone with a script
 * of commands (tap, type, pick, date, waitfor, push) and checks two things: the screen text that
 * Run returns, and the Firebase data read back through Profile, Database and SelectToken. Two
 * phones share one server when the first phone's data file is copied to the second and back again.
 */
using System;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Xunit;

namespace BrataTec.Tests
{
    public class AccountTests
    {
        /// <summary>
        /// Dates go into the date command and come back in stored birthdays in this yyyy-MM-dd
        /// form, so the test can compare bob's Birthday with Day(seventeen).
        /// </summary>
        static string Day(DateTime date) => date.ToString("yyyy-MM-dd");

        [Fact]
        public void SignUpChecksTheFieldsAndTheBirthdayAndRefusesATakenEmailThenMakesTheUser()
        {
            var phone = new Phone();
            // Ana's e-mail is also the phone's Facebook account's: the Facebook login is refused.
            phone.Settings["FACEBOOK_STUB_ACCOUNT"] = "1001;Ana Fb;ana@example.com";
            // Exactly 17 years old is the youngest age accepted. The script first tries one day
            // short of 17, then 75 years and a day, and gets the date alert for both. An empty
            // form and a form with only name, email and password each get the fill-up alert, which
            // makes two of each alert.
            var seventeen = DateTime.Today.AddYears(-17);
            var screen = phone.Run(Phone.SignUp("Ana", "ana@example.com", true).Concat(Phone.LogOut).Concat(new[]
            {
                "tap fbLoginButton", "waitfor ALERT Error", "tap Create New Account", "tap signupButton",
                "type nameEntry Bob", "type emailEntry ana@example.com", "type passwordEntry secret12", "tap signupButton",
                "pick genderPicker 0", $"date birthdayPicker {Day(seventeen.AddDays(1))}", "tap signupButton",
                $"date birthdayPicker {Day(DateTime.Today.AddYears(-75).AddDays(-1))}", "tap signupButton",
                $"date birthdayPicker {Day(seventeen)}", "tap signupButton", "waitfor ALERT Error",
                "type emailEntry bob@example.com", "tap signupButton", "waitfor PAGE ProfilePage"
            }));

            Assert.Equal(2, Regex.Matches(screen, "ALERT Alert: You have to fill up all the information").Count);
            Assert.Equal(2, Regex.Matches(screen, "ALERT Alert: Please enter your valid date of birth").Count);
            // After either refusal the page is usable again: no wheel, no button left disabled.
            Assert.Matches(@"(?s)ALERT Error: An account already exists with the same email address[^\n]*\n((?!FbLoginIndicator|DISABLED).)*PAGE SignupPage", screen);
            // Group 1 captures the SignupPage block shown right after the email-in-use error: its
            // page line plus the indented lines that follow.
            var refused = Regex.Match(screen, @"ALERT Error: The email address is already in use[^\n]*\n(PAGE SignupPage[^\n]*\n(  [^\n]*\n)*)").Groups[1].Value;
            Assert.Contains("signupButton: Done!", refused);
            Assert.DoesNotContain("waitingWheel", refused);
            Assert.Matches(@"(?s)ALERT Error: The email address is already in use.*PAGE ProfilePage[^\n]*\n.*userNameLabel: Bob\n.*creditsLabel: Credits: 1000", screen);
            var ana = phone.Profile("ana@example.com");
            var bob = phone.Profile("bob@example.com");
            // The preferred and voted genders come out as the opposite of the user's own gender,
            // and each new account starts with 1000 credits.
            Assert.Equal(new[] { "F", "M", "M", "1000" }, new[] { "Gender", "PreferGender", "VoteGender", "Credits" }.Select(k => (string)ana[k]));
            Assert.Equal(new[] { "M", "F", "F", "1000", Day(seventeen) }, new[] { "Gender", "PreferGender", "VoteGender", "Credits", "Birthday" }.Select(k => (string)bob[k]));
        }

        [Fact]
        public void SignInRefusesAWrongPasswordThenOpensTheProfileOfTheUserSignedIn()
        {
            var screen = new Phone().Run(Phone.SignUp("Ana", "ana@example.com", true).Concat(Phone.LogOut)
                .Concat(Phone.SignUp("Bob", "bob@example.com", false)).Concat(Phone.LogOut).Concat(new[]
                {
                    "tap Login with Email", "type emailEntry ana@example.com", "type passEntry secret13", "tap loginButton", "waitfor Login Failed",
                    "type passEntry secret12", "tap loginButton", "waitfor PAGE ProfilePage"
                }).Concat(Phone.LogOut).Concat(Phone.SignIn("bob@example.com")).Append("waitfor PAGE ProfilePage"));

            // Everything from the first Login Failed alert on. SigninPage must come straight after
            // that alert, and the profiles opened later must name Ana and then Bob, in that order.
            var afterFailure = screen.Substring(screen.IndexOf("ALERT Login Failed"));
            Assert.Matches(@"^ALERT Login Failed: [^\n]+\nPAGE SigninPage", afterFailure);
            Assert.Equal(new[] { "Ana", "Bob" }, Regex.Matches(afterFailure, @"userNameLabel: (\w+)").Select(m => m.Groups[1].Value).Distinct());
        }

        [Fact]
        public void ForgotPasswordSendsTheResetMailAndLeadsBackToLogin()
        {
            var phone = new Phone();
            var screen = phone.Run(Phone.SignUp("Ana", "ana@example.com", true).Concat(Phone.LogOut).Concat(new[]
            {
                "tap Login with Email", "tap Forgot password?", "type emailForgotEntry ana@example.com", "tap Send",
                "waitfor Please check your email!", "tap Back to Login"
            }));

            // The final part, (.(?!PAGE))*$, lets no page follow LoginPage, so Back to Login ends
            // the script on LoginPage.
            Assert.Matches(@"(?s)PAGE ForgetPasswordConfirm.*Please check your email!.*PAGE LoginPage[^\n]*\n(.(?!PAGE))*$", screen);
            // SelectToken with a wildcard throws when more than one token matches. So this
            // assertion passes only if exactly one reset is recorded and it holds Ana's address.
            Assert.Equal("ana@example.com", (string)phone.Firebase.SelectToken("passwordResets.*"));
        }

        /// <summary>A second phone on the same server: a copy of the first phone's Firebase data.</summary>
        static Phone SecondPhone(Phone first)
        {
            var second = new Phone();
            // File.Copy without overwrite throws if the target exists, so the new phone must not
            // yet have a data file.
            File.Copy(first.DataFile, second.DataFile);
            return second;
        }

        [Fact]
        public void StartCopiesTheUsersAndOpensTheProfileWhileSignedInAndSignInFetchesAUserTheCacheLacks()
        {
            var first = new Phone();
            first.Run(Phone.SignUp("Ana", "ana@example.com", true).Concat(Phone.LogOut));
            var second = SecondPhone(first);
            second.Run(Phone.SignUp("Bob", "bob@example.com", false).Concat(Phone.LogOut).Concat(Phone.SignIn("ana@example.com")).Append("waitfor PAGE ProfilePage"));
            // Ana reached this phone's cache only through the start's copy of the users.
            var ana = second.UserId("ana@example.com");
            // Restarting on the second phone, where Ana is still signed in, must open her profile
            // without LoginPage. A push to her must be delivered there.
            var restart = second.Run("waitfor PAGE ProfilePage", $"push {ana} Chat|Hi");
            // Overwrite is true here: the first phone's older data file is replaced, so Bob's
            // account reaches its server data.
            File.Copy(second.DataFile, first.DataFile, true);
            // Bob signed up on the second phone: the first phone's cache, filled this hour, lacks him.
            // Ana's sign-in and her topic stay on the second phone.
            var signIn = first.Run(new[] { "screen", "waitfor Create New Account", $"push {ana} Chat|Hi" }.Concat(Phone.SignIn("bob@example.com")).Append("waitfor PAGE ProfilePage"));

            Assert.Matches(@"(?s)^(.(?!PAGE LoginPage))*PAGE ProfilePage[^\n]*\n[^\n]*\n  userNameLabel: Ana\n", restart);
            Assert.DoesNotContain("PUSH not delivered", restart);
            Assert.Matches(@"(?s)^(.(?!PAGE ProfilePage))*PAGE LoginPage.*PUSH not delivered.*PAGE ProfilePage[^\n]*\n[^\n]*\n  userNameLabel: Bob\n", signIn);
        }
    }
}
