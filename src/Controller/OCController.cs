/*
 * Serves a supplier-facing purchase-order area: an index page that restores per-user filter values
 * from session, a details view, an AJAX listing for a data grid, a PDF download and an Excel
 * export. Each data action first converts the supplier id to its RUT through
 * ReadEntityValues("Supplier"). It then checks with CustomIsSupplierOfUser that the signed-in user
 * may see that supplier, and sets the supplier to "0" to skip the remote call when not. Order data
 * comes from a SOAP service (zmm_ws_voc) and PDFs from a second one, with URLs and credentials
 * read from app settings. FindTicket_tbl_ajax writes the filters into session keys prefixed "OC_"
 * plus the user id, and Index reads them back on the next visit.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Data;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading;
using System.Web;
using System.Web.Mvc;
using Microsoft.AspNet.Identity;
using Newtonsoft.Json;
using MIROLIX.Flux;
using MIROLIX.SCD;
using MIROLIX.SGR.Business;
using MIROLIX.SGR.Web.WebSite.Areas.SGR.Authorize;
using MIROLIX.SGR.Web.WebSite.Areas.SGR.Comun;
using MIROLIX.SGR.Web.WebSite.Areas.SGR.Models;
using MIROLIX.SGR.Web.WebSite.Areas.SGR.WSOrdenesCompraPDF;
using MIROLIX.SGR.Web.WebSite.Areas.SGR.WSOrdenesdeCompra;
using SpreadsheetLight;
using Core = MIROLIX.Core.Business;
using Entities = MIROLIX.Core.Entities;

namespace MIROLIX.SGR.Web.WebSite.Areas.SGR.Controller
{
    /// <summary>
    /// The class-level attribute covers every action; Index and Details also require the
    /// sgr_oc_index role, while the other actions carry no role of their own and depend on the
    /// per-supplier check inside each action.
    /// </summary>
    [CustomAuthorizeUser]
    public class OCController : MIROLIX.Core.Web.Base.Controller
    {
        // GET: SGR/OC
        [CustomAuthorizeUser(Roles = "sgr_oc_index")]
        public ActionResult Index()
        {

            // Reads the supplier stored in session to show its name, fills the supplier drop-down
            // and prepares the filter defaults for the view.
            MIROLIX.SCD.Core core = new MIROLIX.SCD.Core();
            Dictionary<string, object> filter = new Dictionary<string, object>();
           
            ViewBag.OrdenCompra = "";
            ViewBag.FechaDesde = DateTime.Now;
            ViewBag.FechaHasta = DateTime.Now;
            ViewBag.OrgComp = "";
            // Set by the last FindTicket_tbl_ajax call; on a first visit it is null, and the
            // filter below receives null.
            ViewBag.FiltroProveedor = Session["OC_" + this.User.Identity.GetUserId() + "_proveedor"];
            filter.Add("scdvar_IdEntity", ViewBag.FiltroProveedor);
            
            // Looks up the supplier entity matching the stored id; only the first row's name is
            // used.
            DataTable res = core.ReadEntityValues("Supplier", filter);
            this.Result = core.Result;
            // A lookup error is logged and shown through TempData but does not stop the action;
            // res is still checked for null below.
            if (this.Result.HasError)
            {
                this.Log.WriteLog(
                EventType.Error, "Supplier LoadSupplierList", this.Result.Exception, User.Identity.GetUserId());
                this.TempData["ResultErrorMessage"] = "Un error se produjo al cargar el listado de Proveedores.";

            }
            if (res != null && res.Rows.Count > 0)
            {
                ViewBag.NameProveedor = res.Rows[0]["SupplierName"].ToString();
            }
            else
            {
                // Placeholder shown when no supplier is stored or none matches.
                ViewBag.NameProveedor = "- Seleccione -";
            }
          
            // Sets ViewBag.SupplierList from the suppliers linked to the user.
            LoadSupplierListForSelect();

            // Read again after LoadSupplierListForSelect so the view gets the filter values
            // exactly as the AJAX action stored them.
            ViewBag.FiltroProveedor = Session["OC_" + this.User.Identity.GetUserId() + "_proveedor"]; 
            ViewBag.FiltroOrdenCompra = Session["OC_" + this.User.Identity.GetUserId() + "_ordenCompra"];
            ViewBag.FiltroOrgComp = Session["OC_" + this.User.Identity.GetUserId() + "_orgComp"];
            // Default "from" date is one month before today; the session value replaces it unless
            // it is null, empty or the literal text "null".
            string FechaDesde = DateTime.Now.AddMonths(-1).ToString("dd/MM/yyyy");
            if (Session["OC_" + this.User.Identity.GetUserId() + "_fechaDesde"]!=null && 
                Session["OC_" + this.User.Identity.GetUserId() + "_fechaDesde"].ToString() != String.Empty &&
                Session["OC_" + this.User.Identity.GetUserId() + "_fechaDesde"].ToString() != "null")
                FechaDesde = Session["OC_" + this.User.Identity.GetUserId() + "_fechaDesde"].ToString();
            
            ViewBag.FiltroFechaDesde = FechaDesde;

            // Default "to" date is tomorrow; a stored value replaces it under the same three
            // checks.
            string FechaHasta = DateTime.Now.AddDays(1).ToString("dd/MM/yyyy");
            if (Session["OC_" + this.User.Identity.GetUserId() + "_fechaHasta"] != null &&
                Session["OC_" + this.User.Identity.GetUserId() + "_fechaHasta"].ToString() != String.Empty &&
                Session["OC_" + this.User.Identity.GetUserId() + "_fechaHasta"].ToString() != "null")
                FechaHasta = Session["OC_" + this.User.Identity.GetUserId() + "_fechaHasta"].ToString();

            // Both dates reach the view as dd/MM/yyyy, the format FindTicket_tbl_ajax stores in
            // session.
            ViewBag.FiltroFechaHasta = FechaHasta;
            return View();
        }

        // GET: SGR/OC
        [CustomAuthorizeUser(Roles = "sgr_oc_index")]
        public ActionResult Details(string Id,string rut)
        {
            // Fetches one order by number and supplier RUT, fills the OCModels header fields from
            // the first returned entry and builds one HTML table row per line item into
            // ViewBag.Table; an empty model is rendered when access is denied or the call fails.
            OCModels model = new OCModels();
            try
            {

                int valueRow = 0;
                // When the user is not linked to this RUT, Id becomes "0" and the remote call is
                // skipped, so the view gets an empty model and no ViewBag.Table.
                if (!new CustomAuthorizeUserAttribute().CustomIsSupplierOfUser(User.Identity.GetUserId(), rut))
                    Id = "0";
                if (Id != "0")
                {
                    ZMM_WS_VER_ORDENES_COMPRA req = new ZMM_WS_VER_ORDENES_COMPRA();
                    zmm_ws_voc voc = new zmm_ws_voc();
                    voc.Url = ConfigurationManager.AppSettings["urlWSOC"];
                    // Timeout is in milliseconds.
                    voc.Timeout = 60000; //60 seconds for response
                    // Dates and purchasing organisation are sent empty; the order number and RUT
                    // alone select the order.
                    req.E_TABLA = new ZMM_T_OUT_OC[0];
                    req.I_FECHAD = "";
                    req.I_FECHAH = "";
                    req.I_NUMOC = Id;
                    req.I_ORGCOMP = "";
                    req.I_RUTPROV = rut;

                    string user = System.Configuration.ConfigurationManager.AppSettings["UserWSOc"];
                    string pass = System.Configuration.ConfigurationManager.AppSettings["PwdWSOc"];
                    voc.Credentials = new NetworkCredential(user, pass);
                    ZMM_WS_VER_ORDENES_COMPRAResponse response = voc.ZMM_WS_VER_ORDENES_COMPRA(req);
                    String strHtml = string.Empty;

                    foreach (ZMM_T_OUT_OC item in response.E_TABLA)
                    {
                        // Header fields repeat on every line item, so only the first entry
                        // (valueRow 0) sets them.
                        if (valueRow == 0)
                        {
                            model.RutSupplier = item.RUTPROV;
                            model.NameSupplier = item.NOMPROV;
                            model.OrdenCompra = item.NUMOC;
                            model.TipoOC = item.TIPOC;
                            model.AfecExe = item.AFEXE;
                            model.MatServ = item.TXTMAT;
                            model.LugarEntrega = item.LUGENTR;
                            model.FechaOC = item.FECHAOC;
                            model.EstadoOC = item.ESTOC;
                            model.FechaEntrega = item.FECHAEN;
                            //en-US
                            model.SaldoOC = decimal.Parse(item.SALDOC).ToString("C", CultureInfo.CreateSpecificCulture("en-US"));
                            // MONTOC is already numeric and is only formatted.
                            model.MontoOC = item.MONTOC.ToString("C", CultureInfo.CreateSpecificCulture("en-US"));
                            model.PosicionOC = item.POSOC;
                        }
                        // Cells are material text, quantity, unit, delivery date, net price and
                        // currency, one row per entry.
                        strHtml += string.Format("<tr><td>{0}</td><td>{1}</td><td>{2}</td><td class=\"nowrap\">{3}</td><td>{4}</td><td>{5}</td></tr>", 
                            item.TXTMAT, 
                            item.CANTI, 
                            item.UNID, 
                            item.FECHAEN, 
                            item.PRECNT.ToString("C", CultureInfo.CreateSpecificCulture("en-US")), //en-US
                            item.MONEDA);
                        valueRow++;
                    }
                    // An empty response leaves an empty string here and the model at its defaults.
                    ViewBag.Table = strHtml;
                    voc.Dispose();
                }
            }
            catch (Exception ex)
            {
                // Any failure, including the SOAP call or a parse error, is logged, and the view
                // still renders with whatever fields were set before it.
                this.Log.WriteLog(EventType.Error, "Supplier", ex, User.Identity.GetUserId());
                this.TempData["ResultErrorMessage"] = "Un error se produjo al cargar la página";
            }
            return View("DetalleOC",model);
        }

        /// <summary>
        /// Builds ViewBag.SupplierList for the drop-down: the user's linked suppliers when there
        /// are any, otherwise an empty source table with only a selected label and value taken from
        /// a supplier stored in session. Errors are logged but not rethrown, leaving
        /// ViewBag.SupplierList unset.
        /// </summary>
        public void LoadSupplierListForSelect()
        {
            try
            {
                string userId = this.User.Identity.GetUserId();
                // No signed-in user id means no list at all.
                if (userId != null)
                {
                    Supplier bus = new Supplier(this.TransactionScopeEnabled);
                    DataTable res = bus.SelectbyIdUser(userId);
                    this.Result = bus.Result;
                    if (this.Result.HasError)
                    {
                        this.Log.WriteLog(
                        EventType.Error, "Supplier LoadSupplierList", this.Result.Exception, User.Identity.GetUserId());
                        this.TempData["ResultErrorMessage"] = "Un error se produjo al cargar el listado de Proveedores.";

                    }
                    string selected = "- Seleccione -";
                    string selectedValue = "0";
                    // The first linked supplier becomes the preselected item.
                    if (res != null && res.Rows.Count > 0)
                    {
                        selected = res.Rows[0]["SupplierNameRut"].ToString();
                        selectedValue = res.Rows[0]["IdEntity"].ToString();
                        ViewBag.SupplierList = FunctionComun
                       .LoadSelectListItem(res, "SupplierNameRut", "IdEntity", null, null, null, selected, selectedValue);
                    }
                    else
                    {
                        MIROLIX.SCD.Core core = new MIROLIX.SCD.Core();
                        Dictionary<string, object> filter = new Dictionary<string, object>();
                        string idsupplier = "";
                        // Reads a session key with the "Facturas_" prefix rather than this
                        // controller's "OC_" prefix.
                        if (Session["Facturas_" + this.User.Identity.GetUserId() + "_proveedor"] != null &&
                            Session["Facturas_" + this.User.Identity.GetUserId() + "_proveedor"].ToString() != String.Empty &&
                            Session["Facturas_" + this.User.Identity.GetUserId() + "_proveedor"].ToString() != "null")
                            idsupplier = Session["Facturas_" + this.User.Identity.GetUserId() + "_proveedor"].ToString();

                        // An empty id is passed when that key is unset, blank or the text "null".
                        filter.Add("scdvar_IdEntity", idsupplier);
                        res = core.ReadEntityValues("Supplier", filter);

                        selected = "- Seleccione -";
                        selectedValue = "0";
                        if (res != null && res.Rows.Count > 0)
                        {
                            // Label is the RUT, a space, then the supplier name.
                            selected = res.Rows[0]["Rut"].ToString() + " " + res.Rows[0]["SupplierName"].ToString();
                            selectedValue = res.Rows[0]["IdEntity"].ToString();
                        }
                        // The looked-up rows are discarded; only the selected label and value
                        // reach LoadSelectListItem.
                        res = new DataTable();
                        ViewBag.SupplierList = FunctionComun
                       .LoadSelectListItem(res, "SupplierName", "IdEntity", null, null, null, selected, selectedValue);
                    }
                }
                else {
                    ViewBag.SupplierList = null;
                }
            }
            catch (Exception ex)
            {
                this.Log.WriteLog(
                   EventType.Error, "Supplier LoadSupplierList", ex, User.Identity.GetUserId());
            }

        }

        /// <summary>
        /// Builds ViewBag.SupplierList either from all enabled suppliers or from the first supplier
        /// linked to the user, depending on a role check.
        /// </summary>
        public void LoadSupplier()
        {
            MIROLIX.SCD.Core core = new MIROLIX.SCD.Core();
            Dictionary<string, object> filter = new Dictionary<string, object>();
            CustomAuthorizeUserAttribute attribute = new CustomAuthorizeUserAttribute();
            // Users holding sgr_supplier_select_all get every supplier whose IsDisabled is false.
            if (attribute.CustomIsInRole(
                this.User.Identity.GetUserId(), "sgr_supplier_select_all", "Todas"))
            {
                filter.Add("scdvar_IsDisabled", false);
            }
            else
            {
                UserSupplier bus = new UserSupplier();
                DataTable userSuppliers = bus.SelectByUser(this.User.Identity.GetUserId());
                this.Result = bus.Result;
                if (this.Result.HasError)
                {
                    this.Log.WriteLog(
                    EventType.Error, "Supplier LoadSupplierList", this.Result.Exception, User.Identity.GetUserId());
                    this.TempData["ResultErrorMessage"] = "Un error se produjo al cargar el listado de Proveedores.";
                }
                // Only the first linked supplier is used as the filter.
                if (userSuppliers != null && userSuppliers.Rows.Count > 0)
                    filter.Add("scdvar_IdEntity", userSuppliers.Rows[0]["IdSupplier"].ToString());
                else
                    filter.Add("scdvar_IdEntity", "Sin Supplier");
            }
            DataTable res = core.ReadEntityValues("Supplier", filter);
            this.Result = core.Result;
            if (this.Result.HasError)
            {
                this.Log.WriteLog(
                EventType.Error, "Supplier LoadSupplierList", this.Result.Exception, User.Identity.GetUserId());
                this.TempData["ResultErrorMessage"] = "Un error se produjo al cargar el listado de Proveedores.";
            }
            if (res != null && res.Rows.Count > 0)
            {
                // With rows, the first supplier's id goes in the fifth argument, next to the "-
                // Seleccione -" placeholder with value "0".
                ViewBag.SupplierList = FunctionComun
                    .LoadSelectListItem(
                        res,
                        "SupplierName",
                        "IdEntity",
                        null,
                        res.Rows[0]["IdEntity"].ToString(),
                        null,
                        "- Seleccione -",
                        "0");
            }
            else
            {
                // Same call without a preselected id.
                ViewBag.SupplierList = FunctionComun
                    .LoadSelectListItem(
                        res,
                        "SupplierName",
                        "IdEntity",
                        null,
                        null,
                        null,
                        "- Seleccione -",
                        "0");
            }
        }   

        /// <summary>
        /// Serves the order grid over AJAX: stores the filters in session for Index, converts the
        /// supplier id to its RUT, asks the SOAP service for orders in the date range, and returns
        /// one row per distinct order number in the DataTableAjax JSON shape.
        /// </summary>
        public ActionResult FindTicket_tbl_ajax(
            string OrdenCompra,
            string OrgComp,
            string FechaDesde,
            string FechaHasta,
            string Proveedor)
        {
            FunctionComun.DataTableAjax dataTable = new FunctionComun.DataTableAjax();

            // These are the keys Index reads to restore the filters.
            Session["OC_" + this.User.Identity.GetUserId() + "_proveedor"] = Proveedor;
            Session["OC_" + this.User.Identity.GetUserId() + "_ordenCompra"] = OrdenCompra;
            Session["OC_" + this.User.Identity.GetUserId() + "_orgComp"] = OrgComp;

            // Missing, empty or "Invalid date" input falls back to one month before today, the
            // same default Index shows.
            if (FechaDesde == null || FechaDesde == string.Empty || FechaDesde == "Invalid date")
                FechaDesde = DateTime.Now.AddMonths(-1).ToString("yyyy-MM-dd");
            // Session keeps dd/MM/yyyy for the view, while the service gets yyyy-MM-dd below.
            // Convert.ToDateTime parses with the current culture and runs before the try block, so
            // unparseable text throws out of the action instead of returning an empty grid.
            Session["OC_" + this.User.Identity.GetUserId() + "_fechaDesde"] = Convert.ToDateTime(FechaDesde).ToString("dd/MM/yyyy");

            if (FechaHasta == null || FechaHasta == string.Empty || FechaHasta == "Invalid date")
                FechaHasta = DateTime.Now.AddDays(1).ToString("yyyy-MM-dd");

            Session["OC_" + this.User.Identity.GetUserId() + "_fechaHasta"] = Convert.ToDateTime(FechaHasta).ToString("dd/MM/yyyy");
            // The service receives both dates as yyyy-MM-dd whatever format arrived.
            FechaDesde = Convert.ToDateTime(FechaDesde).ToString("yyyy-MM-dd");
            FechaHasta = Convert.ToDateTime(FechaHasta).ToString("yyyy-MM-dd");

            try
            {
                MIROLIX.SCD.Core core = new MIROLIX.SCD.Core();
                Dictionary<string, object> filter = new Dictionary<string, object>();
                // Proveedor arrives as the supplier entity id and is replaced by its RUT when
                // found; if none is found the raw id goes to the access check as is.
                filter.Add("scdvar_IdEntity", Proveedor);
                DataTable res = core.ReadEntityValues("Supplier", filter);
                this.Result = core.Result;
                if (this.Result.HasError)
                {
                    this.Log.WriteLog(
                    EventType.Error, "Supplier LoadSupplierList", this.Result.Exception, User.Identity.GetUserId());
                    this.TempData["ResultErrorMessage"] = "Un error se produjo al cargar el listado de Proveedores.";
                }
                if (res != null && res.Rows.Count > 0)
                {
                    Proveedor = res.Rows[0]["Rut"].ToString();
                }

                long contador = 0;
                // The access check runs on the RUT; "0" afterwards skips the service and returns
                // an empty grid with zero counts.
                if (!new CustomAuthorizeUserAttribute().CustomIsSupplierOfUser(User.Identity.GetUserId(), Proveedor))
                    Proveedor = "0";
                if (Proveedor != "0")
                {
                    ZMM_WS_VER_ORDENES_COMPRA req = new ZMM_WS_VER_ORDENES_COMPRA();
                    zmm_ws_voc voc = new zmm_ws_voc();
                    voc.Url = ConfigurationManager.AppSettings["urlWSOC"];
                    voc.Timeout = 60000; //60 seconds for response
                    req.E_TABLA = new ZMM_T_OUT_OC[0];
                    req.I_FECHAD = FechaDesde;
                    req.I_FECHAH = FechaHasta;
                    req.I_NUMOC = OrdenCompra;
                    // The purchasing organisation comes from the company selected in session: one
                    // fixed company id maps to CL02, any other to CL03. The OrgComp parameter is
                    // only stored in session, not sent. A missing session value makes ToString
                    // throw, and the catch returns the grid as built so far.
                    if (Session["empresa_seleccionada"].ToString() == "256A7808-7B0B-4B1B-B3AF-718ED3A59C81")
                        req.I_ORGCOMP = "CL02";
                    else
                    {
                        req.I_ORGCOMP = "CL03";
                    }
                    req.I_RUTPROV = Proveedor;

                    string user = System.Configuration.ConfigurationManager.AppSettings["UserWSOc"];
                    string pass = System.Configuration.ConfigurationManager.AppSettings["PwdWSOc"];
                    voc.Credentials = new NetworkCredential(user, pass);
                    ZMM_WS_VER_ORDENES_COMPRAResponse response = voc.ZMM_WS_VER_ORDENES_COMPRA(req);

                    // The service returns one entry per line item, so several entries can share an
                    // order number; Ordenes records the numbers already emitted so each order
                    // appears once, with values from its first entry. For entries of orders 10,
                    // 10, 11 the grid gets two rows and contador is 2.
                    List<string> Ordenes = new List<string>();
                    foreach (ZMM_T_OUT_OC item in response.E_TABLA)
                    {
                        bool flag = false;
                        foreach(string numOC in Ordenes)
                        {
                            if(numOC == item.NUMOC)
                            {
                                flag = true;
                            }
                        }
                        if (!flag)
                        {
                            contador++;
                            // Twelve positional cells; the order number fills positions 1, 3, 11
                            // and 12, so adding or reordering entries shifts every later column
                            // the client grid reads.
                            List<string> Lista = new List<string>();
                            Lista.Add(item.NUMOC.ToString());
                            Lista.Add(item.TIPOC);
                            Lista.Add(item.NUMOC);
                            Lista.Add(item.FECHAOC);
                            Lista.Add(item.FECHAEN);
                            Lista.Add(item.MONTOC.ToString("C", CultureInfo.CreateSpecificCulture("en-US")));
                            Lista.Add(item.AFEXE);
                            Lista.Add(item.LUGENTR);
                            Lista.Add(item.ESTOC);
                            // SALDOC is parsed with the current culture; a bad value throws, and
                            // the rows already added are returned with recordsTotal and
                            // recordsFiltered not assigned.
                            Lista.Add(decimal.Parse(item.SALDOC).ToString("C", 
                                CultureInfo.CreateSpecificCulture("en-US")));
                            Lista.Add(item.NUMOC.ToString());
                            Lista.Add(item.NUMOC.ToString());
                            dataTable.data.Add(Lista.ToArray());
                            Ordenes.Add(item.NUMOC);
                        }
                    }
                    voc.Dispose();
                }
                // Both counts equal the number of distinct orders; no server-side paging or
                // filtering is done.
                dataTable.recordsFiltered = contador;
                dataTable.recordsTotal = contador;
                // draw is set to 0, not taken from the request.
                dataTable.draw = 0;
            }
            catch (Exception ex)
            {
                // Errors are only logged; the client receives the partly filled or empty grid.
                this.Log.WriteLog(EventType.Error, "OC LoadOCList", ex, User.Identity.GetUserId());
            }
            // AllowGet lets the grid call this action with GET.
            return Json(dataTable, JsonRequestBehavior.AllowGet);
        }

        /// <summary>
        /// Returns an order's PDF from the second SOAP service after the same id-to-RUT conversion
        /// and supplier check; returns null, which MVC sends as an empty response, when access is
        /// denied, the order number is empty or the service sends no document.
        /// </summary>
        public ActionResult ObtenerPDF(string OrdenCompra, string Proveedor)
        {
            try
            {
                MIROLIX.SCD.Core core = new MIROLIX.SCD.Core();
                Dictionary<string, object> filter = new Dictionary<string, object>();
                filter.Add("scdvar_IdEntity", Proveedor);
                DataTable res = core.ReadEntityValues("Supplier", filter);
                this.Result = core.Result;
                if (this.Result.HasError)
                {
                    this.Log.WriteLog(
                    EventType.Error, "Supplier LoadSupplierList", this.Result.Exception, User.Identity.GetUserId());
                    this.TempData["ResultErrorMessage"] = "Un error se produjo al cargar el listado de Proveedores.";
                }
                if (res != null && res.Rows.Count > 0)
                {
                    Proveedor = res.Rows[0]["Rut"].ToString();
                }

                if (!new CustomAuthorizeUserAttribute().CustomIsSupplierOfUser(User.Identity.GetUserId(), Proveedor))
                    Proveedor = "0";
                // The order number and the RUT are sent as I_EBELN and I_LIFNR.
                if (Proveedor != "0"  && OrdenCompra != "")
                {
                    /*Consumo SOAP*/
                    ZWS_PDF_OC pdf = new ZWS_PDF_OC();
                    ZMM_WS_PDF_OC req = new ZMM_WS_PDF_OC();
                    pdf.Url = ConfigurationManager.AppSettings["urlWSPDF"];
                    pdf.Timeout = 60000; //60 seconds for response
                    req.I_EBELN = OrdenCompra;
                    req.I_LIFNR = Proveedor;
                    string user = ConfigurationManager.AppSettings["UserWSOc"];
                    string pass = ConfigurationManager.AppSettings["PwdWSOc"];
                    pdf.Credentials = new System.Net.NetworkCredential(user, pass);
                    ZMM_WS_PDF_OCResponse response = pdf.ZMM_WS_PDF_OC(req);
                    // The PDF arrives base64-encoded in E_XSTRING.
                    string E_XSTRING = response.E_XSTRING;
                    if (E_XSTRING.Equals(String.Empty)) {
                        return null;
                    }
                    byte[] bytesInBase64 = System.Convert.FromBase64String(E_XSTRING);
                    // The stream only wraps the decoded bytes; the response is application/pdf
                    // without a download file name.
                    MemoryStream ms = new MemoryStream(bytesInBase64);

                    string strGeneratedFileType = "application/pdf";
                    return File(ms.ToArray(), strGeneratedFileType);
                }
                else
                {
                    return null;
                }
            }
            catch (Exception ex)
            {
                this.Log.WriteLog(EventType.Error, "OC LoadOCList", ex, User.Identity.GetUserId());
                this.TempData["ResultErrorMessage"] = "Un error se produjo al obtener el PDF";
                // Errors redirect to Index, where the TempData message is shown.
                return RedirectToAction("Index");
            }
        }

        /// <summary>
        /// Builds an .xlsx of the orders matching the filters with SpreadsheetLight: a bold header
        /// row, then one row per line item from the service, without the order-number deduplication
        /// the grid uses.
        /// </summary>
        public ActionResult ExportExcel(string OrdenCompra, string OrgComp, string FechaDesde, string FechaHasta, string Proveedor)
        {
            try
            {
                MIROLIX.SCD.Core core = new MIROLIX.SCD.Core();
                Dictionary<string, object> filter = new Dictionary<string, object>();
                filter.Add("scdvar_IdEntity", Proveedor);
                DataTable res = core.ReadEntityValues("Supplier", filter);
                this.Result = core.Result;
                if (this.Result.HasError)
                {
                    this.Log.WriteLog(
                    EventType.Error, "Supplier LoadSupplierList", this.Result.Exception, User.Identity.GetUserId());
                    this.TempData["ResultErrorMessage"] = "Un error se produjo al cargar el listado de Proveedores.";
                }
                if (res != null && res.Rows.Count > 0)
                {
                    Proveedor = res.Rows[0]["Rut"].ToString();
                }

                if (!new CustomAuthorizeUserAttribute().CustomIsSupplierOfUser(User.Identity.GetUserId(), Proveedor))
                    Proveedor = "0";
                if (Proveedor != "0")
                {
                    SLDocument sl = new SLDocument();
                    sl.DocumentProperties.Creator = "SGR Terminal Ejemplo";
                    sl.DocumentProperties.ContentStatus = "Private";

                    //Titulo
                    sl.DocumentProperties.Title = "Terminal Ejemplo - Órdenes de compra";
                    sl.DocumentProperties.Description = "Listado de resultados - Órdenes de compra";

                    //Nombre de la hoja.
                    sl.RenameWorksheet(SLDocument.DefaultFirstSheetName, "Órdenes de compra");

                    /*ESTILO CABECERAS */
                    SLStyle style = sl.CreateStyle();
                    style.Font.Bold = true;
                    int iRow = 1;
                    int iColumn = 1;

                    /*Consumo SOAP*/
                    ZMM_WS_VER_ORDENES_COMPRA req = new ZMM_WS_VER_ORDENES_COMPRA();
                    // No Timeout is set here, so this proxy keeps its default instead of the 60
                    // seconds used elsewhere.
                    zmm_ws_voc voc = new zmm_ws_voc();
                    voc.Url = ConfigurationManager.AppSettings["urlWSOC"];
                    req.E_TABLA = new ZMM_T_OUT_OC[0];
                    // Dates go to the service as received, without the defaulting and yyyy-MM-dd
                    // conversion done in FindTicket_tbl_ajax.
                    req.I_FECHAD = FechaDesde;
                    req.I_FECHAH = FechaHasta;
                    req.I_NUMOC = OrdenCompra;
                    // Overwritten just below from the session company, with the same CL02/CL03
                    // mapping as the grid.
                    req.I_ORGCOMP = "";
                    if (Session["empresa_seleccionada"].ToString() == "256A7808-7B0B-4B1B-B3AF-718ED3A59C81")
                        req.I_ORGCOMP = "CL02";
                    else
                    {
                        req.I_ORGCOMP = "CL03";
                    }
                    req.I_RUTPROV = Proveedor;

                    string user = System.Configuration.ConfigurationManager.AppSettings["UserWSOc"];
                    string pass = System.Configuration.ConfigurationManager.AppSettings["PwdWSOc"];
                    voc.Credentials = new NetworkCredential(user, pass);
                    ZMM_WS_VER_ORDENES_COMPRAResponse response = voc.ZMM_WS_VER_ORDENES_COMPRA(req);

                    /*Arma Data Table*/
                    DataTable dt = new DataTable();
                    // The order of these thirteen columns fixes the order of cells in the sheet,
                    // because rows are written from ItemArray by position, so it must match the
                    // headers written below.
                    DataColumn dCNombreTipoOC = new DataColumn("TipoOC", System.Type.GetType("System.String"));
                    dt.Columns.Add(dCNombreTipoOC);
                    DataColumn dCMaterialesServicios = new DataColumn("MaterialesServicios", System.Type.GetType("System.String"));
                    dt.Columns.Add(dCMaterialesServicios);
                    DataColumn dCNumDocumento = new DataColumn("NumDocumento", System.Type.GetType("System.String"));
                    dt.Columns.Add(dCNumDocumento);
                    DataColumn dCRUTProveedor = new DataColumn("RUTProveedor", System.Type.GetType("System.String"));
                    dt.Columns.Add(dCRUTProveedor);
                    DataColumn dCNombreProveedor = new DataColumn("NombreProveedor", System.Type.GetType("System.String"));
                    dt.Columns.Add(dCNombreProveedor);
                    DataColumn dCFechaOC = new DataColumn("FechaOC", System.Type.GetType("System.String"));
                    dt.Columns.Add(dCFechaOC);
                    DataColumn dCFechaEntrega = new DataColumn("FechaEntrega", System.Type.GetType("System.String"));
                    dt.Columns.Add(dCFechaEntrega);
                    DataColumn dCMontoOC = new DataColumn("MontoOC", System.Type.GetType("System.String"));
                    dt.Columns.Add(dCMontoOC);
                    DataColumn dCAfectoExento = new DataColumn("AfectoExento", System.Type.GetType("System.String"));
                    dt.Columns.Add(dCAfectoExento);
                    DataColumn dCLugarEntrega = new DataColumn("LugarEntrega", System.Type.GetType("System.String"));
                    dt.Columns.Add(dCLugarEntrega);
                    DataColumn dCEstadoOC = new DataColumn("EstadoOC", System.Type.GetType("System.String"));
                    dt.Columns.Add(dCEstadoOC);
                    DataColumn dCSaldoOC = new DataColumn("SaldoOC", System.Type.GetType("System.String"));
                    dt.Columns.Add(dCSaldoOC);
                    DataColumn dCPosicion = new DataColumn("Posicion", System.Type.GetType("System.String"));
                    dt.Columns.Add(dCPosicion);

                    foreach (ZMM_T_OUT_OC item in response.E_TABLA)
                    {

                        DataRow row = dt.NewRow();
                        row["TipoOC"] = item.TIPOC;
                        row["MaterialesServicios"] = item.TXTMAT;
                        row["NumDocumento"] = item.NUMOC;
                        row["RUTProveedor"] = item.RUTPROV;
                        row["NombreProveedor"] = item.NOMPROV;
                        row["FechaOC"] = item.FECHAOC;
                        row["FechaEntrega"] = item.FECHAEN;
                        row["MontoOC"] = item.MONTOC.ToString("C", CultureInfo.CreateSpecificCulture("en-US"));
                        row["AfectoExento"] = item.AFEXE;
                        row["LugarEntrega"] = item.LUGENTR;
                        row["EstadoOC"] = item.ESTOC;
                        row["SaldoOC"] = decimal.Parse(item.SALDOC).ToString("C", CultureInfo.CreateSpecificCulture("en-US"));
                        row["Posicion"] = item.POSOC;
                        dt.Rows.Add(row);
                    }

                    /*Escribir Cabeceras*/
                    sl.SetCellValue(iRow, iColumn++, "Tipo OC");
                    // SetCellStyle uses fixed coordinates, row 1 and columns 1 to 13, which line
                    // up with each header's iColumn position.
                    sl.SetCellStyle(1, 1, style);
                    sl.SetCellValue(iRow, iColumn++, "Materiales/Servicios");
                    sl.SetCellStyle(1, 2, style);
                    sl.SetCellValue(iRow, iColumn++, "N° documento");
                    sl.SetCellStyle(1, 3, style);
                    sl.SetCellValue(iRow, iColumn++, "RUT proveedor");
                    sl.SetCellStyle(1, 4, style);
                    sl.SetCellValue(iRow, iColumn++, "Nombre proveedor");
                    sl.SetCellStyle(1, 5, style);
                    sl.SetCellValue(iRow, iColumn++, "Fecha OC");
                    sl.SetCellStyle(1, 6, style);
                    sl.SetCellValue(iRow, iColumn++, "Fecha entrega");
                    sl.SetCellStyle(1, 7, style);
                    sl.SetCellValue(iRow, iColumn++, "Monto OC");
                    sl.SetCellStyle(1, 8, style);
                    sl.SetCellValue(iRow, iColumn++, "Afecto/Exento");
                    sl.SetCellStyle(1, 9, style);
                    sl.SetCellValue(iRow, iColumn++, "Lugar entrega");
                    sl.SetCellStyle(1, 10, style);
                    sl.SetCellValue(iRow, iColumn++, "Estado OC");
                    sl.SetCellStyle(1, 11, style);
                    sl.SetCellValue(iRow, iColumn++, "Saldo OC");
                    sl.SetCellStyle(1, 12, style);
                    sl.SetCellValue(iRow, iColumn++, "Posición");
                    sl.SetCellStyle(1, 13, style);

                    /*Escribir filas*/
                    iRow += 1;
                    iColumn = 1;

                    foreach (DataRow dr in dt.Rows)
                    {
                        foreach (Object o in dr.ItemArray)
                        {
                            // Every value is written as text, so amounts appear as formatted
                            // strings such as "$1,234.50", not numbers.
                            sl.SetCellValue(iRow, iColumn, o.ToString());
                            iColumn++;
                        }
                        iColumn = 1;
                        iRow += 1;
                    }
                    sl.AutoFitColumn(0, dt.Columns.Count);

                    MemoryStream memoryStream = new MemoryStream();
                    sl.SaveAs(memoryStream);
                    string excelContentType = "application/vnd.openxmlformats-officedocument.spreadsheetml.sheet";
                    // The name is "Division_" plus a new GUID, so each export gets a distinct file
                    // name.
                    string excelName = "Division_" + Guid.NewGuid().ToString() + ".xlsx";
                    // The header uses inline disposition together with the generated name.
                    Response.AppendHeader("Content-Disposition", "inline; filename=" + excelName);
                    return File(memoryStream.ToArray(), excelContentType);
                }
                else
                {
                    // Denied access returns an empty response rather than an error page.
                    return null;
                }
            }
            catch (System.Exception ex)
            {
                // className is not declared in this class, so it comes from the base controller.
                this.Log.WriteLog(EventType.Error, className, ex, User.Identity.GetUserId());
                this.TempData["ResultErrorMessage"] = "Un error se produjo al cargar esta página.";
            }
            // Reached only after an exception: the message goes to TempData but the response is
            // empty, with no redirect as in ObtenerPDF.
            return null;
        }

    }
}
