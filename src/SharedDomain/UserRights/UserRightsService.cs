/*
 * Answers permission checks by loading the user's UserPermissions from the repository and testing
 * one definition. HasPermission is virtual, so a subclass can replace it.
 */
using Infrastructure.Core.SharedDomain.UserRights.Repositories;

namespace Infrastructure.Core.SharedDomain.UserRights
{
    public class UserRightsService
    {
        private readonly UserRightsRepository repository;

        public UserRightsService(UserRightsRepository repository)
        {
            this.repository = repository;
        }

        /// <summary>
        /// Reads the user's permissions on every call.
        /// </summary>
        public virtual bool HasPermission(int userId, PermissionDefinition permissionDefinition)
        {
            return repository.GetUserPermissionsFor(userId).Has(permissionDefinition);
        }
    }
}
