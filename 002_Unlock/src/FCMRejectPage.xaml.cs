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

            dynamic c;
            // Traditional is checked before plain Chinese because a Traditional Chinese display
            // name also contains "chinese"; swapping the branches would send it to Simplified. Any
            // other language falls back to English.
            if (CultureInfo.CurrentUICulture.DisplayName.ToLower().IndexOf("traditional") > -1 && CultureInfo.CurrentUICulture.DisplayName.ToLower().IndexOf("chinese") > -1)
            {
                c = JsonConvert.DeserializeObject(lang.TCLangJson);
            }
            else if (CultureInfo.CurrentUICulture.DisplayName.ToLower().IndexOf("chinese") > -1)
            {
                c = JsonConvert.DeserializeObject(lang.SCLangJson);
            }
            else
            {
                c = JsonConvert.DeserializeObject(lang.ENLangJson);
            }

            FCMUnlockRejectLabel.Text = (string)c.FCMUnlockRejectLabel;
            Close.Text = (string)c.Finish;
            Hints.Text = (string)c.Hints;
            // The hint label takes the FCMGrantedHint1 key, so editing that text changes this page
            // too.
            FCMRejectR1.Text = (string)c.FCMGrantedHint1;
        }

        public void CloseApp(object sender, EventArgs e)
        {
            Process.GetCurrentProcess().CloseMainWindow();
        }
    }
}
