using System;
using System.Data.SqlClient;
using Infrastructure.Core.Database;

namespace Infrastructure.Core.Tests
{
    /// <summary>
    /// Databases on the SQL Server stand-in that the test script starts on 127.0.0.1,14330.
    /// </summary>
    public static class StandIn
    {
        public const string Server = "127.0.0.1,14330";

        public static string ConnectionString(string database)
        {
            return "Data Source=" + Server + ";Initial Catalog=" + database + ";User Id=sa;Password=standin;Encrypt=false";
        }

        /// <summary>
        /// A new, empty database loaded with the schema script.
        /// </summary>
        public static string NewDatabase()
        {
            return ConnectionString("T" + Guid.NewGuid().ToString("N"));
        }

        public static ConnectionProvider NewProvider()
        {
            return new ConnectionProvider(new DatabaseConnectorFromConnectionString(NewDatabase()));
        }

        public static void Run(string connectionString, string sql, object param = null)
        {
            new ConnectionProvider(new DatabaseConnectorFromConnectionString(connectionString)).Execute(sql, param);
        }
    }
}
