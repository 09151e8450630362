/*
 * Checks that a string contains something shaped like an e-mail address; null is treated as empty
 * and fails.
 */
namespace Infrastructure.Core.Helpers
{
    public static class EmailValidator
    {
        public static bool IsValid(string value)
        {
            if (value == null)
            {
                value = string.Empty;
            }

            // The pattern is not anchored, so a match anywhere in the text returns true.
            const string validationExpression = @"\b[aA-zZ0-9._%+-]+@[aA-zZ0-9.-]+\.[aA-zZ]{2,4}\b";

            return RegexValidator.IsValid(value, validationExpression);
        }
    }
}
