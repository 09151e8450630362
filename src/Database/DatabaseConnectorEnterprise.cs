using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using Dapper;

namespace Infrastructure.Core.Database
{
	/// <summary>
	/// Opens a connection to one licensed company's database, resolving that company's server,
	/// database and login from the central registry on first use.
	/// </summary>
	public class DatabaseConnectorEnterprise : DatabaseConnector
	{
		/// <summary>
		/// Static, so lookups are shared by every instance and kept for the process lifetime; a
		/// changed registry row is not seen until restart. Keyed by connector kind and license id,
		/// and locked while read or filled.
		/// </summary>
		private static readonly IDictionary<Tuple<Type, short>, EnterpriseConnectionData> CacheConnectionData = new Dictionary<Tuple<Type, short>, EnterpriseConnectionData>();
		private readonly DatabaseConnectorCentral centralConnector;
		private readonly short licenseId;

		public DatabaseConnectorEnterprise(short licenseId)
			: this(licenseId, new DatabaseConnectorCentral()) {}

		public DatabaseConnectorEnterprise(short licenseId, string centralDatabaseServer)
			: this(licenseId)
		{
			// Runs after the chained constructor has created the default central connector, so the
			// override applies to that instance.
			this.centralConnector.OverrideDataSource(centralDatabaseServer);
		}

		public DatabaseConnectorEnterprise(short licenseId, DatabaseConnectorCentral centralConnector)
		{
			this.licenseId = licenseId;
			this.centralConnector = centralConnector;
		}

		public SqlConnection EstablishConnection()
		{
			return ConnectionToEnterprise(WithConnectionDataFor());
		}

		private EnterpriseConnectionData WithConnectionDataFor()
		{
			// Only the first call per connector kind and license id queries the central registry;
			// later calls reuse the cached entry.
			var key = Tuple.Create(GetType(), this.licenseId);
			lock (CacheConnectionData)
			{
				if (!CacheConnectionData.ContainsKey(key)) 
					CacheConnectionData[key] = GetConnectionDataFromDatabase();

				return CacheConnectionData[key];
			}
		}

		private EnterpriseConnectionData GetConnectionDataFromDatabase()
		{
			// The central connection is disposed as soon as the lookup returns; only the data is
			// kept.
			using (var connectionToCentral = centralConnector.EstablishConnection())
				return GetEnterpriseConnectionData(connectionToCentral, licenseId);
		}

		/// <summary>
		/// Virtual so subclasses can read a different host column while keeping the caching and
		/// connection logic.
		/// </summary>
		protected virtual EnterpriseConnectionData GetEnterpriseConnectionData(SqlConnection connectionToCentral, short licenseId)
		{
			dynamic dbInformation = connectionToCentral
				.Query("select BD_Servidor, BD_Nombre, BD_Usuario, BD_Passwd from   dbo.GEN_Empresas where  VelvotraId = @VelvotraId",
					new { VelvotraId = licenseId }).FirstOrDefault();

			// An unknown license id fails here instead of producing an unusable connection string.
			if (dbInformation == null) 
				throw new DatabaseException("cannot connect with database using license id:  " + licenseId);

			return new EnterpriseConnectionData(
				host: dbInformation.BD_Servidor,
				user: dbInformation.BD_Usuario,
				name: dbInformation.BD_Nombre,
				passwd: dbInformation.BD_Passwd);
		}

		private static SqlConnection ConnectionToEnterprise(EnterpriseConnectionData enterpriseConnectionData)
		{
			var connection = new SqlConnection(enterpriseConnectionData.ConnectionString());
			// The connection is returned already open; the caller owns it and must dispose it.
			connection.Open();

			return connection;
		}
	}
}
