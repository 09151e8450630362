/*
 * Wraps a user DTO and exposes its sign-in flags read-only. ToDto hands back the same DTO
 * instance, so changes made to it show through these properties.
 */
namespace Infrastructure.Core.SharedDomain.AccessControl
{
    /// <summary>
    /// A user as read for sign-in.
    /// </summary>
    public class VelvotraUser
    {
        private readonly VelvotraUserDto dto;

        public VelvotraUser(VelvotraUserDto dto)
        {
            this.dto = dto;
        }

        public bool Active { get { return dto.Active; } }
        public bool Blocked { get { return dto.Blocked; } }
        public bool Deleted { get { return dto.Deleted; } }

        public VelvotraUserDto ToDto()
        {
            return dto;
        }
    }
}
