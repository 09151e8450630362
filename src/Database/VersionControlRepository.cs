/*
 * Contract with one query that returns the active version as a string.
 */
namespace Infrastructure.Core.Database
{
    public interface VersionControlRepository
    {
        string GetVersionActive();
    }
}
