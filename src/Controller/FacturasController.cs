/*
 * Serves the supplier-invoice screens: a filter page, a detail view of one document, a JSON feed
 * for the results grid, an Excel download, and the helpers that fill the filter drop-downs. The
 * detail, grid and export actions first turn the chosen supplier id into a RUT through the SCD
 * entity store. They then check that the signed-in user is linked to that supplier, and only then
 * send a ZSD_WS_FACTURAS_RECIBIDAS request to the invoice service set under urlWSFactura. The grid
 * action writes its filters into session keys built from "Facturas_", the user id and a suffix,
 * and Index reads the same keys back so the page reopens with the last search. The company code
 * sent to the service follows the session value empresa_seleccionada, and the list helpers hand
 * their results to the view through ViewBag.
 */
using System;
using System.Collections.Generic;
using System.Data;
using SpreadsheetLight;
using System.Globalization;
using System.IO;
using MIROLIX.SGR.Web.WebSite.Areas.SGR.Authorize;
using MIROLIX.SGR.Web.WebSite.Areas.SGR.Models;
using MIROLIX.SGR.Web.WebSite.Areas.SGR.WSFacturasRecibidas;
using MIROLIX.SGR.Web.WebSite.Areas.SGR.Comun;
using System.Web.Mvc;
using Microsoft.AspNet.Identity;
using MIROLIX.Core.Web.Base;
using MIROLIX.SGR.Business;
using MIROLIX.SCD;
using MIROLIX.Flux;

namespace MIROLIX.SGR.Web.WebSite.Areas.SGR.Controller
{
    /// <summary>
    /// Every action passes through CustomAuthorizeUser. Index and Details also require the
    /// sgr_facturas_index role, while the grid, export and list helpers rely on this class-level
    /// check and on the supplier-membership check made inside them.
    /// </summary>
    [CustomAuthorizeUser]
    public class FacturasController : MIROLIX.Core.Web.Base.Controller
    {
        /// <summary>
        /// Builds the filter page with empty order fields, today's date for both ViewBag date
        /// bounds, the three drop-down lists, and the filters last saved in session by
        /// FindTicket_tbl_ajax.
        /// </summary>
        [CustomAuthorizeUser(Roles = "sgr_facturas_index")]
        public ActionResult Index()
        {
            FacturasModels model = new FacturasModels();
            ViewBag.OrdenCompra = "";
            ViewBag.FechaDesde = DateTime.Now;
            ViewBag.FechaHasta = DateTime.Now;
            ViewBag.OrgComp = "";
            // These helpers fill ViewBag.SupplierList, ViewBag.FacturasStatusList and
            // ViewBag.DocumentTypeList. Each catches and logs its own exceptions, so a failing
            // list can leave its ViewBag entry unset without stopping the page.
            this.LoadSupplierListForSelect();
            this.LoadFacturaStatusListForSelect();
            this.LoadDocumentTypeListForSelect();
            // "0" is the placeholder value of the supplier and status drop-downs, so it stays when
            // nothing usable was saved for them.
            string IdProov = "0";
            string IdEstado = "0";
            // The saved supplier is ignored when it is missing, empty or the literal text "null";
            // in each of those cases IdProov remains "0". The status value below follows the same
            // rule.
            if (Session["Facturas_" + User.Identity.GetUserId() + "_proveedor"] != null && Session["Facturas_" + User.Identity.GetUserId() + "_proveedor"].ToString() != string.Empty && Session["Facturas_" + User.Identity.GetUserId() + "_proveedor"].ToString() != "null")
                IdProov = Session["Facturas_" + User.Identity.GetUserId() + "_proveedor"].ToString();

            if (Session["Facturas_" + User.Identity.GetUserId() + "_estado"] != null && Session["Facturas_" + User.Identity.GetUserId() + "_estado"].ToString() != string.Empty && Session["Facturas_" + User.Identity.GetUserId() + "_estado"].ToString() != "null")
                IdEstado = Session["Facturas_" + User.Identity.GetUserId() + "_estado"].ToString();

            model.RutProveedor = IdProov;
            model.Estado = IdEstado;
            // The saved dates are the raw strings the grid request received, so Convert.ToDateTime
            // parses them with the server's current culture. A missing or empty value leaves the
            // bound null.
            model.FPagoDesde = Session["Facturas_" + User.Identity.GetUserId() + "_fPagoDesde"] != null && Session["Facturas_" + User.Identity.GetUserId() + "_fPagoDesde"].ToString() != "" ? Convert.ToDateTime(Session["Facturas_" + User.Identity.GetUserId() + "_fPagoDesde"]) : (DateTime?)null;
            model.FPagoHasta = Session["Facturas_" + User.Identity.GetUserId() + "_fPagoHasta"] != null && Session["Facturas_" + User.Identity.GetUserId() + "_fPagoHasta"].ToString() != "" ? Convert.ToDateTime(Session["Facturas_" + User.Identity.GetUserId() + "_fPagoHasta"]) : (DateTime?)null;
            model.FVencDesde = Session["Facturas_" + User.Identity.GetUserId() + "_fVencDesde"] != null && Session["Facturas_" + User.Identity.GetUserId() + "_fVencDesde"].ToString() != "" ? Convert.ToDateTime(Session["Facturas_" + User.Identity.GetUserId() + "_fVencDesde"]) : (DateTime?)null;
            model.FVencHasta = Session["Facturas_" + User.Identity.GetUserId() + "_fVencHasta"] != null && Session["Facturas_" + User.Identity.GetUserId() + "_fVencHasta"].ToString() != "" ? Convert.ToDateTime(Session["Facturas_" + User.Identity.GetUserId() + "_fVencHasta"]) : (DateTime?)null;
            // Payment type and folio fall back to an empty string rather than the "0" placeholder
            // used for supplier and status.
            model.TipoPago = (Session["Facturas_" + User.Identity.GetUserId() + "_tipoPago"]) != null ? (Session["Facturas_" + User.Identity.GetUserId() + "_tipoPago"]).ToString() : "";
            model.Folio = (Session["Facturas_" + User.Identity.GetUserId() + "_folio"]) != null ? (Session["Facturas_" + User.Identity.GetUserId() + "_folio"]).ToString() : "";

            return View(model);
        }
        /// <summary>
        /// Shows one document: the folio and the supplier's RUT select it through the invoice
        /// service, and the first record returned fills the model that the Details view renders.
        /// </summary>
        [CustomAuthorizeUser(Roles = "sgr_facturas_index")]
        public ActionResult Details(string folio, string rutProveedor, string tipoDoc)
        {
            FacturasModels model = new FacturasModels();

            try
            {
                // Counts returned records so that only the record at position 0 is copied into the
                // model; later matches are read but ignored.
                int contador = 0;
                SCD.Core scd = new SCD.Core();
                Dictionary<string, object> varsSCDEntity = new Dictionary<string, object>();
                // rutProveedor arrives as the supplier's entity id; reading the SCD "Supplier"
                // entity keyed by scdvar_IdEntity yields the row whose Rut column replaces it.
                varsSCDEntity.Add("scdvar_IdEntity", rutProveedor);

                DataTable dt = scd.ReadEntityValues("Supplier", varsSCDEntity);
                // An SCD error is logged and reported through TempData but does not stop the
                // action. When no row comes back, rutProveedor keeps the value it arrived with and
                // goes on to the membership check.
                this.Result = scd.Result;
                if (this.Result.HasError)
                {
                    Log.WriteLog(EventType.Error, "Supplier LoadSupplierList", this.Result.Exception, User.Identity.GetUserId());
                    TempData["ResultErrorMessage"] = ("Un error se produjo al cargar el listado de Proveedores.");
                }

                if (dt != null && dt.Rows.Count > 0)
                {
                    rutProveedor = dt.Rows[0]["Rut"].ToString();
                }

                // If the user is not linked to this supplier, rutProveedor is cleared, which skips
                // the service call and renders Details with an empty model.
                if (!new CustomAuthorizeUserAttribute().CustomIsSupplierOfUser(User.Identity.GetUserId(), rutProveedor))
                    rutProveedor = "";
                if (rutProveedor != "")
                {
                    ZSD_WS_FACTURAS_RECIBIDAS enviar = new ZSD_WS_FACTURAS_RECIBIDAS();
                    ZWS_FACTURAS_RECIBIDAS consultar = new ZWS_FACTURAS_RECIBIDAS();

                    // The endpoint comes from urlWSFactura. This timeout is overwritten further
                    // down, so the call actually runs with 300000 ms, that is five minutes.
                    consultar.Url = System.Configuration.ConfigurationManager.AppSettings["urlWSFactura"];
                    consultar.Timeout = 60000;

                    // T_SALIDA is sent as an empty array; the records come back in the response's
                    // own T_SALIDA.
                    enviar.T_SALIDA = new ZSD_ES_SALIDA_FAC_REC[0];

                    // The company code follows the selected company in session: the one fixed
                    // identifier maps to CL02 and any other value maps to CL03. The same rule
                    // appears in the grid and export actions, so a change must be made in all
                    // three places.
                    if (Session["empresa_seleccionada"].ToString() == "256A7808-7B0B-4B1B-B3AF-718ED3A59C81")
                        enviar.I_BUKRS = "CL02";
                    else
                    {
                        enviar.I_BUKRS = "CL03";
                    }
                    // All other filters are blank, so the query is narrowed only by supplier RUT
                    // (I_LIFNR) and folio (I_XBLNR).
                    enviar.I_ESTADO = "";
                    enviar.I_FPAGO1 = "";
                    enviar.I_FPAGO2 = "";
                    enviar.I_FVENC1 = "";
                    enviar.I_FVENC2 = "";
                    enviar.I_LIFNR = rutProveedor;
                    enviar.I_TPAGO = "";
                    enviar.I_XBLNR = folio;

                    // Credentials come from the UserWSOc and PwdWSOc settings, the same pair the
                    // grid and export calls use.
                    string user = System.Configuration.ConfigurationManager.AppSettings["UserWSOc"];
                    string pwd = System.Configuration.ConfigurationManager.AppSettings["PwdWSOc"];
                    consultar.Credentials = new System.Net.NetworkCredential(user, pwd);
                    consultar.Timeout = 300000;

                    ZSD_WS_FACTURAS_RECIBIDASResponse respuesta = consultar.ZSD_WS_FACTURAS_RECIBIDAS(enviar);

                    // With no records returned, the loop body never runs and the view shows a
                    // model with blank fields.
                    foreach (ZSD_ES_SALIDA_FAC_REC datos in respuesta.T_SALIDA)
                    {
                        if (contador == 0)
                        {
                            model.TipoDoc = datos.TIDOC;
                            model.Folio = datos.XBLNR;
                            model.RutProveedor = datos.LIFNR;
                            model.NombreProveedor = datos.NAME1;
                            model.FechaEmision = datos.BLDAT;
                            model.FechaVencimiento = datos.FVENC;
                            // Amounts become en-US currency text regardless of the server culture;
                            // for example, 1234.5 becomes "$1,234.50".
                            model.MontAfecto = datos.AFECTO.ToString("C", System.Globalization.CultureInfo.CreateSpecificCulture("en-US"));
                            model.MontExento = datos.EXENTO.ToString("C", System.Globalization.CultureInfo.CreateSpecificCulture("en-US"));
                            model.MontIVA = datos.MONIVA.ToString("C", System.Globalization.CultureInfo.CreateSpecificCulture("en-US"));
                            model.OtrosImpuestos = datos.MONIMP.ToString("C", System.Globalization.CultureInfo.CreateSpecificCulture("en-US"));
                            model.MontTotal = datos.WRTBR.ToString("C", System.Globalization.CultureInfo.CreateSpecificCulture("en-US"));
                            model.Saldo = datos.SALDO.ToString("C", System.Globalization.CultureInfo.CreateSpecificCulture("en-US"));
                            // Status, payment date and payment type are copied as the service's
                            // strings without any parsing.
                            model.Estado = datos.ESTADO;
                            model.FechaPago = datos.FPAGO;
                            model.TipoPago = datos.TPAGO;
                            model.NumVoucher = datos.BELNR;
                            model.Sociedad = datos.BUKRS;
                        }
                        contador = contador + 1;
                    }
                    consultar.Dispose();
                }
            }
            catch (Exception ex)
            {
                // Any failure, including a service timeout, is logged and shown through TempData,
                // and the view still renders with whatever the model holds at that point.
                Log.WriteLog(EventType.Error, "Supplier", ex, User.Identity.GetUserId());
                TempData["ResultErrorMessage"] = ("Un error se produjo al cargar la página");
            }

            return View("Details", model);
        }
        /// <summary>
        /// Fills ViewBag.SupplierList for the filter. When SelectbyIdUser returns rows, they all
        /// become options with the first one preselected. Otherwise the list is built from an empty
        /// table, and its selected text and value come from the supplier saved in session, or are
        /// "- Seleccione -" and "0" when nothing is saved or found.
        /// </summary>
        public void LoadSupplierListForSelect()
        {
            try
            {
                string userId = User.Identity.GetUserId();
                // Without a user id, the list is set to null and no lookup runs.
                if (userId != null)
                {
                    // The Supplier business object uses the controller's TransactionScopeEnabled
                    // setting. Its rows give SupplierNameRut as the display text and IdEntity as
                    // the option value.
                    MIROLIX.SGR.Business.Supplier business = new Supplier(TransactionScopeEnabled);
                    DataTable dt = business.SelectbyIdUser(userId);
                    this.Result = business.Result;
                    if (this.Result.HasError)
                    {
                        Log.WriteLog(EventType.Error, "Supplier LoadSupplierList", this.Result.Exception, User.Identity.GetUserId());
                        TempData["ResultErrorMessage"] = ("Un error se produjo al cargar el listado de Proveedores.");
                    }
                    // Placeholder defaults, replaced when the query returns at least one supplier.
                    string textSelected = "- Seleccione -"; string valueSelected = "0";
                    if (dt != null && dt.Rows.Count > 0)
                    {
                        // The first returned row becomes the selected item, so a user with a
                        // single supplier row sees it chosen without touching the drop-down.
                        textSelected = dt.Rows[0]["SupplierNameRut"].ToString();
                        valueSelected = dt.Rows[0]["IdEntity"].ToString();

                        ViewBag.SupplierList = (FunctionComun.LoadSelectListItem(dt, "SupplierNameRut", "IdEntity", null, null, null, textSelected, valueSelected));
                    }
                    else
                    {

                        // Fallback when the user has no supplier rows: the supplier id saved by
                        // the last grid search is looked up in SCD, and an empty id is passed when
                        // none was saved.
                        SCD.Core scd = new SCD.Core();
                        Dictionary<string, object> varsSCDEntity = new Dictionary<string, object>();
                        string idEntity = "";
                        if (Session["Facturas_" + User.Identity.GetUserId() + "_proveedor"] != null && Session["Facturas_" + User.Identity.GetUserId() + "_proveedor"].ToString() != string.Empty && Session["Facturas_" + User.Identity.GetUserId() + "_proveedor"].ToString() != "null")
                            idEntity = Session["Facturas_" + User.Identity.GetUserId() + "_proveedor"].ToString();
                        varsSCDEntity.Add("scdvar_IdEntity", idEntity);
                        dt = scd.ReadEntityValues("Supplier", varsSCDEntity);
                        textSelected = "- Seleccione -"; valueSelected = "0";
                        if (dt != null && dt.Rows.Count > 0)
                        {
                            // Here the display text is assembled as RUT, a space, then the name,
                            // from the SCD Rut and SupplierName columns.
                            textSelected = dt.Rows[0]["Rut"].ToString() + " " + dt.Rows[0]["SupplierName"].ToString();
                            valueSelected = dt.Rows[0]["IdEntity"].ToString();
                        }
                        // An empty DataTable replaces the SCD result, so no supplier rows come
                        // from the table and the saved supplier appears only as the selected text
                        // and value.
                        dt = new DataTable();
                        ViewBag.SupplierList = (FunctionComun.LoadSelectListItem(dt, "SupplierName", "IdEntity", null, null, null, textSelected, valueSelected));

                    }
                }
                else
                    ViewBag.SupplierList = null;

            }
            catch (Exception ex)
            {
                Log.WriteLog(EventType.Error, "Supplier LoadSupplierList", ex, User.Identity.GetUserId());
            }
        }
        /// <summary>
        /// Search source for a Select2 box: it returns JSON shaped as results, each with id set to
        /// IdEntity and text set to SupplierNameRut, for suppliers found by FindSelect2 with the
        /// typed term.
        /// </summary>
        [AllowAnonymous]
        public string LoadSupplier(string term)
        {
            string userId = User.Identity.GetUserId();

            MIROLIX.SGR.Business.Supplier business = new Supplier();
            DataTable dt;
            CustomAuthorizeUserAttribute cData = new CustomAuthorizeUserAttribute();
            // Users who pass the sgr_supplier_select_all check search across all suppliers with
            // the term alone; any other user's search also passes their user id.
            if (cData.CustomIsInRole(User.Identity.GetUserId(), "sgr_supplier_select_all", "Todas"))
            {
                dt = business.FindSelect2(term);

            }
            else
            {
                dt = business.FindSelect2(term, userId);
            }
            // A business error is logged and put in TempData, but the rows in dt are still
            // serialized below.
            if (business.Result.HasError)
            {
                Log.WriteLog(EventType.Error, "Suppliers.LoadSupplier()", business.Result.Exception);
                TempData["ResultErrorMessage"] = "Un error se produjo al cargar los proveedores";
            }

            // One DataSelect2 entry is added to results for each row, in the order the query
            // returned them.
            ResponseDataSelect2 response = new ResponseDataSelect2();
            foreach (DataRow dr in dt.Rows)
            {
                DataSelect2 objDataSelect2 = new DataSelect2();
                objDataSelect2.id = dr["IdEntity"].ToString();
                objDataSelect2.text = dr["SupplierNameRut"].ToString();
                response.results.Add(objDataSelect2);
            }
            // Serialized with Json.NET and returned as a plain string rather than as a JsonResult.
            return Newtonsoft.Json.JsonConvert.SerializeObject(response);
        }

        /// <summary>
        /// Builds the status drop-down from the FacturasStatus enum in declaration order, with "-
        /// Seleccione -" and "0" as the placeholder.
        /// </summary>
        public void LoadFacturaStatusListForSelect()
        {
            try
            {
                DataTable dt = new DataTable();
                dt.Columns.Add("Descripcion");
                dt.Columns.Add("Id");
                DataRow dr = dt.NewRow();

                foreach (MIROLIX.SGR.Business.Enum.FacturasStatus stat in Enum.GetValues(typeof(MIROLIX.SGR.Business.Enum.FacturasStatus)))
                {
                    dr = dt.NewRow();
                    // Underscores become spaces in both text and value, so a member named A_B is
                    // shown and submitted as "A B". That text is what the grid later sends to the
                    // service as I_ESTADO.
                    dr["Descripcion"] = stat.ToString().Replace("_", " ");
                    dr["Id"] = stat.ToString().Replace("_", " ");
                    dt.Rows.Add(dr);
                }

                ViewBag.FacturasStatusList = (FunctionComun.LoadSelectListItem(dt, "Descripcion", "Id",
                null, null, null, "- Seleccione -", "0"));
            }
            catch (Exception ex)
            {
                Log.WriteLog(EventType.Error, "Facturas LoadFacturaStatusListForSelect", ex, User.Identity.GetUserId());
            }
        }

        /// <summary>
        /// Builds the document-type drop-down from DocumentTypeAE. Unlike the status list, the
        /// value is the member's integer: a member worth 33 shows its name but submits "33", since
        /// the untyped Id column stores the number as text.
        /// </summary>
        public void LoadDocumentTypeListForSelect()
        {
            try
            {
                DataTable dt = new DataTable();
                dt.Columns.Add("Descripcion");
                dt.Columns.Add("Id");
                DataRow dr = dt.NewRow();

                foreach (MIROLIX.SGR.Business.Enum.DocumentTypeAE type in Enum.GetValues(typeof(MIROLIX.SGR.Business.Enum.DocumentTypeAE)))
                {
                    dr = dt.NewRow();
                    dr["Descripcion"] = type.ToString();
                    dr["Id"] = (int)type;
                    dt.Rows.Add(dr);
                }

                ViewBag.DocumentTypeList = (FunctionComun.LoadSelectListItem(dt, "Descripcion", "Id",
                null, null, null, "- Seleccione -", "0"));
            }
            catch (Exception ex)
            {
                Log.WriteLog(EventType.Error, "Facturas LoadDocumentTypeListForSelect", ex, User.Identity.GetUserId());
            }
        }

        /// <summary>
        /// Data source for the results grid. It saves the filters in session, normalizes dates and
        /// status, and resolves the supplier to its RUT. If the user is linked to that supplier, it
        /// returns one string array per service record, with both record counts set to the number
        /// of records.
        /// </summary>
        public ActionResult FindTicket_tbl_ajax(string proveedor,
                                                    string estado,
                                                    string fPagoDesde,
                                                    string fPagoHasta,
                                                    string fVencDesde,
                                                    string fVencHasta,
                                                    string tipoPago,
                                                    string folio)
        {
            MIROLIX.SGR.Web.WebSite.Areas.SGR.Comun.FunctionComun.DataTableAjax response = new MIROLIX.SGR.Web.WebSite.Areas.SGR.Comun.FunctionComun.DataTableAjax();

            // Filters are saved before any parsing, so Index restores the values exactly as
            // submitted even if the parsing below fails.
            Session["Facturas_" + User.Identity.GetUserId() + "_proveedor"] = proveedor;
            Session["Facturas_" + User.Identity.GetUserId() + "_estado"] = estado;
            Session["Facturas_" + User.Identity.GetUserId() + "_fPagoDesde"] = fPagoDesde;
            Session["Facturas_" + User.Identity.GetUserId() + "_fPagoHasta"] = fPagoHasta;
            Session["Facturas_" + User.Identity.GetUserId() + "_fVencDesde"] = fVencDesde;
            Session["Facturas_" + User.Identity.GetUserId() + "_fVencHasta"] = fVencHasta;
            Session["Facturas_" + User.Identity.GetUserId() + "_tipoPago"] = tipoPago;
            Session["Facturas_" + User.Identity.GetUserId() + "_folio"] = folio;

            try
            {
                SCD.Core scd = new SCD.Core();
                String formatoFechas = "yyyy-MM-dd";

                // Dates are reformatted to yyyy-MM-dd for the service after DateTime.Parse reads
                // them in the current culture; for example, a parsed 5 March 2024 is sent as
                // "2024-03-05". Null or empty values pass through unchanged, and an unparsable
                // date throws into the catch, so the response goes out without records.
                if (fPagoDesde != null && fPagoDesde != "") fPagoDesde = DateTime.Parse(fPagoDesde).ToString(formatoFechas);
                if (fPagoHasta != null && fPagoHasta != "") fPagoHasta = DateTime.Parse(fPagoHasta).ToString(formatoFechas);

                if (fVencDesde != null && fVencDesde != "") fVencDesde = DateTime.Parse(fVencDesde).ToString(formatoFechas);
                if (fVencHasta != null && fVencHasta != "") fVencHasta = DateTime.Parse(fVencHasta).ToString(formatoFechas);

                // "0" is the status drop-down's placeholder and means no status filter, so it is
                // sent as an empty I_ESTADO.
                if (estado.Equals("0")) estado = "";

                Dictionary<string, object> varsSCDEntity = new Dictionary<string, object>();
                // Resolution works as in Details: the IdEntity from the drop-down is swapped for
                // the Rut of the SCD Supplier row, and if the read finds nothing the id itself is
                // kept.
                varsSCDEntity.Add("scdvar_IdEntity", proveedor);

                DataTable dt = scd.ReadEntityValues("Supplier", varsSCDEntity);
                this.Result = scd.Result;
                if (this.Result.HasError)
                {
                    Log.WriteLog(EventType.Error, "Supplier LoadSupplierList", this.Result.Exception, User.Identity.GetUserId());
                    TempData["ResultErrorMessage"] = ("Un error se produjo al cargar el listado de Proveedores.");
                }

                if (dt != null && dt.Rows.Count > 0)
                {
                    proveedor = dt.Rows[0]["Rut"].ToString();
                }
              
                
                long contador = 0;
                // In this action the marker for a rejected supplier is "0". It skips the service
                // call, and the grid receives zero records.
                if (!new CustomAuthorizeUserAttribute().CustomIsSupplierOfUser(User.Identity.GetUserId(), proveedor))
                    proveedor = "0";
                if (proveedor != "0")
                {
                    ZSD_WS_FACTURAS_RECIBIDAS enviar = new ZSD_WS_FACTURAS_RECIBIDAS();
                    ZWS_FACTURAS_RECIBIDAS consultar = new ZWS_FACTURAS_RECIBIDAS();

                    consultar.Url = System.Configuration.ConfigurationManager.AppSettings["urlWSFactura"];
                    // Unlike Details, this call keeps the 60000 ms (one minute) timeout.
                    consultar.Timeout = 60000;

                    enviar.T_SALIDA = new ZSD_ES_SALIDA_FAC_REC[0];

                    // This applies the same company-code rule used in Details and ExportExcel.
                    if (Session["empresa_seleccionada"].ToString() == "256A7808-7B0B-4B1B-B3AF-718ED3A59C81")
                        enviar.I_BUKRS = "CL02";
                    else
                    {
                        enviar.I_BUKRS = "CL03";
                    }
                    enviar.I_ESTADO = estado;
                    enviar.I_FPAGO1 = fPagoDesde;
                    enviar.I_FPAGO2 = fPagoHasta;
                    enviar.I_FVENC1 = fVencDesde;
                    enviar.I_FVENC2 = fVencHasta;
                    enviar.I_LIFNR = proveedor;
                    enviar.I_TPAGO = tipoPago;
                    enviar.I_XBLNR = folio;

                    string user = System.Configuration.ConfigurationManager.AppSettings["UserWSOc"];
                    string pwd = System.Configuration.ConfigurationManager.AppSettings["PwdWSOc"];
                    consultar.Credentials = new System.Net.NetworkCredential(user, pwd);

                    ZSD_WS_FACTURAS_RECIBIDASResponse respuesta = consultar.ZSD_WS_FACTURAS_RECIBIDAS(enviar);

                    foreach (ZSD_ES_SALIDA_FAC_REC datos in respuesta.T_SALIDA)
                    {
                        // Each record becomes one row of 17 strings: folio, document type, folio
                        // again, issue date, due date, six amounts as en-US currency, status,
                        // payment date, payment type, company code, and the folio twice more.
                        // Entries are read by position, so inserting or removing one shifts every
                        // later column on the client side.
                        contador = contador + 1;

                        List<string> listaString = new List<string>();
                        listaString.Add(datos.XBLNR);
                        listaString.Add(datos.TIDOC);
                        listaString.Add(datos.XBLNR);
                        listaString.Add(datos.BLDAT);
                        listaString.Add(datos.FVENC);
                        listaString.Add(datos.AFECTO.ToString("C", System.Globalization.CultureInfo.CreateSpecificCulture("en-US")));
                        listaString.Add(datos.EXENTO.ToString("C", System.Globalization.CultureInfo.CreateSpecificCulture("en-US")));
                        listaString.Add(datos.MONIVA.ToString("C", System.Globalization.CultureInfo.CreateSpecificCulture("en-US")));
                        listaString.Add(datos.MONIMP.ToString("C", System.Globalization.CultureInfo.CreateSpecificCulture("en-US")));
                        listaString.Add(datos.WRTBR.ToString("C", System.Globalization.CultureInfo.CreateSpecificCulture("en-US")));
                        listaString.Add(datos.SALDO.ToString("C", System.Globalization.CultureInfo.CreateSpecificCulture("en-US")));
                        listaString.Add(datos.ESTADO);
                        listaString.Add(datos.FPAGO);
                        listaString.Add(datos.TPAGO);
                        listaString.Add(datos.BUKRS);
                        listaString.Add(datos.XBLNR);
                        listaString.Add(datos.XBLNR);

                        response.data.Add(listaString.ToArray());
                    }
                    consultar.Dispose();
                }

                // Total and filtered counts are both the number of records returned by the
                // service, and draw is set to 0 rather than taken from the request.
                response.recordsFiltered = contador;
                response.recordsTotal = contador;
                response.draw = 0;
            }
            catch (Exception ex)
            {
                // Errors are only logged; the JSON still goes out with whatever rows were added
                // before the failure.
                Log.WriteLog(EventType.Error, "OC FindTicket_tbl_ajax", ex, User.Identity.GetUserId());
            }

            // AllowGet lets the grid fetch this JSON with a GET request.
            return Json(response, JsonRequestBehavior.AllowGet);
        }

        /// <summary>
        /// Runs the same search as the grid and returns an .xlsx built with SpreadsheetLight.
        /// Unlike the grid action, it does not save the filters in session, and amounts go into the
        /// sheet as plain number text rather than currency strings.
        /// </summary>
        public System.Web.Mvc.ActionResult ExportExcel(string proveedor,
                                                    string estado,
                                                    string fPagoDesde,
                                                    string fPagoHasta,
                                                    string fVencDesde,
                                                    string fVencHasta,
                                                    string tipoPago,
                                                    string folio)
        {
            try
            {
                int c = 0;
                String formatoFechas = "yyyy-MM-dd";

                if (fPagoDesde != null && fPagoDesde != "") fPagoDesde = DateTime.Parse(fPagoDesde).ToString(formatoFechas);
                if (fPagoHasta != null && fPagoHasta != "") fPagoHasta = DateTime.Parse(fPagoHasta).ToString(formatoFechas);

                if (fVencDesde != null && fVencDesde != "") fVencDesde = DateTime.Parse(fVencDesde).ToString(formatoFechas);
                if (fVencHasta != null && fVencHasta != "") fVencHasta = DateTime.Parse(fVencHasta).ToString(formatoFechas);

                // Status uses the grid's placeholder rule: "0" means no status filter.
                if (estado == "0") estado = "";

                SCD.Core scd = new SCD.Core();
                Dictionary<string, object> varsSCDEntity = new Dictionary<string, object>();
                varsSCDEntity.Add("scdvar_IdEntity", proveedor);

                DataTable dt = scd.ReadEntityValues("Supplier", varsSCDEntity);
                this.Result = scd.Result;
                if (this.Result.HasError)
                {
                    Log.WriteLog(EventType.Error, "Supplier LoadSupplierList", this.Result.Exception, User.Identity.GetUserId());
                    TempData["ResultErrorMessage"] = ("Un error se produjo al cargar el listado de Proveedores.");
                }

                if (dt != null && dt.Rows.Count > 0)
                {
                    proveedor = dt.Rows[0]["Rut"].ToString();
                }

                // When the user is not linked to the supplier, no workbook is built and the method
                // falls through to the final return null.
                if (!new CustomAuthorizeUserAttribute().CustomIsSupplierOfUser(User.Identity.GetUserId(), proveedor))
                    proveedor = "0";
                if (proveedor != "0")
                {
                    SLDocument Doc = new SLDocument();
                    // These properties only set workbook metadata; the default first sheet is then
                    // renamed "Facturas", so the file holds a single named sheet.
                    Doc.DocumentProperties.Creator = "SGR Muelle Demo";
                    Doc.DocumentProperties.ContentStatus = "Private";
                    Doc.DocumentProperties.Title = "Muelle Demo - Facturas";
                    Doc.DocumentProperties.Description = "Listado de resultados - Facturas";

                    Doc.RenameWorksheet(SpreadsheetLight.SLDocument.DefaultFirstSheetName, "Facturas");
                    // Bold style applied to each header cell of row 1.
                    SLStyle style = Doc.CreateStyle();
                    style.Font.Bold = true;

                    int col = 1;
                    int row = 1;

                    ZSD_WS_FACTURAS_RECIBIDAS enviar = new ZSD_WS_FACTURAS_RECIBIDAS();
                    ZWS_FACTURAS_RECIBIDAS consultar = new ZWS_FACTURAS_RECIBIDAS();

                    // No timeout is set on this client, so it keeps the proxy's default instead of
                    // the values used in Details or the grid.
                    consultar.Url = System.Configuration.ConfigurationManager.AppSettings["urlWSFactura"];

                    enviar.T_SALIDA = new ZSD_ES_SALIDA_FAC_REC[0];

                    if (Session["empresa_seleccionada"].ToString() == "256A7808-7B0B-4B1B-B3AF-718ED3A59C81")
                        enviar.I_BUKRS = "CL02";
                    else
                    {
                        enviar.I_BUKRS = "CL03";
                    }
                    enviar.I_ESTADO = estado;
                    enviar.I_FPAGO1 = fPagoDesde;
                    enviar.I_FPAGO2 = fPagoHasta;
                    enviar.I_FVENC1 = fVencDesde;
                    enviar.I_FVENC2 = fVencHasta;
                    enviar.I_LIFNR = proveedor;
                    enviar.I_TPAGO = tipoPago;
                    enviar.I_XBLNR = folio;

                    string user = System.Configuration.ConfigurationManager.AppSettings["UserWSOc"];
                    string pwd = System.Configuration.ConfigurationManager.AppSettings["PwdWSOc"];
                    consultar.Credentials = new System.Net.NetworkCredential(user, pwd);

                    ZSD_WS_FACTURAS_RECIBIDASResponse respuesta = consultar.ZSD_WS_FACTURAS_RECIBIDAS(enviar);

                    // The listado table defines the 16 export columns. Their order must match the
                    // header cells in row 1, because each cell is written by position from
                    // ItemArray.
                    DataTable listado = new DataTable();
                    DataColumn tipoDoc = new DataColumn("TipoDoc", typeof(string));
                    listado.Columns.Add(tipoDoc);
                    DataColumn numDoc = new DataColumn("NumDoc", typeof(string));
                    listado.Columns.Add(numDoc);
                    DataColumn rutProveedor = new DataColumn("RutProveedor", typeof(string));
                    listado.Columns.Add(rutProveedor);
                    DataColumn nombreProveedor = new DataColumn("NombreProveedor", typeof(string));
                    listado.Columns.Add(nombreProveedor);
                    DataColumn fechaEmision = new DataColumn("FechaEmision", typeof(string));
                    listado.Columns.Add(fechaEmision);
                    DataColumn fechaVencimiento = new DataColumn("FechaVencimiento", typeof(string));
                    listado.Columns.Add(fechaVencimiento);
                    DataColumn montoAfecto = new DataColumn("MontoAfecto", typeof(string));
                    listado.Columns.Add(montoAfecto);
                    DataColumn montoExento = new DataColumn("MontoExento", typeof(string));
                    listado.Columns.Add(montoExento);
                    DataColumn iva = new DataColumn("IVA", typeof(string));
                    listado.Columns.Add(iva);
                    DataColumn otrosImpuestos = new DataColumn("OtrosImp", typeof(string));
                    listado.Columns.Add(otrosImpuestos);
                    DataColumn montoTotal = new DataColumn("MontoTotal", typeof(string));
                    listado.Columns.Add(montoTotal);
                    DataColumn saldoDocumento = new DataColumn("SaldoDoc", typeof(string));
                    listado.Columns.Add(saldoDocumento);
                    DataColumn estadoDoc = new DataColumn("Estado", typeof(string));
                    listado.Columns.Add(estadoDoc);
                    DataColumn fechaPago = new DataColumn("FechaPago", typeof(string));
                    listado.Columns.Add(fechaPago);
                    DataColumn tipoPago2 = new DataColumn("TipoPago", typeof(string));
                    listado.Columns.Add(tipoPago2);
                    DataColumn voucher = new DataColumn("NumVoucher", typeof(string));
                    listado.Columns.Add(voucher);

                    foreach (ZSD_ES_SALIDA_FAC_REC datos in respuesta.T_SALIDA)
                    {
                        // c stays 0 throughout the loop, so every returned record passes this test
                        // and is added as a row.
                        if (c == 0)
                        {
                            DataRow dr;
                            dr = listado.NewRow();
                            dr["TipoDoc"] = datos.TIDOC;
                            dr["NumDoc"] = datos.XBLNR;
                            dr["RutProveedor"] = datos.LIFNR;
                            dr["NombreProveedor"] = datos.NAME1;
                            dr["FechaEmision"] = datos.BLDAT;
                            dr["FechaVencimiento"] = datos.FVENC;
                            // Amounts go into string columns as they are, so the sheet receives
                            // the number's plain text, not a formatted currency value.
                            dr["MontoAfecto"] = datos.AFECTO;
                            dr["MontoExento"] = datos.EXENTO;
                            dr["IVA"] = datos.MONIVA;
                            dr["OtrosImp"] = datos.MONIMP;
                            dr["MontoTotal"] = datos.WRTBR;
                            dr["SaldoDoc"] = datos.SALDO;
                            dr["Estado"] = datos.ESTADO;
                            dr["FechaPago"] = datos.FPAGO;
                            dr["TipoPago"] = datos.TPAGO;
                            dr["NumVoucher"] = datos.BELNR;

                            listado.Rows.Add(dr);
                        }
                    }

                    // Headers fill row 1, columns 1 to 16, in the same order as the listado
                    // columns.
                    Doc.SetCellValue(1, 1, "Tipo documento");
                    Doc.SetCellStyle(1, 1, style);
                    Doc.SetCellValue(1, 2, "Número documento");
                    Doc.SetCellStyle(1, 2, style);
                    Doc.SetCellValue(1, 3, "RUT proveedor");
                    Doc.SetCellStyle(1, 3, style);
                    Doc.SetCellValue(1, 4, "Nombre proveedor");
                    Doc.SetCellStyle(1, 4, style);
                    Doc.SetCellValue(1, 5, "Fecha emisión");
                    Doc.SetCellStyle(1, 5, style);
                    Doc.SetCellValue(1, 6, "Fecha vencimiento");
                    Doc.SetCellStyle(1, 6, style);
                    Doc.SetCellValue(1, 7, "Monto afecto");
                    Doc.SetCellStyle(1, 7, style);
                    Doc.SetCellValue(1, 8, "Monto exento");
                    Doc.SetCellStyle(1, 8, style);
                    Doc.SetCellValue(1, 9, "IVA");
                    Doc.SetCellStyle(1, 9, style);
                    Doc.SetCellValue(1, 10, "Otros impuestos");
                    Doc.SetCellStyle(1, 10, style);
                    Doc.SetCellValue(1, 11, "Monto total");
                    Doc.SetCellStyle(1, 11, style);
                    Doc.SetCellValue(1, 12, "Saldo documento");
                    Doc.SetCellStyle(1, 12, style);
                    Doc.SetCellValue(1, 13, "Estado");
                    Doc.SetCellStyle(1, 13, style);
                    Doc.SetCellValue(1, 14, "Fecha pago");
                    Doc.SetCellStyle(1, 14, style);
                    Doc.SetCellValue(1, 15, "Tipo pago");
                    Doc.SetCellStyle(1, 15, style);
                    Doc.SetCellValue(1, 16, "Número de voucher");
                    Doc.SetCellStyle(1, 16, style);

                    // Data starts at row 2. For each row, col runs from 1 across all 16 values,
                    // then resets to 1 while row advances, so the first record fills A2:P2 and the
                    // second A3:P3.
                    row++;
                    col = 1;
                    foreach (DataRow dr in listado.Rows)
                    {
                        foreach (object i in dr.ItemArray)
                        {
                            // Every value, dates and amounts included, is written through
                            // ToString(), so each cell holds text.
                            Doc.SetCellValue(row, col, i.ToString());

                            col = col + 1;
                        }
                        col = 1;
                        row++;
                    }

                    Doc.AutoFitColumn(0, listado.Columns.Count);


                    // The workbook is saved into memory and returned as bytes. The file name
                    // carries a new Guid, as in Facturas_<guid>.xlsx, so repeated downloads get
                    // distinct names, and "inline" asks the browser to open the file under that
                    // name.
                    MemoryStream myMemoryStream = new MemoryStream();
                    Doc.SaveAs(myMemoryStream);

                    string mimeType = "application/vnd.openxmlformats-officedocument.spreadsheetml.sheet";
                    string downloadName = "Facturas_" + Guid.NewGuid() + ".xlsx";

                    Response.AppendHeader(
                        "Content-Disposition",
                        "inline; filename=" + downloadName
                    );
                    return File(myMemoryStream.ToArray(), mimeType);
                }
            }
            catch (Exception ex)
            {
                // A failure in parsing, SCD, the service or the workbook is logged and put in
                // TempData, then the user is redirected to Index, which restores the filters saved
                // by the last grid search.
                Log.WriteLog(EventType.Error, "Facturas", ex, User.Identity.GetUserId());
                TempData["ResultErrorMessage"] = ("Un error se produjo al descargar el Excel");
                return RedirectToAction("Index");
            }

            return null;
        }
    }
}
