/*
 * Starts the app's single Android activity, which hosts the Xamarin.Forms App and prepares push
 * messaging for it. OnCreate sets up the Forms layouts, stores the device's Android ID, loads the
 * App, checks for Google Play Services and creates the notification channel. It then fetches the
 * Firebase messaging token in the background. If the launch intent carries login extras from a
 * notification, it copies them into SharedLibrary and switches the App's page. Results are shared
 * through static fields on this class and on SharedLibrary.
 */
using Android;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Gms.Common;
using Android.Gms.Extensions;
using Android.OS;
using Android.Runtime;
using AndroidX.Core.App;
using AndroidX.Core.Content;
using Firebase.Messaging;
using Java.Lang;
using System;
using System.Threading.Tasks;
using Xamarin;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

namespace Unlock.Droid
{
    /// <summary>
    /// Listing these configuration changes makes Android keep the running activity through
    /// rotation, resizing and UI mode switches instead of recreating it, so OnCreate, the token
    /// fetch and the extras handling do not run again.
    /// </summary>
    [Activity(Label = "MT4 Authenticator", Icon = "@drawable/icon", Theme = "@style/MainTheme", MainLauncher = true, ConfigurationChanges = ConfigChanges.ScreenSize | ConfigChanges.Orientation | ConfigChanges.UiMode | ConfigChanges.ScreenLayout | ConfigChanges.SmallestScreenSize)]
    public class MainActivity : FormsAppCompatActivity, IDialogInterfaceOnCancelListener
    {

        /// <summary>
        /// On API 26 and later, a notification is only shown if it names a channel that exists, so
        /// posts to this channel rely on CreateNotificationChannel having run.
        /// </summary>
        internal static readonly string CHANNEL_ID = "Z321578";
        internal static readonly int NOTIFICATION_ID = 100;
        /// <summary>
        /// Stays null until the first OnCreate runs, and afterwards always refers to the most
        /// recently created instance.
        /// </summary>
        public static Context context;

        internal static App BaseApp;

        /// <summary>
        /// Called when a dialog that uses this activity as its cancel listener is cancelled;
        /// finishing the activity closes the app's only screen.
        /// </summary>
        public void OnCancel(IDialogInterface dialog)
        {
            System.Console.WriteLine("DialogDismiss");

            this.Finish();


        }


        protected override void OnCreate(Bundle bundle)
        {
          
            var locale = Resources.Configuration.Locale.ToString();

            // FormsAppCompatActivity reads these layouts during base.OnCreate, so they have to be
            // assigned before that call.
            TabLayoutResource = Resource.Layout.Tabbar;
            ToolbarResource = Resource.Layout.Toolbar;

            // Read before LoadApplication so that the App can already use SharedLibrary.DeviceID
            // while it is being constructed.
            SharedLibrary.DeviceID = Android.Provider.Settings.Secure.GetString(Application.Context.ContentResolver, Android.Provider.Settings.Secure.AndroidId);

            context = this;

            base.OnCreate(bundle);

            // Essentials and Forms are both initialised before any Forms page is built by new
            // App().
            Xamarin.Essentials.Platform.Init(this, bundle);

            global::Xamarin.Forms.Forms.Init(this, bundle);

            BaseApp = new App();

            LoadApplication(BaseApp);


            IsPlayServicesAvailable();
         

            CreateNotificationChannel();

            // This runs on the thread pool and OnCreate does not wait for it, so
            // SharedLibrary.NotifyToken stays unset until the await finishes; a failure is only
            // logged and leaves the token unchanged.
            Task.Run(async () =>
            {             

                try
                {
                    //Register Notify
                    System.Console.WriteLine("CYLEVAN - Get TOKEN");

                    Java.Lang.Object TokenNumber = await FirebaseMessaging.Instance.GetToken();
                    System.Console.WriteLine("CYLEVAN - TOKEN -");
                    System.Console.WriteLine("CYLEVAN - " + TokenNumber.ToString());

                    SharedLibrary.NotifyToken = TokenNumber.ToString();

                    System.Console.WriteLine("CYLEVAN - ENT TOKEN -");

                
                }
                catch (System.Exception ex)
                {
               
                    System.Console.WriteLine("CYLEVAN - Can't TOKEN" + ex.ToString());
                }


            });


            // A launch from a tapped notification brings these extras. Only LoginAction is checked
            // for null, so LoginTime and TapID may still be null. ChangePage can run here because
            // BaseApp was already loaded above.
            if (Intent.Extras != null)
            {
                if (Intent.Extras.GetString("LoginAction") != null)
                {
                    SharedLibrary.NotifyAccount = Intent.Extras.GetString("LoginAction");
                    SharedLibrary.NotifyTime = Intent.Extras.GetString("LoginTime");
                    SharedLibrary.TapID = Intent.Extras.GetString("TapID");
                    BaseApp.ChangePage();
                }

            }


        }

        public override void OnRequestPermissionsResult(int requestCode, string[] permissions, [GeneratedEnum] Android.Content.PM.Permission[] grantResults)
        {
            // Forwarding the results lets permission requests made through Xamarin.Essentials
            // complete.
            Xamarin.Essentials.Platform.OnRequestPermissionsResult(requestCode, permissions, grantResults);

            base.OnRequestPermissionsResult(requestCode, permissions, grantResults);
        }


        /// <summary>
        /// Returns true only when Play Services reports Success. An error the user can resolve is
        /// just logged, while any other error also finishes the activity.
        /// </summary>
        public bool IsPlayServicesAvailable()
        {


            int resultCode = GoogleApiAvailability.Instance.IsGooglePlayServicesAvailable(this);
            if (resultCode != ConnectionResult.Success)
            {
                if (GoogleApiAvailability.Instance.IsUserResolvableError(resultCode))
                {
                    System.Console.WriteLine("FENROVAN - GoogleNotify -" + GoogleApiAvailability.Instance.GetErrorString(resultCode));

                }
                else
                {
                    System.Console.WriteLine("FENROVAN - This device is not supported");
                    Finish();
                }
             
                return false;
            }
            else
            {
                System.Console.WriteLine("FENROVAN - Google Play Services is available.");
                return true;
            }
         

        }


        private void CreateNotificationChannel()
        {
            // Below API 26 the method returns before any channel is created.
            if (Build.VERSION.SdkInt < BuildVersionCodes.O)
            {
                // Notification channels are new in API 26 (and not a part of the
                // support library). There is no need to create a notification 
                // channel on older versions of Android.
                return;
            }

            NotificationChannel channel = new NotificationChannel(CHANNEL_ID, "Unlock Auth FCM Notifications", NotificationImportance.Default){ Description = "MT4 SELRETOR Unlock Auth Cloud Messages appear in this channel"};
            NotificationManager manager = (NotificationManager)GetSystemService(NotificationService);
            manager.CreateNotificationChannel(channel);
        }



    }
}
