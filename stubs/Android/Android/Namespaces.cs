// Stand-in: namespaces of the Android bindings that the app imports but takes nothing from.
namespace Android.Graphics { static class Placeholder { } }
namespace Android.Hardware.Fingerprints { static class Placeholder { } }
namespace Android.Media { static class Placeholder { } }
namespace Android.Net { static class Placeholder { } }
namespace AndroidX.AppCompat.App { static class Placeholder { } }
namespace Javax.Crypto.Spec { static class Placeholder { } }
