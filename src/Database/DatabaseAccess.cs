/*
 * Holds a connection factory in a public, assignable static field shared process-wide.
 */
namespace Infrastructure.Core.Database
{
    public class DatabaseAccess
    {
        public static IDatabaseConnectionFactory ConnectionFactory;
    }
}
