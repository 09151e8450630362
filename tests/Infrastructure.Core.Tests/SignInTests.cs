/*
 * Exercises sign-in against central databases on the test server. Helpers insert users, links to
 * companies and registered companies. Then AuthenticatorService (built by the factory or directly
 * on one database), MultiEnvironmentAuthenticatorService, ExternalSessionAuthentication and
 * EnterpriseRepositorySql are checked for the user, session or setting they return and for the
 * exception each refusal raises. Most tests write to the configured central database, so each uses
 * its own user ids and licences; the multi-environment test makes two fresh databases.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Infrastructure.Core.Database;
using Infrastructure.Core.SharedDomain.AccessControl;
using Infrastructure.Core.SharedDomain.AccessControl.Repositories;
using Infrastructure.Core.SharedDomain.Services;
using Xunit;

namespace Infrastructure.Core.Tests
{
    public class SignInTests
    {
        /// <summary>
        /// A user with its language, and the counter that numbers sessions, in a central database.
        /// </summary>
        private static UserIdentity NewUser(string central, int id, bool blocked = false, bool deleted = false)
        {
            // The language and counter rows go in only when missing, so calling NewUser repeatedly
            // on one database adds them once.
            StandIn.Run(central, @"
                if not exists (select 1 from dbo.gen_internacionalizacion_idiomas where IdIdioma = 2)
                    insert into dbo.gen_internacionalizacion_idiomas (IdIdioma, Culture_Name) values (2, 'en-US')
                if not exists (select 1 from dbo.Gen_Contadores where CdgContador = 15)
                    insert into dbo.Gen_Contadores (CdgContador, Numero) values (15, 1000)
                insert into dbo.gen_users (usuarioid, usuariodn, Activo, Bloqueo, Eliminado, IdiomaId_Defecto, ActiveDirectoryUser)
                values (@Id, @Name, 1, @Blocked, @Deleted, 2, @Login)",
                new { Id = id, Name = "User " + id, Blocked = blocked, Deleted = deleted, Login = "DOMAIN\\user" + id });
            // The name equals the ActiveDirectoryUser value inserted above, which is the value
            // Authenticate is expected to find the user by.
            return new UserIdentity { Name = "DOMAIN\\user" + id };
        }

        /// <summary>
        /// Adds a user-to-company link. isDefault fills Predeterminada, the flag that decides which
        /// company PrepareSessionToken picks in the tests below.
        /// </summary>
        private static void Link(string central, int userId, short velvotraId, bool isDefault)
        {
            StandIn.Run(central, "insert into dbo.gen_users_companies (UsuarioId, EmpresaId, Predeterminada) values (@UserId, @EnterpriseId, @IsDefault)",
                new { UserId = userId, EnterpriseId = (int)velvotraId, IsDefault = isDefault });
        }

        /// <summary>
        /// Builds the authenticator on the given central database instead of through the factory,
        /// so each environment can point at its own database.
        /// </summary>
        private static AuthenticatorService ServiceOn(string central)
        {
            return new AuthenticatorService(new AuthenticatorRepositorySql(new ConnectionProvider(new DatabaseConnectorCentral(central))));
        }

        [Fact]
        public void AuthenticateGivesTheUserOrTheReasonItIsRefused()
        {
            var service = SharedDomainServiceFactory.Authenticator();
            var user = service.Authenticate(NewUser(StandIn.Central, 1001));

            Assert.Equal(1001, user.Id);
            // Language id 2 on the user row leads to the Culture_Name en-US.
            Assert.Equal("en-US", user.DefaultLanguageCultureName);
            Assert.Equal("DOMAIN\\user1001", user.DomainUserName);
            // An unknown login, a blocked user and a deleted user each give their own exception.
            Assert.Throws<InvalidActiveDirectoryUserException>(() => service.Authenticate(new UserIdentity { Name = "nobody" }));
            Assert.Throws<UserBlockedException>(() => service.Authenticate(NewUser(StandIn.Central, 1002, blocked: true)));
            Assert.Throws<UserDeletedException>(() => service.Authenticate(NewUser(StandIn.Central, 1003, deleted: true)));
        }

        [Fact]
        public void PrepareSessionTokenRegistersASessionForTheDefaultCompany()
        {
            var service = SharedDomainServiceFactory.Authenticator();
            StandIn.NewCompany(1011);
            StandIn.NewCompany(1012, realData: false);
            var identity = NewUser(StandIn.Central, 1011);
            Link(StandIn.Central, 1011, 1011, false);
            Link(StandIn.Central, 1011, 1012, true);

            var token = service.PrepareSessionToken(identity, "HOST-1");

            Assert.Equal(1011, token.UserId);
            // 1012 has DatosReales false but is the default link, and the token still goes to it.
            Assert.Equal(1012, token.VelvotraId);
            Assert.Equal("HOST-1", token.MachineName);
            Assert.Equal("en-US", token.UserDefaultCulture);
            Assert.Equal(token.Id, service.GetSessionTokenData(token.Id).Id);
            // An id with no registered session throws UnauthorizedException.
            Assert.Throws<UnauthorizedException>(() => service.GetSessionTokenData(-1));
            Assert.Equal(new short[] { 1011, 1012 }, service.GetEnterprisesForUser(1011).Select(e => e.VelvotraId).OrderBy(v => v));
            // HasRealData follows the DatosReales value that NewCompany wrote.
            Assert.True(service.HasRealData(1011));
            Assert.False(service.HasRealData(1012));
            Assert.Contains(service.GetEnterprisesWithRealData(), e => e.VelvotraId == 1011);
            Assert.DoesNotContain(service.GetEnterprisesWithRealData(), e => e.VelvotraId == 1012);
        }

        [Fact]
        public void AUserWithoutCompaniesOrDefaultCannotGetASession()
        {
            var service = SharedDomainServiceFactory.Authenticator();
            var withoutCompanies = NewUser(StandIn.Central, 1021);
            var withoutDefault = NewUser(StandIn.Central, 1022);
            StandIn.NewCompany(1022);
            Link(StandIn.Central, 1022, 1022, false);

            // With no links at all, listing companies throws UserHasNotEnterprisesException, yet
            // PrepareSessionToken reports a missing default for both users.
            Assert.Throws<UserHasNotEnterprisesException>(() => service.GetEnterprisesForUser(1021));
            Assert.Throws<MissingPredefinedEnterpriseException>(() => service.PrepareSessionToken(withoutCompanies, "h"));
            Assert.Throws<MissingPredefinedEnterpriseException>(() => service.PrepareSessionToken(withoutDefault, "h"));
        }

        [Fact]
        public void MultiEnvironmentSignInMergesAndPicksEnvironments()
        {
            string first = StandIn.NewDatabase(), second = StandIn.NewDatabase();
            var identity = NewUser(first, 1101);
            // The same user id exists in both databases, each with its own default company.
            NewUser(second, 1101);
            StandIn.NewCompany(1101, first);
            StandIn.NewCompany(1102, second);
            Link(first, 1101, 1101, true);
            Link(second, 1101, 1102, true);
            // 1102 is also registered in the first database, but the user is linked to it only in
            // the second.
            StandIn.NewCompany(1102, first);
            var environments = new[] { ServiceOn(first), ServiceOn(second) };
            var service = new MultiEnvironmentAuthenticatorService(environments, environments[0]);

            var users = service.Authenticate(identity);
            // Authenticate gives one user per environment that knows the login, keyed by that
            // environment's service.
            Assert.Equal(2, users.Count);
            Assert.Equal(new short[] { 1101, 1102 }, service.GetEnterprisesForUser(users).Select(e => e.Enterprise.VelvotraId).OrderBy(v => v));
            // The environment where the user is linked to 1102 is chosen, not the one where 1102
            // is merely registered.
            Assert.Same(environments[1], service.GetUserInEnterprise(identity, 1102).Key);

            var token = service.RegisterSessionToken(users[environments[1]], 1102, "HOST-2", 1102);
            Assert.Equal(1102, token.VelvotraId);
            Assert.Throws<InvalidActiveDirectoryUserException>(() => service.Authenticate(new UserIdentity { Name = "nobody" }));
            // A company the user is linked to nowhere gives the same exception as an unknown
            // login.
            Assert.Throws<InvalidActiveDirectoryUserException>(() => service.GetUserInEnterprise(identity, 1199));
        }

        [Fact]
        public void ExternalSessionFindsAStoredTokenOnly()
        {
            var provider = new ConnectionProvider(new DatabaseConnectorCentral());
            // The token is written through a three-part name into the NUEVA_CENTRAL database and
            // passed as a long.
            provider.Execute("insert into NUEVA_CENTRAL.dbo.ExternalWebSessions (SessionToken, VelvotraId) values (@Token, 1201)", new { Token = 9001201L });
            var authentication = new ExternalSessionAuthentication(new ExternalWebTokensRepositoryCentralSql(provider));

            var token = authentication.Execute(9001201);

            Assert.Equal(9001201, token.Id);
            Assert.Equal(1201, token.VelvotraId);
            // A token that was never stored throws InvalidTokenException.
            Assert.Throws<InvalidTokenException>(() => authentication.Execute(9001202));
        }

        [Fact]
        public void ConfigurationGivesTheCurrencyOfTheFiscalYearOfTodayOrAnEarlierOne()
        {
            var provider = StandIn.NewProvider();
            var today = DateTime.Today;
            // This fiscal year ended about three years ago, so no stored year covers today, yet
            // its currency PTS is expected.
            provider.Execute("insert into dbo.Gen_Ejercicios (FechaInicial, FechaFinal, Moneda) values (@From, @To, @Currency)",
                new { From = today.AddYears(-3).AddDays(-10), To = today.AddYears(-3).AddDays(10), Currency = "PTS" });
            var repository = new EnterpriseRepositorySql(provider);

            Assert.Equal("PTS", repository.GetConfiguration().Currency);

            // Once a year running from six months before to six months after today exists, its
            // currency EUR wins over the older one.
            provider.Execute("insert into dbo.Gen_Ejercicios (FechaInicial, FechaFinal, Moneda) values (@From, @To, @Currency)",
                new { From = today.AddMonths(-6), To = today.AddMonths(6), Currency = "EUR" });
            Assert.Equal("EUR", repository.GetConfiguration().Currency);
        }
    }
}
