/*
 * Exception keeping the UserIdentity passed to its constructor, exposed as a public read-only
 * field.
 */
namespace Infrastructure.Core.SharedDomain.AccessControl
{
    using System;

    public class UserDeletedException : Exception
    {
        public readonly UserIdentity UserIdentity;

        public UserDeletedException(UserIdentity userIdentity)
        {
            UserIdentity = userIdentity;
        }
    }
}
