/*
 * Contract that loads the full permission set for one user id.
 */
namespace Infrastructure.Core.SharedDomain.UserRights.Repositories
{
    public interface UserRightsRepository
    {
        UserPermissions GetUserPermissionsFor(int userId);
    }
}
