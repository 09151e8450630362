/*
 * Owns one SqlConnection built from a connection string and wraps open and close failures in
 * DatabaseException, passing an empty command bound to that connection. Dispose disposes the
 * SqlConnection.
 */
using System;
using System.Data.SqlClient;

namespace Infrastructure.Core.Database
{
    public class SqlDatabaseConnection : IDatabaseConnection, IDisposable
    {
        private readonly SqlConnection mySqlConnection;

        public SqlDatabaseConnection(string myConnectionString)
        {
            mySqlConnection = new SqlConnection(myConnectionString);
        }

        public void Open()
        {
            try
            {
                mySqlConnection.Open();
            }
            catch (Exception ex)
            {
                // Open wraps every exception type, while Close below wraps only SqlException and
                // lets other exceptions pass unchanged.
                var command = new SqlCommand("", this.mySqlConnection);
                throw new DatabaseException("Error opening database connection.", ex, command);                
            }            
        }

        public void Close()
        {
            try
            {
                mySqlConnection.Close();
            }
            catch(SqlException ex)
            {
                var command = new SqlCommand("", this.mySqlConnection);
                throw new DatabaseException("Error closing database connection.", ex, command);
            }
        }

        /// <summary>
        /// Exposed so callers such as EnterpriseConnectionFactory can read Database and DataSource
        /// or attach commands.
        /// </summary>
        public SqlConnection SqlConnection
        {
            get { return mySqlConnection; }
        }


        public void Dispose()
        {
            this.mySqlConnection.Dispose();
        }
    }
}
