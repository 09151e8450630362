/*
 * Holds one user's reading of the release documentation as a value whose three properties are set
 * only by the constructor, since their setters are private.
 */
namespace Infrastructure.Core.SharedDomain.ReleaseDocumentation.Repositories
{
    /// <summary>
    /// What a user's reading records; the repository adds the current release.
    /// </summary>
    public class ReleaseDocumentationState
    {
        public int UserId { get; private set; }
        public int ReadingTimeInSeconds { get; private set; }
        public bool NotShownUntilTheNextRelease { get; private set; }

        /// <summary>
        /// Stores the arguments as given, with no range check on the reading time.
        /// </summary>
        public ReleaseDocumentationState(int userId, int readingTimeInSeconds, bool notShownUntilTheNextRelease)
        {
            UserId = userId;
            ReadingTimeInSeconds = readingTimeInSeconds;
            NotShownUntilTheNextRelease = notShownUntilTheNextRelease;
        }
    }
}
