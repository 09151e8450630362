/*
 * SQL int parameter over int?, reporting a size of 4 bytes to ToSqlParameter.
 */
using System.Data;
namespace Infrastructure.Core.Database.Parameters
{
    public class IntParameter : DatabaseParameter<int?>
    {
        /// <summary>
        /// Not nullable and has no value assigned, so the stored value stays null until Value is
        /// set.
        /// </summary>
        public IntParameter(string name)
            : base(name, SqlDbType.Int, false, ParameterDirection.Input)
        {
        }

        public IntParameter(string name, int? value, bool isNullable = false, ParameterDirection direction = ParameterDirection.Input)
            : base(name, value, SqlDbType.Int, isNullable, direction)
        {
        }

        protected override int GetByteSize()
        {
            return 4;
        }
    }
}
