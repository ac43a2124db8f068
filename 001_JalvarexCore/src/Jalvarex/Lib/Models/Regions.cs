using System.Collections.Generic;
using System.Globalization;

namespace Jalvarex.Lib.Models
{
	public static class Regions
	{
		// region code -> phone prefix; the first one is the default
		public static readonly Dictionary<string, string> JalvarexRegions = new Dictionary<string, string>
		{
			{ "FR", "+33" },
			{ "BE", "+32" },
			{ "CH", "+41" },
			{ "LU", "+352" },
			{ "DE", "+49" },
			{ "AT", "+43" },
			{ "IT", "+39" },
			{ "ES", "+34" },
			{ "PT", "+351" },
			{ "GB", "+44" },
			{ "DK", "+45" },
			{ "GR", "+30" },
			{ "GP", "+590" },
			{ "MQ", "+596" },
			{ "RE", "+262" },
			{ "US", "+1" },
		};

		// language code -> display name, filled from the culture when null
		public static readonly Dictionary<string, string> JalvarexEcallLanguages = new Dictionary<string, string>
		{
			{ "fr", null },
			{ "en", null },
			{ "de", null },
			{ "it", null },
			{ "es", null },
			{ "pt", null },
		};

		// regions that no installed culture names
		public static readonly Dictionary<string, string> AdditionalRegionDisplayName = new Dictionary<string, string>
		{
			{ "GP", "Guadeloupe" },
			{ "MQ", "Martinique" },
			{ "GF", "French Guiana" },
			{ "YT", "Mayotte" },
		};

		/// <summary>
		/// The extra names are checked first. Any other code RegionInfo does not know makes it
		/// throw ArgumentException.
		/// </summary>
		public static string GetDisplayName(this string regionCode)
		{
			return AdditionalRegionDisplayName.TryGetValue(regionCode, out var name) ? name : new RegionInfo(regionCode).DisplayName;
		}
	}
}
