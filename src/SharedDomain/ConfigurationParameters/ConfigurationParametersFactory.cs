/*
 * Builds GetParameter readers over a ConfigurationParametersRepositorySql. The ConnectionProvider
 * can be supplied by the caller, or opened on the enterprise database selected by velvotraId. The
 * velvotraId overload resolves a connection and then delegates to the ConnectionProvider overload,
 * so both paths wrap the repository identically.
 */
namespace Infrastructure.Core.SharedDomain.ConfigurationParameters
{
    using Infrastructure.Core.Database;
    using Infrastructure.Core.SharedDomain.ConfigurationParameters.Repositories;

    public class ConfigurationParametersFactory
    {
        /// <summary>
        /// Builds a reader against the enterprise database identified by velvotraId.
        /// </summary>
        public virtual GetParameter GetParameter(short velvotraId)
        {
            var provider = GetConnectionProvider(velvotraId);
            return GetParameter(provider);
        }

        public virtual GetParameter GetParameter(ConnectionProvider connectionProvider)
        {
            var configurationParametersRepository = new ConfigurationParametersRepositorySql(connectionProvider);
            return new GetParameter(configurationParametersRepository);
        }

        /// <summary>
        /// velvotraId is widened from short to int by the caller and cast back to short here, so no
        /// value changes on this path.
        /// </summary>
        private static ConnectionProvider GetConnectionProvider(int velvotraId)
        {
            var databaseConnector = new DatabaseConnectorEnterprise((short)velvotraId);
            var provider = new ConnectionProvider(databaseConnector);
            return provider;
        }
    }
}
