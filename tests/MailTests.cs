/*
 * Checks the mails the ticket controller sends, using an SMTP server bound to loopback on a random
 * port. xUnit builds a new instance for each test, so each test gets its own server. The
 * constructor points the EmailPortServer setting at that server's port, and Dispose sets the
 * setting back to 25 and stops the server. WaitForMail polls the received mails by subject, while
 * the second test watches the log file for a failed send instead.
 */
using System;
using System.Collections.Specialized;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Net;
using System.Text.RegularExpressions;
using System.Threading;
using System.Web;
using MIROLIX.SGR.Web.WebSite.Areas.SGR.Controller;
using netDumbster.smtp;
using Xunit;
using static SGR.Tests.TestSite;

namespace SGR.Tests
{
    public class MailTests : IDisposable
    {
        readonly SimpleSmtpServer smtp = netDumbster.smtp.Configuration.Configure().WithAddress(IPAddress.Loopback).WithRandomPort().Build();

        public MailTests()
        {
            SetAppSetting("EmailPortServer", smtp.Configuration.Port.ToString());
        }

        public void Dispose()
        {
            SetAppSetting("EmailPortServer", "25");
            smtp.Stop();
        }

        SmtpMessage WaitForMail(string subject)
        {
            // Stops at the first mail with that subject, or after 100 tries of 50 ms (about 5 s);
            // Single then fails the test when no mail, or more than one, carries that subject.
            for (int i = 0; i < 100 && !smtp.ReceivedEmail.Any(m => m.Headers["Subject"] == subject); i++) Thread.Sleep(50);
            return smtp.ReceivedEmail.Single(m => m.Headers["Subject"] == subject);
        }

        [Fact]
        public void A_new_ticket_a_question_and_an_answer_each_send_their_mail_with_the_template_filled()
        {
            long id = TicketTests.CreateTicket("Falta la guía de despacho");
            SmtpMessage mail = WaitForMail("Alerta Nuevo Ticket");
            Assert.Equal("admin@sgr.example", mail.ToAddresses.Single().Address);
            // The body is decoded so the accented and quoted values can be matched as plain text.
            string body = HttpUtility.HtmlDecode(mail.MessageParts[0].BodyData);
            foreach (string filled in new[] { "Puerto Dalvozo - Nuevo ticket", "76123456-0", "Ferretería Los Andes Ltda", "Venta de herramientas",
                "Santiago Centro", "<td>" + id + "</td>", "Falta la guía de despacho", DateTime.Now.ToString("dd-MM-yyyy"), "contacto@dalvozo.example" })
                Assert.Contains(filled, body);
            // No template marker beginning with {@ may be left unreplaced in the body.
            Assert.DoesNotContain("{@", body);

            NameValueCollection question = new NameValueCollection { { "IdTicket", id.ToString() }, { "Pregunta", "¿Recibieron la guía?" } };
            Controller<TicketController>(SupplierUserId, SupplierUserName, form: question).SaveQuestion();
            mail = WaitForMail("Alerta de Nueva Pregunta");
            Assert.Contains("¿Recibieron la guía?", HttpUtility.HtmlDecode(mail.MessageParts[0].BodyData));

            NameValueCollection answer = new NameValueCollection { { "IdTicket", id.ToString() }, { "Pregunta", "Sí, gracias" } };
            // The answer comes from the default staff user with the other seeded company selected,
            // so the mail goes to the supplier user and carries that company's name and contact.
            Controller<TicketController>(company: Quasanix, form: answer).SaveQuestion();
            mail = WaitForMail("Alerta de Nueva Respuesta");
            Assert.Equal("proveedor@sgr.example", mail.ToAddresses[0].Address);
            Assert.Contains("Quasanix - Nueva respuesta", mail.MessageParts[0].BodyData);
            Assert.Contains("contacto@quasanix.example", mail.MessageParts[0].BodyData);
        }

        [Fact]
        public void An_answer_to_a_supplier_without_users_is_saved_and_its_failed_mail_only_logged()
        {
            long id = TicketTests.CreateTicket("Consulta sin usuarios", supplier: "S2", userId: StaffId, userName: StaffName);
            string log = ConfigurationManager.AppSettings["LogFile"];
            // Counts the logged send failures in the configured log file; a missing file counts as
            // none.
            Func<int> failures = () => File.Exists(log) ? Regex.Matches(File.ReadAllText(log), "Ticket SendMail").Count : 0;
            int before = failures();
            NameValueCollection answer = new NameValueCollection { { "IdTicket", id.ToString() }, { "Pregunta", "Respuesta" } };
            Assert.Equal("OK", Controller<TicketController>(form: answer).SaveQuestion());
            // Waits up to about 5 s for the count to grow. The answer itself already returned OK,
            // so the failed mail must not reach the caller.
            for (int i = 0; i < 100 && failures() == before; i++) Thread.Sleep(50);
            Assert.Equal(before + 1, failures());
        }
    }
}
