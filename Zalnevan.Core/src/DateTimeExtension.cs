using System;
using System.Globalization;

namespace Zalnevan.Core
{
    /// <summary>
    /// Stored timestamps are milliseconds since 1970-01-01 UTC; they are read back as local
    /// times. Formatting of a missing date gives an empty string.
    /// </summary>
    public static class DateTimeExtension
    {
        public static DateTime FromTimeStampLong(this long timestamp)
        {
            return DateTimeOffset.FromUnixTimeMilliseconds(timestamp).LocalDateTime;
        }

        public static long GetTimestampFirebase(this DateTime date)
        {
            return new DateTimeOffset(date.ToUniversalTime()).ToUnixTimeMilliseconds();
        }

        public static bool IsAfter(this DateTime date, DateTime other)
        {
            return date > other;
        }

        /// <summary>
        /// False when either date is missing.
        /// </summary>
        public static bool IsAfter(this DateTime? date, DateTime? other)
        {
            return date.HasValue && other.HasValue && date.Value > other.Value;
        }

        public static bool IsSameDay(this DateTime? date, DateTime? other)
        {
            return date.HasValue && other.HasValue && date.Value.Date == other.Value.Date;
        }

        /// <summary>
        /// A missing date sorts before any date.
        /// </summary>
        public static int CompareTo(this DateTime? date, DateTime? other)
        {
            return Nullable.Compare(date, other);
        }

        public static string ToShortDateString(this DateTime? date)
        {
            return date.HasValue ? date.Value.ToShortDateString() : string.Empty;
        }

        public static string ToLongDateString(this DateTime? date)
        {
            return date.HasValue ? date.Value.ToLongDateString() : string.Empty;
        }

        public static string ToShortTimeString(this DateTime? date)
        {
            return date.HasValue ? date.Value.ToShortTimeString() : string.Empty;
        }

        public static string ToShortTimeLocalString(this DateTime? date)
        {
            return date.HasValue ? date.Value.ToLocalTime().ToString("t", CultureInfo.CurrentCulture) : string.Empty;
        }

        /// <summary>
        /// Date and time, e.g. "25/03/2024 09:30" in a Spanish locale.
        /// </summary>
        public static string ToLongTimeLocalString(this DateTime? date)
        {
            return date.HasValue ? date.Value.ToLocalTime().ToString("g", CultureInfo.CurrentCulture) : string.Empty;
        }

        /// <summary>
        /// Day header of the message list: today, yesterday or the long date.
        /// </summary>
        public static string ToZalnevanString(this DateTime? date)
        {
            if (!date.HasValue)
            {
                return string.Empty;
            }
            var day = date.Value.ToLocalTime().Date;
            if (day == DateTime.Today)
            {
                return TranslationManager.Translate("datetime.today");
            }
            if (day == DateTime.Today.AddDays(-1))
            {
                return TranslationManager.Translate("datetime.yesterday");
            }
            return day.ToLongDateString();
        }

        /// <summary>
        /// Last update of a channel row: the time when today, yesterday, or the short date.
        /// </summary>
        public static string ToZalnevanWithTimeString(this DateTime? date)
        {
            if (!date.HasValue)
            {
                return string.Empty;
            }
            var local = date.Value.ToLocalTime();
            if (local.Date == DateTime.Today)
            {
                return local.ToString("t", CultureInfo.CurrentCulture);
            }
            if (local.Date == DateTime.Today.AddDays(-1))
            {
                return TranslationManager.Translate("datetime.yesterday");
            }
            return local.ToShortDateString();
        }
    }
}
