// Stand-in for FastReport .NET exports (not served by any registry here). A plain stand-in: an export keeps
// its settings; no document is rendered, so nothing is written or sent.

namespace FastReport.Export
{
    public class ExportBase : Base
    {
    }
}

namespace FastReport.Export.Pdf
{
    public class PDFExport : FastReport.Export.ExportBase
    {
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

        /// <summary>The stand-in renders no attachment, so nothing is sent.</summary>
        public void SendEmail(params Report[] reports) { }
    }
}
