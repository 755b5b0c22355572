/*
 * Defines three plain ticket models with Display labels and no validation. TicketSearchModels
 * holds filter fields, with numeric identifiers as int and a DateTime range. TicketQueryModels and
 * TicketModels share the same first eight properties. TicketModels adds priority, document type
 * and image fields.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.Web;

namespace MIROLIX.SGR.Web.WebSite.Areas.SGR.Models
{
    public class TicketSearchModels
    {
        [Display(Name = "Contiene")]
        public string Contain { get; set; }
        [Display(Name = "N° Ticket")]
        public string IdTicket { get; set; }
        [Display(Name = "Proveedor")]
        public string SupplierRut { get; set; }
        /// <summary>
        /// Like IdPriority and IdStatus, this is a non-nullable int, so when it is not set it reads
        /// as 0.
        /// </summary>
        [Display(Name = "T.Documento")]
        public int IdDocumentType { get; set; }
        [Display(Name = "Prioridad")]
        public int IdPriority { get; set; }
        [Display(Name = "Estado")]
        public int IdStatus { get; set; }
        [Display(Name = "Responsable")]
        public string IdUser { get; set; }
        [Display(Name = "Fecha Desde")]
        public DateTime FechaDesde { get; set; }
        /// <summary>
        /// The blank line below does not detach this attribute, so it still applies to FechaHasta.
        /// </summary>
        [Display(Name = "Fecha Hasta")]

        public DateTime FechaHasta { get; set; }
    }

    /// <summary>
    /// Its properties match the first eight of TicketModels, with the same names, types and labels.
    /// A change to one needs the matching change in the other if the two are meant to stay aligned.
    /// </summary>
    public class TicketQueryModels
    {
        /// <summary>
        /// Here IdTicket is a long, while TicketSearchModels keeps it as a string.
        /// </summary>
        [Display(Name = "N°Ticket")]
        public long IdTicket { get; set; }
        [Display(Name = "N°OCs")]
        public string SelectedOC { get; set; }
        [Display(Name = "Proveedores")]
        public string SupplierRut { get; set; }
        [Display(Name = "Titulo")]
        public string Title { get; set; }
        [Display(Name = "Observacion")]
        public string Body { get; set; }
        [Display(Name = "Solictante")]
        public string CreatedUser { get; set; }
        [Display(Name = "F.Consulta")]
        public DateTime CreatedDate { get; set; }
        [Display(Name = "Estado")]
        public int Status { get; set; }
    }

    /// <summary>
    /// A superset of TicketQueryModels: the same eight properties plus IdPriority, IdDocumentType
    /// and Image.
    /// </summary>
    public class TicketModels
    {
        [Display(Name = "N°Ticket")]
        public long IdTicket { get; set; }
        [Display(Name = "N°OCs")]
        public string SelectedOC { get; set; }
        [Display(Name = "Proveedores")]
        public string SupplierRut { get; set; }
        [Display(Name = "Titulo")]
        public string Title { get; set; }
        [Display(Name = "Observacion")]
        public string Body { get; set; }
        [Display(Name = "Solictante")]
        public string CreatedUser { get; set; }
        [Display(Name = "F.Consulta")]
        public DateTime CreatedDate { get; set; }
        [Display(Name = "Estado")]
        public int Status { get; set; }
        [Display(Name = "Prioridad")]
        public int IdPriority { get; set; }
        [Display(Name = "T.Documento")]
        public int IdDocumentType { get; set; }
        /// <summary>
        /// Held as a string. Nothing here defines its format.
        /// </summary>
        [Display(Name = "Fotografía")]
        public string Image { get; set; }
    }
}
