using System;
using Infrastructure.Core.SharedDomain.AccessControl;
using Infrastructure.Core.SharedDomain.Services;

namespace Example
{
    /// <summary>
    /// Signs a user in against the central database and prints the session token it gets.
    /// </summary>
    public static class Program
    {
        public static void Main(string[] args)
        {
            var userName = args.Length > 0 ? args[0] : @"DEMO\ana";

            var token = SharedDomainServiceFactory.Authenticator()
                .PrepareSessionToken(new UserIdentity { Name = userName }, Environment.MachineName);

            Console.WriteLine("Session {0} for user {1} ({2}) in company {3} on {4}",
                token.Id, token.UserId, token.UserDefaultCulture, token.VelvotraId, token.MachineName);
        }
    }
}
