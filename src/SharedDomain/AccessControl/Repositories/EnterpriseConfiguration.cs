/*
 * Holds the three-character currency code read by EnterpriseRepositorySql.
 */
namespace Infrastructure.Core.SharedDomain.AccessControl.Repositories
{
    public class EnterpriseConfiguration
    {
        public string Currency { get; set; }
    }
}
