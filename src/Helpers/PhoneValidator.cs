/*
 * Accepts only ASCII digits. Null becomes empty, which the pattern matches, so null and "" return
 * true, while "12-34" returns false.
 */
namespace Infrastructure.Core.Helpers
{
    public static class PhoneValidator
    {
        public static bool IsValid(string phone)
        {
            if (phone == null)
            {
                phone = string.Empty;
            }

            const string validationExpression = @"^[0-9]*$";

            return RegexValidator.IsValid(phone, validationExpression);
        }
    }
}
