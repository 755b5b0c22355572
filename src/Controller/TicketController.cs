/*
 * Handles tickets raised against suppliers: a filtered, paged ticket list; a form that creates or
 * edits a ticket with its linked documents and attachments; a question-and-answer timeline; status
 * changes; and an Excel export. The list filters go into Session through FindTicket_tbl_ajax, and
 * Index reads them back the next time the page loads. CreateQuery (GET) and Edit reset a per-user
 * attachment list in Session. Upload, GetAttachments, DeleteAttachment and DownloadFileByName then
 * work on that list until the POST CreateQuery passes it to the ticket business layer.
 * Supplier-scoped reads and writes are checked with CustomIsSupplierOfUser, and notification mails
 * are filled from HTML templates and sent on background threads.
 */
using Microsoft.AspNet.Identity;
using MIROLIX.Core.Business;
using MIROLIX.Flux;
using MIROLIX.NTF.Mailing;
using MIROLIX.SCD;
using MIROLIX.SGR.Business;
using MIROLIX.SGR.Entities;
using MIROLIX.SGR.Web.WebSite.Areas.SGR.Authorize;
using MIROLIX.SGR.Web.WebSite.Areas.SGR.Comun;
using MIROLIX.SGR.Web.WebSite.Areas.SGR.Models;
using SpreadsheetLight;
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Data;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Web;
using System.Web.Mvc;
using TicketBusiness = MIROLIX.SGR.Business.Ticket;

namespace MIROLIX.SGR.Web.WebSite.Areas.SGR.Controller
{
    #region TicketController
    /// <summary>
    /// Controller of Ticket
    /// </summary>
    [CustomAuthorizeUser]
    public class TicketController : MIROLIX.Core.Web.Base.Controller
    {
        /// <summary>
        /// Supplier id for a user without the select-all role; loadSupplier fills it. It is an
        /// instance field, and a new controller is built for each request, so it only holds a value
        /// within a request and only after loadSupplier has run. If it is read earlier, it is still
        /// the empty string.
        /// </summary>
        public string provsesion = "";
        #region Index
        /// <summary>
        /// action index
        /// </summary>
        /// <returns></returns>
        [CustomAuthorizeUser(Roles = "sgr_ticket_index")]
        public ActionResult Index()
        {
            loadDocumentType();
            loadSupplier();
            loadStatus();
            LoadUsers();
            loadTicketPriority();
            // Session keys are "Ticket_" + user id + a suffix, so each signed-in user keeps their
            // own filter set. These keys must match the ones written in FindTicket_tbl_ajax.
            ViewBag.FiltroContiene = Session["Ticket_" + User.Identity.GetUserId() + "_contiene"];
            ViewBag.FiltroNumTicket = Session["Ticket_" + User.Identity.GetUserId() + "_numTicket"];
            // "0" is the placeholder value of the dropdowns built by
            // FunctionComun.LoadSelectListItem. A missing, empty or "null" session value falls
            // back to it, so the list shows "- Seleccione -".
            string Proveedor = "0";
            // The literal "null" is rejected too, because the filter value may have been stored as
            // that text.
            if (Session["Ticket_" + User.Identity.GetUserId() + "_proveedor"] != null
                && Session["Ticket_" + User.Identity.GetUserId() + "_proveedor"].ToString() != string.Empty
                && Session["Ticket_" + User.Identity.GetUserId() + "_proveedor"].ToString() != "null")
                Proveedor = Session["Ticket_" + User.Identity.GetUserId() + "_proveedor"].ToString();

            ViewBag.FiltroProveedor = Proveedor;

            string TipoDoc = "0";
            if (Session["Ticket_" + User.Identity.GetUserId() + "_tipoDoc"] != null
                && Session["Ticket_" + User.Identity.GetUserId() + "_tipoDoc"].ToString() != string.Empty
                && Session["Ticket_" + User.Identity.GetUserId() + "_tipoDoc"].ToString() != "null")
                TipoDoc = Session["Ticket_" + User.Identity.GetUserId() + "_tipoDoc"].ToString();
            ViewBag.FiltroTipoDoc = TipoDoc;

            string Estado = "0";
            if (Session["Ticket_" + User.Identity.GetUserId() + "_estado"] != null
                && Session["Ticket_" + User.Identity.GetUserId() + "_estado"].ToString() != string.Empty
                && Session["Ticket_" + User.Identity.GetUserId() + "_estado"].ToString() != "null")
                Estado = Session["Ticket_" + User.Identity.GetUserId() + "_estado"].ToString();

            ViewBag.FiltroEstado = Estado;

            string Responsable = "0";
            if (Session["Ticket_" + User.Identity.GetUserId() + "_responsable"] != null
                && Session["Ticket_" + User.Identity.GetUserId() + "_responsable"].ToString() != string.Empty
                && Session["Ticket_" + User.Identity.GetUserId() + "_responsable"].ToString() != "null")
                Responsable = Session["Ticket_" + User.Identity.GetUserId() + "_responsable"].ToString();

            ViewBag.FiltroResponsable = Responsable;

            string Prioridad = "0";
            if (Session["Ticket_" + User.Identity.GetUserId() + "_prioridad"] != null
                && Session["Ticket_" + User.Identity.GetUserId() + "_prioridad"].ToString() != string.Empty
                && Session["Ticket_" + User.Identity.GetUserId() + "_prioridad"].ToString() != "null")
                Prioridad = Session["Ticket_" + User.Identity.GetUserId() + "_prioridad"].ToString();

            ViewBag.FiltroPrioridad = Prioridad;

            // The default "from" date is one month before today. For example, on 15/03 the form
            // starts at 15/02.
            DateTime DesdeData = DateTime.Now;
            DesdeData = DesdeData.AddMonths(-1);

            string DesdeData2 = DesdeData.ToString("dd/MM/yyyy");
            // FindTicket_tbl_ajax stores a DateTime, so a stored empty date comes back as
            // DateTime.MinValue, not as empty. In that case the restored value replaces the
            // one-month default.
            if (Session["Ticket_" + User.Identity.GetUserId() + "_fechaDesde"] != null
                && Session["Ticket_" + User.Identity.GetUserId() + "_fechaDesde"].ToString() != string.Empty
                && Session["Ticket_" + User.Identity.GetUserId() + "_fechaDesde"] != "Invalid date")
                DesdeData2 = Session["Ticket_" + User.Identity.GetUserId() + "_fechaDesde"].ToString();

            // The value is parsed and formatted again so that the view always gets dd/MM/yyyy,
            // whichever source was used.
            ViewBag.FiltroFechaDesde = Convert.ToDateTime(DesdeData2).ToString("dd/MM/yyyy");

            // The default "to" date is tomorrow, so tickets created today fall inside the range.
            // For example, on 15/03 it is 16/03.
            DateTime HastaData = DateTime.Now;
            HastaData = HastaData.AddDays(1);

            string HastaData2 = HastaData.ToString("dd/MM/yyyy");
            if (Session["Ticket_" + User.Identity.GetUserId() + "_fechaHasta"] != null
                && Session["Ticket_" + User.Identity.GetUserId() + "_fechaHasta"].ToString() != string.Empty
                && Session["Ticket_" + User.Identity.GetUserId() + "_fechaHasta"].ToString() != "Invalid date")
                HastaData2 = Session["Ticket_" + User.Identity.GetUserId() + "_fechaHasta"].ToString();

            

            // This is the same normalisation as for the "from" date. An unparsable string here
            // throws instead of falling back.
            ViewBag.FiltroFechaHasta = Convert.ToDateTime(HastaData2).ToString("dd/MM/yyyy");

            // The model only carries the supplier id. All other filters reach the view through
            // ViewBag.
            TicketSearchModels filter = new TicketSearchModels();

            // If the user has the select-all role, loadSupplier never sets provsesion, so this
            // stays empty.
            filter.SupplierRut = provsesion;

            // The Index view receives the filter model built above.
            return View(filter);
        }
        #endregion

        #region Create
        /// <summary>
        /// This action renders the "Save" view with an empty model and the supplier list. Only the
        /// document value is passed to the view, through ViewBag.
        /// </summary>
        [CustomAuthorizeUser(Roles = "sgr_ticket_create")]
        public ActionResult Create(string document, string rutSupplier, int idDocuementType)
        {            

            // Title and description are fixed texts for the page header.
            ViewBag.Title = "Crear Ticket";
            ViewBag.Description = "Crear Ticket";
            ViewBag.document = document;

            TicketModels model = new TicketModels();
            // Fills ViewBag.SupplierList, which the Save view needs for its supplier dropdown.
            loadSupplier();

            // The view name is given explicitly, so this action does not look for a view named
            // Create.
            return View("Save", model);
        }
        #endregion

        #region CreateQuery
        /// <summary>
        /// The GET form for a new ticket. It can be pre-filled with documents chosen elsewhere and
        /// passed in the query as document, rutSupplier, idDocumentType and details.
        /// </summary>
        [CustomAuthorizeUser(Roles = "sgr_ticket_create")]
        public ActionResult CreateQuery()
        {
            // Starts a fresh, empty attachment list for this user. Upload, GetAttachments and the
            // other attachment actions cast this session entry and expect it to exist, so this
            // line or Edit must run first.
            Session["ListAttachment" + User.Identity.GetUserId()] = new List<PritadorAttachment>();
            // New tickets are always editable. Edit sets this to false once the status is past 1.
            ViewBag.PermissionEdit = true;
            string document = string.Empty;
            // Request.Params merges query string, form, cookies and server variables, so each
            // value may come from any of them.
            if (Request.Params["document"] != null)
                document = Request.Params["document"];

            string rutSupplier = string.Empty;
            if (Request.Params["rutSupplier"] != null)
                rutSupplier = Request.Params["rutSupplier"];

            // Convert.ToInt32 throws on a non-numeric idDocumentType, and no handler here catches
            // it.
            int idDocumentType = 0;
            if (Request.Params["idDocumentType"] != null)
                idDocumentType = Convert.ToInt32(Request.Params["idDocumentType"]);

            string details = string.Empty;
            if (Request.Params["details"] != null)
                details = Request.Params["details"];



            // listdocument is static, so this assignment replaces one list shared by every request
            // and user.
            listdocument = new List<PritadorDocumentTicket>();




            ViewBag.Title = "Crear Ticket";
            ViewBag.Description = "Crear Ticket";
            ViewBag.document = "";

            TicketModels model = new TicketModels();
            loadSupplier();
            // An IdTicket of 0 is how the POST action tells a new ticket from an existing one.
            model.IdTicket = 0;

            // Pre-filling only happens when all four query values are present. If any is missing,
            // the form starts without a supplier or documents.
            if (document != string.Empty && rutSupplier != string.Empty && idDocumentType != 0 && details != string.Empty)
            {
                model.SupplierRut = rutSupplier;
                model.IdDocumentType = idDocumentType;
                List<PritadorDocumentTicket> listDocumentSelected = new List<PritadorDocumentTicket>();

                // Rows in details are separated by ';' and fields inside a row by '|'. This is the
                // reverse of the form format read in the POST action.
                string[] detailRows = details.Split(new char[] { ';', ';' });
                foreach (string detail in detailRows)
                {
                    // An empty row, for example after a trailing ';', is skipped. Each remaining
                    // row must have at least 16 '|' fields, or the indexing below throws.
                    if (detail != string.Empty)
                    {
                        PritadorDocumentTicket documentTicket = new PritadorDocumentTicket();
                        documentTicket.IdTicket = 0;
                        documentTicket.IdDocumentType = idDocumentType;
                        // Field 0 is the document number. TryParse leaves 0 when it is not
                        // numeric, so a bad number does not stop the page.
                        string Number = detail.Split('|')[0];
                        long x = 0;
                        long.TryParse(Number, out x);
                        documentTicket.Number = x;
                        // Field 1 is the invoicing type. Field 2 is skipped, and Description is
                        // always blank for rows that arrive this way.
                        documentTicket.InvoicingType = detail.Split('|')[1];
                        documentTicket.Description = "";
                        documentTicket.NDocument = detail.Split('|')[3];
                        // An empty date field becomes null. Any other text must parse as a date
                        // under the server culture, or Convert.ToDateTime throws.
                        documentTicket.FechaOC = (detail.Split('|')[4] == "" ? (DateTime?)null : Convert.ToDateTime(detail.Split('|')[4]));
                        documentTicket.FechaEntrega = (detail.Split('|')[5] == "" ? (DateTime?)null : Convert.ToDateTime(detail.Split('|')[5]));
                        documentTicket.MontoOC = detail.Split('|')[6];
                        documentTicket.MontoRecepcionado = detail.Split('|')[7];
                        documentTicket.FechaRecepcion = (detail.Split('|')[8] == "" ? (DateTime?)null : Convert.ToDateTime(detail.Split('|')[8]));
                        documentTicket.FechaEmision = (detail.Split('|')[9] == "" ? (DateTime?)null : Convert.ToDateTime(detail.Split('|')[9]));
                        documentTicket.FechaVencimiento = (detail.Split('|')[10] == "" ? (DateTime?)null : Convert.ToDateTime(detail.Split('|')[10]));
                        documentTicket.MontoAfecto = detail.Split('|')[11];
                        documentTicket.MontoExento = detail.Split('|')[12];
                        documentTicket.IVA = detail.Split('|')[13];
                        documentTicket.OtrosImpuestos = detail.Split('|')[14];
                        documentTicket.MontoTotal = detail.Split('|')[15];

                        listDocumentSelected.Add(documentTicket);
                    }




                }

                // The view reads the pre-selected rows from here. The IdTicket on each row is 0
                // until the POST saves the ticket.
                ViewBag.ListDocumentSelected = listDocumentSelected;


            }

            // The document type and priority lists are filled here because both the pre-filled and
            // the plain paths need them.
            loadDocumentType();
            loadTicketPriority();
            ViewBag.IdTicket = model.IdTicket;
            return View(model);
        }
        #endregion

        #region Edit
        /// <summary>
        /// Opens an existing ticket in the CreateQuery view. The view is filled from the ticket
        /// row, its document rows and its stored attachments.
        /// </summary>
        public ActionResult Edit(long idTicket)
        {
            // A ticket that does not exist, or whose supplier this user may not see, sends the
            // user back to the list without an error message.
            if (!IsTicketOfUser(idTicket))
                return RedirectToRoute(new { action = "index", controller = "Ticket", area = "SGR" });
            Session["ListAttachment" + User.Identity.GetUserId()] = new List<PritadorAttachment>();
            listdocument = new List<PritadorDocumentTicket>();
            ViewBag.Title = "Ticket";
            ViewBag.Description = "Ticket";
            ViewBag.document = "";

            TicketModels model = new TicketModels();
            TicketBusiness bTicket = new TicketBusiness(false);
            loadSupplier();
            loadDocumentType();
            loadTicketPriority();
            // SelectOne returns a table. Only its first row is used.
            DataTable dtTicket = bTicket.SelectOne(idTicket);
            // If no row comes back, the model keeps default values, including Status 0, which
            // leaves the form editable.
            if (dtTicket != null && dtTicket.Rows.Count > 0)
            {
                DataRow drTicket = dtTicket.Rows[0];
                model.IdTicket = idTicket;
                model.SupplierRut = drTicket["IdSupplier"].ToString();
                // The values go through ToString and then Convert.ToInt32, so a DBNull becomes ""
                // and throws.
                model.IdPriority = Convert.ToInt32(drTicket["IdPriority"].ToString());
                model.Status = Convert.ToInt32(drTicket["IdStatus"].ToString());
                model.Body = drTicket["Description"].ToString();
            }
            // A status above 1 locks the form. For status 1 or lower nothing is set here, so the
            // view gets no PermissionEdit value from this action.
            if (model.Status > 1)
            {
                ViewBag.PermissionEdit = false;
            }
            // The document rows linked to the ticket are mapped into the same
            // PritadorDocumentTicket shape that CreateQuery builds from the query string.
            DocumentTicket bDocumentTicket = new DocumentTicket(false);
            DataTable dtDocumentTicket = bDocumentTicket.SelectByTicket(idTicket);
            List<PritadorDocumentTicket> listDocumentSelected = new List<PritadorDocumentTicket>();
            foreach (DataRow item in dtDocumentTicket.Rows)
            {
                PritadorDocumentTicket document = new PritadorDocumentTicket();
                document.IdTicket = idTicket;
                document.IdDocumentType = Convert.ToInt32(item["IdDocumentType"]);
                document.Number = Convert.ToInt64(item["Number"].ToString());

                document.InvoicingType = item["InvoicingType"].ToString();
                document.Description = item["Description"].ToString();
                document.NDocument = item["NDocument"].ToString();

                // A DBNull cell turns into "" with ToString, so empty dates map to null. Any other
                // value goes to Convert.ToDateTime.
                if (item["FechaOC"] != null && item["FechaOC"].ToString() == "")
                {
                    document.FechaOC = null;
                }
                else
                {
                    document.FechaOC = Convert.ToDateTime(item["FechaOC"]);
                }

                if (item["FechaEntrega"] != null && item["FechaEntrega"].ToString() == "")
                {
                    document.FechaEntrega = null;
                }
                else
                {
                    document.FechaEntrega = Convert.ToDateTime(item["FechaEntrega"]);
                }
                // Amounts are kept as strings, just as they were read, with no numeric conversion.
                document.MontoOC = item["MontoOC"].ToString();
                document.MontoRecepcionado = item["MontoRecepcionado"].ToString();

                if (item["FechaRecepcion"] != null && item["FechaRecepcion"].ToString() == "")
                {
                    document.FechaRecepcion = null;
                }
                else
                {
                    document.FechaRecepcion = Convert.ToDateTime(item["FechaRecepcion"]);
                }

                if (item["FechaEmision"] != null && item["FechaEmision"].ToString() == "")
                {
                    document.FechaEmision = null;
                }
                else
                {
                    document.FechaEmision = Convert.ToDateTime(item["FechaEmision"]);
                }

                if (item["FechaVencimiento"] != null && item["FechaVencimiento"].ToString() == "")
                {
                    document.FechaVencimiento = null;
                }
                else
                {
                    document.FechaVencimiento = Convert.ToDateTime(item["FechaVencimiento"]);
                }

                document.MontoAfecto = item["MontoAfecto"].ToString();
                document.MontoExento = item["MontoExento"].ToString();
                document.IVA = item["IVA"].ToString();
                document.OtrosImpuestos = item["OtrosImpuestos"].ToString();
                document.MontoTotal = item["MontoTotal"].ToString();
                

                listDocumentSelected.Add(document);
            }
            // The view shows these rows the same way it shows rows pre-filled by CreateQuery.
            this.ViewBag.ListDocumentSelected = listDocumentSelected;
            // Attachments are read with this controller's transaction setting, while the ticket
            // itself was read with false.
            MIROLIX.SGR.Business.Attachment bAttachment = new MIROLIX.SGR.Business.Attachment(this.TransactionScopeEnabled);
            DataTable dtAttachment = bAttachment.SelectByIdTicket(model.IdTicket);
            List<PritadorAttachment> pritadorAttachmentList = new List<PritadorAttachment>();
            this.Result = bAttachment.Result;
            // On a load error the default view for Edit is returned, not CreateQuery. The session
            // attachment list then stays empty.
            if (this.Result.HasError)
            {
                this.Log.WriteLog(EventType.Error, "Ticket LaodAttachment", this.Result.Exception, User.Identity.GetUserId());
                this.TempData["ResultErrorMessage"] = "Un error se produjo al cargar los adjuntos";
                // This return happens before ViewBag.IdTicket is set.
                return View(model);
            }
            else
            {
                // Each stored attachment, including its file bytes, is copied into memory so the
                // session list matches the ticket's saved files.
                foreach (DataRow item in dtAttachment.Rows)
                {
                    PritadorAttachment attachment = new PritadorAttachment();
                    attachment.ContainerName = item["ContainerName"].ToString();
                    attachment.ContentType = item["ContentType"].ToString();
                    // CreatedAt is parsed from its string form, which depends on the server
                    // culture.
                    attachment.CreatedAt = DateTime.Parse(item["CreatedAt"].ToString());
                    attachment.Description = item["Description"].ToString();
                    // This direct cast assumes FileContent holds binary data. A DBNull value would
                    // throw here.
                    attachment.FileContent = (byte[])item["FileContent"];
                    attachment.FileName = item["FileName"].ToString();
                    // FileSize may be empty, so the nullable type keeps null. Empty ids become 0.
                    attachment.FileSize = ((item["FileSize"].ToString() == "") ? (long?)null : long.Parse(item["FileSize"].ToString()));
                    attachment.IdAttachment = ((item["IdAttachment"].ToString() == "") ? 0 : long.Parse(item["IdAttachment"].ToString()));
                    attachment.IdTicket = ((item["IdTicket"].ToString() == "") ? 0 : long.Parse(item["IdTicket"].ToString()));
                    attachment.URLBlod = item["URLBlod"].ToString();
                    attachment.UserUpload = item["UserUpload"].ToString();
                    pritadorAttachmentList.Add(attachment);
                }
                // From here on, the attachment actions work on the ticket's existing files plus
                // any new uploads.
                Session["ListAttachment" + User.Identity.GetUserId()] = pritadorAttachmentList;
                ViewBag.IdTicket = model.IdTicket;
                // The CreateQuery view is reused, so create and edit share one form and one POST
                // action.
                return View("CreateQuery", model);
            }
        }
        #endregion

        #region
        /// <summary>
        /// Saves the form. With IdTicket 0 it inserts a ticket and mails a notice; otherwise it
        /// updates the existing ticket. Both paths end with a redirect to the list, unless
        /// validation or saving fails first.
        /// </summary>
        [HttpPost]
        [CustomAuthorizeUser(Roles = "sgr_ticket_create")]
        public ActionResult CreateQuery(TicketModels model)
        {
            // Any exception, for example a missing session entry or a bad document field, is
            // logged. The user is still redirected to the list with an error message.
            try
            {
                // This is the list built by Edit or CreateQuery (GET) and changed by Upload and
                // the delete actions.
                List<PritadorAttachment> pritadorAttachmentList = (List<PritadorAttachment>)Session["ListAttachment" + User.Identity.GetUserId()];
                ViewBag.Title = "Crear Ticket";
                ViewBag.Description = "Crear Ticket";
                ViewBag.document = "";

                // The lists are filled again because the error paths below return the view instead
                // of redirecting.
                loadSupplier();
                loadDocumentType();
                loadTicketPriority();
                TicketBusiness bTicket = new TicketBusiness(false);
                PritadorTicket ticket = new PritadorTicket();
                ticket.IdPriority = model.IdPriority;
                ticket.IdSupplier = model.SupplierRut;
                ticket.IdUser = User.Identity.GetUserId();
                // The description is read from the raw request, not from model.Body. model.Body is
                // passed separately to InsertOne and UpdateOne.
                ticket.Description = Request.Params["Body"].ToString();
                // The selected company comes from Session. If that entry is missing, ToString
                // throws and the catch block runs.
                ticket.IdCompany = Session["empresa_seleccionada"].ToString();
                // DocumentDataArray holds the document rows from the form. Rows are separated by
                // '|' and fields by ';'.
                string documentData = Request["DocumentDataArray"];

                

                // A trailing '|' gives a final empty element. For example, "123;F;...;2|" splits
                // into one row and "".
                string[] documentRows = documentData.Split('|');

                List<PritadorDocumentTicket> listDocumentSelected = new List<PritadorDocumentTicket>();

                foreach (string documentRow in documentRows)
                {
                    PritadorDocumentTicket documentTicket = new PritadorDocumentTicket();

                    // Each row needs 17 ';' fields: 0 to 15 in the same order as in CreateQuery
                    // (GET), and 16 for the document type.
                    string[] values = documentRow.Split(';');
                    // The first empty row ends the loop, so any rows after an empty one are
                    // ignored.
                    if (documentRow == "") break;
                    // For a new ticket this is still 0 at this point. The business layer gets the
                    // ticket and its documents together.
                    documentTicket.IdTicket = ticket.IdTicket;
                    // Field 16 is the document type, so one ticket can hold documents of different
                    // types.
                    documentTicket.IdDocumentType = Convert.ToInt32(values[16]);
                    documentTicket.Number = Convert.ToInt64(values[0]);
                    documentTicket.InvoicingType = values[1];
                    documentTicket.Description = values[2];
                    documentTicket.NDocument = values[3];
                    documentTicket.FechaOC = (values[4] == "" ? (DateTime?)null : Convert.ToDateTime(values[4]));
                    documentTicket.FechaEntrega = (values[5] == "" ? (DateTime?)null : Convert.ToDateTime(values[5]));
                    documentTicket.MontoOC = values[6];
                    documentTicket.MontoRecepcionado = values[7];
                    documentTicket.FechaRecepcion = (values[8] == "" ? (DateTime?)null : Convert.ToDateTime(values[8]));
                    documentTicket.FechaEmision = (values[9] == "" ? (DateTime?)null : Convert.ToDateTime(values[9]));
                    documentTicket.FechaVencimiento = (values[10] == "" ? (DateTime?)null : Convert.ToDateTime(values[10]));
                    documentTicket.MontoAfecto = values[11];
                    documentTicket.MontoExento = values[12];
                    documentTicket.IVA = values[13];
                    documentTicket.OtrosImpuestos = values[14];
                    documentTicket.MontoTotal = values[15];
                    listDocumentSelected.Add(documentTicket);
                }

                this.ViewBag.ListDocumentSelected = listDocumentSelected;

                // The user must be linked to the chosen supplier. When editing, the stored ticket
                // must also belong to one of the user's suppliers, so a posted IdTicket cannot
                // point at someone else's ticket.
                if (!new CustomAuthorizeUserAttribute().CustomIsSupplierOfUser(User.Identity.GetUserId(), model.SupplierRut) || (model.IdTicket != 0 && !IsTicketOfUser(model.IdTicket)))
                {
                    this.TempData["ResultErrorMessage"] = "Un error se produjo al guardar";
                    return View(model);
                }

                // An IdTicket of 0 marks a new ticket, as set by CreateQuery (GET).
                if (model.IdTicket == 0)
                {
                    // New tickets always start with status 2.
                    ticket.IdStatus = 2;
                    // InsertOne returns the new ticket id. The mail below uses it for the
                    // {@IdTicket} placeholder.
                    ticket.IdTicket = bTicket.InsertOne(ticket, listDocumentSelected, model.Body, pritadorAttachmentList);
                    this.Result = bTicket.Result;
                    if (this.Result.HasError)
                    {
                        this.Log.WriteLog(EventType.Error, "Ticket SaveQuestion", this.Result.Exception, User.Identity.GetUserId());
                        this.TempData["ResultErrorMessage"] = "Un error se produjo al guardar";
                        return View(model);
                    }
                    else
                    {
                        //Envío de Email


                        string hostServer = ConfigurationManager.AppSettings["EmailHost"];
                        // SMTP settings come from appSettings. A missing or malformed number here
                        // throws, which the outer catch handles after the ticket is already saved.
                        int portServer = int.Parse(ConfigurationManager.AppSettings["EmailPortServer"]);
                        bool enableSSL = bool.Parse(ConfigurationManager.AppSettings["EmailEnableSSL"]);
                        int timeOut = int.Parse(ConfigurationManager.AppSettings["EmailTimeOut"]);
                        string userServer = ConfigurationManager.AppSettings["EmailUserServer"];
                        string passServer = ConfigurationManager.AppSettings["EmailPassServer"];
                        string emailName = ConfigurationManager.AppSettings["EmailEmailName"];
                        string body = ConfigurationManager.AppSettings["TemplateNewTicket"];
                        string pathTemplate = ConfigurationManager.AppSettings["PathTemplates"];
                        string gpoAprob = ConfigurationManager.AppSettings["GrupoAprobado"];
                        string emailAdmin = ConfigurationManager.AppSettings["EmailAdmin"];
                        string emailCO = ConfigurationManager.AppSettings["EmailCO"];

                        // The supplier is read again so its details can go into the mail template.
                        MIROLIX.SCD.Core scdcore = new MIROLIX.SCD.Core();

                        Dictionary<string, object> filtersEntity = new Dictionary<string, object>();
                        filtersEntity.Add("scdvar_IdEntity", model.SupplierRut);
                        DataTable dtSupplier = scdcore.ReadEntityValues("Supplier", filtersEntity);
                        this.Result = scdcore.Result;
                        if (this.Result.HasError)
                        {
                            this.Log.WriteLog(EventType.Error, "Supplier LoadSupplierList", this.Result.Exception, User.Identity.GetUserId());
                            this.TempData["ResultErrorMessage"] = "Un error se produjo al cargar el listado de Proveedores.";
                        }

                        // The template file is found by joining the PathTemplates folder setting
                        // with the TemplateNewTicket file name.
                        body = pathTemplate + body; //paso 1 - rescatar la ruta de la platilla y ponerla en una variable la ruta
                        StreamReader str = new StreamReader(body); //paso 2 - crear un obj para que lea lo que tiene el html
                        body = str.ReadToEnd(); //paso 3 - settear la variable q contiene la ruta de la plantilla, 
                                                //con lo que leyo el obj de la plantilla
                                                //.. aqui reemplazo puntos x integers en la plantilla
                        str.Close();

                        // Each {@...} placeholder in the template is replaced in turn with
                        // supplier data, the ticket id and the creation date.
                        body = body.Replace("{@RutProveedor}", dtSupplier.Rows[0]["Rut"].ToString());
                        body = body.Replace("{@NombreProveedor}", dtSupplier.Rows[0]["SupplierName"].ToString());
                        body = body.Replace("{@Giro}", dtSupplier.Rows[0]["Giro"].ToString());
                        body = body.Replace("{@Sucursal}", dtSupplier.Rows[0]["Sucursal"].ToString());
                        body = body.Replace("{@IdTicket}", ticket.IdTicket.ToString());
                        body = body.Replace("{@Question}", HttpUtility.HtmlEncode(ticket.Description));
                        // Only the user's question text is HTML-encoded before it goes into the
                        // HTML mail.
                        body = body.Replace("{@mensajeFecha}", DateTime.Now.ToString("dd-MM-yyyy"));

                        string emailContactoDalvozo = ConfigurationManager.AppSettings["EmailContactoDalvozo"];
                        string emailContactoQUASANIX = ConfigurationManager.AppSettings["EmailContactoQUASANIX"];

                        MIROLIX.Core.Business.Company bCompany = new MIROLIX.Core.Business.Company(this.TransactionScopeEnabled);
                        // The company chosen in Session decides the company name and contact
                        // address shown in the mail.
                        MIROLIX.Core.Entities.CoreCompany company = bCompany.SelectOne(Session["empresa_seleccionada"].ToString());
                        if (company != null)
                        {
                            body = body.Replace("{@Empresa}", company.Name);

                            // The name is compared after ToUpper, so only a case-insensitive match
                            // with this fixed name selects the first contact setting. Every other
                            // company gets the second one.
                            if (company.Name.ToUpper() == "PUERTO DALVOZO")
                            {
                                body = body.Replace("{@Contacto}", emailContactoDalvozo);
                            }
                            else
                            {
                                body = body.Replace("{@Contacto}", emailContactoQUASANIX);
                            }

                        }
                        else
                        {
                            // With no company found, the mail falls back to the fixed company name
                            // and the first contact address.
                            body = body.Replace("{@Empresa}", "PUERTO DALVOZO");
                            body = body.Replace("{@Contacto}", emailContactoDalvozo);
                        }


                        //enviar correo aki    




                        new System.Threading.Thread(() =>
                        {
                            // The mail is sent on a new thread so the request does not wait for
                            // SMTP. Everything the thread uses was copied into local variables
                            // first. The try/catch matters because an unhandled exception on a
                            // plain thread ends the process, not just the request.
                            try
                            {
                                MIROLIX.NTF.Mailing.SMTPMailSender sm = new MIROLIX.NTF.Mailing.SMTPMailSender(hostServer, portServer, enableSSL, timeOut, userServer, passServer, userServer, emailName);
                                sm.SendMail(emailAdmin, "Alerta Nuevo Ticket", body, null, null, "no-reply@mailer.example", "Dalvozo", emailCO);
                            }
                            catch (Exception e)
                            {
                                this.Log.WriteLog(EventType.Error, "Ticket SendMail", e, ticket.IdUser);
                            }
                        }).Start();



                    }
                }
                else
                {
                    // When editing, the posted status is written back and the company is set again
                    // from Session.
                    ticket.IdStatus = model.Status;
                    ticket.IdTicket = model.IdTicket;
                    ticket.IdCompany = Session["empresa_seleccionada"].ToString();
                    // UpdateOne gets the full document list and the full attachment list, so the
                    // saved ticket ends up matching what the form held.
                    bTicket.UpdateOne(ticket, listDocumentSelected, model.Body, pritadorAttachmentList);
                    this.Result = bTicket.Result;
                    if (this.Result.HasError)
                    {
                        this.Log.WriteLog(EventType.Error, "Ticket SaveQuestion", this.Result.Exception, User.Identity.GetUserId());
                        this.TempData["ResultErrorMessage"] = "Un error se produjo al guardar";
                        return View(model);
                    }
                }
            }
            catch (Exception e)
            {
                // After this, the action still falls through to the redirect below, so the user
                // only sees the error through TempData on the list page.
                this.Log.WriteLog(EventType.Error, "Ticket SaveQuestion", e, User.Identity.GetUserId());
                this.TempData["ResultErrorMessage"] = "Un error se produjo al guardar";
            }
            // A redirect after a successful POST means refreshing the page does not post the form
            // again.
            return RedirectToRoute(new { action = "index", controller = "Ticket", area = "SGR" });


        }
        #endregion

        #region History
        /// <summary>
        /// action History
        /// </summary>
        /// <param name="IdTicket"></param>
        /// <returns></returns>
        public ActionResult History(long IdTicket)
        {
            // Builds the ticket's tracking history as one HTML string. The History view prints it
            // from ViewBag.Texto.
            if (!IsTicketOfUser(IdTicket))
                return RedirectToRoute(new { action = "index", controller = "Ticket", area = "SGR" });
            // The tracking rows are used in the order they come back from SelectByTicket.
            Tracking bTracking = new Tracking(this.TransactionScopeEnabled);
            DataTable dt = bTracking.SelectByTicket(IdTicket);
            // The start value is a date that no row is expected to match, so the first row always
            // opens a day marker.
            DateTime datetime = new DateTime(1900, 1, 1);
            string sHtml = string.Empty;
            // With no tracking rows the string stays empty, so the view also gets no buttons and
            // no hidden IdTicket field.
            if (dt != null && dt.Rows.Count > 0)
            {
                sHtml = "<a href = \"javascript: void(0);\" class=\"CreatePregResp btn btn-success\"><span>Preguntar / Responder</span></a>&nbsp;&nbsp;";
                sHtml += "<a href=\"../../Ticket\" class=\"btn btn-danger\"><span>volver</span></a>";
                sHtml += "<br >";
                // The hidden IdTicket field lets the page script post a question for this ticket
                // to SaveQuestion.
                sHtml += "<input type=\"hidden\" id=\"IdTicket\" Name =\"IdTicket\" Value=\"" + IdTicket + "\">";
                sHtml += "<ul class=\"timeline\">";
                int count = 0;
                foreach (DataRow dr in dt.Rows)
                {
                    count++;
                    // CreatedAt is cut back to midnight of its day. A new day marker is written
                    // only when this differs from the previous row, so several entries on one day
                    // share one marker.
                    if (datetime != Convert.ToDateTime(DateTime.Parse(dr["CreatedAt"].ToString()).ToShortDateString() + " 00:00:00"))
                    {
                        datetime = Convert.ToDateTime(DateTime.Parse(dr["CreatedAt"].ToString()).ToShortDateString() + " 00:00:00");
                        // Today's entries get "Hoy" and yesterday's get "Ayer". Older days show
                        // the day number and the month from FunctionComun.Mes, which is given a
                        // zero-based month, so March is 2.
                        if (Convert.ToDateTime(DateTime.Parse(dr["CreatedAt"].ToString()).ToShortDateString()) == Convert.ToDateTime(DateTime.Now.ToShortDateString()))
                            sHtml += "<li class=\"timeline-node\"><a class=\"btn btn-palegreen\">Hoy</a></li>";
                        else
                        if (Convert.ToDateTime(DateTime.Parse(dr["CreatedAt"].ToString()).ToShortDateString()) == Convert.ToDateTime(DateTime.Now.AddDays(-1).ToShortDateString()))
                            sHtml += "<li class=\"timeline-node\"><a class=\"btn btn-yellow\">Ayer</a></li>";
                        else
                            sHtml += "<li class=\"timeline-node\"><a class=\"btn btn-info\">" + String.Format("{0} {1}", datetime.Day, FunctionComun.Mes(datetime.Month - 1)) + "</a></li>";
                    }

                    // Odd-numbered entries go on the normal side and even-numbered ones on the
                    // inverted side. For example, entries 1 and 3 are left and entry 2 is
                    // inverted.
                    if (count % 2 > 0)
                        sHtml += " <li> ";
                    else
                        sHtml += "<li class=\"timeline-inverted\">";

                    sHtml += "<div class=\"timeline-datetime\">";
                    sHtml += "   <span class=\"timeline-time\">" + DateTime.Parse(dr["CreatedAt"].ToString()).ToShortTimeString() + "</span>";
                    sHtml += "   <span class=\"timeline-date\">" + DateTime.Parse(dr["CreatedAt"].ToString()).ToShortDateString() + "</span>";
                    sHtml += "</div>";

                    sHtml += "<div class=\"timeline-badge blue\">";
                    // Icon and Color name CSS classes. If either column is missing, the catch uses
                    // a fixed default icon.
                    try { sHtml += "<span class=\"" + dr["Icon"].ToString() + " text-" + dr["Color"].ToString() + "\"></span>"; }
                    catch { sHtml += "<span class=\"fa fa-bed text-info\"></span>"; }
                    sHtml += "</div>";

                    sHtml += "<div class=\"timeline-panel\">";
                    sHtml += "   <div class=\"timeline-header bordered-bottom bordered-blue\">";
                    sHtml += "       <span class=\"timeline-title\">";
                    sHtml += string.Format("           {0} ", dr["StatusName"].ToString());
                    sHtml += "       </span>";
                    sHtml += "       <p class=\"timeline-datetime\">";
                    sHtml += "           <small class=\"text-muted\">";
                    sHtml += "               <i class=\"glyphicon glyphicon-time\">";
                    sHtml += "               </i>";
                    sHtml += "               <span class=\"timeline-date\">" + DateTime.Parse(dr["CreatedAt"].ToString()).ToShortDateString() + "</span>";
                    sHtml += "               -";
                    sHtml += "               <span class=\"timeline-time\">" + DateTime.Parse(dr["CreatedAt"].ToString()).ToShortTimeString() + "</span>";
                    sHtml += "           </small>";
                    sHtml += "       </p>";
                    sHtml += "   </div>";
                    sHtml += "   <div class=\"timeline-body\">";
                    // The message text is HTML-encoded before it goes into the markup. The user
                    // name and status name are inserted as they are.
                    sHtml += "       <p>" + HttpUtility.HtmlEncode(dr["Message"].ToString()) + "</p>";
                    sHtml += "       <p><b>Usuario:</b> " + dr["UserName"].ToString() + "</p>";
                    sHtml += "   </div>";

                    sHtml += "</div>";
                    sHtml += "</li>";
                }
                sHtml += "</ul>";
            }

            ViewBag.TReq = "";

            ViewBag.IdTicket = IdTicket;
            // The HTML built above is handed to the view, which outputs it.
            ViewBag.Texto = sHtml;
            return View("History");
        }
        #endregion

        #region OnChangeState

        [HttpPost]
        public string OnChangeState(string idStatus, string ticketSelected)
        {
            // ticketSelected is a comma list with one leading character that is cut off. For
            // example, ",12,15" becomes "12,15".
            if (ticketSelected.Length > 0)
            {
                // A one-character input becomes empty, and the split below then returns one empty
                // item, which is skipped.
                ticketSelected = ticketSelected.Substring(1, ticketSelected.Length - 1);
            }
            else
            {
                return "Error*-* no se seleccionó documento";
            }

            // The result is one string of entries, each starting with "Error*-*" or "Correcto*-*",
            // for the page script to split.
            string content = string.Empty;
            try
            {
                TicketBusiness bt = new TicketBusiness(this.TransactionScopeEnabled);
                // Each ticket is changed on its own, so a failure on one is reported and the rest
                // are still processed.
                string[] ticket = ticketSelected.Split(',');
                foreach (var item in ticket)
                {
                    if (item != "")
                    {
                        // ChangesStatus receives the current user id along with the new status. A
                        // non-numeric item makes Int64.Parse throw and jumps to the catch.
                        bt.ChangesStatus(Int64.Parse(item), idStatus, User.Identity.GetUserId());
                        if (bt.Result.HasError)
                        {
                            // Error entries have no trailing comma, while success entries end with
                            // one. The client must accept both forms.
                            content += "Error*-* <b>" + item + ":</b> " + bt.Result.Exception.Message;
                        }
                        else
                        {
                            content += "Correcto*-* Ticket N° <b>" + item + "</b> cambió con éxito,";
                        }
                    }
                }
            }
            catch (Exception e)
            {
                // After an exception the entries built so far are still returned. TempData only
                // shows on a later page load.
                Log.WriteLog(EventType.Error, "Ticket.OnChangeState()", e.Message);
                TempData["ResultErrorMessage"] = string.Format("Un error se produjo al cambiar los estados");
            }

            // An empty string means no item was processed.
            return content;
        }
        #endregion

        #region SelectOCPartialView

        /// <summary>
        /// The partial view for choosing purchase orders. It needs the document type and supplier
        /// lists that FindOC_tbl_ajax searches by.
        /// </summary>
        public PartialViewResult SelectOCPartialView()
        {
            loadDocumentType();
            loadSupplier();
            return PartialView();
        }
        #endregion

        #region SelectFacturaPartialView

        /// <summary>
        /// The partial view for choosing invoices. It is filled by FindFactura_tbl_ajax.
        /// </summary>
        public PartialViewResult SelectFacturaPartialView()
        {
            loadDocumentType();
            loadSupplier();
            return PartialView();
        }
        #endregion

        #region SelectRecepcionPartialView

        /// <summary>
        /// The partial view for choosing receptions. It is filled by FindRecepcion_tbl_ajax.
        /// </summary>
        public PartialViewResult SelectRecepcionPartialView()
        {
            this.loadDocumentType();
            this.loadSupplier();
            return PartialView();
        }
        #endregion

        #region FindTicket_tbl_ajax

        /// <summary>
        /// The server-side data source for the ticket grid. It saves the filters for Index, reads
        /// paging values from the request and returns rows in the shape the grid expects.
        /// </summary>
        public ActionResult FindTicket_tbl_ajax(string fechaDesde, string fechaHasta, string Contain, string IdTicket, string IdUser, string IdStatus, string IdDocumentType, string IdPriority, string SupplierRut)
        {
            FunctionComun.DataTableAjax pages = new FunctionComun.DataTableAjax();


            // These keys must match the ones Index reads. Filters are saved before paging, so a
            // later failure still keeps them.
            Session["Ticket_" + User.Identity.GetUserId() + "_contiene"] = Contain;
            Session["Ticket_" + User.Identity.GetUserId() + "_numTicket"] = IdTicket;
            Session["Ticket_" + User.Identity.GetUserId() + "_proveedor"] = SupplierRut;
            Session["Ticket_" + User.Identity.GetUserId() + "_tipoDoc"] = IdDocumentType;
            Session["Ticket_" + User.Identity.GetUserId() + "_estado"] = IdStatus;
            Session["Ticket_" + User.Identity.GetUserId() + "_responsable"] = IdUser;
            Session["Ticket_" + User.Identity.GetUserId() + "_prioridad"] = IdPriority;
            // An empty date string becomes null, which Convert.ToDateTime turns into
            // DateTime.MinValue. A non-empty unparsable string throws here.
            Session["Ticket_" + User.Identity.GetUserId() + "_fechaDesde"] = Convert.ToDateTime(fechaDesde == "" ? null : fechaDesde);
            Session["Ticket_" + User.Identity.GetUserId() + "_fechaHasta"] = Convert.ToDateTime(fechaHasta == "" ? null : fechaHasta);

            // The grid sends draw, start, length, the first sort column and direction, and the
            // search text. Each is required: a missing one makes ToString throw.
            int draw = int.Parse(Request["draw"].ToString());
            int start = int.Parse(Request["start"].ToString());
            int length = int.Parse(Request["length"].ToString());
            string dir = Request["order[0][dir]"].ToString();
            string col = Request["order[0][column]"].ToString();
            string search = Request["search[value]"].ToString();
            string Company = Session["empresa_seleccionada"].ToString();

            // "0" is the dropdown placeholder and means no filter. It is turned into null before
            // the query.
            if (IdDocumentType == "0") IdDocumentType = null;
            if (SupplierRut == "0") SupplierRut = null;
            if (IdUser == "0") IdUser = null;
            if (IdStatus == "0") IdStatus = null;
            if (IdPriority == "0") IdPriority = null;
            if (IdTicket == "") IdTicket = null;

            // These values have already been saved to Session as dates, so setting them to null
            // here only affects the parse below.
            if (fechaDesde == "") fechaDesde = null;
            if (fechaHasta == "") fechaHasta = null;

            DateTime fechaDesde2;
            // A missing or bad date is replaced by the fixed value 1111-11-11, and that value is
            // passed to SelectPaginated.
            if (!DateTime.TryParse(fechaDesde, out fechaDesde2)) fechaDesde2 = new DateTime(1111, 11, 11);

            DateTime fechaHasta2;
            if (!DateTime.TryParse(fechaHasta, out fechaHasta2)) fechaHasta2 = new DateTime(1111, 11, 11);



            TicketBusiness bTicket = new TicketBusiness(this.TransactionScopeEnabled);
            // The selected company from Session limits the query. start and length select the
            // page.
            DataTable dtTicket = bTicket.SelectPaginated(draw, start, length, dir, col, search, Contain, IdTicket, IdUser, IdStatus, IdDocumentType, IdPriority, SupplierRut, fechaDesde2, fechaHasta2, Company);
            this.Result = bTicket.Result;
            long Count = 0;
            if (dtTicket != null && dtTicket.Rows.Count > 0)
            {
                // The first column of the first row holds the total count, so every row repeats
                // it. With no rows the count stays 0.
                Count = int.Parse(dtTicket.Rows[0][0].ToString());
                if (dtTicket != null && dtTicket.Rows.Count > 0)
                    foreach (DataRow dr in dtTicket.Rows)
                    {

                        List<string> fila = new List<string>();
                        // The id appears three times, at positions 0, 1 and 9, because the grid's
                        // column layout uses it in three columns.
                        fila.Add(dr["IdTicket"].ToString());
                        fila.Add(dr["IdTicket"].ToString());
                        fila.Add(dr["Prioridad"].ToString());
                        fila.Add(dr["Estado"].ToString());
                        fila.Add(Convert.ToDateTime(dr["FechaCreacion"]).ToString("dd-MM-yyyy"));
                        fila.Add(dr["Responsable"].ToString());
                        fila.Add(dr["TDocumento"].ToString());
                        fila.Add(dr["RutProveedor"].ToString());
                        fila.Add(dr["Proveedor"].ToString());
                        fila.Add(dr["IdTicket"].ToString());
                        pages.data.Add(fila.ToArray());

                    }
            }
            // Filtered and total counts are the same value, so the grid's "filtered from" text
            // shows no difference.
            pages.recordsFiltered = Count;
            pages.recordsTotal = Count;
            pages.draw = draw;
            return Json(pages, JsonRequestBehavior.AllowGet);
        }
        #endregion

        #region FindOC_tbl_ajax

        /// <summary>
        /// Looks up purchase orders for one supplier through an external web service and returns
        /// them as grid rows. When the user may not see that supplier, nothing is queried and an
        /// empty list is returned.
        /// </summary>
        public ActionResult FindOC_tbl_ajax(string OrdenCompra, string OrgComp, string FechaDesde, string FechaHasta, string Proveedor)
        {
            FunctionComun.DataTableAjax pages = new FunctionComun.DataTableAjax();
            try
            {

                // Proveedor arrives as an entity id and is swapped for that supplier's Rut before
                // the service call. If the lookup finds nothing, the original value is kept.
                MIROLIX.SCD.Core s = new MIROLIX.SCD.Core();
                Dictionary<string, object> filtersEntity = new Dictionary<string, object>();
                filtersEntity.Add("scdvar_IdEntity", Proveedor);
                DataTable dtSupplier = s.ReadEntityValues("Supplier", filtersEntity);
                this.Result = s.Result;
                if (this.Result.HasError)
                {
                    this.Log.WriteLog(EventType.Error, "Supplier LoadSupplierList", this.Result.Exception, User.Identity.GetUserId());
                    this.TempData["ResultErrorMessage"] = "Un error se produjo al cargar el listado de Proveedores.";
                }
                // Only the first matching entity row is used.
                if (dtSupplier != null && dtSupplier.Rows.Count > 0)
                {
                    Proveedor = dtSupplier.Rows[0]["Rut"].ToString();
                }


                long Count = 0;

                // The check runs on the resolved Rut, and a failing check sets it to the "0"
                // no-supplier value, so no request is sent.
                if (!new CustomAuthorizeUserAttribute().CustomIsSupplierOfUser(User.Identity.GetUserId(), Proveedor))
                    Proveedor = "0";
                if (Proveedor != "0")
                {
                    // The service proxy gets its URL from the urlWSOC setting, so each environment
                    // can point to a different endpoint.
                    WSOrdenesdeCompra.ZMM_WS_VER_ORDENES_COMPRA request = new WSOrdenesdeCompra.ZMM_WS_VER_ORDENES_COMPRA();
                    WSOrdenesdeCompra.zmm_ws_voc service = new WSOrdenesdeCompra.zmm_ws_voc();
                    service.Url = ConfigurationManager.AppSettings["urlWSOC"];
                    // The output table is sent as an empty array; the service returns its rows in
                    // response.E_TABLA.
                    request.E_TABLA = new WSOrdenesdeCompra.ZMM_T_OUT_OC[0];
                    request.I_FECHAD = FechaDesde;
                    request.I_FECHAH = FechaHasta;
                    request.I_NUMOC = OrdenCompra;
                    request.I_ORGCOMP = "";
                    request.I_RUTPROV = Proveedor;

                    // Credentials come from UserWSOc and PwdWSOc. The invoice and reception
                    // lookups use the same two settings.
                    string user = ConfigurationManager.AppSettings["UserWSOc"];
                    string password = ConfigurationManager.AppSettings["PwdWSOc"];

                    service.Credentials = new System.Net.NetworkCredential(user, password);

                    WSOrdenesdeCompra.ZMM_WS_VER_ORDENES_COMPRAResponse response = service.ZMM_WS_VER_ORDENES_COMPRA(request);

                    // Count follows the number of rows returned, since the service result is not
                    // paged.
                    foreach (WSOrdenesdeCompra.ZMM_T_OUT_OC oc in response.E_TABLA)
                    {
                        Count++;
                        List<string> fila = new List<string>();
                        // The order number appears at positions 0, 3, 14 and 15 to match the
                        // grid's column layout. MONTOC is turned into text.
                        fila.Add(oc.NUMOC.ToString());
                        fila.Add(oc.TIPOC);
                        fila.Add(oc.TXTMAT);
                        fila.Add(oc.NUMOC);
                        fila.Add(oc.RUTPROV);
                        fila.Add(oc.NOMPROV);
                        fila.Add(oc.FECHAOC);
                        fila.Add(oc.FECHAEN);
                        fila.Add(oc.MONTOC.ToString());
                        fila.Add(oc.AFEXE);
                        fila.Add(oc.LUGENTR);
                        fila.Add(oc.ESTOC);
                        fila.Add(oc.SALDOC);
                        fila.Add(oc.POSOC);
                        fila.Add(oc.NUMOC.ToString());
                        fila.Add(oc.NUMOC.ToString());

                        pages.data.Add(fila.ToArray());  
                    }
                }

                // draw is always 0 here, unlike the ticket grid, which echoes the request value.
                pages.recordsFiltered = Count;
                pages.recordsTotal = Count;
                pages.draw = 0;

            }
            catch (Exception e)
            {
                // On any exception, for example a service fault, the error is logged and the rows
                // gathered so far are returned.
                this.Log.WriteLog(EventType.Error, "OC LoadOCList", e, User.Identity.GetUserId());
            }

            return Json(pages, JsonRequestBehavior.AllowGet);
        }
        #endregion

        #region FindFactura_tbl_ajax

        /// <summary>
        /// Looks up received invoices through a web service for one supplier. It follows the same
        /// resolve, check and query steps as FindOC_tbl_ajax.
        /// </summary>
        public ActionResult FindFactura_tbl_ajax(string proveedor, string estado, string fPagoDesde, string fPagoHasta, string fVencDesde, string fVencHasta, string tipoPago, string folio)
        {
            FunctionComun.DataTableAjax pages = new FunctionComun.DataTableAjax();
            try
            {

                MIROLIX.SCD.Core s = new MIROLIX.SCD.Core();
                Dictionary<string, object> filtersEntity = new Dictionary<string, object>();

                // The incoming proveedor is an entity id that is turned into a Rut below when a
                // match is found.
                filtersEntity.Add("scdvar_IdEntity", proveedor);
                DataTable dtSupplier = s.ReadEntityValues("Supplier", filtersEntity);
                this.Result = s.Result;
                if (this.Result.HasError)
                {
                    this.Log.WriteLog(EventType.Error, "Supplier LoadSupplierList", this.Result.Exception, User.Identity.GetUserId());
                    this.TempData["ResultErrorMessage"] = "Un error se produjo al cargar el listado de Proveedores.";
                }
                if (dtSupplier != null && dtSupplier.Rows.Count > 0)
                {
                    proveedor = dtSupplier.Rows[0]["Rut"].ToString();
                }


                long Count = 0;
                // If the user may not see this supplier, the value is set to "0" and the result is
                // empty.
                if (!new CustomAuthorizeUserAttribute().CustomIsSupplierOfUser(User.Identity.GetUserId(), proveedor))
                    proveedor = "0";
                if (proveedor != "0")
                {
                    WSFacturasRecibidas.ZSD_WS_FACTURAS_RECIBIDAS request = new WSFacturasRecibidas.ZSD_WS_FACTURAS_RECIBIDAS();
                    WSFacturasRecibidas.ZWS_FACTURAS_RECIBIDAS service = new WSFacturasRecibidas.ZWS_FACTURAS_RECIBIDAS();
                    service.Url = ConfigurationManager.AppSettings["urlWSFactura"];
                    // The output table is sent as an empty array; the rows come back in
                    // response.T_SALIDA.
                    request.T_SALIDA = new WSFacturasRecibidas.ZSD_ES_SALIDA_FAC_REC [0];
                    // The company code is a fixed literal sent on every call. All other filters
                    // come from the request parameters.
                    request.I_BUKRS = "CL02";
                    request.I_ESTADO = estado;
                    request.I_FPAGO1 = fPagoDesde;
                    request.I_FPAGO2 = fPagoHasta;
                    request.I_FVENC1 = fVencDesde;
                    request.I_FVENC2 = fVencHasta;
                    request.I_LIFNR = proveedor;
                    request.I_TPAGO = tipoPago;
                    request.I_XBLNR = folio;

                    string user = ConfigurationManager.AppSettings["UserWSOc"];
                    string password = ConfigurationManager.AppSettings["PwdWSOc"];

                    service.Credentials = new System.Net.NetworkCredential(user, password);

                    WSFacturasRecibidas.ZSD_WS_FACTURAS_RECIBIDASResponse response = service.ZSD_WS_FACTURAS_RECIBIDAS(request);

                    // Each invoice becomes a 20-column row. XBLNR fills positions 0, 2, 18 and 19.
                    foreach (var factura in response.T_SALIDA)
                    {
                        Count++;
                        List<string> fila = new List<string>();
                        // An empty XBLNR becomes one space, but only in the first column.
                        if (factura.XBLNR == "")
                        {
                            fila.Add(" ");
                        }
                        else
                        {
                            fila.Add(factura.XBLNR);
                        }
                        
                        fila.Add(factura.TIDOC);
                        fila.Add(factura.XBLNR);
                        fila.Add(factura.LIFNR);
                        fila.Add(factura.NAME1);
                        fila.Add(factura.BLDAT);
                        fila.Add(factura.FVENC);
                        fila.Add(factura.AFECTO.ToString());
                        fila.Add(factura.EXENTO.ToString());
                        fila.Add(factura.MONIVA.ToString());
                        fila.Add(factura.MONIMP.ToString());
                        fila.Add(factura.WRTBR.ToString());
                        fila.Add(factura.SALDO.ToString());
                        fila.Add(factura.ESTADO);
                        fila.Add(factura.FPAGO);
                        fila.Add(factura.TPAGO);                                                
                        fila.Add(factura.BELNR);
                        fila.Add(factura.BUKRS);
                        fila.Add(factura.XBLNR);
                        fila.Add(factura.XBLNR);
                        pages.data.Add(fila.ToArray());

                    }
                }

                pages.recordsFiltered = Count;
                pages.recordsTotal = Count;
                pages.draw = 0;

            }
            catch (Exception e)
            {
                // Errors are logged under the same label as the purchase order lookup.
                this.Log.WriteLog(EventType.Error, "OC LoadOCList", e, User.Identity.GetUserId());
            }

            return Json(pages, JsonRequestBehavior.AllowGet);
        }
        #endregion

        #region FindRecepcion_tbl_ajax

        /// <summary>
        /// Looks up receptions through a web service for one supplier. It follows the same resolve,
        /// check and query steps as the purchase order and invoice lookups.
        /// </summary>
        public ActionResult FindRecepcion_tbl_ajax(string OrdenCompra, string OrgComp, string FechaDesde, string FechaHasta, string Proveedor)
        {
            FunctionComun.DataTableAjax pages = new FunctionComun.DataTableAjax();
            try
            {

                MIROLIX.SCD.Core s = new MIROLIX.SCD.Core();
                Dictionary<string, object> filtersEntity = new Dictionary<string, object>();
                filtersEntity.Add("scdvar_IdEntity", Proveedor);
                DataTable dtSupplier = s.ReadEntityValues("Supplier", filtersEntity);
                this.Result = s.Result;
                if (this.Result.HasError)
                {
                    this.Log.WriteLog(EventType.Error, "Supplier LoadSupplierList", this.Result.Exception, User.Identity.GetUserId());
                    this.TempData["ResultErrorMessage"] = "Un error se produjo al cargar el listado de Proveedores.";
                }
                if (dtSupplier != null && dtSupplier.Rows.Count > 0)
                {
                    Proveedor = dtSupplier.Rows[0]["Rut"].ToString();
                }

                long Count = 0;

                // The access check uses the Rut found from the entity id. Failing it sets the "0"
                // value, so nothing is queried.
                if (!new CustomAuthorizeUserAttribute().CustomIsSupplierOfUser(User.Identity.GetUserId(), Proveedor))
                    Proveedor = "0";
                if (Proveedor != "0")
                {
                    // FechaDesde and FechaHasta go into I_AEDAT and I_BEDAT as sent, with no date
                    // parsing.
                    WSRecepciones.ZMM_WS_RECEPCION_MAT_SERV request = new WSRecepciones.ZMM_WS_RECEPCION_MAT_SERV();
                    WSRecepciones.ZWS_RECEPCION_MAT_SERV service = new WSRecepciones.ZWS_RECEPCION_MAT_SERV();
                    service.Url = ConfigurationManager.AppSettings["urlWSRecepcion"];
                    request.T_SALIDA = new WSRecepciones.ZMM_ES_SALIDA_RECEP_MAT_SERV [0];
                    request.I_AEDAT = FechaDesde;
                    request.I_BEDAT = FechaHasta; 
                    request.I_EBELN = OrdenCompra;
                    request.I_EKORG = "";
                    request.I_LIFNR = Proveedor;
                                        
                    string user = ConfigurationManager.AppSettings["UserWSOc"];
                    string password = ConfigurationManager.AppSettings["PwdWSOc"];

                    service.Credentials = new System.Net.NetworkCredential(user, password);

                    WSRecepciones.ZMM_WS_RECEPCION_MAT_SERVResponse response = service.ZMM_WS_RECEPCION_MAT_SERV(request);

                    // Each reception becomes a 9-column row. NUDOC fills the first and third
                    // columns.
                    foreach (var recepcion in response.T_SALIDA)
                    {
                        Count++;
                        List<string> fila = new List<string>();
                        fila.Add(recepcion.NUDOC);
                        fila.Add(recepcion.TIDOC);
                        fila.Add(recepcion.NUDOC);
                        fila.Add(recepcion.LIFNR);
                        fila.Add(recepcion.NAME1);
                        fila.Add(recepcion.LGORT);
                        fila.Add(recepcion.KWERT);
                        fila.Add(recepcion.EBELN);
                        fila.Add(recepcion.CPUDT);
                        pages.data.Add(fila.ToArray());

                    }
                }

                pages.recordsFiltered = Count;
                pages.recordsTotal = Count;
                pages.draw = 0;

            }
            catch (Exception e)
            {
                this.Log.WriteLog(EventType.Error, "OC LoadOCList", e, User.Identity.GetUserId());
            }

            return Json(pages, JsonRequestBehavior.AllowGet);
        }
        #endregion

        #region LoadSupplier
        /// <summary>
        /// Fills ViewBag.SupplierList. Users with the select-all role see every enabled supplier;
        /// other users see their first linked supplier, which is also stored in provsesion.
        /// </summary>
        public void loadSupplier()
        {
            MIROLIX.SCD.Core s = new MIROLIX.SCD.Core();
            Dictionary<string, object> filtersEntity = new Dictionary<string, object>();
            CustomAuthorizeUserAttribute p = new CustomAuthorizeUserAttribute();
            DataTable dtSupplier;
            // "sgr_supplier_select_all" with "Todas" is the role check that decides between the
            // two branches here. LoadUsers uses the same check.
            if (p.CustomIsInRole(User.Identity.GetUserId(), "sgr_supplier_select_all", "Todas"))
            {
                filtersEntity.Add("scdvar_IsDisabled", false);
            }
            else
            {
                // UserSupplier links users to suppliers. Only the first linked supplier is used,
                // even if the user has several.
                UserSupplier b = new UserSupplier();
                DataTable dtUSp = b.SelectByUser(User.Identity.GetUserId());
                this.Result = b.Result;
                if (this.Result.HasError)
                {
                    this.Log.WriteLog(EventType.Error, "Supplier LoadSupplierList", this.Result.Exception, User.Identity.GetUserId());
                    this.TempData["ResultErrorMessage"] = "Un error se produjo al cargar el listado de Proveedores.";
                }
                if (dtUSp != null && dtUSp.Rows.Count > 0)
                {
                    // provsesion is only set in this branch, so Index gets a supplier for users
                    // without the role.
                    filtersEntity.Add("scdvar_IdEntity", dtUSp.Rows[0]["IdSupplier"].ToString());
                    provsesion = dtUSp.Rows[0]["IdSupplier"].ToString();
                }
                else
                {
                    // A user with no linked supplier gets the literal "Sin Supplier" as the id
                    // filter instead of a real id.
                    filtersEntity.Add("scdvar_IdEntity", "Sin Supplier");
                }
            }

            // The Supplier entity is read through the SCD Core with the filters built above.
            dtSupplier= s.ReadEntityValues("Supplier", filtersEntity);

            this.Result = s.Result;
            if (this.Result.HasError)
            {
                this.Log.WriteLog(EventType.Error, "Supplier LoadSupplierList", this.Result.Exception, User.Identity.GetUserId());
                this.TempData["ResultErrorMessage"] = "Un error se produjo al cargar el listado de Proveedores.";
            }
            if (dtSupplier != null && dtSupplier.Rows.Count > 0)
            {
                // The first supplier row is preselected. For a user limited to one supplier, that
                // is their own supplier.
                ViewBag.SupplierList = FunctionComun.LoadSelectListItem(dtSupplier, "SupplierName", "IdEntity", null, dtSupplier.Rows[0]["IdEntity"].ToString(), null, "- Seleccione -", "0");

            }
            else
            {
                // With no rows or a null table, the list gets the "- Seleccione -" item with value
                // "0" and nothing preselected.
                ViewBag.SupplierList = FunctionComun.LoadSelectListItem(dtSupplier, "SupplierName", "IdEntity", null, null, null, "- Seleccione -", "0");
            }
        }
        #endregion LoadSupplier

        #region LoadStatusSCD
        /// <summary>
        /// Fills ViewBag.StatusList from the Status entity in the SCD Core. It writes the same
        /// ViewBag key as loadStatus.
        /// </summary>
        public void loadStatusSCD()
        {
            MIROLIX.SCD.Core s = new MIROLIX.SCD.Core();
            Dictionary<string, object> filtersEntity = new Dictionary<string, object>();
            filtersEntity.Add("scdvar_IsDisabled", false);
            DataTable dtStatus = s.ReadEntityValues("Status", filtersEntity);
            this.Result = s.Result;
            if (this.Result.HasError)
            {
                this.Log.WriteLog(EventType.Error, "Status LoadStatusList", this.Result.Exception, User.Identity.GetUserId());
                this.TempData["ResultErrorMessage"] = "Un error se produjo al cargar el listado de Estados.";
            }
            ViewBag.StatusList = FunctionComun.LoadSelectListItem(dtStatus, "StatusName", "IdStatus", null, null, null, "- Seleccione -", "0");
        }


        #endregion LoadStatusSCD

        #region LoadStatus
        /// <summary>
        /// Fills ViewBag.StatusList from the ticket business layer. This is the status list Index
        /// loads.
        /// </summary>
        public void loadStatus()
        {
            TicketBusiness b = new TicketBusiness(false);
            DataTable dtStatus = b.SelectStatus();
            this.Result = b.Result;
            if (this.Result.HasError)
            {
                this.Log.WriteLog(EventType.Error, "Status LoadStatusList", this.Result.Exception, User.Identity.GetUserId());
                this.TempData["ResultErrorMessage"] = "Un error se produjo al cargar el listado de Estados.";
            }
            ViewBag.StatusList = FunctionComun.LoadSelectListItem(dtStatus, "Description", "IdStatus", null, null, null, "- Seleccione -", "0");
        }
        #endregion LoadStatus

        #region LoadTicketPriority
        /// <summary>
        /// Fills ViewBag.PriorityList. Its values are the IdPriority numbers that CreateQuery posts
        /// back in model.IdPriority.
        /// </summary>
        public void loadTicketPriority()
        {
            TicketBusiness b = new TicketBusiness(false);
            DataTable dtStatus = b.SelectPriority();
            this.Result = b.Result;
            if (this.Result.HasError)
            {
                this.Log.WriteLog(EventType.Error, "Status LoadPriorityList", this.Result.Exception, User.Identity.GetUserId());
                this.TempData["ResultErrorMessage"] = "Un error se produjo al cargar el listado de Prioridades.";
            }
            ViewBag.PriorityList = FunctionComun.LoadSelectListItem(dtStatus, "PriorityDescription", "IdPriority", null, null, null, "- Seleccione -", "0");
        }
        #endregion LoadPriority

        #region LoadDocumentType
        /// <summary>
        /// A fixed document type list. "0" is the placeholder that FindTicket_tbl_ajax treats as no
        /// filter; 1, 2 and 3 are the type ids stored on document rows.
        /// </summary>
        public void loadDocumentType()
        {
            List<SelectListItem> list = new List<SelectListItem>();
            list.Add(new SelectListItem
            {
                Text = "- Seleccione -",
                Value = "0"
            });
            list.Add(new SelectListItem
            {
                Text = "Factura",
                Value = "1"
            });
            list.Add(new SelectListItem
            {
                Text = "OC",
                Value = "2"
            });
            list.Add(new SelectListItem
            {
                Text = "Recepciones",
                Value = "3"
            });
            // The list always has the same four items, whatever the user or session.
            ViewBag.IdDocumentTypeList = list;
        }
        #endregion LoadDocumentType

        #region LoadUsers
        /// <summary>
        /// Fills ViewBag.ListUsers. Privileged users can pick any user of the selected company;
        /// others get a list whose only item is themselves.
        /// </summary>
        public void LoadUsers()
        {
            try
            {
                MIROLIX.Core.Business.Users b = new MIROLIX.Core.Business.Users();
                DataTable dtUser;
                CustomAuthorizeUserAttribute p = new CustomAuthorizeUserAttribute();
                // This is the same role check as loadSupplier, so one role controls both the
                // supplier list and the responsible-user list.
                if (p.CustomIsInRole(User.Identity.GetUserId(), "sgr_supplier_select_all", "Todas"))
                {
                    string empresaseleccionada = "";
                    try
                    {
                        // If the company entry is missing from Session, the empty-string default
                        // is used instead of failing.
                        empresaseleccionada = Session["empresa_seleccionada"].ToString();
                    }
                    catch (Exception)
                    {
                        
                    }

                    // Users are read for the selected company only.
                    dtUser = b.SelectUserByCompanyDataTable(empresaseleccionada);
                    this.Result = b.Result;
                    if (this.Result.HasError)
                    {
                        this.Log.WriteLog(EventType.Error, "Tickets LoadUsersList", this.Result.Exception, User.Identity.GetUserId());
                        this.TempData["ResultErrorMessage"] = "Un error se produjo al cargar el listado de Usuarios.";
                    }
                    ViewBag.ListUsers = FunctionComun.LoadSelectListItem(dtUser, "FullName", "ID", null, null, null, " - Seleccione -", "0");
                }
                else
                {
                    // An empty table makes the placeholder the only option, and the placeholder
                    // shows the current user's name with their id as its value.
                    DataTable dt = new DataTable();
                    ViewBag.ListUsers = FunctionComun.LoadSelectListItem(dt, "FullName", "ID", null, null, null, base.User.Identity.Name, base.User.Identity.GetUserId());
                }
            }
            catch (Exception e)
            {
                this.Log.WriteLog(EventType.Error, "Tickets LoadUsersList", e, System.Web.HttpContext.Current.User.Identity.GetUserId());
            }
        }
        #endregion

        #region Attachments

        /// <summary>
        /// Upload Attachments
        /// </summary>
        public void Upload()
        {
            // Adds each posted file to the session attachment list. The list must already exist,
            // because CreateQuery (GET) or Edit creates it; otherwise Add throws.
            List<PritadorAttachment> lstAttachementPritador = (List<PritadorAttachment>)Session["ListAttachment" + User.Identity.GetUserId()];
            // Every file in one request is handled, so a multi-file upload adds several entries in
            // order.
            for (int i = 0; i < Request.Files.Count; i++)
            {
                PritadorAttachment am = new PritadorAttachment();
                HttpPostedFileBase file = Request.Files[i];
                string fileExtension = Path.GetExtension(file.FileName);
                string fileName = Guid.NewGuid().ToString() + fileExtension;
                byte[] array = default(byte[]);
                // The whole upload is read into memory; ContentLength sets how many bytes are
                // read.
                using (BinaryReader reader = new BinaryReader(file.InputStream))
                {
                    array = reader.ReadBytes(file.ContentLength);
                }
                // Files with an image/ content type are loaded with Image.FromStream, which throws
                // when the bytes are not a readable image. That aborts the rest of the upload.
                MemoryStream ms = new MemoryStream(array);
                Image image = file.ContentType.StartsWith("image/") ? Image.FromStream(ms) : null;
                if (image != null) image.Dispose();
                ms.Dispose();
                am.ContainerName = System.Environment.MachineName;
                // Semicolons are removed from the stored name. DeleteAttachment and
                // DownloadFileByName match on this cleaned name, so clients must use it too.
                am.FileName = file.FileName.Replace(";", "");
                am.FileContent = array;
                am.ContentType = file.ContentType;
                // The text includes the file's position in the request, so the first file reads
                // "Evidencia Task N° 0Ticket N°".
                am.Description = "Evidencia Task N° " + i + "Ticket N°";
                am.UserUpload = User.Identity.GetUserId();
                lstAttachementPritador.Add(am);
            }
            // The same list object is stored back under the same key.
            Session["ListAttachment" + User.Identity.GetUserId()] = lstAttachementPritador;
        }

        /// <summary>
        /// Get Attachments
        /// </summary>
        /// <returns></returns>
        public ActionResult GetAttachments()
        {
            // Returns the session attachment list as JSON for the upload widget. The list must
            // exist, or the foreach throws.
            List<PritadorAttachment> lstAttachement = (List<PritadorAttachment>)Session["ListAttachment" + User.Identity.GetUserId()];
            List<Files> lstAttachementReturn = new List<Files>();
            int i = 0;
            foreach (var pritadorAttachment in lstAttachement)
            {
                i++;
                Files f = new Files();
                // Ids are positions counting from 1 in the current list, so they change after a
                // delete. Deletes therefore go by file name, not by id.
                f.id = i;
                f.name = pritadorAttachment.FileName;
                // size and tipo are fixed values, not taken from the file.
                f.size = 50; f.tipo = 1;
                lstAttachementReturn.Add(f);

            }
            return Json(new
            {
                files = lstAttachementReturn.ToList()
            }, JsonRequestBehavior.AllowGet);
        }

        /// <summary>
        /// delete attachment by file name
        /// </summary>
        /// <param name="id">file name</param>
        /// <returns></returns>
        public string DeleteAttachment(string id)
        {
            // Removes the first attachment whose stored name equals id and returns that id so the
            // client can remove it from its own list.
            List<PritadorAttachment> lista = (List<PritadorAttachment>)Session["ListAttachment" + User.Identity.GetUserId()];
            foreach (var item in lista)
            {
                // The comparison is exact and case-sensitive. With duplicate names, only the first
                // match is removed.
                if (item.FileName == id)
                {
                    lista.Remove(item);
                    // Leaving the loop right after Remove is required: moving on with a foreach
                    // after its list has changed throws InvalidOperationException.
                    break;
                }
            }
            Session["ListAttachment" + User.Identity.GetUserId()] = lista;
            return id;
        }

        /// <summary>
        /// delete all Attachment
        /// </summary>
        public void DeleteAllAttachment()
        {
            // Empties the session list in place, so any other reference to the same list object
            // also sees it empty.
            List<PritadorAttachment> pritadorAttachmentList = (List<PritadorAttachment>)Session["ListAttachment" + User.Identity.GetUserId()];
            // A predicate that is always true removes every entry.
            pritadorAttachmentList.RemoveAll(T => true);
            Session["ListAttachment" + User.Identity.GetUserId()] = pritadorAttachmentList;
        }

        /// <summary>
        /// Dowload File By file name
        /// </summary>
        /// <param name="name"></param>
        /// <returns></returns>
        public FileContentResult DownloadFileByName(string name)
        {
            // Serves a pending or loaded attachment from the session list by its cleaned file
            // name.
            List<PritadorAttachment> pritadorAttachmentList = (List<PritadorAttachment>)Session["ListAttachment" + User.Identity.GetUserId()];
            foreach (var item in pritadorAttachmentList)
            {
                if (name == item.FileName)
                {
                    // The bytes come from the session copy, not the database, so uploads not yet
                    // saved can also be downloaded.
                    return File(item.FileContent, "application/octet-stream", name);
                }
            }
            // Returning null means no file result when the name is not found.
            return null;
        }

        #endregion

        #region SaveQuestion
        /// <summary>
        /// Adds a question or answer to a ticket's tracking, then mails the other side. The text
        /// comes from the IdTicket and Pregunta request values; the result is "OK" or "Error".
        /// </summary>
        public string SaveQuestion()
        {
            string result;
            try
            {
                UserSupplier bUserSupplier = new UserSupplier(this.TransactionScopeEnabled);
                TicketBusiness bTicket = new TicketBusiness(this.TransactionScopeEnabled);
                PritadorTracking tracking = new PritadorTracking();
                tracking.CreatedAt = DateTime.Now;
                tracking.IdStatus = 3;
                tracking.IdTicket = long.Parse(Request.Params["IdTicket"].ToString());
                tracking.IdUser = User.Identity.GetUserId();
                tracking.Message = Request.Params["Pregunta"].ToString();
                // The user's supplier links are read to tell supplier users apart from other
                // users.
                DataTable dtUserSupplier = bUserSupplier.SelectByUser(tracking.IdUser);
                this.Result = bUserSupplier.Result;
                if (this.Result.HasError)
                {
                    this.Log.WriteLog(EventType.Error, "Ticket SaveQuestion", this.Result.Exception, User.Identity.GetUserId());
                    this.TempData["ResultErrorMessage"] = "Un error se produjo al cargar proveedor por usuario.";
                }
                DataTable dtTicket = bTicket.SelectOne(tracking.IdTicket);
                this.Result = bTicket.Result;
                if (this.Result.HasError)
                {
                    this.Log.WriteLog(EventType.Error, "Ticket SaveQuestion", this.Result.Exception, User.Identity.GetUserId());
                    this.TempData["ResultErrorMessage"] = "Un error se produjo al cargar proveedor por usuario.";
                }
                // dtTicket.Rows[0] requires the ticket to exist; if it does not, this throws and
                // the catch returns "Error". A user outside the ticket's supplier also gets
                // "Error".
                if (!new CustomAuthorizeUserAttribute().CustomIsSupplierOfUser(tracking.IdUser, dtTicket.Rows[0]["IdSupplier"].ToString()))
                    return "Error";
                // If any of the user's linked suppliers matches the ticket's supplier, the entry
                // is recorded as a question with status 2.
                foreach (DataRow dr in dtUserSupplier.Rows)
                {
                    if (dr["IdSupplier"].ToString() == dtTicket.Rows[0]["IdSupplier"].ToString())
                        tracking.IdStatus = 2;
                }
                // The tracking entry is saved before any mail work, so a later mail failure does
                // not undo it.
                bTicket.InsertTracking(tracking);
                this.Result = bTicket.Result;
                if (this.Result.HasError)
                {
                    this.Log.WriteLog(EventType.Error, "Supplier LoadSupplierList", this.Result.Exception, User.Identity.GetUserId());
                    this.TempData["ResultErrorMessage"] = "Un error se produjo al cargar el listado de Proveedores.";
                    result = "Error";
                    return result;
                }

                string body = string.Empty;
                //Envío de Email


                string hostServer = ConfigurationManager.AppSettings["EmailHost"];
                int portServer = int.Parse(ConfigurationManager.AppSettings["EmailPortServer"]);
                bool enableSSL = bool.Parse(ConfigurationManager.AppSettings["EmailEnableSSL"]);
                int timeOut = int.Parse(ConfigurationManager.AppSettings["EmailTimeOut"]);
                string userServer = ConfigurationManager.AppSettings["EmailUserServer"];
                string passServer = ConfigurationManager.AppSettings["EmailPassServer"];
                string emailName = ConfigurationManager.AppSettings["EmailEmailName"];
                // Status 2 selects the new-question template; any other status selects the
                // new-response template.
                if(tracking.IdStatus ==2)
                    body = ConfigurationManager.AppSettings["TemplateNewQuestion"];
                else
                    body = ConfigurationManager.AppSettings["TemplateNewResponse"];

                string pathTemplate = ConfigurationManager.AppSettings["PathTemplates"];
                string gpoAprob = ConfigurationManager.AppSettings["GrupoAprobado"];
                string emailAdmin = ConfigurationManager.AppSettings["EmailAdmin"];
                string emailCO = ConfigurationManager.AppSettings["EmailCO"];

                MIROLIX.SCD.Core scdcore = new MIROLIX.SCD.Core();

                Dictionary<string, object> filtersEntity = new Dictionary<string, object>();
                filtersEntity.Add("scdvar_IdEntity", dtTicket.Rows[0]["IdSupplier"].ToString());
                DataTable dtSupplier = scdcore.ReadEntityValues("Supplier", filtersEntity);
                this.Result = scdcore.Result;
                if (this.Result.HasError)
                {
                    this.Log.WriteLog(EventType.Error, "Supplier LoadSupplierList", this.Result.Exception, User.Identity.GetUserId());
                    this.TempData["ResultErrorMessage"] = "Un error se produjo al cargar el listado de Proveedores.";
                }

                #region Obtengo la info del modelo

                UserSupplier bUS = new UserSupplier(this.TransactionScopeEnabled);

                // All users linked to the ticket's supplier are read. For an answer, the mail goes
                // to the first one's MailAddress.
                DataTable dtUSp = bUS.SelectBySupplier(dtTicket.Rows[0]["IdSupplier"].ToString());
                this.Result = bUS.Result;
                if (this.Result.HasError)
                {
                    this.Log.WriteLog(EventType.Error, "Supplier LoadSupplierList", this.Result.Exception, User.Identity.GetUserId());
                    this.TempData["ResultErrorMessage"] = "Un error se produjo al cargar el listado de Proveedores.";                    
                }


                #endregion


                // The template is read from the PathTemplates folder and its placeholders are
                // filled the same way as for a new ticket in CreateQuery.
                body = pathTemplate + body; //paso 1 - rescatar la ruta de la platilla y ponerla en una variable la ruta
                StreamReader str = new StreamReader(body); //paso 2 - crear un obj para que lea lo que tiene el html
                body = str.ReadToEnd(); //paso 3 - settear la variable q contiene la ruta de la plantilla, 
                //con lo que leyo el obj de la plantilla
                //.. aqui reemplazo puntos x integers en la plantilla
                str.Close();

                body = body.Replace("{@RutProveedor}", dtSupplier.Rows[0]["Rut"].ToString());
                body = body.Replace("{@NombreProveedor}", dtSupplier.Rows[0]["SupplierName"].ToString());
                body = body.Replace("{@Giro}", dtSupplier.Rows[0]["Giro"].ToString());
                body = body.Replace("{@Sucursal}", dtSupplier.Rows[0]["Sucursal"].ToString());
                body = body.Replace("{@IdTicket}", tracking.IdTicket.ToString());
                body = body.Replace("{@Question}", HttpUtility.HtmlEncode(tracking.Message));
                body = body.Replace("{@mensajeFecha}", DateTime.Now.ToString("dd-MM-yyyy"));

                string emailContactoDalvozo = ConfigurationManager.AppSettings["EmailContactoDalvozo"];
                string emailContactoQUASANIX = ConfigurationManager.AppSettings["EmailContactoQUASANIX"];

                MIROLIX.Core.Business.Company bCompany = new MIROLIX.Core.Business.Company(this.TransactionScopeEnabled);
                // The company from Session chooses the company name and contact address in the
                // mail, using the same rules as the new-ticket mail.
                MIROLIX.Core.Entities.CoreCompany company = bCompany.SelectOne(Session["empresa_seleccionada"].ToString());
                if (company != null)
                {
                    body = body.Replace("{@Empresa}", company.Name);

                    if (company.Name.ToUpper() == "PUERTO DALVOZO")
                    {
                        body = body.Replace("{@Contacto}", emailContactoDalvozo);
                    }
                    else
                    {
                        body = body.Replace("{@Contacto}", emailContactoQUASANIX); 
                    }
                                         
                }
                else
                {
                    body = body.Replace("{@Empresa}", "PUERTO DALVOZO");
                    body = body.Replace("{@Contacto}", emailContactoDalvozo);
                }

                // A question with status 2 is mailed to the admin address with a copy to EmailCO.
                // An answer goes to the supplier's first user.
                if (tracking.IdStatus == 2)//Nueva Pregunta
                {
                    //Se le comunica a adminTicket que el proveedor realizó una nueva pregunta sobre el ticket.
                    new System.Threading.Thread(() =>
                    {
                        try
                        {
                            MIROLIX.NTF.Mailing.SMTPMailSender sm = new MIROLIX.NTF.Mailing.SMTPMailSender(hostServer, portServer, enableSSL, timeOut, userServer, passServer, userServer, emailName);
                            sm.SendMail(emailAdmin, "Alerta de Nueva Pregunta", body, null, null, "no-reply@mailer.example", "Dalvozo", emailCO);
                        }
                        catch (Exception e)
                        {
                            this.Log.WriteLog(EventType.Error, "Ticket SendMail", e, tracking.IdUser);
                        }
                    }).Start();
                }

                else//Nueva respuesta
                {
                    // dtUSp is read on the background thread. If the supplier has no linked users,
                    // Rows[0] throws there, and the catch logs it without changing the "OK"
                    // result.
                    new System.Threading.Thread(() =>
                    {
                        try
                        {
                            MIROLIX.NTF.Mailing.SMTPMailSender sm = new MIROLIX.NTF.Mailing.SMTPMailSender(hostServer, portServer, enableSSL, timeOut, userServer, passServer, userServer, emailName);
                            sm.SendMail(dtUSp.Rows[0]["MailAddress"].ToString(), "Alerta de Nueva Respuesta", body, null, null, "no-reply@mailer.example", "Dalvozo", emailCO);
                        }
                        catch (Exception e)
                        {
                            this.Log.WriteLog(EventType.Error, "Ticket SendMail", e, tracking.IdUser);
                        }
                    }).Start();
                }

                // The success message is chosen by the status and shows on the next page load
                // through TempData.
                if (tracking.IdStatus == 2)
                    this.TempData["ResultSuccessMessage"] = "La pregunta se guardó con éxito";
                else
                    this.TempData["ResultSuccessMessage"] = "La respuesta se guardó con éxito";

                result = "OK";
            }
            catch (Exception e)
            {
                // Any exception, such as a missing request value or an empty supplier table, ends
                // here with "Error".
                this.Log.WriteLog(EventType.Error, "OC LoadOCList", e, User.Identity.GetUserId());
                result = "Error";
            }
            return result;
        }
        #endregion

        #region ExportExcel

        /// <summary>
        /// ExportExcel
        /// </summary>
        /// <returns></returns>
        public ActionResult ExportExcel(string selectedDocument)
        {
            // Builds an .xlsx file with SpreadsheetLight from the tickets named in
            // selectedDocument. Only rows whose supplier the user may see are written.
            try
            {
                TicketBusiness bTicket = new TicketBusiness(this.TransactionScopeEnabled);
                // The format of selectedDocument is passed through as received;
                // SelectTicketSeleted interprets it.
                DataTable dt = bTicket.SelectTicketSeleted(selectedDocument);
                this.Result = bTicket.Result;
                if (this.Result.HasError)
                {
                    this.Log.WriteLog(EventType.Error, "Supplier LoadSupplierList", this.Result.Exception, User.Identity.GetUserId());
                    this.TempData["ResultErrorMessage"] = "Un error se produjo al cargar el listado de Proveedores.";
                }

                // The workbook metadata and sheet name are fixed texts. The header style is bold.
                SLDocument sl = new SLDocument();
                sl.DocumentProperties.Creator = "SGR Puerto Dalvozo";
                sl.DocumentProperties.ContentStatus = "Private";
                sl.DocumentProperties.Title = "Puerto Dalvozo - Órdenes de compra";
                sl.DocumentProperties.Description = "Listado de resultados - Órdenes de compra";
                sl.RenameWorksheet(SLDocument.DefaultFirstSheetName, "Órdenes de compra");
                SLStyle style = sl.CreateStyle();
                style.Font.Bold = true;

                // Despite their names, iColCount is the sheet row and iStartCol the column,
                // because SetCellValue takes the row first. Row 1 holds the headers.
                int iStartCol = 1;
                int iColCount = 1;
                foreach (DataColumn dc in dt.Columns)
                {

                    // The IdTicket column is shown as "Ticket". The other checks assign each name
                    // back to itself, so those headers stay as they are.
                    if (dc.ColumnName == "IdTicket")
                    {
                        dc.ColumnName = "Ticket";
                    }

                    if (dc.ColumnName == "SuppplierName")
                    {
                        dc.ColumnName = "SuppplierName";
                    }

                    if (dc.ColumnName == "StatusName")
                    {
                        dc.ColumnName = "StatusName";
                    }

                    if (dc.ColumnName == "FullName")
                    {
                        dc.ColumnName = "FullName";
                    }

                    // Each column name goes into row 1 from column 1 onwards, in the table's
                    // column order.
                    sl.SetCellValue(iColCount, iStartCol, dc.ColumnName);
                    sl.SetCellStyle(iColCount, iStartCol, style);
                    iStartCol++;
                }
                // Data starts in row 2, back at column 1.
                iColCount++;
                iStartCol = 1;
                foreach (DataRow dr in dt.Rows)
                {
                    // Rows are checked by the Rut column, so the table must have one. Skipped rows
                    // use no sheet row, leaving no gaps.
                    if (!new CustomAuthorizeUserAttribute().CustomIsSupplierOfUser(User.Identity.GetUserId(), dr["Rut"].ToString()))
                        continue;
                    foreach (object oItem in dr.ItemArray)
                    {
                        // The non-greedy pattern removes HTML tags from cell text. For example,
                        // "<b>12</b>" becomes "12".
                        sl.SetCellValue(iColCount, iStartCol, Regex.Replace(oItem.ToString(), "<.*?>", string.Empty));

                        iStartCol++;
                    }
                    iStartCol = 1;
                    iColCount++;
                }
                // Columns are auto-sized across the table's column count.
                sl.AutoFitColumn(0, dt.Columns.Count);

                // The workbook is saved to memory and returned as a byte array, so no file is
                // written on the server.
                MemoryStream ms = new MemoryStream();
                sl.SaveAs(ms);
                string mimeType = "application/vnd.openxmlformats-officedocument.spreadsheetml.sheet";
                string fileName = "Tickets_" + Guid.NewGuid().ToString() + ".xlsx";

                // The name has a new GUID each time, for example Tickets_<guid>.xlsx. "inline"
                // asks the browser to show the file rather than save it.
                Response.AppendHeader("Content-Disposition", "inline; filename=" + fileName);

                return File(ms.ToArray(), mimeType);
            }
            catch (Exception ex)
            {
                // On failure the error is logged with the inherited className and null is returned
                // instead of a file.
                this.Log.WriteLog(EventType.Error, className, ex, User.Identity.GetUserId());
                this.TempData["ResultErrorMessage"] = "Un error se produjo al cargar esta página.";
                return null;
            }
        }
        #endregion

        //El ticket existe y es de un proveedor que el usuario puede ver
        private bool IsTicketOfUser(long idTicket)
        {
            // True only if the ticket exists and its supplier is one the current user may see.
            // Edit, History and the edit path of CreateQuery use it to refuse other users'
            // tickets.
            DataTable dtTicket = new TicketBusiness(false).SelectOne(idTicket);
            return dtTicket != null && dtTicket.Rows.Count > 0 &&
                new CustomAuthorizeUserAttribute().CustomIsSupplierOfUser(User.Identity.GetUserId(), dtTicket.Rows[0]["IdSupplier"].ToString());
        }

        /// <summary>
        /// A static field is shared by every controller instance, request and user. CreateQuery
        /// (GET) and Edit replace it with a new empty list.
        /// </summary>
        public static List<PritadorDocumentTicket> listdocument = new List<PritadorDocumentTicket>();    
    }
    #endregion
}
