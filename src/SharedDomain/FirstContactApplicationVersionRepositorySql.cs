/*
 * Reads the newest FirstContactVersion string from gen.VersionControl by sorting on
 * RegistrationDate descending and keeping the top row.
 */
using System.Linq;
using Infrastructure.Core.Database;

namespace Infrastructure.Core.SharedDomain
{
    public class FirstContactApplicationVersionRepositorySql : ApplicationVersionRepository
    {
        private readonly ConnectionProvider connectionProvider;

        public FirstContactApplicationVersionRepositorySql(ConnectionProvider connectionProvider)
        {
            this.connectionProvider = connectionProvider;
        }

        public string GetCurrent()
        {
            // An empty table yields null through FirstOrDefault; when RegistrationDate values tie,
            // the database decides which row comes first.
            var version = connectionProvider.Query<string>(@"select top 1 [FirstContactVersion]  
                     from	gen.VersionControl
                     order by [RegistrationDate] desc")
                     .FirstOrDefault();
            return version;
        }
    }
}
