// Stand-in for Xamarin.Essentials on the phone: the package's netstandard build throws for these
// members and its Android build needs Android.
using System;

namespace Xamarin.Essentials
{
    public static class MainThread
    {
        public static void BeginInvokeOnMainThread(Action action) => Xamarin.Forms.Device.BeginInvokeOnMainThread(action);
    }
}
