// Stand-in for Android.App, Android.Views and Android.Widget as Xamarin.Android binds them; the
// phone it runs on is PhoneStandIn.Phone. Called members only.
using System;
using System.Collections.Generic;
using Android.Content;
using PhoneStandIn;

namespace Android.App
{
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ActivityAttribute : Attribute
    {
        public string Label { get; set; }
        public string Icon { get; set; }
        public string Theme { get; set; }
        public bool MainLauncher { get; set; }
        public Android.Content.PM.ConfigChanges ConfigurationChanges { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ServiceAttribute : Attribute
    {
        public bool Exported { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class IntentFilterAttribute : Attribute
    {
        public IntentFilterAttribute(string[] actions)
        {
            Actions = actions;
        }

        public string[] Actions { get; }
    }

    public class Application : Context
    {
        /// <summary>The app reads it through its activity's Application, so it is an instance
        /// member here.</summary>
        public Context Context => this;
    }

    public class Activity : Context
    {
        public Application Application => (Application)Phone.Current.ApplicationContext;

        public Intent Intent { get; internal set; }

        internal void PerformCreate(Android.OS.Bundle savedInstanceState) => OnCreate(savedInstanceState);

        /// <summary>
        /// Empty here, so an override that skips base.OnCreate goes unnoticed; Android throws
        /// SuperNotCalledException for that.
        /// </summary>
        protected virtual void OnCreate(Android.OS.Bundle savedInstanceState)
        {
        }

        public virtual void OnRequestPermissionsResult(int requestCode, string[] permissions, Android.Content.PM.Permission[] grantResults)
        {
        }

        public void Finish() => Phone.Current.Finish(this);
    }

    public class Service : Context
    {
    }

    public enum NotificationImportance
    {
        Default = 3
    }

    public sealed class NotificationChannel : Java.Lang.Object
    {
        /// <summary>
        /// This stub drops the name and the importance; Android's channel keeps both.
        /// </summary>
        public NotificationChannel(string id, string name, NotificationImportance importance)
        {
            Id = id;
        }

        public string Id { get; }
        public string Description { get; set; }
    }

    public sealed class NotificationManager : Java.Lang.Object
    {
        public readonly Dictionary<string, NotificationChannel> Channels = new Dictionary<string, NotificationChannel>();

        public void CreateNotificationChannel(NotificationChannel channel) => Channels[channel.Id] = channel;
    }

    public sealed class Notification : Java.Lang.Object
    {
    }

    [Flags]
    public enum PendingIntentFlags
    {
        OneShot = 0x40000000
    }

    public sealed class PendingIntent : Java.Lang.Object
    {
        public static PendingIntent GetActivity(Context context, int requestCode, Intent intent, PendingIntentFlags flags) => new PendingIntent();
    }

    /// <summary>A dialog is on the phone's screen from Show until Dismiss.</summary>
    public class AlertDialog : Java.Lang.Object, IDialogInterface
    {
        internal Android.Views.View View;

        /// <summary>
        /// Ignored in this stub; on Android it decides whether a touch outside the dialog cancels
        /// it.
        /// </summary>
        public void SetCanceledOnTouchOutside(bool cancel)
        {
        }

        public void Dismiss() => Phone.Current.Dialogs.Remove(this);

        public T FindViewById<T>(int id) where T : Android.Views.View => View?.FindViewById<T>(id);

        public class Builder : Java.Lang.Object
        {
            readonly AlertDialog dialog = new AlertDialog();

            public Builder(Context context)
            {
            }

            public Builder SetView(Android.Views.View view)
            {
                dialog.View = view;
                return this;
            }

            public AlertDialog Show()
            {
                Phone.Current.Dialogs.Add(dialog);
                return dialog;
            }
        }
    }
}

namespace Android.Views
{
    public class View : Java.Lang.Object
    {
        public int Id { get; internal set; }

        internal string IdName;

        public T FindViewById<T>(int id) where T : View
        {
            foreach (View view in Descendants())
                if (view.Id == id)
                    return (T)view;
            return null;
        }

        internal virtual IEnumerable<View> Descendants()
        {
            yield return this;
        }
    }

    public class ViewGroup : View
    {
        internal readonly List<View> Children = new List<View>();

        internal override IEnumerable<View> Descendants()
        {
            yield return this;
            foreach (View child in Children)
                foreach (View view in child.Descendants())
                    yield return view;
        }
    }

    public sealed class LayoutInflater : Java.Lang.Object
    {
        /// <summary>Builds the views of the app's layout file that has this resource id.</summary>
        public View Inflate(int resource, ViewGroup root) => Phone.Current.App.Inflate(resource);
    }
}

namespace Android.Widget
{
    public class TextView : Android.Views.View
    {
        public string Text { get; set; }
    }

    public class Button : TextView
    {
        public event EventHandler Click;

        internal void PerformClick() => Click?.Invoke(this, EventArgs.Empty);
    }
}
