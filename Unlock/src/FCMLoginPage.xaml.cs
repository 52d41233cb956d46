/*
 * Shows a pending login request (account and time from SharedLibrary) with labels taken from a
 * language pack chosen by the UI culture, and lets the user approve or reject it. Both button
 * handlers disable the buttons and post the same four form fields from a background thread to a
 * script under SelectedHostUrl. They then go back to the main thread to replace the app's root
 * page with a result page: a 2xx status leads to the granted or reject page, and any other status
 * leads to the expired page. A failed request shows an alert with the exception text.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Net.Http.Headers;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Xamarin.Essentials;
using Newtonsoft.Json;
using System.Globalization;

namespace Unlock
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class FCMLoginPage : ContentPage
    {
        public FCMLoginPage()
        {
            InitializeComponent();
            dynamic langPack;
            // Traditional Chinese is tested first because its display name also contains
            // "chinese"; a name such as "Chinese (Traditional, Taiwan)" lowercases to contain both
            // words and gets the TC pack, while any other Chinese name gets SC.
            if (CultureInfo.CurrentUICulture.DisplayName.ToLower().IndexOf("traditional") > -1 && CultureInfo.CurrentUICulture.DisplayName.ToLower().IndexOf("chinese") > -1)
            {
                langPack = JsonConvert.DeserializeObject(lang.TCLangJson);
            }
            else if (CultureInfo.CurrentUICulture.DisplayName.ToLower().IndexOf("chinese") > -1)
            {
                langPack = JsonConvert.DeserializeObject(lang.SCLangJson);
            }
            else
            {
                langPack = JsonConvert.DeserializeObject(lang.ENLangJson);
            }
            // These are dynamic lookups on the parsed JSON, so the key names must match the
            // property names in the language pack strings.
            FCMUnlockLabel.Text = langPack.FCMUnlockLabel;
            ConfirmButton.Text = langPack.ConfirmButton;
            RejectButton.Text = langPack.RejectButton;
            Hints.Text = langPack.Hints;
            FCMLOGINR1.Text = langPack.FCMLOGINR1;
            FCMLOGINR2.Text = langPack.FCMLOGINR2;
            try
            {
                MainThread.BeginInvokeOnMainThread(async () =>
                {
                });
                // Assigning a dynamic value to string converts it at runtime. A null NotifyAccount
                // or NotifyTime throws on ToString, and the catch below turns that into an alert
                // instead of failing the page constructor.
                string Account = langPack.Account;
                string Time = langPack.Time;
                LoginLabel.Text = Account + " : " + SharedLibrary.NotifyAccount.ToString();
                LoginTime.Text = Time + " : " + SharedLibrary.NotifyTime.ToString();
            }
            catch (Exception ex)
            {
                MainThread.BeginInvokeOnMainThread(async () =>
                {
                    // The alert is queued on the main thread.
                    await DisplayAlert("Program Exception", (ex.ToString() + "\n"), "OK");
                });
            }
        }

        /// <summary>
        /// Rejects the login and moves to the reject page, or to the expired page when the server
        /// returns a non-success status.
        /// </summary>
        void RejectLogin(object sender, EventArgs e)
        {
            // Both buttons are disabled so a second tap cannot send another request while this one
            // is in flight.
            MainThread.BeginInvokeOnMainThread(() =>
            {
                ConfirmButton.IsEnabled = false;
                RejectButton.IsEnabled = false;
            }
            );

            // The async lambda runs on a new thread only until its first await, and continues
            // elsewhere afterwards. That is why every UI change below goes through MainThread.
            new System.Threading.Thread(new System.Threading.ThreadStart(async () =>
            {
                HttpClient client = new HttpClient();
                try
                {
                    // The fields, including cmd "FCMUnlock", are the same as in ConfirmLogin. Only
                    // the script name in the URL tells the server which choice was made.
                    var dataContent = new FormUrlEncodedContent(new[]
                    {
                        new KeyValuePair<string, string>("account",SharedLibrary.NotifyAccount ),
                        new KeyValuePair<string, string>("cmd", "FCMUnlock"),
                        new KeyValuePair<string, string>("token", SharedLibrary.NotifyToken),
                        new KeyValuePair<string, string>("tapID", SharedLibrary.TapID)
                    });

                    // The script name is appended directly, so SelectedHostUrl has to end with a
                    // path separator.
                    var response = await client.PostAsync(new System.Uri(SharedLibrary.SelectedHostUrl + "FCMRejectv1.php"), dataContent);
                    var responseString = await response.Content.ReadAsStringAsync();
                    // IsSuccessStatusCode is true for status codes 200 to 299.
                    if (response.IsSuccessStatusCode)
                    {
                        MainThread.BeginInvokeOnMainThread(() =>
                        {
                            var mainPage = new FCMRejectPage();
                            NavigationPage.SetHasNavigationBar(mainPage, false);
                            // Replacing MainPage instead of pushing a page leaves no back
                            // navigation to this request.
                            Application.Current.MainPage = new NavigationPage(mainPage);
                        });
                    }
                    else
                    {
                        MainThread.BeginInvokeOnMainThread(async () =>
                        {
                            var mainPage = new FCMExpiredPage();
                            NavigationPage.SetHasNavigationBar(mainPage, false);
                            Application.Current.MainPage = new NavigationPage(mainPage);
                        });
                    }
                }
                catch (Exception ex)
                {
                    // DisplayAlert is awaited, so the button re-enable and the switch to the
                    // reject page happen only after the user dismisses the alert.
                    MainThread.BeginInvokeOnMainThread(async () =>
                    {
                        await DisplayAlert("Unlock exception", "Connection Fail\n" + ex.ToString(), "OK");
                        ConfirmButton.IsEnabled = true;
                        RejectButton.IsEnabled = true;

                        var mainPage = new FCMRejectPage();

                        NavigationPage.SetHasNavigationBar(mainPage, false);
                        Application.Current.MainPage = new NavigationPage(mainPage);
                    });
                }
            })).Start();
        }

        /// <summary>
        /// Approves the login. The request matches RejectLogin, but success leads to the granted
        /// page and a failure keeps the user on this page.
        /// </summary>
        void ConfirmLogin(object sender, EventArgs e)
        {
            MainThread.BeginInvokeOnMainThread(() =>
            {
                ConfirmButton.IsEnabled = false;
                RejectButton.IsEnabled = false;
            }
            );

            new System.Threading.Thread(new System.Threading.ThreadStart(async () =>
            {
                HttpClient client = new HttpClient();
                try
                {
                    var dataContent = new FormUrlEncodedContent(new[]
                    {
                        new KeyValuePair<string, string>("account",SharedLibrary.NotifyAccount ),
                        new KeyValuePair<string, string>("cmd", "FCMUnlock"),
                        new KeyValuePair<string, string>("token", SharedLibrary.NotifyToken),
                        new KeyValuePair<string, string>("tapID", SharedLibrary.TapID)
                    });

                    var response = await client.PostAsync(new System.Uri(SharedLibrary.SelectedHostUrl + "FCMUnlockv1.php"), dataContent);
                    var responseString = await response.Content.ReadAsStringAsync();
                    if (response.IsSuccessStatusCode)
                    {
                        MainThread.BeginInvokeOnMainThread(() =>
                        {
                            var mainPage = new FCMGrantedPage();
                            NavigationPage.SetHasNavigationBar(mainPage, false);
                            Application.Current.MainPage = new NavigationPage(mainPage);
                        });
                    }
                    else
                    {
                        MainThread.BeginInvokeOnMainThread(async () =>
                        {
                            var mainPage = new FCMExpiredPage();
                            NavigationPage.SetHasNavigationBar(mainPage, false);
                            Application.Current.MainPage = new NavigationPage(mainPage);
                        });
                    }
                }
                catch (Exception ex)
                {
                    MainThread.BeginInvokeOnMainThread(async () =>
                    {
                        // After the alert, both buttons are enabled again so the user can retry
                        // either choice, since no navigation happens on this path.
                        await DisplayAlert("Unlock exception", ("Connection Exception:\n" + ex.ToString()), "OK");
                        ConfirmButton.IsEnabled = true;
                        RejectButton.IsEnabled = true;
                    });
                }

            })).Start();
        }
    }
}
