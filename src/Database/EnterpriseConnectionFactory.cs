/*
 * Resolves a database connection for an integer enterprise id from a static catalog of connection
 * strings that is built once from a global database. The first call to
 * ResolveConnectionByEnterpriseId takes a lock and calls RetrieveEnterprisesInformation. That
 * method derives a pattern from the global connection string and runs a stored procedure, then
 * FillCache formats one connection string per returned row. Later calls, from any instance, only
 * read the shared dictionary and wrap the string they find in a new SqlDatabaseConnection.
 */
using System;
using System.Collections.Generic;
using System.Data;
using Infrastructure.Core.Database.Parameters;

namespace Infrastructure.Core.Database
{
    using System.Data.SqlClient;

    /// <summary>
    /// Implementación de fábrica de conexiones a base de datos centralizada
    /// </summary>
    public class EnterpriseConnectionFactory : IDatabaseConnectionFactory
    {
        /// <summary>
        /// Format string with {0} for the server and {1} for the database.
        /// RetrieveEnterpriseConnStringPattern sets it before FillCache reads it.
        /// </summary>
        private string myEnterpriseConnStringPattern = string.Empty;

        private static readonly object initSyncRoot = new Object();

        /// <summary>
        /// Es un campo estático y debe ser accedido desde varios hilos
        /// </summary>
        private static volatile Dictionary<int, string> myEnterpriseCatalogCache;

        private readonly string myGlobalDatabaseConnectionString;

        private string myGlobalDatabase;

        private string myGlobalServer;

        public EnterpriseConnectionFactory(string globalDatabaseConnString)
        {
            myGlobalDatabaseConnectionString = globalDatabaseConnString;
        }

        #region IDatabaseConnectionFactory Members

        public IDatabaseConnection GetConnection(object creationParams = null)
        {
            // `is int` is false for null and for other boxed types such as long, so both throw
            // here.
            if (!(creationParams is int))
            {
                throw new ArgumentException("Invalid value. Expected type is int.", "creationParams");
            }

            return ResolveConnectionByEnterpriseId((int)creationParams);
        }

        #endregion

        #region Private members

        private IDatabaseConnection ResolveConnectionByEnterpriseId(int enterpriseId)
        {
            if (myEnterpriseCatalogCache == null)
            {
                //Cuando no hay cache manejamos con lock para obtener el valor
                lock (initSyncRoot)
                {
                    // The second check inside the lock stops a thread that was waiting from
                    // rebuilding a catalog that another thread has just stored.
                    if (myEnterpriseCatalogCache == null)
                    {
                        myEnterpriseCatalogCache = RetrieveEnterprisesInformation();
                    }
                }
            }

            var connStr = "";

            // When the procedure fails or returns no rows, an empty catalog is cached and never
            // rebuilt, so every id ends up here.
            if (!myEnterpriseCatalogCache.TryGetValue(enterpriseId, out connStr))
            {
                throw new ArgumentException("Identifier not found. Cannot resolve a connection. Specify a valid id.");
            }

            // Each call returns a new, unopened connection.
            return new SqlDatabaseConnection(connStr);
        }

        private Dictionary<int, string> RetrieveEnterprisesInformation()
        {
            var result = new Dictionary<int, string>();
            var connection = new SqlDatabaseConnection(myGlobalDatabaseConnectionString);

            RetrieveEnterpriseConnStringPattern(connection);

            using (var cmd = new QueryCommand("gen.SP_GetEnterpriseConnection"))
            {
                // Passes @LicenseId as a nullable parameter holding null, which SetValue stores as
                // DBNull.
                cmd.Add(new IntParameter("@LicenseId", null, true));
                using (var dbResult = cmd.Execute(connection, 0))
                {
                    if (dbResult.DatabaseResultType == eDatabaseResultType.Ok && dbResult.HasRows(0))
                    {
                        FillCache(result, dbResult.ResultSet);
                    }
                }
            }

            return result;
        }

        private void RetrieveEnterpriseConnStringPattern(SqlDatabaseConnection conn)
        {
            myGlobalDatabase = conn.SqlConnection.Database;
            myGlobalServer = conn.SqlConnection.DataSource;

            // Example: "Data Source=srv1;Initial Catalog=Main;..." becomes "Data
            // Source={0};Initial Catalog={1};...". Replace swaps every occurrence, and the server
            // is replaced first.
            myEnterpriseConnStringPattern = myGlobalDatabaseConnectionString.Replace(myGlobalServer, "{0}");
            myEnterpriseConnStringPattern = myEnterpriseConnStringPattern.Replace(myGlobalDatabase, "{1}");
        }

        private void FillCache(Dictionary<int, string> result, DataSet resultSet)
        {
            foreach (DataRow row in resultSet.Tables[0].Rows)
            {
                // Convert.ToInt16 throws OverflowException for ids outside -32768..32767, and when
                // an id repeats, the last row's string wins.
                var licenseId = Convert.ToInt16(row["LicenseId"]);
                var serverName = Convert.ToString(row["ServerName"]);
                var databaseName = Convert.ToString(row["DataBaseName"]);

                result[licenseId] = string.Format(myEnterpriseConnStringPattern, serverName, databaseName);
            }
        }

        #endregion
    }
}
