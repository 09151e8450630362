using System;
using System.Globalization;

namespace Infrastructure.Core.Time
{
    /// <summary>
    /// Dates without time, written as ISO 8601.
    /// </summary>
    public static class UtcDate
    {
        /// <summary>
        /// ISO 8601 date, for example "2024-03-05".
        /// </summary>
        public static string Format(DateTime dateTime)
        {
            return dateTime.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture);
        }
    }
}
