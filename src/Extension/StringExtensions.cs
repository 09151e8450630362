/*
 * String helpers for accent-insensitive search, splitting, file names, digit checks, collapsing
 * spaces, and yyyyMMdd date parsing. The search and the date parser each call a private helper
 * further down. Those helpers set the matching and parsing rules the public methods follow.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Text;
using Infrastructure.Core.Time;

namespace Infrastructure.Core.Extension
{
    public static class StringExtensions
    {
        public static bool ContainsIgnoringDiacriticsAndCaseSensitive(this string source, string target)
        {
            // Both sides are upper-cased before accents are stripped, so a source with an accented
            // E contains a plain "CAFE". A null source or target throws at ToUpperInvariant.
            var textWithoutAccents = RemoveDiacritics(source.ToUpperInvariant());
            var textToSearch = RemoveDiacritics(target.ToUpperInvariant());
            return textWithoutAccents.Contains(textToSearch);
        }

        public static string[] SplitWithoutSpaces(this string text)
        {
            return text.Split(new[] {" "}, StringSplitOptions.RemoveEmptyEntries);
        }

        public static string ToFileName(this string text, string extension)
        {
            return text + "." + extension;
        }

        public static bool IsInt(this string text)
        {
            // All returns true for an empty string, so "" counts as an int. Char.IsDigit also
            // accepts non-ASCII decimal digits. There is no sign or length check, so "-1" fails
            // and a 30-digit string passes.
            return text.All(Char.IsDigit);
        }

        public static string RemoveSpaces(this string text)
        {
            // Runs of spaces are collapsed to one space rather than removed, so "a   b" becomes "a
            // b". Only the ' ' character is counted, so tabs pass through unchanged.
            string newText = ""; 
            int spaceCount = 0;
            
            foreach (char c in text)
	        {
                if (c != ' ') 
                {
                    newText = newText + c;
                    spaceCount = 0;
                } else
                {
                    spaceCount++;
                    if (spaceCount == 1)
                    {
                        newText = newText + c;
                    }
                }    
	        }
            
            return newText;
        }

        public static DateTime? ToDateFromStringIso8601Format(this string dateAsString)
        {
            // Null or empty input returns UtcDateTime.Null without parsing. Other input must match
            // yyyyMMdd exactly, and a mismatch also yields UtcDateTime.Null.
            return String.IsNullOrEmpty(dateAsString) ? (DateTime?) UtcDateTime.Null : dateAsString.ParseToDate("yyyyMMdd");
        }

        private static string RemoveDiacritics(this string text)
        {
            // FormD splits each accented letter into its base letter plus combining marks. The
            // filter drops those marks, and FormC recomposes what remains, so É becomes E.
            return new string(text.Normalize(NormalizationForm.FormD)
                           .Where(ch => CharUnicodeInfo.GetUnicodeCategory(ch) !=
                                        UnicodeCategory.NonSpacingMark).ToArray()).Normalize(NormalizationForm.FormC);
        }

        /// <summary>
        /// The parsed date is taken as UTC, so it stays on the same calendar day.
        /// </summary>
        private static DateTime? ParseToDate(this string dateToParse, string format)
        {
            DateTime dateTime;
            // Combining AssumeUniversal with AdjustToUniversal returns a DateTimeKind.Utc value,
            // so the ToUniversalTime call below leaves it unchanged.
            if (!DateTime.TryParseExact(dateToParse, format, null, DateTimeStyles.AssumeUniversal | DateTimeStyles.AdjustToUniversal, out dateTime))
            {
                return UtcDateTime.Null;
            }
            return dateTime.ToUniversalTime();
        }
    }
}
