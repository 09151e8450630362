using System.Data.SqlClient;
using System.Linq;
using Dapper;

namespace Infrastructure.Core.Database
{
	/// <summary>
	/// Same lookup as the base class, but the host comes from the public address column instead of
	/// the server name.
	/// </summary>
	public class DatabaseConnectorEnterpriseFromPublicAddress : DatabaseConnectorEnterprise
	{
		public DatabaseConnectorEnterpriseFromPublicAddress(short licenseId) : base(licenseId) {}

		/// <summary>
		/// Result is cached in the base class's shared dictionary apart from the base class's own
		/// entry for the same id.
		/// </summary>
		protected override EnterpriseConnectionData GetEnterpriseConnectionData(SqlConnection connectionToCentral, short licenseId)
		{
			dynamic dbInformation = connectionToCentral
				.Query("select PublicIPAddress, BD_Nombre, BD_Usuario, BD_Passwd from   dbo.GEN_Empresas where  VelvotraId = @VelvotraId",
					new { VelvotraId = licenseId }).FirstOrDefault();

			if (dbInformation == null)
				throw new DatabaseException("cannot connect with database using license id:  " + licenseId);

			return new EnterpriseConnectionData(
				host: dbInformation.PublicIPAddress,
				user: dbInformation.BD_Usuario,
				name: dbInformation.BD_Nombre,
				passwd: dbInformation.BD_Passwd);
		}
	}
}
