/*
 * Authenticates one user across several environments, each an AuthenticatorService, and gathers
 * the user's enterprises. Authenticate maps each environment that returns a user to that user, and
 * GetEnterprisesForUser consumes that map to merge enterprise lists. GetUserInEnterprise and
 * RegisterSessionToken walk the environments in order and stop at the first one listing the
 * requested velvotraId. Exceptions from a single environment are swallowed, so a failing
 * environment counts as one where the user is absent.
 */
namespace Infrastructure.Core.SharedDomain.Services
{
    using Infrastructure.Core.SharedDomain.AccessControl;

    using System;
    using System.Collections.Generic;
    using System.Linq;

    public class MultiEnvironmentAuthenticatorService
    {
        /// <summary>
        /// Tried in enumeration order, which decides the winner when several environments grant the
        /// same velvotraId.
        /// </summary>
        private readonly IEnumerable<AuthenticatorService> authenticatorServices;

        /// <summary>
        /// Used only to register session tokens, never to authenticate.
        /// </summary>
        private readonly AuthenticatorService centralAuthenticatorService;

        public MultiEnvironmentAuthenticatorService(
            IEnumerable<AuthenticatorService> authenticatorServices, 
            AuthenticatorService centralAuthenticatorService)
        {
            this.authenticatorServices = authenticatorServices;
            this.centralAuthenticatorService = centralAuthenticatorService;
        }

        public virtual IDictionary<AuthenticatorService, VelvotraUserDto> Authenticate(UserIdentity userIdentity)
        {
            var usersWithAuthenticatorService = new Dictionary<AuthenticatorService, VelvotraUserDto>();

            // A null result leaves the environment out of the map. If the same service were
            // enumerated twice, Add would throw inside the try, and the second occurrence would be
            // skipped.
            foreach (var authenticatorService in this.authenticatorServices)
            {
                try
                {
                    var velvotraUser = authenticatorService.Authenticate(userIdentity);
                    if (velvotraUser != null)
                    {
                        usersWithAuthenticatorService.Add(authenticatorService, velvotraUser);
                    }
                }
                catch (Exception)
                {
                }
            }

            // An empty map, for example when every environment threw, becomes
            // InvalidActiveDirectoryUserException instead of an empty result.
            if (usersWithAuthenticatorService.Count == 0)
            {
                throw new InvalidActiveDirectoryUserException(userIdentity);
            }

            return usersWithAuthenticatorService;
        }

        public virtual EnterprisesForUser GetEnterprisesForUser(IDictionary<AuthenticatorService, VelvotraUserDto> usersWithAuthenticatorService)
        {
            var userEnterprises = new EnterprisesForUser();
            foreach (var usersWithAuthenticatorServiceKVP in usersWithAuthenticatorService)
            {
                var authenticatorService = usersWithAuthenticatorServiceKVP.Key;
                try
                {
                    // Each environment is queried with the Id of the user it returned, since that
                    // id belongs to that environment. Enterprises already added stay in the result
                    // if the loop throws partway through.
                    var enterprisesForUser = authenticatorService.GetEnterprisesForUser(usersWithAuthenticatorServiceKVP.Value.Id);

                    foreach (var enterprise in enterprisesForUser)
                    {
                        userEnterprises.Add(new EnterpriseForUser(enterprise));
                    }
                }
                catch (Exception)
                {
                }
            }

            // Throws when no environment contributed any enterprise, including when the input map
            // is empty.
            if (userEnterprises.Count() == 0)
            {
                throw new UserHasNotEnterprisesException();
            }

            return userEnterprises;
        }

        /// <summary>
        /// Returns the first environment, in enumeration order, where the user authenticates and
        /// can open the given velvotraId.
        /// </summary>
        public virtual KeyValuePair<AuthenticatorService, VelvotraUserDto> GetUserInEnterprise(UserIdentity userIdentity, short velvotraId)
        {
            foreach (var authenticatorService in authenticatorServices)
            {
                try
                {
                    // A null user makes velvotraUser.Id throw inside the try, so that environment
                    // is skipped like any other failure.
                    var velvotraUser = authenticatorService.Authenticate(userIdentity);
                    var enterprises = authenticatorService.GetEnterprisesForUser(velvotraUser.Id);
                    if (enterprises.Any(enterprise => enterprise.VelvotraId == velvotraId))
                    {
                        var userInEnterprise = new KeyValuePair<AuthenticatorService, VelvotraUserDto>(authenticatorService, velvotraUser);
                        return userInEnterprise;
                    }
                }
                catch (Exception)
                {
                }
            }

            throw new InvalidActiveDirectoryUserException(userIdentity);
        }

        /// <summary>
        /// The environment loop only checks access to velvotraId; the token itself is always registered
        /// centrally.
        /// </summary>
        public virtual SessionTokenDto RegisterSessionToken(VelvotraUserDto velvotraUser, int enterpriseId, string host, short velvotraId)
        {
            // Access is checked in each environment by authenticating again. The first environment
            // listing velvotraId ends the loop.
            foreach (var authenticatorService in authenticatorServices)
            {
                try
                {
                    // Authenticates by domain user name alone, so this check does not depend on
                    // which environment issued velvotraUser.
                    var user = authenticatorService.Authenticate(new UserIdentity { Name = velvotraUser.DomainUserName });
                    var enterprises = authenticatorService.GetEnterprisesForUser(user.Id);
                    if (enterprises.Any(enterprise => enterprise.VelvotraId == velvotraId))
                    {
                        // The caller's velvotraUser is passed, not the user found in this
                        // environment, so the token refers to the original user.
                        var sessionToken = centralAuthenticatorService.RegisterSessionToken(velvotraUser, enterpriseId, host);
                        
                        return sessionToken;
                    }
                }
                catch (Exception)
                {
                }
            }

            // Reached when no environment grants access to velvotraId.
            throw new InvalidActiveDirectoryUserException(new UserIdentity { Id = velvotraUser.Id, Name = velvotraUser.Name });
        }
    }
}
