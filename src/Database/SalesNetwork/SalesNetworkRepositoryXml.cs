/*
 * Serves sales network data from XML text that is read once at construction. Every lookup
 * deserializes the whole text again into a fresh list and then filters that list in memory.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;
using System.Xml.Serialization;

namespace Infrastructure.Core.Database.SalesNetwork
{
    public class SalesNetworkRepositoryXml : SalesNetworkRepository
    {
        private readonly string salesNetworksXml;

        public SalesNetworkRepositoryXml(TextReader textReader)
        {
            // The whole text is kept, so each call reads it from its start.
            salesNetworksXml = textReader.ReadToEnd();
        }

        private static XmlSerializer Serializer()
        {
            return new XmlSerializer(typeof(SalesNetworks));
        }

        public virtual List<SalesNetworkCompaniesDto> FindAll()
        {
            // DTDs are ignored and no resolver is set, so no external resource is fetched while
            // reading.
            var settings = new XmlReaderSettings { DtdProcessing = DtdProcessing.Ignore, XmlResolver = null };
            var salesNetworks = Serializer().Deserialize(XmlReader.Create(new StringReader(salesNetworksXml), settings));
            // The cast works because the root type SalesNetworks derives from
            // List<SalesNetworkCompaniesDto>.
            return (List<SalesNetworkCompaniesDto>)salesNetworks;
        }

        public SalesNetworkCompaniesDto Find(string id)
        {
            var companiesDto = FindAll();

            return companiesDto.FirstOrDefault(x => x.Code == id);
        }

        public virtual CompanyDto FindCompany(string companyId, string brand)
        {
            var companyGroup = FindAll();
            // First throws when no network lists the brand. Only the Sales list of the first
            // matching network is searched.
            var companies = companyGroup.First(x => x.Brands.Contains(brand)).Sales;

            // companyId is converted to a short on each comparison, so a non-numeric or
            // out-of-range id throws as soon as any company is compared.
            return companies.FirstOrDefault(x => x.VelvotraId == System.Convert.ToInt16(companyId));
        }
    }
}
