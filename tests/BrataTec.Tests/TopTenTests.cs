/*
 * Top-ten tests on a copy of the three users. The rankings are written straight into the realtime
 * database before the run, and steps count on from ToTopTen's five commands.
 */
using System.Text.RegularExpressions;
using Newtonsoft.Json.Linq;
using Xunit;

namespace BrataTec.Tests
{
    public class TopTenTests
    {
        [Fact]
        public void TopTenShowsTheRankingOfEachGenderInPlaceOrderWithTheUsersOwnRow()
        {
            var phone = Users.Three();
            // Places are inserted as 2 then 1, so a list showing Cid above Bob shows the app
            // orders rows by place, not by insertion.
            phone.PutServerData("TopTen/M", new JObject { ["2"] = phone.UserId("bob@example.com"), ["1"] = phone.UserId("cid@example.com") });
            phone.PutServerData("TopTen/F", new JObject { ["1"] = phone.UserId("ana@example.com") });

            var steps = phone.Steps(Users.ToTopTen, "waitfor Cid", "tap giftButton2", "tap giftButton2", "tap Male", "tap giftButton2",
                "tap Female", "waitfor animationImage1", "tap userPicture2", "tap Male", "waitfor Cid", "tap giftButton2");

            Assert.Matches(@"Female: BrataTec.Images.woman.png\n  Male: BrataTec.Images.MaleRed.png\n(.*\n)*  name1: Cid\n  age1: , \d+\n(.*\n)*  giftButton1: .*\n  chatButton1: .*\n(.*\n)*  name2: Bob\n", steps[6]);
            Assert.DoesNotContain("name3", steps[6]);
            // A second tap on the same gift button prints DISABLED, and so does a tap after
            // switching to Male. After Female and back to Male, the button takes taps again.
            Assert.StartsWith("DISABLED giftButton2", steps[8]);
            Assert.StartsWith("DISABLED giftButton2", steps[10]);
            Assert.Matches(@"Female: BrataTec.Images.FemaleRed.png\n(.*\n)*  name1: Ana\n(.*\n)*  animationImage1: startanim.gif\n", steps[12]);
            Assert.DoesNotMatch("giftButton1|chatButton1|name2", steps[12]);
            Assert.StartsWith("NOT FOUND userPicture2", steps[13]);
            Assert.DoesNotContain("DISABLED", steps[16]);
            Assert.Equal(2, (int)phone.Database("metatop10/M/" + phone.UserId("bob@example.com")));

            // With an empty female list there is no row and no picture to tap.
            phone.PutServerData("TopTen/F", new JObject());
            steps = phone.Steps(Users.ToTopTen, "waitfor Cid", "tap Female", "tap userPicture");
            Assert.Matches("Female: BrataTec.Images.FemaleRed.png", steps[7]);
            Assert.DoesNotMatch("name1|Cid", steps[7]);
            Assert.StartsWith("NOT FOUND userPicture", steps[8]);
        }
    }
}
