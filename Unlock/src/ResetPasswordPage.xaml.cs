/*
 * Lets a user ask for an account password reset by login ID, then returns to a fresh MainPage. The
 * constructor localises the labels and alert texts and pre-fills the entry. SendRequest disables
 * the button and calls Request, which sends one GET to SharedLibrary.ResetPasswordUrl. ResetButton
 * re-enables the button and ErrorAccount shakes the entry; both are called on every path that
 * keeps this page open.
 */
using Newtonsoft.Json;
using System;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Unlock
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ResetPasswordPage : ContentPage
    {
		/// <summary>
		/// English defaults, all overwritten from the chosen language pack in the constructor.
		/// </summary>
		string RequestFail = "Request Failed";
		string RequestFail1 = "Please input a valid Login ID.";
		string RequestFail2 = "For any assistances, please contact us during the office hours.";
		string OKText = "OK";

		string TooFrequent = "Sorry, your SMS requests are too frequent. Please try again later.";

		string ConnectFail = "Connection Failure";
		string ConnectFailContent = "Please confirm if your device is connected to a stable network.";

		string ResetPasswordSuccessful = "An email has been sent to your registered email address if the Login ID is valid. Please follow the instruction to reset the account password.\nFor any assistances, please contact us during the office hours.";

		public ResetPasswordPage()
		{
			InitializeComponent();

			dynamic langPack;

			// Matches on the lowercased culture display name: one containing both "traditional"
			// and "chinese" gets TCLangJson, any other containing "chinese" gets SCLangJson, and
			// everything else gets ENLangJson.
			if (System.Globalization.CultureInfo.CurrentUICulture.DisplayName.ToLower().IndexOf("traditional") > -1 &&
					System.Globalization.CultureInfo.CurrentUICulture.DisplayName.ToLower().IndexOf("chinese") > -1)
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

			Account.Text = langPack.Account;
			AccountEntry.Placeholder = langPack.LoginAccount;
			Hints.Text = langPack.Hints;
			ReqesutButton.Text = langPack.ResetPassword;
			P2R1.Text = langPack.ResetRemark;
			P2R2.Text = "";
			GoBackButton.Text = langPack.GoBack;
			OKText = langPack.OK;
			RequestFail = langPack.RequestFail;
			RequestFail1 = langPack.RequestFailLoginContent;
			RequestFail2 = langPack.RequestFailLoginContent2;
			TooFrequent = langPack.SMSRequestFrequent;
			ConnectFail = langPack.ConnectFail;
			ConnectFailContent = langPack.ConnectFailContent;
			ResetPasswordSuccessful = langPack.ResetPasswordRequestSuccessful;
			// Clears the shared error counter each time this page is built.
			SharedLibrary.ErrorTime = 0;

			if (SharedLibrary.Account != "")
            {
				AccountEntry.Text = SharedLibrary.Account;
			}

			// Runs after the SharedLibrary check, so a saved "Account" property wins over
			// SharedLibrary.Account.
			if (Application.Current.Properties.ContainsKey("Account"))
			{
				AccountEntry.Text = Application.Current.Properties["Account"].ToString();
			}
        }

        public void SendRequest(object sender, EventArgs args)
        {
			// Stays disabled while the request is in flight, so repeated taps cannot send
			// duplicate requests.
			ReqesutButton.IsEnabled = false;
			Request(AccountEntry.Text);
		}

		public async Task RemoteSMSRequestLimitError(string Time)
		{
			// The wait time is added in seconds: Time "30" gives TooFrequent + " (30s).".
			await DisplayAlert(RequestFail, TooFrequent + " (" + Time + "s).", OKText);
		}

		public async void Request(string Account)
		{
			// An entry never typed in (null) or cleared again (empty) stops here.
			if(string.IsNullOrEmpty(AccountEntry.Text))
            {
				ResetButton();
				ErrorAccount();
				await DisplayAlert(RequestFail, RequestFail1 + "\n" + RequestFail2, OKText);
				return;
			}

			// Stored before the request is sent, so the ID is kept whether the call succeeds or
			// fails.
			SharedLibrary.Account = Account;
			HttpClient client = new HttpClient();
			// Escaping keeps characters such as '&' or '=' in the ID from splitting the query
			// string.
			var req = SharedLibrary.ResetPasswordUrl + "?login=" + Uri.EscapeDataString(Account ?? "") + "&code=YOUR_REQUEST_CODE";
			try
			{
				HttpResponseMessage response = await client.GetAsync(new Uri(req));

				if (response.IsSuccessStatusCode)
				{
					var responesString = await response.Content.ReadAsStringAsync();

					await DisplayAlert("", ResetPasswordSuccessful, OKText);

					MainPage mainPage = new MainPage();
					NavigationPage.SetHasNavigationBar(mainPage, false);
					Application.Current.MainPage = new NavigationPage(mainPage);


				}
                else
				{
					// A non-success status shakes the entry but still shows the same success text
					// and leaves the page, as the success branch does.
					ResetButton();
					ErrorAccount();
					SharedLibrary.ErrorTime = 0;
					await DisplayAlert("", ResetPasswordSuccessful, OKText);

					MainPage mainPage = new MainPage();
					NavigationPage.SetHasNavigationBar(mainPage, false);
					Application.Current.MainPage = new NavigationPage(mainPage);
				}
			}
			catch (Exception)
			{ 
				// Any exception from building the Uri, sending or reading ends here and leaves the
				// user on this page with the button enabled again.
				ResetButton();
				ErrorAccount();
				SharedLibrary.ErrorTime = 0;
				await DisplayAlert(ConnectFail, ConnectFailContent, OKText);
			}
		}

		public void ErrorAccount()
		{
			// The animation is posted to the main thread. It makes four 5-unit up-and-back moves.
			new Thread(() =>
			{
				Device.BeginInvokeOnMainThread(async () =>
				{
					await AccountEntry.TranslateTo(0, -5);
					await AccountEntry.TranslateTo(0, 0);
					await AccountEntry.TranslateTo(0, -5);
					await AccountEntry.TranslateTo(0, 0);
					await AccountEntry.TranslateTo(0, -5);
					await AccountEntry.TranslateTo(0, 0);
					await AccountEntry.TranslateTo(0, -5);
					await AccountEntry.TranslateTo(0, 0);
				});
			}).Start();
		}

		public void ResetButton()
		{
			new Thread(() =>
			{
				// Posting to the main thread lets this be called from any thread.
				Device.BeginInvokeOnMainThread(() =>
				{
					ReqesutButton.IsEnabled = true;
				});
			}).Start();
		}

		public void BioVerify(object sender, EventArgs e)
        {
        }

		public void GoBack(object sender, EventArgs e)
		{
			// The button is re-enabled even though this page is then replaced.
			ResetButton();
			MainPage mainPage = new MainPage();
			NavigationPage.SetHasNavigationBar(mainPage, false);
			Application.Current.MainPage = new NavigationPage(mainPage);
		}
	}
}
