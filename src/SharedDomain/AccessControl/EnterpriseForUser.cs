/*
 * Pairs a company with the user's default flag and converts it to and from the flat
 * EnterpriseForUserDto, field by field. A round trip through ToDto and the DTO constructor
 * therefore keeps every value.
 */
namespace Infrastructure.Core.SharedDomain.AccessControl
{
    /// <summary>
    /// A company that a user may open, and whether it is the user's default one.
    /// </summary>
    public class EnterpriseForUser
    {
        public Enterprise Enterprise { get; private set; }
        public bool IsDefault { get; private set; }

        public EnterpriseForUser(Enterprise enterprise, bool isDefault)
        {
            Enterprise = enterprise;
            IsDefault = isDefault;
        }

        /// <summary>
        /// Builds the inner Enterprise from the DTO's company fields, then chains to the main
        /// constructor.
        /// </summary>
        public EnterpriseForUser(EnterpriseForUserDto dto)
            : this(new Enterprise(dto.Id, dto.VelvotraId, dto.Name, dto.PathLogo, dto.RealData), dto.IsDefault)
        {
        }

        public EnterpriseForUserDto ToDto()
        {
            return new EnterpriseForUserDto
            {
                Id = Enterprise.Id,
                VelvotraId = Enterprise.VelvotraId,
                Name = Enterprise.Name,
                PathLogo = Enterprise.PathLogo,
                RealData = Enterprise.RealData,
                IsDefault = IsDefault
            };
        }
    }
}
