/*
 * Reads and writes gen.ReleaseDocumentationReading through a ConnectionProvider, scoping both
 * GetBy and Save to the version that VersionControlRepositorySql reports as active. Each call asks
 * for that version anew, so once the active version changes, rows of earlier releases are no
 * longer found by GetBy, although they are not deleted. Save runs an update first and inserts only
 * when no row matched.
 */
using System.Linq;
using Infrastructure.Core.Database;

namespace Infrastructure.Core.SharedDomain.ReleaseDocumentation.Repositories
{
    /// <summary>
    /// Keeps one row per user and release, the release being the active version of
    /// gen.VersionControl.
    /// </summary>
    public class ReleaseDocumentationRepositorySql : ReleaseDocumentationRepository
    {
        private readonly ConnectionProvider connectionProvider;
        private readonly VersionControlRepositorySql versionControlRepository;

        public ReleaseDocumentationRepositorySql(ConnectionProvider connectionProvider)
        {
            this.connectionProvider = connectionProvider;
            // The version repository works on the same connection provider as this repository.
            versionControlRepository = new VersionControlRepositorySql(connectionProvider);
        }

        /// <summary>
        /// Null when the user has no reading of the current release.
        /// </summary>
        public ReleaseDocumentationStateDto GetBy(int userId)
        {
            return connectionProvider.Query<ReleaseDocumentationStateDto>(
                @"select UserId, Version, ReadingTimeInSeconds, NotShownUntilTheNextRelease
                  from   gen.ReleaseDocumentationReading
                  where  UserId = @UserId and Version = @Version",
                new { UserId = userId, Version = versionControlRepository.GetVersionActive() }).FirstOrDefault();
        }

        /// <summary>
        /// A later reading of the same release replaces the earlier one.
        /// </summary>
        public void Save(ReleaseDocumentationState releaseDocumentationStateDto)
        {
            // The active version is read once here, so the update and the possible insert both use
            // the same value.
            var parameters = new
            {
                releaseDocumentationStateDto.UserId,
                Version = versionControlRepository.GetVersionActive(),
                releaseDocumentationStateDto.ReadingTimeInSeconds,
                releaseDocumentationStateDto.NotShownUntilTheNextRelease
            };

            var updated = connectionProvider.Execute(
                @"update gen.ReleaseDocumentationReading
                  set    ReadingTimeInSeconds = @ReadingTimeInSeconds, NotShownUntilTheNextRelease = @NotShownUntilTheNextRelease
                  where  UserId = @UserId and Version = @Version", parameters);

            // Zero updated rows means the user has no row for this release yet, so one is inserted
            // with the same parameters. The update and the insert run as two separate commands,
            // not as one statement.
            if (updated == 0)
                connectionProvider.Execute(
                    @"insert into gen.ReleaseDocumentationReading (UserId, Version, ReadingTimeInSeconds, NotShownUntilTheNextRelease)
                      values (@UserId, @Version, @ReadingTimeInSeconds, @NotShownUntilTheNextRelease)", parameters);
        }
    }
}
