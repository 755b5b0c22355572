-- Stand-in tables of the maker's framework (users, groups, roles, companies) and of the catalogue
-- service (suppliers), with the data the site is tried with.
CREATE TABLE Company (IdCompany text PRIMARY KEY, Name text NOT NULL);
CREATE TABLE Users (ID text PRIMARY KEY, UserName text NOT NULL UNIQUE, FullName text, MailAddress text);
CREATE TABLE Groups (GroupId integer PRIMARY KEY, Name text NOT NULL);
CREATE TABLE Roles (RoleId integer PRIMARY KEY, Name text NOT NULL);
CREATE TABLE GroupRoles (GroupId integer NOT NULL, RoleId integer NOT NULL);
CREATE TABLE UserGroups (UserId text NOT NULL, GroupId integer NOT NULL, IdCompany text NOT NULL);
CREATE TABLE Supplier (IdEntity text PRIMARY KEY, Rut text NOT NULL, SupplierName text NOT NULL, Giro text, Sucursal text,
  IsDisabled integer NOT NULL DEFAULT 0);

INSERT INTO Company VALUES ('256A7808-7B0B-4B1B-B3AF-718ED3A59C81', 'Puerto Dalvozo'), ('7C1D2E3F-4A5B-4C6D-8E9F-0A1B2C3D4E5F', 'Quasanix');
INSERT INTO Users VALUES ('11111111-1111-1111-1111-111111111111', 'staff@sgr.example', 'Ana Staff', 'staff@sgr.example'),
  ('22222222-2222-2222-2222-222222222222', 'proveedor@sgr.example', 'Pedro Proveedor', 'proveedor@sgr.example');
INSERT INTO Roles VALUES (1, 'sgr_oc_index'), (2, 'sgr_recepciones_index'), (3, 'sgr_facturas_index'), (4, 'sgr_ticket_index'),
  (5, 'sgr_ticket_create'), (6, 'sgr_supplier_select_all');
INSERT INTO Groups VALUES (1, 'Administrador SGR'), (2, 'Proveedor SGR');
INSERT INTO GroupRoles VALUES (1, 1), (1, 2), (1, 3), (1, 4), (1, 5), (1, 6), (2, 1), (2, 2), (2, 3), (2, 4), (2, 5);
INSERT INTO UserGroups VALUES ('11111111-1111-1111-1111-111111111111', 1, '256A7808-7B0B-4B1B-B3AF-718ED3A59C81'),
  ('11111111-1111-1111-1111-111111111111', 1, '7C1D2E3F-4A5B-4C6D-8E9F-0A1B2C3D4E5F'),
  ('22222222-2222-2222-2222-222222222222', 2, '256A7808-7B0B-4B1B-B3AF-718ED3A59C81');
INSERT INTO Supplier VALUES ('S1', '76123456-0', 'Ferretería Los Andes Ltda', 'Venta de herramientas', 'Santiago Centro', 0),
  ('S2', '96543210-8', 'Transportes Pacífico S.A.', 'Transporte de carga', 'Valparaíso', 0),
  ('S3', '77888999-4', 'Servicios Antiguos SpA', 'Servicios generales', 'Concepción', 1);
INSERT INTO UserSupplier VALUES ('22222222-2222-2222-2222-222222222222', 'S1');
