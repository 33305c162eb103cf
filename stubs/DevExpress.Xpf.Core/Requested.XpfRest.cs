// Stand-in for DevExpress (not served by any registry here): types of the core/data namespaces asked for by
// the rest of the DevExpress stand-ins (helper xpfrest). ErrorType is the severity the program sets on the
// grid's row/cell validation events (e.ErrorType = ErrorType.Critical).
namespace DevExpress.XtraEditors.DXErrorProvider
{
    public enum ErrorType { None, Default, Information, Warning, Critical }
}

namespace DevExpress.Utils
{
    public enum FormatType { None, Numeric, DateTime, Custom }

    /// <summary>How a value is formatted for display.</summary>
    public class FormatInfo
    {
        public string FormatString { get; set; } = string.Empty;
        public FormatType FormatType { get; set; }
    }
}
