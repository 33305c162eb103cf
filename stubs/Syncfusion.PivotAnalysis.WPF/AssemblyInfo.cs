// Stand-in for the Syncfusion pivot grid (paid licence, not served here): maps the XAML schema
// http://schemas.syncfusion.com/wpf to the pivot grid namespace of this assembly.
using System.Windows.Markup;

[assembly: XmlnsDefinition("http://schemas.syncfusion.com/wpf", "Syncfusion.Windows.Controls.PivotGrid")]
