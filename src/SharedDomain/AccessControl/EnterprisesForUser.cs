using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Infrastructure.Core.SharedDomain.AccessControl
{
    /// <summary>
    /// The companies that a user may open.
    /// </summary>
    public class EnterprisesForUser : IEnumerable<EnterpriseForUser>
    {
        private readonly List<EnterpriseForUser> enterprises = new List<EnterpriseForUser>();

        public void Add(EnterpriseForUser enterprise)
        {
            enterprises.Add(enterprise);
        }

        /// <summary>
        /// The first default company, or null when none is the default.
        /// </summary>
        public EnterpriseForUser GetDefaultEnterprise()
        {
            return enterprises.FirstOrDefault(e => e.IsDefault);
        }

        public IEnumerable<EnterpriseForUserDto> GetAllEnterprises()
        {
            return enterprises.Select(e => e.ToDto()).ToList();
        }

        public IEnumerator<EnterpriseForUser> GetEnumerator()
        {
            return enterprises.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
