// Stand-in for the phone's keystore and ciphers (Java.Security, Javax.Crypto, the Android
// keystore): AES keys kept by name on the phone; a key bound to biometric enrolment stops working
// after a new enrolment, as on Android. Called members only.
using System;
using Android.Security.Keystore;

namespace Java.Security
{
    public interface IKey
    {
    }

    public class GeneralSecurityException : Java.Lang.Exception
    {
        public GeneralSecurityException(string message) : base(message)
        {
        }
    }

    public sealed class Signature : Java.Lang.Object
    {
    }

    public sealed class KeyStore : Java.Lang.Object
    {
        KeyStore()
        {
        }

        public static KeyStore GetInstance(string type)
        {
            if (type != "AndroidKeyStore")
                throw new GeneralSecurityException(type + " not found");
            return new KeyStore();
        }

        /// <summary>
        /// This does nothing here, and the keys can be read without it, whereas Java's KeyStore
        /// throws if it is used before it is loaded.
        /// </summary>
        public void Load(object param)
        {
        }

        public bool IsKeyEntry(string alias) => PhoneStandIn.Phone.Current.Keys.ContainsKey(alias);

        public void DeleteEntry(string alias) => PhoneStandIn.Phone.Current.Keys.Remove(alias);

        public IKey GetKey(string alias, char[] password) => PhoneStandIn.Phone.Current.Keys.TryGetValue(alias, out var key) ? key : null;
    }
}

namespace Java.Security.Spec
{
    public interface IAlgorithmParameterSpec
    {
    }
}

namespace Javax.Crypto
{
    public enum CipherMode
    {
        EncryptMode = 1
    }

    public class BadPaddingException : Java.Security.GeneralSecurityException
    {
        public BadPaddingException(string message) : base(message)
        {
        }
    }

    public class IllegalBlockSizeException : Java.Security.GeneralSecurityException
    {
        public IllegalBlockSizeException(string message) : base(message)
        {
        }
    }

    /// <summary>A key of the phone's keystore.</summary>
    public sealed class SecretKey : Java.Lang.Object, Java.Security.IKey
    {
        internal KeyGenParameterSpec Spec;
        internal int Enrolment;
    }

    public sealed class KeyGenerator : Java.Lang.Object
    {
        KeyGenParameterSpec spec;

        public static KeyGenerator GetInstance(string algorithm, string provider)
        {
            if (algorithm != KeyProperties.KeyAlgorithmAes || provider != "AndroidKeyStore")
                throw new Java.Security.GeneralSecurityException(algorithm + "/" + provider + " not available");
            return new KeyGenerator();
        }

        public void Init(Java.Security.Spec.IAlgorithmParameterSpec spec) => this.spec = (KeyGenParameterSpec)spec;

        public SecretKey GenerateKey()
        {
            var phone = PhoneStandIn.Phone.Current;
            var key = new SecretKey { Spec = spec, Enrolment = phone.Enrolment };
            phone.Keys[spec.Alias] = key;
            return key;
        }
    }

    public sealed class Cipher : Java.Lang.Object
    {
        readonly string transformation;
        internal SecretKey Key;

        Cipher(string transformation)
        {
            this.transformation = transformation;
        }

        public static Cipher GetInstance(string transformation)
        {
            if (transformation.Split('/').Length != 3)
                throw new Java.Security.GeneralSecurityException("Invalid transformation " + transformation);
            return new Cipher(transformation);
        }

        public void Init(CipherMode mode, Java.Security.IKey key)
        {
            var secret = key as SecretKey ?? throw new Java.Security.GeneralSecurityException("No key");
            string[] parts = transformation.Split('/');
            if (parts[0] != KeyProperties.KeyAlgorithmAes || Array.IndexOf(secret.Spec.BlockModes, parts[1]) < 0 || Array.IndexOf(secret.Spec.Paddings, parts[2]) < 0)
                throw new Java.Security.GeneralSecurityException("Incompatible key for " + transformation);
            if (secret.Spec.InvalidatedByBiometricEnrollment && secret.Enrolment != PhoneStandIn.Phone.Current.Enrolment)
                throw new KeyPermanentlyInvalidatedException();
            Key = secret;
        }
    }
}

namespace Android.Security.Keystore
{
    [Flags]
    public enum KeyStorePurpose
    {
        Encrypt = 1,
        Decrypt = 2
    }

    public static class KeyProperties
    {
        public const string KeyAlgorithmAes = "AES";
        public const string BlockModeCbc = "CBC";
        public const string EncryptionPaddingPkcs7 = "PKCS7Padding";
    }

    public sealed class KeyPermanentlyInvalidatedException : Java.Security.GeneralSecurityException
    {
        public KeyPermanentlyInvalidatedException() : base("Key permanently invalidated")
        {
        }
    }

    public sealed class KeyGenParameterSpec : Java.Lang.Object, Java.Security.Spec.IAlgorithmParameterSpec
    {
        internal string Alias;
        internal string[] BlockModes = new string[0];
        internal string[] Paddings = new string[0];
        internal bool UserAuthenticationRequired;
        internal bool InvalidatedByBiometricEnrollment;

        public sealed class Builder : Java.Lang.Object
        {
            readonly KeyGenParameterSpec spec = new KeyGenParameterSpec();

            /// <summary>
            /// The purposes are ignored, so Cipher.Init here never checks them, whereas the Android
            /// keystore refuses a key used outside its purposes.
            /// </summary>
            public Builder(string alias, KeyStorePurpose purposes)
            {
                spec.Alias = alias;
            }

            public Builder SetBlockModes(params string[] modes)
            {
                spec.BlockModes = modes;
                return this;
            }

            public Builder SetEncryptionPaddings(params string[] paddings)
            {
                spec.Paddings = paddings;
                return this;
            }

            public Builder SetUserAuthenticationRequired(bool required)
            {
                spec.UserAuthenticationRequired = required;
                // As on Android, a key that needs the user is bound to the enrolled biometrics.
                spec.InvalidatedByBiometricEnrollment = required;
                return this;
            }

            public Builder SetInvalidatedByBiometricEnrollment(bool invalidate)
            {
                spec.InvalidatedByBiometricEnrollment = invalidate;
                return this;
            }

            public KeyGenParameterSpec Build() => spec;
        }
    }
}
