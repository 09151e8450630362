using System.Linq;
using Infrastructure.Core.SharedDomain.WebServiceConfiguration.Repositories;

namespace Infrastructure.Core.SharedDomain.WebServiceConfiguration
{
    public class WebServiceConfigurationService
    {
        private readonly WebServiceConfigurationRepository repo;

        public WebServiceConfigurationService(WebServiceConfigurationRepository repo)
        {
            this.repo = repo;
        }

        /// <summary>
        /// Reloads every configuration on each call and takes the first match for the pair, or
        /// null when none matches.
        /// </summary>
        public virtual string GetUrlPathFor(int serviceId, long thirdpartyId)
        {
            var webServiceConfigurations = repo.Get();
            var firstOrDefault = webServiceConfigurations.FirstOrDefault(c => c.ServiceId == serviceId && c.ThirdpartyId == thirdpartyId);
            return firstOrDefault == null ? null : firstOrDefault.UrlPath;
        }
    }
}
