/*
 * Holds purchase-order data as a flat set of auto-properties with no logic, each carrying a
 * Display name that MVC label helpers such as LabelFor show in place of the property name. Only
 * the FechaDesde and FechaHasta range bounds are typed as DateTime, and all other fields,
 * including amounts and dates, are plain strings. Those strings are not parsed or checked here,
 * and the model sets no validation attributes.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.Security.Cryptography.X509Certificates;
using System.Web;
using System.Web.Mvc;

namespace MIROLIX.SGR.Web.WebSite.Areas.SGR.Models
{
    public class OCModels
    {
        [Display(Name = "Orden de Compra")]
        public string OrdenCompra { get; set; }

        /// <summary>
        /// Non-nullable DateTime: if never set or bound, it holds default(DateTime), which is
        /// DateTime.MinValue, not null. Callers cannot tell an empty bound from the earliest date.
        /// </summary>
        [Display(Name = "Fecha Desde")]
        public DateTime FechaDesde { get; set; }

        [Display(Name = "Fecha Hasta")]
        public DateTime FechaHasta { get; set; }

        [Display(Name = "Proveedor")]
        public string Proveedor { get; set; }

        [Display(Name = "Org. Comp")]
        public string OrgComp { get; set; }

        [Display(Name = "Rut Proveedor")]
        public string RutSupplier { get; set; }

        [Display(Name = "Nombre Proveedor")]
        public string NameSupplier { get; set; }

        [Display(Name = "Tipo OC")]
        public string TipoOC { get; set; }

        [Display(Name = "Afecto Exento")]
        public string AfecExe { get; set; }

        [Display(Name = "Materiales o Servicios")]
        public string MatServ { get; set; }

        [Display(Name = "Lugar de Entrega")]
        public string LugarEntrega { get; set; }

        /// <summary>
        /// Stored as text, unlike the DateTime range above, so a value such as "31-12" is accepted
        /// as is, and sorting or comparing it is by string.
        /// </summary>
        [Display(Name = "Fecha OC")]
        public string FechaOC { get; set; }

        [Display(Name = "Estado OC")]
        public string EstadoOC { get; set; }

        [Display(Name = "Fecha Entrega")]
        public string FechaEntrega { get; set; }

        [Display(Name = "Saldo OC")]
        public string SaldoOC { get; set; }

        [Display(Name = "Monto OC")]
        public string MontoOC { get; set; }

        [Display(Name = "Posición OC")]
        public string PosicionOC { get; set; }


    }
}
