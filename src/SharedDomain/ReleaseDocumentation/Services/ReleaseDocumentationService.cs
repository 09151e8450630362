/*
 * Records a user's reading of the release documentation through the repository and answers HasRead
 * from the stored state. WasRead passes false as the state's third value and
 * WasReadAndWillBeNotShownUntilTheNextRelease passes true.
 */
using Infrastructure.Core.SharedDomain.ReleaseDocumentation.Repositories;

namespace Infrastructure.Core.SharedDomain.ReleaseDocumentation.Services
{
    public class ReleaseDocumentationService : IReleaseDocumentationService
    {
        private readonly ReleaseDocumentationRepository repository;

        public ReleaseDocumentationService(ReleaseDocumentationRepository repository)
        {
            this.repository = repository;
        }

        /// <summary>
        /// True only when the user has hidden the documentation of the current release.
        /// </summary>
        public bool HasRead(int userId)
        {
            var state = repository.GetBy(userId);
            // A null state means the user has no reading of the current release, which counts as
            // not read. Otherwise only the stored NotShownUntilTheNextRelease flag decides.
            return state != null && state.NotShownUntilTheNextRelease;
        }

        public void WasRead(int userId, int readingTimeInSeconds)
        {
            repository.Save(new ReleaseDocumentationState(userId, readingTimeInSeconds, false));
        }

        public void WasReadAndWillBeNotShownUntilTheNextRelease(int userId, int readingTimeInSeconds)
        {
            repository.Save(new ReleaseDocumentationState(userId, readingTimeInSeconds, true));
        }
    }
}
