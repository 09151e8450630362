/*
 * Formats DateTime values as strings for SQL and for ISO 8601, treating DateTime.MinValue as no
 * value.
 */
using System;
using System.Globalization;

using Infrastructure.Core.Time;

namespace Infrastructure.Core.Extension
{
    public static class DateTimeExtensions
    {
        public static string ToSqlStringFormat(this DateTime dateTime)
        {
            // An eight-digit date, a space and a 24-hour time. The invariant culture keeps
            // separators the same across locales, and Kind is ignored.
            return dateTime.ToString("yyyyMMdd HH:mm:ss", CultureInfo.InvariantCulture);
        }

        public static string ToIso8601DateTimeFormat(this DateTime dateTime)
        {
            return dateTime == DateTime.MinValue ? 
                string.Empty : 
                Core.Time.UtcDateTime.Format(Core.Time.UtcDateTime.From(dateTime));
        }

        public static string ToIso8601DateFormat(this DateTime dateTime)
        {
            return dateTime == DateTime.MinValue ? 
                string.Empty : 
                Core.Time.UtcDate.Format(Core.Time.UtcDateTime.From(dateTime));
        }

        /// <summary>
        /// Only relabels Kind as Utc without converting ticks, so a local time keeps its clock
        /// value.
        /// </summary>
        public static DateTime WithUtcKind(this DateTime date)
        {
            return DateTime.SpecifyKind(date, DateTimeKind.Utc);
        }
    }
}
