/*
 * Parses a date string with the conventions of the named culture, so day and month order follows
 * that culture. An unknown culture name throws CultureNotFoundException, and unparseable text
 * throws FormatException.
 */
using System;
using System.Globalization;


namespace Infrastructure.Core.Helpers
{
    public class DateTimeHelper
    {
        public static DateTime ConvertToDateTime(string date, string cultureName)
        {
            var culture = new CultureInfo(cultureName);
            
            return DateTime.Parse(date, culture);                
        }
    }
}
