/*
 * Builds a Dapper parameter for a VIN as fixed-length, 17-character ANSI text, sent as char rather
 * than nvarchar.
 */
using Dapper;
using Infrastructure.Core.Database;

namespace Infrastructure.Core
{
    public static class SqlParameterHelper
    {
        public static DbString ForVin(string vin)
        {
            return new DbString { Value = vin, IsFixedLength = true, IsAnsi = true, Length = 17 };
        }
    }
}
