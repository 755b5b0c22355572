using System;
using System.Collections.Specialized;
using System.Configuration;
using System.Linq;
using System.Net;
using System.Threading;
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
            for (int i = 0; i < 100 && !smtp.ReceivedEmail.Any(m => m.Headers["Subject"] == subject); i++) Thread.Sleep(50);
            return smtp.ReceivedEmail.Single(m => m.Headers["Subject"] == subject);
        }

        [Fact]
        public void A_new_ticket_a_question_and_an_answer_each_send_their_mail_with_the_template_filled()
        {
            long id = TicketTests.CreateTicket("Falta la guía de despacho");
            SmtpMessage mail = WaitForMail("Alerta Nuevo Ticket");
            Assert.Equal("admin@sgr.example", mail.ToAddresses.Single().Address);
            string body = mail.MessageParts[0].BodyData;
            foreach (string filled in new[] { "Puerto Dalvozo - Nuevo ticket", "76123456-0", "Ferretería Los Andes Ltda", "Venta de herramientas",
                "Santiago Centro", "<td>" + id + "</td>", "Falta la guía de despacho", DateTime.Now.ToString("dd-MM-yyyy"), "contacto@dalvozo.example" })
                Assert.Contains(filled, body);
            Assert.DoesNotContain("{@", body);

            NameValueCollection question = new NameValueCollection { { "IdTicket", id.ToString() }, { "Pregunta", "¿Recibieron la guía?" } };
            Controller<TicketController>(SupplierUserId, SupplierUserName, form: question).SaveQuestion();
            mail = WaitForMail("Alerta de Nueva Pregunta");
            Assert.Contains("¿Recibieron la guía?", mail.MessageParts[0].BodyData);

            NameValueCollection answer = new NameValueCollection { { "IdTicket", id.ToString() }, { "Pregunta", "Sí, gracias" } };
            Controller<TicketController>(company: Quasanix, form: answer).SaveQuestion();
            mail = WaitForMail("Alerta de Nueva Respuesta");
            Assert.Equal("proveedor@sgr.example", mail.ToAddresses[0].Address);
            Assert.Contains("Quasanix - Nueva respuesta", mail.MessageParts[0].BodyData);
            Assert.Contains("contacto@quasanix.example", mail.MessageParts[0].BodyData);
        }
    }
}
