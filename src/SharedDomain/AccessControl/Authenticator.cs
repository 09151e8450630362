using System.Collections.Generic;

namespace Infrastructure.Core.SharedDomain.AccessControl
{
    /// <summary>
    /// Reads users, companies and session tokens, and registers new session tokens.
    /// </summary>
    public interface Authenticator
    {
        VelvotraUser Authenticate(UserIdentity identity);
        SessionTokenDto RegisterSessionToken(VelvotraUserDto user, int enterpriseId, string host);
        SessionTokenDto GetSessionTokenFor(long sessionId);
        EnterprisesForUser GetEnterprisesForUser(int userId);
        IReadOnlyCollection<Enterprise> GetAllEnterprises();
    }
}
