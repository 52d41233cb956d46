using Xamarin.Forms;

namespace Unlock
{
    public class App : Application
    {
        public App()
        {
            MainPage mainPage = new MainPage();
            NavigationPage.SetHasNavigationBar(mainPage, false);
            MainPage = new NavigationPage(mainPage);
        }

        /// <summary>
        /// Shows the login approval for the account, time and TapID of the last push. A push arrives
        /// off the main thread, so the page is built on it.
        /// </summary>
        public void ChangePage()
        {
            Device.BeginInvokeOnMainThread(() =>
            {
                FCMLoginPage loginPage = new FCMLoginPage();
                NavigationPage.SetHasNavigationBar(loginPage, false);
                MainPage = new NavigationPage(loginPage);
            });
        }
    }
}
