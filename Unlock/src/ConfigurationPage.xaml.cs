/*
 * A settings page that picks a UI language pack from the current culture's display name, labels
 * its controls from it, and lets a stored account switch login notifications on or off and choose
 * a notification cap. When an account is stored in application properties, it seeds shared
 * defaults of On and 5 and starts fetching that account's settings from the server; without one,
 * both pickers are disabled and show Off. Each picker change writes its value into SharedLibrary
 * and posts both shared values to the server, so NotifyOnOFF and NotifyNumberMax must hold the
 * current pair before either picker fires.
 */
using Newtonsoft.Json;
using System;
using System.Net.Http;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Unlock
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ConfigurationPage : ContentPage
    {
        public ConfigurationPage()
        {
            InitializeComponent();

            dynamic langPack;
            // Traditional is tested first because a name such as "Chinese (Traditional, Taiwan)"
            // also contains "chinese" and would otherwise get the simplified pack; "Chinese
            // (Simplified, China)" falls to the second branch, and any other name gets English.
            if (System.Globalization.CultureInfo.CurrentUICulture.DisplayName.ToLower().IndexOf("traditional") > -1 && System.Globalization.CultureInfo.CurrentUICulture.DisplayName.ToLower().IndexOf("chinese") > -1)
            {
                langPack = JsonConvert.DeserializeObject(lang.TCLangJson);
            }
            else if (System.Globalization.CultureInfo.CurrentUICulture.DisplayName.ToLower().IndexOf("chinese") > -1)
            {
                langPack = JsonConvert.DeserializeObject(lang.SCLangJson);
            }
            else
            {
                langPack = JsonConvert.DeserializeObject(lang.ENLangJson);
            }

            LoginNotifyText.Text = langPack.FCMConfigOnOff;
            LoginNumberText.Text = langPack.FCMConfigMaxNumber;
            Hints.Text = langPack.Hints;
            CH1.Text = langPack.FCMConfigR1;

            // This replaces existing picker entries, so the XAML must already declare at least
            // four cap items and two on/off items; index 3 is the unlimited entry that the cap
            // handler maps to "Unlimited".
            LoginNotifyMaxNumber.Items[3] = langPack.FCMConfigUnlimited;
            LoginNotifyOnOff.Items[0] = langPack.FCMConfigOn;
            LoginNotifyOnOff.Items[1] = langPack.FCMConfigOff;

            // The handlers are not attached yet, so these default selections post nothing to the
            // server.
            LoginNotifyOnOff.SelectedIndex = 0;
            LoginNotifyMaxNumber.SelectedIndex = 0;

            if (Application.Current.Properties.ContainsKey("Account"))
            {
                SharedLibrary.Account = Application.Current.Properties["Account"].ToString();
                SharedLibrary.NotifyOnOFF = "On";
                SharedLibrary.NotifyNumberMax = "5";

                LoginNotifyMaxNumber.SelectedIndex = 0;
                LoginNotifyOnOff.SelectedIndex = 0;

                // This is not awaited, so the constructor attaches both handlers while the request
                // is pending; selections the fetch makes later can therefore fire them and post
                // the values back.
                GetConfigFromServerAsync(SharedLibrary.Account);
            }
            else
            {
                LoginNotifyOnOff.IsEnabled = false;
                LoginNotifyMaxNumber.IsEnabled = false;

                // Index 1 shows Off; no handler exists yet, so nothing is sent.
                LoginNotifyOnOff.SelectedIndex = 1;
            }

            // The index maps to the string the server stores: 0 to "5", 1 to "10", 2 to "15", 3 to
            // "Unlimited"; any other index, such as -1 with no selection, keeps "5".
            LoginNotifyMaxNumber.SelectedIndexChanged += async (sender, args) => {
                string Number = "5";
                switch (LoginNotifyMaxNumber.SelectedIndex)
                {
                    case 0:
                        Number = "5";
                        break;
                    case 1:
                        Number = "10";
                        break;
                    case 2:
                        Number = "15";
                        break;
                    case 3:
                        Number = "Unlimited";
                        break;
                }

                SharedLibrary.NotifyNumberMax = Number;
                await SendConfigToServerAsync(SharedLibrary.Account, SharedLibrary.NotifyOnOFF, SharedLibrary.NotifyNumberMax);
            };

            LoginNotifyOnOff.SelectedIndexChanged += async (sender, args) => {
                // Only index 0 counts as On; every other index sends "Off".
                SharedLibrary.NotifyOnOFF = LoginNotifyOnOff.SelectedIndex == 0 ? "On" : "Off";
                await SendConfigToServerAsync(SharedLibrary.Account, SharedLibrary.NotifyOnOFF, SharedLibrary.NotifyNumberMax);
            };
        }

        /// <summary>
        /// Posts the account as form field "account" and expects JSON with Active and
        /// MaxNotifyLimit. A non-success status shows error 3.08, and an exception's text is shown
        /// through the main thread.
        /// </summary>
        public async System.Threading.Tasks.Task GetConfigFromServerAsync(string Login)
        {
            HttpClient client = new HttpClient();
            try
            {
                var values = new FormUrlEncodedContent(new[]
                {
                    new System.Collections.Generic.KeyValuePair<string, string>("account", Login)
                });

                var response = await client.PostAsync(new Uri(SharedLibrary.SelectedHostUrl + "FCMUnlockGetClientConfig.php"), values);
                Console.WriteLine("R--->" + response.IsSuccessStatusCode.ToString());

                if (response.IsSuccessStatusCode)
                {
                    string Result = await response.Content.ReadAsStringAsync();
                    dynamic config;
                    config = JsonConvert.DeserializeObject(Result);

                    var NotifyOnOff = config.Active;
                    var NotifyMax = config.MaxNotifyLimit;
                    // Each picker's handler sends both values, so the server's maximum is kept
                    // before either picker changes.
                    SharedLibrary.NotifyNumberMax = NotifyMax;

                    // Any Active value other than "On" is treated as Off.
                    if (NotifyOnOff == "On")
                    {
                        LoginNotifyOnOff.SelectedIndex = 0;
                        NotifyOnOff = "On";
                    }
                    else
                    {
                        LoginNotifyOnOff.SelectedIndex = 1;
                        NotifyOnOff = "Off";
                    }
                    SharedLibrary.NotifyOnOFF = NotifyOnOff;

                    if (NotifyMax == "5")
                    {
                        LoginNotifyMaxNumber.SelectedIndex = 0;
                    }
                    else if (NotifyMax == "10")
                    {
                        LoginNotifyMaxNumber.SelectedIndex = 1;
                    }
                    else if (NotifyMax == "15")
                    {
                        LoginNotifyMaxNumber.SelectedIndex = 2;
                    }
                    else if (NotifyMax == "Unlimited")
                    {
                        LoginNotifyMaxNumber.SelectedIndex = 3;
                    }
                    else
                    {
                        // An unrecognized cap falls back to "5" in shared state, but the picker
                        // keeps its current index.
                        NotifyMax = "5";
                    }
                    SharedLibrary.NotifyNumberMax = NotifyMax;
                }
                else
                {
                    await DisplayAlert("Exception:", "Error (Code 3.08)", "Ok");
                }
            }
            catch (Exception e)
            {
                Device.BeginInvokeOnMainThread(async () =>
                {
                    await DisplayAlert("Exception:", e.ToString(), "Ok");
                });
            }
        }

        /// <summary>
        /// Posts form fields account, active and maxNumber; the account value comes from
        /// SharedLibrary.Account rather than the Login argument. A non-success status shows error
        /// 3.10.
        /// </summary>
        public async System.Threading.Tasks.Task SendConfigToServerAsync(string Login, string Active, string Max)
        {
            HttpClient client = new HttpClient();
            try
            {
                var values = new FormUrlEncodedContent(new[]
                {
                    new System.Collections.Generic.KeyValuePair<string, string>("account", SharedLibrary.Account),
                    new System.Collections.Generic.KeyValuePair<string, string>("active", Active),
                    new System.Collections.Generic.KeyValuePair<string, string>("maxNumber",Max)
                });

                var response = await client.PostAsync(new Uri(SharedLibrary.SelectedHostUrl + "FCMUnlockSetClientConfig.php"), values);
                Console.WriteLine("R--->" + response.IsSuccessStatusCode.ToString());

                if (!response.IsSuccessStatusCode)
                {
                    await DisplayAlert("Exception:", "Error (Code 3.10)", "Ok");
                }
            }
            catch (Exception e)
            {
                Device.BeginInvokeOnMainThread(async () =>
                {
                    await DisplayAlert("Exception:", e.ToString(), "Ok");
                });
            }
        }

        /// <summary>
        /// Replaces the application's root page with a new navigation stack around a fresh MainPage
        /// with its bar hidden, so this page is not left behind to navigate back to.
        /// </summary>
        public void HomePage(object sender, EventArgs args)
        {
            MainPage mainPage = new MainPage();
            NavigationPage.SetHasNavigationBar(mainPage, false);
            App.Current.MainPage = new NavigationPage(mainPage);
        }
    }
}
