/*
 * Wires services to SQL repositories by hand, each over a fresh ConnectionProvider built from a
 * database connector. The authenticator uses a central connector. The other services use an
 * enterprise connector chosen by license or velvotra id. One overload builds that enterprise
 * connector on a central connector made from a given connection string. Each call builds new
 * objects; nothing is cached or shared between calls.
 */
using Infrastructure.Core.Database;
using Infrastructure.Core.SharedDomain.AccessControl.Repositories;
using Infrastructure.Core.SharedDomain.ReleaseDocumentation.Repositories;
using Infrastructure.Core.SharedDomain.ReleaseDocumentation.Services;
using Infrastructure.Core.SharedDomain.UserRights;
using Infrastructure.Core.SharedDomain.UserRights.Repositories;
using Infrastructure.Core.SharedDomain.WebServiceConfiguration;
using Infrastructure.Core.SharedDomain.WebServiceConfiguration.Repositories;

namespace Infrastructure.Core.SharedDomain.Services
{
    public static class SharedDomainServiceFactory
    {
        public static AuthenticatorService Authenticator()
        {
            var connectionProvider = new ConnectionProvider(new DatabaseConnectorCentralAsEnterprise());
            
            return new AuthenticatorService(new AuthenticatorRepositorySql(connectionProvider));
        }

        public static WebServiceConfigurationService CreateWebServiceConfigurationService(short licenseId)
        {
            var databaseConnector = new DatabaseConnectorEnterprise(licenseId);
            var connectionProvider = new ConnectionProvider(databaseConnector);
            var repo = new WebServiceConfigurationRepositorySql(connectionProvider);
            return new WebServiceConfigurationService(repo);
        }
        public static WebServiceConfigurationService CreateWebServiceConfigurationService(short licenseId, string connectionString)
        {
            // This overload lets the caller supply the central connection string that the
            // enterprise connector is built on, instead of using the one-argument enterprise
            // connector from the overload above.
            var databaseConnectorCentral = new DatabaseConnectorCentral(connectionString);
            var databaseConnector = new DatabaseConnectorEnterprise(licenseId, databaseConnectorCentral);
            var connectionProvider = new ConnectionProvider(databaseConnector);
            var repo = new WebServiceConfigurationRepositorySql(connectionProvider);
            return new WebServiceConfigurationService(repo);
        }

        public static IReleaseDocumentationService CreateReleaseDocumentationService(int velvotraId)
        {
            // Uses the same enterprise-connector path as CreateUserRightsService, through
            // GetConnectionProvider.
            var connectionProvider = GetConnectionProvider(velvotraId);
            var repository = new ReleaseDocumentationRepositorySql(connectionProvider);
            
            return new ReleaseDocumentationService(repository);
        }

        public static UserRightsService CreateUserRightsService(int velvotraId)
        {
            var connectionProvider = GetConnectionProvider(velvotraId);
            var repository = new UserRightsRepositorySql(connectionProvider);
            
            return new UserRightsService(repository);
        }

        private static ConnectionProvider GetConnectionProvider(int velvotraId)
        {
            // The int is cast to short unchecked, so values above 32767 wrap; for example, 40000
            // becomes -25536.
            return new ConnectionProvider(new DatabaseConnectorEnterprise((short) velvotraId));
        }
    }
}
