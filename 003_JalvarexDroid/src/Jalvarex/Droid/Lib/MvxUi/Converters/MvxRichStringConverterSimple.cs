/*
 * Styles each RichPart by covering its whole text with a TextAppearanceSpan chosen by the part's
 * RichStyle. Subclasses must call SetStyleMapping before the first conversion.
 */
using System.Collections.Generic;
using System.Linq;
using Android.Text;
using Android.Text.Style;
using Jalvarex.Lib.Models.Infra;
using Android.App;
namespace Jalvarex.Droid.Lib.MvxUi.Converters
{
    public abstract class MvxRichStringConverterSimple : MvxRichStringConverterBase
    {
        /// <summary>
        /// Stays null until SetStyleMapping runs. Styling before that throws, and the base class
        /// then returns an empty string.
        /// </summary>
        private Dictionary<RichStyle, TextAppearanceSpan> styleMappingCache;

        protected void SetStyleMapping(Dictionary<RichStyle, int> styleMappingDic)
        {
            styleMappingCache = styleMappingDic.ToDictionary(sm=>sm.Key, sm => new TextAppearanceSpan(Application.Context, sm.Value));
        }

        protected override void UpdateSpannableString(SpannableString ss, RichPart part)
        {
            // Empty text is left unstyled.
            if (styleMappingCache.TryGetValue(part.Style, out var tas) && ss?.Length()>0)
            {
                try
                {
                    // Wrap lets the one cached span be attached to many strings. Flags value 0 is
                    // used.
                    ss.SetSpan(CharacterStyle.Wrap(tas), 0, ss.Length(), default(SpanTypes));
                }
                catch (Java.Lang.IndexOutOfBoundsException)
                {
                    // On an index error, retries the span one character shorter.
                    ss.SetSpan(CharacterStyle.Wrap(tas), 0, ss.Length() - 1, default(SpanTypes));
                }
            }
        }

        protected override void BeginString()
        {
        }
    }
}
