using Xunit;

namespace Unlock.Tests
{
    public class ResetAndSettingsTests
    {
        [Theory]
        [InlineData("1002", true)]
        [InlineData("9999", false)]
        public void ThePasswordResetSendsTheEmailOfAKnownLoginAndReturnsToTheWelcomeScreen(string login, bool known)
        {
            using (var app = new AppOnPhone())
            {
                app.Tap("ResetPasswordButton");
                app.WaitFor("== ResetPasswordPage ==", "[button ReqesutButton: Reset Password]");
                app.Type("AccountEntry", login);
                app.Tap("ReqesutButton");
                // Known and unknown logins get the same message. Only the outbox shows whether an
                // e-mail went out.
                app.WaitFor("An email has been sent to your registered email address if the Login ID is valid.");
                Assert.Equal(known, app.Server.Outbox.Exists(line => line.StartsWith("E-mail to lee.siu.ming@example.com")));
                app.Alert(true);
                app.WaitFor("== MainPage ==");
            }
        }

        [Theory]
        [InlineData(null, "-- alert: Request Failed --", "Please input a valid Login ID.")]
        [InlineData("1002", "-- alert: Connection Failure --", "Please confirm if your device is connected to a stable network.")]
        public void WithoutALoginIdOrAConnectionThePasswordResetShowsItsAlertAndStays(string login, string title, string message)
        {
            using (var app = new AppOnPhone())
            {
                app.Tap("ResetPasswordButton");
                if (login != null)
                    app.Type("AccountEntry", login);
                // The server is stopped in both cases. An empty login is refused before any call,
                // so it gets Request Failed, not Connection Failure.
                app.StopServer();
                app.Tap("ReqesutButton");
                app.WaitFor(title, message);
                app.Alert(true);
                app.WaitFor("== ResetPasswordPage ==", "[button ReqesutButton: Reset Password]\n");
            }
        }

        [Fact]
        public void SettingsAreDisabledUntilALoginIsKept()
        {
            using (var app = new AppOnPhone())
            {
                app.Tap("Setting");
                // With no kept login, both pickers are disabled and show Inactive and 5.
                app.WaitFor("== ConfigurationPage ==", "[picker LoginNotifyOnOff: Active | *Inactive*] (disabled)", "[picker LoginNotifyMaxNumber: *5* | 10 | 15 | Unlimited] (disabled)");
                // A pick on a disabled picker reports false.
                Assert.False(app.Phone.Pick("LoginNotifyOnOff", 0));
                app.Tap("Home");
                app.WaitFor("== MainPage ==");
            }
        }

        [Fact]
        public void SettingsShowTheServersValuesAndSendChanges()
        {
            using (var app = new AppOnPhone())
            {
                app.RequestOtp("1001");
                // The config is stored on the server directly, and the restart makes the settings
                // page load these values.
                app.Post("NotificationSystem_Live/verification/FCMUnlockSetClientConfig.php", "account", "1001", "active", "Off", "maxNumber", "10");
                app.Start();
                app.Tap("Setting");
                app.WaitFor("[picker LoginNotifyOnOff: Active | *Inactive*]\n", "[picker LoginNotifyMaxNumber: 5 | *10* | 15 | Unlimited]\n");
                System.Threading.Thread.Sleep(500);
                // This is checked before any pick, so just opening the page must leave the
                // server's config unchanged.
                Assert.Equal("{\"Active\":\"Off\",\"MaxNotifyLimit\":\"10\"}", app.Post("NotificationSystem_Live/verification/FCMUnlockGetClientConfig.php", "account", "1001"));
                Assert.True(app.Phone.Pick("LoginNotifyOnOff", 0));
                app.WaitForConfig("{\"Active\":\"On\",\"MaxNotifyLimit\":\"10\"}");
                // Index 3 is Unlimited, which is sent as that word rather than a number.
                Assert.True(app.Phone.Pick("LoginNotifyMaxNumber", 3));
                app.WaitForConfig("{\"Active\":\"On\",\"MaxNotifyLimit\":\"Unlimited\"}");
            }
        }

        [Fact]
        public void WithTheServerStoppedSettingsShowTheErrorAndGoHome()
        {
            using (var app = new AppOnPhone())
            {
                app.RequestOtp("1001");
                app.StopServer();
                app.Start();
                app.Tap("Setting");
                // When the config cannot be fetched, the page shows the error alert, and Home must
                // still lead back.
                app.WaitFor("-- alert: Exception: --");
                app.Alert(true);
                app.Tap("Home");
                app.WaitFor("== MainPage ==");
            }
        }
    }
}
