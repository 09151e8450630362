/*
 * Runs a command for its side effects and returns an empty DatabaseResult. It opens the connection
 * only when it is closed and closes it again afterwards.
 */
using System.Data;
using System.Data.SqlClient;

namespace Infrastructure.Core.Database
{
    public class NonQueryCommand : DatabaseCommand
    {
        public NonQueryCommand(string commandText, CommandType commandType = CommandType.StoredProcedure)
            : base(commandText, commandType)
        {
        }

        protected override DatabaseResult ExecuteSqlCommand(SqlCommand sqlCommand)
        {
            // check for open connection
            var connectionOpened = (sqlCommand.Connection.State == ConnectionState.Closed);

            try
            {
                if (connectionOpened)
                {
                    sqlCommand.Connection.Open();
                }

                sqlCommand.ExecuteNonQuery();

                return new DatabaseResult();
            }
            finally
            {
                // Closes the connection even when ExecuteNonQuery throws, but only if this method
                // opened it.
                if (connectionOpened)
                {
                    sqlCommand.Connection.Close();
                }
            }
        }
    }
}
