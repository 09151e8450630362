/*
 * Returns whether the pattern matches anywhere in value, building a new Regex on every call.
 */
using System.Text.RegularExpressions;


namespace Infrastructure.Core.Helpers
{
    public static class RegexValidator
    {
        public static bool IsValid(string value, string expression)
        {
            var regex = new Regex(expression);
            var match = regex.Match(value);

            return match.Success;
        }
    }
}
