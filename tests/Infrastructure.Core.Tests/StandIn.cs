using System;
using System.Data.SqlClient;
using Infrastructure.Core.Database;

namespace Infrastructure.Core.Tests
{
    /// <summary>
    /// Databases on the SQL Server stand-in that the test script starts on 127.0.0.1,14330.
    /// </summary>
    public static class StandIn
    {
        public const string Server = "127.0.0.1,14330";

        public static string ConnectionString(string database)
        {
            return "Data Source=" + Server + ";Initial Catalog=" + database + ";User Id=sa;Password=standin;Encrypt=false";
        }

        /// <summary>
        /// A new, empty database loaded with the schema script.
        /// </summary>
        public static string NewDatabase()
        {
            return ConnectionString("T" + Guid.NewGuid().ToString("N"));
        }

        public static ConnectionProvider NewProvider()
        {
            return new ConnectionProvider(new DatabaseConnectorFromConnectionString(NewDatabase()));
        }

        public static readonly string Central = System.Configuration.ConfigurationManager.ConnectionStrings["Central"].ConnectionString;

        public static void Run(string connectionString, string sql, object param = null)
        {
            new ConnectionProvider(new DatabaseConnectorFromConnectionString(connectionString)).Execute(sql, param);
        }

        /// <summary>
        /// Registers a company in the given central database, its own database on the stand-in,
        /// and gives that database's connection string. "4254564B5245" is a password that
        /// PasswordDecode decodes for user "sa".
        /// </summary>
        public static string NewCompany(short velvotraId, string central = null, bool realData = true, string publicAddress = Server)
        {
            var database = "C" + Guid.NewGuid().ToString("N");
            Run(central ?? Central,
                @"insert into dbo.GEN_Empresas (EmpresaId, VELVOTRAId, EmpresaDn, DatosReales, BD_Servidor, BD_Nombre, BD_Usuario, BD_Passwd, PublicIPAddress)
                  values (@VelvotraId, @VelvotraId, @Name, @RealData, @Server, @Database, 'sa', '4254564B5245', @PublicAddress)",
                new { VelvotraId = velvotraId, Name = "Company " + velvotraId, RealData = realData, Server, Database = database, PublicAddress = publicAddress });
            return ConnectionString(database);
        }
    }
}
