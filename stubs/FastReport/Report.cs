// Stand-in for FastReport .NET (not served by any registry here): the report engine the program loads its
// stored report layouts into. A plain stand-in: it keeps what it is given (layout text, data, settings)
// and lets the code run; it does not lay out, draw, print or export pages.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Text;
using FastReport.Preview;

namespace FastReport
{
    /// <summary>Base of report objects.</summary>
    public class Base : IDisposable
    {
        public string Name { get; set; }
        public virtual void Dispose() { }
    }

    public enum WatermarkImageSize { Normal, Center, Stretch, Zoom, Tile }

    public class Watermark
    {
        public bool Enabled { get; set; }
        public System.Drawing.Image Image { get; set; }
        public WatermarkImageSize ImageSize { get; set; } = WatermarkImageSize.Zoom;
    }

    public class ReportPage : Base
    {
        public Watermark Watermark { get; set; } = new Watermark();
    }

    public class PrintSettings
    {
        public bool ShowDialog { get; set; } = true;
        public string Printer { get; set; } = "";
        public int Copies { get; set; } = 1;
    }

    public class EmailSettings
    {
        public string[] Recipients { get; set; } = new string[0];
        public string Subject { get; set; } = "";
    }

    public class Report : Base
    {
        private readonly Dictionary<string, object> data = new Dictionary<string, object>();
        private readonly List<ReportPage> pages = new List<ReportPage> { new ReportPage { Name = "Page1" } };
        private string layout = "";

        public string FileName { get; set; } = "";
        public string BaseName { get; set; } = "";
        public PreviewControl Preview { get; set; }
        public PrintSettings PrintSettings { get; } = new PrintSettings();
        public EmailSettings EmailSettings { get; } = new EmailSettings();

        public void Load(string fileName) { layout = File.ReadAllText(fileName); FileName = fileName; }

        /// <summary>Takes a stored layout: the Base64 text SaveToStringBase64 writes, or plain text.</summary>
        public void LoadFromString(string text)
        {
            layout = text ?? "";
            try { layout = Encoding.UTF8.GetString(Convert.FromBase64String(layout)); } catch (FormatException) { }
        }

        public string SaveToStringBase64() => Convert.ToBase64String(Encoding.UTF8.GetBytes(layout));

        public void RegisterData(IEnumerable data, string name) { this.data[name] = data; }

        /// <summary>The report's object of that name (its page "Page1"), or null.</summary>
        public Base FindObject(string name) => pages.Find(p => p.Name == name);

        public bool Prepare() => true;
        public bool Prepare(bool append) => true;
        public void Show() { Prepare(); ShowPrepared(); }
        /// <summary>Hands the report to the preview control set in Preview, if any.</summary>
        public void ShowPrepared() { if (Preview != null) Preview.Report = this; }
        public void Print() { Prepare(); }
        public override void Dispose() { data.Clear(); }
    }
}
