#pragma warning disable 1591

namespace Unlock.Droid {
	
	
	[global::System.CodeDom.Compiler.GeneratedCodeAttribute("Xamarin.Android.Build.Tasks", "13.2.0.93")]
	public partial class Resource {

		static Resource() {
			global::Android.Runtime.ResourceIdManager.UpdateIdValues();
		}

		public partial class Drawable
		{
			// aapt resource value: 0x7f020003
			public const int notification = 2130837507;

			static Drawable()
			{
				global::Android.Runtime.ResourceIdManager.UpdateIdValues();
			}

			private Drawable()
			{
			}
		}

		public partial class Id
		{
			// aapt resource value: 0x7f080004
			public const int buttonCancel = 2131230724;

			// aapt resource value: 0x7f0801c6
			public const int fingerprintMessage = 2131231174;

			// aapt resource value: 0x7f0801c7
			public const int fingerprintTitle = 2131231175;

			static Id()
			{
				global::Android.Runtime.ResourceIdManager.UpdateIdValues();
			}

			private Id()
			{
			}
		}

		public partial class Layout
		{
			// aapt resource value: 0x7f030000
			public const int customdialoglayoutFinger = 2130903040;

			// aapt resource value: 0x7f030001
			public const int Tabbar = 2130903041;

			// aapt resource value: 0x7f030002
			public const int Toolbar = 2130903042;

			static Layout()
			{
				global::Android.Runtime.ResourceIdManager.UpdateIdValues();
			}

			private Layout()
			{
			}
		}

		public partial class Style
		{

			static Style()
			{
				global::Android.Runtime.ResourceIdManager.UpdateIdValues();
			}

			private Style()
			{
			}
		}
	}
}
#pragma warning restore 1591
