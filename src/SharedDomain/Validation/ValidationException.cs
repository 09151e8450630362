/*
 * Exception that starts with exactly one validation error, built from its optional arguments.
 */
using System;
using System.Collections.Generic;

namespace Infrastructure.Core.SharedDomain.Validation
{
    public class ValidationException : Exception
    {
        public IList<ValidationError> ValidationErrors { get; set; } 

        public ValidationException(string propertyName = null, string messageKey = null, string displayMessage = null)
        {
            // There is always one entry, even when every argument is null. The list is settable
            // and mutable, so callers can add more errors. The base Exception message is not set
            // from these values.
            ValidationErrors = new List<ValidationError>
            {
                new ValidationError
                {
                    MessageKey = messageKey,
                    PropertyName = propertyName,
                    DisplayMessage = displayMessage
                }
            };
        }
    }
}
