/*
 * Sets up the start screen and routes the user to other pages. It picks a language pack from the
 * UI culture's display name, records the matching code in SharedLibrary.DeviceLang, and fills the
 * controls' texts from that pack. Each navigation handler replaces the application's root page
 * with a new NavigationPage that hides its bar. NextPage navigates only once
 * SharedLibrary.SelectedHostUrl is set. CheckingObserveTask waits for
 * SharedLibrary.passCodeChecking to turn true, then resets it and calls NextPage on the main
 * thread.
 */
using System;
using System.Threading;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Newtonsoft.Json;

namespace Unlock
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MainPage : ContentPage
    {
        /// <summary>
        /// Loop condition for CheckingObserveTask; it starts false, so the loop does nothing until
        /// it is set true, and the loop clears it once a passcode check is seen.
        /// </summary>
        bool CheckingObserve = false;

        public MainPage()
        {
            InitializeComponent();

            // Untyped DeserializeObject yields a JObject, so the keys below are read by name at
            // run time rather than checked when compiling.
            dynamic langPack;
            // The Traditional test must come first, because a Traditional Chinese display name
            // also contains "chinese" and would otherwise take the Simplified branch; any name
            // without "chinese" falls through to English.
            if (System.Globalization.CultureInfo.CurrentUICulture.DisplayName.ToLower().IndexOf("traditional") > -1 && System.Globalization.CultureInfo.CurrentUICulture.DisplayName.ToLower().IndexOf("chinese") > -1)
            {
                SharedLibrary.DeviceLang = "tc";
                langPack = JsonConvert.DeserializeObject(lang.TCLangJson);
            }
            else if (System.Globalization.CultureInfo.CurrentUICulture.DisplayName.ToLower().IndexOf("chinese") > -1)
            {
                langPack = JsonConvert.DeserializeObject(lang.SCLangJson);
                SharedLibrary.DeviceLang = "sc";
            }
            else
            {
                langPack = JsonConvert.DeserializeObject(lang.ENLangJson);
                SharedLibrary.DeviceLang = "en";
            }

            // The named controls exist only after InitializeComponent, so these assignments must
            // follow it.
            UnlockButton.Text = langPack.StartUnlock;
            Hints.Text = langPack.Hints;
            P1R1.Text = langPack.P1R1;
            P1R2.Text = langPack.P1R2;
            P1R3.Text = langPack.P1R3;
            P1R4.Text = langPack.P1R4;
            ConfigureBioButton.Text = langPack.ConfigureBiometricVerification;
            ResetPasswordButton.Text = langPack.ResetMT4Password;
        }

        public void StartUnlock(System.Object sender, EventArgs args)
        {
            // Tapping does nothing while no host URL is selected, since NextPage checks for one
            // first.
            NextPage();
        }

        /// <summary>
        /// Polls every 200 ms and blocks the calling thread while it waits; it must run off the UI
        /// thread. Clearing CheckingObserve stops it.
        /// </summary>
        private void CheckingObserveTask()
        {
            while (CheckingObserve)
            {
                if (SharedLibrary.passCodeChecking == false)
                {
                    System.Threading.Thread.Sleep(200);
                }
                else
                {
                    // Resetting the shared flag before navigating keeps one completed check from
                    // triggering a second navigation; clearing CheckingObserve ends the loop after
                    // this pass.
                    SharedLibrary.passCodeChecking = false;
                    CheckingObserve = false;
                    // Page changes must run on the UI thread, while this loop runs off it.
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        NextPage();
                    });
                }
            }
        }

        public void NextPage()
        {
            if (SharedLibrary.SelectedHostUrl != null)
            {
                RequestPage nextPage = new RequestPage();
                NavigationPage.SetHasNavigationBar(nextPage, false);
                // Replacing the root page discards this page instead of pushing onto it, so there
                // is no back step to it.
                Xamarin.Forms.Application.Current.MainPage = new NavigationPage(nextPage);
            }
        }

        public void SettingPage(System.Object sender, EventArgs args)
        {
            ConfigurationPage nextPage = new ConfigurationPage();
            NavigationPage.SetHasNavigationBar(nextPage, false);
            Xamarin.Forms.Application.Current.MainPage = new NavigationPage(nextPage);
        }

        public void ResetPassword(System.Object sender, EventArgs args)
        {
            ResetPasswordPage resetPasswordPage = new ResetPasswordPage();
            NavigationPage.SetHasNavigationBar(resetPasswordPage, false);
            Xamarin.Forms.Application.Current.MainPage = new NavigationPage(resetPasswordPage);
        }


        void ConfigureBioVerify(System.Object sender, System.EventArgs e)
        {
            BioConfigurationRequestPage nextPage = new BioConfigurationRequestPage();
            NavigationPage.SetHasNavigationBar(nextPage, false);
            Xamarin.Forms.Application.Current.MainPage = new NavigationPage(nextPage);
        }
    }
}
