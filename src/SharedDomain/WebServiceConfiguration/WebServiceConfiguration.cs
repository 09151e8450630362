/*
 * Immutable record of one service id, third-party id, and URL path. The setters are private, so
 * the values are fixed once the constructor runs.
 */
namespace Infrastructure.Core.SharedDomain.WebServiceConfiguration
{
    public class WebServiceConfiguration
    {
        public int ServiceId { get; private set; }
        public long ThirdpartyId { get; private set; }
        public string UrlPath { get; private set; }

        public WebServiceConfiguration(int serviceId, long thirdpartyId, string urlPath)
        {
            ServiceId = serviceId;
            ThirdpartyId = thirdpartyId;
            UrlPath = urlPath;
        }
    }
}
