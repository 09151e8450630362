/*
 * Contract that hands back an ADO.NET SqlConnection when asked.
 */
using System.Data.SqlClient;

namespace Infrastructure.Core.Database
{
    public interface DatabaseConnector
    {
        SqlConnection EstablishConnection();
    }
}
