// SAP stand-in: answers on 127.0.0.1, in place of SAP, the four web services that the SGR area calls through
// src/WS* (SOAP 1.1, document/literal, namespace urn:sap-com:document:sap:rfc:functions): purchase orders
// ZMM_WS_VER_ORDENES_COMPRA, goods receipts ZMM_WS_RECEPCION_MAT_SERV, received invoices ZSD_WS_FACTURAS_RECIBIDAS
// and an order's PDF ZMM_WS_PDF_OC (written with PDFsharp and the DejaVu Sans font of Debian's fonts-dejavu-core).
// The records come from SapData.xml; every input field that is not empty filters them, dates are yyyy-MM-dd
// (ranges inclusive). One prefix serves every URL: the operation is the body's first element. A request it cannot
// read gets a SOAP Fault (HTTP 500).  Usage: SapServer.exe <port> [dataFile]
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using System.Xml.Linq;
using PdfSharp.Drawing;
using PdfSharp.Fonts;
using PdfSharp.Pdf;

namespace MIROLIX.Stubs.Sap
{
    public static class SapServer
    {
        static readonly XNamespace Soap = "http://schemas.xmlsoap.org/soap/envelope/", Rfc = "urn:sap-com:document:sap:rfc:functions";
        static readonly string[] OcFields = "NUMOC POSOC TIPOC RUTPROV NOMPROV FECHAOC FECHAEN TXTMAT CANTI UNID PRECNT MONEDA MONTOC SALDOC AFEXE LUGENTR ESTOC".Split(' '),
            RecFields = "TIDOC NUDOC LIFNR NAME1 LGORT KWERT EBELN CPUDT".Split(' '),
            FacFields = "BUKRS TIDOC XBLNR LIFNR NAME1 BLDAT FVENC AFECTO EXENTO MONIVA MONIMP WRTBR SALDO ESTADO FPAGO TPAGO BELNR".Split(' ');
        static readonly CultureInfo Inv = CultureInfo.InvariantCulture;
        static List<Dictionary<string, string>> orderLines, receipts, invoices;

        public static void Main(string[] args)
        {
            if (args.Length == 0) { Console.WriteLine("Uso: SapServer.exe <puerto> [archivo de datos]"); return; }
            HttpListener listener = Start(int.Parse(args[0]), args.Length > 1 ? args[1] : null);
            Console.WriteLine("SAP stand-in: " + listener.Prefixes.First());
            Thread.Sleep(Timeout.Infinite);
        }

        /// <summary>Answers on http://127.0.0.1:port/ with the records of dataFile (SapData.xml beside this program by default).</summary>
        public static HttpListener Start(int port, string dataFile = null)
        {
            Load(XElement.Load(dataFile ?? Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "SapData.xml")));
            if (GlobalFontSettings.FontResolver == null) GlobalFontSettings.FontResolver = new DejaVu();
            HttpListener listener = new HttpListener();
            listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
            listener.Start();
            new Thread(() =>
            {
                while (listener.IsListening)
                {
                    HttpListenerContext context;
                    try { context = listener.GetContext(); } catch (Exception) { break; }
                    ThreadPool.QueueUserWorkItem(_ => Answer(context));
                }
            }) { IsBackground = true }.Start();
            return listener;
        }

        static Dictionary<string, string> Fields(XElement e, Dictionary<string, string> with = null)
        {
            Dictionary<string, string> d = with == null ? new Dictionary<string, string>() : new Dictionary<string, string>(with);
            foreach (XAttribute a in e.Attributes()) d[a.Name.LocalName] = a.Value;
            return d;
        }

        static string Sum(IEnumerable<decimal> values) => values.Sum().ToString(Inv);
        static decimal Num(Dictionary<string, string> d, string name) => d.ContainsKey(name) ? decimal.Parse(d[name], Inv) : 0;

        static void Load(XElement data)
        {
            Dictionary<string, string> names = data.Elements("prov").ToDictionary(p => (string)p.Attribute("RUT"), p => (string)p.Attribute("NAME"));
            orderLines = new List<Dictionary<string, string>>();
            foreach (XElement oc in data.Elements("oc"))
            {
                Dictionary<string, string> order = Fields(oc);
                order["NOMPROV"] = names[order["RUTPROV"]];
                order["MONEDA"] = "CLP";
                List<Dictionary<string, string>> lines = oc.Elements("l").Select(l => Fields(l, order)).ToList();
                string total = Sum(lines.Select(l => Num(l, "CANTI") * Num(l, "PRECNT")));
                for (int i = 0; i < lines.Count; i++) { lines[i]["POSOC"] = ((i + 1) * 10).ToString("00000"); lines[i]["MONTOC"] = total; }
                orderLines.AddRange(lines);
            }
            receipts = data.Elements("rec").Select(r => Fields(r)).ToList();
            foreach (Dictionary<string, string> r in receipts)
            {
                Dictionary<string, string> order = orderLines.First(l => l["NUMOC"] == r["EBELN"]);
                r["LIFNR"] = order["RUTPROV"]; r["NAME1"] = order["NOMPROV"]; r["ORG"] = order["ORG"];
            }
            invoices = data.Elements("fac").Select(f => Fields(f)).ToList();
            foreach (Dictionary<string, string> f in invoices)
            {
                f["NAME1"] = names[f["LIFNR"]];
                f["EXENTO"] = Sum(new[] { Num(f, "EXENTO") });
                f["MONIMP"] = Sum(new[] { Num(f, "MONIMP") });
                f["MONIVA"] = Sum(new[] { Math.Round(Num(f, "AFECTO") * 0.19m) });
                f["WRTBR"] = Sum(new[] { "AFECTO", "EXENTO", "MONIVA", "MONIMP" }.Select(n => Num(f, n)));
                f["SALDO"] = f["ESTADO"] == "Pagada" ? "0" : f["WRTBR"];
            }
        }

        static void Answer(HttpListenerContext context)
        {
            XElement body;
            try
            {
                body = Operation(XDocument.Load(context.Request.InputStream).Root.Element(Soap + "Body").Elements().First());
                context.Response.StatusCode = 200;
            }
            catch (Exception ex)
            {
                body = new XElement(Soap + "Fault", new XElement("faultcode", "soap-env:Client"),
                    new XElement("faultstring", "Solicitud no válida: " + ex.Message));
                context.Response.StatusCode = 500;
            }
            XElement envelope = new XElement(Soap + "Envelope", new XAttribute(XNamespace.Xmlns + "soap-env", Soap),
                new XElement(Soap + "Header"), new XElement(Soap + "Body", body));
            byte[] bytes = Encoding.UTF8.GetBytes("<?xml version=\"1.0\" encoding=\"utf-8\"?>" + envelope.ToString(SaveOptions.DisableFormatting));
            context.Response.ContentType = "text/xml; charset=utf-8";
            context.Response.ContentLength64 = bytes.Length;
            context.Response.OutputStream.Write(bytes, 0, bytes.Length);
            context.Response.Close();
        }

        /// <summary>An empty filter matches all; otherwise the value must equal it (case aside).</summary>
        static bool Is(string filter, string value) => filter == "" || string.Equals(filter, value, StringComparison.OrdinalIgnoreCase);

        /// <summary>Whether the date lies within the range (inclusive; an empty bound is open).</summary>
        static bool Within(string date, string from, string to)
            => (from == "" && to == "") || (date != "" && (from == "" || string.CompareOrdinal(date, from) >= 0) && (to == "" || string.CompareOrdinal(date, to) <= 0));

        static XElement Operation(XElement request)
        {
            if (request.Name.Namespace != Rfc) throw new ArgumentException("espacio de nombres desconocido " + request.Name.NamespaceName);
            Func<string, string> input = name => ((string)request.Element(name) ?? "").Trim();
            foreach (XElement date in request.Elements().Where(e => e.Name.LocalName.StartsWith("I_F") || e.Name.LocalName.EndsWith("DAT")))
                if (date.Value.Trim() != "" && !DateTime.TryParseExact(date.Value.Trim(), "yyyy-MM-dd", Inv, DateTimeStyles.None, out DateTime _))
                    throw new ArgumentException(date.Name.LocalName + " no es una fecha aaaa-mm-dd: " + date.Value);
            string operation = request.Name.LocalName;
            switch (operation)
            {
                case "ZMM_WS_VER_ORDENES_COMPRA":
                    return Table(operation, "E_TABLA", OcFields, orderLines.Where(l => Is(input("I_RUTPROV"), l["RUTPROV"]) && Is(input("I_NUMOC"), l["NUMOC"])
                        && Is(input("I_ORGCOMP"), l["ORG"]) && Within(l["FECHAOC"], input("I_FECHAD"), input("I_FECHAH"))).ToList());
                case "ZMM_WS_RECEPCION_MAT_SERV":
                    return Table(operation, "T_SALIDA", RecFields, receipts.Where(r => Is(input("I_LIFNR"), r["LIFNR"]) && Is(input("I_EBELN"), r["EBELN"])
                        && Is(input("I_EKORG"), r["ORG"]) && Within(r["CPUDT"], input("I_AEDAT"), input("I_BEDAT"))).ToList());
                case "ZSD_WS_FACTURAS_RECIBIDAS":
                    return Table(operation, "T_SALIDA", FacFields, invoices.Where(f => Is(input("I_LIFNR"), f["LIFNR"]) && Is(input("I_BUKRS"), f["BUKRS"])
                        && Is(input("I_XBLNR"), f["XBLNR"]) && Is(input("I_ESTADO"), f["ESTADO"]) && Is(input("I_TPAGO"), f["TPAGO"])
                        && Within(f.ContainsKey("FPAGO") ? f["FPAGO"] : "", input("I_FPAGO1"), input("I_FPAGO2"))
                        && Within(f["FVENC"], input("I_FVENC1"), input("I_FVENC2"))).ToList());
                case "ZMM_WS_PDF_OC":
                    string number = input("I_EBELN"), rut = input("I_LIFNR");
                    List<Dictionary<string, string>> lines = orderLines.Where(l => l["NUMOC"] == number && Is(rut, l["RUTPROV"])).ToList();
                    return new XElement(Rfc + (operation + "Response"), new XAttribute(XNamespace.Xmlns + "n0", Rfc),
                        new XElement("E_RESULTADO", lines.Count > 0 ? "S" : "E"),
                        new XElement("E_RESULTADO_OBS", lines.Count > 0 ? "PDF de la orden de compra " + number
                            : "La orden de compra " + number + " no existe" + (rut == "" ? "" : " para el proveedor " + rut)),
                        new XElement("E_XSTRING", lines.Count > 0 ? Convert.ToBase64String(Pdf(lines)) : ""));
            }
            throw new ArgumentException("operación desconocida " + operation);
        }

        static XElement Table(string operation, string table, string[] fields, List<Dictionary<string, string>> rows) =>
            new XElement(Rfc + (operation + "Response"), new XAttribute(XNamespace.Xmlns + "n0", Rfc), new XElement(table,
                rows.Select(r => new XElement("item", fields.Select(n => new XElement(n, r.ContainsKey(n) ? r[n] : ""))))));

        static readonly object pdfLock = new object();

        /// <summary>A one-page PDF of the order: its number, supplier, dates, lines and amount.</summary>
        static byte[] Pdf(List<Dictionary<string, string>> lines)
        {
            Dictionary<string, string> o = lines[0];
            CultureInfo cl = new CultureInfo("es-CL");
            Func<decimal, string> pesos = n => "$ " + n.ToString("N0", cl);
            lock (pdfLock)
            {
                PdfDocument document = new PdfDocument();
                document.Info.Title = "Orden de compra " + o["NUMOC"];
                PdfPage page = document.AddPage();
                using (XGraphics g = XGraphics.FromPdfPage(page))
                {
                    XFont title = new XFont("DejaVu Sans", 16, XFontStyleEx.Bold), bold = new XFont("DejaVu Sans", 9, XFontStyleEx.Bold),
                        text = new XFont("DejaVu Sans", 9, XFontStyleEx.Regular);
                    double y = 60;
                    Action<XFont, string[]> row = (font, cells) =>
                    {
                        double[] x = { 50, 90, 320, 375, 420, 495 };
                        for (int i = 0; i < cells.Length; i++)
                            g.DrawString(cells[i], font, XBrushes.Black, x[i], y);
                        y += 16;
                    };
                    g.DrawString("Orden de compra N° " + o["NUMOC"], title, XBrushes.Black, 50, y); y += 30;
                    foreach (string s in new[] { "Proveedor: " + o["NOMPROV"] + " (RUT " + o["RUTPROV"] + ")", "Organización de compras: " + o["ORG"],
                        "Tipo: " + o["TIPOC"] + " (" + o["AFEXE"] + ")", "Fecha: " + o["FECHAOC"] + "    Entrega: " + o["FECHAEN"] + ", " + o["LUGENTR"],
                        "Estado: " + o["ESTOC"] })
                        row(text, new[] { s });
                    y += 14;
                    row(bold, new[] { "Pos.", "Material o servicio", "Cantidad", "Unidad", "Precio neto", "Total" });
                    foreach (Dictionary<string, string> l in lines)
                        row(text, new[] { l["POSOC"], l["TXTMAT"], l["CANTI"], l["UNID"], pesos(Num(l, "PRECNT")), pesos(Num(l, "CANTI") * Num(l, "PRECNT")) });
                    y += 10;
                    row(bold, new[] { "", "Monto total (" + o["MONEDA"] + ")", "", "", "", pesos(Num(o, "MONTOC")) });
                }
                MemoryStream stream = new MemoryStream();
                document.Save(stream, false);
                return stream.ToArray();
            }
        }

        /// <summary>DejaVu Sans (Debian's fonts-dejavu-core) for every typeface the PDF asks for.</summary>
        class DejaVu : IFontResolver
        {
            public FontResolverInfo ResolveTypeface(string familyName, bool bold, bool italic) => new FontResolverInfo(bold ? "DejaVuSans-Bold" : "DejaVuSans");
            public byte[] GetFont(string faceName) => File.ReadAllBytes("/usr/share/fonts/truetype/dejavu/" + faceName + ".ttf");
        }
    }
}
