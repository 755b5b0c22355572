/*
 * Holds goods-receipt data as plain properties with Display labels and no validation. Document,
 * amount and receipt-date fields are strings, and only the FechaDesde and FechaHasta range bounds
 * are DateTime.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.Web;
using System.Web.Mvc;

namespace MIROLIX.SGR.Web.WebSite.Areas.SGR.Models
{
    public class RecepcionesModels
    {
        [Display(Name = "Rut Proveedor")]
        public String RutSupplier { get; set; }

        [Display(Name = "Nombre Proveedor")]
        public String NameSupplier { get; set; }

        [Display(Name = "Numero Document")]
        public String NumDoc { get; set; }

        [Display(Name = "Tipo Documento")]
        public String TipoDoc { get; set; }

        [Display(Name = "Monto Recepcionad")]
        public String MontoRecep { get; set; }

        [Display(Name = "Bodega Recepción")]
        public String BodRecep { get; set; }

        [Display(Name = "Fecha Recepción")]
        public String FechaRecep { get; set; }

        [Display(Name = "Orden de Compra")]
        public String OrdenCompra { get; set; }

        [Display(Name = "Org. Comp")]
        public String OrgComp { get; set; }

        /// <summary>
        /// Like FechaHasta below, this is a non-nullable DateTime that holds DateTime.MinValue when
        /// unset, while FechaRecep above stays a string.
        /// </summary>
        [Display(Name = "Fecha Desde")]
        public DateTime FechaDesde { get; set; }

        [Display(Name = "Fecha Hasta")]
        public DateTime FechaHasta { get; set; }
    }
}
