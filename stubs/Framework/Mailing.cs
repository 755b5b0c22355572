// Stand-in for the maker's mail library (MIROLIX.NTF.Mailing), on System.Net.Mail. A failed send is
// written to the log and not thrown: the area sends from bare threads.
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Mail;
using MIROLIX.Flux;

namespace MIROLIX.NTF.Mailing
{
    public class SMTPMailSender
    {
        readonly SmtpClient client;
        readonly MailAddress sender;

        public SMTPMailSender(string host, int port, bool enableSsl, int timeout, string userName, string password,
            string fromAddress, string fromName)
        {
            client = new SmtpClient(host, port) { EnableSsl = enableSsl, Timeout = timeout };
            if (!string.IsNullOrEmpty(password))
                client.Credentials = new NetworkCredential(userName, password);
            sender = new MailAddress(fromAddress, fromName);
        }

        /// <summary>Sends an HTML mail; "to", "cc" and "bcc" may hold several addresses separated by ',' or ';'.</summary>
        public bool SendMail(string to, string subject, string body, List<Attachment> attachments, string cc,
            string fromAddress, string fromName, string bcc)
        {
            try
            {
                using (MailMessage message = new MailMessage())
                {
                    message.From = string.IsNullOrEmpty(fromAddress) ? sender : new MailAddress(fromAddress, fromName);
                    message.Sender = sender;
                    message.Subject = subject;
                    message.Body = body;
                    message.IsBodyHtml = true;
                    AddAll(message.To, to);
                    AddAll(message.CC, cc);
                    AddAll(message.Bcc, bcc);
                    foreach (Attachment attachment in attachments ?? new List<Attachment>())
                        message.Attachments.Add(attachment);
                    client.Send(message);
                }
                return true;
            }
            catch (Exception ex)
            {
                new Log().WriteLog(EventType.Error, "SMTPMailSender.SendMail", ex);
                return false;
            }
        }

        static void AddAll(MailAddressCollection addresses, string list)
        {
            foreach (string address in (list ?? "").Split(new[] { ',', ';' }, StringSplitOptions.RemoveEmptyEntries))
                addresses.Add(address.Trim());
        }
    }
}
