-- Tables and procedures that the library's SQL reads and writes, with only the columns its
-- statements name. Central and company databases share it.
CREATE SCHEMA gen
GO

CREATE TABLE dbo.GEN_Empresas (
    EmpresaId int NOT NULL PRIMARY KEY,
    VELVOTRAId smallint NULL,
    EmpresaDn nvarchar(100) NULL,
    ImgCompany nvarchar(255) NULL,
    DatosReales bit NOT NULL DEFAULT 0,
    BD_Servidor nvarchar(100) NULL,
    BD_Nombre nvarchar(100) NULL,
    BD_Usuario nvarchar(100) NULL,
    BD_Passwd nvarchar(200) NULL,
    PublicIPAddress nvarchar(100) NULL
)

CREATE TABLE dbo.gen_internacionalizacion_idiomas (
    IdIdioma int NOT NULL PRIMARY KEY,
    Culture_Name nvarchar(10) NOT NULL
)

CREATE TABLE dbo.gen_users (
    usuarioid int NOT NULL PRIMARY KEY,
    usuariodn nvarchar(100) NULL,
    Activo bit NOT NULL DEFAULT 1,
    Bloqueo bit NOT NULL DEFAULT 0,
    Eliminado bit NOT NULL DEFAULT 0,
    IdiomaId_Defecto int NULL,
    ActiveDirectoryUser nvarchar(100) NULL
)

CREATE TABLE dbo.gen_users_companies (
    UsuarioId int NOT NULL,
    EmpresaId int NOT NULL,
    Predeterminada bit NOT NULL DEFAULT 0
)

CREATE TABLE dbo.Gen_Contadores (
    CdgContador int NOT NULL PRIMARY KEY,
    Numero bigint NOT NULL
)

CREATE TABLE dbo.Gen_Sesiones (
    SesionId bigint NOT NULL PRIMARY KEY,
    FechaHoraEntrada datetime NULL,
    UsuarioId int NULL,
    Equipo nvarchar(35) NULL,
    FechaUltimoAviso datetime NULL,
    EmpresaId int NULL,
    Usuario_sistema nvarchar(100) NULL,
    IdiomaId int NULL
)

CREATE TABLE dbo.Gen_Sesiones_entradas (
    SesionId bigint NOT NULL,
    Calendario char(1) NULL
)

CREATE TABLE dbo.Gen_Ejercicios (
    FechaInicial datetime NOT NULL,
    FechaFinal datetime NOT NULL,
    Moneda char(3) NULL
)

CREATE TABLE dbo.ExternalWebSessions (
    SessionToken bigint NOT NULL PRIMARY KEY,
    VelvotraId smallint NULL
)

CREATE TABLE gen.VersionControl (
    Version varchar(50) NULL,
    Active bit NOT NULL DEFAULT 0,
    FirstContactVersion varchar(50) NULL,
    RegistrationDate datetime NULL
)

CREATE TABLE gen.ProductVersion (
    ProductKey varchar(50) NOT NULL,
    Version varchar(50) NULL
)

CREATE TABLE dbo.Gen_Parameter_Value (
    ParamId int NOT NULL PRIMARY KEY,
    Value sql_variant NULL
)

CREATE TABLE dbo.WEB_Service_URL (
    URLId int NOT NULL PRIMARY KEY,
    URLPath nvarchar(255) NULL
)

CREATE TABLE dbo.WEB_Service_Provider_Index (
    ServiceId int NOT NULL,
    ThirdPartyId bigint NOT NULL,
    URLId int NOT NULL
)

CREATE TABLE dbo.Gen_Users_Permissions (
    UsuarioID int NOT NULL,
    OperacionID int NOT NULL,
    Permiso bit NOT NULL
)

CREATE TABLE dbo.Gen_PerfilesxUsuario (
    UsuarioId int NOT NULL,
    PerfilId int NOT NULL
)

CREATE TABLE dbo.Gen_PerfilesxOperaciones (
    PerfilId int NOT NULL,
    OperacionId int NOT NULL
)

CREATE TABLE gen.Localization (
    locKey nvarchar(200) NOT NULL,
    value nvarchar(max) NULL,
    languageId int NOT NULL
)

CREATE TABLE gen.ReleaseDocumentationReading (
    UserId int NOT NULL,
    Version varchar(50) NOT NULL,
    ReadingTimeInSeconds int NOT NULL,
    NotShownUntilTheNextRelease bit NOT NULL
)
GO

-- Gives the next number of a counter.
CREATE PROCEDURE dbo.Gen_PA_Obtiene_Numero @CdgContador int
AS
BEGIN
    declare @Numero bigint

    update dbo.Gen_Contadores set Numero = Numero + 1 where CdgContador = @CdgContador
    select @Numero = Numero from dbo.Gen_Contadores where CdgContador = @CdgContador

    return @Numero
END
GO

-- Every company's server and database when @LicenseId is null, else that licence's.
CREATE PROCEDURE gen.SP_GetEnterpriseConnection @LicenseId int = null
AS
    select VELVOTRAId as LicenseId, BD_Servidor as ServerName, BD_Nombre as DataBaseName
    from   dbo.GEN_Empresas
    where  @LicenseId is null or VELVOTRAId = @LicenseId
GO
