/*
 * Authenticates users through a repository and builds session tokens from the result. Authenticate
 * rejects a user with a specific exception for each failed check. PrepareSessionToken runs
 * Authenticate, picks the user's default enterprise, and then registers a token. The other methods
 * pass straight through to the repository, turning null results into exceptions. Every method that
 * reaches the repository depends on the instance given to the second constructor.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Infrastructure.Core.SharedDomain.AccessControl;

namespace Infrastructure.Core.SharedDomain.Services
{
    public class AuthenticatorService
    {
        /// <summary>
        /// The parameterless constructor leaves this null. On such an instance, any call that
        /// reaches the repository throws NullReferenceException unless a subclass overrides that
        /// method.
        /// </summary>
        private readonly Authenticator authenticatorRepository;

        [Obsolete("Only for Mocks")]
        public AuthenticatorService()
        {
        }
        
        public AuthenticatorService(Authenticator authenticatorRepository)
        {
            this.authenticatorRepository = authenticatorRepository;
        }

        public virtual VelvotraUserDto Authenticate(UserIdentity userIdentity)
        {
            // The checks run in a fixed order: missing, inactive, blocked, deleted. A user who is
            // both inactive and blocked therefore gets only UserNotActiveException.
            var user = authenticatorRepository.Authenticate(userIdentity);

            // User does not exist
            if (user == null)
            {
                throw new InvalidActiveDirectoryUserException(userIdentity);
            }

            // User is not active
            if (!user.Active)
            {
                throw new UserNotActiveException(userIdentity);
            }

            // User is blocked
            if (user.Blocked)
            {
                throw new UserBlockedException(userIdentity);
            }

            // User is deleted
            if (user.Deleted)
            {
                throw new UserDeletedException(userIdentity);
            }

            return user.ToDto();
        }

        public SessionTokenDto PrepareSessionToken(UserIdentity userIdentity, string host)
        {
            // Authentication runs first, so any user failure surfaces before enterprises are read.
            // Because Authenticate is virtual, a subclass override also changes this path. The
            // token is bound to the default enterprise's id.
            var velvotraUserDto = Authenticate(userIdentity);
            var defaultEnterprise = GetDefaultEnterprise(userIdentity, velvotraUserDto.Id);
            return authenticatorRepository.RegisterSessionToken(velvotraUserDto, defaultEnterprise.Enterprise.Id, host);  
        }

        public virtual SessionTokenDto GetSessionTokenData(long sessionTokenId)
        {
            // A null lookup becomes UnauthorizedException, so callers never receive null.
            var sessionToken = authenticatorRepository.GetSessionTokenFor(sessionTokenId);

            if (sessionToken == null)
            {
                throw new UnauthorizedException();
            }

            return sessionToken;
        }

        public virtual IEnumerable<EnterpriseForUserDto> GetEnterprisesForUser(int userId)
        {
            // Only a null repository result throws; otherwise the enterprise set's full list is
            // returned.
            var enterprises = authenticatorRepository.GetEnterprisesForUser(userId);

            if (enterprises == null)
            {
                throw new UserHasNotEnterprisesException();
            }

            return enterprises.GetAllEnterprises();
        }

        public virtual SessionTokenDto RegisterSessionToken(VelvotraUserDto velvotraUser, int enterpriseId, string host)
        {
            return authenticatorRepository.RegisterSessionToken(velvotraUser, enterpriseId, host);
        }

        /// <summary>
        /// Throws InvalidOperationException from First if no enterprise has the given VelvotraId.
        /// </summary>
        public virtual bool HasRealData(short velvotraId)
        {
            // If several enterprises share the id, the RealData of the first one in repository
            // order is returned.
            return authenticatorRepository.GetAllEnterprises()
                .First(x => x.VelvotraId == velvotraId).RealData;
        }

        private EnterpriseForUser GetDefaultEnterprise(UserIdentity userIdentity,int velvotraUserId)
        {
            // A missing enterprise set and a set without a default both raise
            // MissingPredefinedEnterpriseException. The exception carries the user identity, not
            // the numeric user id.
            var enterprisesForUser = authenticatorRepository.GetEnterprisesForUser(velvotraUserId);

            if (enterprisesForUser == null)
            {
                throw new MissingPredefinedEnterpriseException(userIdentity);
            }

            var defaultEnterprise = enterprisesForUser.GetDefaultEnterprise();

            if (defaultEnterprise == null)
            {
                throw new MissingPredefinedEnterpriseException(userIdentity);
            }
            return defaultEnterprise;
        }

        public IReadOnlyCollection<Enterprise> GetEnterprisesWithRealData()
        {
            // ToList makes the caller's collection a fixed snapshot rather than a query that
            // re-runs on each enumeration.
            return authenticatorRepository.GetAllEnterprises().Where(e=> e.RealData).ToList();
        }
    }
}
