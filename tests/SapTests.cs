// Tests of the SAP jobs (orders, receipts, invoices, order PDF) through the controllers, against the SAP stand-in
// (stubs/SapServer) started in-process on a free loopback port, with the settings urlWS* pointed at it.
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Web.Mvc;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Spreadsheet;
using MIROLIX.SGR.Web.WebSite.Areas.SGR.Authorize;
using MIROLIX.SGR.Web.WebSite.Areas.SGR.Comun;
using MIROLIX.SGR.Web.WebSite.Areas.SGR.Controller;
using MIROLIX.SGR.Web.WebSite.Areas.SGR.Models;
using MIROLIX.Stubs.Sap;
using Newtonsoft.Json;
using Xunit;
using static SGR.Tests.TestSite;

namespace SGR.Tests
{
    /// <summary>
    /// Runs against the document service started once by the static constructor; all tests read the
    /// same data, so the expected numbers below are that data's orders, receipts and invoices.
    /// </summary>
    public class SapTests
    {
        static SapTests()
        {
            // Binding port 0 lets the system pick a free port; the listener is stopped at once so
            // the service can bind that same port.
            TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            SapServer.Start(port);
            // All four endpoints share the port and differ only in the path, which ends in the
            // setting's own key.
            foreach (string key in new[] { "urlWSOC", "urlWSRecepcion", "urlWSFactura", "urlWSPDF" })
                SetAppSetting(key, "http://127.0.0.1:" + port + "/sap/" + key);
        }

        /// <summary>
        /// Casts the action's result to a JsonResult holding a DataTableAjax and returns its rows;
        /// any other result type throws, which fails the test.
        /// </summary>
        static string[][] Rows(ActionResult result) => ((FunctionComun.DataTableAjax)((JsonResult)result).Data).data.ToArray();
        /// <summary>
        /// Takes cell i of every row, e.g. column 0 gives the document numbers in the order the
        /// action returned them.
        /// </summary>
        static string[] Column(ActionResult result, int i) => Rows(result).Select(r => r[i]).ToArray();

        /// <summary>The data rows (below the header) of the first sheet of an .xlsx, as text.</summary>
        static string[][] Sheet(ActionResult result)
        {
            // The rows are materialized with ToArray inside the using, because the LINQ query is
            // lazy and would otherwise run after the document is closed; Skip(1) drops the header
            // row.
            using (SpreadsheetDocument xlsx = SpreadsheetDocument.Open(new MemoryStream(((FileContentResult)result).FileContents), false))
                return xlsx.WorkbookPart.WorksheetParts.First().Worksheet.Descendants<Row>().Skip(1)
                    .Select(r => r.Elements<Cell>().Select(c => c.InnerText).ToArray()).ToArray();
        }

        [Fact]
        public void OC_list_gives_one_row_per_order_of_the_supplier_organisation_and_dates()
        {
            // With the default company selected and no number filter, supplier S1's orders in the
            // date range come back.
            Assert.Equal(new[] { "4500001001", "4500001002", "4500001004", "4500001005" },
                Column(Controller<OCController>().FindTicket_tbl_ajax("", "", "2026-01-01", "2026-12-31", "S1"), 0));
            // Selecting the other company in the session narrows the same supplier to that
            // company's single order.
            Assert.Equal(new[] { "4500001006" }, Column(Controller<OCController>(company: Quasanix).FindTicket_tbl_ajax("", "", "2026-11-01", "2026-12-31", "S1"), 0));
            // A value in the first argument restricts the list to that order number.
            Assert.Equal(new[] { "4500001002" }, Column(Controller<OCController>().FindTicket_tbl_ajax("4500001002", "", "2026-01-01", "2026-12-31", "S1"), 0));
        }

        [Fact]
        public void OC_details_lists_the_lines_and_the_PDF_comes_only_for_the_suppliers_order()
        {
            OCController controller = Controller<OCController>();
            OCModels model = (OCModels)((ViewResult)controller.Details("4500001002", "76123456-0")).Model;
            Assert.Equal("Ferretería Los Andes Ltda", model.NameSupplier);
            string table = controller.ViewBag.Table;
            // Counts table rows by splitting on <tr>: n pieces mean n - 1 tags, so three rows give
            // four pieces.
            Assert.Equal(3, table.Split(new[] { "<tr>" }, StringSplitOptions.None).Length - 1);
            Assert.Contains("Chaleco reflectante", table);

            FileContentResult pdf = (FileContentResult)Controller<OCController>().ObtenerPDF("4500001004", "S1");
            // A PDF file starts with the ASCII bytes %PDF.
            Assert.Equal("%PDF", System.Text.Encoding.ASCII.GetString(pdf.FileContents, 0, 4));
            // Order 4500002001 belongs to supplier S2, so asking for it under S1 yields no file.
            Assert.Null(Controller<OCController>().ObtenerPDF("4500002001", "S1"));
        }

        [Fact]
        public void Excel_exports_hold_the_rows_asked_for()
        {
            // Order lines repeat their order number in column 2, hence Distinct; receipts and
            // invoices give one row per document, with the number in column 1.
            Assert.Equal(new[] { "4500002001", "4500002003" },
                Sheet(Controller<OCController>().ExportExcel("", "", "2026-01-01", "2026-12-31", "S2")).Select(r => r[2]).Distinct());
            Assert.Equal(new[] { "5000002001", "5000002003" },
                Sheet(Controller<RecepcionesController>().ExportExcel("", "", "2026-01-01", "2026-12-31", "S2")).Select(r => r[1]));
            Assert.Equal(new[] { "1262", "1263" },
                Sheet(Controller<FacturasController>().ExportExcel("S1", "0", "", "", "2026-12-01", "2027-01-31", "", "")).Select(r => r[1]));
        }

        [Fact]
        public void Receipts_are_filtered_and_shown()
        {
            Assert.Equal(new[] { "5000001002", "5000001003", "5000001005" },
                Column(Controller<RecepcionesController>().FindTicket_tbl_ajax("", "", "2026-06-01", "2026-12-31", "S1"), 0));
            Assert.Equal(new[] { "5000001002", "5000001003" },
                Column(Controller<RecepcionesController>().FindTicket_tbl_ajax("4500001002", "", "2026-01-01", "2026-12-31", "S1"), 0));
            RecepcionesModels model = (RecepcionesModels)((ViewResult)Controller<RecepcionesController>().Details("4500001004", "76123456-0")).Model;
            Assert.Equal("5000001005", model.NumDoc);
            Assert.Equal("$250,000.00", model.MontoRecep);
        }

        [Fact]
        public void Invoices_are_filtered_by_state_and_shown()
        {
            Assert.Equal(new[] { "1201", "1215" }, Column(Controller<FacturasController>().FindTicket_tbl_ajax("S1", "Pagada", "", "", "", "", "", ""), 0));
            Assert.Equal(new[] { "1263" }, Column(Controller<FacturasController>().FindTicket_tbl_ajax("S1", "En Proceso", "", "", "", "", "", ""), 0));
            // A state of 0 applies no state filter, so all five invoices of S1 are listed.
            Assert.Equal(5, Rows(Controller<FacturasController>().FindTicket_tbl_ajax("S1", "0", "", "", "", "", "", "")).Length);
            FacturasModels model = (FacturasModels)((ViewResult)Controller<FacturasController>().Details("1263", "S1", "33")).Model;
            Assert.Equal("En Proceso", model.Estado);
            Assert.Equal("$142,800.00", model.MontTotal);
        }

        [Fact]
        public void A_supplier_user_gets_the_documents_of_its_own_suppliers_only()
        {
            // Local helper that builds each controller as the supplier user, whose suppliers
            // include S1 but not S2.
            T Supplier<T>() where T : Controller, new() => Controller<T>(SupplierUserId, SupplierUserName);
            Assert.Equal(4, Rows(Supplier<OCController>().FindTicket_tbl_ajax("", "", "2026-01-01", "2026-12-31", "S1")).Length);
            // Another supplier yields no rows rather than an error, and so does S2's own number,
            // the one LoadSupplier shows before its name.
            Assert.Empty(Rows(Supplier<OCController>().FindTicket_tbl_ajax("", "", "2026-01-01", "2026-12-31", "S2")));
            Assert.Empty(Rows(Supplier<OCController>().FindTicket_tbl_ajax("", "", "2026-01-01", "2026-12-31", "96543210-8")));
            // Where denied access can't be shown as an empty list, the actions return null for
            // files and a model with blank fields for details.
            Assert.Null(Supplier<OCController>().ObtenerPDF("4500002001", "S2"));
            Assert.Null(Supplier<OCController>().ExportExcel("", "", "2026-01-01", "2026-12-31", "S2"));
            Assert.Null(((OCModels)((ViewResult)Supplier<OCController>().Details("4500002001", "96543210-8")).Model).NameSupplier);
            Assert.Empty(Rows(Supplier<RecepcionesController>().FindTicket_tbl_ajax("", "", "2026-01-01", "2026-12-31", "S2")));
            Assert.Null(Supplier<RecepcionesController>().ExportExcel("", "", "2026-01-01", "2026-12-31", "S2"));
            Assert.Null(((RecepcionesModels)((ViewResult)Supplier<RecepcionesController>().Details("4500002001", "96543210-8")).Model).NumDoc);
            Assert.Empty(Rows(Supplier<FacturasController>().FindTicket_tbl_ajax("S2", "0", "", "", "", "", "", "")));
            Assert.Null(Supplier<FacturasController>().ExportExcel("S2", "0", "", "", "", "", "", ""));
            Assert.Null(((FacturasModels)((ViewResult)Supplier<FacturasController>().Details("8801", "S2", "33")).Model).Folio);
            Assert.Empty(Rows(Supplier<TicketController>().FindOC_tbl_ajax("", "", "", "", "S2")));
            Assert.Empty(Rows(Supplier<TicketController>().FindFactura_tbl_ajax("S2", "", "", "", "", "", "", "")));
            Assert.Empty(Rows(Supplier<TicketController>().FindRecepcion_tbl_ajax("", "", "", "", "S2")));
        }

        [Fact]
        public void LoadSupplier_answers_select2_with_the_users_suppliers()
        {
            // LoadSupplier is AllowAnonymous: the roles it checks are those the authorize filter loaded on the user's last page.
            FacturasController index = Controller<FacturasController>();
            // listPermission is static, so it is emptied first; the filter then runs for the real
            // Index action, as a page visit would, and fills it for the staff user.
            CustomAuthorizeUserAttribute.listPermission.Clear();
            new CustomAuthorizeUserAttribute().OnAuthorization(new AuthorizationContext(index.ControllerContext,
                new ReflectedActionDescriptor(typeof(FacturasController).GetMethod("Index"), "Index", new ReflectedControllerDescriptor(typeof(FacturasController)))));
            // LoadSupplier returns a JSON string in select2's results format; the search term here
            // matches a single supplier.
            ResponseDataSelect2 staff = JsonConvert.DeserializeObject<ResponseDataSelect2>(Controller<FacturasController>().LoadSupplier("Pac"));
            Assert.Equal("S2", staff.results.Single().id);
            Assert.Equal("96543210-8 Transportes Pacífico S.A.", staff.results[0].text);
            ResponseDataSelect2 supplier = JsonConvert.DeserializeObject<ResponseDataSelect2>(
                Controller<FacturasController>(SupplierUserId, SupplierUserName).LoadSupplier(""));
            // An empty term lists every supplier the user may see, which for the supplier user is
            // S1 alone.
            Assert.Equal(new[] { "S1" }, supplier.results.Select(r => r.id));
        }

        [Fact]
        public void Ticket_searches_list_the_documents_asked_for()
        {
            string[][] lines = Rows(Controller<TicketController>().FindOC_tbl_ajax("4500001002", "", "", "", "S1"));
            // Searching by an order number returns that order's lines, with the item description
            // in column 2.
            Assert.Equal(new[] { "Guante de seguridad nitrilo", "Casco de seguridad blanco", "Chaleco reflectante" }, lines.Select(l => l[2]));
            // The seventh argument filters the invoices; three of S1's invoices match it.
            Assert.Equal(new[] { "1201", "1230", "1262" },
                Column(Controller<TicketController>().FindFactura_tbl_ajax("S1", "", "", "", "", "", "Transferencia", ""), 0));
            Assert.Equal(new[] { "5000001005", "5000001006" },
                Column(Controller<TicketController>().FindRecepcion_tbl_ajax("", "", "2026-12-01", "2026-12-31", "S1"), 0));
        }
    }
}
