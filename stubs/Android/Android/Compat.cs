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
            public Builder(Context context, string channelId)
            {
            }

            public Builder SetContentTitle(string title) => this;

            public Builder SetContentText(string text) => this;

            public Builder SetSmallIcon(int icon) => this;

            public Builder SetAutoCancel(bool autoCancel) => this;

            public Builder SetContentIntent(PendingIntent intent) => this;

            public Notification Build() => new Notification();
        }
    }

    public sealed class NotificationManagerCompat : Java.Lang.Object
    {
        public static NotificationManagerCompat From(Context context) => new NotificationManagerCompat();

        /// <summary>Nothing in the app posts one: the phone shows no notification shade.</summary>
        public void Notify(int id, Notification notification)
        {
        }
    }
}
