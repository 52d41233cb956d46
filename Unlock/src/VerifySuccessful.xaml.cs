/*
 * Lets the user register biometric unlock after a successful unlock, with text localized from one
 * of three JSON language packs chosen by the UI culture name. The configure button starts the
 * platform fingerprint check, and a background loop polls SharedLibrary.passCodeChecking until it
 * is set. If SharedLibrary.BioFailed is false, it posts the account, device ID and last
 * verification code to BioConfiguration.php on the selected host. A success stores the returned
 * passcode and the account in the application properties. Every outcome that shows an alert,
 * including the error callback registered in the constructor, then returns to a fresh MainPage.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Net.Http;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Unlock
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class VerifySuccessful : ContentPage
    {

        /// <summary>
        /// True while a polling loop is running; DeviceUpload reads it so that only one loop runs
        /// at a time.
        /// </summary>
        public bool CheckingObserve { get; private set; }
        string OKText = "OK";
        string Successful = "Successful";
        string SuccessfulDetail = "Biometric verification is successfully registered.";
        string ConfigFail = "Configurate Failed";
        string ConfigFailDetail = "Failed to configurate Biometric Verification, please try again.";
        public VerifySuccessful()
        {
            InitializeComponent();

            dynamic langPack;
            // Matching is by lowercase substring of the culture's display name: one containing
            // both "traditional" and "chinese" picks the traditional pack, one with only "chinese"
            // (such as "chinese (simplified, china)") picks the simplified pack, and anything else
            // falls back to English.
            if (System.Globalization.CultureInfo.CurrentUICulture.DisplayName.ToLower().IndexOf("traditional") > -1 && System.Globalization.CultureInfo.CurrentUICulture.DisplayName.ToLower().IndexOf("chinese") > -1)
            {
                langPack = Newtonsoft.Json.JsonConvert.DeserializeObject(lang.TCLangJson);
            }
            else if (System.Globalization.CultureInfo.CurrentUICulture.DisplayName.ToLower().IndexOf("chinese") > -1)
            {
                langPack = Newtonsoft.Json.JsonConvert.DeserializeObject(lang.SCLangJson);
            }
            else
            {
                langPack = Newtonsoft.Json.JsonConvert.DeserializeObject(lang.ENLangJson);
            }
            // The members are read dynamically from the parsed JSON, so each key used here must
            // exist in all three language packs.
            UnlockedLabel.Text = langPack.P4R1;
            Hints.Text = langPack.Hints;
            Close.Text = langPack.Finish;
            Reset.Text = langPack.Back;
            P4R1.Text = langPack.P4R2;
            P4R2.Text = langPack.P4R3;

            OKText = langPack.OK;
            BioConfigButton.Text = langPack.ConfigureBiometricVerification;
            Successful = langPack.ConfigureBiometricVerification;
            SuccessfulDetail = langPack.SuccessfulDetail;
            ConfigFail = langPack.ConfigurationFailed;
            ConfigFailDetail = langPack.ConfigurationFailedDetail;

            // Plain assignment replaces any earlier callback, so only the most recently
            // constructed page receives error requests.
            SharedLibrary.RequestBioCleanCallback = DisplayBioConfigError;
        }

        public void ResetTheApp(object sender, EventArgs e)
        {
            // Rebuilds the root as a new NavigationPage without a navigation bar, which drops this
            // page from the stack.
            MainPage mainPage = new MainPage();
            NavigationPage.SetHasNavigationBar(mainPage, false);
            Xamarin.Forms.Application.Current.MainPage = new NavigationPage(mainPage);
        }
        public void CloseApp(object sender, EventArgs e) => System.Diagnostics.Process.GetCurrentProcess().CloseMainWindow();

        void ConfigBio(object sender, EventArgs e) => DeviceUpload(SharedLibrary.LastVerificationCodeUpload);

        public void DeviceUpload(string Code)
        {
            // Restarts the fingerprint check on every tap, even when a polling loop is already
            // running.
            DependencyService.Get<IFingerprint>().FingerPrintChecking(null, null);
            
            try
            {
                // The guard stops a second tap from starting a second loop that would compete for
                // the same passCodeChecking flag.
                if (CheckingObserve == false)
                {
                    CheckingObserve = true;
                    // Runs on the thread pool so that the 200 ms sleeps never block the UI thread.
                    Task.Run(() => { CheckingObserveTask(); });
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex);
            }
        }

        /// <summary>
        /// Polls every 200 ms until the fingerprint check sets passCodeChecking; it stops at once if
        /// CheckingObserve is cleared.
        /// </summary>
        void CheckingObserveTask()
        {
            while (CheckingObserve)
            {
                if (!SharedLibrary.passCodeChecking)
                {
                    System.Threading.Thread.Sleep(200);
                }
                else
                {
                    // Clears the flag so the next check starts from false. Clearing
                    // CheckingObserve ends this loop and lets a later tap start a new one.
                    SharedLibrary.passCodeChecking = false;
                    CheckingObserve = false;

                    // When BioFailed is true, the loop simply ends and this method shows nothing.
                    if (!SharedLibrary.BioFailed)
                    {
                        // UploadDeviceID shows alerts and replaces the main page, so it is started
                        // on the UI thread.
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            UploadDeviceID(SharedLibrary.LastVerificationCodeUpload);
                        });
                    }
                }
            }
        }

        /// <summary>
        /// Does not throw to the caller: every failure, including a malformed URI or a network
        /// error, goes through the catch below.
        /// </summary>
        public async void UploadDeviceID(string Code)
        {
            var client = new HttpClient();
            FormUrlEncodedContent body;
            try
            {
                body = new FormUrlEncodedContent(new[]
                {
                   new KeyValuePair<string, string>("account", SharedLibrary.Account),
                   new KeyValuePair<string, string>("deviceId", SharedLibrary.DeviceID),
                   new KeyValuePair<string, string>("code", Code)
                });

                // The file name is appended by plain concatenation, so SelectedHostUrl needs a
                // trailing slash for it to become a path segment.
                var response = await client.PostAsync(new Uri(SharedLibrary.SelectedHostUrl + "BioConfiguration.php"), body);
                string res = await response.Content.ReadAsStringAsync();

                // Any non-2xx status takes the failure path, and the body that was already read is
                // ignored.
                if (response.IsSuccessStatusCode)
                {
                    MainThread.BeginInvokeOnMainThread(async () =>
                    {
                        dynamic resJson = Newtonsoft.Json.JsonConvert.DeserializeObject(res);
                        // The alert is awaited first, so the passcode is saved only after the user
                        // dismisses it.
                        await DisplayAlert(Successful, SuccessfulDetail, OKText);

                        // Expects a JSON object with a passcode field; the value is stored under
                        // BioPass, with the account under BioAccount.
                        Xamarin.Forms.Application.Current.Properties["BioPass"] = (string)resJson.passcode;
                        Xamarin.Forms.Application.Current.Properties["BioAccount"] = SharedLibrary.Account;
                        // Writes the properties to storage before the page is replaced.
                        await Xamarin.Forms.Application.Current.SavePropertiesAsync();

                        MainPage mainPage = new MainPage();
                        NavigationPage.SetHasNavigationBar(mainPage, false);
                        Xamarin.Forms.Application.Current.MainPage = new NavigationPage(mainPage);
                    });
                }
                else
                {
                    MainThread.BeginInvokeOnMainThread(async () =>
                    {
                        await DisplayAlert(ConfigFail, ConfigFailDetail, OKText);
                        MainPage mainPage = new MainPage();
                        NavigationPage.SetHasNavigationBar(mainPage, false);
                        Xamarin.Forms.Application.Current.MainPage = new NavigationPage(mainPage);
                    });
                }
            }
            catch (Exception)
            {
                // The failure alert and the return to MainPage are the same as for a rejected
                // response.
                MainThread.BeginInvokeOnMainThread(async () =>
                {
                    await DisplayAlert(ConfigFail, ConfigFailDetail, OKText);
                    MainPage mainPage = new MainPage();
                    NavigationPage.SetHasNavigationBar(mainPage, false);
                    Xamarin.Forms.Application.Current.MainPage = new NavigationPage(mainPage);
                });
            }
        }
        public void DisplayBioConfigError()
        {
            // Marshals to the UI thread, because the callback may be invoked from another thread.
            MainThread.BeginInvokeOnMainThread(async () =>
            {
                await DisplayAlert(ConfigFail, ConfigFailDetail, OKText);
                MainPage mainPage = new MainPage();
                NavigationPage.SetHasNavigationBar(mainPage, false);
                Xamarin.Forms.Application.Current.MainPage = new NavigationPage(mainPage);
            });
        }
    }
}
