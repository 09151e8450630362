/*
 * Reads every service-to-URL mapping by joining the provider index table to the URL table, and
 * builds one configuration object per row.
 */
using System.Collections.Generic;
using System.Linq;
using Infrastructure.Core.Database;

namespace Infrastructure.Core.SharedDomain.WebServiceConfiguration.Repositories
{
    public class WebServiceConfigurationRepositorySql : WebServiceConfigurationRepository
    {
        private readonly ConnectionProvider connectionProvider;

        public WebServiceConfigurationRepositorySql(ConnectionProvider connectionProvider)
        {
            this.connectionProvider = connectionProvider;
        }
        
        public IList<WebServiceConfiguration> Get()
        {
            // The inner join drops provider index rows whose URLId has no match in the URL table.
            var rows = connectionProvider.Query<dynamic>(
                @"select		SP.ServiceId, Sp.ThirdPartyId,  SU.URLPath
                       from		    dbo.WEB_Service_Provider_Index	SP
                       inner join	dbo.WEB_Service_URL				SU
		                       on	SP.URLId = SU.URLId");

            // Because the rows are dynamic, the constructor call is bound at runtime. A null
            // ServiceId, or a value that won't convert to int or long, throws here when the list
            // is built.
            return rows.Select(webServiceConfiguration => new WebServiceConfiguration(
                webServiceConfiguration.ServiceId,
                webServiceConfiguration.ThirdPartyId,
                webServiceConfiguration.URLPath)
                ).ToList();
        }
    }
}
