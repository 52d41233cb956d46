using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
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
    /// port, in a fresh data folder. Each start is a new run of the app: its static state is made
    /// anew, as a process restart does.
    /// </summary>
    public sealed class AppOnPhone : IDisposable
    {
        readonly string dataFolder = Path.Combine(Path.GetTempPath(), "unlock-phone-" + Guid.NewGuid().ToString("N"));

        public AppOnPhone(string language = "en-US", int apiLevel = 29, string fingerprint = "enrolled", string playServices = "present")
        {
            int port = FreePort();
            Server = new VerificationServer(port, TextWriter.Null);
            Url = Server.BaseUrl;
            Start(language, apiLevel, fingerprint, playServices);
        }

        public VerificationServer Server { get; private set; }
        public string Url { get; }
        public Phone Phone { get; private set; }

        static int FreePort()
        {
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            return port;
        }

        /// <summary>Starts the app, or starts it again after a restart, on the same phone data.</summary>
        public void Start(string language = "en-US", int apiLevel = 29, string fingerprint = "enrolled", string playServices = "present", IDictionary<string, string> extras = null)
        {
            Phone?.Quit();
            foreach (Type type in new[] { typeof(SharedLibrary), typeof(Droid.MainActivity), typeof(Droid.MainActivity).Assembly.GetType("Unlock.Droid.FingerPrint_Android") })
                Restart(type);
            SharedLibrary.SelectedHostUrl = Url + "NotificationSystem_Live/verification/";
            SharedLibrary.ResetPasswordUrl = Url + "api/mt4-generate-password-reset-email-proc-api";
            Phone = new Phone(language, apiLevel, fingerprint, playServices, dataFolder) { Out = null };
            Phone.Launch(typeof(Droid.MainActivity).Assembly, extras);
        }

        static void Restart(Type type)
        {
            foreach (FieldInfo field in type.GetFields(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic))
                if (!field.IsLiteral && !field.IsInitOnly)
                    field.SetValue(null, field.FieldType.IsValueType ? Activator.CreateInstance(field.FieldType) : null);
            type.TypeInitializer?.Invoke(null, null);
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
            Phone.Quit();
            Server.Dispose();
            Assert.Empty(Phone.Looper.Crashes);
            Directory.Delete(dataFolder, true);
        }
    }
}
