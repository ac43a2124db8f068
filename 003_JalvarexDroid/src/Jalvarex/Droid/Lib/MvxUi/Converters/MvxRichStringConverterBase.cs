/*
 * Converts a RichString into one ISpanned by turning each RichPart into its own SpannableString
 * and appending them in order to a SpannableStringBuilder. BeginString runs once before the parts.
 * Subclasses must supply UpdateSpannableString to style each part. A null or empty RichString
 * yields an empty string. Any exception during building is logged, and an empty string is returned
 * instead of failing the binding.
 */
using System;
using System.Globalization;
using System.Reflection;
using Android.Text;
using Android.Text.Style;
using MvvmCross.Converters;
using Jalvarex.Lib.Models.Infra;
using Valvonix.Toolbox.Tools;
using Valvonix.Services;
using Android.App;
namespace Jalvarex.Droid.Lib.MvxUi.Converters
{
    public abstract class MvxRichStringConverterBase : MvxValueConverter<RichString, ISpanned>
    {
        protected abstract void UpdateSpannableString(SpannableString ss, RichPart part);

        protected override ISpanned Convert(RichString value, Type targetType, object parameter, CultureInfo culture)
        {
            // Runs before the null check, so a wrong target type throws even when the value is
            // null.
            if (!targetType.IsAssignableFrom(typeof(ISpanned)))
            {
                throw new ArgumentException($"target type ({targetType.Name}) must be an ISpanned");
            }
            if (value == null || value.Count==0)
            {
                return new SpannableString("");
            }
            {
                try
                {
                    var ssb = new SpannableStringBuilder();
                    if (value.Count != 0)
                    {
                        BeginString();
                        foreach (var part in value)
                        {
                            ssb.Append(GetRichString(part));
                        }
                    }
                    return ssb;
                }
                catch (Exception ex)
                {
                    // A failure in any part discards the parts already appended as well.
                    Vap.Error("MvxRichStringConverterBase exception: {0}", ex.ToLongString(true));
                    return new SpannableString("");
                }
            }
        }

        protected virtual void BeginString(){}

        /// <summary>
        /// Creates the part's text as a span container and lets the subclass apply its style to it.
        /// </summary>
        protected virtual SpannableString GetRichString(RichPart part)
        {
            var ss = new SpannableString(part.Text);
            UpdateSpannableString(ss, part);
            return ss;
        }

    }
}
