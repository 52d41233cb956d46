using Xunit;

namespace Unlock.Tests
{
    public class StartTests
    {
        [Fact]
        public void StartShowsTheWelcomeScreenAndKeepsTheDeviceFacts()
        {
            using (var app = new AppOnPhone())
            {
                app.WaitFor("== MainPage ==", "[button UnlockButton: Start to Verify]", "Reset MT4 Password", "1) You have an account with Northwind Brokerage;");
                // DeviceID must be stored as the Android ID.
                Assert.Equal(app.Phone.AndroidId, app.Phone.Shared("DeviceID"));
                Assert.Equal("en", app.Phone.Shared("DeviceLang"));
                Assert.True(app.Phone.HasChannel("Z321578"));
                // The push token arrives asynchronously. This polls up to 100 times at 50 ms,
                // about 5 seconds, before asserting.
                for (int i = 0; i < 100 && app.Phone.Shared("NotifyToken") != app.Phone.PushToken; i++)
                    System.Threading.Thread.Sleep(50);
                Assert.Equal(app.Phone.PushToken, app.Phone.Shared("NotifyToken"));
            }
        }

        [Theory]
        [InlineData("zh-TW", "tc", "開始認證", "重設MT4密碼")]
        [InlineData("zh-CN", "sc", "开始认证", "重设MT4密码")]
        public void StartInChineseShowsTheWelcomeScreenInThatScript(string language, string deviceLang, string start, string reset)
        {
            using (var app = new AppOnPhone(language))
            {
                app.WaitFor("[button UnlockButton: " + start + "]", reset);
                Assert.Equal(deviceLang, app.Phone.Shared("DeviceLang"));
            }
        }

        [Fact]
        public void WithoutPlayServicesTheAppStillStartsButGetsNoPushToken()
        {
            using (var app = new AppOnPhone(playServices: "missing"))
            {
                app.WaitFor("== MainPage ==");
                // The short wait lets any token fetch finish. Without Play Services the token must
                // stay empty and no activity is finished.
                System.Threading.Thread.Sleep(300);
                Assert.Equal("", app.Phone.Shared("NotifyToken"));
                Assert.Empty(app.Phone.Activities);
            }
        }

        [Fact]
        public void AnUnsupportedDeviceFinishesTheActivity()
        {
            using (var app = new AppOnPhone(playServices: "unsupported"))
                Assert.Contains("finished MainActivity", app.Phone.Activities);
        }

        [Fact]
        public void SendOtpWithoutALoginIdShowsTheRequestFailedAlert()
        {
            using (var app = new AppOnPhone())
            {
                app.Tap("UnlockButton");
                app.WaitFor("== RequestPage ==");
                app.Tap("ReqesutButton");
                app.WaitFor("-- alert: Request Failed --");
                app.Alert(true);
                // Once the alert is dismissed, the request page must come back with no alert left
                // on screen.
                Assert.DoesNotContain("-- alert", app.WaitFor("[button ReqesutButton: Send OTP]\n"));
            }
        }
    }
}
