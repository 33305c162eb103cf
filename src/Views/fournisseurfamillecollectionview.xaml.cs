/*
 * Code-behind for fournisseurfamilleCollectionView that only loads its XAML, swallowing any
 * exception from InitializeComponent. The handlers named in the XAML, for the Windows Forms host
 * child change, tab selection and button click, contain no code, so only bindings or commands
 * declared in the XAML can give the view any behavior.
 */
using System;


using System.Windows;
using System.Windows.Controls;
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
    /// Logique d'interaction pour fournisseurfamillecollectionview.xaml
    /// </summary>
    public partial class fournisseurfamilleCollectionView  :System.Windows.Controls.UserControl 
    {


        public fournisseurfamilleCollectionView()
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

        
       

    
    }
}
