/*
 * Registers, under the name Bool, a binding converter that passes a bool through unchanged in both
 * directions. InvertedBoolConverter derives from it and overrides both directions.
 */
using System;
using System.Globalization;
using MvvmCross.Converters;
namespace Jalvarex.Droid.Lib.MvxUi.Converters
{
    public class BoolConverter : MvxValueConverter<bool, bool>
    {
        public const string Name = "Bool";

        public static void Register(IMvxValueConverterRegistry registry)
        {
            registry.AddOrOverwrite(Name, new BoolConverter());
        }

        protected override bool Convert(bool value, Type targetType, object parameter, CultureInfo culture)
        {
            return value;
        }

        protected override bool ConvertBack(bool value, Type targetType, object parameter, CultureInfo culture)
        {
            return value;
        }
    }
}
