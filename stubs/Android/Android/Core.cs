// Stand-in for the Android platform (Android.Runtime, Android.OS, Android.Content, Android.App)
// as Xamarin.Android binds it; the phone it runs on is PhoneStandIn.Phone. Called members only.
using System;
using System.Collections.Generic;
using PhoneStandIn;

namespace Android.Runtime
{
    [AttributeUsage(AttributeTargets.Parameter | AttributeTargets.ReturnValue)]
    public sealed class GeneratedEnumAttribute : Attribute
    {
    }

    public static class ResourceIdManager
    {
        /// <summary>The ids of the app's Resource class are its own, so nothing is updated.</summary>
        public static void UpdateIdValues()
        {
        }
    }
}

namespace Android
{
    public static class Manifest
    {
        public static class Permission
        {
            public const string UseFingerprint = "android.permission.USE_FINGERPRINT";
        }
    }
}

namespace Android.OS
{
    public enum BuildVersionCodes
    {
        O = 26,
        P = 28
    }

    public static class Build
    {
        /// <summary>
        /// Fixed in this stub; a real device reports its own build tags, which can differ.
        /// </summary>
        public static string Tags => "release-keys";

        public static class VERSION
        {
            public static BuildVersionCodes SdkInt => (BuildVersionCodes)Phone.Current.ApiLevel;
        }
    }

    public sealed class Bundle : Java.Lang.Object
    {
        internal readonly Dictionary<string, string> Values = new Dictionary<string, string>();

        public string GetString(string key) => Values.TryGetValue(key, out var value) ? value : null;
    }

    public sealed class Handler : Java.Lang.Object
    {
    }

    public sealed class CancellationSignal : Java.Lang.Object
    {
        public bool IsCanceled { get; private set; }

        public void Cancel() => IsCanceled = true;
    }
}

namespace Android.Content.PM
{
    public enum Permission
    {
        Denied = -1,
        Granted = 0
    }

    [Flags]
    public enum ConfigChanges
    {
        Orientation = 0x80,
        ScreenLayout = 0x100,
        UiMode = 0x200,
        ScreenSize = 0x400,
        SmallestScreenSize = 0x800
    }
}

namespace Android.Content.Res
{
    public sealed class Configuration : Java.Lang.Object
    {
        public Java.Util.Locale Locale => new Java.Util.Locale(Phone.Current.Culture);
    }

    public sealed class Resources : Java.Lang.Object
    {
        public Configuration Configuration => new Configuration();
    }
}

namespace Android.Content
{
    public interface IDialogInterface
    {
    }

    public interface IDialogInterfaceOnCancelListener
    {
        void OnCancel(IDialogInterface dialog);
    }

    public interface IDialogInterfaceOnClickListener
    {
        void OnClick(IDialogInterface dialog, int which);
    }

    [Flags]
    public enum ActivityFlags
    {
        ClearTop = 0x4000000
    }

    public sealed class ContentResolver : Java.Lang.Object
    {
    }

    public class Context : Java.Lang.Object
    {
        public const string NotificationService = "notification";
        public const string LayoutInflaterService = "layout_inflater";

        public Android.Content.Res.Resources Resources => new Android.Content.Res.Resources();

        public ContentResolver ContentResolver => new ContentResolver();

        public Java.Util.Concurrent.IExecutor MainExecutor => Phone.Current.Looper;

        public Java.Lang.Object GetSystemService(string name)
        {
            switch (name)
            {
                case NotificationService: return Phone.Current.Notifications;
                case LayoutInflaterService: return new Android.Views.LayoutInflater();
                // Any other service name gives null in this stub, while Android returns that
                // system service.
                default: return null;
            }
        }

        public void StartActivity(Intent intent) => Phone.Current.StartActivity(intent);
    }

    public sealed class Intent : Java.Lang.Object
    {
        public Intent(string action)
        {
            Action = action;
        }

        /// <summary>
        /// This stub ignores the context and the type, so the intent names no activity; Android's
        /// constructor sets its component.
        /// </summary>
        public Intent(Context context, Type type)
        {
        }

        public string Action { get; }

        public Android.OS.Bundle Extras { get; internal set; }

        public Intent AddFlags(ActivityFlags flags) => this;

        public Intent PutExtra(string name, string value)
        {
            Extras = Extras ?? new Android.OS.Bundle();
            Extras.Values[name] = value;
            return this;
        }
    }
}

namespace Android.Provider
{
    public static class Settings
    {
        public const string ActionSecuritySettings = "android.settings.SECURITY_SETTINGS";

        public static class Secure
        {
            public const string AndroidId = "android_id";

            public static string GetString(Android.Content.ContentResolver resolver, string name) => name == AndroidId ? Phone.Current.AndroidId : null;
        }
    }
}

namespace Android.Util
{
    public static class Log
    {
        public static int Error(string tag, string message)
        {
            Console.Error.WriteLine("E/" + tag + ": " + message);
            return 0;
        }
    }
}
