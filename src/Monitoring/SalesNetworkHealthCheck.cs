/*
 * Checks database reachability for every company listed in a sales network XML file. Execute loads
 * the repository from the file. For each sales network, it opens and closes a connection to each
 * Sales company and then to each Services company. The first failure stops the run with a
 * HealthStatusException. An unreadable file gives DbConnectionFailed with the file path, and a
 * failed connection gives CompanyDatabaseFromSalesNetworkUnreachable with the company code.
 */
using System;
using Infrastructure.Core.Database;
using Infrastructure.Core.Database.SalesNetwork;

namespace Infrastructure.Core.Monitoring
{
    public class SalesNetworkHealthCheck : HealthCheck
    {
        private readonly string salesNetworkFile;

        public SalesNetworkHealthCheck(string salesNetworkFile)
        {
            this.salesNetworkFile = salesNetworkFile;
        }

        public HealthDiagnostic Diagnose()
        {
            return HealthDiagnosticRegister.Register(this);
        }

        public void Execute()
        {
            var salesNetworkRepository = TryCreateSalesNetworkRepository();
            foreach (var salesNetwork in salesNetworkRepository.FindAll())
            {
                salesNetwork.Sales.ForEach(company =>
                {
                    var connectionProvider = GetConnectionProviderFrom(company);
                    CheckConnectionTo(connectionProvider, company);
                });

                salesNetwork.Services.ForEach(company =>
                {
                    var connectionProvider = GetConnectionProviderFrom(company);
                    CheckConnectionTo(connectionProvider, company);
                });
            }
        }

        private SalesNetworkRepositoryXml TryCreateSalesNetworkRepository()
        {
            try
            {
                // A missing or unreadable file throws here and is reported as DbConnectionFailed,
                // not as a file status.
                return new SalesNetworkRepositoryXml(new System.IO.StreamReader(salesNetworkFile));
            }
            catch (Exception e)
            {
                // The inner exception is kept as the cause, or the exception itself when it has
                // none.
                var exception = new HealthStatusException(HealthStatus.DbConnectionFailed, e.InnerException ?? e);

                exception.AddData("File", salesNetworkFile);
                throw exception;
            }
        }

        private static void CheckConnectionTo(ConnectionProvider connectionProvider, CompanyDto company)
        {
            try
            {
                // Close is reached only after a successful open; an exception from either step is
                // wrapped with the company code.
                connectionProvider.EstablishConnection();
                connectionProvider.Close();
            }
            catch (Exception e)
            {
                var exception = new HealthStatusException(HealthStatus.CompanyDatabaseFromSalesNetworkUnreachable, e.InnerException ?? e);

                exception.AddData("Company", company.Code);
                throw exception;
            }
        }

        private static ConnectionProvider GetConnectionProviderFrom(CompanyDto company)
        {
            // Each company gets its own connector chain, built from that company's own connection
            // string.
            var databaseConnectorCentral = new DatabaseConnectorCentral(company.ConnectionString);
            // The central connector built from the company's connection string locates the
            // enterprise database through VelvotraId.
            return new ConnectionProvider(new DatabaseConnectorEnterprise(company.VelvotraId, databaseConnectorCentral));
        }
    }
}
