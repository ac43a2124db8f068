/*
 * Turns a LightMode binding value into MvxVisibility by testing whether it shares any flag bit
 * with the LightMode named in the binding parameter. It converts one way only, and Register adds
 * it under JalvarexLightMode.
 */
using System;
using System.Globalization;
using MvvmCross.UI;
using Jalvarex.ViewModels.Home;
using MvvmCross.Converters;
namespace Jalvarex.Droid.Lib.MvxUi.Converters
{
    public class JalvarexLightModeConverter : IMvxValueConverter
    {
        public const string Name = "JalvarexLightMode";

        public static void Register(IMvxValueConverterRegistry registry)
        {
            registry.AddOrOverwrite(Name, new JalvarexLightModeConverter());
        }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // The parameter must be a string naming a LightMode member for Enum.Parse.
            // Comma-separated names are also accepted and combine their flags.
            return Convert((LightMode) value, (LightMode)Enum.Parse(typeof(LightMode), (string)parameter)) ? MvxVisibility.Visible : MvxVisibility.Collapsed;
        }
        public bool Convert(LightMode value, LightMode parameter)
        {
            // Bitwise test. Flags 0b0110 and 0b0011 AND to 0b0010, which is nonzero, so the result
            // is true and the view is Visible.
            return (value & parameter) != 0;
        }
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
