/*
 * Stores and queries tickets. InsertOne, UpdateOne, ChangesStatus and InsertTracking each wrap
 * their work in one Run call and pass its connection and transaction to every statement. Every
 * status change made through a tracking entry goes through AddTracking, which sets Ticket.IdStatus
 * and appends a Tracking row with the same status. SelectPaginated serves a paged, sorted,
 * filtered list for a grid, and SelectTicketSeleted fetches chosen tickets by id.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Linq;
using MIROLIX.Core.Business.Base;
using MIROLIX.SGR.Entities;

namespace MIROLIX.SGR.Business
{
    public class Ticket : BusinessBase
    {
        /// <summary>Sort expressions by the column index of the ticket list (DataTables' order[0][column]).</summary>
        static readonly string[] OrderColumns = { "t.IdTicket", "t.IdTicket", "Prioridad", "Estado", "FechaCreacion", "Responsable",
                                                  "TDocumento", "RutProveedor", "Proveedor", "t.IdTicket" };

        /// <summary>
        /// CASE has no ELSE, so a document type other than 1, 2 or 3 yields NULL, which
        /// group_concat leaves out of TDocumento.
        /// </summary>
        const string DocumentTypeName = "CASE d.IdDocumentType WHEN 1 THEN 'Factura' WHEN 2 THEN 'OC' WHEN 3 THEN 'Recepciones' END";

        public Ticket(bool transactionScopeEnabled = false) : base(transactionScopeEnabled) { }

        public DataTable SelectOne(long idTicket)
        {
            return Select("SELECT * FROM Ticket WHERE IdTicket = @p0", idTicket);
        }

        public DataTable SelectStatus()
        {
            // Disabled statuses are left out; StatusName is returned under the name Description.
            return Select("SELECT IdStatus, StatusName AS Description FROM Status WHERE IsDisabled = 0 ORDER BY IdStatus");
        }

        public DataTable SelectPriority()
        {
            return Select("SELECT IdPriority, PriorityDescription FROM Priority ORDER BY IdPriority");
        }

        /// <summary>Saves the ticket, its documents, its first message (as tracking) and its attachments; returns its id.</summary>
        public long InsertOne(PritadorTicket ticket, List<PritadorDocumentTicket> documents, string body, List<PritadorAttachment> attachments)
        {
            // The new id is written into the caller's ticket object before the child rows use it.
            // The object keeps that id even if a later step throws. One DateTime.Now value serves
            // as both the ticket's CreatedAt and the first tracking row's CreatedAt.
            return Run((connection, transaction) =>
            {
                DateTime now = DateTime.Now;
                ticket.IdTicket = Insert(connection, transaction,
                    "INSERT INTO Ticket (IdCompany, IdSupplier, IdUser, IdPriority, IdStatus, Description, CreatedAt) " +
                    "VALUES (@p0, @p1, @p2, @p3, @p4, @p5, @p6)",
                    ticket.IdCompany, ticket.IdSupplier, ticket.IdUser, ticket.IdPriority, ticket.IdStatus, ticket.Description, now);
                // The first message is kept only as a Tracking row, not in Ticket.Description;
                // AddTracking also writes IdStatus again, with the same value.
                AddTracking(connection, transaction, new PritadorTracking
                {
                    IdTicket = ticket.IdTicket, IdStatus = ticket.IdStatus, IdUser = ticket.IdUser, Message = body, CreatedAt = now
                });
                SaveDocumentsAndAttachments(connection, transaction, ticket.IdTicket, documents, attachments);
                return ticket.IdTicket;
            });
        }

        /// <summary>Updates the ticket and replaces its documents and attachments with the given ones.</summary>
        public bool UpdateOne(PritadorTicket ticket, List<PritadorDocumentTicket> documents, string body, List<PritadorAttachment> attachments)
        {
            // The old DocumentTicket and Attachment rows are deleted and the given lists are
            // inserted in their place, so a null or empty list removes all of them.
            return Run((connection, transaction) =>
            {
                // Description takes body, not ticket.Description, and IdCompany and IdUser stay as
                // they were created. The status changes here without a Tracking row. When no row
                // is changed there is no such ticket, and the throw exits before the deletes run.
                if (Execute(connection, transaction, "UPDATE Ticket SET IdSupplier = @p1, IdPriority = @p2, IdStatus = @p3, Description = @p4 " +
                    "WHERE IdTicket = @p0", ticket.IdTicket, ticket.IdSupplier, ticket.IdPriority, ticket.IdStatus, body) == 0)
                    throw new InvalidOperationException("El ticket " + ticket.IdTicket + " no existe");
                // The deletes must come before SaveDocumentsAndAttachments; in the other order
                // they would also remove the rows just inserted.
                Execute(connection, transaction, "DELETE FROM DocumentTicket WHERE IdTicket = @p0", ticket.IdTicket);
                Execute(connection, transaction, "DELETE FROM Attachment WHERE IdTicket = @p0", ticket.IdTicket);
                SaveDocumentsAndAttachments(connection, transaction, ticket.IdTicket, documents, attachments);
                return true;
            });
        }

        /// <summary>Moves the ticket to the status and records the change in its history.</summary>
        public bool ChangesStatus(long idTicket, string idStatus, string idUser)
        {
            // The status is looked up before anything is written, so an unknown idStatus throws
            // with no tracking row added.
            return Run((connection, transaction) =>
            {
                // The lookup runs through Database.Select on this call's own connection and
                // transaction, the same ones the writes below use.
                DataTable status = Core.Data.Database.Select(connection, transaction, "SELECT StatusName FROM Status WHERE IdStatus = @p0", idStatus);
                if (status.Rows.Count == 0)
                    throw new InvalidOperationException("El estado " + idStatus + " no existe");
                // The message is built from the status name; a status named Cerrado, for example,
                // gives "Cambio de estado a Cerrado".
                AddTracking(connection, transaction, new PritadorTracking
                {
                    IdTicket = idTicket, IdStatus = Convert.ToInt32(idStatus), IdUser = idUser,
                    Message = "Cambio de estado a " + status.Rows[0]["StatusName"], CreatedAt = DateTime.Now
                });
                return true;
            });
        }

        /// <summary>Records a message (question or answer) and moves the ticket to its status.</summary>
        public bool InsertTracking(PritadorTracking tracking)
        {
            // The tracking's IdStatus becomes the ticket's current status, so every message also
            // sets the status. CreatedAt is stored exactly as given; a default value is not
            // replaced here.
            return Run((connection, transaction) =>
            {
                AddTracking(connection, transaction, tracking);
                return true;
            });
        }

        public DataTable SelectPaginated(int draw, int start, int length, string dir, string column, string search, string contain,
            string idTicket, string idUser, string idStatus, string idDocumentType, string idPriority, string idSupplier,
            DateTime fechaDesde, DateTime fechaHasta, string idCompany)
        {
            int columnIndex;
            // If column does not parse or falls outside 0 to 9, index 1 (t.IdTicket) is used. Only
            // OrderColumns entries and ASC or DESC enter the SQL text. For example, column "4"
            // with dir "asc" gives "FechaCreacion ASC", and any dir other than asc, in any letter
            // case, sorts DESC.
            string order = OrderColumns[int.TryParse(column, out columnIndex) && columnIndex >= 0 && columnIndex < OrderColumns.Length ? columnIndex : 1]
                + (string.Equals(dir, "asc", StringComparison.OrdinalIgnoreCase) ? " ASC" : " DESC");
            // A date equal to noDate means there is no bound, and it goes in as NULL. fechaDesde
            // is cut to the start of its day. fechaHasta becomes the start of the next day and is
            // compared with <, so the whole Hasta day is included.
            DateTime noDate = new DateTime(1111, 11, 11);
            // Each filter has the form "@pN IS NULL OR ...", so a null argument drops that filter,
            // while an empty string is still compared. The inner SELECT names the display columns
            // so that the outer WHERE and ORDER BY can use them. COUNT(*) OVER () is computed
            // after WHERE but before LIMIT, so each row's Total is the full filtered count; a page
            // past the end returns no rows and so no Total. contain searches the description,
            // tracking messages and document numbers, and search searches the joined display text.
            // length becomes LIMIT and start becomes OFFSET.
            return Select(@"SELECT COUNT(*) OVER () AS Total, * FROM (
                    SELECT t.IdTicket, p.PriorityDescription AS Prioridad, s.StatusName AS Estado, t.CreatedAt AS FechaCreacion,
                           COALESCE(u.FullName, t.IdUser) AS Responsable, sp.Rut AS RutProveedor, sp.SupplierName AS Proveedor,
                           (SELECT group_concat(DISTINCT " + DocumentTypeName + @") FROM DocumentTicket d WHERE d.IdTicket = t.IdTicket) AS TDocumento,
                           t.Description, t.IdUser, t.IdStatus, t.IdPriority, t.IdSupplier, t.IdCompany
                    FROM Ticket t LEFT JOIN Priority p ON p.IdPriority = t.IdPriority LEFT JOIN Status s ON s.IdStatus = t.IdStatus
                    LEFT JOIN Users u ON u.ID = t.IdUser LEFT JOIN Supplier sp ON sp.IdEntity = t.IdSupplier) t
                WHERE t.IdCompany = @p0
                  AND (@p1 IS NULL OR t.IdTicket = CAST(@p1 AS integer)) AND (@p2 IS NULL OR t.IdUser = @p2) AND (@p3 IS NULL OR t.IdStatus = CAST(@p3 AS integer))
                  AND (@p4 IS NULL OR EXISTS (SELECT 1 FROM DocumentTicket d WHERE d.IdTicket = t.IdTicket AND d.IdDocumentType = CAST(@p4 AS integer)))
                  AND (@p5 IS NULL OR t.IdPriority = CAST(@p5 AS integer)) AND (@p6 IS NULL OR t.IdSupplier = @p6)
                  AND (@p7 IS NULL OR t.FechaCreacion >= @p7) AND (@p8 IS NULL OR t.FechaCreacion < @p8)
                  AND (@p9 IS NULL OR t.Description LIKE @p9
                       OR EXISTS (SELECT 1 FROM Tracking tr WHERE tr.IdTicket = t.IdTicket AND tr.Message LIKE @p9)
                       OR EXISTS (SELECT 1 FROM DocumentTicket d WHERE d.IdTicket = t.IdTicket AND d.NDocument LIKE @p9))
                  AND (@p10 IS NULL OR (t.IdTicket || ' ' || COALESCE(Prioridad, '') || ' ' || COALESCE(Estado, '') || ' ' ||
                       COALESCE(Responsable, '') || ' ' || COALESCE(RutProveedor, '') || ' ' || COALESCE(Proveedor, '') || ' ' ||
                       COALESCE(TDocumento, '')) LIKE @p10)
                ORDER BY " + order + " LIMIT @p11 OFFSET @p12",
                idCompany, idTicket, idUser, idStatus, idDocumentType, idPriority, idSupplier,
                fechaDesde == noDate ? (object)null : fechaDesde.Date, fechaHasta == noDate ? (object)null : fechaHasta.Date.AddDays(1),
                Like(contain), Like(search), length, start);
        }

        /// <summary>The tickets whose ids are in the comma-separated list, for the Excel export.</summary>
        public DataTable SelectTicketSeleted(string idTickets)
        {
            // Pieces that do not parse are dropped, and long.TryParse allows surrounding spaces,
            // so "5,x, 7" gives 5 and 7; a null list gives no ids.
            List<object> ids = (idTickets ?? "").Split(',').Select(i => long.TryParse(i, out long id) ? (object)id : null).Where(i => i != null).ToList();
            // Each id gets its own parameter, @p0 for the first and so on, and ids.ToArray() fills
            // the params array. With no ids the clause becomes IN (NULL), which matches no row.
            string parameters = ids.Count == 0 ? "NULL" : string.Join(", ", ids.Select((i, n) => "@p" + n));
            return Select(@"SELECT t.IdTicket, sp.Rut, sp.SupplierName, s.StatusName, p.PriorityDescription AS Prioridad, u.FullName,
                                   t.CreatedAt, t.Description
                            FROM Ticket t LEFT JOIN Priority p ON p.IdPriority = t.IdPriority LEFT JOIN Status s ON s.IdStatus = t.IdStatus
                            LEFT JOIN Users u ON u.ID = t.IdUser LEFT JOIN Supplier sp ON sp.IdEntity = t.IdSupplier
                            WHERE t.IdTicket IN (" + parameters + ") ORDER BY t.IdTicket", ids.ToArray());
        }

        /// <summary>
        /// Null or empty text returns null, which turns the matching SelectPaginated filter off.
        /// Otherwise the text is wrapped in %, e.g. "abc" gives "%abc%"; any % or _ inside the text
        /// keeps its LIKE meaning.
        /// </summary>
        static string Like(string text)
        {
            return string.IsNullOrEmpty(text) ? null : "%" + text + "%";
        }

        /// <summary>
        /// The status update runs first, so a missing ticket throws before any Tracking row is
        /// written. Both writes use tracking.IdStatus, so the current status and the newest history
        /// row agree.
        /// </summary>
        static void AddTracking(DbConnection connection, DbTransaction transaction, PritadorTracking tracking)
        {
            if (Execute(connection, transaction, "UPDATE Ticket SET IdStatus = @p1 WHERE IdTicket = @p0", tracking.IdTicket, tracking.IdStatus) == 0)
                throw new InvalidOperationException("El ticket " + tracking.IdTicket + " no existe");
            Execute(connection, transaction, "INSERT INTO Tracking (IdTicket, IdStatus, IdUser, Message, CreatedAt) VALUES (@p0, @p1, @p2, @p3, @p4)",
                tracking.IdTicket, tracking.IdStatus, tracking.IdUser, tracking.Message, tracking.CreatedAt);
        }

        /// <summary>
        /// A null list counts as empty. Each item's own IdTicket is ignored, and the idTicket
        /// argument is written instead.
        /// </summary>
        static void SaveDocumentsAndAttachments(DbConnection connection, DbTransaction transaction, long idTicket,
            List<PritadorDocumentTicket> documents, List<PritadorAttachment> attachments)
        {
            foreach (PritadorDocumentTicket d in documents ?? new List<PritadorDocumentTicket>())
                Execute(connection, transaction, "INSERT INTO DocumentTicket (IdTicket, IdDocumentType, Number, InvoicingType, Description, " +
                    "NDocument, FechaOC, FechaEntrega, MontoOC, MontoRecepcionado, FechaRecepcion, FechaEmision, FechaVencimiento, " +
                    "MontoAfecto, MontoExento, IVA, OtrosImpuestos, MontoTotal) " +
                    "VALUES (@p0, @p1, @p2, @p3, @p4, @p5, @p6, @p7, @p8, @p9, @p10, @p11, @p12, @p13, @p14, @p15, @p16, @p17)",
                    idTicket, d.IdDocumentType, d.Number, d.InvoicingType, d.Description, d.NDocument, d.FechaOC, d.FechaEntrega,
                    d.MontoOC, d.MontoRecepcionado, d.FechaRecepcion, d.FechaEmision, d.FechaVencimiento, d.MontoAfecto,
                    d.MontoExento, d.IVA, d.OtrosImpuestos, d.MontoTotal);
            // A default CreatedAt becomes the current time. A null FileSize falls back to
            // FileContent's byte length, or to null when FileContent is null too.
            foreach (PritadorAttachment a in attachments ?? new List<PritadorAttachment>())
                Execute(connection, transaction, "INSERT INTO Attachment (IdTicket, ContainerName, ContentType, CreatedAt, Description, " +
                    "FileContent, FileName, FileSize, URLBlod, UserUpload) VALUES (@p0, @p1, @p2, @p3, @p4, @p5, @p6, @p7, @p8, @p9)",
                    idTicket, a.ContainerName, a.ContentType, a.CreatedAt == default(DateTime) ? DateTime.Now : a.CreatedAt,
                    a.Description, a.FileContent, a.FileName, a.FileSize ?? a.FileContent?.Length, a.URLBlod, a.UserUpload);
        }
    }
}
