// Stand-in for Google Play services and Firebase Cloud Messaging on the phone
// (PhoneStandIn.Phone): Play services as the phone's setting says, the push token the phone keeps,
// and messages handed to the app's service by the phone's "push". Called members only.
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using PhoneStandIn;

namespace Android.Gms.Common
{
    public static class ConnectionResult
    {
        public const int Success = 0;
        public const int ServiceMissing = 1;
        public const int ServiceInvalid = 9;
    }

    public sealed class GoogleApiAvailability : Java.Lang.Object
    {
        public static GoogleApiAvailability Instance { get; } = new GoogleApiAvailability();

        public int IsGooglePlayServicesAvailable(Android.Content.Context context)
        {
            switch (Phone.Current.PlayServices)
            {
                case "present": return ConnectionResult.Success;
                case "missing": return ConnectionResult.ServiceMissing;
                default: return ConnectionResult.ServiceInvalid;
            }
        }

        public bool IsUserResolvableError(int errorCode) => errorCode == ConnectionResult.ServiceMissing;

        public string GetErrorString(int errorCode) => errorCode == ConnectionResult.ServiceMissing ? "SERVICE_MISSING" : "SERVICE_INVALID";
    }
}

namespace Android.Gms.Tasks
{
    public sealed class Task : Java.Lang.Object
    {
        internal System.Threading.Tasks.Task<Java.Lang.Object> Inner;
    }
}

namespace Android.Gms.Extensions
{
    public static class TasksExtensions
    {
        public static TaskAwaiter<Java.Lang.Object> GetAwaiter(this Android.Gms.Tasks.Task task) => task.Inner.GetAwaiter();
    }
}

namespace Firebase.Messaging
{
    public sealed class FirebaseMessaging : Java.Lang.Object
    {
        public static FirebaseMessaging Instance { get; } = new FirebaseMessaging();

        /// <summary>Without Play services there is no token, as on a phone.</summary>
        public Android.Gms.Tasks.Task GetToken() => new Android.Gms.Tasks.Task
        {
            Inner = System.Threading.Tasks.Task.Run(() => Phone.Current.PlayServices == "present"
                ? (Java.Lang.Object)new Java.Lang.String(Phone.Current.PushToken)
                : throw new Java.IO.IOException("SERVICE_NOT_AVAILABLE"))
        };
    }

    public abstract class FirebaseMessagingService : Android.App.Service
    {
        public virtual void OnMessageReceived(RemoteMessage message)
        {
        }
    }

    public sealed class RemoteMessage : Java.Lang.Object
    {
        readonly Notification notification;

        internal RemoteMessage(string title, IDictionary<string, string> data)
        {
            notification = title == null ? null : new Notification { Title = title };
            Data = data;
        }

        /// <summary>
        /// Fixed in this stub; Firebase gives the sender id or the topic that the message came
        /// from.
        /// </summary>
        public string From => "FCM";

        public IDictionary<string, string> Data { get; }

        public Notification GetNotification() => notification;

        public override string ToString() => "RemoteMessage " + string.Join(", ", Data);

        public sealed class Notification : Java.Lang.Object
        {
            public string Title { get; internal set; }
        }
    }
}
