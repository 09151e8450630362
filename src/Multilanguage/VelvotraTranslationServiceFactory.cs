/*
 * Both Create overloads end in GetTranslationService, which puts a DatabaseTranslationProvider
 * over a ConnectionProvider. The overloads differ only in how the DatabaseConnectorEnterprise is
 * built.
 */
using Infrastructure.Core.Database;

namespace Infrastructure.Core.Multilanguage
{
    /// <summary>
    /// Builds TranslationService with the corresponding TranslationProvider. The current factory create
    /// 1. DatabaseTranslationProvider fetching translations from the database.
    /// </summary>
    public static class VelvotraTranslationServiceFactory
    {
        public static TranslationService Create(int licenseId, string cultureName)
        {
            // licenseId is narrowed to short; unless overflow checking is enabled, values outside
            // its range wrap, e.g. 70000 becomes 4464.
            var databaseConnectorEnterprise = new DatabaseConnectorEnterprise((short) licenseId);
            var connectionProvider = new ConnectionProvider(databaseConnectorEnterprise);
            return GetTranslationService(cultureName, connectionProvider);
        }

        public static TranslationService Create(int licenseId, string cultureName, string connectionString)
        {
            // Here the enterprise connector is reached through a central connector built on the
            // given connection string, instead of through its one-argument constructor.
            var databaseConnectorCentral = new DatabaseConnectorCentral(connectionString);
            var databaseConnectorEnterprise = new DatabaseConnectorEnterprise((short) licenseId, databaseConnectorCentral);
            var connectionProvider = new ConnectionProvider(databaseConnectorEnterprise);
            return GetTranslationService(cultureName, connectionProvider);
        }

        private static TranslationService GetTranslationService(string cultureName, ConnectionProvider connection)
        {
            // Provider
            var transProvider = new DatabaseTranslationProvider(connection);

            // service
            return new TranslationService(transProvider, cultureName);
        }
    }
}
