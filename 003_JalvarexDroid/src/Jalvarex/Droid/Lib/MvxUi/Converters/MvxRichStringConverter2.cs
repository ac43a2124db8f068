/*
 * Registers under RichString a rich-string converter whose Normal, Bold, Light and Italic styles
 * map to the DialogContactPrefix text appearances. The inherited conversion wraps each RichPart's
 * text in the span for its style.
 */
using System.Collections.Generic;
using Android.App;
using Android.Text;
using Android.Text.Style;
using MvvmCross.Converters;
using Jalvarex.Lib.Models.Infra;
namespace Jalvarex.Droid.Lib.MvxUi.Converters
{
    public class MvxRichStringConverter2 : MvxRichStringConverterSimple
    {
        public const string Name = "RichString";

        public static void Register(IMvxValueConverterRegistry registry)
        {
            registry.AddOrOverwrite(Name, new MvxRichStringConverter2());
        }

        public MvxRichStringConverter2()
        {
            // The spans are built once, here. Any RichStyle missing from this dictionary leaves
            // its part's text unstyled.
            SetStyleMapping(new Dictionary<RichStyle, int>
            {
                { RichStyle.Normal, Resource.Style.DialogContactPrefixNormal},
                { RichStyle.Bold, Resource.Style.DialogContactPrefixBold},
                { RichStyle.Light, Resource.Style.DialogContactPrefixLight},
                { RichStyle.Italic, Resource.Style.DialogContactPrefixItalic}
            });
        }
    }
}
