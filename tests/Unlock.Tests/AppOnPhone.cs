using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text.RegularExpressions;
using System.Threading;
using PhoneStandIn;
using ServerStandIn;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Unlock.Tests
{
    /// <summary>
    /// The app started from MainActivity on a phone, against the server stand-in on a free loopback
    /// port, in a fresh data folder. Each start of the app runs in an application domain of its own,
    /// as an app runs in a process of its own: what a stopped run left behind can't reach the next.
    /// </summary>
    public sealed class AppOnPhone : IDisposable
    {
        readonly string dataFolder = Path.Combine(Path.GetTempPath(), "unlock-phone-" + Guid.NewGuid().ToString("N"));
        AppDomain domain;

        public AppOnPhone(string language = "en-US", int apiLevel = 29, string fingerprint = "enrolled", string playServices = "present")
        {
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            Server = new VerificationServer(port, TextWriter.Null);
            Start(language, apiLevel, fingerprint, playServices);
        }

        public VerificationServer Server { get; }
        public string Url => Server.BaseUrl;
        public PhoneProcess Phone { get; private set; }

        /// <summary>Starts the app, or starts it again after a restart, on the same phone data.</summary>
        public void Start(string language = "en-US", int apiLevel = 29, string fingerprint = "enrolled", string playServices = "present", Dictionary<string, string> extras = null)
        {
            Quit();
            domain = AppDomain.CreateDomain("app", null, new AppDomainSetup { ApplicationBase = AppDomain.CurrentDomain.BaseDirectory });
            Phone = (PhoneProcess)domain.CreateInstanceAndUnwrap(typeof(PhoneProcess).Assembly.FullName, typeof(PhoneProcess).FullName);
            Phone.Launch(Url, language, apiLevel, fingerprint, playServices, dataFolder, extras);
        }

        void Quit()
        {
            if (domain == null)
                return;
            Assert.Equal("", Phone.Crashes());
            Phone.Quit();
            domain = null;
        }

        /// <summary>Stops the server, as when the phone has no connection.</summary>
        public void StopServer() => Server.Dispose();

        /// <summary>Waits until the screen shows all the texts, and returns it.</summary>
        public string WaitFor(params string[] texts)
        {
            string screen = "";
            for (var until = DateTime.UtcNow.AddSeconds(20); DateTime.UtcNow < until; Thread.Sleep(50))
            {
                screen = Phone.Screen();
                if (texts.All(screen.Contains))
                    return screen;
            }
            throw new Xunit.Sdk.XunitException("The screen never showed " + string.Join(", ", texts) + ":\n" + screen);
        }

        public void Tap(string name) => Assert.True(Phone.Tap(name), "nothing to tap named " + name + ":\n" + Phone.Screen());

        public void Type(string name, string text) => Assert.True(Phone.Type(name, text));

        public void Alert(bool accept) => Assert.True(Phone.AnswerAlert(accept), "no alert:\n" + Phone.Screen());

        /// <summary>A call to the server as another client makes it, such as the trading platform.</summary>
        public string Post(string path, params string[] pairs)
        {
            var form = new Dictionary<string, string>();
            for (int i = 0; i < pairs.Length; i += 2)
                form[pairs[i]] = pairs[i + 1];
            using (var client = new System.Net.Http.HttpClient())
                return client.PostAsync(Url + path, new System.Net.Http.FormUrlEncodedContent(form)).Result.Content.ReadAsStringAsync().Result;
        }

        /// <summary>Waits until the server keeps this push configuration for login 1001.</summary>
        public void WaitForConfig(string config)
        {
            string read = null;
            for (int i = 0; i < 100 && read != config; i++, Thread.Sleep(50))
                read = Post("NotificationSystem_Live/verification/FCMUnlockGetClientConfig.php", "account", "1001");
            Assert.Equal(config, read);
        }

        /// <summary>The last OTP the server sent by SMS to a login.</summary>
        public string Otp(string login)
        {
            string sms = Server.Outbox.Last(line => line.StartsWith("SMS") && line.Contains("login " + login));
            return Regex.Match(sms, "passcode is (\\d{6})").Groups[1].Value;
        }

        /// <summary>From the welcome screen to the OTP screen for a login.</summary>
        public void RequestOtp(string login)
        {
            WaitFor("== MainPage ==");
            Tap("UnlockButton");
            WaitFor("== RequestPage ==");
            Type("AccountEntry", login);
            Tap("ReqesutButton");
            WaitFor("== VerifyPage ==");
        }

        /// <summary>An OTP unlock, from the welcome screen to the verified screen.</summary>
        public void Unlock(string login)
        {
            RequestOtp(login);
            Type("SMSVerifyEntry", Otp(login));
            Tap("UnlockButton");
            WaitFor("== VerifySuccessful ==");
        }

        public void Dispose()
        {
            Quit();
            Server.Dispose();
            Directory.Delete(dataFolder, true);
        }
    }

    /// <summary>The phone with the app, inside the app's own application domain.</summary>
    public sealed class PhoneProcess : MarshalByRefObject
    {
        Phone phone;

        public void Launch(string url, string language, int apiLevel, string fingerprint, string playServices, string dataFolder, Dictionary<string, string> extras)
        {
            SharedLibrary.SelectedHostUrl = url + "NotificationSystem_Live/verification/";
            SharedLibrary.ResetPasswordUrl = url + "api/mt4-generate-password-reset-email-proc-api";
            phone = new Phone(language, apiLevel, fingerprint, playServices, dataFolder) { Out = null };
            phone.Launch(typeof(Droid.MainActivity).Assembly, extras);
        }

        public void Quit() => phone.Quit();
        public string Screen() => phone.Screen();
        public bool Tap(string name) => phone.Tap(name);
        public bool Type(string name, string text) => phone.Type(name, text);
        public bool Pick(string name, int index) => phone.Pick(name, index);
        public bool AnswerAlert(bool accept) => phone.AnswerAlert(accept);
        public bool Finger(string touch) => phone.Finger(touch);
        public void Enroll() => phone.Enroll();
        public void Push(string title, Dictionary<string, string> data) => phone.Push(title, data).Wait();
        public string AndroidId => phone.AndroidId;
        public string PushToken => phone.PushToken;
        public string[] Activities => phone.Activities.ToArray();
        public bool HasChannel(string id) => phone.Notifications.Channels.ContainsKey(id);
        public string Crashes() => string.Join("\n", phone.Looper.Crashes);

        /// <summary>Starts the fingerprint check with actions that keep its outcome in Outcome.</summary>
        public void CheckFingerprint() => phone.Looper.Invoke(() => Xamarin.Forms.DependencyService.Get<IFingerprint>().FingerPrintChecking(() => Outcome = "success", () => Outcome = "fail"));
        public string Outcome { get; private set; }

        /// <summary>A static field of SharedLibrary.</summary>
        public string Shared(string field) => typeof(SharedLibrary).GetField(field).GetValue(null)?.ToString();

        /// <summary>A property the app keeps in Application.Properties.</summary>
        public string Property(string key) => phone.Looper.Invoke(() => phone.FormsApp.Properties.TryGetValue(key, out object value) ? value.ToString() : null);

        public override object InitializeLifetimeService() => null;
    }
}
