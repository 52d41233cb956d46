/*
 * Fills this page's labels with text from one of three JSON string tables, picked by the current
 * UI culture's display name, and offers a handler that closes the app's main window.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Newtonsoft.Json;
using System.Globalization;

namespace Unlock
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class FCMExpiredPage : ContentPage
    {

        public FCMExpiredPage()
        {
           InitializeComponent();


            dynamic LangStrings;
            // The traditional check must come first: any traditional Chinese name also contains
            // "chinese" and would otherwise get the simplified table. Names without "chinese" fall
            // back to English.
            if (CultureInfo.CurrentUICulture.DisplayName.ToLower().IndexOf("traditional") > -1 && CultureInfo.CurrentUICulture.DisplayName.ToLower().IndexOf("chinese") > -1)
            {

                LangStrings = JsonConvert.DeserializeObject(lang.TCLangJson);

            }
            else if (CultureInfo.CurrentUICulture.DisplayName.ToLower().IndexOf("chinese") > -1)
            {

                LangStrings = JsonConvert.DeserializeObject(lang.SCLangJson);

            }
            else
            {

                LangStrings = JsonConvert.DeserializeObject(lang.ENLangJson);

            }

            // These keys are looked up on the dynamic JSON object at runtime, so a misspelled key
            // is not caught at compile time.
            FCMUnlockExpriedLabel0.Text = LangStrings.FCMExpired0;
            FCMUnlockExpriedLabel1.Text = LangStrings.FCMExpired1;
            Close.Text = LangStrings.Finish;
            Hints.Text = LangStrings.Hints;
            FCMExpiredR1.Text = LangStrings.FCMGrantedHint1;



        }


        public void CloseApp(object sender, EventArgs e)
        {

            // This asks the main window to close rather than killing the process.
            System.Diagnostics.Process.GetCurrentProcess().CloseMainWindow();


        }
    }
}
