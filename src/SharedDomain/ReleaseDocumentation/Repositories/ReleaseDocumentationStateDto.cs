namespace Infrastructure.Core.SharedDomain.ReleaseDocumentation.Repositories
{
    /// <summary>
    /// A user's reading of the release documentation of one version.
    /// </summary>
    public class ReleaseDocumentationStateDto
    {
        public int UserId { get; set; }
        public string Version { get; set; }
        public int ReadingTimeInSeconds { get; set; }
        public bool NotShownUntilTheNextRelease { get; set; }
    }
}
