/*
 * Code-behind for the etatcommande view. It loads the XAML and replaces the search helper of
 * prodprintGrid with SearchHelperExt. An exception during setup is swallowed, so the view may show
 * without the custom search.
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


namespace Galvalia.Views
{
    /// <summary>
    /// Logique d'interaction pour etatcommandeView.xaml
    /// </summary>
    public partial class etatcommandeView  :System.Windows.Controls.UserControl 
    {


        public etatcommandeView()
        {
            try
            {
                this.InitializeComponent();

                // This must follow InitializeComponent, because that call creates prodprintGrid.
                // The helper receives the grid it will search.
                prodprintGrid.SearchHelper = new SearchHelperExt(prodprintGrid);
            }

            catch (Exception ) { }  
        }

       

     

       

    
    }
}
