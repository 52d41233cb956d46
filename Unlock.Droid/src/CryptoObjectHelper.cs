using Android.Security.Keystore;
using AndroidX.Core.Hardware.Fingerprint;
using Java.Security;
using Javax.Crypto;

namespace Unlock.Droid
{
    /// <summary>
    /// Builds the CryptoObject for the FingerprintManagerCompat path: an AES cipher on a keystore
    /// key that needs the user's fingerprint, made the way FingerPrint_Android makes its own. A key
    /// invalidated by a new enrolment is deleted and made again.
    /// </summary>
    public class CryptoObjectHelper
    {
        private const string KEY_STORE_NAME = "AndroidKeyStore";
        private const string KEY_NAME = "FingerprintKey";
        private const string TRANSFORMATION = "AES/CBC/PKCS7Padding";

        private readonly KeyStore keyStore;

        public CryptoObjectHelper()
        {
            keyStore = KeyStore.GetInstance(KEY_STORE_NAME);
            keyStore.Load(null);
        }

        public FingerprintManagerCompat.CryptoObject BuildCryptoObject()
        {
            var cipher = Cipher.GetInstance(TRANSFORMATION);
            try
            {
                cipher.Init(CipherMode.EncryptMode, GetKey());
            }
            catch (KeyPermanentlyInvalidatedException)
            {
                keyStore.DeleteEntry(KEY_NAME);
                cipher.Init(CipherMode.EncryptMode, GetKey());
            }
            return new FingerprintManagerCompat.CryptoObject(cipher);
        }

        private IKey GetKey()
        {
            if (!keyStore.IsKeyEntry(KEY_NAME))
            {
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
            return keyStore.GetKey(KEY_NAME, null);
        }
    }
}
