/*
 * An MVC model with no logic of its own. Each property carries a Display name, which label helpers
 * show in place of the property name.
 */
using System;
using System.ComponentModel.DataAnnotations;

namespace MIROLIX.SGR.Web.WebSite.Areas.SGR.Models
{
    /// <summary>
    /// Received invoice search and detail model. The payment and due date filters are nullable;
    /// the amounts and dates of an invoice are text as SAP formats them.
    /// </summary>
    public class FacturasModels
    {
        /// <summary>
        /// Holds the RUT even though its label is Proveedor; NombreProveedor carries the name.
        /// </summary>
        [Display(Name = "Proveedor")]
        public string RutProveedor { get; set; }

        [Display(Name = "Estado")]
        public string Estado { get; set; }

        /// <summary>
        /// Payment and due dates each have a Desde and Hasta pair; a null leaves that side of the
        /// range open.
        /// </summary>
        [Display(Name = "Fecha Pago Desde")]
        public DateTime? FPagoDesde { get; set; }

        [Display(Name = "Fecha Pago Hasta")]
        public DateTime? FPagoHasta { get; set; }

        [Display(Name = "Fecha Vencimiento Desde")]
        public DateTime? FVencDesde { get; set; }

        [Display(Name = "Fecha Vencimiento Hasta")]
        public DateTime? FVencHasta { get; set; }

        [Display(Name = "Tipo Pago")]
        public string TipoPago { get; set; }

        [Display(Name = "Folio")]
        public string Folio { get; set; }

        /// <summary>
        /// Kept as text; the DocumentTypeAE enum holds the numeric codes 33, 34, 56 and 61.
        /// </summary>
        [Display(Name = "Tipo Documento")]
        public string TipoDoc { get; set; }

        [Display(Name = "Nombre Proveedor")]
        public string NombreProveedor { get; set; }

        /// <summary>
        /// Unlike the filter dates, an invoice's own dates and amounts are strings, so comparing or
        /// adding them needs parsing first.
        /// </summary>
        [Display(Name = "Fecha Emisión")]
        public string FechaEmision { get; set; }

        [Display(Name = "Fecha Vencimiento")]
        public string FechaVencimiento { get; set; }

        [Display(Name = "Monto Afecto")]
        public string MontAfecto { get; set; }

        [Display(Name = "Monto Exento")]
        public string MontExento { get; set; }

        [Display(Name = "IVA")]
        public string MontIVA { get; set; }

        [Display(Name = "Otros Impuestos")]
        public string OtrosImpuestos { get; set; }

        [Display(Name = "Monto Total")]
        public string MontTotal { get; set; }

        [Display(Name = "Saldo")]
        public string Saldo { get; set; }

        [Display(Name = "Fecha Pago")]
        public string FechaPago { get; set; }

        [Display(Name = "N° Voucher")]
        public string NumVoucher { get; set; }

        [Display(Name = "Sociedad")]
        public string Sociedad { get; set; }
    }
}
