/*
 * Holds one company entry, serialized as a Company element, with its code, VelvotraId and
 * connection string.
 */
using System.Xml.Serialization;

namespace Infrastructure.Core.Database.SalesNetwork
{
    [XmlType(TypeName = "Company")]
    public class CompanyDto
    {
        public string Code { get; set; }
        public short VelvotraId { get; set; }
        public string ConnectionString { get; set; }
    }
}
