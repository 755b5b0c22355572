/*
 * Exercises the ticket controller end to end: opening, editing, questions and answers, state
 * changes, search, export and attachments. Results are checked through the controllers' output and
 * through direct queries on the test database. CreateTicket repeats the page flow on one
 * FakeSession: the GET CreateQuery, the upload of a mocked PNG, then the posted form, since
 * uploads are kept in the session until the ticket is saved. Find and Paging call the search
 * action with a DataTables-style paging form, limited to tickets made today. Tickets stay in the
 * shared database, so new ids are read as MAX(IdTicket) with tests running one at a time.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Data;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Web;
using System.Web.Mvc;
using DocumentFormat.OpenXml.Packaging;
using MIROLIX.Core.Data;
using MIROLIX.SGR.Entities;
using MIROLIX.SGR.Web.WebSite.Areas.SGR.Comun;
using MIROLIX.SGR.Web.WebSite.Areas.SGR.Controller;
using MIROLIX.SGR.Web.WebSite.Areas.SGR.Models;
using Moq;
using Xunit;
using static SGR.Tests.TestSite;

namespace SGR.Tests
{
    public class TicketTests
    {
        // Two purchase orders as the ticket form posts them: 17 fields separated by ';', the document type last.
        const string TwoOrders = "4500000101;ZNB;Orden;4500000101;2026-11-20;2026-12-05;$1,250,000.00;;;;2026-12-20;;;;;;2|" +
                                 "4500000102;ZNB;Orden;4500000102;2026-11-22;;$80,000.00;;;;;;;;;;2|";

        /// <summary>
        /// Encodes a blank 2 by 2 bitmap as PNG, giving a small real image whose byte length is
        /// compared after saving.
        /// </summary>
        static byte[] Png()
        {
            using (Bitmap bitmap = new Bitmap(2, 2))
            using (MemoryStream stream = new MemoryStream())
            {
                bitmap.Save(stream, ImageFormat.Png);
                return stream.ToArray();
            }
        }

        /// <summary>
        /// Mocks a one-file upload in which Count is 1 and only index 0 is set up. The stream is
        /// made once, so the file can be read a single time.
        /// </summary>
        static HttpFileCollectionBase Files(string name, byte[] content, string type = "image/png")
        {
            Mock<HttpPostedFileBase> file = new Mock<HttpPostedFileBase>();
            file.Setup(f => f.FileName).Returns(name);
            file.Setup(f => f.ContentType).Returns(type);
            file.Setup(f => f.ContentLength).Returns(content.Length);
            file.Setup(f => f.InputStream).Returns(new MemoryStream(content));
            Mock<HttpFileCollectionBase> files = new Mock<HttpFileCollectionBase>();
            files.Setup(f => f.Count).Returns(1);
            files.Setup(f => f[0]).Returns(file.Object);
            return files.Object;
        }

        /// <summary>Opens a ticket as the supplier's user (or staff) does: the new-ticket page, a photo uploaded, the form posted.</summary>
        internal static long CreateTicket(string body, string documents = TwoOrders, string supplier = "S1", string userId = SupplierUserId, string userName = SupplierUserName)
        {
            FakeSession session = new FakeSession();
            // Uses the same session throughout, so the file uploaded next and the final POST both
            // find the state the GET left there.
            Controller<TicketController>(userId, userName, session: session).CreateQuery();
            // The ';' in the name is dropped when the file is stored, so the attachment is saved
            // as foto1.png.
            Controller<TicketController>(userId, userName, files: Files("foto;1.png", Png()), session: session).Upload();
            NameValueCollection form = new NameValueCollection { { "Body", body }, { "DocumentDataArray", documents } };
            TicketController controller = Controller<TicketController>(userId, userName, form: form, session: session);
            // IdTicket 0 marks a new ticket; a successful save redirects to the Ticket controller.
            RedirectToRouteResult result = (RedirectToRouteResult)controller.CreateQuery(
                new TicketModels { IdTicket = 0, SupplierRut = supplier, IdPriority = 3, Body = body });
            Assert.Equal("Ticket", result.RouteValues["controller"]);
            // The new ticket's id is the highest in the table, which holds only because tests
            // don't run in parallel.
            return Convert.ToInt64(Database.Select("SELECT MAX(IdTicket) FROM Ticket").Rows[0][0]);
        }

        static string[][] Find(NameValueCollection paging, string status = "0", string supplier = "0", string contain = "")
        {
            TicketController controller = Controller<TicketController>(form: paging);
            // Yesterday and today, in dd/MM/yyyy, bound the creation date, so only tickets from
            // the current day can match; the string 0 leaves the other filters off.
            JsonResult result = (JsonResult)controller.FindTicket_tbl_ajax(DateTime.Today.AddDays(-1).ToString("dd/MM/yyyy"),
                DateTime.Today.ToString("dd/MM/yyyy"), contain, "", "0", status, "0", "0", supplier);
            FunctionComun.DataTableAjax data = (FunctionComun.DataTableAjax)result.Data;
            // Every call requires recordsFiltered to equal recordsTotal, including calls with a
            // search value.
            Assert.Equal(data.recordsTotal, data.recordsFiltered);
            return data.data.ToArray();
        }

        static NameValueCollection Paging(int start, int length, string column = "1", string dir = "desc", string search = "")
        {
            // The keys follow the DataTables server-side request: start is the offset, length the
            // page size, and order[0] the sort column index and direction.
            return new NameValueCollection { { "draw", "3" }, { "start", start.ToString() }, { "length", length.ToString() },
                { "order[0][column]", column }, { "order[0][dir]", dir }, { "search[value]", search } };
        }

        [Fact]
        public void CreateQuery_saves_the_ticket_its_documents_attachment_and_first_message()
        {
            long id = CreateTicket("Diferencia de montos en las órdenes");
            DataTable ticket = Database.Select("SELECT * FROM Ticket WHERE IdTicket = @p0", id);
            Assert.Equal("S1", ticket.Rows[0]["IdSupplier"]);
            // A new ticket starts in status 2; a staff answer moves it to 3, and a supplier
            // question moves it back to 2.
            Assert.Equal(2L, ticket.Rows[0]["IdStatus"]);
            Assert.Equal(Dalvozo, ticket.Rows[0]["IdCompany"]);
            // Each order in the posted list becomes one DocumentTicket row holding its number.
            Assert.Equal(new object[] { 4500000101L, 4500000102L },
                Database.Select("SELECT Number FROM DocumentTicket WHERE IdTicket = @p0 ORDER BY Number", id).Rows.Cast<DataRow>().Select(r => r[0]));
            DataTable attachment = Database.Select("SELECT FileName, FileContent FROM Attachment WHERE IdTicket = @p0", id);
            Assert.Equal("foto1.png", attachment.Rows[0]["FileName"]);
            Assert.Equal(Png().Length, ((byte[])attachment.Rows[0]["FileContent"]).Length);
            Assert.Equal("Diferencia de montos en las órdenes",
                Database.Select("SELECT Message FROM Tracking WHERE IdTicket = @p0", id).Rows[0][0]);

            // Only two fields are posted where 17 are expected, so saving fails, an error is left
            // in TempData and no ticket is added, as the unchanged highest id shows.
            NameValueCollection broken = new NameValueCollection { { "Body", "Sin tipo" }, { "DocumentDataArray", "4500000101;ZNB|" } };
            TicketController controller = Controller<TicketController>(SupplierUserId, SupplierUserName, form: broken);
            Assert.IsType<RedirectToRouteResult>(controller.CreateQuery(new TicketModels { SupplierRut = "S1", IdPriority = 3, Body = "Sin tipo" }));
            Assert.Equal("Un error se produjo al guardar", controller.TempData["ResultErrorMessage"]);
            Assert.Equal(id, Convert.ToInt64(Database.Select("SELECT MAX(IdTicket) FROM Ticket").Rows[0][0]));
        }

        [Fact]
        public void CreateQuery_GET_lists_the_documents_chosen_in_a_search()
        {
            // Here fields are separated by '|' and documents by ';', the reverse of the posted
            // DocumentDataArray; the sixth field becomes FechaEntrega.
            NameValueCollection query = new NameValueCollection { { "document", "4500000101" }, { "rutSupplier", "S1" }, { "idDocumentType", "2" },
                { "details", "4500000101|ZNB||4500000101|2026-11-20|2026-12-05|$1,250,000.00||||||||||;4500000102|ZNB||4500000102|2026-11-22||$80,000.00||||||||||;" } };
            TicketController controller = Controller<TicketController>(form: query);
            TicketModels model = (TicketModels)((ViewResult)controller.CreateQuery()).Model;
            Assert.Equal(2, model.IdDocumentType);
            List<PritadorDocumentTicket> documents = controller.ViewBag.ListDocumentSelected;
            Assert.Equal(new long[] { 4500000101, 4500000102 }, documents.Select(d => d.Number));
            Assert.Equal(new DateTime(2026, 12, 5), documents[0].FechaEntrega);
        }

        [Fact]
        public void Edit_shows_the_ticket_with_its_documents_and_attachments()
        {
            long id = CreateTicket("Consulta por fechas");
            FakeSession session = new FakeSession();
            TicketController controller = Controller<TicketController>(SupplierUserId, SupplierUserName, session: session);
            ViewResult view = (ViewResult)controller.Edit(id);
            TicketModels model = (TicketModels)view.Model;
            // Edit reuses the CreateQuery view, filled from the saved ticket.
            Assert.Equal("CreateQuery", view.ViewName);
            Assert.Equal(new object[] { "S1", 3, 2, "Consulta por fechas" }, new object[] { model.SupplierRut, model.IdPriority, model.Status, model.Body });
            Assert.False((bool)controller.ViewBag.PermissionEdit);
            List<PritadorDocumentTicket> documents = controller.ViewBag.ListDocumentSelected;
            // The dates come from the posted order fields: the fifth is FechaOC and the eleventh
            // FechaVencimiento. The second order leaves its eleventh field empty, so its
            // FechaVencimiento is null.
            Assert.Equal(new DateTime(2026, 11, 20), documents[0].FechaOC);
            Assert.Equal(new DateTime(2026, 12, 20), documents[0].FechaVencimiento);
            Assert.Null(documents[1].FechaVencimiento);
            // Edit loads the saved attachments into the session under ListAttachment followed by
            // the user id, the same list that Upload and DeleteAllAttachment work on.
            List<PritadorAttachment> attachments = (List<PritadorAttachment>)session["ListAttachment" + SupplierUserId];
            Assert.Equal("foto1.png", attachments.Single().FileName);
        }

        [Fact]
        public void Saving_an_edited_ticket_replaces_its_text_documents_and_attachments()
        {
            long id = CreateTicket("Texto original");
            FakeSession session = new FakeSession();
            // Edit fills the session with the stored attachment and DeleteAllAttachment empties
            // it, so saving leaves the ticket with none.
            Controller<TicketController>(SupplierUserId, SupplierUserName, session: session).Edit(id);
            Controller<TicketController>(SupplierUserId, SupplierUserName, session: session).DeleteAllAttachment();
            // Split('|') on TwoOrders gives the two orders and an empty tail; index 1 is the
            // second order, and the trailing '|' is put back.
            NameValueCollection form = new NameValueCollection { { "Body", "Texto corregido" }, { "DocumentDataArray", TwoOrders.Split('|')[1] + "|" } };
            TicketController controller = Controller<TicketController>(SupplierUserId, SupplierUserName, form: form, session: session);
            Assert.IsType<RedirectToRouteResult>(controller.CreateQuery(
                new TicketModels { IdTicket = id, SupplierRut = "S1", IdPriority = 1, Status = 2, Body = "Texto corregido" }));
            DataTable ticket = Database.Select("SELECT Description, IdPriority FROM Ticket WHERE IdTicket = @p0", id);
            Assert.Equal(new object[] { "Texto corregido", 1L }, ticket.Rows[0].ItemArray);
            Assert.Equal(new object[] { 4500000102L }, Database.Select("SELECT Number FROM DocumentTicket WHERE IdTicket = @p0", id).Rows.Cast<DataRow>().Select(r => r[0]));
            Assert.Equal(0L, Database.Select("SELECT COUNT(*) FROM Attachment WHERE IdTicket = @p0", id).Rows[0][0]);
        }

        [Fact]
        public void Questions_and_answers_move_the_ticket_and_show_in_its_history()
        {
            long id = CreateTicket("¿Cuándo se paga la orden?");
            NameValueCollection answer = new NameValueCollection { { "IdTicket", id.ToString() }, { "Pregunta", "Se paga el viernes" } };
            // The default user is staff, whose answer returns OK and moves the ticket to status 3.
            Assert.Equal("OK", Controller<TicketController>(form: answer).SaveQuestion());
            Assert.Equal(3L, Database.Select("SELECT IdStatus FROM Ticket WHERE IdTicket = @p0", id).Rows[0][0]);

            NameValueCollection question = new NameValueCollection { { "IdTicket", id.ToString() }, { "Pregunta", "¿Y la <b>segunda</b> orden?" } };
            TicketController supplier = Controller<TicketController>(SupplierUserId, SupplierUserName, form: question);
            Assert.Equal("OK", supplier.SaveQuestion());
            Assert.Equal("La pregunta se guardó con éxito", supplier.TempData["ResultSuccessMessage"]);
            Assert.Equal(2L, Database.Select("SELECT IdStatus FROM Ticket WHERE IdTicket = @p0", id).Rows[0][0]);

            TicketController history = Controller<TicketController>();
            // An unknown ticket id makes SaveQuestion return Error instead of throwing.
            Assert.Equal("Error", Controller<TicketController>(form: new NameValueCollection { { "IdTicket", "999999" }, { "Pregunta", "?" } }).SaveQuestion());
            Assert.Equal("History", ((ViewResult)history.History(id)).ViewName);
            string html = history.ViewBag.Texto;
            // Message text is HTML-encoded in the history, so markup posted in a question shows as
            // text.
            Assert.Contains("la &lt;b&gt;segunda&lt;/b&gt; orden", html);
            Assert.DoesNotContain("<b>segunda", html);
            html = HttpUtility.HtmlDecode(html);
            // After decoding, the opening message comes before the answer, so the history is in
            // posting order.
            Assert.True(html.IndexOf("¿Cuándo se paga la orden?") < html.IndexOf("Se paga el viernes"));
            Assert.Contains("<span class=\"fa fa-comment text-info\"></span>", html);
            Assert.Contains("Respondido", html);
            Assert.Contains("<b>Usuario:</b> Ana Staff", html);
        }

        [Fact]
        public void A_supplier_user_reaches_only_the_tickets_of_its_suppliers()
        {
            long other = CreateTicket("Consulta de otro proveedor", supplier: "S2", userId: StaffId, userName: StaffName);
            NameValueCollection question = new NameValueCollection { { "IdTicket", other.ToString() }, { "Pregunta", "¿Y esto?" } };
            // A supplier user asking on another supplier's ticket gets Error and no tracking row
            // is added; the single row left is the opening message.
            Assert.Equal("Error", Controller<TicketController>(SupplierUserId, SupplierUserName, form: question).SaveQuestion());
            Assert.Equal(1L, Database.Select("SELECT COUNT(*) FROM Tracking WHERE IdTicket = @p0", other).Rows[0][0]);
            Assert.IsType<RedirectToRouteResult>(Controller<TicketController>(SupplierUserId, SupplierUserName).Edit(other));
            Assert.IsType<RedirectToRouteResult>(Controller<TicketController>(SupplierUserId, SupplierUserName).History(other));

            NameValueCollection form = new NameValueCollection { { "Body", "Mío" }, { "DocumentDataArray", TwoOrders } };
            // Opening a ticket for S2 and saving over the other supplier's ticket are both
            // refused: the form view comes back with an error.
            foreach (TicketModels model in new[] { new TicketModels { SupplierRut = "S2", IdPriority = 3, Body = "Mío" },
                new TicketModels { IdTicket = other, SupplierRut = "S1", IdPriority = 3, Status = 2, Body = "Mío" } })
            {
                TicketController controller = Controller<TicketController>(SupplierUserId, SupplierUserName, form: form);
                Assert.IsType<ViewResult>(controller.CreateQuery(model));
                Assert.Equal("Un error se produjo al guardar", controller.TempData["ResultErrorMessage"]);
            }
            // The highest ticket and its fields are unchanged, so neither refused save wrote
            // anything.
            Assert.Equal(new object[] { other, "S2", "Consulta de otro proveedor" },
                Database.Select("SELECT MAX(IdTicket), IdSupplier, Description FROM Ticket").Rows[0].ItemArray);

            // Ids are passed as a comma-led list; the other supplier's ticket is left out of the
            // sheet.
            FileContentResult file = (FileContentResult)Controller<TicketController>(SupplierUserId, SupplierUserName).ExportExcel("," + other);
            using (SpreadsheetDocument document = SpreadsheetDocument.Open(new MemoryStream(file.FileContents), false))
                Assert.DoesNotContain(document.WorkbookPart.WorksheetParts.Single().Worksheet.Descendants<DocumentFormat.OpenXml.Spreadsheet.Cell>(),
                    c => c.InnerText == other.ToString());
        }

        [Fact]
        public void OnChangeState_changes_each_chosen_ticket_and_reports_the_ones_that_fail()
        {
            long first = CreateTicket("Primera"), second = CreateTicket("Segunda");
            // The reply joins one part per id, each tagged Correcto*-* or Error*-*. Id 999999 has
            // no ticket and fails without stopping the others.
            string answer = Controller<TicketController>().OnChangeState("5", "," + first + "," + second + ",999999");
            Assert.Contains("Correcto*-* Ticket N° <b>" + first + "</b> cambió con éxito", answer);
            Assert.Contains("Correcto*-* Ticket N° <b>" + second + "</b>", answer);
            Assert.Contains("Error*-* <b>999999:</b>", answer);
            Assert.Equal(5L, Database.Select("SELECT IdStatus FROM Ticket WHERE IdTicket = @p0", second).Rows[0][0]);
            // An empty id list is answered with a single error.
            Assert.Equal("Error*-* no se seleccionó documento", Controller<TicketController>().OnChangeState("5", ""));
        }

        [Fact]
        public void FindTicket_tbl_ajax_filters_orders_and_pages_the_tickets()
        {
            long first = CreateTicket("Factura sin recepción"), second = CreateTicket("Otra consulta sobre 4500000777");
            // Moving the second ticket to status 4 lets the state filter pick it out alone.
            Controller<TicketController>().OnChangeState("4", "," + second);

            string[][] rows = Find(Paging(0, 1), status: "4", supplier: "S1");
            Assert.Equal(second.ToString(), rows.Single()[1]);
            // Columns 2 to 8 give the priority, the state name, the creation day, the user, the
            // document kind, and the supplier's number and name.
            Assert.Equal(new[] { "Alta", "En revisión", DateTime.Today.ToString("dd-MM-yyyy"), "Pedro Proveedor", "OC", "76123456-0", "Ferretería Los Andes Ltda" },
                rows[0].Skip(2).Take(7));

            Assert.Equal(second.ToString(), Find(Paging(0, 10), contain: "4500000777").Single()[1]);
            Assert.Empty(Find(Paging(0, 10), supplier: "S2", contain: "4500000777"));
            // Sorted ascending on column 1, which holds the ticket id, the first row has the
            // smaller id.
            string[][] ascending = Find(Paging(0, 2, "1", "asc", "Ferretería"));
            Assert.True(long.Parse(ascending[0][1]) < long.Parse(ascending[1][1]));
            // Descending, with offset 1 and page size 1, the query returns the second-newest
            // matching ticket, which is first because second was created after it.
            Assert.Equal(first.ToString(), Find(Paging(1, 1, "1", "desc", "Ferretería"))[0][1]);
            // With no dates and the ticket id as the fourth argument, only that ticket is found.
            JsonResult undated = (JsonResult)Controller<TicketController>(form: Paging(0, 10)).FindTicket_tbl_ajax("", "", "", first.ToString(), "0", "0", "0", "0", "0");
            Assert.Equal(first.ToString(), ((FunctionComun.DataTableAjax)undated.Data).data.Single()[1]);
        }

        [Fact]
        public void ExportExcel_writes_the_chosen_tickets()
        {
            long first = CreateTicket("Exportar uno"), second = CreateTicket("Exportar dos");
            FileContentResult file = (FileContentResult)Controller<TicketController>().ExportExcel("," + first + "," + second);
            Assert.Equal("application/vnd.openxmlformats-officedocument.spreadsheetml.sheet", file.ContentType);
            using (SpreadsheetDocument document = SpreadsheetDocument.Open(new MemoryStream(file.FileContents), false))
            {
                List<string> cells = document.WorkbookPart.WorksheetParts.Single().Worksheet.Descendants<DocumentFormat.OpenXml.Spreadsheet.Cell>()
                    .Select(c => c.InnerText).ToList();
                // The first cell is the header Ticket, and the data cells hold the ids and bodies.
                Assert.Equal("Ticket", cells[0]);
                Assert.Contains(first.ToString(), cells);
                Assert.Contains("Exportar dos", cells);
                Assert.Equal("Órdenes de compra", document.WorkbookPart.Workbook.Descendants<DocumentFormat.OpenXml.Spreadsheet.Sheet>().Single().Name.Value);
            }
        }

        [Fact]
        public void Attachments_are_uploaded_listed_downloaded_and_deleted_in_the_session()
        {
            FakeSession session = new FakeSession();
            Controller<TicketController>(session: session).CreateQuery();
            Controller<TicketController>(files: Files("uno.png", Png()), session: session).Upload();
            byte[] pdf = System.Text.Encoding.ASCII.GetBytes("%PDF-1.4\n%%EOF\n");
            Controller<TicketController>(files: Files("dos.pdf", pdf, "application/pdf"), session: session).Upload();
            TicketController controller = Controller<TicketController>(session: session);

            // The list is serialized so it can be compared as JSON; the ids follow upload order.
            string json = Newtonsoft.Json.JsonConvert.SerializeObject(((JsonResult)controller.GetAttachments()).Data);
            Assert.Equal("{\"files\":[{\"id\":1,\"name\":\"uno.png\",\"size\":50,\"tipo\":1},{\"id\":2,\"name\":\"dos.pdf\",\"size\":50,\"tipo\":1}]}", json);
            Assert.Equal(pdf, controller.DownloadFileByName("dos.pdf").FileContents);
            // DeleteAttachment returns the deleted name, and the file can no longer be downloaded.
            Assert.Equal("uno.png", controller.DeleteAttachment("uno.png"));
            Assert.Null(controller.DownloadFileByName("uno.png"));
            controller.DeleteAllAttachment();
            // The session list stays in place, empty, under the staff user's key.
            Assert.Empty((List<PritadorAttachment>)session["ListAttachment" + StaffId]);
        }
    }
}
