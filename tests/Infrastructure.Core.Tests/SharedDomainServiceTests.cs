/*
 * Runs the shared-domain services against real databases on the test SQL Server. Each test
 * registers a company under its own licence number with StandIn.NewCompany, which gives it a fresh
 * database, and seeds tables with StandIn.Run. It then builds the service through a factory that
 * finds the company by licence or through an explicit connection, and checks what the service
 * reads or writes.
 */
using System;
using Infrastructure.Core.Database;
using Infrastructure.Core.SharedDomain.ConfigurationParameters;
using Infrastructure.Core.SharedDomain.ConfigurationParameters.Repositories;
using Infrastructure.Core.SharedDomain.Services;
using Infrastructure.Core.SharedDomain.UserRights;
using Xunit;

namespace Infrastructure.Core.Tests
{
    public class SharedDomainServiceTests
    {
        [Fact]
        public void ParametersAreReadInTheirOwnTypeOrRefused()
        {
            var company = StandIn.NewCompany(1401);
            StandIn.Run(company, "insert into dbo.Gen_Parameter_Value (ParamId, Value) values (248, '/docs'), (82, 1), (260, 'yes'), (500, 42)");

            // The same rows are read through two routes: by licence, resolved through the central
            // company registration, and by a provider on the company's own connection string.
            var byLicence = new ConfigurationParametersFactory().GetParameter(1401);
            var byProvider = new ConfigurationParametersFactory().GetParameter(new ConnectionProvider(new DatabaseConnectorFromConnectionString(company)));

            Assert.Equal("/docs", byLicence.Execute<string>(GenParameterId.StorageDocumentPath));
            Assert.True(byProvider.Execute<bool>(GenParameterId.ActivSendSMSWorkshop));
            Assert.Equal(42, byProvider.Execute<int>((GenParameterId)500));
            // An id with no row throws ParameterNotFoundException carrying that id.
            Assert.Equal(GenParameterId.SignatureRegistrationParameter,
                Assert.Throws<ParameterNotFoundException>(() => byProvider.Execute<string>(GenParameterId.SignatureRegistrationParameter)).ParameterId);
            // Reading a stored string as int throws ValueIncorrectTypeException naming both the
            // stored and the requested type.
            var wrongType = Assert.Throws<ValueIncorrectTypeException>(() => byProvider.Execute<int>(GenParameterId.KitsWithTaxes));
            Assert.Equal(typeof(string), wrongType.ParameterType);
            Assert.Equal(typeof(int), wrongType.ExpectedType);
        }

        [Fact]
        public void WebServiceUrlOfAConfiguredPair()
        {
            // One pass uses the factory's own central connection, and the other passes
            // StandIn.Central explicitly; each pass uses its own licence, so the two seedings stay
            // apart.
            foreach (var useCentralString in new[] { false, true })
            {
                var licence = (short)(useCentralString ? 1502 : 1501);
                StandIn.Run(StandIn.NewCompany(licence), @"
                    insert into dbo.WEB_Service_URL (URLId, URLPath) values (1, 'http://one/'), (2, 'http://two/')
                    insert into dbo.WEB_Service_Provider_Index (ServiceId, ThirdPartyId, URLId) values (10, 5000000000, 1), (10, 7, 2)");

                var service = useCentralString
                    ? SharedDomainServiceFactory.CreateWebServiceConfigurationService(licence, StandIn.Central)
                    : SharedDomainServiceFactory.CreateWebServiceConfigurationService(licence);

                // 5000000000 is beyond int range, so the third-party id is taken as a long. The
                // URL is picked by the service and third-party pair through the index table.
                Assert.Equal("http://one/", service.GetUrlPathFor(10, 5000000000));
                Assert.Equal("http://two/", service.GetUrlPathFor(10, 7));
            }
        }

        [Fact]
        public void UserRightsGrantedDirectlyOrThroughAProfile()
        {
            // User 5 gets direct rows with Permiso 1 and 0, plus a link to profile 77, which holds
            // one of the directly refused operations. The true results expect one direct grant and
            // one grant through the profile.
            StandIn.Run(StandIn.NewCompany(1601), @"
                insert into dbo.Gen_Users_Permissions (UsuarioID, OperacionID, Permiso) values (5, 2157, 1), (5, 2066, 0), (5, 2139, 0)
                insert into dbo.Gen_PerfilesxUsuario (UsuarioId, PerfilId) values (5, 77)
                insert into dbo.Gen_PerfilesxOperaciones (PerfilId, OperacionId) values (77, 2139)");

            var service = SharedDomainServiceFactory.CreateUserRightsService(1601);

            Assert.True(service.HasPermission(5, PermissionDefinition.AccessToMasterPanel));
            Assert.True(service.HasPermission(5, PermissionDefinition.CreateAppointment));
            Assert.False(service.HasPermission(5, PermissionDefinition.AccessToMechanicPanel));
            // User 6 has no rows at all, so nothing is granted.
            Assert.False(service.HasPermission(6, PermissionDefinition.AccessToMasterPanel));
        }

        [Fact]
        public void ReleaseDocumentationIsHiddenUntilTheNextRelease()
        {
            var company = StandIn.NewCompany(1701);
            StandIn.Run(company, "insert into gen.VersionControl (Version, Active) values ('1.0', 1)");
            var service = SharedDomainServiceFactory.CreateReleaseDocumentationService(1701);

            Assert.False(service.HasRead(8));
            service.WasRead(8, 30);
            Assert.False(service.HasRead(8));
            service.WasReadAndWillBeNotShownUntilTheNextRelease(8, 45);
            Assert.True(service.HasRead(8));
            Assert.False(service.HasRead(9));
            // The stored time is 45, the value from the second call.
            Assert.Equal(45, new ConnectionProvider(new DatabaseConnectorFromConnectionString(company))
                .QueryScalar<int>("select ReadingTimeInSeconds from gen.ReleaseDocumentationReading where UserId = 8"));

            // Marks belong to the active version: once a new version is the active one, user 8
            // counts as not having read.
            StandIn.Run(company, "update gen.VersionControl set Active = 0; insert into gen.VersionControl (Version, Active) values ('1.1', 1)");
            Assert.False(service.HasRead(8));
        }
    }
}
