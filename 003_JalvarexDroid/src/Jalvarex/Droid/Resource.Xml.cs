/*
 * Declares Android resource ID constants for styles and XML files, and each nested class's static
 * constructor calls ResourceIdManager.UpdateIdValues on first use.
 */
#pragma warning disable 1591

namespace Jalvarex.Droid
{
	public partial class Resource
	{
		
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
		
		public class Xml
		{
			
			// aapt resource value: 0x7f050000
			public const int Empty = 2131099648;
			
			// aapt resource value: 0x7f050001
			public const int valvonix_picturepicker_paths = 2131099649;
			
			static Xml()
			{
				global::Android.Runtime.ResourceIdManager.UpdateIdValues();
			}
			
			/// <summary>
			/// A private constructor prevents creating instances outside the class.
			/// </summary>
			private Xml()
			{
			}
		}
	}
}
#pragma warning restore 1591
