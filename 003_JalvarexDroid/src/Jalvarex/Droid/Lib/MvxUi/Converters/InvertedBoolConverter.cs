/*
 * Registers, under the name InvertedBool, a converter that negates a bool both toward the view and
 * back, so a two-way binding returns the original value.
 */
using System;
using System.Globalization;
using MvvmCross.Converters;
namespace Jalvarex.Droid.Lib.MvxUi.Converters
{
    public class InvertedBoolConverter : BoolConverter
    {
        public new const string Name = "InvertedBool";

        /// <summary>
        /// Hides the base Register, so each class's Register adds only its own instance under its
        /// own Name.
        /// </summary>
        public new static void Register(IMvxValueConverterRegistry registry)
        {
            registry.AddOrOverwrite(Name, new InvertedBoolConverter());
        }

        protected override bool Convert(bool value, Type targetType, object parameter, CultureInfo culture) => !value;

        protected override bool ConvertBack(bool value, Type targetType, object parameter, CultureInfo culture) => !value;
    }
}
