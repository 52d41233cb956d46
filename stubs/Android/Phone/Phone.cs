// The phone stand-in: a device that runs the app's launcher activity on Mono, as Xamarin runs an
// app. It holds the device's facts (from its settings), its main thread, keystore, fingerprint
// sensor and notifications, shows what is on screen and takes the user's input.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using Android.App;
using Android.Content;
using Javax.Crypto;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace PhoneStandIn
{
    /// <summary>One wait of the fingerprint sensor for a touch.</summary>
    sealed class SensorListen
    {
        public string Prompt;
        public Func<bool> IsCanceled;
        public Action Match, NoMatch, Cancel;
        public Action<int, string> Error;
    }

    public sealed partial class Phone
    {
        string Lockout => Culture.Name == "zh-TW" ? "嘗試次數過多，請稍後再試。" : Culture.Name == "zh-CN" ? "尝试次数过多，请稍后重试。" : "Too many attempts. Try again later.";
        SensorListen listen;
        int failedReads;
        DateTime lockedUntil;
        readonly List<AlertArguments> alerts = new List<AlertArguments>();
        string shown;
        System.Threading.Timer watcher;

        public static Phone Current { get; private set; }

        /// <summary>The device's settings: PHONE_LANGUAGE (en-US, zh-TW, zh-CN), PHONE_API_LEVEL
        /// (29), PHONE_FINGERPRINT (enrolled, unenrolled, none), PHONE_PLAY_SERVICES (present,
        /// missing, unsupported), PHONE_DATA (the data folder).</summary>
        public Phone(string language = "en-US", int apiLevel = 29, string fingerprint = "enrolled", string playServices = "present", string dataFolder = "phone-data")
        {
            Culture = new CultureInfo(language);
            ApiLevel = apiLevel;
            Fingerprint = fingerprint;
            PlayServices = playServices;
            DataFolder = Path.GetFullPath(dataFolder);
            Directory.CreateDirectory(DataFolder);
            AndroidId = Kept("android_id", () => Guid.NewGuid().ToString("N").Substring(0, 16));
            PushToken = Kept("fcm_token", () => Convert.ToBase64String(Guid.NewGuid().ToByteArray()).TrimEnd('=') + ":APA91b" + Guid.NewGuid().ToString("N"));
        }

        public static Phone FromEnvironment()
        {
            string Setting(string name, string otherwise) => Environment.GetEnvironmentVariable(name) ?? otherwise;
            return new Phone(Setting("PHONE_LANGUAGE", "en-US"), int.Parse(Setting("PHONE_API_LEVEL", "29")), Setting("PHONE_FINGERPRINT", "enrolled"),
                Setting("PHONE_PLAY_SERVICES", "present"), Setting("PHONE_DATA", "phone-data"));
        }

        public CultureInfo Culture { get; }
        public int ApiLevel { get; }
        public string Fingerprint { get; private set; }
        public string PlayServices { get; }
        public string DataFolder { get; }
        public string AndroidId { get; }
        public string PushToken { get; }

        /// <summary>Where the screen is printed when it changes; null prints nothing.</summary>
        public TextWriter Out { get; set; } = Console.Out;

        public Looper Looper { get; private set; }
        public Xamarin.Forms.Application FormsApp { get; private set; }
        public NotificationManager Notifications { get; } = new NotificationManager();
        public List<string> Activities { get; } = new List<string>();
        public bool Closed { get; private set; }

        internal Context ApplicationContext { get; } = new Android.App.Application();
        internal AppPackage App { get; private set; }
        internal Dictionary<string, SecretKey> Keys { get; } = new Dictionary<string, SecretKey>();
        internal int Enrolment { get; private set; }
        internal List<AlertDialog> Dialogs { get; } = new List<AlertDialog>();

        string Kept(string name, Func<string> make)
        {
            string file = Path.Combine(DataFolder, name);
            if (!File.Exists(file))
                File.WriteAllText(file, make());
            return File.ReadAllText(file);
        }

        /// <summary>Starts the app's launcher activity, with the extras of a notification if any.</summary>
        public void Launch(Assembly app, IDictionary<string, string> extras = null)
        {
            Current = this;
            App = new AppPackage(app);
            if (Looper == null)
            {
                Looper = new Looper(Culture);
                MessagingCenter.Subscribe<Page, AlertArguments>(this, Page.AlertSignalName, (page, alert) => alerts.Add(alert));
                watcher = new System.Threading.Timer(_ =>
                {
                    Print(false);
                    watcher.Change(200, System.Threading.Timeout.Infinite);
                }, null, 200, System.Threading.Timeout.Infinite);
            }
            var intent = new Intent(ApplicationContext, App.LauncherActivity);
            foreach (var extra in extras ?? new Dictionary<string, string>())
                intent.PutExtra(extra.Key, extra.Value);
            Looper.Invoke(() =>
            {
                var activity = (Activity)Activator.CreateInstance(App.LauncherActivity);
                activity.Intent = intent;
                activity.PerformCreate(null);
            });
        }

        internal void Show(Xamarin.Forms.Application app)
        {
            FormsApp = app;
            Xamarin.Forms.Application.SetCurrentApplication(app);
            app.PropertyChanged += (sender, e) =>
            {
                if (e.PropertyName == nameof(app.MainPage))
                    EnablePages();
            };
            EnablePages();
            app.SendStart();
        }

        void EnablePages()
        {
            var root = FormsApp.MainPage;
            root.IsPlatformEnabled = true;
            if (root is NavigationPage navigation)
                foreach (Page page in navigation.Pages)
                    page.IsPlatformEnabled = true;
        }

        /// <summary>
        /// The intent's action is only recorded and nothing is started, whereas Android starts the
        /// activity that the intent names.
        /// </summary>
        internal void StartActivity(Intent intent) => Activities.Add(intent.Action);

        internal void Finish(Activity activity) => Activities.Add("finished " + activity.GetType().Name);

        /// <summary>Ends the phone's run: the main thread stops.</summary>
        public void Quit()
        {
            if (Closed)
                return;
            Closed = true;
            watcher?.Dispose();
            MessagingCenter.Unsubscribe<Page, AlertArguments>(this, Page.AlertSignalName);
            Looper?.Quit();
        }

        // The fingerprint sensor: five failed reads lock it for 30 seconds, as on Android.

        internal void Listen(SensorListen request)
        {
            if (DateTime.UtcNow < lockedUntil)
                request.Error(7, Lockout);
            else
                listen = request;
        }

        SensorListen Listening => listen != null && !listen.IsCanceled() ? listen : null;

        /// <summary>The user's touch on the sensor: "match", "nomatch", or "cancel" on a prompt.</summary>
        public bool Finger(string touch)
        {
            return Looper.Invoke(() =>
            {
                SensorListen request = Listening;
                if (request == null || (touch == "cancel" && request.Cancel == null))
                    return false;
                if (touch == "match")
                {
                    listen = null;
                    failedReads = 0;
                    request.Match();
                }
                else if (touch == "nomatch")
                {
                    request.NoMatch();
                    if (++failedReads >= 5)
                    {
                        failedReads = 0;
                        lockedUntil = DateTime.UtcNow.AddSeconds(30);
                        listen = null;
                        if (!request.IsCanceled())
                            request.Error(7, Lockout);
                    }
                }
                else
                {
                    listen = null;
                    request.Cancel();
                }
                return true;
            });
        }

        /// <summary>A new fingerprint is enrolled: keys bound to the old ones stop working.</summary>
        public void Enroll()
        {
            Fingerprint = Fingerprint == "none" ? "none" : "enrolled";
            Enrolment++;
        }

        /// <summary>An FCM message reaches the service that the app registers for it, off the
        /// main thread, as Firebase delivers it.</summary>
        public System.Threading.Tasks.Task Push(string title, IDictionary<string, string> data)
        {
            Type service = App.MessagingService;
            return System.Threading.Tasks.Task.Run(() =>
            {
                var instance = (Firebase.Messaging.FirebaseMessagingService)Activator.CreateInstance(service);
                instance.OnMessageReceived(new Firebase.Messaging.RemoteMessage(title, data));
            });
        }

        public bool AnswerAlert(bool accept)
        {
            return Looper.Invoke(() =>
            {
                if (alerts.Count == 0)
                    return false;
                AlertArguments alert = alerts[0];
                alerts.RemoveAt(0);
                alert.SetResult(accept && alert.Accept != null);
                return true;
            });
        }

        Page Page => Looper.Invoke(() => FormsApp?.MainPage is NavigationPage navigation ? navigation.CurrentPage : FormsApp?.MainPage);
    }
}
