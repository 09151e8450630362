using System.Data;
using System.Data.SqlClient;

namespace Infrastructure.Core.Database
{
    public class QueryCommand : DatabaseCommand
    {
        public QueryCommand(string commandText, CommandType commandType = CommandType.StoredProcedure)
            : base(commandText, commandType)
        {
        }

        /// <summary>
        /// Fill opens a closed connection itself and closes it afterwards; an already open one is
        /// left open.
        /// </summary>
        protected override DatabaseResult ExecuteSqlCommand(SqlCommand sqlCommand)
        {
            // Si por SqlCommand se desea utilizar el fill del DataAdapter, el Fill se 
            //encarga de mantener la conexión
            var result = new DatabaseResult();
            using (var adapter = new SqlDataAdapter { SelectCommand = sqlCommand })
            {
                var resultSet = new DataSet();
                // Every result set returned becomes a table in the DataSet, in order.
                adapter.Fill(resultSet);
                
                result.ResultSet = resultSet;
            }

            return result;
        }
    }
}
