/*
 * Exception with no data of its own; only its type tells it apart.
 */
namespace Infrastructure.Core.SharedDomain.AccessControl
{
    using System;

    public class UserHasNotEnterprisesException : Exception
    {
    }
}
