/*
 * Serves the supplier reception pages. Index renders the search screen and restores the filters
 * from session. FindTicket_tbl_ajax calls the reception web service and returns the rows as JSON
 * for a table. Details shows the header of one purchase order's receptions, and ExportExcel writes
 * the same query into an .xlsx workbook. The AJAX action stores every filter under session keys
 * made of "Recepciones_", the user id and a suffix, and Index reads those keys back. Every action
 * that calls the service first checks the supplier against the current user, and a failed check
 * turns the value into "0", which skips the call.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Net;
using System.Web;
using System.Web.Mvc;
using MIROLIX.Core.Entities.Base;
using MIROLIX.Flux;
using MIROLIX.SGR.Web.WebSite.Areas.SGR.Authorize;
using MIROLIX.SGR.Web.WebSite.Areas.SGR.Comun;
using MIROLIX.SGR.Web.WebSite.Areas.SGR.Models;
using MIROLIX.SGR.Web.WebSite.Areas.SGR.WSRecepciones;
using Microsoft.AspNet.Identity;
using MIROLIX.Core.Web;
using SpreadsheetLight;
using MIROLIX.SCD;

namespace MIROLIX.SGR.Web.WebSite.Areas.SGR.Controller
{
    /// <summary>
    /// The class-level attribute applies to every action, and Index and Details also require the
    /// sgr_recepciones_index role.
    /// </summary>
    [CustomAuthorizeUser]
    public class RecepcionesController : MIROLIX.Core.Web.Base.Controller
    {
        /// <summary>
        /// Función para obtener la vista de Recepciones.
        /// </summary>
        /// <returns> Retorna un ViewResult.</returns>
        [CustomAuthorizeUser(Roles = "sgr_recepciones_index")]
        public ActionResult Index()
        {
            // Only RutSupplier is set on this model, and the rest of the page state travels
            // through ViewBag.
            RecepcionesModels model = new RecepcionesModels();
            ViewBag.OrdenCompra = "";
            ViewBag.FechaDesde = DateTime.Now;
            ViewBag.FechaHasta = DateTime.Now;
            ViewBag.OrgComp = "";

            // Fills ViewBag.SupplierList before rendering; that method catches its own exceptions,
            // so Index still renders if the supplier lookup fails.
            LoadSupplierListForSelect();
            ///Load Session
            string rut = "0";
            // A session value counts as present only when it is non-null, non-empty and not the
            // literal text "null"; otherwise rut stays "0", the same value the other actions use
            // for no supplier.
            if (Session["Recepciones_" + User.Identity.GetUserId() + "_proveedor"] != null && Session["Recepciones_" + User.Identity.GetUserId() + "_proveedor"].ToString() != string.Empty && Session["Recepciones_" + User.Identity.GetUserId() + "_proveedor"].ToString() != "null")
                rut = Session["Recepciones_" + User.Identity.GetUserId() + "_proveedor"].ToString();
            ViewBag.FiltroProveedor = rut;
            // Order number and purchasing organization go to the view exactly as stored, which may
            // be null on the first visit.
            ViewBag.FiltroOrdenCompra = Session["Recepciones_" + User.Identity.GetUserId() + "_ordenCompra"];
            ViewBag.FiltroOrgComp = Session["Recepciones_" + User.Identity.GetUserId() + "_orgComp"];
            // The default start is one month before today, written as yyyy/MM/dd so
            // Convert.ToDateTime can read it back; a stored value is the dd/MM/yyyy text saved by
            // FindTicket_tbl_ajax.
            string vDate = DateTime.Now.AddMonths(-1).ToString("yyyy/MM/dd");
            if (Session["Recepciones_" + User.Identity.GetUserId() + "_fechaDesde"] != null && Session["Recepciones_" + User.Identity.GetUserId() + "_fechaDesde"].ToString() != string.Empty && Session["Recepciones_" + User.Identity.GetUserId() + "_fechaDesde"].ToString() != "null")
                vDate = Session["Recepciones_" + User.Identity.GetUserId() + "_fechaDesde"].ToString();
            // Example: if today is the 15th, the default displays the 15th of the previous month
            // in dd/MM/yyyy.
            ViewBag.FiltroFechaDesde = Convert.ToDateTime(vDate).ToString("dd/MM/yyyy");
            // The default end is one day after today, so the date range runs past the current day.
            string vDate2 = DateTime.Now.AddDays(1).ToString("yyyy/MM/dd");
            if (Session["Recepciones_" + User.Identity.GetUserId() + "_fechaHasta"] != null && Session["Recepciones_" + User.Identity.GetUserId() + "_fechaHasta"].ToString() != string.Empty && Session["Recepciones_" + User.Identity.GetUserId() + "_fechaHasta"].ToString() != "null")
                vDate2 = Session["Recepciones_" + User.Identity.GetUserId() + "_fechaHasta"].ToString();
            ViewBag.FiltroFechaHasta = Convert.ToDateTime(vDate2).ToString("dd/MM/yyyy");
            //Load Session
            model.RutSupplier = rut;
            return View(model);
        }

        /// <summary>
        /// Función para obtener la vista de detalle de una recepción.
        /// </summary>
        /// <returns> Retorna un ViewResult.</returns>
        [CustomAuthorizeUser(Roles = "sgr_recepciones_index")]
        public ActionResult Details(string Id, string rut)
        {
            // If the supplier check fails or the service call throws, this empty model is rendered
            // with blank fields.
            RecepcionesModels model = new RecepcionesModels();

            try
            {
                // Counts the returned rows so that only the first row (x == 0) fills the model;
                // the later rows are read and ignored.
                int x = 0;
                // Compares the rut from the query string with the user's linked suppliers; forcing
                // Id to "0" skips the service call, so no data leaves for an unrelated supplier.
                if (!new CustomAuthorizeUserAttribute().CustomIsSupplierOfUser(User.Identity.GetUserId(), rut))
                    Id = "0";
                if (Id != "0")
                {
                    // Builds the request object and the service client; the URL comes from the
                    // urlWSRecepcion app setting, and Timeout is in milliseconds, so 60000 is one
                    // minute.
                    ZMM_WS_RECEPCION_MAT_SERV zw = new ZMM_WS_RECEPCION_MAT_SERV();
                    ZWS_RECEPCION_MAT_SERV wss = new ZWS_RECEPCION_MAT_SERV();
                    wss.Url = System.Configuration.ConfigurationManager.AppSettings["urlWSRecepcion"];
                    wss.Timeout = 60000;
                    // The request carries an empty output table, and the response brings its own
                    // T_SALIDA rows.
                    zw.T_SALIDA = new ZMM_ES_SALIDA_RECEP_MAT_SERV[0];
                    // Dates and purchasing organization stay empty here, so only the order number
                    // Id and the supplier rut narrow the query.
                    zw.I_AEDAT = "";
                    zw.I_BEDAT = "";
                    zw.I_EBELN = Id;
                    zw.I_EKORG = "";
                    zw.I_LIFNR = rut;
                    // Service credentials come from the UserWSOc and PwdWSOc app settings, the
                    // same keys the AJAX and export actions use.
                    string user = System.Configuration.ConfigurationManager.AppSettings["UserWSOc"];
                    string pwd = System.Configuration.ConfigurationManager.AppSettings["PwdWSOc"];
                    wss.Credentials = new NetworkCredential(user, pwd);
                    ZMM_WS_RECEPCION_MAT_SERVResponse wsr = wss.ZMM_WS_RECEPCION_MAT_SERV(zw);

                    foreach (MIROLIX.SGR.Web.WebSite.Areas.SGR.WSRecepciones.ZMM_ES_SALIDA_RECEP_MAT_SERV regs in wsr.T_SALIDA)
                    {
                        if (x == 0)
                        {
                            model.RutSupplier = regs.LIFNR;
                            model.NameSupplier = regs.NAME1;
                            model.NumDoc = regs.NUDOC;
                            model.TipoDoc = regs.TIDOC;
                            // KWERT arrives as text, is parsed as a decimal and is shown as en-US
                            // currency; a parsed amount of 1234.5 is displayed as $1,234.50.
                            model.MontoRecep = Decimal.Parse(regs.KWERT).ToString("C", System.Globalization.CultureInfo.CreateSpecificCulture("en-US"));
                            model.BodRecep = regs.LGORT;
                            model.FechaRecep = regs.CPUDT;
                            model.OrdenCompra = regs.EBELN;
                        }
                        x++;
                    }
                    wss.Dispose();
                }
            }
            catch (Exception ex)
            {
                // Any failure, including a bad KWERT parse, is logged under "Supplier" and a
                // message is placed in TempData; the partly filled model is still rendered.
                Log.WriteLog(EventType.Error, "Supplier", ex, User.Identity.GetUserId());
                TempData["ResultErrorMessage"] = "Un error se produjo al cargar la página";
            }

            return View("Details", model);
        }

        /// <summary>
        /// Función que carga [SupplierList] con la lista de registros.
        /// </summary>
        public void LoadSupplierListForSelect()
        {
            try
            {
                // With no authenticated user id, the else branch sets ViewBag.SupplierList to
                // null.
                string idUser = User.Identity.GetUserId();
                DataTable supplierList = null;
                if (idUser != null)
                {
                    // The suppliers linked to the user come from Business.Supplier, which uses the
                    // base controller's transaction setting.
                    var supplier = new Business.Supplier(TransactionScopeEnabled);
                    //Obtiene la lista de registros.
                    supplierList = supplier.SelectbyIdUser(idUser);
                    // The base controller's Result is overwritten; on error the failure is logged
                    // and flagged in TempData, but the method goes on with whatever table came
                    // back.
                    Result = supplier.Result;
                    if (Result.HasError)
                    {
                        //Escribe el error en el log.
                        Log.WriteLog(EventType.Error, "Supplier LoadSupplierList", Result.Exception, User.Identity.GetUserId());
                        //Asigna a la lista el mensaje del error para ser desplegado a la vista.
                        TempData["ResultErrorMessage"] = "Un error se produjo al cargar el listado de Proveedores.";
                    }
                    // The placeholder text and value are used when neither lookup finds a row.
                    string item_text = "- Seleccione -";
                    string item_value = "0";
                    if (supplierList != null && supplierList.Rows.Count > 0)
                    {
                        // When the user has linked suppliers, the first row's SupplierNameRut and
                        // IdEntity replace the placeholder pair passed to LoadSelectListItem.
                        item_text = supplierList.Rows[0]["SupplierNameRut"].ToString();
                        item_value = supplierList.Rows[0]["IdEntity"].ToString();
                        ViewBag.SupplierList = FunctionComun.LoadSelectListItem(supplierList, "SupplierNameRut", "IdEntity", null, null, null, item_text, item_value);
                    }
                    else
                    {
                        // Fallback for users with no linked supplier: reads the supplier id saved
                        // under the Facturas_ session key and looks that entity up through
                        // SCD.Core.
                        SCD.Core core = new SCD.Core();
                        Dictionary<String, object> filters = new Dictionary<string, object>();
                        string rut = "";
                        if (Session["Facturas_" + User.Identity.GetUserId() + "_proveedor"] != null && Session["Facturas_" + User.Identity.GetUserId() + "_proveedor"].ToString() != string.Empty && Session["Facturas_" + User.Identity.GetUserId() + "_proveedor"].ToString() != "null")
                            rut = Session["Facturas_" + User.Identity.GetUserId() + "_proveedor"].ToString();
                        // If the Facturas_ key is unset, the filter is an empty id string.
                        filters.Add("scdvar_IdEntity", rut);
                        supplierList = core.ReadEntityValues("Supplier", filters);
                        item_text = "- Seleccione -";
                        item_value = "0";
                        if (supplierList != null && supplierList.Rows.Count > 0)
                        {
                            // The label is the Rut and SupplierName joined by one space.
                            item_text = supplierList.Rows[0]["Rut"].ToString() + " " + supplierList.Rows[0]["SupplierName"].ToString() ;
                            item_value = supplierList.Rows[0]["IdEntity"].ToString();
                        }
                        // Swapping in an empty DataTable means the select list gets no data rows;
                        // only the text and value pair from the lookup reach LoadSelectListItem.
                        supplierList = new DataTable();
                        ViewBag.SupplierList = FunctionComun.LoadSelectListItem(supplierList, "SupplierName", "IdEntity", null, null, null, item_text, item_value);
                    }
                }
                else
                {
                    ViewBag.SupplierList = null;
                }
            }
            catch (Exception ex)
            {
                // Exceptions are only logged, so ViewBag.SupplierList may be left unset and the
                // view must tolerate that.
                Log.WriteLog(EventType.Error, "Supplier LoadSupplierList", ex, User.Identity.GetUserId());
            }
        }

        /// <summary>
        /// Función que carga [SupplierList] con la lista de registros.
        /// </summary>
        public void LoadSupplier()
        {
            SCD.Core core = new SCD.Core();
            Dictionary<String, object> filters = new Dictionary<string, object>();
            
            // Users who pass CustomIsInRole for sgr_supplier_select_all with "Todas" see every
            // non-disabled supplier; everyone else is limited to one linked supplier.
            var customRole = new CustomAuthorizeUserAttribute();
            if (customRole.CustomIsInRole(User.Identity.GetUserId(), "sgr_supplier_select_all", "Todas"))
            {
                filters.Add("scdvar_IsDisabled", false);
            }
            else
            {
                var userSupplier = new Business.UserSupplier();
                // Reads the user's supplier links; an error is logged and flagged, but filtering
                // continues with the returned table.
                DataTable us = userSupplier.SelectByUser(User.Identity.GetUserId());
                Result = userSupplier.Result;
                if (Result.HasError)
                {
                    //Escribe el error en el log.
                    Log.WriteLog(EventType.Error, "Supplier LoadSupplierList", Result.Exception, User.Identity.GetUserId());
                    //Asigna a la lista el mensaje del error para ser desplegado a la vista.
                    TempData["ResultErrorMessage"] = "Un error se produjo al cargar el listado de Proveedores.";
                }
                // Only the first link's IdSupplier is used; with no link, the literal "Sin
                // Supplier" becomes the IdEntity filter.
                if (us != null && us.Rows.Count > 0)
                    filters.Add("scdvar_IdEntity", us.Rows[0]["IdSupplier"].ToString());
                else filters.Add("scdvar_IdEntity", "Sin Supplier");
            }

            // Both branches query the Supplier entity with the filters built above.
            var suppliers = core.ReadEntityValues("Supplier", filters);

            // Result now holds the core read's outcome, replacing any earlier UserSupplier result.
            Result = core.Result;
            if (Result.HasError)
            {
                //Escribe el error en el log.
                Log.WriteLog(EventType.Error, "Supplier LoadSupplierList", Result.Exception, User.Identity.GetUserId());
                //Asigna a la lista el mensaje del error para ser desplegado a la vista.
                TempData["ResultErrorMessage"] = "Un error se produjo al cargar el listado de Proveedores.";
            }

            // When rows exist, the first row's IdEntity is passed as the fifth argument to
            // LoadSelectListItem; otherwise null is passed there.
            if (suppliers != null && suppliers.Rows.Count > 0)
            {
                ViewBag.SupplierList = FunctionComun.LoadSelectListItem(suppliers, "SupplierName", "IdEntity", null, suppliers.Rows[0]["IdEntity"].ToString(), null, "- Seleccione -", "0");
            }
            else
            {
                ViewBag.SupplierList = FunctionComun.LoadSelectListItem(suppliers, "SupplierName", "IdEntity", null, null, null, "- Seleccione -", "0");
            }
        }

        /// <summary>
        /// Función que obtiene el listado de recepciones según los filtros.
        /// </summary>
        /// <returns> Retorna un JsonResult.</returns>
        public ActionResult FindTicket_tbl_ajax(string OrdenCompra, string OrgComp, string FechaDesde, string FechaHasta, string Proveedor)
        {
            // The result object is returned even if the query throws, holding whatever was filled
            // before the exception.
            FunctionComun.DataTableAjax result = new FunctionComun.DataTableAjax();
            // Filters are saved before any check, and Proveedor is stored as the IdEntity sent by
            // the client, which is what Index later hands back as FiltroProveedor.
            Session["Recepciones_" + User.Identity.GetUserId() + "_proveedor"] = Proveedor;
            Session["Recepciones_" + User.Identity.GetUserId() + "_ordenCompra"] = OrdenCompra;
            Session["Recepciones_" + User.Identity.GetUserId() + "_orgComp"] = OrgComp;
            // A missing or empty date, or the text "Invalid date", is replaced by the default of
            // one month back, written as yyyy-MM-dd.
            if ((FechaDesde == null || FechaDesde == string.Empty) || FechaDesde == "Invalid date")
            {
                FechaDesde = DateTime.Now.AddMonths(-1).ToString("yyyy-MM-dd");
            }
            // The session keeps dd/MM/yyyy for Index, while FechaDesde itself goes to the service
            // in the form it arrived or its yyyy-MM-dd default.
            Session["Recepciones_" + User.Identity.GetUserId() + "_fechaDesde"] = Convert.ToDateTime(FechaDesde).ToString("dd/MM/yyyy");
            if ((FechaHasta == null || FechaHasta == string.Empty) || FechaHasta == "Invalid date")
            {
                FechaHasta = DateTime.Now.AddDays(1).ToString("yyyy-MM-dd");
            }
            Session["Recepciones_" + User.Identity.GetUserId() + "_fechaHasta"] = Convert.ToDateTime(FechaHasta).ToString("dd/MM/yyyy");
            try
            {
                SCD.Core core = new SCD.Core();
                Dictionary<String, object> filters = new Dictionary<string, object>();
                // Proveedor arrives as an entity id, and this lookup converts it to the supplier's
                // Rut, which the service and the ownership check expect.
                filters.Add("scdvar_IdEntity", Proveedor);
                var items = core.ReadEntityValues("Supplier", filters);
                Result = core.Result;
                if (Result.HasError)
                {
                    //Escribe el error en el log.
                    Log.WriteLog(EventType.Error, "Supplier LoadSupplierList", Result.Exception, User.Identity.GetUserId());
                    //Asigna a la lista el mensaje del error para ser desplegado a la vista.
                    TempData["ResultErrorMessage"] = "Un error se produjo al cargar el listado de Proveedores.";
                }
                // If no supplier matches, the raw value goes on to the ownership check unchanged.
                if (items != null && items.Rows.Count > 0)
                {
                    Proveedor = items.Rows[0]["Rut"].ToString();
                }
                long count = 0;
                // A supplier the user is not linked to becomes "0", so no service call is made and
                // the JSON holds zero rows.
                if (!new CustomAuthorizeUserAttribute().CustomIsSupplierOfUser(User.Identity.GetUserId(), Proveedor))
                    Proveedor = "0";
                if (Proveedor != "0")
                {
                    ZMM_WS_RECEPCION_MAT_SERV zw = new ZMM_WS_RECEPCION_MAT_SERV();
                    ZWS_RECEPCION_MAT_SERV wss = new ZWS_RECEPCION_MAT_SERV();
                    wss.Url = System.Configuration.ConfigurationManager.AppSettings["urlWSRecepcion"];
                    wss.Timeout = 60000;
                    zw.T_SALIDA = new ZMM_ES_SALIDA_RECEP_MAT_SERV[0];
                    // Dates and the order number are passed through as text, and an empty
                    // OrdenCompra leaves that filter blank.
                    zw.I_AEDAT = FechaDesde;
                    zw.I_BEDAT = FechaHasta;
                    zw.I_EBELN = OrdenCompra;
                    // The purchasing organization depends on whether the session's
                    // empresa_seleccionada equals this fixed identifier: "CL02" when it does,
                    // "CL03" otherwise. The OrgComp argument is only saved to session. A missing
                    // empresa_seleccionada throws here and is caught below.
                    if (Session["empresa_seleccionada"].ToString() == "256A7808-7B0B-4B1B-B3AF-718ED3A59C81")
                        zw.I_EKORG = "CL02";
                    else
                    {
                        zw.I_EKORG = "CL03";
                    }
                    zw.I_LIFNR = Proveedor;
                    string user = System.Configuration.ConfigurationManager.AppSettings["UserWSOc"];
                    string pwd = System.Configuration.ConfigurationManager.AppSettings["PwdWSOc"];
                    wss.Credentials = new NetworkCredential(user, pwd);
                    ZMM_WS_RECEPCION_MAT_SERVResponse wsr = wss.ZMM_WS_RECEPCION_MAT_SERV(zw);

                    foreach (MIROLIX.SGR.Web.WebSite.Areas.SGR.WSRecepciones.ZMM_ES_SALIDA_RECEP_MAT_SERV regs in wsr.T_SALIDA)
                    {
                        // Counts the returned rows for the table's record totals.
                        count++;
                        // Each row becomes eight strings in table column order: NUDOC fills
                        // positions 0 and 2, and EBELN fills positions 5 and 7.
                        List<string> item = new List<string>();
                        item.Add(regs.NUDOC);
                        item.Add(regs.TIDOC);
                        item.Add(regs.NUDOC);
                        item.Add(regs.LGORT);
                        // The amount is formatted as in Details: en-US currency with two decimals.
                        item.Add(Decimal.Parse(regs.KWERT).ToString("C", System.Globalization.CultureInfo.CreateSpecificCulture("en-US")));
                        item.Add(regs.EBELN);
                        item.Add(regs.CPUDT);
                        item.Add(regs.EBELN);
                        result.data.Add(item.ToArray());
                    }
                    wss.Dispose();
                }
                // Both totals equal the number of rows returned, and draw is fixed at 0, so all
                // rows come back in one response without server-side paging.
                result.recordsFiltered = count;
                result.recordsTotal = count;
                result.draw = 0;
            }
            catch (Exception ex)
            {
                Log.WriteLog(EventType.Error, "OC LoadOCList", ex, User.Identity.GetUserId());
            }
            // AllowGet lets the table fetch this JSON with a GET request.
            return Json(result, JsonRequestBehavior.AllowGet);
        }

        /// <summary>
        /// Función que exporta el resultado de la consulta a usuario en un archivo formato Excel.
        /// </summary>
        /// <returns> Retorna un valor en FileResult.</returns>
        public ActionResult ExportExcel(string OrdenCompra, string OrgComp, string FechaDesde, string FechaHasta, string Proveedor)
        {
            try
            {
                // The supplier id is resolved to its Rut exactly as in FindTicket_tbl_ajax.
                SCD.Core core = new SCD.Core();
                Dictionary<String, object> filters = new Dictionary<string, object>();
                filters.Add("scdvar_IdEntity", Proveedor);
                var items = core.ReadEntityValues("Supplier", filters);
                Result = core.Result;
                if (Result.HasError)
                {
                    //Escribe el error en el log.
                    Log.WriteLog(EventType.Error, "Supplier LoadSupplierList", Result.Exception, User.Identity.GetUserId());
                    //Asigna a la lista el mensaje del error para ser desplegado a la vista.
                    TempData["ResultErrorMessage"] = "Un error se produjo al cargar el listado de Proveedores.";
                }
                if (items != null && items.Rows.Count > 0)
                {
                    Proveedor = items.Rows[0]["Rut"].ToString();
                }
                // Unlinked suppliers become "0", which skips the export and reaches the final
                // return null.
                if (!new CustomAuthorizeUserAttribute().CustomIsSupplierOfUser(User.Identity.GetUserId(), Proveedor))
                    Proveedor = "0";
                if (Proveedor != "0")
                {

                    // Builds the workbook with SpreadsheetLight; the document properties set here
                    // are metadata only.
                    SLDocument sl = new SLDocument();
                    sl.DocumentProperties.Creator = "SGR Terminal Costa Azul";
                    sl.DocumentProperties.ContentStatus = "Private";
                    sl.DocumentProperties.Title = "Terminal Costa Azul - Recepciones";
                    sl.DocumentProperties.Description = "Listado de resultados - Recepciones";

                    // The default first sheet is renamed instead of adding a new one.
                    sl.RenameWorksheet(SLDocument.DefaultFirstSheetName, "Recepciones");
                    SLStyle styleBold = sl.CreateStyle();
                    styleBold.Font.Bold = true;
                    // SpreadsheetLight rows and columns start at 1, and row 1 is kept for the
                    // header.
                    int worksheetRow = 1;
                    int worksheetColum = 1;

                    ZMM_WS_RECEPCION_MAT_SERV zw = new ZMM_WS_RECEPCION_MAT_SERV();
                    ZWS_RECEPCION_MAT_SERV wss = new ZWS_RECEPCION_MAT_SERV();
                    wss.Url = System.Configuration.ConfigurationManager.AppSettings["urlWSRecepcion"];
                    wss.Timeout = 60000;
                    // The request matches the AJAX action's, except that the dates are passed
                    // exactly as received, with no defaults applied.
                    zw.T_SALIDA = new ZMM_ES_SALIDA_RECEP_MAT_SERV[0];
                    zw.I_AEDAT = FechaDesde;
                    zw.I_BEDAT = FechaHasta;
                    zw.I_EBELN = OrdenCompra;
                    if (Session["empresa_seleccionada"].ToString() == "256A7808-7B0B-4B1B-B3AF-718ED3A59C81")
                        zw.I_EKORG = "CL02";
                    else
                    {
                        zw.I_EKORG = "CL03";
                    }
                    zw.I_LIFNR = Proveedor;
                    string user = System.Configuration.ConfigurationManager.AppSettings["UserWSOc"];
                    string pwd = System.Configuration.ConfigurationManager.AppSettings["PwdWSOc"];
                    wss.Credentials = new NetworkCredential(user, pwd);
                    ZMM_WS_RECEPCION_MAT_SERVResponse wsr = wss.ZMM_WS_RECEPCION_MAT_SERV(zw);
                    // Eight string columns in display order; row.ItemArray follows this order
                    // below, so it must match the header cells written to row 1.
                    DataTable data = new DataTable();
                    DataColumn colTipoDoc = new DataColumn("TipoDoc", typeof(string));
                    data.Columns.Add(colTipoDoc);
                    DataColumn colNumDoc = new DataColumn("NumDoc", typeof(string));
                    data.Columns.Add(colNumDoc);
                    DataColumn colRutProveedor = new DataColumn("RutProveedor", typeof(string));
                    data.Columns.Add(colRutProveedor);
                    DataColumn colNombreProveedor = new DataColumn("NombreProveedor", typeof(string));
                    data.Columns.Add(colNombreProveedor);
                    DataColumn colBodegaRecepcion = new DataColumn("BodegaRecepcion", typeof(string));
                    data.Columns.Add(colBodegaRecepcion);
                    DataColumn colMontoRecepcionado = new DataColumn("MontoRecepcionado", typeof(string));
                    data.Columns.Add(colMontoRecepcionado);
                    DataColumn colNumOC = new DataColumn("NumOC", typeof(string));
                    data.Columns.Add(colNumOC);
                    DataColumn colFechaRecepcion = new DataColumn("FechaRecepcion", typeof(string));
                    data.Columns.Add(colFechaRecepcion);
                    foreach (MIROLIX.SGR.Web.WebSite.Areas.SGR.WSRecepciones.ZMM_ES_SALIDA_RECEP_MAT_SERV regs in wsr.T_SALIDA)
                    {
                        DataRow dri = data.NewRow();
                        dri["TipoDoc"] = regs.TIDOC;
                        dri["NumDoc"] = regs.NUDOC;
                        dri["RutProveedor"] = regs.LIFNR;
                        dri["NombreProveedor"] = regs.NAME1;
                        dri["BodegaRecepcion"] = regs.LGORT;
                        // The export keeps KWERT as raw text, without the currency formatting used
                        // in the JSON and Details.
                        dri["MontoRecepcionado"] = regs.KWERT;
                        dri["NumOC"] = regs.EBELN;
                        dri["FechaRecepcion"] = regs.CPUDT;
                        data.Rows.Add(dri);
                    }
                    wss.Dispose();
                    // Bold header row, one cell per DataTable column in the same order.
                    sl.SetCellValue(1, 1, "Tipo documento");
                    sl.SetCellStyle(1, 1, styleBold);
                    sl.SetCellValue(1, 2, "Número documento");
                    sl.SetCellStyle(1, 2, styleBold);
                    sl.SetCellValue(1, 3, "RUT proveedor");
                    sl.SetCellStyle(1, 3, styleBold);
                    sl.SetCellValue(1, 4, "Nombre proveedor");
                    sl.SetCellStyle(1, 4, styleBold);
                    sl.SetCellValue(1, 5, "Bodega recepción");
                    sl.SetCellStyle(1, 5, styleBold);
                    sl.SetCellValue(1, 6, "Monto recepcionado");
                    sl.SetCellStyle(1, 6, styleBold);
                    sl.SetCellValue(1, 7, "Número OC");
                    sl.SetCellStyle(1, 7, styleBold);
                    sl.SetCellValue(1, 8, "Fecha recepción");
                    sl.SetCellStyle(1, 8, styleBold);

                    // Data starts on row 2, and the column counter resets to 1 for every row.
                    worksheetRow++;
                    worksheetColum = 1;
                    foreach (DataRow row in data.Rows)
                    { // Iterate to see data
                        foreach (var item in row.ItemArray)
                        {

                            // Every value is written as text, so amounts and dates are not stored
                            // as numeric cells.
                            sl.SetCellValue(worksheetRow, worksheetColum, item.ToString());
                            worksheetColum++;
                        }
                        worksheetColum = 1;
                        worksheetRow++;
                    }

                    // Autofits the column range from 0 to the column count, 8 here.
                    sl.AutoFitColumn(0, data.Columns.Count);
  

                    // The workbook is saved into memory, and its bytes become the file response.
                    var ms = new System.IO.MemoryStream();
                    sl.SaveAs(ms);
                    string contentType = "application/vnd.openxmlformats-officedocument.spreadsheetml.sheet";
                    // A new GUID in the file name makes every download name unique.
                    string fileName = "Recepciones_" + Guid.NewGuid().ToString() +  ".xlsx";


                    // The inline disposition lets the browser decide whether to display or save
                    // the workbook.
                    Response.AppendHeader("Content-Disposition", "inline; filename=" + fileName);
                    return File(ms.ToArray(), contentType);

                }
            }
            catch (Exception ex)
            {
                // On any failure the error is logged, a message goes into TempData, and the user
                // is redirected to Index, where it can be shown.
                Log.WriteLog(EventType.Error, "OC LoadOCList", ex, User.Identity.GetUserId());
                TempData["ResultErrorMessage"] = "Un error se produjo al descargar el Excel";
                return RedirectToAction("Index");
            }
            // Reached only when the supplier check fails; MVC renders an empty response for a null
            // result.
            return null;
        }
    }
}
