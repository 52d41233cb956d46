/*
 * Receives Firebase Cloud Messaging messages, copies three known data keys into SharedLibrary
 * statics and then asks the app to change page. SendNotification turns a title, body and data map
 * into a tappable notification that opens MainActivity, with the data as intent extras.
 */
using Android.App;
using Android.Content;
using AndroidX.Core.App;
using Firebase.Messaging;
using System;
using System.Collections.Generic;

namespace Unlock.Droid
{
    /// <summary>
    /// Being exported with the MESSAGING_EVENT filter lets Firebase deliver incoming messages to
    /// this service.
    /// </summary>
    [Service(Exported = true), IntentFilter(new string[] { "com.google.firebase.MESSAGING_EVENT" })]
    public class MyFirebaseIIDService : FirebaseMessagingService
    {
        const string TAG = "MyFirebaseMsgService";
        public override void OnMessageReceived(RemoteMessage remoteMessage)
        {
            Console.WriteLine("From: " + remoteMessage.From);

            Console.WriteLine("Notification Message Body: " + remoteMessage.ToString());

            var title = remoteMessage.GetNotification()?.Title;
            var body = remoteMessage.Data;
            // Unknown keys are ignored. Keys missing from a message leave the earlier values in
            // SharedLibrary unchanged.
            foreach (string key in body.Keys)
            {
                if (key == "LoginAction")
                {
                    Console.WriteLine("FENROVAN - LoginAction:" + body[key]);
                    SharedLibrary.NotifyAccount = body[key];
                }
                if (key == "LoginTime")
                {
                    Console.WriteLine("FENROVAN - LoginTime:" + body[key]);
                    SharedLibrary.NotifyTime = body[key];
                }                
                if(key == "TapID")
                {
                    Console.WriteLine("FENROVAN - TapID:" + body[key]);
                    SharedLibrary.TapID = body[key];
                }                
            }
            // Called for every message, whichever keys it carried.
            MainActivity.BaseApp.ChangePage();
        }

        void SendNotification(string messageTitle, string messageBody, IDictionary<string, string> data)
        {
            var intent = new Intent(this, typeof(MainActivity));
            // ClearTop brings an existing MainActivity to the front instead of stacking a new one
            // on top of it.
            intent.AddFlags(ActivityFlags.ClearTop);
            
            foreach (string key in data.Keys)
            {
                intent.PutExtra(key, data[key]);
            }

            // OneShot lets the pending intent fire only once. NOTIFICATION_ID is used both as the
            // request code and as the notification id, so each call replaces the previous
            // notification.
            var pendingIntent = PendingIntent.GetActivity(this, MainActivity.NOTIFICATION_ID, intent, PendingIntentFlags.OneShot);

            var notificationBuilder = new NotificationCompat.Builder(this, MainActivity.CHANNEL_ID)
            .SetContentTitle(messageTitle)
            .SetSmallIcon(Resource.Drawable.notification)
                        .SetContentText(messageBody)
                                    .SetAutoCancel(true)
                                                .SetContentIntent(pendingIntent);

            var notificationManager = NotificationManagerCompat.From(this);

            notificationManager.Notify(MainActivity.NOTIFICATION_ID, notificationBuilder.Build());
        }

       
    }
}
