using System.Data.SqlClient;
using WS_Common_Management;

namespace Infrastructure.Core.Database
{
    public static class DbConnectionProvider
    {
        /// <summary>
        /// Opens the connection for the given license with an empty second argument; the caller
        /// owns and must dispose the returned connection.
        /// </summary>
        public static SqlConnection GetDbConnection(short licenseId)
        {
            var someDependencyObject = new cls_WS_Connection();
            someDependencyObject.EstablishConnection(licenseId, "");
            return someDependencyObject.Connection;
        }
    }
}
