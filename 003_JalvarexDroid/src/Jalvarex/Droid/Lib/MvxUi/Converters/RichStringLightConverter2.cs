/*
 * Registers under RichStringLight a rich-string converter that maps the four RichStyle values to
 * the DialogContactHelper text appearances. It is otherwise identical to the RichString converter.
 */
using System.Collections.Generic;
using Android.App;
using Android.Text;
using Android.Text.Style;
using MvvmCross.Converters;
using Jalvarex.Lib.Models.Infra;
namespace Jalvarex.Droid.Lib.MvxUi.Converters
{
    public class RichStringLightConverter2 : MvxRichStringConverterSimple
    {
        public const string Name = "RichStringLight";

        public static void Register(IMvxValueConverterRegistry registry)
        {
            registry.AddOrOverwrite(Name, new RichStringLightConverter2());
        }

        public RichStringLightConverter2()
        {
            SetStyleMapping(new Dictionary<RichStyle, int>
            {
                { RichStyle.Normal, Resource.Style.DialogContactHelperNormal},
                { RichStyle.Bold, Resource.Style.DialogContactHelperBold},
                { RichStyle.Light, Resource.Style.DialogContactHelperLight},
                { RichStyle.Italic, Resource.Style.DialogContactHelperItalic}
            });
        }
    }
}
