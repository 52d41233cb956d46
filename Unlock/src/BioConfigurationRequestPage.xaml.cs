/*
 * A Xamarin.Forms page takes a login ID and asks the server to start a key request for that
 * account, sending the user on to BioConfigurationVerifyPage when the server reports success. The
 * constructor picks a JSON language pack from the current UI culture and fills in the labels and
 * alert texts. Request makes three calls in a fixed order: an SMS rate check (falling back to a
 * local 120-second throttle if that call fails), a suspicious-account check, and a key request to
 * api.php. Data is shared with other pages through SharedLibrary.Account, SelectedHostUrl,
 * LastRequestTime and ErrorTime, and the account is also stored in the "Account" application
 * property. SendRequest disables the button, and each exit path of Request re-enables it through
 * ResetButton.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Unlock
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class BioConfigurationRequestPage : ContentPage
    {
        /// <summary>
        /// These are the alert texts used by Request and ResetPassword. The constructor replaces
        /// every one of them with a value from the selected language pack.
        /// </summary>
        private String RequestFail = "Request Failed";
        private String RequestFail1 = "Please input a valid Login ID.";
        private String RequestFail2 = "For any assistances, please contact us during the office hours.";
        private String OKText = "OK";
        private String Cancel = "Cancel";
        private String TooFrequent = ("Sorry, your SMS requests are too frequent. Please try again later.");
        private String ConnectFail = "Connection Failure";
        private String ConnectFailContent = "Please confirm if your device is connected to a stable network.";
        private String ResetPasswordText = "Reset MT4 Password";
        /// <summary>
        /// This text is shown with Reset/Cancel choices when the suspicious check reports
        /// "suspended".
        /// </summary>
        private String RequestFailLocked = "We noticed that you were failed to authenticate with the OTP or login with the incorrect password too many times. Please reset your account password, and then proceed the authentication again.\n" +
                                                "For any assistances, please contact us during the office hours.";
        private String ResetPasswordSuccessful = "An email has been sent to your registered email address if the Login ID is valid. Please follow the instruction to reset the account password.\n" +
                                                "For any assistances, please contact us during the office hours.";
        public BioConfigurationRequestPage()
        {
            InitializeComponent();

            dynamic langPack;
            
            // The language pack is chosen by lowercase matches on the culture display name.
            // "traditional" with "chinese" gives TC, "traditional" alone gives EN, "chinese" alone
            // gives SC, and anything else gives EN. For example, "chinese (traditional, taiwan)"
            // contains both words, so TC is used.
            if (System.Globalization.CultureInfo.CurrentUICulture.DisplayName.ToLower().IndexOf("traditional") > -1)
            {
                if (System.Globalization.CultureInfo.CurrentUICulture.DisplayName.ToLower().IndexOf("chinese") > -1)
                {
                    langPack = JsonConvert.DeserializeObject(lang.TCLangJson);
                }
                else
                {
                    langPack = JsonConvert.DeserializeObject(lang.ENLangJson);
                }
            }
            else if (System.Globalization.CultureInfo.CurrentUICulture.DisplayName.ToLower().IndexOf("chinese") > -1)
            {
                langPack = JsonConvert.DeserializeObject(lang.SCLangJson);
            }
            else
            {
                langPack = JsonConvert.DeserializeObject(lang.ENLangJson);
            }

            // Each value is read by dynamic member access on the parsed JSON, so the property
            // names here must match the keys in the pack.
            Account.Text = langPack.Account;
            AccountEntry.Placeholder = langPack.LoginAccount;
            Hints.Text = langPack.Hints;
            ReqesutButton.Text = langPack.Request;
            P2R1.Text = langPack.ConfigurationRequestHints;
            P2R2.Text = langPack.P2R2;
            GoBackButton.Text = langPack.GoBack;




            OKText = langPack.OK;
            RequestFail = langPack.RequestFail;
            RequestFail1 = langPack.RequestFailLoginContent;
            RequestFail2 = langPack.RequestFailLoginContent2;
            TooFrequent = langPack.SMSRequestFrequent;
            ConnectFail = langPack.ConnectFail;
            ConnectFailContent = langPack.ConnectFailContent;
            RequestFailLocked = langPack.RequestFailLocked;
            ResetPasswordText = langPack.ResetPassword;
            ResetPasswordSuccessful = langPack.ResetPasswordRequestSuccessful;
            // The Cancel choice of the locked-account alert reuses the GoBack label.
            Cancel = langPack.GoBack;

            // The error counter is cleared every time this page is built, and again on each
            // connection failure below.
            SharedLibrary.ErrorTime = 0;

            // The field is prefilled in order: the in-memory account first, then the saved
            // "Account" property, which overrides it when present.
            if (SharedLibrary.Account != "")
            {
                AccountEntry.Text = SharedLibrary.Account;
            }

            if (Application.Current.Properties.ContainsKey("Account"))
            {
                String Account = Application.Current.Properties["Account"].ToString();
                AccountEntry.Text = Account;
            }
            
        }

        /// <summary>
        /// The button is disabled before the request starts so a second tap cannot start another
        /// one. Request is async void, so this handler returns at once, and ResetButton re-enables
        /// the button when Request finishes.
        /// </summary>
        public void SendRequest(Object sender, EventArgs args)
        {
            ReqesutButton.IsEnabled = false;
            this.Request(AccountEntry.Text);
        }

        /// <summary>
        /// This shows the rate-limit alert with the wait time as a seconds suffix; "30" gives "...
        /// (30s).".
        /// </summary>
        public async Task RemoteSMSRequestLimitError(String Time)
        {
            await DisplayAlert(RequestFail, TooFrequent + " (" + Time + "s).", OKText);
        }

        public async void Request(String Account)
        {
            // This tests the entry text, not the Account argument. A null value shakes the field,
            // shows the alert and makes no network call.
            if (AccountEntry.Text == null)
            {
                ResetButton();
                this.ErrorAccount();
                await DisplayAlert(RequestFail, RequestFail1 + "\n" + RequestFail2, OKText);
            }
            else
            {

                // The account is stored before any network call, so it stays set even if a later
                // step fails. The suspended branch passes this value to ResetPassword.
                SharedLibrary.Account = Account;

                bool remoteFail = false;

                try
                {
                    HttpClient RemoteSMSClient = new HttpClient();
                    HttpResponseMessage RemoteSMSResponse = await RemoteSMSClient.GetAsync(new Uri(SharedLibrary.SelectedHostUrl + "SMSRestriction.php?account=" + Account));
                    System.Console.WriteLine("XXXY->" + RemoteSMSResponse.StatusCode.ToString());
                    if (RemoteSMSResponse.IsSuccessStatusCode)
                    {
                        String RemoteSMSResult = await RemoteSMSResponse.Content.ReadAsStringAsync();
                        System.Console.WriteLine("XXXY->" + RemoteSMSResult);

                        // A body containing either spelling counts as allowed, and control falls
                        // through to the later checks. Any other body is treated as a rate-limit
                        // reply.
                        if (RemoteSMSResult.IndexOf("sucess") > -1 || RemoteSMSResult.IndexOf("success") > -1)
                        {

                        }
                        else
                        {
                            // The wait time is everything after the first "-": "limit-45" gives
                            // "45", shown as "(45s)". If there is no "-", IndexOf returns -1 and
                            // Substring(0) keeps the whole body.
                            String Time = RemoteSMSResult.Substring(RemoteSMSResult.IndexOf("-") + 1);

                            System.Console.WriteLine(Time);
                            await DisplayAlert(RequestFail, TooFrequent + " (" + Time + "s).", OKText);
                            ResetButton();
                            return;
                        }
                    }
                    else
                    {
                        // When the remote check gives a non-success status or throws, the local
                        // throttle below decides instead.
                        remoteFail = true;
                    }
                }
                catch
                {
                    remoteFail = true;

                }

                if (remoteFail)
                {
                    // Local throttle with a 120-second window. If LastRequestTime is 1000 and now
                    // is 1050, 50 is less than 120, so the alert shows a 70s wait. LastRequestTime
                    // is only updated here, when the fallback lets the request through.
                    long nowTime = new DateTimeOffset(DateTime.UtcNow).ToUnixTimeSeconds();

                    if (nowTime - SharedLibrary.LastRequestTime < 120)
                    {


                        await DisplayAlert(RequestFail, TooFrequent + " (" + (120 - (nowTime - SharedLibrary.LastRequestTime)).ToString() + "s).", OKText);

                        ResetButton();
                        return;
                    }
                    else
                    {


                        SharedLibrary.LastRequestTime = nowTime;

                    }
                }

                // A failed or non-success suspicious check is ignored, and the flow goes on to the
                // key request.
                HttpClient SuspiciousCheck = new HttpClient();

                try
                {

                    var SuspiciousCheckContent = new FormUrlEncodedContent(new[]
                    {
                        new KeyValuePair<string, string>("account", Account)
                    });



                    HttpResponseMessage SuspiciousCheckResponse = await SuspiciousCheck.PostAsync(new Uri(SharedLibrary.SelectedHostUrl + "suspiciouscheck.php"), SuspiciousCheckContent);


                    if (SuspiciousCheckResponse.IsSuccessStatusCode)
                    {

                        String result = await SuspiciousCheckResponse.Content.ReadAsStringAsync();

                        System.Console.WriteLine("XXX->" + result);

                        // A suspended account gets a shake and the locked alert. Both choices then
                        // replace the root with a new MainPage, which discards this page, and
                        // return before the key request runs.
                        if (result.IndexOf("suspended") > -1)
                        {
                            ResetButton();
                            this.ErrorAccount();
                            bool Reset = await DisplayAlert(RequestFail, RequestFailLocked, ResetPasswordText, Cancel);

                            if (Reset)
                            {
                                // Awaiting this makes its success or failure alert finish before
                                // navigation happens.
                                await this.ResetPassword(SharedLibrary.Account);

                                MainPage newPage = new MainPage();
                                NavigationPage.SetHasNavigationBar(newPage, false);
                                Application.Current.MainPage = new NavigationPage(newPage);

                                return;

                            }
                            else
                            {
                                MainPage newPage = new MainPage();
                                NavigationPage.SetHasNavigationBar(newPage, false);
                                Application.Current.MainPage = new NavigationPage(newPage);

                                return;
                            }



                        }
                    }


                }
                catch
                {

                }
                    HttpClient client = new HttpClient();

                try
                {

                    // This sends the key request with cmd=key for the account.
                    var content = new FormUrlEncodedContent(new[]
                    {
                        new KeyValuePair<string, string>("cmd", "key"),
                        new KeyValuePair<string, string>("account", Account)
                    });



                    HttpResponseMessage response = await client.PostAsync(new Uri(SharedLibrary.SelectedHostUrl + "api.php"), content);


                    if (response.IsSuccessStatusCode)
                    {

                        String result = await response.Content.ReadAsStringAsync();

                        System.Console.WriteLine("XXX->" + result);

                        // On success the account is saved to application properties and written
                        // out with SavePropertiesAsync. The constructor then prefills it next
                        // time, and the verify page becomes the new root.
                        if (result.IndexOf("sucess") > -1 ||result.IndexOf("success") > -1)
                        {
                            SharedLibrary.Account = Account;
                            Application.Current.Properties["Account"] = Account;
                            await Application.Current.SavePropertiesAsync();


                            ResetButton();

                            BioConfigurationVerifyPage newPage = new BioConfigurationVerifyPage();
                            NavigationPage.SetHasNavigationBar(newPage, false);
                            Application.Current.MainPage = new NavigationPage(newPage);
                        }
                        else
                        {

                            // The server answered but did not report success, so only the contact
                            // text is shown.
                            System.Console.WriteLine("F");
                            ResetButton();
                            this.ErrorAccount();
                            await DisplayAlert(RequestFail, RequestFail2, OKText);
                        }
                        
                        
                    }
                    else
                    {
                        // A non-success HTTP status and a thrown exception both show the
                        // connection alert and clear ErrorTime.
                        ResetButton();
                        this.ErrorAccount();
                        SharedLibrary.ErrorTime = 0;
                        await DisplayAlert(ConnectFail, ConnectFailContent, OKText);

                    }
                }
                catch (Exception e)
                {
                    ResetButton();
                    this.ErrorAccount();
                    SharedLibrary.ErrorTime = 0;
                    await DisplayAlert(ConnectFail, ConnectFailContent + "\n", OKText);
                }
            }

        }

        /// <summary>
        /// This sends a GET to ResetPasswordUrl with the login in the query string. On a success
        /// status the body is read, but its content does not change the alert, which always shows
        /// the sent-email text.
        /// </summary>
        public async Task ResetPassword(String Account)
        {
            HttpClient AuthClient = new HttpClient();

            try
            {
                HttpResponseMessage resetPasswordResponse = await AuthClient.GetAsync(new Uri(SharedLibrary.ResetPasswordUrl + "?login=" + Account + "&code=YOUR_RESET_PASSWORD_CODE"));
                System.Console.WriteLine("ZSS: " + SharedLibrary.ResetPasswordUrl + "?login=" + Account);

                if (resetPasswordResponse.IsSuccessStatusCode)
                {
                    String resetPasswordResult = await resetPasswordResponse.Content.ReadAsStringAsync();


                    await DisplayAlert("", ResetPasswordSuccessful , OKText);
                }
                else
                {
                    // On failure it shows the same shake and connection alert as Request, then
                    // returns normally, and the caller goes on to navigate.
                    ResetButton();
                    this.ErrorAccount();
                    SharedLibrary.ErrorTime = 0;
                    await DisplayAlert(ConnectFail, ConnectFailContent, OKText);

                }
            }
            catch (Exception e)
            {
                ResetButton();
                this.ErrorAccount();
                SharedLibrary.ErrorTime = 0;
                await DisplayAlert(ConnectFail, ConnectFailContent + "\n", OKText);
            }
        }

        /// <summary>
        /// This shakes the entry four times, 5 units up and back, with each move taking 250 ms,
        /// about 2 seconds in all. The new thread only posts the animation to the main thread, so
        /// the method returns before the shake ends and callers never wait for it.
        /// </summary>
        public void ErrorAccount()
        {
            new Thread(() =>
            {
                Device.BeginInvokeOnMainThread(async () => {
                    await AccountEntry.TranslateTo(0, -5, 250);
                    await AccountEntry.TranslateTo(0, 0, 250);

                    await AccountEntry.TranslateTo(0, -5, 250);
                    await AccountEntry.TranslateTo(0, 0, 250);

                    await AccountEntry.TranslateTo(0, -5, 250);
                    await AccountEntry.TranslateTo(0, 0, 250);

                    await AccountEntry.TranslateTo(0, -5, 250);
                    await AccountEntry.TranslateTo(0, 0, 250);
                });


            }).Start();

        }

        /// <summary>
        /// The re-enable is posted to the main thread, so it has not happened yet when this method
        /// returns.
        /// </summary>
        public void ResetButton()
        {
            new Thread(() =>
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    ReqesutButton.IsEnabled = true;
                });
            }).Start();
        }

        /// <summary>
        /// This replaces the root with a new MainPage without a navigation bar, the same as the
        /// suspended branch of Request.
        /// </summary>
        public void GoBack(Object s, EventArgs e)
        {
            MainPage newPage = new MainPage();
            NavigationPage.SetHasNavigationBar(newPage, false);
            Application.Current.MainPage = new NavigationPage(newPage);
        }
    }
}
