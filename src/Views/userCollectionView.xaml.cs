using DevExpress.Mvvm;
using DevExpress.Xpf;
using DevExpress.Xpf.Charts;
using DevExpress.Xpf.Core;
using DevExpress.Xpf.Grid;
using DevExpress.Xpf.NavBar;
using DevExpress.Xpf.Printing;
using DevExpress.Xpf.Scheduling;
using DevExpress.Xpf.WindowsUI;
using DevExpress.Xpf.WindowsUI.Navigation;
using Galvalia.Model;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using System.Windows.Threading;
using DevExpress.Xpf.Map;
using System.Drawing;
using Color = System.Windows.Media.Color;
using System.Windows.Media.Animation;
using DevExpress.Xpf.Editors;
using DocumentFormat.OpenXml.Office2010.Excel;
using DevExpress.Xpf.Printing.Native;
using Microsoft.EntityFrameworkCore;
using System.ComponentModel.DataAnnotations;
using DocumentFormat.OpenXml.Wordprocessing;
using DevExpress.Printing.Core;
using Syncfusion.Windows.Tools.Controls;
using Syncfusion.DocIO.Rendering;
using DevExpress.Xpf.Map.Native;
using DevExpress.Spreadsheet.Model;
using FastReport.Table;
using DocumentFormat.OpenXml.Bibliography;
using DevExpress.XtraGrid;
using DevExpress.XtraPrinting.Native;

namespace Galvalia.Views
{
  /// <summary>
  /// Logique d'interaction pour userCollectionView.xaml
  /// </summary>
  public partial class userCollectionView : UserControl
  {
    /// <summary>
    /// Only loads the XAML; the grid has no ItemsSource set in the code shown, and its columns are
    /// generated from whatever source it is later given.
    /// </summary>
    public userCollectionView()
    {
      InitializeComponent();
    }
  }
}
