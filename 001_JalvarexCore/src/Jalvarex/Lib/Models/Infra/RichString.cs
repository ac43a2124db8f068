/*
 * A rich text is a list of parts, each an immutable piece of text with its style.
 */
using System.Collections.Generic;

namespace Jalvarex.Lib.Models.Infra
{
	public class RichString : List<RichPart>
	{
	}

	public class RichPart
	{
		public RichPart(string text, RichStyle style)
		{
			Text = text;
			Style = style;
		}

		public string Text { get; }
		public RichStyle Style { get; }
	}
}
