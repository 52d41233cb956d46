/*
 * Checks an SMS verification code and then registers biometric unlock for the current account. The
 * constructor picks a language pack from the UI culture, loads its strings into the controls and
 * alert texts, and registers DisplayBioConfigError as SharedLibrary.RequestBioCleanCallback.
 * Verifying first asks the server whether the account is suspended, then posts the code to
 * api.php; on success it starts the platform fingerprint check and a background loop that waits on
 * SharedLibrary flags. When the check passes, DeviceUploadAsync sends the account, device id and
 * code to BioConfiguration.php, stores the returned passcode and returns to MainPage. Failures
 * show localized alerts, re-enable the verify button and shake the entry.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Xamarin.Essentials;

using Newtonsoft.Json;

namespace Unlock
{
    [Xamarin.Forms.Xaml.XamlCompilation(Xamarin.Forms.Xaml.XamlCompilationOptions.Compile)]
    public partial class BioConfigurationVerifyPage : ContentPage
    {
        /// <summary>
        /// English defaults; the constructor overwrites them with strings from the selected
        /// language pack.
        /// </summary>
        string InvalidText = "Invalid Verification Code";
        string OKText = "OK";
        string ConnectFail = "Connection Failure";
        string ConnectFailContent = "Please confirm if your device is connected to a stable network.";
        string SysLang = "en";

        string Successful = "Successful";
        string SuccessfulDetail = "Biometric verification is successfully registered.";
        string ConfigFail = "Configuration failed";
        string ConfigFailDetail = "Failed to configurate Biometric Verification, please try again.";

        /// <summary>
        /// These start empty and get text only from the language pack.
        /// </summary>
        string InvalidTextCodePlus10 = "";
        string InvalidTextSuspended = "";

        /// <summary>
        /// Holds the code read at verification time so the polling loop can upload the same code
        /// after the fingerprint check.
        /// </summary>
        string InputCode = "";


        public BioConfigurationVerifyPage()
        {
            InitializeComponent();


            // Matches on the lowercased culture display name. Both "traditional" and "chinese"
            // give "tc", for example "chinese (traditional, taiwan)". "chinese" alone gives "sc".
            // Anything else gives "en".
            if (System.Globalization.CultureInfo.CurrentUICulture.DisplayName.ToLower().IndexOf("traditional") > -1 && System.Globalization.CultureInfo.CurrentUICulture.DisplayName.ToLower().IndexOf("chinese") > -1)
            { // Traditional Chinese
                SysLang = "tc";
            }
            else if (System.Globalization.CultureInfo.CurrentUICulture.DisplayName.ToLower().IndexOf("chinese") > -1)
            { // Simple Chinese	
                SysLang = "sc";
            }
            else
            { // English  
                SysLang = "en";
            }

            // Reset each time this page is constructed.
            SharedLibrary.ErrorTime = 0;
            dynamic langPack;

            // "sc" has no case of its own and falls to default, which loads the simplified Chinese
            // pack.
            switch (SysLang)
            {
                case "en":
                    langPack = JsonConvert.DeserializeObject(lang.ENLangJson);
                    break;
                case "tc":
                    langPack = JsonConvert.DeserializeObject(lang.TCLangJson);
                    break;
                default:
                    langPack = JsonConvert.DeserializeObject(lang.SCLangJson);
                    break;
            }

            // langPack is dynamic, so each property name is resolved against the JSON at runtime,
            // not at compile time.
            VerifyCodeLabel.Text = langPack.VerifyCode;
            SMSVerifyEntry.Placeholder = langPack.EnterVerification;
            Hints.Text = langPack.Hints;
            GoBackButton.Text = langPack.Change;
            UnlockButton.Text = langPack.Verify;
            P3R1.Text = langPack.P3R1;
            GoBackLabel.Text = langPack.P3R2;
            InvalidText = langPack.P3R3;
            OKText = langPack.OK;
            ConnectFail = langPack.ConnectFail;
            ConnectFailContent = langPack.ConnectFailContent;
            Successful = langPack.Successful;
            SuccessfulDetail = langPack.SuccessfulDetail;
            ConfigFail = langPack.ConfigurationFailed;
            ConfigFailDetail = langPack.ConfigurationFailedDetail;
            InvalidTextCodePlus10 = langPack.InvalidCodePlus10;
            InvalidTextSuspended = langPack.InvalidTextSuspended;
            // Assignment replaces any handler registered earlier, so other code that invokes this
            // callback reaches the newest instance of this page.
            SharedLibrary.RequestBioCleanCallback = DisplayBioConfigError;
        }

        /// <summary>
        /// Button handler: logs the button caption, then runs the verification flow.
        /// </summary>
        public void UnlockRequest(object sender, EventArgs args)
        {
            Console.WriteLine(UnlockButton.Text);

            VerifyBio();
        }

        public void VerifyBio()
        {
            // Text is null when nothing was typed; verifyCode handles null as an invalid code. An
            // empty string is still sent to the server.
            InputCode = SMSVerifyEntry.Text;
            verifyCode(InputCode);
        }

        /// <summary>
        /// True while a polling loop runs; verifyCode checks it so that at most one loop starts.
        /// </summary>
        bool CheckingObserve = false;
        void CheckingObserveTask()
        {
            // Polls every 200 ms on a worker thread with no timeout until the fingerprint code
            // sets passCodeChecking. Clearing the flag consumes that signal, so a later check
            // needs a fresh one. If BioFailed is true, the loop ends without uploading and leaves
            // the button unchanged.
            while (CheckingObserve == true)
            {
                if (SharedLibrary.passCodeChecking == false)
                {
                    System.Threading.Thread.Sleep(200);
                }
                else
                {
                    SharedLibrary.passCodeChecking = false;
                    CheckingObserve = false;
                    if (SharedLibrary.BioFailed == false)
                    {
                        // The button and DeviceUploadAsync touch UI, so they run on the main
                        // thread. Disabling the button blocks a second submission during the
                        // upload. The returned task is not awaited.
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            UnlockButton.IsEnabled = false;
                            DeviceUploadAsync(InputCode);
                        });
                    }
                }
            }
        }

        /// <summary>
        /// async void: the caller does not wait, and errors after the first await surface only
        /// through this method's own try/catch.
        /// </summary>
        public async void verifyCode(string Code)
        {
            bool suspended = false;
            // Any failure of the suspension check is swallowed and leaves suspended false. Any
            // body containing "suspended" counts as suspended.
            try
            {
                HttpClient SuspClient = new HttpClient();
                FormUrlEncodedContent SuspValues = new FormUrlEncodedContent(new[] {
                    new KeyValuePair<string, string>("account", SharedLibrary.Account)
                });
                HttpResponseMessage SuspResponse = await SuspClient.PostAsync(new Uri(SharedLibrary.SelectedHostUrl + "suspiciouscheck.php"), SuspValues);
                if (SuspResponse.IsSuccessStatusCode)
                {
                    var vres = await SuspResponse.Content.ReadAsStringAsync();
                    Console.WriteLine("XXX->" + vres);
                    if (vres.IndexOf("suspended") > -1)
                    {
                        suspended = true;
                    }
                }
            }
            catch
            {

            }

            HttpClient VerifyClient = new HttpClient();
            try
            {

                // Null code: the alert and shake are posted to the main thread, and the method
                // returns without calling api.php. The suspension check has already run by this
                // point.
                if (Code == null)
                {
                    new System.Threading.Thread(new System.Threading.ThreadStart(() =>
                    {
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            DisplayAlert("", InvalidText, "OK");
                            ResetButton();
                            ErrorAccount();
                        });
                    })).Start();
                    return;

                }

                FormUrlEncodedContent VerifyValues = new FormUrlEncodedContent(new[] {
                    new KeyValuePair<string, string>("cmd", "check"),
                    new KeyValuePair<string, string>("account", SharedLibrary.Account),
                    new KeyValuePair<string, string>("code", Code)
                });
                // Records the code in SharedLibrary before the request, even if the request then
                // fails.
                SharedLibrary.LastVerificationCodeUpload = Code;
                
                HttpResponseMessage response = await VerifyClient.PostAsync(new Uri(SharedLibrary.SelectedHostUrl + "api.php"), VerifyValues);



                Console.WriteLine("R--->" + response.IsSuccessStatusCode);


                if (response.IsSuccessStatusCode)
                {
                    var res = await response.Content.ReadAsStringAsync();
                    Console.WriteLine("X--->" + res);


                    // Success is decided by substring, so either spelling anywhere in the body
                    // passes.
                    if(res.IndexOf("sucess")>-1 || res.IndexOf("success") > -1)//SUCCESS
                    {
                        // Starts the platform fingerprint check with null arguments; its result
                        // comes back only through the SharedLibrary flags polled below.
                        DependencyService.Get<IFingerprint>().FingerPrintChecking(null, null);


                        try
                        {
                            if (CheckingObserve == false)
                            {
                                CheckingObserve = true;
                                Task.Run(() =>
                                {
                                    CheckingObserveTask();
                                });
                            }
                        }
                        catch(Exception exception)
                        {
                            Console.WriteLine(exception);
                        }
                    }
                    else{
                        // Error count parsed from between "invalid_otp:" and the first "]".
                        // Example: "[invalid_otp:12]" gives start 1+12=13 and "]" at 15, so the
                        // length is 2, the text is "12" and the count is 12. A missing marker, an
                        // earlier "]" or non-numeric text makes Substring or Parse throw, and the
                        // count stays 0.
                        int code_error_num = 0;

                        try
                        {
                            //invalid_otp
                            code_error_num = int.Parse(res.Substring(res.IndexOf("invalid_otp:") + 12, res.IndexOf("]") - (res.IndexOf("invalid_otp:") + 12)));
                        }
                        catch
                        {
                            code_error_num = 0;
                        }
                        ResetButton();
                        ErrorAccount();

						// Suspension takes priority over the count. Only a count above 10 selects
						// the extra message, so exactly 10 shows an empty detail.
						if (suspended == true)
						{
                            await DisplayAlert(InvalidText, InvalidTextSuspended, OKText);
                        }
                        else if (code_error_num > 10)
						{
							await DisplayAlert(InvalidText, InvalidTextCodePlus10, OKText);
						}
						else
						{
                            await DisplayAlert(InvalidText, "", OKText);
						}
					}
                }
                else
                {
                    // Non-success HTTP status is reported as a connection failure, not as an
                    // invalid code.
                    await DisplayAlert(ConnectFail, ConnectFailContent + "\n", OKText);
                    ResetButton();
                    ErrorAccount();
                }
            }
            catch(Exception e)
            {
                // Exceptions from the request or body read end here; this path neither re-enables
                // the button nor shakes the entry.
                await DisplayAlert(ConnectFail, ConnectFailContent + "\n", OKText);
                Console.WriteLine(e);
            }
        }

        /// <summary>
        /// Called from CheckingObserveTask after a passed fingerprint check. It registers this
        /// device and finishes by replacing the root page in every branch.
        /// </summary>
        public async System.Threading.Tasks.Task DeviceUploadAsync(string Code)
        {
            HttpClient client = new HttpClient();
            try
            {
                FormUrlEncodedContent values = new FormUrlEncodedContent(new[] {
                new KeyValuePair<string, string>("account", SharedLibrary.Account),
                new KeyValuePair<string, string>("deviceId", SharedLibrary.DeviceID),
                new KeyValuePair<string, string>("code", Code)
                });


                HttpResponseMessage response = await client.PostAsync(new Uri(SharedLibrary.SelectedHostUrl + "BioConfiguration.php"), values);
                // The body is read before the status check but is parsed as JSON only on success.
                var res = await response.Content.ReadAsStringAsync();

                if (response.IsSuccessStatusCode)
                {

                    MainThread.BeginInvokeOnMainThread(async () =>
                    {
                        Console.WriteLine("ASCS-->" + response.StatusCode);
                        dynamic resJson = JsonConvert.DeserializeObject(res);

                        // DisplayAlert completes when the user dismisses it, so the passcode is
                        // stored only after that.
                        await DisplayAlert(Successful, SuccessfulDetail, OKText);

                        // The server's "passcode" value is kept under "BioPass" next to the
                        // account under "BioAccount". SavePropertiesAsync writes both to
                        // persistent storage.
                        string PassCode = resJson.passcode;

                        Application.Current.Properties["BioPass"] = PassCode;
                        Application.Current.Properties["BioAccount"] = SharedLibrary.Account;
                        await Application.Current.SavePropertiesAsync();


                        ResetButton();

                        // Replaces the whole root with a new NavigationPage, so there is no back
                        // stack to this page. The bar is hidden.
                        MainPage PMainPage = new MainPage();
                        NavigationPage.SetHasNavigationBar(PMainPage, false);
                        Application.Current.MainPage = new NavigationPage(PMainPage);

                    });

                }
                else
                {
                    // A rejected upload shows the configuration failure and still leaves for
                    // MainPage.
                    MainThread.BeginInvokeOnMainThread(async () =>
                    {
                        //Failed
                        await DisplayAlert(ConfigFail, ConfigFailDetail, OKText);
                        ResetButton();

                        MainPage PMainPage = new MainPage();
                        NavigationPage.SetHasNavigationBar(PMainPage, false);
                        Application.Current.MainPage = new NavigationPage(PMainPage);
                    });

                }

            }
            catch (Exception e)
            {
                // Network or JSON errors end the same way as a rejected upload.
                MainThread.BeginInvokeOnMainThread(async () =>
                {
                    await DisplayAlert(ConfigFail, ConfigFailDetail, OKText);
                    ResetButton();

                    MainPage PMainPage = new MainPage();
                    NavigationPage.SetHasNavigationBar(PMainPage, false);
                    Application.Current.MainPage = new NavigationPage(PMainPage);
                });

            }
        }

        /// <summary>
        /// Invoked through SharedLibrary.RequestBioCleanCallback, possibly off the UI thread, so
        /// all work is posted to the main thread.
        /// </summary>
        public void DisplayBioConfigError()
        {

            MainThread.BeginInvokeOnMainThread(async () =>
            {
                //Failed
                await DisplayAlert(ConfigFail, ConfigFailDetail, OKText);
                ResetButton();

                MainPage PMainPage = new MainPage();
                NavigationPage.SetHasNavigationBar(PMainPage, false);
                Application.Current.MainPage = new NavigationPage(PMainPage);
            });
        }
        
        /// <summary>
        /// Returns to the request page by swapping the root page, leaving the verify button
        /// re-enabled.
        /// </summary>
        public void GoBack(object sender, EventArgs e)
        {
            ResetButton();
            BioConfigurationRequestPage PBioConfigurationRequestPage = new BioConfigurationRequestPage();
            NavigationPage.SetHasNavigationBar(PBioConfigurationRequestPage, false);
            Application.Current.MainPage = new NavigationPage(PBioConfigurationRequestPage);
        }

        /// <summary>
        /// Starts a new thread only to post back to the main thread, so re-enabling happens
        /// asynchronously and after the current UI work.
        /// </summary>
        public void ResetButton()
        {
            new System.Threading.Thread(new System.Threading.ThreadStart(() =>
            {

                Device.BeginInvokeOnMainThread(() =>
                {
                    UnlockButton.IsEnabled = true;
                });

            })).Start();
        }

        /// <summary>
        /// Shakes the entry: it moves up 5 units and back, twice, at 250 ms per step, about one
        /// second in total.
        /// </summary>
        public void ErrorAccount()
        {
            new System.Threading.Thread(new System.Threading.ThreadStart(() =>
            {

                Device.BeginInvokeOnMainThread(async () =>
                {
                    await SMSVerifyEntry.TranslateTo(0, -5, 250);
                    await SMSVerifyEntry.TranslateTo(0, 0, 250);
                    await SMSVerifyEntry.TranslateTo(0, -5, 250);
                    await SMSVerifyEntry.TranslateTo(0, 0, 250);
                });

            })).Start();
        }
    }
}
