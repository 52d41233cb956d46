using System;
using Xamarin.Forms;
using Newtonsoft.Json;
using System.Diagnostics;
using System.Globalization;

namespace Unlock
{
    public partial class FCMGrantedPage : ContentPage
    {
        /// <summary>
        /// Overwrites the Chinese placeholder texts from the XAML.
        /// </summary>
        public FCMGrantedPage()
        {
            InitializeComponent();
            dynamic langPack = null;
            // Culture matching goes by the lowercased DisplayName text, so it only works where
            // that name is in English; a localized display name falls through to English. The
            // Traditional check must come before the plain "chinese" check, or Traditional locales
            // would get Simplified texts.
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
            FCMUnlockGrantedLabel.Text = langPack.FCMUnlockGrantedLabel;
            Close.Text = langPack.Finish;
            Hints.Text = langPack.Hints;
            FCMGrantedR1.Text = langPack.FCMGrantedHint1;
        }
        public void CloseApp(object sender, EventArgs e)
        {
            System.Diagnostics.Process.GetCurrentProcess().CloseMainWindow();
        }
    }
}
