/*
 * Parameterless exception raised when no session token matches an id.
 */
namespace Infrastructure.Core.SharedDomain.Services
{
    using System;

    public class InvalidTokenException : Exception
    {
        public InvalidTokenException()
        {
        }
    }
}
