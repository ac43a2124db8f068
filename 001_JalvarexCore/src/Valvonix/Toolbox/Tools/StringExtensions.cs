/*
 * String helpers that accept null and out-of-range arguments instead of throwing.
 */
using System;

namespace Valvonix.Toolbox.Tools
{
    public static class StringExtensions
    {
        public static string TrimSafe(this string s)
        {
            if (s == null)
                return null;
            // Tabs and carriage returns are removed and newlines become spaces, so " a\r\nb\t "
            // gives "a b".
            return s.Trim().Replace("\t", "").Replace("\r", "").Replace("\n", " ");
        }

        public static string SubstringSafe(this string input, int start, int length = 0)
        {
            // A length of 0 means "to the end"; a null input, a start past the end or a negative
            // length gives "", and a long length is clipped: ("abc", 1, 5) gives "bc".
            if (input == null || start >= input.Length || length < 0)
                return string.Empty;
            if (length == 0)
                return input.Substring(start);

            if (start + length > input.Length) length = input.Length - start;
            return input.Substring(start, length);
        }

        public static string UpperFirst(this string input)
        {
            return string.IsNullOrEmpty(input) ? input : char.ToUpper(input[0]) + input.SubstringSafe(1);
        }
    }
}
