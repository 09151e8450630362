using System.Configuration;
using System.Data.SqlClient;

namespace Infrastructure.Core.Database
{
	/// <summary>
	/// Opens a connection to the central database, from the "Central" connection string of the
	/// application configuration unless another one is given.
	/// </summary>
	public class DatabaseConnectorCentral : DatabaseConnector
	{
		private const string CentralConnectionStringName = "Central";
		private string connectionString;

		public DatabaseConnectorCentral()
			: this(ConfigurationManager.ConnectionStrings[CentralConnectionStringName].ConnectionString) {}

		public DatabaseConnectorCentral(string connectionString)
		{
			this.connectionString = connectionString;
		}

		/// <summary>
		/// Points the connector at another server that holds the same database.
		/// </summary>
		public void OverrideDataSource(string server)
		{
			connectionString = new SqlConnectionStringBuilder(connectionString) { DataSource = server }.ConnectionString;
		}

		public SqlConnection EstablishConnection()
		{
			var connection = new SqlConnection(connectionString);
			// Returned open; disposal is left to the caller.
			connection.Open();

			return connection;
		}
	}
}
