-- The example's user, language, company and session counter in the central database.
insert into dbo.gen_internacionalizacion_idiomas (IdIdioma, Culture_Name) values (1, 'es-ES')
insert into dbo.gen_users (usuarioid, usuariodn, Activo, Bloqueo, Eliminado, IdiomaId_Defecto, ActiveDirectoryUser)
values (7, 'Ana', 1, 0, 0, 1, 'DEMO\ana')
insert into dbo.GEN_Empresas (EmpresaId, VELVOTRAId, EmpresaDn, DatosReales) values (3, 103, 'Talleres Demo', 1)
insert into dbo.gen_users_companies (UsuarioId, EmpresaId, Predeterminada) values (7, 3, 1)
insert into dbo.Gen_Contadores (CdgContador, Numero) values (15, 5000)
GO
