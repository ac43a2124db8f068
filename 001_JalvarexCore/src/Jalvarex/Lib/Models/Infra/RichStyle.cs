/*
 * Lists text styles; Normal, Bold and Light are aliases that share the values of None, BigFont and
 * SmallFont.
 */
namespace Jalvarex.Lib.Models.Infra
{
	public enum RichStyle
	{
		None,
		BigFont0,
		SmallFont0,
		BigFont,
		SmallFont,
		Italic,
		Normal = None,
		Bold = BigFont,
		Light = SmallFont
	}
}
