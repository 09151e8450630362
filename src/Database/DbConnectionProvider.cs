/*
 * Builds a SqlConnection for a license id by establishing it through the imported connection class
 * and returning that object's Connection.
 */
using System.Data.SqlClient;
using WS_Common_Management;

namespace Infrastructure.Core.Database
{
    public static class DbConnectionProvider
    {
        public static SqlConnection GetDbConnection(short licenseId)
        {
            var wsConnection = new cls_WS_Connection();
            wsConnection.EstablishConnection(licenseId, "");
            return wsConnection.Connection;
        }
    }
}
