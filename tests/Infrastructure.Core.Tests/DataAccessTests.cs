/*
 * Checks ConnectionProvider's query helpers, its error path and TransactionScopeSql against a new
 * database that ProviderWithRows fills with two rows. The query test runs every helper twice:
 * first with each call handling its own connection, then inside a connection opened by
 * EstablishConnection and ended by Close. It expects the same results on both passes.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Threading.Tasks;
using Infrastructure.Core.Database;
using Xunit;

namespace Infrastructure.Core.Tests
{
    public class DataAccessTests
    {
        public class Row
        {
            public int Id { get; set; }
            public string Name { get; set; }
        }

        private static ConnectionProvider ProviderWithRows()
        {
            var provider = StandIn.NewProvider();
            provider.Execute("create table dbo.Items (Id int not null, Name nvarchar(50) null)");
            // The array inserts one row per element, (1, one) and (2, two), which every assertion
            // below depends on.
            provider.Execute("insert into dbo.Items (Id, Name) values (@Id, @Name)", new[] { new { Id = 1, Name = "one" }, new { Id = 2, Name = "two" } });
            return provider;
        }

        [Fact]
        public async Task QueriesReadWhatExecuteWrote_WithAndWithoutAmbientConnection()
        {
            var provider = ProviderWithRows();
            foreach (var ambient in new[] { false, true })
            {
                if (ambient) provider.EstablishConnection();

                Assert.Equal(new[] { "one", "two" }, provider.Query<Row>("select Id, Name from dbo.Items order by Id").Select(r => r.Name));
                // The untyped Query returns dynamic rows, so Name is read as a member.
                Assert.Equal("two", provider.Query("select Name from dbo.Items where Id = @Id", new { Id = 2 }).Single().Name);
                Assert.Equal(2, provider.QueryScalar<int>("select count(*) from dbo.Items"));
                Assert.Equal(1, (await provider.QueryAsync<Row>("select top 1 Id, Name from dbo.Items order by Id")).Single().Id);
                using (var grid = provider.QueryMultiple("select Name from Items where Id = 1; select Name from Items where Id = 2"))
                {
                    Assert.Equal("one", grid.Read<string>().Single());
                    Assert.Equal("two", grid.Read<string>().Single());
                }
                // QueryRaw takes SqlParameter objects directly, and its rows are indexed by column
                // name.
                Assert.Equal("two", provider.QueryRaw("select Name from Items where Id = @Id", new[] { new SqlParameter("@Id", 2) }).Single()["Name"]);
                Assert.Equal(2, provider.QueryAsDataTable("select * from Items").Rows.Count);
                Assert.Equal("one", provider.QueryAsDataSet("select Name from Items where Id = 1", null).Tables[0].Rows[0][0]);

                // Called on both passes; on the second it ends the ambient connection opened at
                // the top of the loop.
                provider.Close();
            }
        }

        [Fact]
        public void AStatementTheDatabaseRefusesThrowsSqlException()
        {
            var provider = StandIn.NewProvider();
            // The server's SqlException reaches the caller as it is, while QueryCommand in the
            // command tests wraps it in DatabaseException.
            var ex = Assert.Throws<SqlException>(() => provider.Query<int>("select Id from dbo.Missing"));
            Assert.Contains("Missing", ex.Message);
        }

        [Fact]
        public void TransactionScopeCommitsAWorkAndRollsBackOneThatThrows()
        {
            var provider = ProviderWithRows();
            var scope = new TransactionScopeSql(provider);

            // This work completes, so the insert of 3 is committed.
            scope.Execute(() => provider.Execute("insert into Items (Id, Name) values (3, 'three')"));
            // The exception thrown inside the work comes out of Execute unchanged, and the insert
            // of 4 made before it is rolled back, leaving Ids 1, 2 and 3.
            var ex = Assert.Throws<InvalidOperationException>(() => scope.Execute(() =>
            {
                provider.Execute("insert into Items (Id, Name) values (4, 'four')");
                throw new InvalidOperationException("fails");
            }));

            Assert.Equal("fails", ex.Message);
            Assert.Equal(new[] { 1, 2, 3 }, provider.Query<int>("select Id from Items order by Id"));
            // After both works the provider's connection is closed again.
            Assert.True(provider.IsClosed());
        }
    }
}
