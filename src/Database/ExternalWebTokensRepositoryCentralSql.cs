/*
 * Looks up one external web session row in the central database by its token and returns it as a
 * SessionTokenDto, using the shared ConnectionProvider.
 */
using System.Linq;
using Infrastructure.Core.SharedDomain;

namespace Infrastructure.Core.Database
{
    public class ExternalWebTokensRepositoryCentralSql : ExternalWebTokensRepository
    {
        private readonly ConnectionProvider connectionProvider;

        public ExternalWebTokensRepositoryCentralSql(ConnectionProvider connectionProvider)
        {
            this.connectionProvider = connectionProvider;
        }

        public virtual SessionTokenDto GetTokenById(long tokenId)
        {
            // The id is passed as the @Token parameter. When no row matches, FirstOrDefault gives
            // the default value for SessionTokenDto.
            return connectionProvider.Query<SessionTokenDto>(
                @"
                select top 1 SessionToken as Id, VelvotraId from NUEVA_CENTRAL.dbo.ExternalWebSessions
                where SessionToken = @Token
            ", new { Token = tokenId }).FirstOrDefault();
        }
    }
}
