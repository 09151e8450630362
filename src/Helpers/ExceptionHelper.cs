/*
 * Guard helpers that throw only when a value is null.
 */
using System;

namespace Infrastructure.Core.Helpers
{
    public static class ExceptionHelper
    {
        public static void ThrowArgumentNullException(Object value, string paramName)
        {
            if (value == null)
            {
                throw new ArgumentNullException(paramName);
            }
        }

        public static void ThrowArgumentException(Object value, string paramName, string additionalMessage = null)
        {
            if (value == null)
            {
                if (string.IsNullOrEmpty(additionalMessage))
                {
                    // With no extra message, paramName becomes the exception's message, not its
                    // ParamName.
                    throw new ArgumentException(paramName);
                }
                else
                {
                    throw new ArgumentException(additionalMessage, paramName);
                }
            }
        }
    }
}
