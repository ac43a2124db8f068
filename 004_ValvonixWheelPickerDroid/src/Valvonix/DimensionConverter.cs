/*
 * Converts text such as "12.5dp" into a pixel value for a display. A regex splits the string into
 * an unsigned number and a run of letters, and the letters are looked up, lower-cased, in a table
 * of Android complex unit types. TypedValue.ApplyDimension then scales the number with the given
 * DisplayMetrics.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text.RegularExpressions;
using Android.Util;

#nullable enable

namespace Valvonix
{
	 class DimensionConverter
	    {
	        private readonly Regex dimensionPattern;
	        private readonly Dictionary<string, ComplexUnitType> dimensionConstantLookup;

	        /// <summary>
	        /// Returns false and sets value to 0 when the text does not match or the unit is not in
	        /// the table; for example " 12.5 DP " parses to 12.5 with unit "dp", which maps to Dip.
	        /// </summary>
	        public bool TryStringToDimension(string dimension, DisplayMetrics metrics, out double value)
	        {
	            var converted = StringToInternalDimension(dimension);
	            value = converted.Item1 ? TypedValue.ApplyDimension(converted.Item3, converted.Item2, metrics) : 0;
	            return converted.Item1;
	        }

	        private Tuple<bool, float, ComplexUnitType> StringToInternalDimension(string dimension)
	        {
	            var dimensionMatchCollection = dimensionPattern.Matches(dimension);

	            if (dimensionMatchCollection.Count <= 0)
	                return Tuple.Create(false, 0f, ComplexUnitType.Dip);

	            var match = dimensionMatchCollection[0];

	            var value = float.Parse(match.Groups[1].Value, CultureInfo.InvariantCulture);
	            var unit = match.Groups[3].ToString().ToLower();
	            
	            if (!dimensionConstantLookup.TryGetValue(unit, out var unitType))
	                return Tuple.Create(false, 0f, ComplexUnitType.Dip);
	            
	            return Tuple.Create(true, value, unitType);
	        }
	        
	        public DimensionConverter()
	        {
	            // Allows whitespace around the parts and an optional decimal fraction, but no sign
	            // or exponent, so "-4dp" or "1e3px" fail to match; group 1 is the number and group
	            // 3 the unit.
	            dimensionPattern = new Regex(@"^\s*(\d+(\.\d+)?)\s*([a-zA-Z]+)\s*$");

	            dimensionConstantLookup = new Dictionary<string, ComplexUnitType>
	            {
	                {"px", ComplexUnitType.Px},
	                {"dip", ComplexUnitType.Dip},
	                {"dp", ComplexUnitType.Dip},
	                {"sp", ComplexUnitType.Sp},
	                {"pt", ComplexUnitType.Pt},
	                {"in", ComplexUnitType.In},
	                {"mm", ComplexUnitType.Mm},
	            };
	        }
	    }
}
