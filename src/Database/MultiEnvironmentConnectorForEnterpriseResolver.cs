/*
 * Finds the database server that holds a company's data by reading Gen_Empresas through the
 * central connection, then wraps the id and server name in a DatabaseConnectorEnterprise.
 */
using System;

namespace Infrastructure.Core.Database
{
    public class MultiEnvironmentConnectorForEnterpriseResolver
    {
        private readonly ConnectionProvider centralConnection;

        public MultiEnvironmentConnectorForEnterpriseResolver(ConnectionProvider centralConnection)
        {
            this.centralConnection = centralConnection;
        }

        public DatabaseConnectorEnterprise Resolve(short velvotraId)
        {
            var server = centralConnection.QueryScalar<string>("SELECT BD_Servidor FROM Gen_Empresas WHERE VelvotraId = @VelvotraId", new { VelvotraId = velvotraId });

            // A missing row and an empty BD_Servidor both end here, so a connector is never built
            // without a server name.
            if (string.IsNullOrEmpty(server))
            {
                throw new NullReferenceException($"Company with VelvotraId = {velvotraId} not found in Gen_Empresas or BD_Servidor is empty");
            }

            return new DatabaseConnectorEnterprise(velvotraId, server);
        }
    }
}
