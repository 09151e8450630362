/*
 * Parameterless exception that carries no data beyond the base Exception.
 */
namespace Infrastructure.Core.SharedDomain.AccessControl
{
    using System;

    public class UnauthorizedException : Exception
    {
        public UnauthorizedException()
        {
        }
    }
}
