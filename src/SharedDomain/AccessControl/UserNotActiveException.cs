/*
 * Exception that stores either a UserIdentity in a public field or a numeric user id in a private
 * field, depending on which constructor is used.
 */
namespace Infrastructure.Core.SharedDomain.AccessControl
{
    using System;

    public class UserNotActiveException : Exception
    { 
        public readonly UserIdentity UserIdentity;
        private int userId;

        public UserNotActiveException(UserIdentity userIdentity)
        {
            UserIdentity = userIdentity;
        }

        public UserNotActiveException(int userId)
        {
            this.userId = userId;
        }
    }
}
