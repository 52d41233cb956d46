/*
 * Shows a localized rejection screen: the constructor picks a language pack from the current UI
 * culture, deserializes its JSON and fills the page's labels and button text, while CloseApp ends
 * the app.
 */
using System;
using System.Diagnostics;
using System.Globalization;
using Newtonsoft.Json;
using Xamarin.Forms;

namespace Unlock
{
    public partial class FCMRejectPage : ContentPage
    {
        public FCMRejectPage()
        {
            InitializeComponent();

            dynamic langPack;
            // Traditional Chinese is tested first because its display name also contains "chinese"
            // and would otherwise match the Simplified branch; any non-Chinese culture falls back
            // to English.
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

            // These members are looked up at runtime from the JSON keys.
            FCMUnlockRejectLabel.Text = langPack.FCMUnlockRejectLabel;
            Close.Text = langPack.Finish;
            Hints.Text = langPack.Hints;
            FCMRejectR1.Text = langPack.FCMGrantedHint1;
        }

        public void CloseApp(object sender, EventArgs e)
        {
            // Asks the process's main window to close instead of killing the process.
            Process.GetCurrentProcess().CloseMainWindow();
        }
    }
}
