/*
 * Runs SQL through the injected ConnectionProvider, passing Dapper parameter objects, to read and
 * write user, session and company data. Authenticate finds a user by domain account name and Get
 * finds one by numeric id. Each wraps the first matching row in a VelvotraUser or returns null.
 * RegisterSessionToken inserts a new session and then calls GetSessionTokenFor to read it back, so
 * the returned token carries the joined company and language data. Both company lookups turn
 * dynamic rows into Enterprise objects through the private helpers at the end.
 */
using System.Collections.Generic;
using System.Linq;
using Dapper;
using Infrastructure.Core.Database;

namespace Infrastructure.Core.SharedDomain.AccessControl.Repositories
{
    public class AuthenticatorRepositorySql : Authenticator
    {
        /// <summary>
        /// Size given to the Host parameter in RegisterSessionToken; the other string parameters
        /// are sent without a fixed size.
        /// </summary>
        private const int HostMaxLength = 35;

        private readonly ConnectionProvider connectionProvider;

        public AuthenticatorRepositorySql(ConnectionProvider connectionProvider)
        {
            this.connectionProvider = connectionProvider;
        }

        /// <summary>
        /// Matches identity.Name against the stored domain account name. The inner join to the
        /// language table means a user without a matching language row returns null, just like an
        /// unknown user. The Active, Blocked and Deleted flags are read here but not checked.
        /// </summary>
        public VelvotraUser Authenticate(UserIdentity identity)
        {
            var user = connectionProvider.Query<VelvotraUserDto>(@"select u.usuarioid as Id, u.usuariodn as Name, Cast(u.Activo as bit) as Active, 
							Cast(u.Bloqueo as bit) as Blocked, Cast(u.Eliminado as bit) as Deleted,
							i.IdIdioma as DefaultLanguageId, 
							i.Culture_Name as DefaultLanguageCultureName, 
                            u.ActiveDirectoryUser as DomainUserName
					  from   dbo.gen_users as u
						inner join dbo.gen_internacionalizacion_idiomas as i on u.IdiomaId_Defecto = i.IdIdioma and Activo = 1
					  where  ActiveDirectoryUser = @UserWindowsName",
                                                         new
                                                             {
                                                                 UserWindowsName = identity.Name
                                                             }).FirstOrDefault();

            if (user != null)
                return new VelvotraUser(user);

            return null;
        }

        /// <summary>
        /// Selects only id, name and Active, and fixes Blocked and Deleted to false. The language
        /// and domain name members of the DTO stay unset, so a user loaded here has no default
        /// language for RegisterSessionToken.
        /// </summary>
        public VelvotraUser Get(int userId)
        {
            var user = connectionProvider.Query<VelvotraUserDto>(@"select usuarioid as Id, usuariodn as Name, Activo as Active, Cast(0 as bit) as Blocked, 
					 Cast(0 as bit) as Deleted
					  from   dbo.gen_users 
					  where  usuarioid = @UserId",
                                                             new
                                                                 {
                                                                     UserId = userId
                                                                 }).FirstOrDefault();

            if (user != null)
                return new VelvotraUser(user);

            return null;
        }

        /// <summary>
        /// The session id is the stored procedure's return value, and that same id keys both
        /// inserted rows. Entry time and last-notice time both start at the server's getdate(). The
        /// user DTO must carry DefaultLanguageId and DomainUserName, as the one read by
        /// Authenticate does.
        /// </summary>
        public SessionTokenDto RegisterSessionToken(VelvotraUserDto user, int enterpriseId, string host)
        {
            var sessionToken = connectionProvider.QueryScalar<long>(@"declare @SessionTokenId		bigint

					exec @SessionTokenId = dbo.Gen_PA_Obtiene_Numero @CdgContador = 15  

					insert into dbo.Gen_Sesiones (  
						SesionId,			FechaHoraEntrada,	UsuarioId,		    Equipo, 
						FechaUltimoAviso,   EmpresaId,			Usuario_sistema,    IdiomaId  )
					values (    
						@SessionTokenId,	getdate(),			@UserId,		    @Host, 
						getdate(),			@EnterpriseId,		@DomainUserName,    @LanguageId	) 

					insert into dbo.Gen_Sesiones_entradas	(  SesionId,		Calendario  )
					values									(  @SessionTokenId,	'S' )
			
					select @SessionTokenId as Id",
                                                                    new
                                                                        {
                                                                            UserId = user.Id,
                                                                            Host = new DbString { Value = host, Length = HostMaxLength },
                                                                            EnterpriseId = enterpriseId,
                                                                            user.DomainUserName,
                                                                            LanguageId = user.DefaultLanguageId,
                                                                        });

            // Reading back through GetSessionTokenFor fills in the culture and company fields, so
            // this can return null after the inserts have already run.
            return GetSessionTokenFor(sessionToken);
        }

        public SessionTokenDto GetSessionTokenFor(long sessionId)
        {
            // The inner join to Gen_Empresas means a session whose company row is gone yields
            // null. A company with no VELVOTRAId reports VelvotraId 0.
            var response = connectionProvider.Query<SessionTokenDto>(@"select S.SesionId as Id, S.UsuarioId as UserId, S.IdiomaId as UserDefaultLanguageId, I.Culture_Name as UserDefaultCulture, isnull(E.VELVOTRAId, 0) as VelvotraId, S.Usuario_sistema as UserLogin, S.Equipo as MachineName
					from dbo.Gen_Sesiones			as S 
						inner join dbo.Gen_Empresas as E on (S.EmpresaId = E.EmpresaId) 
						inner join dbo.Gen_Internacionalizacion_Idiomas as I on (S.IdiomaId = I.IdIdioma) 
					where (S.SesionId = @SessionId)",
                                                                     new
                                                                         {
                                                                             SessionId = sessionId
                                                                         }).FirstOrDefault();

            return response;
        }

        public EnterprisesForUser GetEnterprisesForUser(int userId)
        {
            // Only companies with a VelvotraId are listed, so a user linked only to companies without
            // one gets no rows.
            var rawEnterprises = connectionProvider.Query<dynamic>(@"select     E.EmpresaId as Id, UC.Predeterminada as IsDefault,
                                 E.VELVOTRAId as VelvotraId, E.EmpresaDn as Name, 
                                 E.ImgCompany as PathLogo, E.DatosReales as RealData
					  from       dbo.gen_users_companies    UC
                      inner join dbo.gen_empresas           E
                              on UC.EmpresaId = E.EmpresaId 
					  where     UC.UsuarioId = @UserId
                     and        E.VelvotraId is not null",
                                                                   new { UserId = userId });

            return CreateEnterpriseForUser(rawEnterprises);
        }

        /// <summary>
        /// Uses the same column aliases and VelvotraId filter as GetEnterprisesForUser, but covers
        /// all companies and has no default flag.
        /// </summary>
        public IReadOnlyCollection<Enterprise> GetAllEnterprises()
        {
            var rawEnterprises = connectionProvider.Query<dynamic>(@"select     EmpresaId as Id, VELVOTRAId as VelvotraId,
                                 EmpresaDn as Name, ImgCompany as PathLogo,
                                 DatosReales as RealData
					  from       dbo.gen_empresas
					  where      VelvotraId is not null");

            return CreateEnterprises(rawEnterprises);
        }

        private SessionTokenDto CreateSessionToken(SessionTokenDto sessionToken, VelvotraUserDto velvotraUserDto)
        {
            return new SessionTokenDto
                       {
                           Id = sessionToken.Id,
                           UserId = velvotraUserDto.Id,
                           UserDefaultCulture = velvotraUserDto.DefaultLanguageCultureName
                       };
        }

        /// <summary>
        /// Builds one EnterpriseForUser per row and pairs each company with its Predeterminada
        /// value as IsDefault. For example, two linked companies with one marked default give two
        /// entries, one with IsDefault true.
        /// </summary>
        private EnterprisesForUser CreateEnterpriseForUser(IEnumerable<dynamic> rawEnterprises)
        {
            // No rows give null rather than an empty collection, while GetAllEnterprises returns
            // an empty list in that case.
            if (!rawEnterprises.Any())
                return null;

            var enterprisesForUser = new EnterprisesForUser();

            foreach (var rawEnterprise in rawEnterprises)
            {
                var enterprise = new Enterprise(rawEnterprise.Id, rawEnterprise.VelvotraId, rawEnterprise.Name, rawEnterprise.PathLogo, rawEnterprise.RealData);
                var enterpriseForUser = new EnterpriseForUser(enterprise, rawEnterprise.IsDefault);

                enterprisesForUser.Add(enterpriseForUser);
            }

            return enterprisesForUser;
        }

        private static IReadOnlyCollection<Enterprise> CreateEnterprises(IEnumerable<dynamic> rawEnterprises)
        {
            // ToList builds the whole list before it is returned as a read-only collection.
            var enterprises = rawEnterprises.Select(CreateEnterprise).ToList();

            return enterprises;
        }

        /// <summary>
        /// Members are resolved at run time from the query's column aliases, so renaming an alias
        /// fails only when this call executes.
        /// </summary>
        private static Enterprise CreateEnterprise(dynamic rawEnterprise)
        {
            return new Enterprise(rawEnterprise.Id, rawEnterprise.VelvotraId, rawEnterprise.Name, rawEnterprise.PathLogo, rawEnterprise.RealData);
        }
    }
}
