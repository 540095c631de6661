/*
 * A fresh phone's first run must show MainPage with its version label before the login page
 * replaces it.
 */
using Xunit;

namespace BrataTec.Tests
{
    public class StartTests
    {
        [Fact]
        public void SplashShowsTheVersionThenGivesWayToTheLoginPage()
        {
            var screen = new Phone().Run("screen", "waitfor Create New Account");

            Assert.Matches(@"(?s)PAGE MainPage.*appVersionLabel: v\.1\.0 \(1\).*PAGE LoginPage", screen);
        }
    }
}
