/*
 * Root type for the sales network XML. Deriving from List lets XmlSerializer read and write the
 * SalesNetworks element as a collection of networks, and From copies any sequence into a new
 * instance.
 */
using System.Collections.Generic;
using System.Xml.Serialization;

namespace Infrastructure.Core.Database.SalesNetwork
{
    [XmlRoot(ElementName = "SalesNetworks")]
    public class SalesNetworks : List<SalesNetworkCompaniesDto>
    {
        public static SalesNetworks From(IEnumerable<SalesNetworkCompaniesDto> listOfSalesNetworks)
        {
            var instance = new SalesNetworks();
            instance.AddRange(listOfSalesNetworks);
            return instance;
        }
    }
}
