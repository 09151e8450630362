/*
 * Lookup contract that returns a session token record for a numeric token id.
 */
using Infrastructure.Core.SharedDomain;

namespace Infrastructure.Core.Database
{
    public interface ExternalWebTokensRepository
    {
        SessionTokenDto GetTokenById(long tokenId);
    }
}
