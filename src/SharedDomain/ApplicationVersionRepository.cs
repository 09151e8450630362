/*
 * Contract that returns the current application version as a string.
 */
namespace Infrastructure.Core.SharedDomain
{
    public interface ApplicationVersionRepository
    {
        string GetCurrent();
    }
}
