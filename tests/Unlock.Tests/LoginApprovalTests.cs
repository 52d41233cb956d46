using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using Xunit;

namespace Unlock.Tests
{
    public class LoginApprovalTests
    {
        /// <summary>An OTP unlock, then a trading-platform login: the push the server sends.</summary>
        static Dictionary<string, string> LoginPush(AppOnPhone app)
        {
            app.Unlock("1001");
            Assert.Equal("pushed", app.Post("platform/login", "account", "1001"));
            string push = app.Server.Outbox.Last();
            // Reads key=value pairs from the push line. A quoted value may hold spaces and loses
            // its quotes; an unquoted one runs to the next whitespace. So title="New login"
            // LoginTime=09:30 gives "New login" and "09:30". A key that appears twice makes
            // ToDictionary throw.
            return Regex.Matches(push, "(\\w+)=(\"[^\"]*\"|\\S*)").Cast<Match>().ToDictionary(m => m.Groups[1].Value, m => m.Groups[2].Value.Trim('"'));
        }

        static void ShowApproval(AppOnPhone app, Dictionary<string, string> push)
        {
            // With no title in the push, title stays null; this is the data-only case.
            push.TryGetValue("title", out string title);
            // The title goes to Push on its own, so it must not stay in the data map.
            push.Remove("title");
            app.Phone.Push(title, push);
            app.WaitFor("== FCMLoginPage ==", "Login : 1001", "Time : " + push["LoginTime"], "[button ConfirmButton: Approve]", "[button RejectButton: Reject]");
        }

        [Fact]
        public void ApproveOnAPushOpensTheGrantedScreen()
        {
            using (var app = new AppOnPhone())
            {
                ShowApproval(app, LoginPush(app));
                app.Tap("ConfirmButton");
                app.WaitFor("== FCMGrantedPage ==", "Account verified.");
            }
        }

        [Fact]
        public void APushWithDataAloneShowsTheApprovalToo()
        {
            using (var app = new AppOnPhone())
            {
                Dictionary<string, string> push = LoginPush(app);
                push.Remove("title");
                ShowApproval(app, push);
            }
        }

        [Fact]
        public void RejectOnAnApprovalOpenedFromTheNotificationOpensTheRejectedScreen()
        {
            using (var app = new AppOnPhone())
            {
                Dictionary<string, string> push = LoginPush(app);
                push.Remove("title");
                // Starting with the push as extras stands for opening the app from the
                // notification rather than receiving a live push.
                app.Start(extras: push);
                app.WaitFor("== FCMLoginPage ==", "Login : 1001");
                app.Tap("RejectButton");
                app.WaitFor("== FCMRejectPage ==", "Login rejected.");
            }
        }

        [Theory]
        [InlineData("ConfirmButton")]
        [InlineData("RejectButton")]
        public void AnUnknownOrAnsweredTapIdOpensTheSessionTimeoutScreen(string button)
        {
            using (var app = new AppOnPhone())
            {
                Dictionary<string, string> push = LoginPush(app);
                // A TapID the server does not know must end in the timeout page whichever button
                // is tapped.
                push["TapID"] = "unknown";
                ShowApproval(app, push);
                app.Tap(button);
                app.WaitFor("== FCMExpiredPage ==", "Session timeout");
            }
        }

        [Theory]
        [InlineData("ConfirmButton", "== FCMLoginPage ==")]
        [InlineData("RejectButton", "== FCMRejectPage ==")]
        public void WithTheServerStoppedApproveStaysAndRejectGoesOn(string button, string page)
        {
            using (var app = new AppOnPhone())
            {
                ShowApproval(app, LoginPush(app));
                app.StopServer();
                app.Tap(button);
                app.WaitFor("-- alert: Unlock exception --");
                app.Alert(true);
                // After the alert, Approve must leave the approval page and its button in place.
                // Reject moves on to the rejected page even though the server never answered.
                app.WaitFor(page, page == "== FCMLoginPage ==" ? "[button ConfirmButton: Approve]\n" : "");
            }
        }

        [Fact]
        public void WithPushesTurnedOffInTheSettingsALoginSendsNone()
        {
            using (var app = new AppOnPhone())
            {
                app.Unlock("1001");
                // The server starts at On with a limit of 15, so picking Inactive below is a real
                // change.
                app.Post("NotificationSystem_Live/verification/FCMUnlockSetClientConfig.php", "account", "1001", "active", "On", "maxNumber", "15");
                app.Tap("Reset");
                app.Tap("Setting");
                app.WaitFor("[picker LoginNotifyOnOff: *Active* | Inactive]\n", "*15*");
                System.Threading.Thread.Sleep(500);
                // Index 1 is Inactive in the order Active | Inactive. Once Off is stored, a login
                // must push nothing.
                Assert.True(app.Phone.Pick("LoginNotifyOnOff", 1));
                app.WaitForConfig("{\"Active\":\"Off\",\"MaxNotifyLimit\":\"15\"}");
                Assert.Equal("no push", app.Post("platform/login", "account", "1001"));
            }
        }
    }
}
