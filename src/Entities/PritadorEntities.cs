/*
 * Plain data holders for a ticket, a tracking entry, a linked document and an attachment. Ticket
 * copies their properties into the table columns of the same names.
 */
using System;

namespace MIROLIX.SGR.Entities
{
    public class PritadorTicket
    {
        /// <summary>
        /// Ticket.InsertOne sets this to the new row's id; the insert itself does not read it.
        /// </summary>
        public long IdTicket { get; set; }
        public string IdCompany { get; set; }
        public string IdSupplier { get; set; }
        public string IdUser { get; set; }
        public int IdPriority { get; set; }
        public int IdStatus { get; set; }
        public string Description { get; set; }
    }

    public class PritadorTracking
    {
        public long IdTicket { get; set; }
        public int IdStatus { get; set; }
        public string IdUser { get; set; }
        public string Message { get; set; }
        /// <summary>
        /// InsertTracking stores this as given, while InsertOne and ChangesStatus fill it with
        /// DateTime.Now.
        /// </summary>
        public DateTime CreatedAt { get; set; }
    }

    public class PritadorDocumentTicket
    {
        public long IdTicket { get; set; }
        public int IdDocumentType { get; set; }
        public long Number { get; set; }
        public string InvoicingType { get; set; }
        public string Description { get; set; }
        public string NDocument { get; set; }
        public DateTime? FechaOC { get; set; }
        public DateTime? FechaEntrega { get; set; }
        /// <summary>
        /// Amounts here are strings and are passed to the insert as text.
        /// </summary>
        public string MontoOC { get; set; }
        public string MontoRecepcionado { get; set; }
        public DateTime? FechaRecepcion { get; set; }
        public DateTime? FechaEmision { get; set; }
        public DateTime? FechaVencimiento { get; set; }
        public string MontoAfecto { get; set; }
        public string MontoExento { get; set; }
        public string IVA { get; set; }
        public string OtrosImpuestos { get; set; }
        public string MontoTotal { get; set; }
    }

    public class PritadorAttachment
    {
        public long IdAttachment { get; set; }
        public long IdTicket { get; set; }
        public string ContainerName { get; set; }
        public string ContentType { get; set; }
        /// <summary>
        /// A default value is replaced with DateTime.Now on insert.
        /// </summary>
        public DateTime CreatedAt { get; set; }
        public string Description { get; set; }
        public byte[] FileContent { get; set; }
        public string FileName { get; set; }
        /// <summary>
        /// When null, the insert uses FileContent's length instead.
        /// </summary>
        public long? FileSize { get; set; }
        public string URLBlod { get; set; }
        public string UserUpload { get; set; }
    }
}
