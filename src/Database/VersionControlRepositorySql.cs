/*
 * Reads version strings through a ConnectionProvider, returning the first value found or an empty
 * string.
 */
using System;
using System.Linq;
using Infrastructure.Core.Database.Parameters;

namespace Infrastructure.Core.Database
{
    public class VersionControlRepositorySql : VersionControlRepository
    {
        private readonly ConnectionProvider connectionProvider;

        /// <summary>
        /// Leaves connectionProvider null, so an instance built this way can run the query methods
        /// only when they are overridden.
        /// </summary>
        [Obsolete("Just for moq")]
        public VersionControlRepositorySql()
        {
            
        }

        public VersionControlRepositorySql(ConnectionProvider connectionProvider)
        {
            this.connectionProvider = connectionProvider;
        }

        public virtual string GetVersionActive()
        {
            const string sqlStatement = @"select Version from gen.VersionControl where Active = 1";
            var versions = this.connectionProvider.Query<string>(sqlStatement);

            // FirstOrDefault gives null when there are no rows or the first value is null, and ??
            // turns both into an empty string.
            return versions.FirstOrDefault() ?? string.Empty;
        }

        public virtual string GetProductVersionActive(string productKey)
        {
            const string sqlStatement = @"select Version from gen.ProductVersion where (ProductKey = @ProductKey)";
            // productKey is passed in an anonymous object whose ProductKey property name matches
            // the @ProductKey placeholder.
            var versions = this.connectionProvider.Query<string>(sqlStatement, new { ProductKey = productKey });

            return versions.FirstOrDefault() ?? string.Empty;
        }
    }
}
