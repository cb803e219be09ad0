using System.Text.RegularExpressions;

namespace Zalnevan.Core.Helpers
{
    public static class RegexUtilities
    {
        /// <summary>
        /// At least 8 characters with at least one letter and one digit.
        /// </summary>
        public static bool IsValidPassword(string password)
        {
            return !string.IsNullOrEmpty(password) && password.Length >= 8
                && Regex.IsMatch(password, @"\p{L}") && Regex.IsMatch(password, @"\d");
        }

        /// <summary>
        /// One "@" with a name before it and a dotted domain after it, without spaces.
        /// </summary>
        public static bool IsValidEmail(string email)
        {
            return !string.IsNullOrWhiteSpace(email) && Regex.IsMatch(email, @"^[^@\s]+@[^@\s]+\.[^@\s]+$");
        }
    }
}
