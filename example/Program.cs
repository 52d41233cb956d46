// The start: the phone's part of launching the app. UNLOCK_SERVER points the app's server URLs at
// another host (their paths kept); the phone's settings are PHONE_* (see the README).
using System;
using PhoneStandIn;

namespace Unlock.Example
{
    static class Program
    {
        static void Main()
        {
            string server = Environment.GetEnvironmentVariable("UNLOCK_SERVER");
            if (server != null)
            {
                SharedLibrary.SelectedHostUrl = new Uri(new Uri(server), new Uri(SharedLibrary.SelectedHostUrl).AbsolutePath).ToString();
                SharedLibrary.ResetPasswordUrl = new Uri(new Uri(server), new Uri(SharedLibrary.ResetPasswordUrl).AbsolutePath).ToString();
            }
            Phone phone = Phone.FromEnvironment();
            phone.Launch(typeof(Droid.MainActivity).Assembly);
            phone.Run(Console.In);
        }
    }
}
