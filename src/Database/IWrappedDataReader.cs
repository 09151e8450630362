/*
 * A data reader that also exposes its inner reader and the command behind it.
 */
using System.Data;

namespace Infrastructure.Core.Database
{
    public interface IWrappedDataReader : IDataReader
    {
        IDataReader Reader { get; }
        IDbCommand Command { get; }
    }
}
