// Stand-in for FastReport .NET exports (not served by any registry here). An export keeps its settings;
// the report stand-in lays out no pages, so an export has no document to write and says so (it throws).
// The e-mail export sends for real through MailKit with the account it is given, each report's export
// attached; as no export can be written, a mail with reports fails before anything is sent.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace FastReport.Export
{
    public class ExportBase : Base
    {
        /// <summary>The extension of the files the export writes.</summary>
        internal virtual string FileExtension => "";

        /// <summary>Writes a report's pages to a stream: the report stand-in lays out no pages, so there is
        /// nothing to write.</summary>
        internal virtual void Export(Report report, Stream stream)
        {
            throw new NotSupportedException("Le moteur d'états de remplacement (FastReport) ne met pas en page l'état \""
                + (report?.FileName ?? "") + "\" : aucun fichier " + FileExtension.TrimStart('.').ToUpperInvariant() + " n'a pu être produit.");
        }
    }
}

namespace FastReport.Export.Pdf
{
    public class PDFExport : FastReport.Export.ExportBase
    {
        internal override string FileExtension => ".pdf";

        public bool JpegCompression { get; set; }
        public bool PrintOptimized { get; set; }
    }
}

namespace FastReport.Export.Email
{
    /// <summary>Mail account settings (host, port, sender, credentials).</summary>
    public class EmailSettings
    {
        public string Address { get; set; } = "";
        public string Name { get; set; } = "";
        public string MessageTemplate { get; set; } = "";
        public string Host { get; set; } = "";
        public int Port { get; set; } = 25;
        public string UserName { get; set; } = "";
        public string Password { get; set; } = "";
        public bool EnableSSL { get; set; }
    }

    public class EmailExport : Base
    {
        public EmailSettings Account { get; } = new EmailSettings();
        public string Address { get; set; } = "";
        public string[] CC { get; set; }
        public string Subject { get; set; } = "";
        public string MessageBody { get; set; } = "";
        public FastReport.Export.ExportBase Export { get; set; }

        /// <summary>Sends one mail from Account (host, port, SSL, user name and password, sender address and
        /// name) to Address and CC with Subject and MessageBody, each report attached as written by Export.
        /// The attachments are written before connecting: when one cannot be, or the server refuses the
        /// mail, this throws and nothing is sent.</summary>
        public void SendEmail(params Report[] reports)
        {
            var message = new MimeKit.MimeMessage();
            message.From.Add(new MimeKit.MailboxAddress(Account.Name ?? "", (Account.Address ?? "").Trim()));
            foreach (string address in Addresses(Address))
                message.To.Add(MimeKit.MailboxAddress.Parse(address));
            foreach (string address in (CC ?? new string[0]).SelectMany(Addresses))
                message.Cc.Add(MimeKit.MailboxAddress.Parse(address));
            message.Subject = Subject ?? "";
            var body = new MimeKit.BodyBuilder { TextBody = MessageBody ?? "" };
            foreach (Report report in reports ?? new Report[0])
            {
                if (report == null)
                    throw new ArgumentNullException(nameof(reports), "Un état à joindre est vide : le message n'a pas été envoyé.");
                if (Export == null)
                    throw new InvalidOperationException("Aucun export n'est donné pour joindre l'état : le message n'a pas été envoyé.");
                var stream = new MemoryStream();
                Export.Export(report, stream);
                string name = Path.GetFileNameWithoutExtension(string.IsNullOrEmpty(report.FileName) ? report.BaseName : report.FileName);
                body.Attachments.Add((string.IsNullOrEmpty(name) ? "Report" : name) + Export.FileExtension, stream.ToArray());
            }
            message.Body = body.ToMessageBody();

            using (var client = new MailKit.Net.Smtp.SmtpClient())
            {
                var security = !Account.EnableSSL ? MailKit.Security.SecureSocketOptions.None
                    : Account.Port == 465 ? MailKit.Security.SecureSocketOptions.SslOnConnect
                    : MailKit.Security.SecureSocketOptions.StartTls;
                client.Connect(Account.Host, Account.Port, security);
                if (!string.IsNullOrEmpty(Account.UserName))
                    client.Authenticate(Account.UserName, Account.Password ?? "");
                client.Send(message);
                client.Disconnect(true);
            }
        }

        /// <summary>The addresses of a list separated by commas or semicolons (blank entries left out).</summary>
        static IEnumerable<string> Addresses(string list)
            => (list ?? "").Split(new[] { ',', ';' }).Select(x => x.Trim()).Where(x => x.Length > 0);
    }
}
