/*
 * Three outcome kinds for a database call: success, handled error, or exception.
 */
namespace Infrastructure.Core.Database
{
    public enum eDatabaseResultType
    {
        Ok,
        HandledError,
        Exception
    }
}
