/*
 * Runs the verification-code step of an unlock flow: the constructor picks a language pack from
 * the UI culture and localises labels and alert texts, and the verify button posts the entered
 * code to the selected host. Each attempt first asks a suspicious-activity endpoint whether the
 * account is suspended, then posts the code to the main API with a hashed, time-stamped token.
 * Success uploads the push token and swaps the app's main page, while each failure re-enables the
 * button, shakes the entry and shows an alert chosen from the response. UI changes from background
 * work are marshalled to the main thread.
 */
using System;
using System.Collections.Generic;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Unlock
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class VerifyPage : ContentPage
    {
        /// <summary>
        /// English defaults for alert texts; the constructor overwrites every one of these fields
        /// from the language pack, so the literals only show if that assignment is skipped.
        /// </summary>
        string RequestFail = "Request Failed";
        string InvalidText = "Invalid Verification Code";
        string OKText = "OK";
        string ConnectFail = "Connection Failure";
        string ConnectFailContent = "Please confirm if your device is connected to a stable network.";
        /// <summary>
        /// Language code, one of "en", "tc" or "sc", also sent to the token-upload endpoint.
        /// </summary>
        string SysLang = "en";

        string ResetPasswordText = "Reset MT4 Password";
        string RequestFailLocked = "We noticed that you were failed to authenticate with the OTP or login with the incorrect password too many times. Please reset your account password, and then proceed the authentication again.\nFor any assistances, please contact us during the office hours.";
        string ResetPasswordSuccessful = "An email has been sent to your registered email address if the Login ID is valid. Please follow the instruction to reset the account password.\nFor any assistances, please contact us during the office hours.";

        /// <summary>
        /// Empty until the constructor fills them; they are the alert bodies for the suspended and
        /// more-than-ten-failures cases.
        /// </summary>
        string InvalidTextCodePlus10 = "";
        string InvalidTextSuspended = "";

        string RequestTooMany = "Too many requests. Please try again later.";

        public VerifyPage()
        {
            InitializeComponent();

            dynamic langPack;
            // The traditional test must come first, because a traditional Chinese display name
            // also contains "chinese". For example "Chinese (Traditional, Taiwan)" selects tc,
            // "Chinese (Simplified, China)" selects sc, and anything else falls back to en.
            if (System.Globalization.CultureInfo.CurrentUICulture.DisplayName.ToLower().IndexOf("traditional") > -1 &&
System.Globalization.CultureInfo.CurrentUICulture.DisplayName.ToLower().IndexOf("chinese") > -1)
            {
                SysLang = "tc";
                langPack = Newtonsoft.Json.JsonConvert.DeserializeObject(lang.TCLangJson);
            }
            else if (System.Globalization.CultureInfo.CurrentUICulture.DisplayName.ToLower().IndexOf("chinese") > -1)
            {
                SysLang = "sc";
                langPack = Newtonsoft.Json.JsonConvert.DeserializeObject(lang.SCLangJson);
            }
            else
            {
                SysLang = "en";
                langPack = Newtonsoft.Json.JsonConvert.DeserializeObject(lang.ENLangJson);
            }

            // Opening this page clears the shared error counter.
            SharedLibrary.ErrorTime = 0;

            RequestFail = langPack.RequestFail;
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
            RequestFailLocked = langPack.RequestFailLocked;
            ResetPasswordText = langPack.ResetPassword;
            ResetPasswordSuccessful = langPack.ResetPasswordRequestSuccessful;
            InvalidTextCodePlus10 = langPack.InvalidCodePlus10;
            InvalidTextSuspended = langPack.InvalidTextSuspended;
            RequestTooMany = langPack.RequestTooMany;
        }

        public void UnlockRequest(object sender, EventArgs args)
        {
            // Disables the button before the request so a second tap cannot start a parallel
            // verification; every path of VerfiryAsync calls ResetButton to enable it again.
            System.Console.WriteLine(UnlockButton.Text);
            UnlockButton.IsEnabled = false;
            // Fire-and-forget: the async void call returns at its first await, so this handler
            // does not wait for the result.
            VerfiryAsync(SMSVerifyEntry.Text);
        }
        public async System.Threading.Tasks.Task TokenUploadAsync()
        {
            // Without a notification token nothing is sent. Every outcome, including exceptions,
            // is only written to the console and never reaches the caller.
            if (SharedLibrary.NotifyToken!=null)
            {
                var client = new System.Net.Http.HttpClient();

                try
                {
                    List<KeyValuePair<String, String>> paramList = new List<KeyValuePair<string, string>>();
                    paramList.Add(new KeyValuePair<string, string>("account", SharedLibrary.Account));
                    paramList.Add(new KeyValuePair<string, string>("token", SharedLibrary.NotifyToken));
                    paramList.Add(new KeyValuePair<string, string>("lang", SysLang));

                    System.Net.Http.FormUrlEncodedContent formContent = new System.Net.Http.FormUrlEncodedContent(paramList);

                    // Form fields account, token and lang go to FCMTokenUpload.php on the
                    // currently selected host.
                    var response = await client.PostAsync(new System.Uri(SharedLibrary.SelectedHostUrl + "FCMTokenUpload.php"), formContent);

                    var content = await response.Content.ReadAsStringAsync();

                    if (response.IsSuccessStatusCode)
                    {
                        MainThread.BeginInvokeOnMainThread(() =>
                        {
                            System.Console.WriteLine("ASCS-->" + response.StatusCode.ToString() + " " + content);
                        });
                    }
                    else
                    {
                        MainThread.BeginInvokeOnMainThread(() =>
                        {
                            System.Console.WriteLine("ASCS-->" + response.StatusCode.ToString() + " " + content);
                        });
                    }
                }
                catch (Exception ex)
                {
                    MainThread.BeginInvokeOnMainThread(() =>
                    {
                        System.Console.WriteLine("ASCS-->" + ex.ToString() + " ");
                    });
                }
            }
        }
        /// <summary>
        /// Makes two sequential posts with one shared timestamp: the suspicious check sets a flag,
        /// and the check call's reply text picks success, rate limit or invalid code. The flag only
        /// changes which invalid-code message appears.
        /// </summary>
        public async void VerfiryAsync(String Code)
        {
            bool suspended = false;

            string currentTimestamp = DateTimeOffset.UtcNow.ToUnixTimeSeconds().ToString();

            // The token is built from the shared key, the account and the Unix time in seconds,
            // then hashed. The same timestamp is sent as "time" so the server can rebuild the
            // token.
            string apikey = SharedLibrary.apiKey + SharedLibrary.Account + currentTimestamp;
            try
            {
                apikey = SharedLibrary.ComputeMD5Hash(apikey);
            }
            catch
            {
                // If hashing throws, the requests still go out with an empty token.
                apikey = "";
            }

            // Any failure of the suspicious check, including a network error or a non-success
            // status, is swallowed and leaves suspended false, so verification goes ahead.
            try
            {
                var suspecious_client = new System.Net.Http.HttpClient();
                List<KeyValuePair<String, String>> paramListSuspecious = new List<KeyValuePair<string, string>>();
                paramListSuspecious.Add(new KeyValuePair<string, string>("account", SharedLibrary.Account));
                paramListSuspecious.Add(new KeyValuePair<string, string>("token", apikey));
                paramListSuspecious.Add(new KeyValuePair<string, string>("time", currentTimestamp));

                System.Net.Http.FormUrlEncodedContent formContentSuspecious = new System.Net.Http.FormUrlEncodedContent(paramListSuspecious);

                var response = await suspecious_client.PostAsync(new System.Uri(SharedLibrary.SelectedHostUrl + "suspiciouscheck.php"), formContentSuspecious);

                if (response.IsSuccessStatusCode)
                {
                    var content = await response.Content.ReadAsStringAsync();

                    System.Console.WriteLine("XXX->" + content); 

                    // A plain substring match on the reply body; no JSON parsing is done.
                    if (content.IndexOf("suspended")>-1)
                    {
                        suspended = true;
                    }
                }
            }
            catch
            { 
            }



                var client = new System.Net.Http.HttpClient();

            try
            {
                // Only null is rejected here; an empty string is not null and is still posted.
                if (Code == null)
                {
                    // The alert, button reset and shake are queued on the main thread, and the
                    // method returns without any request.
                    new System.Threading.Thread(() =>
                    {
                        Xamarin.Forms.Device.BeginInvokeOnMainThread(() =>
                        {
                            DisplayAlert("", InvalidText, "OK");
                            ResetButton();
                            ErrorAccount();
                        });
                    }).Start();
                    return;
                }

                List<KeyValuePair<String, String>> paramList = new List<KeyValuePair<string, string>>();
                paramList.Add(new KeyValuePair<string, string>("cmd", "check"));
                paramList.Add(new KeyValuePair<string, string>("account", SharedLibrary.Account));
                paramList.Add(new KeyValuePair<string, string>("code", Code));
                paramList.Add(new KeyValuePair<string, string>("token", apikey));
                paramList.Add(new KeyValuePair<string, string>("time", currentTimestamp));

                System.Net.Http.FormUrlEncodedContent formContent = new System.Net.Http.FormUrlEncodedContent(paramList);

                // Recorded before the post, so it holds the last code sent even if the request
                // then fails.
                SharedLibrary.LastVerificationCodeUpload = Code;

                var response = await client.PostAsync(new System.Uri(SharedLibrary.SelectedHostUrl + "api.php"), formContent);

                System.Console.WriteLine("R--->" + response.IsSuccessStatusCode.ToString());

                if (response.IsSuccessStatusCode)
                {
                    var content = await response.Content.ReadAsStringAsync();

                    System.Console.WriteLine("X--->" + content);

                    // Both spellings count as success. TokenUploadAsync is awaited, so the page
                    // switch waits for the upload to finish, though its errors never block it.
                    if (content.IndexOf("sucess")>-1||content.IndexOf("success") > -1)
                    {
                        await TokenUploadAsync();
                        ResetButton();
                        var verifypage = new VerifySuccessful();
                        NavigationPage.SetHasNavigationBar(verifypage, false);
                        // Replacing MainPage rather than pushing leaves no back stack to this
                        // page.
                        Xamarin.Forms.Application.Current.MainPage = new NavigationPage(verifypage);
                    }
                    else if (content.IndexOf("reject_request_limit") > -1)
                    {
                        ResetButton();
                        ErrorAccount();
                        await DisplayAlert(RequestFail, RequestTooMany, OKText);
                    }
                    else
                    {
                        // The failure count is read from text shaped like "invalid_otp:N]". For
                        // "[invalid_otp:12]" the start is 1+12=13 and the first "]" is at 15, so
                        // the length is 2 and the count is 12. If the marker is missing, or a "]"
                        // comes earlier, Substring or Parse throws and the count stays 0.
                        int code_error_num = 0;

                        try
                        {
                            System.Console.WriteLine("Z--->" + content.Substring(content.IndexOf("invalid_otp:") + 12, (content.IndexOf("]") - (content.IndexOf("invalid_otp:") + 12))));
                            code_error_num = int.Parse(content.Substring(content.IndexOf("invalid_otp:") + 12, (content.IndexOf("]") - (content.IndexOf("invalid_otp:") + 12))));
                        }
                        catch
                        {
                            code_error_num = 0;
                        }

                        System.Console.WriteLine("Z--->" + code_error_num.ToString());

                        ResetButton();
                        ErrorAccount();
                        // Suspension takes precedence over the count. Only a count above 10 (11 or
                        // more) adds the extra message; otherwise the alert has a title and an
                        // empty body.
                        if(suspended)
                        {
                            await DisplayAlert(InvalidText, InvalidTextSuspended, OKText);
                        } else if (code_error_num>10)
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
                    // A non-success HTTP status shows the connection alert with the status code
                    // appended.
                    await DisplayAlert(ConnectFail, ConnectFailContent + "\n" + response.StatusCode.ToString(), OKText);
                    ResetButton();
                    ErrorAccount();
                }
            }
            catch (Exception ex)
            {
                // Unlike the other failure paths, an exception here does not shake the entry.
                await DisplayAlert(ConnectFail, ConnectFailContent + "\n", OKText);
                ResetButton();
                System.Console.WriteLine(ex);
            }
        }
        /// <summary>
        /// Asks the reset endpoint by GET with the login and a fixed code value in the query
        /// string. Success only shows the confirmation alert, while failures also reset the button,
        /// shake the entry and clear the shared error counter.
        /// </summary>
        public async System.Threading.Tasks.Task ResetPassword(String Account)
        {

            var client = new System.Net.Http.HttpClient();

            try
            {
                // The account is concatenated without URL encoding, so characters such as "&"
                // would change the query.
                var response = await client.GetAsync(new System.Uri(SharedLibrary.ResetPasswordUrl + "?login=" + Account+"&code="+ "RESET_PASSWORD_CODE_PLACEHOLDER"));

                if (response.IsSuccessStatusCode)
                {
                    await response.Content.ReadAsStringAsync();

                    await DisplayAlert("", ResetPasswordSuccessful , OKText);
                }
                else
                {
                    ResetButton();
                    ErrorAccount();
                    SharedLibrary.ErrorTime = 0;
                    await DisplayAlert(ConnectFail, ConnectFailContent + "\n" + response.StatusCode.ToString(), OKText);
                }
            }
            catch (Exception e)
            {
                ResetButton();
                ErrorAccount();
                SharedLibrary.ErrorTime = 0;
                await DisplayAlert(ConnectFail, ConnectFailContent + "\n", OKText);
            }

            // The overlay is hidden after every outcome, success or failure.
            new System.Threading.Thread(() =>
            {
                Xamarin.Forms.Device.BeginInvokeOnMainThread(() =>
                {
                    overlay.IsVisible = false;
                });
            }).Start();
        }
        /// <summary>
        /// Builds a fresh RequestPage with its navigation bar hidden and makes it the root page,
        /// discarding this one.
        /// </summary>
        public void GoBack(object sender, EventArgs e)
        {
            ResetButton();
            RequestPage requestPage = new RequestPage();
            NavigationPage.SetHasNavigationBar(requestPage, false);
            Xamarin.Forms.Application.Current.MainPage = new NavigationPage(requestPage);
        }
        /// <summary>
        /// A new thread is started only to queue work on the main thread, so this can be called
        /// from any thread. The enable happens later, not when this method returns.
        /// </summary>
        public void ResetButton()
        {
            new System.Threading.Thread(() =>
            {
                Xamarin.Forms.Device.BeginInvokeOnMainThread(() =>
                {
                    UnlockButton.IsEnabled = true;
                });
            }).Start();
        }
        /// <summary>
        /// Shakes the code entry: it moves up 5 units and back twice, four 250 ms steps taking
        /// about one second, each awaited so the steps run in order.
        /// </summary>
        public void ErrorAccount()
        {
            new System.Threading.Thread(() =>
            {
                Xamarin.Forms.Device.BeginInvokeOnMainThread(async () =>
                {
                    await SMSVerifyEntry.TranslateTo(0, -5, 250);
                    await SMSVerifyEntry.TranslateTo(0, 0, 250);
                    await SMSVerifyEntry.TranslateTo(0, -5, 250);
                    await SMSVerifyEntry.TranslateTo(0, 0, 250);
                });
            }).Start();
        }
    }
}
