/*
 * Drives a login-ID screen that asks a remote host to send a one-time code by SMS, or unlocks
 * through biometric verification, and moves the user to the next page based on each reply. The
 * constructor picks one of three language JSON tables by the UI culture name, loads labels and
 * alert texts into fields, restores the last account and shows the biometric button only when a
 * stored BioPass value is non-empty. Request runs three calls in order: a rate-limit check
 * (falling back to a local 120-second throttle when the check cannot be reached), a
 * suspended-account check, and the code request itself. BioVerify runs the same suspended check,
 * starts a platform fingerprint prompt and polls shared flags on a background task, after which
 * SendBioRequest posts a hash to the host. State is shared through SharedLibrary (account, last
 * request time, error counter, host URLs, biometric flags) and the app's persisted Properties.
 */
using System;
using System.IO;
using System.Net.Http;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Newtonsoft.Json;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Text;

namespace Unlock
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class RequestPage : ContentPage
    {
        /// <summary>
        /// True while the CheckingObserveTask polling loop runs. BioVerify starts a loop only when
        /// this is false, so repeated taps do not start a second loop. The loop itself clears it
        /// once the fingerprint check reports back.
        /// </summary>
        public bool CheckingObserve
        {
            get;
            private set;
        }


        /// <summary>
        /// Alert captions and messages. Each one is overwritten in the constructor from the
        /// selected language table, so these literals only hold until the constructor finishes.
        /// </summary>
        string RequestFail = "Request Failed";
        string RequestFail1 = "Please input a valid Login ID.";
        string RequestFail2 = "For any assistances, please contact us during the office hours.";
        string OKText = "OK";
        string Cancel = "Cancel";
        string TooFrequent = "Sorry, your SMS requests are too frequent. Please try again later.";
        string ConnectFail = "Connection Failure";
        string ConnectFailContent = "Please confirm if your device is connected to a stable network.";
        string ResetPasswordText = "Reset MT4 Password";


        /// <summary>
        /// Verbatim string: the line break inside the literal is part of the text shown in the
        /// alert.
        /// </summary>
        string RequestFailLocked = @"We noticed that you were failed to authenticate with the OTP or login with the incorrect password too many times. Please reset your account password, and then proceed the authentication again.
For any assistances, please contact us during the office hours.";

        string ResetPasswordSuccessful = @"An email has been sent to your registered email address if the Login ID is valid. Please follow the instruction to reset the account password.
For any assistances, please contact us during the office hours.";

        /// <summary>
        /// Shown when the stored BioAccount is missing or differs from the entered ID, and also
        /// when the host rejects a biometric request.
        /// </summary>
        string BioAccountModified =
@"Biometric Verification is not applied for this Login ID or the Login ID did not configure with this device. OTP verification is applicable for Two-factor verification, or you can configure Biometric Verification for this Login ID again.";


        string BioVerifyFailed = "Verification failed";
        string BioVerifyFailedDetail = "Please lockdown your device and then configure the Biometric Verification in MT4 Authenticator again. Before that, OTP verification is applicable for Two-factor verification.";
        string RequestTooMany = "Too many requests. Please try again later";

        /// <summary>
        /// Loads localized texts, registers the biometric-failure callback and restores the saved
        /// account before the user can tap anything.
        /// </summary>
        public RequestPage()
        {
            InitializeComponent();
            dynamic json;
            // The traditional test must come first, because a traditional Chinese display name
            // also contains "chinese" and would otherwise match the simplified branch. For
            // example, "Chinese (Traditional, Taiwan)" selects TC, "Chinese (Simplified, China)"
            // selects SC, and any other name selects EN.
            if (System.Globalization.CultureInfo.CurrentUICulture.DisplayName.ToLower().IndexOf("traditional") > -1 && System.Globalization.CultureInfo.CurrentUICulture.DisplayName.ToLower().IndexOf("chinese") > -1)
            {
                json = JsonConvert.DeserializeObject(lang.TCLangJson);
            }
            else if (System.Globalization.CultureInfo.CurrentUICulture.DisplayName.ToLower().IndexOf("chinese") > -1)
            {
                json = JsonConvert.DeserializeObject(lang.SCLangJson);
            }
            else
            {
                json = JsonConvert.DeserializeObject(lang.ENLangJson);
            }
            // The table is read as a dynamic object, so each member is looked up by name at run
            // time and assigned to a string property.
            Account.Text = json.Account;
            AccountEntry.Placeholder = json.LoginAccount;
            Hints.Text = json.Hints;
            ReqesutButton.Text = json.Request;
            P2R1.Text = json.P2R1;
            P2R2.Text = json.P2R2;
            OKText = json.OK;
            RequestFail = json.RequestFail;
            // Forced to empty, so the invalid-ID alert shows a blank first line followed by
            // RequestFail2.
            RequestFail1 = "";
            RequestFail2 = json.RequestFailLoginContent2;
            TooFrequent = json.SMSRequestFrequent;
            ConnectFail = json.ConnectFail;
            ConnectFailContent = json.ConnectFailContent;
            BioVerifyButton.Text = json.BiometricVerification;
            RequestFailLocked = json.RequestFailLocked;
            ResetPasswordText = json.ResetPassword;
            ResetPasswordSuccessful = json.ResetPasswordRequestSuccessful;
            Cancel = json.Cancel;
            GoBackButton.Text = json.GoBack;
            BioAccountModified = json.BioAccountModified;
            BioVerifyFailed = json.VerifyFailed;
            BioVerifyFailedDetail = json.VerifyFailedBioDetail;
            RequestTooMany = json.RequestTooMany;

            // Any code that reads SharedLibrary.RequestBioCleanCallback can now raise this page's
            // biometric-failure alert.
            SharedLibrary.RequestBioCleanCallback = displayBioClean;

            // Also reset to zero after every connection failure below.
            SharedLibrary.ErrorTime = 0;

            if (SharedLibrary.Account != "")
            {
                AccountEntry.Text = SharedLibrary.Account;
            }
            // Runs after the SharedLibrary check, so a persisted "Account" value overrides it and
            // is copied back into SharedLibrary.
            if (Application.Current.Properties.ContainsKey("Account"))
            {
                string Account = Application.Current.Properties["Account"].ToString();
                AccountEntry.Text = Account;
                SharedLibrary.Account = Account;
            }

            // Hidden and disabled by default. It becomes usable only when a BioPass entry exists
            // and its string is non-empty.
            BioVerifyButton.Opacity = 0;
            BioVerifyButton.IsEnabled = false;
            if (Application.Current.Properties.ContainsKey("BioPass"))
            {
                if (Application.Current.Properties["BioPass"].ToString() != "")
                {
                    BioVerifyButton.Opacity = 1;
                    BioVerifyButton.IsEnabled = true;
                }
            }
        }
        /// <summary>
        /// The button is disabled before the request starts, so a second tap cannot launch another
        /// Request while the first is still awaiting. Request's failure and navigation paths call
        /// ResetButton to re-enable it.
        /// </summary>
        public void SendRequest(object sender, EventArgs args)
        {
            ReqesutButton.IsEnabled = false;
            Request(AccountEntry.Text);
        }
        /// <summary>
        /// Shows the too-frequent alert with a wait time supplied by the caller; for example, "45"
        /// gives "... (45s).".
        /// </summary>
        public async System.Threading.Tasks.Task RemoteSMSRequestLimitError(string Time)
        {
            await DisplayAlert(RequestFail, TooFrequent + " (" + Time + "s).", OKText);
        }
        /// <summary>
        /// Steps run in this order: rate-limit check, optional local throttle, suspended check,
        /// then the code request. Any stop along the way re-enables the button and shows an alert
        /// or replaces the root page.
        /// </summary>
        public async void Request(string Account)
        {
            // Tests the entry itself rather than the parameter, and rejects only null. An empty
            // string goes on to the server calls.
            if (AccountEntry.Text == null)
            {
                ResetButton();
                ErrorAccount();
                await DisplayAlert(RequestFail, RequestFail1 + "\n" + RequestFail2, OKText);
                return;
            }

            // Stored before the checks, because ResetPassword and the following pages read the
            // account from SharedLibrary.
            SharedLibrary.Account = Account;

            bool NeedSend = false;

            string currentTimestamp = DateTimeOffset.UtcNow.ToUnixTimeSeconds().ToString();
            // The token is the MD5 of apiKey + account + timestamp. The same timestamp string is
            // sent as "time" with each call, so all three requests share one token.
            string apikey = SharedLibrary.apiKey + Account + currentTimestamp;
            try
            {
                apikey = SharedLibrary.ComputeMD5Hash(apikey);
            }
            catch
            {
                // If hashing throws, the requests still go out with an empty token.
                apikey = "";
            }

            // A reply containing either spelling of success skips the local throttle. Any other
            // successful reply is treated as a limit message whose wait seconds follow the first
            // "-"; for example, "limit-45" yields "45". A reply with no "-" gives IndexOf -1, so
            // Substring(0) shows the whole reply.
            try
            {
                var httpclient = new HttpClient();

                HttpResponseMessage response = await httpclient.GetAsync(new Uri(SharedLibrary.SelectedHostUrl + "SMSRestriction.php?account=" + Account + "&token=" + apikey + "&time=" + currentTimestamp));

                if (response.IsSuccessStatusCode)
                {
                    String result = await response.Content.ReadAsStringAsync();

                    if (result.IndexOf("sucess") > -1 || result.IndexOf("success") > -1)
                    {
                        NeedSend = false;
                    }
                    else
                    {
                        string timeWaiting = result.Substring(result.IndexOf("-") + 1);
                        await DisplayAlert(RequestFail, TooFrequent + " (" + timeWaiting + "s).", OKText);
                        ResetButton();
                        return;
                    }
                }
                else
                {
                    // A non-success status, or an exception below, means the remote limit is
                    // unknown, so the local throttle decides instead.
                    NeedSend = true;
                }
            }
            catch
            {
                NeedSend = true;
            }

            if (NeedSend)
            {
                long currentTime = new DateTimeOffset(DateTime.UtcNow).ToUnixTimeSeconds();
                // Example: LastRequestTime 1000 and now 1050 gives 50 < 120, so the alert says
                // 70s. The time is recorded only when the request is allowed, and only on this
                // fallback path.
                bool pass = currentTime - SharedLibrary.LastRequestTime >= 120;
                if (!pass)
                {
                    await DisplayAlert(RequestFail, TooFrequent + " (" + (120 - (currentTime - SharedLibrary.LastRequestTime)).ToString() + "s).", OKText);
                    ResetButton();
                    return;
                }
                SharedLibrary.LastRequestTime = currentTime;
            }


            // Only a reply containing "suspended" stops the flow here. A failed status, another
            // reply or any exception (swallowed by the empty catch) lets the code request go
            // ahead.
            var suspiciouscheckclient = new HttpClient();

            try
            {
                var suspiciouscheckdataContent = new FormUrlEncodedContent(new[]
                {
                    new KeyValuePair<string, string>("account", Account),
                    new KeyValuePair<string, string>("token", apikey),
                    new KeyValuePair<string, string>("time", currentTimestamp),
                });

                var suspiciouscheckresponse = await suspiciouscheckclient.PostAsync(new Uri(SharedLibrary.SelectedHostUrl + "suspiciouscheck.php"), suspiciouscheckdataContent);

                if (suspiciouscheckresponse.IsSuccessStatusCode)
                {
                    String suspiciouscheckresult = await suspiciouscheckresponse.Content.ReadAsStringAsync();

                    if (suspiciouscheckresult.IndexOf("suspended") > -1)
                    {
                        ResetButton();

                        ErrorAccount();

                        // The two-button DisplayAlert returns true for the reset button. Reset
                        // shows the overlay and hides the buttons, waits for ResetPassword, then
                        // returns to MainPage; Cancel returns to MainPage directly.
                        if (await DisplayAlert(RequestFail, RequestFailLocked, ResetPasswordText, Cancel))
                        {
                            // The UI change is queued to the main thread from a new thread, so it
                            // is not applied synchronously before ResetPassword starts.
                            new System.Threading.Thread(new System.Threading.ThreadStart(() =>
                            {
                                Device.BeginInvokeOnMainThread(() =>
                                {
                                    overlay.IsVisible = true;
                                    ReqesutButton.IsVisible = false;
                                    BioVerifyButton.IsVisible = false;
                                });
                            })).Start();

                            await ResetPassword(SharedLibrary.Account);

                            // Setting Application.Current.MainPage to a new NavigationPage
                            // replaces the whole stack, so this page cannot be reached by going
                            // back.
                            var mainPage = new MainPage();
                            NavigationPage.SetHasNavigationBar(mainPage, false);
                            Application.Current.MainPage = new NavigationPage(mainPage);
                            return;
                        }

                        var mainPage2 = new MainPage();
                        NavigationPage.SetHasNavigationBar(mainPage2, false);
                        Application.Current.MainPage = new NavigationPage(mainPage2);
                        return;
                    }
                }
            }
            catch
            {

            }

            var content = new HttpClient();

            try
            {
                // cmd=key asks the host to issue the code, with the same account, token and time
                // as the checks above.
                var dataContent = new FormUrlEncodedContent(new[]
                {
                            new KeyValuePair<string, string>("cmd", "key"),
                            new KeyValuePair<string, string>("account", Account),
                            new KeyValuePair<string, string>("token", apikey),
                            new KeyValuePair<string, string>("time", currentTimestamp),
                        });

                var response = await content.PostAsync(new Uri(SharedLibrary.SelectedHostUrl + "api.php"), dataContent);

                if (response.IsSuccessStatusCode)
                {

                    String result = await response.Content.ReadAsStringAsync();

                    if (result.IndexOf("sucess") > -1 || result.IndexOf("success") > -1)
                    {
                        // The account is persisted and saved before navigation, so the constructor
                        // can restore it the next time this page is built.
                        Application.Current.Properties["Account"] = Account;

                        await Application.Current.SavePropertiesAsync();

                        ResetButton();

                        var verifyPage = new VerifyPage();
                        NavigationPage.SetHasNavigationBar(verifyPage, false);
                        Application.Current.MainPage = new NavigationPage(verifyPage);
                    }
                    else if (result.IndexOf("lock account") > -1)
                    {
                        // A "lock account" reply is handled the same way as a suspended reply from
                        // the earlier check.
                        ResetButton();

                        ErrorAccount();

                        if (await DisplayAlert(RequestFail, RequestFailLocked, ResetPasswordText, Cancel))
                        {
                            new System.Threading.Thread(new System.Threading.ThreadStart(() =>
                            {
                                Device.BeginInvokeOnMainThread(() =>
                                {
                                    overlay.IsVisible = true;
                                    ReqesutButton.IsVisible = false;
                                    BioVerifyButton.IsVisible = false;
                                });
                            })).Start();

                            await ResetPassword(SharedLibrary.Account);

                            var mainPage = new MainPage();
                            NavigationPage.SetHasNavigationBar(mainPage, false);
                            Application.Current.MainPage = new NavigationPage(mainPage);
                            return;
                        }

                        var mainPage2 = new MainPage();
                        NavigationPage.SetHasNavigationBar(mainPage2, false);
                        Application.Current.MainPage = new NavigationPage(mainPage2);
                        return;
                    }
                    else if (result.IndexOf("reject_request_limit") > -1)
                    {
                        // Host-side request limit: the alert is shown and the user stays on this
                        // page.
                        ResetButton();

                        ErrorAccount();

                        await DisplayAlert(RequestFail, RequestTooMany, OKText);
                    }
                    else
                    {
                        // Any other reply is treated as an invalid Login ID.
                        ResetButton();

                        ErrorAccount();

                        await DisplayAlert(RequestFail, RequestFail1 + "\n" + RequestFail2, OKText);
                    }
                }
                else
                {
                    ResetButton();

                    ErrorAccount();

                    SharedLibrary.ErrorTime = 0;

                    // The status code name is appended to the message, for example "NotFound".
                    await DisplayAlert(ConnectFail, ConnectFailContent + "\n" + response.StatusCode.ToString(), OKText);
                }
            }
            catch (Exception exception)
            {
                // Network errors and other exceptions from the call or the reply handling end here
                // with a generic connection alert.
                ResetButton();

                ErrorAccount();

                SharedLibrary.ErrorTime = 0;

                await DisplayAlert(ConnectFail, ConnectFailContent + "\n", OKText);
            }
        }

        /// <summary>
        /// Sends a GET request to ResetPasswordUrl with the login and a fixed code. Any success
        /// status shows ResetPasswordSuccessful whatever the body says. Failures re-enable the
        /// button, shake the entry and show a connection alert.
        /// </summary>
        public async System.Threading.Tasks.Task ResetPassword(string Account)
        {
            var suspiciouscheckclient = new HttpClient();

            try
            {
                HttpResponseMessage response = await suspiciouscheckclient.GetAsync(new Uri(SharedLibrary.ResetPasswordUrl + "?login=" + Account + "&code=RESET_CODE_PLACEHOLDER"));

                if (response.IsSuccessStatusCode)
                {
                    String result = await response.Content.ReadAsStringAsync();

                    await DisplayAlert("", ResetPasswordSuccessful, OKText);
                }
                else
                {
                    ResetButton();

                    ErrorAccount();

                    SharedLibrary.ErrorTime = 0;

                    await DisplayAlert(ConnectFail, ConnectFailContent, OKText);
                }
            }
            catch (Exception exception)
            {
                ResetButton();

                ErrorAccount();

                SharedLibrary.ErrorTime = 0;

                await DisplayAlert(ConnectFail, ConnectFailContent + "\n", OKText);
            }

            // Runs on every path: it hides the overlay and re-enables both buttons. It does not
            // undo the IsVisible=false that callers set on the buttons.
            new System.Threading.Thread(new System.Threading.ThreadStart(() =>
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    overlay.IsVisible = false;
                    ReqesutButton.IsEnabled = true;
                    BioVerifyButton.IsEnabled = true;
                });
            })).Start();
        }

        /// <summary>
        /// Fire-and-forget shake: four up-and-back cycles of 5 units, each leg 250 ms, about two
        /// seconds in total. Callers do not wait for it.
        /// </summary>
        public void ErrorAccount()
        {
            new System.Threading.Thread(new System.Threading.ThreadStart(() =>
            {
                Device.BeginInvokeOnMainThread(async () =>
                {
                    await AccountEntry.TranslateTo(0, -5, 250);
                    await AccountEntry.TranslateTo(0, 0, 250);
                    await AccountEntry.TranslateTo(0, -5, 250);
                    await AccountEntry.TranslateTo(0, 0, 250);
                    await AccountEntry.TranslateTo(0, -5, 250);
                    await AccountEntry.TranslateTo(0, 0, 250);
                    await AccountEntry.TranslateTo(0, -5, 250);
                    await AccountEntry.TranslateTo(0, 0, 250);
                });
            })).Start();
        }
        /// <summary>
        /// Re-enables only the request button. The biometric button's state is left unchanged.
        /// </summary>
        public void ResetButton()
        {
            new System.Threading.Thread(new System.Threading.ThreadStart(() =>
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    ReqesutButton.IsEnabled = true;
                });
            })).Start();
        }
        /// <summary>
        /// Guards run in order: BioPass must exist and be non-empty, otherwise the method returns
        /// silently, and any exception while reading it also returns. Then BioAccount must exist
        /// and exactly match the entry text. After that come the suspended check and the
        /// fingerprint prompt.
        /// </summary>
        public async void BioVerify(object sender, EventArgs e)
        {
            try
            {
                if (!Application.Current.Properties.ContainsKey("BioPass"))
                {
                    return;
                }
                if (Application.Current.Properties["BioPass"].ToString() == "")
                {
                    return;
                }
            }
            catch
            {
                return;
            }

            if (!Application.Current.Properties.ContainsKey("BioAccount"))
            {
                Device.BeginInvokeOnMainThread(async () =>
                {
                    await DisplayAlert(RequestFail, BioAccountModified, OKText);
                });
                return;
            }

            // An exact, case-sensitive string comparison; a null entry text never matches.
            if (AccountEntry.Text != Application.Current.Properties["BioAccount"].ToString())
            {
                Device.BeginInvokeOnMainThread(async () =>
                {
                    await DisplayAlert(RequestFail, BioAccountModified, OKText);
                });
                return;
            }

            SharedLibrary.Account = AccountEntry.Text;

            // Unlike Request, this check posts only the account, with no token or time.
            var suspiciouscheckclient = new HttpClient();

            try
            {
                var suspiciouscheckdataContent = new FormUrlEncodedContent(new[]
                {
                    new KeyValuePair<string, string>("account", SharedLibrary.Account),
                });

                var suspiciouscheckresponse = await suspiciouscheckclient.PostAsync(new Uri(SharedLibrary.SelectedHostUrl + "suspiciouscheck.php"), suspiciouscheckdataContent);

                if (suspiciouscheckresponse.IsSuccessStatusCode)
                {
                    String suspiciouscheckresult = await suspiciouscheckresponse.Content.ReadAsStringAsync();

                    if (suspiciouscheckresult.IndexOf("suspended") > -1)
                    {
                        ResetButton();

                        ErrorAccount();

                        if (await DisplayAlert(RequestFail, RequestFailLocked, ResetPasswordText, Cancel))
                        {
                            new System.Threading.Thread(new System.Threading.ThreadStart(() =>
                            {
                                Device.BeginInvokeOnMainThread(() =>
                                {
                                    overlay.IsVisible = true;
                                    ReqesutButton.IsVisible = false;
                                    BioVerifyButton.IsVisible = false;
                                });
                            })).Start();

                            await ResetPassword(SharedLibrary.Account);

                            var mainPage = new MainPage();
                            NavigationPage.SetHasNavigationBar(mainPage, false);
                            Application.Current.MainPage = new NavigationPage(mainPage);
                            return;
                        }

                        var mainPage2 = new MainPage();
                        NavigationPage.SetHasNavigationBar(mainPage2, false);
                        Application.Current.MainPage = new NavigationPage(mainPage2);
                        return;
                    }
                }
            }
            catch
            {

            }

            // Starts the platform fingerprint check with two null arguments. Its outcome comes
            // back through SharedLibrary.passCodeChecking and SharedLibrary.BioFailed, which
            // CheckingObserveTask polls.
            var fingerPrint = DependencyService.Get<IFingerprint>();
            fingerPrint.FingerPrintChecking(null, null);

            try
            {
                if (!CheckingObserve)
                {
                    CheckingObserve = true;
                    System.Threading.Tasks.Task.Run(() =>
                    {
                        // Polling runs on a thread-pool thread, so the blocking Sleep does not
                        // freeze the UI.
                        CheckingObserveTask();
                    });
                }
            }
            catch (Exception exception)
            {
                Console.WriteLine(exception);
            }
        }
        /// <summary>
        /// Checks passCodeChecking every 200 ms, with no timeout. When the flag is set, it clears
        /// both flags and, only if BioFailed is false, calls SendBioRequest on the main thread. If
        /// BioFailed is true, the loop simply ends.
        /// </summary>
        private void CheckingObserveTask()
        {
            while (CheckingObserve)
            {
                if (SharedLibrary.passCodeChecking)
                {
                    SharedLibrary.passCodeChecking = false;
                    CheckingObserve = false;
                    if (SharedLibrary.BioFailed == false)
                    {
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            SendBioRequest(SharedLibrary.Account);
                        });
                    }
                }
                else
                {
                    System.Threading.Thread.Sleep(200);
                }
            }
        }
        /// <summary>
        /// Hides the biometric button by setting its opacity only, leaving it enabled, and shows
        /// the verification-failed alert on the main thread.
        /// </summary>
        public void displayBioClean()
        {
            new System.Threading.Thread(new System.Threading.ThreadStart(() =>
            {
                Device.BeginInvokeOnMainThread(async () =>
                {
                    BioVerifyButton.Opacity = 0;
                    await DisplayAlert(BioVerifyFailed, BioVerifyFailedDetail, OKText);
                });
            })).Start();
        }
        /// <summary>
        /// biocode is the uppercase hex MD5 of the ASCII bytes of the uppercased string BioPass + "
        /// " + timestamp + account + " " + DeviceID. For example, BioPass "ab", time "100", account
        /// "7" and device "d" give "AB 1007 D" before hashing. Unix seconds from DateTimeOffset.Now
        /// equal those from UtcNow.
        /// </summary>
        public async void SendBioRequest(string Account)
        {
            var httpclient = new HttpClient();

            try
            {
                var currentTimestamp = DateTimeOffset.Now.ToUnixTimeSeconds().ToString();
                string biocodemd5 = Application.Current.Properties["BioPass"].ToString() + " " + currentTimestamp + Account + " " + SharedLibrary.DeviceID;
                var bytes = Encoding.ASCII.GetBytes(biocodemd5.ToUpper());
                var hash = MD5.Create().ComputeHash(bytes);
                var biocode = BitConverter.ToString(hash).Replace("-", "");

                var dataContent = new FormUrlEncodedContent(new[]
                {
                        new KeyValuePair<string, string>("biocode", biocode),
                        new KeyValuePair<string, string>("account", Account),
                        new KeyValuePair<string, string>("time", currentTimestamp)
                    });

                var response = await httpclient.PostAsync(new Uri(SharedLibrary.SelectedHostUrl + "Biounlock.php"), dataContent);
                // A non-success status gives an empty result, which leads to the failure branch
                // below.
                String result = response.IsSuccessStatusCode ? await response.Content.ReadAsStringAsync() : "";

                if (result.IndexOf("sucess") > -1 || result.IndexOf("success") > -1)
                {
                    // Success persists the account the same way Request does, then goes straight
                    // to VerifySuccessful without an OTP step.
                    SharedLibrary.Account = Account;
                    Application.Current.Properties["Account"] = Account;

                    await Application.Current.SavePropertiesAsync();

                    ResetButton();

                    var verifySuccessful = new VerifySuccessful();
                    NavigationPage.SetHasNavigationBar(verifySuccessful, false);
                    Application.Current.MainPage = new NavigationPage(verifySuccessful);
                }
                else
                {
                    // Any reply without a success word is reported as an unconfigured or changed
                    // biometric account.
                    ResetButton();

                    ErrorAccount();

                    SharedLibrary.ErrorTime = 0;

                    await DisplayAlert(RequestFail, BioAccountModified, OKText);
                }
            }
            catch (Exception exception)
            {
                ResetButton();

                ErrorAccount();

                SharedLibrary.ErrorTime = 0;

                await DisplayAlert(ConnectFail, ConnectFailContent + "\n", OKText);
            }
        }

        /// <summary>
        /// Re-enables the request button and replaces the root with a fresh MainPage rather than
        /// popping this page.
        /// </summary>
        private void GoBack(object sender, EventArgs e)
        {
            ResetButton();

            var mainPage = new MainPage();
            NavigationPage.SetHasNavigationBar(mainPage, false);
            Application.Current.MainPage = new NavigationPage(mainPage);
        }
    }
}
