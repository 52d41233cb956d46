// Stand-in for Xamarin.Forms' Android platform (Xamarin.Forms.Platform.Android, Forms.Init) and
// for Xamarin.Essentials' platform hooks, on the phone (PhoneStandIn.Phone). The rest of
// Xamarin.Forms is the real package.
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Runtime.Serialization;
using System.Threading;
using System.Threading.Tasks;
using Android.Content;
using Android.OS;
using PhoneStandIn;
using Xamarin.Forms.Internals;

namespace Xamarin.Forms
{
    public static class Forms
    {
        public static void Init(Context activity, Bundle bundle)
        {
            Device.PlatformServices = new Platform.Android.PlatformServices();
            Ticker.SetDefault(null);
            DependencyService.Register<ISystemResourcesProvider, Platform.Android.SystemResources>();
            DependencyService.RegisterSingleton<IDeserializer>(new Platform.Android.PropertiesStore());
        }
    }
}

namespace Xamarin.Forms.Platform.Android
{
    public class FormsAppCompatActivity : global::Android.App.Activity
    {
        public static int TabLayoutResource { get; set; }

        public static int ToolbarResource { get; set; }

        protected void LoadApplication(Application application) => Phone.Current.Show(application);
    }

    sealed class SystemResources : ISystemResourcesProvider
    {
        public IResourceDictionary GetSystemResources() => new ResourceDictionary();
    }

    /// <summary>Application.Properties, kept in a file in the phone's data folder.</summary>
    sealed class PropertiesStore : IDeserializer
    {
        static string FilePath => Path.Combine(Phone.Current.DataFolder, "PropertyStore.forms");

        static DataContractSerializer Serializer => new DataContractSerializer(typeof(Dictionary<string, object>));

        public Task<IDictionary<string, object>> DeserializePropertiesAsync()
        {
            if (!File.Exists(FilePath))
                return Task.FromResult<IDictionary<string, object>>(null);
            using (var stream = File.OpenRead(FilePath))
                return Task.FromResult((IDictionary<string, object>)Serializer.ReadObject(stream));
        }

        public Task SerializePropertiesAsync(IDictionary<string, object> properties)
        {
            using (var stream = File.Create(FilePath))
                Serializer.WriteObject(stream, new Dictionary<string, object>(properties));
            return Task.CompletedTask;
        }
    }

    sealed class PlatformServices : IPlatformServices
    {
        readonly Phone phone = Phone.Current;

        public bool IsInvokeRequired => !phone.Looper.IsCurrent;

        /// <summary>
        /// The theme is always Light here, whereas Xamarin.Forms on Android reads it from the
        /// system's night mode.
        /// </summary>
        public OSAppTheme RequestedTheme => OSAppTheme.Light;

        public string RuntimePlatform => Device.Android;

        public void BeginInvokeOnMainThread(Action action) => phone.Looper.Execute(action);

        public Ticker CreateTicker() => new PhoneTicker(phone.Looper);

        public Assembly[] GetAssemblies() => AppDomain.CurrentDomain.GetAssemblies();

        public string GetHash(string input) => BitConverter.ToString(System.Security.Cryptography.MD5.Create().ComputeHash(System.Text.Encoding.UTF8.GetBytes(input))).Replace("-", "");

        public string GetMD5Hash(string input) => GetHash(input);

        public Color GetNamedColor(string name) => Color.Default;

        public double GetNamedSize(NamedSize size, Type targetElementType, bool useOldSizes) => 14;

        public SizeRequest GetNativeSize(VisualElement view, double widthConstraint, double heightConstraint) => new SizeRequest();

        public Task<Stream> GetStreamAsync(Uri uri, CancellationToken cancellationToken) => new System.Net.Http.HttpClient().GetStreamAsync(uri);

        /// <summary>
        /// This stub has no isolated storage and always throws, whereas Xamarin.Forms on Android
        /// gives the app's store.
        /// </summary>
        public IIsolatedStorageFile GetUserStoreForApplication() => throw new NotSupportedException();

        public void OpenUriAction(Uri uri) => phone.StartActivity(new Intent(uri.ToString()));

        public void QuitApplication() => phone.Quit();

        public void StartTimer(TimeSpan interval, Func<bool> callback)
        {
            Timer timer = null;
            timer = new Timer(_ => phone.Looper.Execute(() =>
            {
                if (!callback())
                    timer.Dispose();
            }), null, interval, interval);
        }
    }

    /// <summary>The animation ticker: a frame every 16 ms on the main thread.</summary>
    sealed class PhoneTicker : Ticker
    {
        readonly Looper looper;
        Timer timer;

        public PhoneTicker(Looper looper)
        {
            this.looper = looper;
        }

        protected override void EnableTimer() => timer = new Timer(_ => looper.Execute(() => SendSignals(16)), null, 16, 16);

        protected override void DisableTimer() => timer?.Dispose();
    }
}

namespace Xamarin.Essentials
{
    public static class Platform
    {
        /// <summary>
        /// This does nothing here, whereas Xamarin.Essentials keeps the activity and follows its
        /// lifecycle.
        /// </summary>
        public static void Init(global::Android.App.Activity activity, Bundle bundle)
        {
        }

        public static void OnRequestPermissionsResult(int requestCode, string[] permissions, global::Android.Content.PM.Permission[] grantResults)
        {
        }
    }
}
