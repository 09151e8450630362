/*
 * Contract that returns every web service configuration entry as a list.
 */
using System.Collections.Generic;

namespace Infrastructure.Core.SharedDomain.WebServiceConfiguration.Repositories
{
    public interface WebServiceConfigurationRepository
    {
        IList<WebServiceConfiguration> Get();
    }
}
