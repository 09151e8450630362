using System;
using Infrastructure.Core.Database;

namespace Infrastructure.Core.Monitoring
{
    /// <summary>
    /// Check whether the database connection obtained with a DatabaseConnector is ok or not.
    /// </summary>
    public class DbConnectionHealthCheck : HealthCheck
    {
        private readonly DatabaseConnector databaseConnector;

        public DbConnectionHealthCheck(DatabaseConnector databaseConnector)
        {
            this.databaseConnector = databaseConnector;
        }

        public HealthDiagnostic Diagnose()
        {
            return HealthDiagnosticRegister.Register(this);
        }

        /// <summary>
        /// Success means a connection could be opened and closed; any failure is reported with the
        /// connector's type name.
        /// </summary>
        public void Execute()
        {
            try
            {
                var connection = new ConnectionProvider(databaseConnector);
                connection.EstablishConnection();
                connection.Close();
            }
            catch (Exception e)
            {
                // The inner exception is kept as the cause, or the exception itself when it has
                // none.
                var exception = new HealthStatusException(HealthStatus.DbConnectionFailed, e.InnerException ?? e);

                exception.AddData("Db connector", databaseConnector.GetType().Name);
                throw exception;
            }
        }
    }
}
