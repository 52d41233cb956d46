/*
 * Holds app-wide static state for the unlock client (account, device ID, server hosts,
 * notification settings and biometric flags), which other code reads and writes directly, plus two
 * MD5 helpers. cleanQPass signs the stored BioPass value with a timestamp, the account and the
 * device ID, posts the signature to BioClean.php on the selected host, runs
 * RequestBioCleanCallback when the response status is successful, and then blanks the stored
 * BioPass.
 */
using System;
using System.Security.Cryptography;
using System.Text;
using Xamarin.Essentials;

namespace Unlock
{
    public class SharedLibrary
    {
        public static bool passCodeChecking = false;
        public static string Account = "";//Account
        public static string DeviceLang = "en";
        public static System.Collections.Generic.LinkedList<string[]> ServerList = new System.Collections.Generic.LinkedList<string[]>();
        public static string NotifyTime = null;
        public static string NotifyAccount = null;
        public static string DeviceID = "";
        public static double LastRequestTime = 0;
        public static string apiKey = "YOUR_API_KEY";
        public static string SelectedHostUrl = "https://mt4-2fa.example/NotificationSystem_Live/verification/";
        public static string SelectedHostUrl1 = "https://mt4-2fa.example/NotificationSystem_Live/verification/";
        public static string SelectedHostUrl2 = "https://mt4-2fa.example/NotificationSystem_Live/verification/";
        public static string ResetPasswordUrl = "https://middleware.example/api/mt4-generate-password-reset-email-proc-api";

        public static string NotifyToken = "";
        public static int ErrorTime = 0;
        public static bool ScannerHardware = false;
        public static string NotifyOnOFF = "ON";
        public static string NotifyNumberMax = "5";
        public static string LastVerificationCodeUpload = "";
        public static bool BioNotSupported = false;
        public static bool AndroidBioRegAction = false;
        public static bool BioFailed = false;
        public static int BioFailCount { get; set; } = 0;
        public static bool BioFailCall { get; set; } = false;
        public static string TapID;
        public static Action RequestBioCleanCallback;
        /// <summary>
        /// Being async void, callers cannot await this or see its errors, and they continue running
        /// before BioPass is blanked.
        /// </summary>
        public static async void cleanQPass()
        {
            using (var httpClient = new System.Net.Http.HttpClient())
            {
                try
                {
                    // The same timestamp is both hashed and sent as the "time" field, so the
                    // receiver can rebuild the hash.
                    string timestamp = DateTimeOffset.Now.ToUnixTimeSeconds().ToString();
                    string bio = "";
                    if (Xamarin.Forms.Application.Current.Properties.ContainsKey("BioPass"))
                    {
                        // There is no space between timestamp and account. For example, BioPass
                        // "abc", time 1700000000, account "123" and device "D1" give "abc
                        // 1700000000123 D1", which is uppercased before hashing. Without the key,
                        // bio stays empty.
                        bio = Xamarin.Forms.Application.Current.Properties["BioPass"].ToString()
                                                                  + " " + timestamp
                                                                  + SharedLibrary.Account
                                                                  + " " + SharedLibrary.DeviceID;
                    }
                    // Yields 32 uppercase hex digits over ASCII bytes, unlike ComputeMD5Hash's
                    // lowercase UTF-8 form.
                    string biocode = BitConverter.ToString(
                         MD5.Create().ComputeHash(Encoding.ASCII.GetBytes(bio.ToUpper()))
                     ).Replace("-", "");
                    var values = new System.Net.Http.FormUrlEncodedContent(new[]
                    {
                        new System.Collections.Generic.KeyValuePair<string, string>("biocode", biocode),
                        new System.Collections.Generic.KeyValuePair<string, string>("account", SharedLibrary.Account),
                        new System.Collections.Generic.KeyValuePair<string, string>("time", timestamp),
                    });
                    // Needs SelectedHostUrl to end with a slash for the file name to join
                    // correctly.
                    var response = await httpClient.PostAsync(new Uri(SharedLibrary.SelectedHostUrl + "BioClean.php"), values);
                    if (response.IsSuccessStatusCode)
                    {
                        var responseData = await response.Content.ReadAsStringAsync();
                        try
                        {
                            // Runs only on a 2xx status; if no callback is assigned, the resulting
                            // exception is swallowed here.
                            RequestBioCleanCallback();
                        }
                        catch
                        {
                        }
                    }
                } catch (Exception)
                {
                } 
            }
            // Runs whether the request succeeded or not. The key is kept with an empty value, so
            // later calls still enter the branch above and hash " <timestamp><Account>
            // <DeviceID>".
            Xamarin.Forms.Application.Current.Properties["BioPass"] = "";
            // The save is started but not awaited.
            _ = Xamarin.Forms.Application.Current.SavePropertiesAsync();
        }

        public static string ComputeMD5Hash(string input)
        {
            byte[] inputBytes = Encoding.UTF8.GetBytes(input); // UTF-8
            using (MD5 md5 = MD5.Create())
            {
                byte[] hashBytes = md5.ComputeHash(inputBytes);
                StringBuilder sb = new StringBuilder();
                // Each byte becomes two lowercase hex digits (0x0A gives "0a"), so the result is
                // always 32 characters.
                for (int i = 0; i < hashBytes.Length; i++)
                    sb.Append(hashBytes[i].ToString("x2"));
                return sb.ToString();
            }
        }
    }
}
