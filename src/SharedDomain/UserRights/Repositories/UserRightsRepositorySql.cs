/*
 * Loads a user's permissions from SQL by combining direct per-user grants with operations granted
 * through the user's profiles. The resulting rows are wrapped in UserPermissions.
 */
using System.Collections.Generic;
using System.Linq;
using Infrastructure.Core.Database;

namespace Infrastructure.Core.SharedDomain.UserRights.Repositories
{
    public class UserRightsRepositorySql : UserRightsRepository
    {
        private readonly ConnectionProvider connectionProvider;

        public UserRightsRepositorySql(ConnectionProvider connectionProvider)
        {
            this.connectionProvider = connectionProvider;
        }

        public UserPermissions GetUserPermissionsFor(int userId)
        {
            // UNION removes exact duplicate rows, but a direct row denying an operation and a
            // profile row granting it differ in hasPermission. Both rows then come back for the
            // same operation.
            var userPermissions = new List<UserPermission>(connectionProvider.Query<UserPermission>(
                @"
                    select OperacionID as permissionDefinition, Permiso as hasPermission
		            from Gen_Users_Permissions
		            where UsuarioID = @UserId
                union
                    select distinct OperacionId as permissionDefinition, CAST(1 as bit) as hasPermission
		            from dbo.Gen_PerfilesxUsuario PU
		            inner join dbo.Gen_PerfilesxOperaciones PO on PU.PerfilId = PO.PerfilId
		            where UsuarioId = @UserId"
                , new {UserId = userId}
            ).ToList());

            return new UserPermissions(userPermissions);
        }
    }
}
