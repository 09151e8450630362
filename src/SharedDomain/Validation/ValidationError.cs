/*
 * Plain data for one validation failure: property, message key, and display text.
 */
namespace Infrastructure.Core.SharedDomain.Validation
{
    public class ValidationError
    {
        public string PropertyName { get; set; }
        public string MessageKey { get; set; }
        public string DisplayMessage { get; set; }
    }
}
