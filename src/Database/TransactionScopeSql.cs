/*
 * Runs a caller's work inside one connection's transaction: it opens the connection, runs the work
 * and commits. On any exception it rolls back and rethrows, and it closes the connection in every
 * case.
 */
using System;

namespace Infrastructure.Core.Database
{
    public class TransactionScopeSql : TransactionScope
    {
        private readonly ConnectionProvider connection;

        public TransactionScopeSql(ConnectionProvider connection)
        {
            this.connection = connection;
        }

        public virtual void Execute(Action action)
        {
            try
            {
                connection.EstablishConnection();
                action.Invoke();
                connection.Commit();
            }
            catch (Exception)
            {
                // Rollback also runs when EstablishConnection or Commit throws. The bare throw
                // keeps the original stack trace, unless Rollback throws its own exception.
                connection.Rollback();
                throw;
            }
            finally
            {
                connection.Close();
            }
        }

        public virtual T Execute<T>(Func<T> action)
        {
            try
            {
                connection.EstablishConnection();
                var res = action.Invoke();
                connection.Commit();
                // The result is returned only after Commit succeeds.
                return res;
            }
            catch (Exception)
            {
                connection.Rollback();
                throw;
            }
            finally
            {
                connection.Close();
            }
        }
    }
}
