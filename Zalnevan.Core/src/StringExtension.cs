/*
 * Helpers for strings and integers: capitalizing a first letter, Base64-encoding UTF-8 text,
 * formatting seconds as mm:ss, finding a culture by ISO currency code, ordering strings with
 * blanks last, and testing for a leading vowel. Each method stands alone and none shares state.
 */
namespace Zalnevan.Core
{
    using System;
    using System.Globalization;
    using System.Linq;

    public static class StringExtension
    {
        /// <summary>
        /// Null or empty input yields an empty string; otherwise only the first character changes,
        /// so "abc" becomes "Abc".
        /// </summary>
        public static string UppercaseFirst(this string str)
        {
            // Check for empty string.
            if (string.IsNullOrEmpty(str))
            {
                return string.Empty;
            }

            // Return char and concat substring.
            return char.ToUpper(str[0]) + str[1..];
        }

        public static string ReplaceEmail(this string str)
        {
            return str;
        }

        public static string Base64Encode(this string plainText)
        {
            return Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes(plainText));
        }

        public static string ObtainTimeStringFromDuration(this int duration)
        {
            if (duration > 0)
            {
                // Seconds split by 60, so 125 gives 2 minutes and 5 seconds, "02:05"; D2 pads but
                // doesn't cap, so 6000 gives "100:00".
                int minutes = duration / 60;
                int seconds = duration % 60;

                return $"{minutes:D2}:{seconds:D2}";
            }

            // Zero and negative durations both end here.
            return "00:00";
        }

        public static CultureInfo GetCurrencyInfo(this string str)
        {
            CultureInfo cultureInfo = null;
            // Uppercasing lets "usd" match "USD".
            str = str.ToUpper();
            var cultures = CultureInfo.GetCultures(CultureTypes.AllCultures);
            foreach (var culture in cultures)
            {
                if (!culture.IsNeutralCulture)
                {
                    try
                    {
                        // Building a region from some culture names throws; the catch skips those
                        // cultures and keeps searching.
                        RegionInfo ri = new RegionInfo(culture.Name);
                        if (ri.ISOCurrencySymbol == str)
                        {
                            cultureInfo = culture;
                            break;
                        }
                    }
                    catch (Exception)
                    {
                    }
                }
            }

            // Null when no culture's currency matches; otherwise the first match in enumeration
            // order.
            return cultureInfo;
        }

        /// <summary>
        /// Null or whitespace strings sort after every non-blank string, and two blanks compare
        /// equal.
        /// </summary>
        public static int CompareStringFieldCustom(this string x, string y)
        {
            if (string.IsNullOrWhiteSpace(x))
            {
                if (string.IsNullOrWhiteSpace(y))
                    return 0; // Both are null or whitespace, considered equal
                else
                    return 1; // x is null or whitespace, y is not; y should come first
            }
            else
            {
                if (string.IsNullOrWhiteSpace(y))
                    return -1; // y is null or whitespace, x is not; x should come first
                else
                    return x.CompareTo(y); // Default alphabetical comparison
            }
        }

        public static bool StartsWithVocal(string str)
        {
            if (string.IsNullOrWhiteSpace(str))
                return false;

            var character = str.First().ToString().ToUpper();

            // Only the five unaccented Latin vowels count, so "Émile" returns false.
            return character is "A" or "E" or "I" or "O" or "U";
        }
    }
}
