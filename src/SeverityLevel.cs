/*
 * Serializable severity levels stored in one byte; the values run 0 to 3 in declared order.
 */
using System.Runtime.Serialization;

namespace Infrastructure.Core
{
    [DataContract]
    public enum SeverityLevel : byte
    {
        [EnumMember]
        Error,
        [EnumMember]
        Exception,
        [EnumMember]
        Warning,
        [EnumMember]
        Information
    }
}
