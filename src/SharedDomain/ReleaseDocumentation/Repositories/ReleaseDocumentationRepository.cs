/*
 * Reads a user's release documentation state as a DTO; saving takes the domain state type instead.
 */
namespace Infrastructure.Core.SharedDomain.ReleaseDocumentation.Repositories
{
    public interface ReleaseDocumentationRepository
    {
        ReleaseDocumentationStateDto GetBy(int userId);
        void Save(ReleaseDocumentationState releaseDocumentationStateDto);
    }
}
