/*
 * Factory contract that produces a connection wrapper, taking an optional untyped creation
 * argument.
 */
namespace Infrastructure.Core.Database
{
    public interface IDatabaseConnectionFactory
    {
        IDatabaseConnection GetConnection(object creationParams = null);
    }
}
