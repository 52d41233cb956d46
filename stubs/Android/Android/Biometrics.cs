// Stand-in for the phone's fingerprint sensor APIs (Android.Hardware.Biometrics,
// AndroidX.Core.Hardware.Fingerprint, AndroidX.Core.OS): a listen waits on the phone's sensor
// (PhoneStandIn.Phone) for the user's touch. Called members only.
using System;
using Android.Content;
using Javax.Crypto;
using PhoneStandIn;

namespace Android.Hardware.Biometrics
{
    public enum BiometricAcquiredStatus
    {
        Good = 0
    }

    public sealed class BiometricPrompt : Java.Lang.Object
    {
        string title, negativeText;
        Java.Util.Concurrent.IExecutor negativeExecutor;
        IDialogInterfaceOnClickListener negativeListener;

        public sealed class Builder : Java.Lang.Object
        {
            readonly BiometricPrompt prompt = new BiometricPrompt();

            public Builder(Context context)
            {
            }

            public Builder SetTitle(string title)
            {
                prompt.title = title;
                return this;
            }

            public Builder SetDescription(string description) => this;

            public Builder SetSubtitle(string subtitle) => this;

            public Builder SetNegativeButton(string text, Java.Util.Concurrent.IExecutor executor, IDialogInterfaceOnClickListener listener)
            {
                prompt.negativeText = text;
                prompt.negativeExecutor = executor;
                prompt.negativeListener = listener;
                return this;
            }

            public BiometricPrompt Build()
            {
                // This stub throws ArgumentException, while the real builder throws
                // Java.Lang.IllegalArgumentException for the same case.
                if (string.IsNullOrEmpty(prompt.title) || prompt.negativeListener == null)
                    throw new ArgumentException("title and negative button must be set");
                return prompt;
            }
        }

        public sealed class CryptoObject : Java.Lang.Object
        {
            public CryptoObject(Cipher cipher)
            {
                Cipher = cipher;
            }

            public Cipher Cipher { get; }

            public Java.Security.Signature Signature => null;
        }

        public sealed class AuthenticationResult : Java.Lang.Object
        {
            internal AuthenticationResult(CryptoObject crypto)
            {
                CryptoObject = crypto;
            }

            public CryptoObject CryptoObject { get; }
        }

        public abstract class AuthenticationCallback : Java.Lang.Object
        {
            public virtual void OnAuthenticationSucceeded(AuthenticationResult result)
            {
            }

            public virtual void OnAuthenticationFailed()
            {
            }

            public virtual void OnAuthenticationHelp(BiometricAcquiredStatus helpCode, Java.Lang.ICharSequence helpString)
            {
            }

            public virtual void OnAuthenticationError(int errorCode, Java.Lang.ICharSequence errString)
            {
            }
        }

        public void Authenticate(CryptoObject crypto, Android.OS.CancellationSignal cancel, Java.Util.Concurrent.IExecutor executor, AuthenticationCallback callback)
        {
            if (crypto.Cipher?.Key == null)
                throw new ArgumentException("the crypto object's cipher must be initialised");
            Phone.Current.Listen(new SensorListen
            {
                Prompt = title + " [" + negativeText + "]",
                IsCanceled = () => cancel.IsCanceled,
                Match = () => executor.Execute(() => callback.OnAuthenticationSucceeded(new AuthenticationResult(crypto))),
                NoMatch = () => executor.Execute(callback.OnAuthenticationFailed),
                Error = (code, text) => executor.Execute(() => callback.OnAuthenticationError(code, new Java.Lang.String(text))),
                Cancel = () => negativeExecutor.Execute(() => negativeListener.OnClick(null, -2))
            });
        }
    }
}

namespace AndroidX.Core.OS
{
    public sealed class CancellationSignal : Java.Lang.Object
    {
        public bool IsCanceled { get; private set; }

        public void Cancel() => IsCanceled = true;
    }
}

namespace AndroidX.Core.Hardware.Fingerprint
{
    public sealed class FingerprintManagerCompat : Java.Lang.Object
    {
        public static FingerprintManagerCompat From(Context context) => new FingerprintManagerCompat();

        public bool IsHardwareDetected => Phone.Current.Fingerprint != "none";

        public bool HasEnrolledFingerprints => Phone.Current.Fingerprint == "enrolled";

        public sealed class CryptoObject : Java.Lang.Object
        {
            public CryptoObject(Cipher cipher)
            {
                Cipher = cipher;
            }

            public Cipher Cipher { get; }
        }

        public sealed class AuthenticationResult : Java.Lang.Object
        {
            internal AuthenticationResult(CryptoObject crypto)
            {
                CryptoObject = crypto;
            }

            public CryptoObject CryptoObject { get; }
        }

        public abstract class AuthenticationCallback : Java.Lang.Object
        {
            public virtual void OnAuthenticationSucceeded(AuthenticationResult result)
            {
            }

            public virtual void OnAuthenticationFailed()
            {
            }

            public virtual void OnAuthenticationHelp(int helpMsgId, Java.Lang.ICharSequence helpString)
            {
            }

            public virtual void OnAuthenticationError(int errMsgId, Java.Lang.ICharSequence errString)
            {
            }
        }

        /// <summary>With no handler the callbacks come on the main thread.</summary>
        public void Authenticate(CryptoObject crypto, int flags, AndroidX.Core.OS.CancellationSignal cancel, AuthenticationCallback callback, Android.OS.Handler handler)
        {
            // The handler is ignored, so callbacks always run on the main looper;
            // FingerprintManagerCompat posts them to the thread of a given handler.
            var looper = Phone.Current.Looper;
            Phone.Current.Listen(new SensorListen
            {
                IsCanceled = () => cancel.IsCanceled,
                Match = () => looper.Execute(() => callback.OnAuthenticationSucceeded(new AuthenticationResult(crypto))),
                NoMatch = () => looper.Execute(callback.OnAuthenticationFailed),
                Error = (code, text) => looper.Execute(() => callback.OnAuthenticationError(code, new Java.Lang.String(text)))
            });
        }
    }
}
