using Xunit;

namespace Unlock.Tests
{
    public class FingerprintTests
    {
        /// <summary>
        /// This is the prompt as the screen renders it. It disappears once the prompt closes.
        /// </summary>
        const string Prompt = "-- fingerprint prompt: Unlock [Cancel] --";

        /// <summary>Biometric setup from the verified screen, and the Login ID screen after it.</summary>
        static string ConfigureFromTheVerifiedScreen(AppOnPhone app, string login)
        {
            app.Unlock(login);
            app.Tap("BioConfigButton");
            app.WaitFor(Prompt);
            // Finger returns true only when an open prompt took the touch. Test 569 relies on the
            // false case.
            Assert.True(app.Phone.Finger("match"));
            app.WaitFor("-- alert: Configure Biometric Verification --", "Biometric verification is successfully registered.");
            app.Alert(true);
            app.WaitFor("== MainPage ==");
            app.Tap("UnlockButton");
            return app.WaitFor("== RequestPage ==");
        }

        [Fact]
        public void SetupFromTheVerifiedScreenKeepsThePasscodeAndShowsBiometricVerification()
        {
            using (var app = new AppOnPhone())
            {
                Assert.DoesNotContain("BioVerifyButton", app.Phone.Screen());
                Assert.Contains("[button BioVerifyButton: Biometric Verification]", ConfigureFromTheVerifiedScreen(app, "1001"));
                // The passcode the server returned must be kept on the phone.
                Assert.NotEqual("", app.Phone.Property("BioPass"));
                Assert.Equal("1001", app.Phone.Property("BioAccount"));
            }
        }

        [Fact]
        public void SetupFromTheWelcomeScreenGoesThroughItsOwnOtpScreens()
        {
            using (var app = new AppOnPhone())
            {
                app.Tap("ConfigureBioButton");
                app.WaitFor("== BioConfigurationRequestPage ==");
                app.Type("AccountEntry", "1002");
                app.Tap("ReqesutButton");
                app.WaitFor("== BioConfigurationVerifyPage ==");
                app.Type("SMSVerifyEntry", app.Otp("1002"));
                app.Tap("UnlockButton");
                app.WaitFor(Prompt);
                app.Phone.Finger("match");
                app.WaitFor("-- alert: Successful --", "Biometric verification is successfully registered.");
                app.Alert(true);
                app.Tap("UnlockButton");
                app.WaitFor("[entry AccountEntry: 1002]", "[button BioVerifyButton: Biometric Verification]");
            }
        }

        [Fact]
        public void BiometricUnlockWithAMatchingFingerReachesTheVerifiedScreen()
        {
            using (var app = new AppOnPhone())
            {
                ConfigureFromTheVerifiedScreen(app, "1001");
                // Restarting on the same data checks that the passcode and account survive a new
                // app process.
                app.Start();
                app.Tap("UnlockButton");
                app.Tap("BioVerifyButton");
                app.WaitFor(Prompt);
                app.Phone.Finger("match");
                app.WaitFor("== VerifySuccessful ==");
            }
        }

        [Fact]
        public void BiometricUnlockOfTheConfiguredLoginIdTypedOverAnotherReachesTheVerifiedScreen()
        {
            using (var app = new AppOnPhone())
            {
                ConfigureFromTheVerifiedScreen(app, "1001");
                // Requesting an OTP for 1002 and going back must leave 1002 in the entry. Retyping
                // 1001 must then still reach the configured biometric unlock.
                app.Type("AccountEntry", "1002");
                app.Tap("ReqesutButton");
                app.WaitFor("== VerifyPage ==");
                app.Tap("GoBackButton");
                app.WaitFor("[entry AccountEntry: 1002]");
                app.Type("AccountEntry", "1001");
                app.Tap("BioVerifyButton");
                app.WaitFor(Prompt);
                app.Phone.Finger("match");
                app.WaitFor("== VerifySuccessful ==");
            }
        }

        [Fact]
        public void BiometricUnlockOfAnotherLoginIdIsNotConfigured()
        {
            using (var app = new AppOnPhone())
            {
                ConfigureFromTheVerifiedScreen(app, "1001");
                // No OTP is requested, so only the biometric path decides. 1002 was never
                // configured.
                app.Type("AccountEntry", "1002");
                app.Tap("BioVerifyButton");
                app.WaitFor("-- alert: Request Failed --", "Biometric Verification is not applied for this Login ID");
                Assert.DoesNotContain(Prompt, app.Phone.Screen());
            }
        }

        [Fact]
        public void BiometricUnlockOfASuspendedLoginOffersThePasswordReset()
        {
            using (var app = new AppOnPhone())
            {
                ConfigureFromTheVerifiedScreen(app, "1001");
                for (int i = 0; i < 15; i++)
                    app.Post("NotificationSystem_Live/verification/api.php", "cmd", "check", "account", "1001", "code", "x");
                app.Tap("BioVerifyButton");
                app.WaitFor("-- alert: Request Failed --", "[accept: Reset Password] [cancel: Cancel]");
                // Cancelling the reset offer returns to the welcome screen.
                app.Alert(false);
                app.WaitFor("== MainPage ==");
            }
        }

        [Fact]
        public void FiveFailedReadsClearThePasscodeOnTheServerAndInTheApp()
        {
            using (var app = new AppOnPhone())
            {
                ConfigureFromTheVerifiedScreen(app, "1001");
                app.Tap("BioVerifyButton");
                app.WaitFor(Prompt);
                // Five failed reads is the limit at which the app gives up and clears the
                // passcode.
                for (int i = 0; i < 5; i++)
                    Assert.True(app.Phone.Finger("nomatch"));
                app.WaitFor("-- alert: Verification failed --", "Please lockdown your device");
                Assert.DoesNotContain(Prompt, app.Phone.Screen());
                Assert.Equal("", app.Phone.Property("BioPass"));
                app.Alert(true);
                Assert.DoesNotContain("BioVerifyButton", app.WaitFor("== RequestPage =="));
                // BioClean without a biocode succeeds only when the server has no passcode left
                // for the login, so this proves the server side was cleared.
                Assert.Equal("success", app.Post("NotificationSystem_Live/verification/BioClean.php", "account", "1001"));
            }
        }

        [Fact]
        public void ThePromptsCancelButtonClosesIt()
        {
            using (var app = new AppOnPhone())
            {
                ConfigureFromTheVerifiedScreen(app, "1001");
                app.Tap("BioVerifyButton");
                app.WaitFor(Prompt);
                Assert.True(app.Phone.Finger("cancel"));
                Assert.DoesNotContain(Prompt, app.WaitFor("== RequestPage =="));
                // Once the prompt is cancelled, no touch is taken any more.
                Assert.False(app.Phone.Finger("match"));
            }
        }

        [Fact]
        public void AKeyInvalidatedByANewEnrolmentIsDeletedAndTheNextCheckMakesANewOne()
        {
            using (var app = new AppOnPhone())
            {
                ConfigureFromTheVerifiedScreen(app, "1001");
                // A new enrolment invalidates the key. The first tap finds it invalid and deletes
                // it, so no prompt shows. The fixed second lets that happen, since an absence
                // can't be waited for.
                app.Phone.Enroll();
                app.Tap("BioVerifyButton");
                System.Threading.Thread.Sleep(1000);
                Assert.DoesNotContain(Prompt, app.Phone.Screen());
                app.Tap("BioVerifyButton");
                app.WaitFor(Prompt);
                app.Phone.Finger("match");
                app.WaitFor("== VerifySuccessful ==");
            }
        }

        [Theory]
        [InlineData(29, "unenrolled", "[accept: Set up] [cancel: Cancel]")]
        [InlineData(29, "none", "[accept: ] [cancel: Cancel]")]
        [InlineData(27, "unenrolled", "[accept: Set up] [cancel: Cancel]")]
        [InlineData(27, "none", "[accept: Set up] [cancel: Cancel]")]
        public void WithoutAnEnrolledSensorTheCheckOffersTheSecuritySettings(int apiLevel, string fingerprint, string buttons)
        {
            using (var app = new AppOnPhone(apiLevel: apiLevel, fingerprint: fingerprint))
            {
                app.Unlock("1001");
                app.Tap("BioConfigButton");
                string screen = app.WaitFor("-- alert: Biometrics are deactivated on the device --", buttons);
                // Without an enrolled sensor, the own fingerprint dialog never opens.
                Assert.DoesNotContain("-- dialog --", screen);
                app.Alert(true);
                app.WaitFor("-- activity: android.settings.SECURITY_SETTINGS --");
            }
        }

        [Theory]
        [InlineData(29, "match", "success")]
        [InlineData(29, "nomatch", "fail")]
        [InlineData(27, "match", "success")]
        [InlineData(27, "nomatch", "fail")]
        public void TheCheckTellsItsCallerTheOutcome(int apiLevel, string touch, string outcome)
        {
            using (var app = new AppOnPhone(apiLevel: apiLevel))
            {
                app.WaitFor("== MainPage ==");
                app.Phone.CheckFingerprint();
                // One matching touch, or five failed ones, ends the check.
                for (int i = 0; i < (touch == "match" ? 1 : 5); i++)
                    Assert.True(app.Phone.Finger(touch));
                // Waits up to about 5 s for the outcome.
                for (int i = 0; i < 100 && app.Phone.Outcome == null; i++)
                    System.Threading.Thread.Sleep(50);
                Assert.Equal(outcome, app.Phone.Outcome);
            }
        }

        [Fact]
        public void BelowApi28TheDialogSaysWhenAFingerIsNotRecognizedAndTakesAMatch()
        {
            using (var app = new AppOnPhone(apiLevel: 27))
            {
                app.Unlock("1001");
                app.Tap("BioConfigButton");
                app.WaitFor("-- dialog --", "[button buttonCancel: Cancel]");
                app.Phone.Finger("nomatch");
                app.WaitFor("not recognized, try again.");
                app.Phone.Finger("match");
                app.WaitFor("-- alert: Configure Biometric Verification --");
                Assert.DoesNotContain("-- dialog --", app.Phone.Screen());
            }
        }

        [Fact]
        public void BelowApi28FiveFailedReadsLockTheSensorAndCancelClosesTheDialog()
        {
            // zh-TW checks that the lockout text, the button and the alert are translated.
            using (var app = new AppOnPhone(apiLevel: 27, language: "zh-TW"))
            {
                app.Unlock("1001");
                app.Tap("BioConfigButton");
                app.WaitFor("-- dialog --");
                for (int i = 0; i < 5; i++)
                    app.Phone.Finger("nomatch");
                app.WaitFor("太多的嘗試。 稍後再試。", "[button buttonCancel: 取消]", "-- alert: 設置失敗 --");
                app.Alert(true);
                // The dialog stays open behind the welcome screen after the alert. Only its Cancel
                // button closes it.
                app.WaitFor("== MainPage ==", "-- dialog --");
                app.Tap("buttonCancel");
                Assert.DoesNotContain("-- dialog --", app.Phone.Screen());
            }
        }
    }
}
