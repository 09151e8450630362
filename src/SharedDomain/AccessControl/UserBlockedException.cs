/*
 * Exception that carries the UserIdentity it was built with, in a public read-only field.
 */
namespace Infrastructure.Core.SharedDomain.AccessControl
{
    using System;

    public class UserBlockedException : Exception
    {
        public readonly UserIdentity UserIdentity;

        public UserBlockedException(UserIdentity userIdentity)
        {
            UserIdentity = userIdentity;
        }
    }
}
