/*
 * Opens SQL Server connections from one fixed connection string.
 */
using System.Data.SqlClient;

namespace Infrastructure.Core.Database
{
	public class DatabaseConnectorFromConnectionString : DatabaseConnector
	{
		private readonly string connectionString;

		public DatabaseConnectorFromConnectionString(string connectionString)
		{
			this.connectionString = connectionString;
		}

		public SqlConnection EstablishConnection()
		{
			// Each call opens a new connection, which the caller owns and must dispose.
			var connection = new SqlConnection(connectionString);
			connection.Open();

			return connection;
		}
	}
}
