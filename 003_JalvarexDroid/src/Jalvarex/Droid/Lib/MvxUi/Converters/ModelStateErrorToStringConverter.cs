using System;
using System.Collections.Generic;
using System.Globalization;
using MvvmCross.Converters;
namespace Jalvarex.Droid.Lib.MvxUi.Converters
{
    /// <summary>
    /// The error messages of a ModelState's Errors for the property named by the converter parameter, one a line; null when it has none.
    /// </summary>
    public class ModelStateErrorToStringConverter : MvxValueConverter<Dictionary<string, List<string>>, string>
    {
        public const string Name = "ModelStateErrorToString";

        public static void Register(IMvxValueConverterRegistry registry)
        {
            registry.AddOrOverwrite(Name, new ModelStateErrorToStringConverter());
        }

        protected override string Convert(Dictionary<string, List<string>> value, Type targetType, object parameter, CultureInfo culture)
        {
            // A null dictionary or a missing key gives null, not empty text, and a null parameter
            // makes TryGetValue throw. Two messages become two lines.
            return value != null && value.TryGetValue((string)parameter, out var messages) ? string.Join("\n", messages) : null;
        }
    }
}
