/*
 * Declares lookup of localized strings by name, either for the default culture or for an explicit
 * CultureInfo.
 */
using System.Globalization;

namespace Jalvarex
{
	public interface IResourceManager
	{
		string GetString(string name);
		string GetString(string name, CultureInfo culture);
	}
}
