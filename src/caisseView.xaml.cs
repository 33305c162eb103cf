/*
 * Code-behind for a cash view whose layout comes from its XAML. The constructor loads that markup,
 * and the Id, Title and State members describe the control to whatever hosts it, with State fixed
 * to a document dock state. Its click and grid selection handlers are wired to the markup but do
 * nothing.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Ribbon;
using WinForms = System.Windows.Forms;
using Syncfusion.Windows.Tools.Controls;
using Syncfusion.UI.Xaml.Grid;
using Syncfusion.Windows.Shared;

using System.Windows.Forms;
using System.Data.SqlClient;
using System.Data.OleDb;
using System.Data.Odbc;
using System.Timers;
using System.Xml.Serialization;



using DevExpress.Xpf.Core;


using Galvalia.Properties;
using Galvalia.ViewModels;
using System.Net.Http;

namespace Galvalia
{
    /// <summary>
    /// Logique d'interaction pour caisseView.xaml
    /// </summary>
    public partial class caisseView : System.Windows.Controls.UserControl
    {
        public string Id { get; set; }
        public string Title { get; set; }

        /// <summary>
        /// Read-only and constant, so every instance reports Document whatever Id or Title hold.
        /// </summary>
        public DockState State
        {
            get { return DockState.Document; }
        }

        public caisseView()
        {
            try
            {

                InitializeComponent();

            }
            catch (Exception e)
            {

            }
        }


        private void Button_Click(object sender, RoutedEventArgs e)
        {
        }


        private void SfDataGrid_SelectionChanged(object sender, GridSelectionChangedEventArgs e)
        {

        }

      
    }


   
}
