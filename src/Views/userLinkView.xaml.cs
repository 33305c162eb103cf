/*
 * Builds the user link view from its XAML and shows any exception thrown while loading the markup
 * in a message box, so a layout error is reported instead of escaping the constructor.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using System.Windows.Media.Animation;
using System.Windows.Threading;
using DevExpress.Xpf.Core;
using Syncfusion.Windows.Shared;
using Syncfusion.UI.Xaml.Grid;

namespace Galvalia.Views
{
  /// <summary>
  /// Logique d'interaction pour userLinkView.xaml
  /// </summary>
  public partial class userLinkView : UserControl
  {
   
    public userLinkView()
    {
      try
      {
        InitializeComponent();
      }
      catch (Exception ex)
      {
        DXMessageBox.Show(ex.Message);  
      }
      
    }

    private void CloseCommand(object sender, RoutedEventArgs e)
    {
    
    }
  }
}
