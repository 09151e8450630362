namespace Infrastructure.Core.SharedDomain.UserRights
{
    /// <summary>
    /// One permission row of a user: the operation and whether it is granted.
    /// </summary>
    public class UserPermission
    {
        public PermissionDefinition PermissionDefinition { get; set; }
        public bool HasPermission { get; set; }
    }
}
