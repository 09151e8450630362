/*
 * The flat, settable form of EnterpriseForUser, with the company's fields and IsDefault side by
 * side.
 */
namespace Infrastructure.Core.SharedDomain.AccessControl
{
    public class EnterpriseForUserDto
    {
        public int Id { get; set; }
        public short VelvotraId { get; set; }
        public string Name { get; set; }
        public string PathLogo { get; set; }
        public bool RealData { get; set; }
        public bool IsDefault { get; set; }
    }
}
