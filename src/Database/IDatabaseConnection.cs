/*
 * Disposable wrapper over a SqlConnection with explicit Open and Close calls.
 */
using System;
using System.Data.SqlClient;

namespace Infrastructure.Core.Database
{
    public interface IDatabaseConnection : IDisposable
    {
        void Open();
        void Close();
        SqlConnection SqlConnection { get; }
    }
}
