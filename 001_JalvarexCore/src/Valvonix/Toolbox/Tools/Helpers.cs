/*
 * Static helpers for three jobs: SHA-256 hashing to base64, a map from country code to display
 * name built from .NET cultures, and flattening an object's properties into string pairs.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using Jalvarex.Lib.Models;
using Newtonsoft.Json;

namespace Valvonix.Toolbox.Tools
{
    public static class Helpers
    {
        /// <summary>
        /// Hashes text using SHA256, and convert the result into a base64 string
        /// </summary>
        public static string Sha256(string text)
        {
            var textData = Encoding.UTF8.GetBytes(text);
            byte[] hash;

            using (var sha256 = SHA256.Create())
            {
                hash = sha256.ComputeHash(textData);
            }

            // SHA-256 gives 32 bytes, so the result is always 44 base64 characters ending in '='.
            return Convert.ToBase64String(hash);
        }

        public static Dictionary<string, string> GetCountries()
        {
            // Several cultures share a region, such as en-US and es-US. Regions are therefore
            // de-duplicated by two-letter code before ToDictionary, which would throw on a
            // duplicate key.
            var countries = new Dictionary<string, string>(CultureInfo.GetCultures(CultureTypes.SpecificCultures)
                .Distinct(new FuncEqualityComparer<CultureInfo>((info, cultureInfo) => info.Name == cultureInfo.Name))
                .Select(ci => new RegionInfo(ci.Name))
                .Distinct(new FuncEqualityComparer<RegionInfo>((ri1, ri2) => ri1.TwoLetterISORegionName == ri2.TwoLetterISORegionName))
                .ToDictionary(ri => ri.TwoLetterISORegionName, ri => ri.DisplayName));

            // Entries from Regions.AdditionalRegionDisplayName are applied last, adding codes or
            // replacing the culture-derived names.
            foreach (var pair in Regions.AdditionalRegionDisplayName)
                countries[pair.Key] = pair.Value;
            return countries;
        }

        /// <summary>
        /// Evaluation is lazy: nothing is read until enumeration, and a null object yields no
        /// pairs.
        /// </summary>
        public static IEnumerable<KeyValuePair<string, string>> ObjectToDictionary(object o)
        {
            if (o == null)
                yield break;
            var props = o.GetType().GetTypeInfo().GetProperties();
            foreach (var prop in props)
            {
                var name = prop.Name;
                var attribute = prop.GetCustomAttribute<JsonPropertyAttribute>();
                if (attribute?.PropertyName != null)
                    name = attribute.PropertyName;
                // Null values become an empty string. Other values use ToString, which formats
                // numbers and dates by the current culture.
                yield return new KeyValuePair<string, string>(name, (prop.GetValue(o, null) ?? string.Empty).ToString());
            }
        }
    }
}
