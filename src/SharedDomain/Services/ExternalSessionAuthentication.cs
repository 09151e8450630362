/*
 * Looks up a session token by id and returns it. It throws InvalidTokenException when the
 * repository returns null, and makes no further check on the token it finds.
 */
namespace Infrastructure.Core.SharedDomain.Services
{
    using Infrastructure.Core.Database;

    public class ExternalSessionAuthentication
    {
        readonly ExternalWebTokensRepository repositoryCentralSql;

        public ExternalSessionAuthentication(ExternalWebTokensRepository repositoryCentralSql)
        {
            this.repositoryCentralSql = repositoryCentralSql;
        }

        public SessionTokenDto Execute(long tokenId)
        {
            var sessionToken = repositoryCentralSql.GetTokenById(tokenId);

            if (sessionToken == null)
            {
                throw new InvalidTokenException();
            }

            return sessionToken;
        }
    }
}
