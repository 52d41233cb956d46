using Xunit;

namespace Unlock.Tests
{
    public class OtpTests
    {
        [Fact]
        public void AnOtpUnlockReachesTheVerifiedScreenAndUploadsThePushToken()
        {
            using (var app = new AppOnPhone())
            {
                app.Unlock("1001");
                app.WaitFor("Your account is successfully verified", "[button Close: Completed]", "[button Reset: Verify again]");
                Assert.Equal("pushed", app.Post("platform/login", "account", "1001"));
                Assert.Contains(app.Server.Outbox, line => line.StartsWith("Push to " + app.Phone.PushToken + ":"));
                app.Tap("Reset");
                app.WaitFor("== MainPage ==");
            }
        }

        [Fact]
        public void ASecondRequestWithinTwoMinutesIsRefusedByTheServer()
        {
            using (var app = new AppOnPhone())
            {
                app.RequestOtp("1001");
                app.Tap("GoBackButton");
                app.WaitFor("== RequestPage ==", "[entry AccountEntry: 1001]");
                app.Tap("ReqesutButton");
                // "s)." matches the end of the countdown. The next line requires time still left,
                // since the repeat comes straight after the first request.
                app.WaitFor("-- alert: Request Failed --", "SMS verification code sent too frequently.", "s).");
                Assert.DoesNotContain("(0s)", app.Phone.Screen());
            }
        }

        [Fact]
        public void WithTheServerStoppedTheRequestFailsAndTheAppKeepsItsOwnTwoMinuteLimit()
        {
            using (var app = new AppOnPhone())
            {
                app.Tap("UnlockButton");
                app.Type("AccountEntry", "1001");
                // The server is stopped only after the login is typed, so the OTP request itself
                // is what fails.
                app.StopServer();
                app.Tap("ReqesutButton");
                app.WaitFor("-- alert: Connection Failure --");
                app.Alert(true);
                app.WaitFor("[button ReqesutButton: Send OTP]\n");
                app.Tap("ReqesutButton");
                // The app counts even an unanswered request and refuses a retry on its own,
                // showing the full 120 seconds.
                app.WaitFor("-- alert: Request Failed --", "sent too frequently", "(120s)");
            }
        }

        [Theory]
        [InlineData("9999", "For any assistances, please contact us during the office hours.")]
        [InlineData("1002", "Too many requests. Please try again later.")]
        public void AnUnknownLoginOrTooManyRequestsShowItsAlertAndStays(string login, string message)
        {
            using (var app = new AppOnPhone())
            {
                // Ten requests for 1002 put that login over the server's request limit, so the
                // 1002 case gets the too-many-requests alert. The 9999 case is an unknown login
                // and is not affected.
                for (int i = 0; i < 10; i++)
                    app.Post("NotificationSystem_Live/verification/api.php", "cmd", "key", "account", "1002");
                app.Tap("UnlockButton");
                app.Type("AccountEntry", login);
                app.Tap("ReqesutButton");
                app.WaitFor("-- alert: Request Failed --", message);
                app.Alert(true);
                app.WaitFor("== RequestPage ==", "[button ReqesutButton: Send OTP]\n");
            }
        }

        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void ASuspendedLoginIsOfferedThePasswordReset(bool reset)
        {
            using (var app = new AppOnPhone())
            {
                app.Tap("UnlockButton");
                app.Type("AccountEntry", "1003");
                app.Tap("ReqesutButton");
                app.WaitFor("-- alert: Request Failed --", "Please reset your account password", "[accept: Reset Password] [cancel: Cancel]");
                app.Alert(reset);
                if (reset)
                {
                    app.WaitFor("An email has been sent to your registered email address");
                    Assert.Contains(app.Server.Outbox, line => line.StartsWith("E-mail to wong.ka.yan@example.com"));
                    app.Alert(true);
                }
                app.WaitFor("== MainPage ==");
                // The failed OTP request sends nothing. Only accepting the reset adds exactly one
                // e-mail.
                Assert.Equal(reset ? 1 : 0, app.Server.Outbox.Count);
            }
        }

        [Fact]
        public void AKeptLoginIsFilledInAgainAfterARestart()
        {
            using (var app = new AppOnPhone())
            {
                app.RequestOtp("1002");
                // The restart checks that a login which received an OTP is kept and filled in
                // again.
                app.Start();
                app.Tap("UnlockButton");
                app.WaitFor("[entry AccountEntry: 1002]");
            }
        }

        [Fact]
        public void WrongCodesShowTheInvalidCodeAlertThenTheHintThenTheSuspension()
        {
            using (var app = new AppOnPhone())
            {
                app.RequestOtp("1001");
                // Picks a code that cannot match, whichever of the two values the real code is.
                string wrong = app.Otp("1001") == "000000" ? "111111" : "000000";
                for (int attempt = 1; attempt <= 16; attempt++)
                {
                    app.Type("SMSVerifyEntry", wrong);
                    app.Tap("UnlockButton");
                    string alert = app.WaitFor("-- alert: Invalid Verification Code --");
                    // Attempts 1 to 10 show the plain alert. Attempts 11 to 15 add the latest-OTP
                    // hint. Attempt 16 reports the lock and drops the hint.
                    Assert.Equal(attempt > 10 && attempt < 16, alert.Contains("Please ensure you are receiving the latest OTP"));
                    Assert.Equal(attempt == 16, alert.Contains("the account is locked"));
                    app.Alert(true);
                    // Each alert must close back to Confirm before the next try, so the attempts
                    // are counted one by one.
                    app.WaitFor("[button UnlockButton: Confirm]\n");
                }
                app.Tap("GoBackButton");
                app.WaitFor("== RequestPage ==");
            }
        }

        [Fact]
        public void WithTheServerStoppedTheOtpCheckFailsAndConfirmWorksAgain()
        {
            using (var app = new AppOnPhone())
            {
                app.RequestOtp("1001");
                app.StopServer();
                app.Type("SMSVerifyEntry", "123456");
                app.Tap("UnlockButton");
                app.WaitFor("-- alert: Connection Failure --");
                app.Alert(true);
                app.WaitFor("== VerifyPage ==", "[button UnlockButton: Confirm]\n");
            }
        }
    }
}
