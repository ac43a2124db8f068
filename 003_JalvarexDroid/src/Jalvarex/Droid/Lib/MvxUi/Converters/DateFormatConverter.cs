using System;
using System.Globalization;
using MvvmCross.Converters;
namespace Jalvarex.Droid.Lib.MvxUi.Converters
{
    /// <summary>
    /// A date as text, in the format of the converter parameter (the culture's short date by default); empty for no date.
    /// </summary>
    public class DateFormatConverter : MvxValueConverter<DateTime?, string>
    {
        public const string Name = "DateFormat";

        public static void Register(IMvxValueConverterRegistry registry)
        {
            registry.AddOrOverwrite(Name, new DateFormatConverter());
        }

        protected override string Convert(DateTime? value, Type targetType, object parameter, CultureInfo culture)
        {
            // A null date gives empty text, and a null parameter falls back to "d". The culture
            // changes the result, and a parameter that is not a string throws on the cast.
            return value?.ToString((string)parameter ?? "d", culture) ?? "";
        }
    }
}
