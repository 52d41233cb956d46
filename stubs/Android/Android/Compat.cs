// Stand-in for AndroidX.Core (ActivityCompat, ContextCompat, NotificationCompat) on the phone
// (PhoneStandIn.Phone): a permission is granted when the app's manifest declares it. Called
// members only.
using System.Linq;
using Android.App;
using Android.Content;
using Android.Content.PM;
using PhoneStandIn;

namespace AndroidX.Core.Content
{
    public static class ContextCompat
    {
        public static Permission CheckSelfPermission(Context context, string permission) =>
            Phone.Current.App.Permissions.Contains(permission) ? Permission.Granted : Permission.Denied;
    }
}

namespace AndroidX.Core.App
{
    public static class ActivityCompat
    {
        public static bool ShouldShowRequestPermissionRationale(Activity activity, string permission) => false;

        /// <summary>A permission the manifest lacks can't be granted: the answer is a denial.</summary>
        public static void RequestPermissions(Activity activity, string[] permissions, int requestCode)
        {
            Permission[] results = permissions.Select(p => AndroidX.Core.Content.ContextCompat.CheckSelfPermission(activity, p)).ToArray();
            Phone.Current.Looper.Execute(() => activity.OnRequestPermissionsResult(requestCode, permissions, results));
        }
    }

    public sealed class NotificationCompat
    {
        public sealed class Builder : Java.Lang.Object
        {
            readonly Notification notification = new Notification();

            public Builder(Context context, string channelId)
            {
                notification.ChannelId = channelId;
            }

            public Builder SetContentTitle(string title)
            {
                notification.Title = title;
                return this;
            }

            public Builder SetContentText(string text)
            {
                notification.Text = text;
                return this;
            }

            public Builder SetSmallIcon(int icon) => this;

            public Builder SetAutoCancel(bool autoCancel) => this;

            public Builder SetContentIntent(PendingIntent intent)
            {
                notification.ContentIntent = intent;
                return this;
            }

            public Notification Build() => notification;
        }
    }

    public sealed class NotificationManagerCompat : Java.Lang.Object
    {
        public static NotificationManagerCompat From(Context context) => new NotificationManagerCompat();

        public void Notify(int id, Notification notification) => Phone.Current.Notifications.Shown.Add(notification);
    }
}
