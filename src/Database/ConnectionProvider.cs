/*
 * Runs SQL, stored procedures and bulk copies against SQL Server in one of two modes, chosen on
 * each call by whether this instance has a stored ambient connection. After EstablishConnection
 * stores a connection in the logical call context, every operation runs on it inside one
 * transaction. GetTransaction begins that transaction on first use, and it stays pending until
 * Commit or Rollback; Close clears both slots. With no stored connection, each call opens its own
 * connection from the connector, runs without a transaction and disposes the connection before
 * returning. Failures in the synchronous query, execute and bulk-copy methods are sent to Tracker
 * with the SQL or procedure name and its parameters, then rethrown unchanged.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Data.SqlClient;
using System.Linq;
using System.Runtime.Remoting.Messaging;
using System.Threading.Tasks;
using Dapper;
using Infrastructure.Core.Logging.Insights;

namespace Infrastructure.Core.Database
{
    public class ConnectionProvider
    {
        /// <summary>
        /// Source of new connections: EstablishConnection calls it once for the ambient connection,
        /// and each operation run without one calls it once per call. QueryMultiple closes the
        /// connection it gets, so these come back already open.
        /// </summary>
        private readonly DatabaseConnector connector;
        /// <summary>
        /// Null means no override. Query, QueryAsync, Execute and QueryAsDataTable apply it; the
        /// other methods use their own timeout or the driver's default.
        /// </summary>
        private readonly int? defaultCommandTimeout;

        #region Logging keys

        /// <summary>
        /// Property names under which the Log helpers at the end attach details to a tracked
        /// exception.
        /// </summary>
        public const string KeyForLoggingSqlSentence = "SqlCommand";
        public const string KeyForLoggingStoredProcedureName = "StoredProcedureName";
        public const string KeyForLoggingTableName = "TableName";
        public const string KeyForLoggingRowsCount = "RowsCount";
        public const string KeyForLoggingSqlParams = "CommandParams";
        public const string KeyForBulkCopyColumnMapping = "ColumnMapping";
        public const string KeyForBulkCopyBatchSize = "BatchSize";
        public const string KeyForLoggingSqlConnection = "Connection";

        #endregion

        /// <summary>
        /// Prefixes for the logical call context slots. Each is joined with ObjectUniqueId, so two
        /// provider instances on the same flow keep separate connections and transactions.
        /// </summary>
        private const string ConnectionCallContextKey = "conn";
        private const string TransactionCallContextKey = "tx";

        /// <summary>
        /// Ambient connection for this instance. It is stored in the logical call context, so it
        /// follows the current flow of execution, including async continuations and tasks started
        /// from it, rather than a thread. Null means there is no ambient connection.
        /// </summary>
        public SqlConnection CurrentConnection
        {
            get
            {
                return (SqlConnection)CallContext.LogicalGetData(ConnectionCallContextKey + ObjectUniqueId);
            }
            set { CallContext.LogicalSetData(ConnectionCallContextKey + ObjectUniqueId, value); }
        }

        /// <summary>
        /// Ambient transaction, kept in the same call context as the connection. GetTransaction
        /// fills it lazily, and Commit, Rollback and Close clear it.
        /// </summary>
        private SqlTransaction CurrentTransaction
        {
            get
            {
                return (SqlTransaction)CallContext.LogicalGetData(TransactionCallContextKey + ObjectUniqueId);
            }
            set
            {
                CallContext.LogicalSetData(TransactionCallContextKey + ObjectUniqueId, value);
            }
        }

        //don't remove or modify! it is a critical hack in managed execution environment
        private readonly Guid ObjectUniqueId = Guid.NewGuid();

        public ConnectionProvider(DatabaseConnector connector, int? defaultCommandTimeout = null)
        {
            this.connector = connector;
            this.defaultCommandTimeout = defaultCommandTimeout;
        }

        /// <summary>
        /// True only means a connection is stored for this instance and flow; the connection's
        /// actual State is not checked.
        /// </summary>
        public bool IsOpen()
        {
            return CurrentConnection != null;
        }

        public bool IsClosed()
        {
            return !IsOpen();
        }

        /// <summary>
        /// A second call while a connection is stored keeps the existing connection and its
        /// transaction, so nested callers share them.
        /// </summary>
        public void EstablishConnection()
        {
            if (IsOpen())
                return;

            CurrentConnection = connector.EstablishConnection();
        }

        /// <summary>
        /// Does nothing when no transaction was begun. The connection stays open, and the next
        /// ambient operation starts a fresh transaction through GetTransaction.
        /// </summary>
        public void Rollback()
        {
            if (CurrentTransaction == null)
                return;

            CurrentTransaction.Rollback();
            CurrentTransaction = null;
        }

        /// <summary>
        /// Internal, so only code in this assembly can make ambient work permanent. Example:
        /// EstablishConnection, an Execute that inserts a row, Commit, then Close keeps the row.
        /// </summary>
        internal void Commit()
        {
            if (CurrentTransaction == null)
                return;

            CurrentTransaction.Commit();
            CurrentTransaction = null;
        }

        /// <summary>
        /// Closes the ambient connection and clears both slots without committing. Closing a
        /// SqlConnection rolls back any pending transaction, so EstablishConnection, an insert
        /// through Execute and then Close without Commit leaves no row.
        /// </summary>
        public void Close()
        {
            if (IsClosed())
                return;

            CurrentConnection.Close();
            CurrentConnection = null;
            CurrentTransaction = null;
        }

        /// <summary>
        /// Dapper's Query buffers by default, so the rows are fully read before the using block
        /// disposes the per-call connection. An explicit commandTimeout wins over the instance
        /// default; when both are null, the driver default applies.
        /// </summary>
        public IEnumerable<T> Query<T>(string sql, object param = null, int? commandTimeout = null)
        {
            try
            {
                commandTimeout = commandTimeout ?? defaultCommandTimeout;

                if (IsOpen())
                    return CurrentConnection.Query<T>(sql, param, transaction: GetTransaction(), commandTimeout: commandTimeout);

                using (var conn = connector.EstablishConnection())
                    return conn.Query<T>(sql, param, transaction: null, commandTimeout: commandTimeout);
            }
            catch (Exception ex)
            {
                // On the per-call path there is no ambient connection, so the getter fails and the
                // log records its fallback text instead of a connection string.
                LogSqlException(sql, param, ex, SafeConnectionGetter());
                throw;
            }
        }

        /// <summary>
        /// Delegates to Query&lt;T&gt; with dynamic rows, so errors are logged once, inside
        /// Query&lt;T&gt;.
        /// </summary>
        public IEnumerable<dynamic> Query(string sql, object param = null, int? commandTimeout = null)
        {
            return Query<dynamic>(sql, param, commandTimeout);
        }

        /// <summary>
        /// Uses the same connection choice and timeout rule as Query&lt;T&gt;, but has no logging
        /// wrapper. The await stays inside the using block, so the per-call connection lives until
        /// the query finishes.
        /// </summary>
        public async Task<IEnumerable<T>> QueryAsync<T>(string sql, object param = null, int? commandTimeout = null)
        {
            commandTimeout = commandTimeout ?? defaultCommandTimeout;

            if (IsOpen())
                return await CurrentConnection.QueryAsync<T>(sql, param, transaction: GetTransaction(), commandTimeout: commandTimeout);

            using (var conn = connector.EstablishConnection())
                return await conn.QueryAsync<T>(sql, param, transaction: null, commandTimeout: commandTimeout);
        }

        /// <summary>
        /// Always uses the instance default timeout. In ambient mode the change joins the pending
        /// transaction and needs Commit to persist; on the per-call path it runs without an
        /// explicit transaction.
        /// </summary>
        public virtual int Execute(string sql, object param = null)
        {
            try
            {
                if (IsOpen())
                    return CurrentConnection.Execute(sql, param, transaction: GetTransaction(), commandTimeout: defaultCommandTimeout);

                using (var conn = connector.EstablishConnection())
                    return conn.Execute(sql, param, transaction: null, commandTimeout: defaultCommandTimeout);
            }
            catch (Exception ex)
            {
                LogSqlException(sql, param, ex, SafeConnectionGetter());
                throw;
            }
        }

        /// <summary>
        /// Runs the named procedure as CommandType.StoredProcedure and returns Dapper's
        /// affected-row count. The timeout defaults to 60 seconds and ignores the instance default.
        /// Logged failures carry the procedure name and parameters but no connection string.
        /// </summary>
        public int ExecuteStoredProcedure(string storedProcedureName, object param = null, int commandTimeOut = 60)
        {
            try
            {
                if (IsOpen())
                    return CurrentConnection.Execute(storedProcedureName, param, GetTransaction(), commandTimeOut, CommandType.StoredProcedure);

                using (var conn = connector.EstablishConnection())
                    return conn.Execute(storedProcedureName, param, null, commandTimeOut, CommandType.StoredProcedure);
            }
            catch (Exception ex)
            {
                LogStoredProcedureException(storedProcedureName, param, ex);
                throw;
            }
        }

        /// <summary>
        /// Fills a DataSet with the result sets the procedure returns, through
        /// ExecuteStoredProcedureInCommand. In ambient mode the command comes from CreateCommand
        /// and is already bound to the pending transaction.
        /// </summary>
        public DataSet ExecuteStoredProcedureAsQuery(string storedProcedureName, SqlParameter[] sqlParameters = null, DataTableMapping[] dataTableMappings = null)
        {
            try
            {
                if (IsOpen())
                {
                    var command = CreateCommand();
                    return ExecuteStoredProcedureInCommand(storedProcedureName, command, sqlParameters, dataTableMappings);
                }

                using (var conn = connector.EstablishConnection())
                {
                    var command = conn.CreateCommand();
                    return ExecuteStoredProcedureInCommand(storedProcedureName, command, sqlParameters, dataTableMappings);
                }
            }
            catch (Exception ex)
            {
                LogStoredProcedureException(storedProcedureName, sqlParameters, ex);
                throw;
            }
        }

        /// <summary>
        /// The returned GridReader reads lazily, so the caller must read and dispose it. On the
        /// ambient path it holds an open reader on the shared connection until then.
        /// </summary>
        public SqlMapper.GridReader QueryMultiple(string sql, object param = null)
        {
            try
            {
                if (IsOpen())
                    return CurrentConnection.QueryMultiple(sql, param, GetTransaction());

                // Handed to Dapper closed, so it opens it and closes it when the reader is disposed.
                var conn = connector.EstablishConnection();
                conn.Close();
                return conn.QueryMultiple(sql, param);
            }
            catch (Exception ex)
            {
                LogSqlException(sql, param, ex, SafeConnectionGetter());
                throw;
            }
        }

        /// <summary>
        /// No timeout is passed, so the driver default applies whatever the instance default is.
        /// Dapper converts the first column of the first row to T.
        /// </summary>
        public T QueryScalar<T>(string sql, object param = null)
        {
            try
            {
                if (IsOpen())
                    return CurrentConnection.ExecuteScalar<T>(sql, param, GetTransaction());

                using (var conn = connector.EstablishConnection())
                    return conn.ExecuteScalar<T>(sql, param);
            }
            catch (Exception ex)
            {
                LogSqlException(sql, param, ex, SafeConnectionGetter());
                throw;
            }
        }

        /// <summary>
        /// Writes the rows into tableName as one batch, matching columns by position, through
        /// BulkCopy. In ambient mode the copy joins the pending transaction; otherwise it runs on a
        /// fresh connection without one.
        /// </summary>
        public void SqlBulkCopy(string tableName, IEnumerable<DataRow> rows)
        {
            try
            {
                if (IsOpen())
                {
                    using (var bulkCopy = new SqlBulkCopy(CurrentConnection, SqlBulkCopyOptions.Default, GetTransaction()))
                        BulkCopy(tableName, rows, bulkCopy);

                    return;
                }

                using (var conn = connector.EstablishConnection())
                {
                    using (var bulkCopy = new SqlBulkCopy(conn))
                        BulkCopy(tableName, rows, bulkCopy);
                }
            }
            catch (Exception ex)
            {
                // To log the row count, the rows sequence is enumerated again.
                LogSqlBulkCopyException(tableName, rows, ex);
                throw;
            }
        }

        /// <summary>
        /// Same as the row overload, with optional source-to-destination column name mappings and a
        /// batch size. A batch size of 0 sends all rows as one batch; 1000 with 2500 rows gives
        /// batches of 1000, 1000 and 500.
        /// </summary>
        public void SqlBulkCopy(string tableName, DataTable dataTable, Dictionary<string, string> columnMappings = null, int batchSize = 0)
        {
            try
            {
                if (IsOpen())
                {
                    using (var bulkCopy = new SqlBulkCopy(CurrentConnection, SqlBulkCopyOptions.Default, GetTransaction()))
                        BulkCopy(tableName, dataTable.AsEnumerable(), bulkCopy, columnMappings, batchSize);

                    return;
                }

                using (var conn = connector.EstablishConnection())
                {
                    using (var bulkCopy = new SqlBulkCopy(conn))
                        BulkCopy(tableName, dataTable.AsEnumerable(), bulkCopy, columnMappings, batchSize);
                }
            }
            catch (Exception ex)
            {
                LogSqlBulkCopyException(tableName, dataTable, columnMappings, batchSize, ex);
                throw;
            }
        }

        /// <summary>
        /// Loads the query's first result set into a DataTable and returns its rows, so they stay
        /// readable after the per-call connection is disposed. No timeout is set, so the SqlCommand
        /// default applies.
        /// </summary>
        public IEnumerable<DataRow> QueryRaw(string query, SqlParameter[] sqlParameters = null)
        {               
            try
            {
                if (IsOpen())
                {
                    var command = CreateCommand();
                    return ExecuteQueryInCommand(query, command, sqlParameters).AsEnumerable();
                }

                using (var conn = connector.EstablishConnection())
                {
                    var command = conn.CreateCommand();
                    return ExecuteQueryInCommand(query, command, sqlParameters).AsEnumerable();
                }
            }
            catch (Exception ex)
            {
                LogSqlException(query, sqlParameters, ex, SafeConnectionGetter());
                throw;
            }
        }

        /// <summary>
        /// Wraps the single table from QueryAsDataTable in a new DataSet; failures are logged
        /// there, not here.
        /// </summary>
        public DataSet QueryAsDataSet(string query, SqlParameter[] sqlParameters)
        {
            var dataSet = new DataSet();
            var dataTable = QueryAsDataTable(query, sqlParameters);
            dataSet.Tables.Add(dataTable);
            return dataSet;
        }

        /// <summary>
        /// Works like QueryRaw, but returns the table itself and applies the instance default
        /// timeout when one is set.
        /// </summary>
        public DataTable QueryAsDataTable(string query, SqlParameter[] sqlParameters = null)
        {
            try
            {
                if (IsOpen())
                {
                    var command = CreateCommand();
                    if (defaultCommandTimeout != null) { command.CommandTimeout = defaultCommandTimeout.Value; }
                    return ExecuteQueryInCommand(query, command, sqlParameters);
                }

                using (var conn = connector.EstablishConnection())
                {
                    var command = conn.CreateCommand();
                    if (defaultCommandTimeout != null) { command.CommandTimeout = defaultCommandTimeout.Value; }
                    return ExecuteQueryInCommand(query, command, sqlParameters);
                }
            }
            catch (Exception ex)
            {
                LogSqlException(query, sqlParameters, ex, SafeConnectionGetter());
                throw;
            }
        }

        /// <summary>
        /// Shared by both bulk-copy overloads. Mappings are added before the write, the timeout is
        /// fixed at 600 seconds, and ToArray materialises the rows so WriteToServer receives a
        /// DataRow array.
        /// </summary>
        private static void BulkCopy(string tableName, IEnumerable<DataRow> rows, SqlBulkCopy bulkCopy, Dictionary<string, string> columnMappings = null, int batchSize = 0)
        {
            AddColumnMappingsTo(bulkCopy, columnMappings);
            bulkCopy.BatchSize = batchSize;
            bulkCopy.BulkCopyTimeout = 600;
            bulkCopy.DestinationTableName = tableName;
            bulkCopy.WriteToServer(rows.ToArray());
        }

        /// <summary>
        /// Null leaves the mapping collection empty, and SqlBulkCopy then matches columns by
        /// position. Each dictionary entry maps a source column name to a destination column name.
        /// </summary>
        private static void AddColumnMappingsTo(SqlBulkCopy bulkCopy, Dictionary<string, string> columnMappings)
        {
            if (columnMappings == null)
                return;

            foreach (var columnMapping in columnMappings)
                bulkCopy.ColumnMappings.Add(columnMapping.Key, columnMapping.Value);
        }

        /// <summary>
        /// Requires an ambient connection and throws DatabaseException otherwise. The first call on
        /// a flow begins a transaction, and later calls return that same one, so every ambient
        /// operation shares it until Commit, Rollback or Close clears it.
        /// </summary>
        public SqlTransaction GetTransaction()
        {
            if (IsClosed())
                throw new DatabaseException("Connection is not established");

            if (CurrentTransaction == null)
                CurrentTransaction = CurrentConnection.BeginTransaction();

            return CurrentTransaction;
        }

        /// <summary>
        /// ADO.NET refuses to run a command on a connection with a pending local transaction unless
        /// the command names that transaction. The command is therefore bound through
        /// GetTransaction, which also begins the transaction if none exists yet.
        /// </summary>
        private SqlCommand CreateCommand()
        {
            if (IsClosed())
                throw new DatabaseException("create command requires an open connection");

            var cmd = CurrentConnection.CreateCommand();
            cmd.Transaction = GetTransaction();
            return cmd;
        }

        /// <summary>
        /// The adapter fills one table per result set, named Table, Table1 and so on unless
        /// dataTableMappings renames them. The passed SqlParameter objects join this command's
        /// collection, and ADO.NET refuses to add a parameter that already belongs to another
        /// command.
        /// </summary>
        private DataSet ExecuteStoredProcedureInCommand(string storedProcedureName, SqlCommand command, SqlParameter[] sqlParameters, DataTableMapping[] dataTableMappings = null)
        {
            command.CommandText = storedProcedureName;
            command.CommandType = CommandType.StoredProcedure;
            if (sqlParameters != null)
                command.Parameters.AddRange(sqlParameters);
            var dataSet = new DataSet();
            var dataAdapter = new SqlDataAdapter();
            if (dataTableMappings != null)
                dataAdapter.TableMappings.AddRange(dataTableMappings);
            dataAdapter.SelectCommand = command;
            dataAdapter.Fill(dataSet);
            return dataSet;
        }

        /// <summary>
        /// DataTable.Load reads only the reader's first result set, and the using block closes the
        /// reader before the table is returned.
        /// </summary>
        private static DataTable ExecuteQueryInCommand(string query, SqlCommand command, SqlParameter[] sqlParameters = null)
        {
            command.CommandText = query;
            if (sqlParameters != null)
                command.Parameters.AddRange(sqlParameters);

            using (var dataReader = command.ExecuteReader())
            {
                var dataTable = new DataTable();
                dataTable.Load(dataReader);
                return dataTable;
            }
        }

        /// <summary>
        /// Returns a deferred getter rather than a string, so the connection string is read only
        /// while logging. If there is no ambient connection or reading it fails, the fixed fallback
        /// text is logged.
        /// </summary>
        private Func<string> SafeConnectionGetter()
        {
            return () =>
                   {
                       try
                       {
                           return CurrentConnection.ConnectionString;
                       }
                       catch
                       { }

                       return "Can't get connection string";
                   };
        }

        /// <summary>
        /// Attaches the SQL text, the parameter object and the connection string under the logging
        /// keys, then submits the report. getConnectionString runs here, at log time.
        /// </summary>
        private static void LogSqlException(string sql, object param, Exception ex, Func<string> getConnectionString)
        {
            Tracker.PrepareException(ex)
                   .AddObject(KeyForLoggingSqlSentence, sql)
                   .AddObject(KeyForLoggingSqlParams, param)
                   .AddObject(KeyForLoggingSqlConnection, getConnectionString())
                   .Submit();
        }

        private void LogSqlBulkCopyException(string tableName, IEnumerable<DataRow> rows, Exception ex)
        {
            var rowsCount = rows == null ? 0 : rows.Count();
            Tracker.PrepareException(ex)
                   .AddObject(KeyForLoggingTableName, tableName)
                   .AddObject(KeyForLoggingRowsCount, rowsCount)
                   .Submit();
        }

        /// <summary>
        /// Unlike the row overload, this also records the column mappings and batch size. A null
        /// table counts as 0 rows.
        /// </summary>
        private void LogSqlBulkCopyException(string tableName, DataTable dataTable, Dictionary<string, string> columnMappings, int batchSize, Exception ex)
        {
            var rowsCount = dataTable == null ? 0 : dataTable.Rows.Count;
            Tracker.PrepareException(ex)
                   .AddObject(KeyForLoggingTableName, tableName)
                   .AddObject(KeyForLoggingRowsCount, rowsCount)
                   .AddObject(KeyForBulkCopyColumnMapping, columnMappings)
                   .AddObject(KeyForBulkCopyBatchSize, batchSize)
                   .Submit();
        }

        /// <summary>
        /// Records only the procedure name and parameters, with no connection string.
        /// </summary>
        private static void LogStoredProcedureException(string storedProcedureName, object param, Exception ex)
        {
            Tracker.PrepareException(ex)
                   .AddObject(KeyForLoggingStoredProcedureName, storedProcedureName)
                   .AddObject(KeyForLoggingSqlParams, param)
                   .Submit();
        }
    }
}
