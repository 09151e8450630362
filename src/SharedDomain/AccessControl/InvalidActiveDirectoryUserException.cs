/*
 * Exception raised for a user identity, which it exposes to handlers through a public read-only
 * field.
 */
namespace Infrastructure.Core.SharedDomain.AccessControl
{
    using System;

    public class InvalidActiveDirectoryUserException : Exception
    {
        public readonly UserIdentity UserIdentity;

        public InvalidActiveDirectoryUserException(UserIdentity userIdentity)
        {
            this.UserIdentity = userIdentity;
        }
    }
}
