/*
 * The settable user record that VelvotraUser wraps, carrying the sign-in flags together with the
 * user's default language and domain account name.
 */
namespace Infrastructure.Core.SharedDomain.AccessControl
{
    public class VelvotraUserDto
    {
        public int Id { get; set; }
        public string Name { get; set; }
        public bool Active { get; set; }
        public bool Blocked { get; set; }
        public bool Deleted { get; set; }
        public int DefaultLanguageId { get; set; }
        public string DefaultLanguageCultureName { get; set; }
        public string DomainUserName { get; set; }
    }
}
