/*
 * Exception for database failures that can carry the SqlCommand involved. The shorter constructors
 * chain to the full one, leaving Command null, and the message-only form also leaves the inner
 * exception null.
 */
using System;
using System.Data.SqlClient;

namespace Infrastructure.Core.Database
{
    public class DatabaseException : Exception
    {
        public SqlCommand Command { get; private set; }

        public DatabaseException(string message, Exception innerException, SqlCommand command)
            : base(message, innerException)
        {
            Command = command;
        }

        public DatabaseException(string message, Exception innerException)
            : this(message, innerException, null)
        {
        }

        public DatabaseException(string message)
            : this(message, null, null)
        {
        }
    }
}
