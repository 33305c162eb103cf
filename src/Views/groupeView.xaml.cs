/*
 * Code-behind for groupeView that loads its XAML and swallows any exception from
 * InitializeComponent. The handlers wired from the XAML, including the preview key-down handler,
 * contain no code. Any interaction therefore comes from bindings or commands declared in the XAML
 * itself.
 */
using System;


using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Forms;
using System.Windows.Forms.Integration;
using DevExpress.Xpf.Core;
using Syncfusion.Windows.Tools.Controls;
using DevExpress.Xpf.Editors;
using Syncfusion.Windows.Tools;
using System.Windows.Controls.Primitives;
using System.Windows.Controls.Ribbon;
using System.Windows.Interop;
using System.Windows.Threading;
using Syncfusion.Windows.Controls.Input;
using Syncfusion.XlsIO;
using Syncfusion.UI.Xaml.Grid;
using System.Data.OleDb;

using Galvalia.ViewModels;

namespace Galvalia.Views
{
    /// <summary>
    /// Logique d'interaction pour groupeView.xaml
    /// </summary>
    public partial class groupeView  :System.Windows.Controls.UserControl 
    {


        public groupeView()
        {
            try
            {
                this.InitializeComponent();
                     
               
            }
            catch (Exception ) { }
        }

        

        private void WindowsFormsHost_ChildChanged(object sender, System.Windows.Forms.Integration.ChildChangedEventArgs e)
        {

        }

        private void DXTabControl_SelectionChanged_3(object sender, TabControlSelectionChangedEventArgs e)
        {

        }

       

        private void Button_Click(object sender, RoutedEventArgs e)
        {
         
        }

        
       

        private void view_PreviewKeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
      
        }
    }
}
