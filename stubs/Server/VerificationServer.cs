// Stand-in for the verification server and the password-reset API: the scripts the app calls,
// in memory while it runs, with the logins of logins.csv. What the real ones would send (SMS,
// e-mail, push) is printed to its output and kept in Outbox.
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Web;
using Unlock;

namespace ServerStandIn
{
    public sealed class VerificationServer : IDisposable
    {
        const string Scripts = "/NotificationSystem_Live/verification/";
        const string ResetApi = "/api/mt4-generate-password-reset-email-proc-api";
        static readonly TimeSpan FiveMinutes = TimeSpan.FromMinutes(5);

        sealed class Login
        {
            public string Id, Phone, Email, Otp, Verified, Token, Lang, Passcode, DeviceId;
            public bool Suspended;
            public DateTime LastSms, OtpExpires, VerifiedAt;
            public List<DateTime> KeyCalls = new List<DateTime>();
            public int WrongCodes, Pushes;
            public string Active = "On", MaxNotifyLimit = "5";
        }

        sealed class Approval
        {
            public Login Login;
            public string Token, State = "pending";
            public DateTime Expires;
        }

        readonly HttpListener listener = new HttpListener();
        readonly Dictionary<string, Login> logins;
        readonly Dictionary<string, Approval> approvals = new Dictionary<string, Approval>();
        readonly TextWriter output;
        readonly Random random = new Random();

        /// <summary>The api key tokens are checked with: UNLOCK_API_KEY, or the app's own.</summary>
        public string ApiKey { get; set; } = Environment.GetEnvironmentVariable("UNLOCK_API_KEY") ?? SharedLibrary.apiKey;

        public string BaseUrl { get; }

        /// <summary>Everything the server has sent: SMS, e-mail and pushes, one line each.</summary>
        public List<string> Outbox { get; } = new List<string>();

        public VerificationServer(int port, TextWriter output)
        {
            this.output = output;
            logins = File.ReadAllLines(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "logins.csv")).Skip(1)
                .Select(line => line.Split(','))
                .ToDictionary(f => f[0], f => new Login { Id = f[0], Phone = f[1], Email = f[2], Suspended = f[3] == "yes" });
            BaseUrl = "http://127.0.0.1:" + port + "/";
            listener.Prefixes.Add(BaseUrl);
            listener.Start();
            listener.BeginGetContext(Serve, null);
        }

        public void Dispose() => listener.Close();

        void Serve(IAsyncResult result)
        {
            HttpListenerContext context;
            try
            {
                context = listener.EndGetContext(result);
                listener.BeginGetContext(Serve, null);
            }
            catch (Exception)
            {
                return;
            }
            NameValueCollection form = HttpUtility.ParseQueryString(context.Request.Url.Query);
            if (context.Request.HasEntityBody)
                using (var reader = new StreamReader(context.Request.InputStream))
                    form.Add(HttpUtility.ParseQueryString(reader.ReadToEnd()));
            int status = 200;
            string body;
            lock (logins)
                body = Answer(context.Request.Url.AbsolutePath, form, ref status);
            byte[] bytes = Encoding.UTF8.GetBytes(body ?? "");
            context.Response.StatusCode = status;
            context.Response.OutputStream.Write(bytes, 0, bytes.Length);
            context.Response.Close();
        }

        void Send(string line)
        {
            Outbox.Add(line);
            lock (output)
                output.WriteLine(line);
        }

        string Answer(string path, NameValueCollection form, ref int status)
        {
            string account = form["account"] ?? form["login"];
            logins.TryGetValue(account ?? "", out Login login);
            DateTime now = DateTime.UtcNow;
            if (form["token"] != null && form["time"] != null && form["token"] != SharedLibrary.ComputeMD5Hash(ApiKey + account + form["time"]))
            {
                status = 403;
                return "invalid token";
            }
            switch (path.StartsWith(Scripts) ? path.Substring(Scripts.Length) : path)
            {
                case "SMSRestriction.php":
                    // A success takes the login's SMS slot for 120 s.
                    double wait = login == null ? 0 : 120 - (now - login.LastSms).TotalSeconds;
                    if (wait > 0)
                        return "wait-" + Math.Ceiling(wait);
                    if (login != null)
                        login.LastSms = now;
                    return "success";
                case "suspiciouscheck.php":
                    return login != null && login.Suspended ? "suspended" : "normal";
                case "api.php" when form["cmd"] == "key":
                    if (login == null)
                        return "invalid account";
                    if (login.Suspended)
                        return "lock account";
                    login.KeyCalls.RemoveAll(t => now - t > TimeSpan.FromMinutes(1));
                    login.KeyCalls.Add(now);
                    if (login.KeyCalls.Count > 10)
                        return "reject_request_limit";
                    login.Otp = random.Next(1000000).ToString("D6");
                    login.OtpExpires = now + FiveMinutes;
                    Send("SMS to " + login.Phone + " (login " + login.Id + "): Your one-time passcode is " + login.Otp + ", valid for 5 minutes.");
                    return "success";
                case "api.php" when form["cmd"] == "check":
                    if (login == null)
                        return "invalid account";
                    if (login.Otp != null && form["code"] == login.Otp && now < login.OtpExpires)
                    {
                        login.Otp = null;
                        login.WrongCodes = 0;
                        Verify(login, now);
                        login.Verified = form["code"];
                        return "success";
                    }
                    if (++login.WrongCodes >= 15)
                        login.Suspended = true;
                    return "[invalid_otp:" + login.WrongCodes + "]";
                case "FCMTokenUpload.php" when login != null:
                    login.Token = form["token"];
                    login.Lang = form["lang"];
                    return "success";
                case "FCMUnlockGetClientConfig.php" when login != null:
                    return "{\"Active\":\"" + login.Active + "\",\"MaxNotifyLimit\":\"" + login.MaxNotifyLimit + "\"}";
                case "FCMUnlockSetClientConfig.php" when login != null:
                    login.Active = form["active"];
                    login.MaxNotifyLimit = form["maxNumber"];
                    return "success";
                case "/platform/login" when login != null:
                    return PlatformLogin(login, now);
                case "FCMUnlockv1.php":
                case "FCMRejectv1.php":
                    if (!approvals.TryGetValue(form["tapID"] ?? "", out Approval approval) || approval.Login != login || approval.Token != form["token"] || approval.State != "pending" || now > approval.Expires)
                    {
                        status = 410;
                        return "expired";
                    }
                    approval.State = path.EndsWith("FCMUnlockv1.php") ? "granted" : "rejected";
                    output.WriteLine("Login " + login.Id + " " + approval.State + " (TapID " + form["tapID"] + ")");
                    return "success";
                case "BioConfiguration.php" when login != null && login.Verified != null && form["code"] == login.Verified && now - login.VerifiedAt < FiveMinutes:
                    login.Passcode = Guid.NewGuid().ToString("N");
                    login.DeviceId = form["deviceId"];
                    return "{\"passcode\":\"" + login.Passcode + "\"}";
                case "Biounlock.php" when login?.Passcode != null && BioCodeMatches(login, form, now):
                    Verify(login, now);
                    return "success";
                case "BioClean.php" when login != null && (login.Passcode == null || BioCodeMatches(login, form, now)):
                    login.Passcode = null;
                    return "success";
                case ResetApi:
                    if (login != null)
                    {
                        login.Suspended = false;
                        login.WrongCodes = 0;
                        Send("E-mail to " + login.Email + " (login " + login.Id + "): follow the link in this e-mail to reset your MT4 password.");
                    }
                    return "success";
            }
            status = path.EndsWith(".php") && login != null ? 403 : 404;
            return "rejected";
        }

        static void Verify(Login login, DateTime now)
        {
            login.VerifiedAt = now;
            login.Pushes = 0;
        }

        static bool BioCodeMatches(Login login, NameValueCollection form, DateTime now)
        {
            if (!long.TryParse(form["time"], out long time) || Math.Abs((now - DateTimeOffset.FromUnixTimeSeconds(time).UtcDateTime).TotalMinutes) > 5)
                return false;
            string bio = (login.Passcode + " " + form["time"] + login.Id + " " + login.DeviceId).ToUpper();
            string expected = BitConverter.ToString(MD5.Create().ComputeHash(Encoding.ASCII.GetBytes(bio))).Replace("-", "");
            return form["biocode"] == expected;
        }

        /// <summary>A login on the trading platform: the account's phone is asked to approve it by
        /// a push, while pushes are on and fewer than the limit have gone since it was verified.</summary>
        string PlatformLogin(Login login, DateTime now)
        {
            if (login.Token == null || login.Active != "On" || (login.MaxNotifyLimit != "Unlimited" && login.Pushes >= int.Parse(login.MaxNotifyLimit)))
                return "no push";
            login.Pushes++;
            string tapId = Guid.NewGuid().ToString("N").Substring(0, 12);
            string loginTime = now.ToLocalTime().ToString("yyyy-MM-dd HH:mm:ss");
            approvals[tapId] = new Approval { Login = login, Token = login.Token, Expires = now + FiveMinutes };
            Send("Push to " + login.Token + ": push title=\"MT4 login\" LoginAction=" + login.Id + " LoginTime=\"" + loginTime + "\" TapID=" + tapId);
            return "pushed";
        }
    }
}
