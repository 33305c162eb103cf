/*
 * Hosts the user rights grid and gives it a departmentContext through ctx, created on first use,
 * in the same pattern as the typedroit view, though nothing in the constructor loads data. Errors
 * from InitializeComponent are caught and discarded, so a markup failure leaves the control partly
 * built without any message.
 */
using System;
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
using SelectedItemChangedEventArgs = DevExpress.Xpf.Grid.SelectedItemChangedEventArgs;

namespace Galvalia.Views
{
  /// <summary>
  /// Logique d'interaction pour userdroitCollectionView.xaml
  /// </summary>
  public partial class userdroitCollectionView : UserControl
  {
    Galvalia.Model.departmentContext _context;

    /// <summary>
    /// Creates the context on first access and then returns the same instance for the life of the
    /// view.
    /// </summary>
    protected Galvalia.Model.departmentContext ctx
    {
      get
      {
        if (_context == null)
          _context = new Galvalia.Model.departmentContext();
        return _context;
      }
    }

    public userdroitCollectionView()
    {
      try
      {
        
        InitializeComponent();
      }
      catch(Exception ex)
      {
        
      }
    }

    private void gridControl_CustomColumnDisplayText(object sender, CustomColumnDisplayTextEventArgs e)
    {

    }

    private void gridControl_SelectedItemChanged(object sender, SelectedItemChangedEventArgs e)
    {
      
    }
  }
}
