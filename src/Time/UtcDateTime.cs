using System;
using System.Globalization;

namespace Infrastructure.Core.Time
{
    /// <summary>
    /// Dates and times held and written in UTC.
    /// </summary>
    public static class UtcDateTime
    {
        /// <summary>
        /// The "no date" value that parsing gives for empty or unparsable text.
        /// </summary>
        public static readonly DateTime? Null = null;

        /// <summary>
        /// Local midnight of today, as a UTC DateTime.
        /// </summary>
        public static DateTime Today
        {
            get { return DateTime.Today.ToUniversalTime(); }
        }

        /// <summary>
        /// The same instant in UTC; an Unspecified kind is taken as local time.
        /// </summary>
        public static DateTime From(DateTime dateTime)
        {
            return dateTime.ToUniversalTime();
        }

        /// <summary>
        /// ISO 8601 date and time in UTC, for example "2024-03-05T13:07:09Z".
        /// </summary>
        public static string Format(DateTime dateTime)
        {
            return From(dateTime).ToString("yyyy-MM-dd'T'HH:mm:ss'Z'", CultureInfo.InvariantCulture);
        }
    }
}
