-- Tables of the SGR area (SQLite), and the ticket statuses and priorities.
CREATE TABLE Status (IdStatus integer PRIMARY KEY, StatusName text NOT NULL, Icon text, Color text, IsDisabled integer NOT NULL DEFAULT 0);
CREATE TABLE Priority (IdPriority integer PRIMARY KEY, PriorityDescription text NOT NULL);
CREATE TABLE UserSupplier (IdUser text NOT NULL, IdSupplier text NOT NULL, PRIMARY KEY (IdUser, IdSupplier));
CREATE TABLE Ticket (IdTicket integer PRIMARY KEY AUTOINCREMENT, IdCompany text NOT NULL, IdSupplier text, IdUser text,
  IdPriority integer REFERENCES Priority, IdStatus integer REFERENCES Status, Description text, CreatedAt datetime NOT NULL);
CREATE TABLE DocumentTicket (IdDocumentTicket integer PRIMARY KEY AUTOINCREMENT, IdTicket integer NOT NULL REFERENCES Ticket,
  IdDocumentType integer, Number integer, InvoicingType text, Description text, NDocument text, FechaOC datetime,
  FechaEntrega datetime, MontoOC text, MontoRecepcionado text, FechaRecepcion datetime, FechaEmision datetime,
  FechaVencimiento datetime, MontoAfecto text, MontoExento text, IVA text, OtrosImpuestos text, MontoTotal text);
CREATE TABLE Tracking (IdTracking integer PRIMARY KEY AUTOINCREMENT, IdTicket integer NOT NULL REFERENCES Ticket,
  IdStatus integer REFERENCES Status, IdUser text, Message text, CreatedAt datetime NOT NULL);
CREATE TABLE Attachment (IdAttachment integer PRIMARY KEY AUTOINCREMENT, IdTicket integer NOT NULL REFERENCES Ticket,
  ContainerName text, ContentType text, CreatedAt datetime NOT NULL, Description text, FileContent blob, FileName text,
  FileSize integer, URLBlod text, UserUpload text);

INSERT INTO Status (IdStatus, StatusName, Icon, Color) VALUES
  (1, 'Borrador', 'fa fa-pencil', 'default'),
  (2, 'Pregunta', 'fa fa-question', 'warning'),
  (3, 'Respondido', 'fa fa-comment', 'info'),
  (4, 'En revisión', 'fa fa-search', 'primary'),
  (5, 'Cerrado', 'fa fa-check', 'success');
INSERT INTO Priority (IdPriority, PriorityDescription) VALUES (1, 'Baja'), (2, 'Media'), (3, 'Alta');
