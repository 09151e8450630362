/*
 * Describes one sales network read from XML: its code, its name, its brand names (each written as
 * a Brand element), one importer company, and lists of sales and service companies.
 */
using System.Collections.Generic;
using System.Xml.Serialization;

namespace Infrastructure.Core.Database.SalesNetwork
{
    [XmlType(TypeName = "SalesNetwork")]
    public class SalesNetworkCompaniesDto
    {
        public string Code { get; set; }
        public string Name { get; set; }

        [XmlArrayItem("Brand")]
        public List<string> Brands { get; set; }

        public CompanyDto Importer { get; set; }
        public List<CompanyDto> Sales { get; set; }
        public List<CompanyDto> Services { get; set; }
    }
}
