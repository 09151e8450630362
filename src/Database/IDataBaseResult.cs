/*
 * Outcome of a database call: its result kind, any exception, and a DataSet.
 */
using System;
using System.Data;

namespace Infrastructure.Core.Database
{
    public interface IDataBaseResult
    {
        eDatabaseResultType DatabaseResultType { get; }
        Exception Exception { get; }
        DataSet ResultSet { get; }
    }
}
