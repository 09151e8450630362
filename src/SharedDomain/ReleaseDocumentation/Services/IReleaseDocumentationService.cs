/*
 * Tracks whether a user has read the release documentation, and records the reading time in
 * seconds when it is marked read.
 */
namespace Infrastructure.Core.SharedDomain.ReleaseDocumentation.Services
{
    public interface IReleaseDocumentationService
    {
        bool HasRead(int userId);
        void WasRead(int userId, int readingTimeInSeconds);
        void WasReadAndWillBeNotShownUntilTheNextRelease(int userId, int readingTimeInSeconds);
    }
}
