// Stand-in for cls_WS_Connection of the maker's WS_Common_Management component, which is not
// served here. It opens a real SqlConnection for a licence, taking the connection string named
// "License<id>" (for example "License7") from the application configuration.
using System.Configuration;
using System.Data.SqlClient;

namespace WS_Common_Management
{
    public class cls_WS_Connection
    {
        public SqlConnection Connection { get; private set; }

        /// <summary>
        /// The second argument is accepted as callers pass it and not used. A licence with no
        /// connection string throws ConfigurationErrorsException.
        /// </summary>
        public void EstablishConnection(short licenseId, string connectionName)
        {
            var settings = ConfigurationManager.ConnectionStrings["License" + licenseId];
            if (settings == null)
                throw new ConfigurationErrorsException("No connection string for license " + licenseId);

            Connection = new SqlConnection(settings.ConnectionString);
            Connection.Open();
        }
    }
}
