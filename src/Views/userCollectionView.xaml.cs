/*
 * Builds the user collection view from its XAML through InitializeComponent; unlike the typedroit
 * and userdroit views, its constructor creates no database context, loads no data and catches no
 * errors.
 */
using DevExpress.Mvvm;
using DevExpress.Xpf.Core;
using DevExpress.Xpf.Grid;
using Galvalia.Model;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using System.Windows.Threading;
using System.Drawing;
using Color = System.Windows.Media.Color;
using System.Windows.Media.Animation;
using DevExpress.Xpf.Editors;
using DocumentFormat.OpenXml.Office2010.Excel;
using Microsoft.EntityFrameworkCore;
using System.ComponentModel.DataAnnotations;
using DocumentFormat.OpenXml.Wordprocessing;
using Syncfusion.Windows.Tools.Controls;
using DocumentFormat.OpenXml.Bibliography;

namespace Galvalia.Views
{
  /// <summary>
  /// Logique d'interaction pour userCollectionView.xaml
  /// </summary>
  public partial class userCollectionView : UserControl
  {
    public userCollectionView()
    {
      InitializeComponent();
    }
  }
}
