/*
 * Checks whether a string looks like an email address, optionally with a display name.
 * TryParseAddress trims the input, strips a quoted or bracketed display name and demands exactly
 * one '@' with nonblank text on each side; IsValidEmail then applies character and shape regexes.
 */
using System.Globalization;
using System.Text.RegularExpressions;

namespace Jalvarex.Lib.Tools
{
    static class EmailValidationExtensions
    {
        /// <summary>
        /// Null or empty input is rejected up front, so TryParseAddress never receives a null
        /// string.
        /// </summary>
        public static bool IsValidEmail(this string email, bool mayHaveDisplayName = true)
        {
            if (string.IsNullOrEmpty(email))
            {
                return false;
            }

            string displayName;
            string emailAddress;
            if (!TryParseAddress(email, mayHaveDisplayName, out emailAddress, out displayName))
            {
                return false;
            }

            if (!string.IsNullOrEmpty(emailAddress))
            {
                var options = CultureInfo.CurrentCulture.TextInfo.IsRightToLeft ? RegexOptions.RightToLeft : RegexOptions.None;
                var address = mayHaveDisplayName ? emailAddress : email;
                if (Regex.IsMatch(address, @"^[\p{L}\p{M}\p{N}\p{P}]*$", options) &&
                    Regex.IsMatch(address, @"^[\p{L}\p{M}\p{N}\p{P}]+@", options) &&
                    !address.EndsWith(".") &&
                    Regex.IsMatch(address, @"@[\p{L}\p{M}\p{N}]+\.[\p{L}\p{M}\p{N}\p{P}]+", options)
                    )
                {
                    return true;
                }
            }
            return false;
        }

        static bool TryParseAddress(string address, bool mayHaveDisplayName, out string emailAddress, out string displayName)
        {
            address = address.Trim();
            emailAddress = address;
            displayName = null;

            // A leading quote must have a closing quote later; a quote anywhere else rejects the
            // address.
            int quote1 = address.IndexOf('"');
            if (quote1 == 0 && address.Length != 1)
            {
                int quote2 = address.LastIndexOf('"');
                if (quote2 == quote1)
                {
                    return false;
                }

                if (mayHaveDisplayName)
                {
                    displayName = address.Substring(quote1 + 1, quote2 - quote1 - 1).Trim();
                }

                address = address.Substring(quote2 + 1).Trim();
            }
            if (quote1 != 0 && quote1 != -1)
            {
                return false;
            }

            int lt = address.IndexOf('<');
            if (lt >= 0)
            {
                if (mayHaveDisplayName)
                {
                    displayName = address.Substring(0, lt).Trim();
                }

                if (address.Length - 1 == lt)
                {
                    return false;
                }

                int gt = address.IndexOf('>', lt + 1);
                if (gt == -1)
                {
                    return false;
                }

                address = address.Substring(lt + 1, gt - lt - 1).Trim();
            }

            emailAddress = address;

            int at = address.IndexOf('@');
            // at <= 0 covers both a missing '@' and one in first position.
            if (at <= 0)
            {
                return false;
            }
            if (at != address.LastIndexOf('@'))
            {
                return false;
            }
            if (address.Substring(0, at).Trim().Length == 0)
            {
                return false;
            }
            if (address.Substring(at + 1).Trim().Length == 0)
            {
                return false;
            }

            return true;
        }
    }
}
