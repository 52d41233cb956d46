/*
 * Gates an action behind device biometrics on Android and reports the outcome through two stored
 * callbacks. On Android P and later, FingerPrintChecking opens the system BiometricPrompt around
 * an AES cipher whose key lives in the Android keystore and needs user authentication. On older
 * versions it asks for the fingerprint permission, then listens through FingerprintManagerCompat
 * under a custom dialog whose texts the callback rewrites on failure or lockout. The actions,
 * cancellation signal, dialog and checking flag are static, so each new check overwrites those of
 * the previous one and shares SharedLibrary's flags and fail counter. A root detector checks build
 * tags, two su paths and whether "su" can be started.
 */
using System;
using System.Linq;

using Android;
using Android.Content;
using Android.OS;
using Android.App;
using Android.Graphics;
using Android.Hardware;
using AndroidX.Core.App;
using AndroidX.Core.Content;
using AndroidX.Core.Hardware.Fingerprint;
using Android.Util;
using Android.Security;
using Android.Security.Keystore;
using Android.Runtime;
using Android.Widget;

using Java.Lang;
using Java.Security;
using Javax.Crypto;
using Javax.Crypto.Spec;
using AndroidX.Core.OS;
using AndroidX.AppCompat.App;
using Android.Views;
using Xamarin.Forms.Platform.Android;
using Android.Media;
using Android.Net;
using Android.Hardware.Fingerprints;

using Android.Hardware.Biometrics;
using static Android.Hardware.Biometrics.BiometricPrompt;

[assembly: Xamarin.Forms.Dependency(typeof(Unlock.Droid.FingerPrint_Android))]

namespace Unlock.Droid
{
	public partial class Resource
	{
        public partial class Styleable
        {
            /// <summary>
            /// The private constructor keeps this nested class from being instantiated; it exists
            /// only to hold members.
            /// </summary>
            private Styleable()
            {
            }
        }

        /// <summary>
        /// Holds the integer ids of the XML resources as constants, each preceded by its aapt
        /// value.
        /// </summary>
        public class Xml
        {
			// aapt resource value: 0x7f110000
			public const int image_share_filepaths = 2131820544;

			// aapt resource value: 0x7f110001
			public const int standalone_badge = 2131820545;

			// aapt resource value: 0x7f110002
			public const int standalone_badge_gravity_bottom_end = 2131820546;

			// aapt resource value: 0x7f110003
			public const int standalone_badge_gravity_bottom_start = 2131820547;

			// aapt resource value: 0x7f110004
			public const int standalone_badge_gravity_top_start = 2131820548;

			// aapt resource value: 0x7f110005
			public const int standalone_badge_offset = 2131820549;

			// aapt resource value: 0x7f110006
			public const int xamarin_essentials_fileprovider_file_paths = 2131820550;

			/// <summary>
			/// Runs once, before the first use of Xml, so the id update happens before any constant
			/// is read through the class.
			/// </summary>
			static Xml()
            {
                Android.Runtime.ResourceIdManager.UpdateIdValues();
            }

            private Xml()
            {
            }
        }
    }

    /// <summary>
    /// The assembly attribute above registers this class with Xamarin.Forms' DependencyService as
    /// an implementation of IFingerprint. It is also passed as the listener for the prompt's
    /// negative button, whose OnClick is empty.
    /// </summary>
    internal class FingerPrint_Android : FormsAppCompatActivity, IFingerprint , IDialogInterfaceOnClickListener
    {
        private BiometricPrompt biometricPrompt;
        private string signatureMessage;
        /// <summary>
        /// Set to true whenever the keystore entry was missing and a new key had to be generated.
        /// </summary>
        public static bool KeyInvalid = false;
        public static Android.App.AlertDialog.Builder builder;
        public static Android.App.AlertDialog dialogView;
        /// <summary>
        /// Rebuilt on every call on the P-and-later path, with the title and button text for the
        /// current DeviceLang.
        /// </summary>
        private BiometricPrompt mBiometricPrompt;
        /// <summary>
        /// Created fresh for each P-and-later prompt and passed to Authenticate.
        /// </summary>
        private Android.OS.CancellationSignal mCancellationSignal;
        private BiometricPrompt.AuthenticationCallback mAuthenticationCallback;
        
        /// <summary>
        /// The signal for the pre-P listener; StartListeningForFingerPrints creates it and
        /// StopListeningForFingerprints cancels it and sets it to null.
        /// </summary>
        public static AndroidX.Core.OS.CancellationSignal CancellationSignal;
        public static FingerprintManagerCompat fingerprintManager;
        /// <summary>
        /// True while the pre-P listener is active; StartListeningForFingerPrints returns at once
        /// unless it is set, and StopListeningForFingerprints only acts when it is set.
        /// </summary>
        public static bool FingerChecking = false;
        /// <summary>
        /// Static so that the nested callback classes, which have no reference to this instance,
        /// can invoke the caller's actions.
        /// </summary>
        private static Action SuccessAction, FailAction;
        private const string KEY_STORE_NAME = "AndroidKeyStore";
        private const string KEY_NAME = "BiometricKey";
        private const string REPLAY_ID = "22894";
        private const string SIGNATURE_ALGORITHM = "SHA256withECDSA";
        /// <summary>
        /// Because this is async void, callers get control back at the first await and never wait
        /// for the user's answer. ok_action runs only when the accept button is chosen.
        /// </summary>
        public static async void PromptDialog(string title, string message, string ok_str, string cancel_str, Action ok_action)
        {
            var result = await Xamarin.Forms.Application.Current.MainPage.DisplayAlert(title, message, ok_str, cancel_str);

            if (result == true)
                ok_action();
        }
        /// <summary>
        /// This clears passCodeChecking and the fail count before each check, so the limit of five
        /// applies per call. successAction runs on a match, failAction on the fifth failed read or
        /// a lockout.
        /// </summary>
        public void FingerPrintChecking(Action successAction, Action failAction)
        {
            SharedLibrary.passCodeChecking = false;
            SharedLibrary.BioFailCount = 0;            
            SuccessAction = successAction;
            FailAction = failAction;
            // Android P and later use the system BiometricPrompt; earlier versions use
            // FingerprintManagerCompat, a runtime permission and the custom dialog.
            if (Build.VERSION.SdkInt >= BuildVersionCodes.P)
            {
                // Hardware and enrollment are still checked through FingerprintManagerCompat
                // before the prompt is built.
                fingerprintManager = FingerprintManagerCompat.From(MainActivity.context);
                if (fingerprintManager.IsHardwareDetected)
                {
                    if (fingerprintManager.HasEnrolledFingerprints)
                    {
                        // The "sc" and "tc" builders use the same strings. Any other DeviceLang
                        // value falls through to English.
                        if (SharedLibrary.DeviceLang == "sc")
                        {
                            mBiometricPrompt = new BiometricPrompt.Builder(MainActivity.context)
                           .SetTitle("解鎖")
                           .SetDescription("")
                           .SetSubtitle("")
                           .SetNegativeButton("取消", MainActivity.context.MainExecutor, this)
                           .Build();
                        }
                        else if (SharedLibrary.DeviceLang == "tc")
                        {
                            mBiometricPrompt = new BiometricPrompt.Builder(MainActivity.context)
                           .SetTitle("解鎖")
                           .SetDescription("")
                           .SetSubtitle("")
                           .SetNegativeButton("取消", MainActivity.context.MainExecutor, this)
                           .Build();
                        }
                        else
                        {
                            mBiometricPrompt = new BiometricPrompt.Builder(MainActivity.context)
                           .SetTitle("Unlock")
                           .SetDescription("")
                           .SetSubtitle("")
                           .SetNegativeButton("Cancel", MainActivity.context.MainExecutor, this)
                           .Build();
                        }

                        mCancellationSignal = new Android.OS.CancellationSignal();

                        var keyStore = Java.Security.KeyStore.GetInstance(KEY_STORE_NAME);
                        // The AndroidKeyStore must be loaded, with a null parameter, before its
                        // entries can be queried.
                        keyStore.Load(null);
                        // The key is generated only when no entry exists, so later calls reuse it.
                        // Because it is marked invalidated by biometric enrollment, enrolling a
                        // new fingerprint makes the existing key unusable.
                        if (!keyStore.IsKeyEntry(KEY_NAME))
                        {
                            KeyInvalid = true;
                            var keyGenerator = KeyGenerator.GetInstance(KeyProperties.KeyAlgorithmAes, KEY_STORE_NAME);
                            var specBuilder = new KeyGenParameterSpec.Builder(KEY_NAME,
                                KeyStorePurpose.Encrypt | KeyStorePurpose.Decrypt)
                                .SetBlockModes(KeyProperties.BlockModeCbc)
                                .SetEncryptionPaddings(KeyProperties.EncryptionPaddingPkcs7)
                                .SetUserAuthenticationRequired(true)
                                .SetInvalidatedByBiometricEnrollment(true);
                            keyGenerator.Init(specBuilder.Build());
                            keyGenerator.GenerateKey();
                        }
                        // The transformation must match the key spec, which is CBC with PKCS7
                        // padding. The same string is also stored in signatureMessage.
                        string cipherString = signatureMessage = "AES/CBC/PKCS7Padding";
                        var cipher = Cipher.GetInstance(cipherString);
                        try
                        {
                            // Init throws if the key can no longer be used, for example after it
                            // was invalidated by a new enrollment.
                            cipher.Init(Javax.Crypto.CipherMode.EncryptMode, keyStore.GetKey(KEY_NAME, null));
                        }
                        catch
                        {
                            // The broken entry is deleted so the next call generates a new key.
                            // This call returns without showing a prompt and without running
                            // either action.
                            keyStore.DeleteEntry(KEY_NAME);
                            return;
                        }

                        // Wrapping the cipher in a CryptoObject ties the prompt to the key.
                        // Callbacks run on the main executor.
                        mBiometricPrompt.Authenticate(new Android.Hardware.Biometrics.BiometricPrompt.CryptoObject(cipher), mCancellationSignal
                       , MainActivity.context.MainExecutor, GetAuthenticationCallback());
                        // Returning here skips the "not activated" dialogs below, which are only
                        // for devices with no enrolled biometrics.
                        return;
                    }

                    // The hardware exists but nothing is enrolled, so the user is offered a
                    // shortcut to the security settings.
                    if (SharedLibrary.DeviceLang == "tc")
                    {
                        PromptDialog("此裝置並未啟用生物辨識", "請先在您的裝置上啟用指紋或Face ID等生物辨識。", "啟動", "取消", () => {
                            MainActivity.context.StartActivity(new Intent(Android.Provider.Settings.ActionSecuritySettings));
                        });
                    }
                    else if (SharedLibrary.DeviceLang == "sc")
                    {
                        PromptDialog("此装置并未启用生物辨识", "请先在您的装置上启用指纹或Face ID等生物辨识。", "启动", "取消", () => {
                            MainActivity.context.StartActivity(new Intent(Android.Provider.Settings.ActionSecuritySettings));
                        });
                    }
                    else
                    {
                        PromptDialog("Biometrics are deactivated on the device", "Please activate biometrics such as fingerprint or Face ID on your device.", "Set up", "Cancel", () => {
                            MainActivity.context.StartActivity(new Intent(Android.Provider.Settings.ActionSecuritySettings));
                        });
                    }
                    StopListeningForFingerprints();
                    return;
                }

                // No hardware was detected. The same message is shown, but the accept label is
                // blank.
                if (SharedLibrary.DeviceLang == "tc")
                {
                    PromptDialog("此裝置並未啟用生物辨識", "請先在您的裝置上啟用指紋或Face ID等生物辨識。", "", "取消", () => {
                        MainActivity.context.StartActivity(new Intent(Android.Provider.Settings.ActionSecuritySettings));
                    });
                }
                else if (SharedLibrary.DeviceLang == "sc")
                {
                    PromptDialog("此装置并未启用生物辨识", "请先在您的装置上启用指纹或Face ID等生物辨识。", "", "取消", () => {
                        MainActivity.context.StartActivity(new Intent(Android.Provider.Settings.ActionSecuritySettings));
                    });
                }
                else
                {
                    PromptDialog("Biometrics are deactivated on the device", "Please activate biometrics such as fingerprint or Face ID on your device.", "", "Cancel", () => {
                        MainActivity.context.StartActivity(new Intent(Android.Provider.Settings.ActionSecuritySettings));
                    });
                }
                StopListeningForFingerprints();
            }
            else
            {
                // The permission helpers need an Activity, so the cast throws if
                // MainActivity.context is not one.
                Activity currenActivity = (Activity)MainActivity.context;
                SharedLibrary.passCodeChecking = false;


                fingerprintManager = FingerprintManagerCompat.From(currenActivity);
                if (fingerprintManager.IsHardwareDetected)
                {
                    if (fingerprintManager.HasEnrolledFingerprints)
                    {
                        if (ContextCompat.CheckSelfPermission(MainActivity.context, Manifest.Permission.UseFingerprint) != Android.Content.PM.Permission.Granted)
                        {

                            // The request is made only when no rationale needs showing. Otherwise
                            // nothing is started and neither action runs. The result arrives with
                            // requestCode 101.
                            if (!ActivityCompat.ShouldShowRequestPermissionRationale(currenActivity, Manifest.Permission.UseFingerprint))
                            {
                                ActivityCompat.RequestPermissions(currenActivity, new string[] { Manifest.Permission.UseFingerprint }, 101);
                            }
                        }
                        else
                        {
                            // This must be set before StartListeningForFingerPrints, which returns
                            // early while it is false.
                            FingerChecking = true;
                            StartListeningForFingerPrints();
                            
                        }
                            
                    }
                    else
                    {
                        // Clearing ScannerHardware records for the rest of the app that
                        // fingerprint checking is unavailable.
                        SharedLibrary.ScannerHardware = false;
                        UnsupportedHardware();
                    }
                }
                else
                {
                    SharedLibrary.ScannerHardware = false;
                    UnsupportedHardware();
                }
            }
        }

        /// <summary>
        /// Builds the P-and-later callback from three lambdas that update SharedLibrary's flags and
        /// run the stored actions.
        /// </summary>
        private BiometricPrompt.AuthenticationCallback GetAuthenticationCallback()
        {
            var authCallback = new BiometricAuthenticationCallback
            {
                Success = new Action<BiometricPrompt.AuthenticationResult>(result =>
                {
                    
                    Java.Security.Signature authenticatedSignature = result.CryptoObject.Signature;
                    // A match marks the passcode check as passed and resets the failure state, so
                    // a later failure count starts from 0.
                    SharedLibrary.passCodeChecking = true;
                    SharedLibrary.BioFailed = false;
                    SharedLibrary.BioFailCount = 0;
                    System.Console.WriteLine("Successful");                    
                    SuccessAction?.Invoke();
                }),
                Failed = new Action(() =>
                {                    
                    SharedLibrary.BioFailed = true;
                    // Each rejected read adds one. Starting from 0, the fifth rejection makes the
                    // count 5, which meets the limit, so the stored quick pass is cleared and
                    // FailAction runs.
                    SharedLibrary.BioFailCount++;
                    if (SharedLibrary.BioFailCount >= 5)
                    {
                        System.Console.WriteLine("Unsuccessful");
                        SharedLibrary.cleanQPass();
                        FailAction?.Invoke();
                    }
                }),
                Help = new Action<BiometricAcquiredStatus, Java.Lang.ICharSequence>((helpCode, helpString) =>
                {
                    // Acquisition hints are only logged and do not count as failures.
                    System.Console.WriteLine("No Bio");
                })
            };
            return authCallback;
        }

        

        /// <summary>
        /// The prompt's negative button uses this listener, and it does nothing, so cancelling runs
        /// neither stored action.
        /// </summary>
        public void OnClick(IDialogInterface dialog, int which)
        {
        }

        /// <summary>
        /// FingerChecking is not cleared here; callers do that themselves after calling this. It is
        /// only true on the pre-P path, so calls from the P-and-later path have no effect.
        /// </summary>
        public static void StopListeningForFingerprints()
        {            
            if(FingerChecking==true)
            {
                CancellationSignal.Cancel();
                CancellationSignal = null;
                dialogView.Dismiss();
            }
        }

        /// <summary>
        /// Shows the custom dialog, then asks the user to open the security settings. Because
        /// PromptDialog does not wait, the custom dialog is dismissed at the end while the Forms
        /// alert is still open.
        /// </summary>
        public static void UnsupportedHardware()
        {
            builder = new Android.App.AlertDialog.Builder(MainActivity.context);
            LayoutInflater inflater = (LayoutInflater)MainActivity.context.GetSystemService(Context.LayoutInflaterService);
            var view = inflater.Inflate(Resource.Layout.customdialoglayoutFinger, null);
            builder.SetView(view);
            dialogView = builder.Show();
            dialogView.SetCanceledOnTouchOutside(false);
            if (SharedLibrary.DeviceLang == "tc")
            {
                PromptDialog("此裝置並未啟用生物辨識", "請先在您的裝置上啟用指紋或Face ID等生物辨識。", "啟動", "取消", () => {
                    MainActivity.context.StartActivity(new Intent(Android.Provider.Settings.ActionSecuritySettings));
                });                
            }
            else if (SharedLibrary.DeviceLang == "sc")
            {
                PromptDialog("此装置并未启用生物辨识", "请先在您的装置上启用指纹或Face ID等生物辨识。", "启动", "取消", () => {
                    MainActivity.context.StartActivity(new Intent(Android.Provider.Settings.ActionSecuritySettings));
                });
            }
            else
            {
                PromptDialog("Biometrics are deactivated on the device", "Please activate biometrics such as fingerprint or Face ID on your device.", "Set up", "Cancel", () => {
                    MainActivity.context.StartActivity(new Intent(Android.Provider.Settings.ActionSecuritySettings));
                });
            }            
            StopListeningForFingerprints();            
            dialogView.Dismiss();
        }
        public static void StartListeningForFingerPrints()
        {     
            if (FingerChecking == false)
                return;
            // The count is reset per listening session, so the limit in OnAuthenticationFailed
            // counts from this start.
            SharedLibrary.BioFailCount = 0;
            CryptoObjectHelper cryptoObject = new CryptoObjectHelper();
            CancellationSignal = new AndroidX.Core.OS.CancellationSignal();
            // Flags 0 and a null handler are passed, and a new MyAuthCallbackSample receives the
            // results.
            fingerprintManager.Authenticate(cryptoObject.BuildCryptoObject(), 0,
                                             CancellationSignal, new MyAuthCallbackSample(), null);
            builder = new Android.App.AlertDialog.Builder(MainActivity.context);
            LayoutInflater inflater = (LayoutInflater)MainActivity.context.GetSystemService(Context.LayoutInflaterService);
            var view = inflater.Inflate(Resource.Layout.customdialoglayoutFinger, null);
            builder.SetView(view);
            dialogView = builder.Show();
            dialogView.SetCanceledOnTouchOutside(false);
            // The handler calls StopListeningForFingerprints before clearing FingerChecking,
            // because the stop method only acts while the flag is still true.
            dialogView.FindViewById<Button>(Resource.Id.buttonCancel).Click += delegate
            {
                StopListeningForFingerprints();
                SharedLibrary.ScannerHardware = false;
                FingerChecking = false;
            };            
        }

        public override void OnRequestPermissionsResult(int requestCode, string[] permissions, Android.Content.PM.Permission[] grantResults)
        {            
            if (requestCode == 101)
            {

                // An empty grantResults array, as when the request is interrupted, is treated the
                // same as a denial.
                if (grantResults.Length != 0 && grantResults[0] == Android.Content.PM.Permission.Granted)
                {
                    FingerChecking = true;
                    StartListeningForFingerPrints();
                }
                else
                {
                    SharedLibrary.ScannerHardware = false;
                }
            }
            
        }
        /// <summary>
        /// Forwards each platform callback to a delegate field. All three fields must be set, as
        /// GetAuthenticationCallback does, or the forwarding call throws. OnAuthenticationError is
        /// not overridden, so errors on this path run neither stored action.
        /// </summary>
        private class BiometricAuthenticationCallback : BiometricPrompt.AuthenticationCallback
        {
            public Action<BiometricPrompt.AuthenticationResult> Success;

            public Action Failed;

            public Action<BiometricAcquiredStatus, Java.Lang.ICharSequence> Help;

            public override void OnAuthenticationSucceeded(BiometricPrompt.AuthenticationResult result)
            {
                base.OnAuthenticationSucceeded(result);
                // passCodeChecking is set before the Success delegate runs, and the delegate sets
                // it again.
                SharedLibrary.passCodeChecking = true;

                Success(result);
            }

            public override void OnAuthenticationFailed()
            {
                base.OnAuthenticationFailed();
                Failed();
            }

            public override void OnAuthenticationHelp([GeneratedEnum] BiometricAcquiredStatus helpCode, Java.Lang.ICharSequence helpString)
            {
                base.OnAuthenticationHelp(helpCode, helpString);
                Help(helpCode, helpString);
            }
        }

        /// <summary>
        /// The pre-P callback. It reports results by rewriting the texts of the static dialogView
        /// and updating SharedLibrary's flags.
        /// </summary>
        private class MyAuthCallbackSample : FingerprintManagerCompat.AuthenticationCallback
        {
            /// <summary>
            /// The tag used for Log.Error calls in this class.
            /// </summary>
            private static readonly string TAG = "X:" + typeof(MyAuthCallbackSample).Name;

            private static readonly byte[] SECRET_BYTES = { 1, 2, 3, 4, 5, 6, 7, 8, 9 };

            public MyAuthCallbackSample()
            {
            }

            public override void OnAuthenticationSucceeded(FingerprintManagerCompat.AuthenticationResult result)
            {
                // Success is only acted on when the result carries a cipher. The flags are set
                // before the dialog is dismissed and SuccessAction runs.
                if (result.CryptoObject.Cipher != null)
                {
                    try
                    {
                        FingerChecking = false;
                        SharedLibrary.passCodeChecking = true;
                        SharedLibrary.BioFailed = false;
                        dialogView.Dismiss();
                        SuccessAction?.Invoke();
                    }
                    catch (BadPaddingException e)
                    {
                        Log.Error(TAG, "Failed to encrypt the data with the generated key." + e);
                    }
                    catch (IllegalBlockSizeException e)
                    {
                        Log.Error(TAG, "Failed to encrypt the data with the generated key." + e);
                    }
                }
                
            }
            public override void OnAuthenticationError(int errMsgId, ICharSequence errString)
            {
                System.Console.WriteLine("Zerr:" + errString);
                // 7 is the lockout error, whatever the language of its message. Any other error
                // is logged and ignored.
                if (errMsgId == 7)
                {   
                    // The dialog stays open and shows the lockout text in the current language.
                    if (SharedLibrary.DeviceLang == "tc")
                    {
                        dialogView.FindViewById<TextView>(Resource.Id.fingerprintMessage).Text = "太多的嘗試。 稍後再試。";
                        dialogView.FindViewById<TextView>(Resource.Id.fingerprintTitle).Text = "生物識別驗證";
                        dialogView.FindViewById<TextView>(Resource.Id.buttonCancel).Text = "取消";
                    }
                    else if (SharedLibrary.DeviceLang == "sc")
                    {
                        dialogView.FindViewById<TextView>(Resource.Id.fingerprintMessage).Text = "太多的尝试。 稍后再试。";
                        dialogView.FindViewById<TextView>(Resource.Id.fingerprintTitle).Text = "生物识别验证";
                        dialogView.FindViewById<TextView>(Resource.Id.buttonCancel).Text = "取消";
                    }
                    else
                    {
                        dialogView.FindViewById<TextView>(Resource.Id.fingerprintMessage).Text = "Too many attempts. Try again later.";
                        dialogView.FindViewById<TextView>(Resource.Id.fingerprintTitle).Text = "Biometric verification";
                        dialogView.FindViewById<TextView>(Resource.Id.buttonCancel).Text = "Cancel";
                    }
                                          
                    // Lockout ends the session: the flags are cleared and FailAction runs.
                    SharedLibrary.BioFailCall = true;
                    SharedLibrary.BioFailed = true;
                    FingerChecking = false;
                    SharedLibrary.passCodeChecking = false;
                    FailAction?.Invoke();

                    // This adds a dismiss handler alongside the one from
                    // StartListeningForFingerPrints. That earlier handler still runs but does
                    // nothing, because FingerChecking is already false.
                    dialogView.FindViewById<Button>(Resource.Id.buttonCancel).Click += delegate
                    {
                        dialogView.Dismiss();
                    };
                }
            }

            public override void OnAuthenticationFailed()
            {
                // Every rejection rewrites the dialog text so the user sees the latest result.
                if (SharedLibrary.DeviceLang == "tc")
                {
                    dialogView.FindViewById<TextView>(Resource.Id.fingerprintMessage).Text = "未能識別，再試一次嘗試。";
                    dialogView.FindViewById<TextView>(Resource.Id.fingerprintTitle).Text = "生物識別驗證";
                    dialogView.FindViewById<TextView>(Resource.Id.buttonCancel).Text = "取消";
                }
                else if (SharedLibrary.DeviceLang == "sc")
                {
                    dialogView.FindViewById<TextView>(Resource.Id.fingerprintMessage).Text = "未能识别，再试一次尝试。";
                    dialogView.FindViewById<TextView>(Resource.Id.fingerprintTitle).Text = "生物识别验证";
                    dialogView.FindViewById<TextView>(Resource.Id.buttonCancel).Text = "取消";
                }
                else
                {
                    dialogView.FindViewById<TextView>(Resource.Id.fingerprintMessage).Text = "not recognized, try again.";
                    dialogView.FindViewById<TextView>(Resource.Id.fingerprintTitle).Text = "Biometric verification";
                    dialogView.FindViewById<TextView>(Resource.Id.buttonCancel).Text = "Cancel";

                }

                SharedLibrary.BioFailCall = true;
                SharedLibrary.BioFailed = true;
                SharedLibrary.BioFailCount++;

                //Check Biometric Attempts
                
                if (SharedLibrary.BioFailCount >= 5)
                {
                    FingerChecking = false;
                    SharedLibrary.passCodeChecking = false;
                    StopListeningForFingerprints();

                    SharedLibrary.cleanQPass();

                    // The dialog stays open with the failure text until Cancel is tapped.
                    dialogView.FindViewById<Button>(Resource.Id.buttonCancel).Click += delegate
                    {
                        dialogView.Dismiss();                        
                    };
                }
            }
            public override void OnAuthenticationHelp(int helpMsgId, ICharSequence helpString)
            {
                System.Console.WriteLine("Herr:" + helpString);
            }


        }

       
    }

    /// <summary>
    /// Runs three checks in order, returning true at the first match and recording which one
    /// matched in ErrorCode.
    /// </summary>
    public class RootDectector {

        /// <summary>
        /// Empty until a check matches. A later call that finds nothing does not reset it.
        /// </summary>
        public static string ErrorCode = "";

        public RootDectector() {
        }

        public static bool isRooted(Android.Content.Context context)
        {
            string buildTags = Android.OS.Build.Tags;
            // Builds signed with test keys report "test-keys" in their build tags.
            if (buildTags != null && buildTags.Contains("test-keys")){
                ErrorCode = "1";
                return true;
            }

            Java.IO.File file = new Java.IO.File("/system/app/Superuser.apk");
            if (file.Exists()){
                ErrorCode = "2";
                return true;
            }

            file = new Java.IO.File("/system/xbin/su");
            // When neither su path is found, the result depends on whether "su" can be started,
            // and ErrorCode is left unchanged.
            if (!file.Exists())
            {               
                return canExecuteCommand("su");
            }
            else {
                ErrorCode = "3";
                return true;
            }
            
        }

        /// <summary>
        /// Returns true when Exec starts the process without throwing. The started process is
        /// neither waited for nor stopped.
        /// </summary>
        private static bool canExecuteCommand(string command) {
            try {
                Java.Lang.Runtime.GetRuntime().Exec(command);
                return true;
            } catch (Java.Lang.Exception) {
                return false;
            }
        }


    }


}
