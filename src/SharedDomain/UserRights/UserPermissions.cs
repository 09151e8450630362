using System.Collections.Generic;
using System.Linq;

namespace Infrastructure.Core.SharedDomain.UserRights
{
    /// <summary>
    /// All permission rows of one user.
    /// </summary>
    public class UserPermissions
    {
        private readonly List<UserPermission> permissions;

        public UserPermissions(List<UserPermission> permissions)
        {
            this.permissions = permissions;
        }

        /// <summary>
        /// Granted when any row for the permission grants it, so a profile's grant wins over a
        /// user's denial.
        /// </summary>
        public bool Has(PermissionDefinition permissionDefinition)
        {
            return permissions.Any(p => p.PermissionDefinition == permissionDefinition && p.HasPermission);
        }
    }
}
