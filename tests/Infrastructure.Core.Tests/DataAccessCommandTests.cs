/*
 * Exercises the stored-procedure and command layer against SQL Server: ConnectionProvider running
 * procedures and bulk copies, QueryCommand and NonQueryCommand with typed parameters, and the
 * connectors that open company, central or licence databases. Most tests call
 * DatabaseWithProcedures, which loads the Procedures script into a new database before the code
 * under test runs. Assertions cover written data and side results such as output variables, mapped
 * return values, table names and connection state.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Data.SqlClient;
using System.Linq;
using Infrastructure.Core.Database;
using Infrastructure.Core.Database.Parameters;
using Infrastructure.Core.SharedDomain;
using Xunit;

namespace Infrastructure.Core.Tests
{
    public class DataAccessCommandTests
    {
        /// <summary>
        /// GO is a client-side batch separator, not T-SQL, so the script is split on it and each
        /// batch sent alone; create procedure must also open its batch. ListItems returns two
        /// result sets. Report returns a name row, then matching rows, sets both outputs and
        /// returns 5 when nothing matches. Broken can be created but fails when run because its
        /// table does not exist.
        /// </summary>
        private const string Procedures = @"
            create table Items (Id int not null, Name nvarchar(50) null)
            GO
            create procedure dbo.AddItem @Id int, @Name nvarchar(50) as
                insert into Items (Id, Name) values (@Id, @Name)
            GO
            create procedure dbo.ListItems as
            begin
                select Id, Name from Items where Id < 10 order by Id
                select Name from Items where Id >= 10
            end
            GO
            create procedure dbo.Report @Id int, @Count int output, @Missing int output as
            begin
                select 'Items' as TableName
                select Id, Name from Items where Id = @Id
                select @Count = count(*) from Items where Id = @Id
                set @Missing = null
                if @Count = 0 return 5
            end
            GO
            create procedure dbo.Broken as
                select Id from NoSuchTable";

        private static string DatabaseWithProcedures()
        {
            var connectionString = StandIn.NewDatabase();
            foreach (var batch in Procedures.Split(new[] { "GO" }, StringSplitOptions.None))
                StandIn.Run(connectionString, batch);
            return connectionString;
        }

        [Fact]
        public void StoredProceduresChangeRowsAndFillMappedTables_WithAndWithoutAmbientConnection()
        {
            // The first AddItem runs without an ambient connection. After EstablishConnection, the
            // second AddItem and the query share the opened connection until Close.
            var provider = new ConnectionProvider(new DatabaseConnectorFromConnectionString(DatabaseWithProcedures()));
            provider.ExecuteStoredProcedure("dbo.AddItem", new { Id = 1, Name = "one" });
            provider.EstablishConnection();
            provider.ExecuteStoredProcedure("dbo.AddItem", new { Id = 11, Name = "eleven" });

            // The mappings rename the adapter's default names, Table for the first result set and
            // Table1 for the second, so Ids below 10 land in Small and the rest in Large.
            var dataSet = provider.ExecuteStoredProcedureAsQuery("dbo.ListItems", null,
                new[] { new DataTableMapping("Table", "Small"), new DataTableMapping("Table1", "Large") });
            provider.Close();

            Assert.Equal("one", dataSet.Tables["Small"].Rows[0]["Name"]);
            Assert.Equal("eleven", dataSet.Tables["Large"].Rows[0]["Name"]);
            // Without mappings both result sets still arrive as tables, so Count is 2 and the
            // expression gives 1.
            Assert.Equal(1, new ConnectionProvider(new DatabaseConnectorFromConnectionString(DatabaseWithProcedures()))
                .ExecuteStoredProcedureAsQuery("dbo.ListItems").Tables.Count - 1);
        }

        /// <summary>
        /// Query&lt;Item&gt; fills Id and Name from the columns of the same names, as the bulk copy
        /// assertion reads them back.
        /// </summary>
        public class Item
        {
            public Item() { }
            public Item(int id, string name) { Id = id; Name = name; }
            public int Id { get; set; }
            public string Name { get; set; }
        }

        [Fact]
        public void BulkCopyPutsRowsAndDataTablesInTheTable()
        {
            var provider = StandIn.NewProvider();
            provider.Execute("create table dbo.Items (Id int not null, Name nvarchar(50) null)");
            var table = new DataTable();
            table.Columns.Add("Key", typeof(int));
            table.Columns.Add("Text", typeof(string));
            table.Rows.Add(1, "one");
            table.Rows.Add(2, null);

            // With no column map the DataRows are copied by position, since Key and Text match no
            // column names; Take(1) sends only row 1.
            provider.SqlBulkCopy("dbo.Items", table.AsEnumerable().Take(1));
            // The whole table goes through an explicit source-to-destination map, so row 1 is
            // inserted a second time and row 2 keeps its null Name, which reads back as "2 ".
            provider.SqlBulkCopy("Items", table, new Dictionary<string, string> { { "Key", "Id" }, { "Text", "Name" } }, 1);

            Assert.Equal(new[] { "1 one", "1 one", "2 " }, provider.Query<Item>("select Id, Name from Items order by Id").Select(i => i.Id + " " + i.Name));
            // A destination table that does not exist gives InvalidOperationException rather than
            // SqlException.
            Assert.Throws<InvalidOperationException>(() => provider.SqlBulkCopy("dbo.Missing", table));
        }

        [Fact]
        public void QueryCommandNamesTablesReadsOutputsAndReturnValues()
        {
            var connectionString = DatabaseWithProcedures();
            StandIn.Run(connectionString, "insert into Items (Id, Name) values (1, 'one')");

            using (var connection = new SqlDatabaseConnection(connectionString))
            using (var command = new QueryCommand("dbo.Report"))
            {
                command.Add(new IntParameter("@Id", 1));
                // @Missing goes in as 7 with InputOutput and the procedure sets it to null, so the
                // null read back shows the value comes from the database and is not the input
                // echoed.
                command.AddRange(new DatabaseParameter[]
                {
                    new IntParameter("@Count", null, true, ParameterDirection.Output),
                    new IntParameter("@Missing", 7, true, ParameterDirection.InputOutput)
                });
                var result = command.Execute(connection, 0);

                Assert.Equal(eDatabaseResultType.Ok, result.DatabaseResultType);
                // Report's first result set carries the value Items under TableName, and the test
                // expects the matching rows to be found under that name.
                Assert.True(result.HasRows("Items"));
                Assert.Equal(1, result.OutputVariables["@Count"]);
                Assert.Null(result.OutputVariables["@Missing"]);
            }

            using (var connection = new SqlDatabaseConnection(connectionString))
            using (var command = new QueryCommand("dbo.Report"))
            {
                // With Id 99 nothing matches, @Count is 0 and the procedure returns 5; the command
                // reports that case as HandledError.
                command.Add(new IntParameter("@Id", 99));
                command.Add(new IntParameter("@Count", null, true, ParameterDirection.Output));
                command.Add(new IntParameter("@Missing", null, true, ParameterDirection.Output));
                Assert.Equal(eDatabaseResultType.HandledError, command.Execute(connection, 0).DatabaseResultType);
            }
        }

        [Fact]
        public void AFailingProcedureGivesDatabaseExceptionWithTheCommand()
        {
            using (var connection = new SqlDatabaseConnection(DatabaseWithProcedures()))
            using (var command = new QueryCommand("dbo.Broken"))
            {
                // The run-time SQL failure comes back as DatabaseException, with the SqlException
                // inside and the failing command available for its text.
                var ex = Assert.Throws<DatabaseException>(() => command.Execute(connection, 0));
                Assert.IsType<SqlException>(ex.InnerException);
                Assert.Equal("dbo.Broken", ex.Command.CommandText);
            }
        }

        [Fact]
        public void NonQueryCommandChangesRowsAndLeavesAnOpenConnectionOpen()
        {
            var connectionString = DatabaseWithProcedures();
            using (var connection = new SqlDatabaseConnection(connectionString))
            using (var command = new NonQueryCommand("dbo.AddItem"))
            {
                // Opening first sets up the final State check: Execute must leave a connection it
                // did not open still open.
                connection.Open();
                command.Add(new IntParameter("@Id", 3));
                command.Add(new DatabaseParameter<string>("@Name", "three", SqlDbType.NVarChar, false, ParameterDirection.Input));
                command.Execute(connection, 0);

                Assert.Equal(ConnectionState.Open, connection.SqlConnection.State);
            }
            // A separate provider on the same database shows the insert is still there after the
            // using blocks end.
            Assert.Equal("three", new ConnectionProvider(new DatabaseConnectorFromConnectionString(connectionString)).QueryScalar<string>("select Name from Items where Id = 3"));
        }

        [Fact]
        public void ConnectorsOpenCompanyDatabasesFromTheCentralRegistry()
        {
            StandIn.NewCompany(601);
            var publicAddress = StandIn.Server.Replace("127.0.0.1", "localhost");
            StandIn.Run(StandIn.Central, "update dbo.GEN_Empresas set PublicIPAddress = @Address where VELVOTRAId = 601", new { Address = publicAddress });

            using (var connection = new DatabaseConnectorEnterprise(601).EstablishConnection())
                Assert.StartsWith("C", connection.Database);
            using (var connection = new DatabaseConnectorEnterpriseFromPublicAddress(601).EstablishConnection())
                Assert.Equal(publicAddress, connection.DataSource);
            // A company id that is not registered fails with DatabaseException, and its message
            // carries the id.
            var ex = Assert.Throws<DatabaseException>(() => new DatabaseConnectorEnterprise(32000).EstablishConnection());
            Assert.Contains("32000", ex.Message);

            // The resolver reads the registry through a provider on the central connector. An
            // unknown id such as 31999 throws NullReferenceException from Resolve itself, before
            // any connection is attempted.
            var resolver = new MultiEnvironmentConnectorForEnterpriseResolver(new ConnectionProvider(new DatabaseConnectorCentral()));
            using (var connection = resolver.Resolve(601).EstablishConnection())
                Assert.Equal(ConnectionState.Open, connection.State);
            Assert.Throws<NullReferenceException>(() => resolver.Resolve(31999));
        }

        [Fact]
        public void CentralConnectorTakesTheConfigurationOrAnOverriddenServer()
        {
            using (var connection = new DatabaseConnectorCentral().EstablishConnection())
                Assert.Equal("NUEVA_CENTRAL", connection.Database);

            var connector = new DatabaseConnectorCentral(StandIn.ConnectionString("Other").Replace(StandIn.Server, "127.0.0.1,1"));
            connector.OverrideDataSource(StandIn.Server);
            using (var connection = connector.EstablishConnection())
                Assert.Equal("Other", connection.Database);

            // GetDbConnection takes the licence number and opens the database named License901.
            using (var connection = DbConnectionProvider.GetDbConnection(901))
                Assert.Equal("License901", connection.Database);
        }

        [Fact]
        public void EnterpriseConnectionFactoryOpensCompanyDatabasesByPattern()
        {
            var central = StandIn.NewDatabase();
            StandIn.NewCompany(701, central);
            // ConnectionFactory is static, so this assignment holds for every later use of
            // DatabaseAccess in the process.
            DatabaseAccess.ConnectionFactory = new EnterpriseConnectionFactory(central);

            using (var connection = DatabaseAccess.ConnectionFactory.GetConnection(701))
            {
                connection.Open();
                Assert.StartsWith("C", connection.SqlConnection.Database);
            }
            // Company 702 was never created, and the overload taking a short rejects 701 as well;
            // both throw ArgumentException.
            Assert.Throws<ArgumentException>(() => DatabaseAccess.ConnectionFactory.GetConnection(702));
            Assert.Throws<ArgumentException>(() => DatabaseAccess.ConnectionFactory.GetConnection((short)701));
        }

        [Fact]
        public void VersionRepositoriesReadTheActiveAndLatestVersions()
        {
            var provider = StandIn.NewProvider();
            // Passing an array runs the insert once for each element, so both version rows exist.
            provider.Execute(@"insert into gen.VersionControl (Version, Active, FirstContactVersion, RegistrationDate) values (@Version, @Active, @First, @Date)",
                new[]
                {
                    new { Version = "1.0", Active = false, First = "fc1", Date = new DateTime(2020, 1, 1) },
                    new { Version = "2.0", Active = true, First = "fc2", Date = new DateTime(2021, 1, 1) }
                });
            provider.Execute("insert into gen.ProductVersion (ProductKey, Version) values ('P', '3.1')");

            var repository = new VersionControlRepositorySql(provider);
            // 2.0 is the row that is both active and newest; an unknown product key gives an empty
            // string, not null, and the first-contact value comes from the 2.0 row.
            Assert.Equal("2.0", repository.GetVersionActive());
            Assert.Equal("3.1", repository.GetProductVersionActive("P"));
            Assert.Equal(string.Empty, repository.GetProductVersionActive("Q"));
            Assert.Equal("fc2", new FirstContactApplicationVersionRepositorySql(provider).GetCurrent());
        }
    }
}
