/*
 * Code-behind for a bank movement view that adjusts its date selectors on load and routes double
 * clicks on its detail grids to the mouvementbancaireViewModel. On load, a flag on mydbinit
 * switches both selectors, mydate and mydate2, to their second entry. The double-click handlers
 * set the view model's current supplier or client line from the clicked record, then call the
 * matching Consulter method. The other handlers are empty and are only wired from the markup.
 */
using System;
using System.Net.Mail;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using Syncfusion.XlsIO;
using DocumentFormat.OpenXml.Office.Word;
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
using Galvalia.Properties;

using System.Net.Http;






using System.Windows.Markup;
using Syncfusion.PivotAnalysis.Base;

using System.Data.SqlClient;
using Dapper;
using System.Collections.Concurrent;

namespace Galvalia
{
    /// <summary>
    /// Logique d'interaction pour mouvementbancaireView.xaml
    /// </summary>
    public partial class mouvementbancaireView : System.Windows.Controls.UserControl
    {
        public string Id { get; set; }
        public string Title { get; set; }

        public DockState State
        {
            get { return DockState.Document; }
        }

        public mouvementbancaireView()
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





        /// <summary>
        /// Two empty handlers share this name and differ only in their event argument type, one
        /// taking DevExpress tab selection arguments and the other taking WPF selection arguments.
        /// </summary>
        private void DXTabControl_SelectionChanged_3(object sender, DevExpress.Xpf.Core.TabControlSelectionChangedEventArgs e)
        {

        }

        #region async
        #endregion

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                // When the flag is false nothing changes and the selectors keep their markup
                // defaults; when it is true, both selectors get the same index and the same text.
                if (mydbinit.isdateoperation)
                {
                    mydate.SelectedIndex = 1;
                    mydate.DefaultText = "Operation";

                    mydate2.SelectedIndex = 1;
                    mydate2.DefaultText = "Operation";
                }

            }
            catch (Exception ex)
            {

            }
        }

        private void DXTabControl_SelectionChanged_3(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {

        }

        /// <summary>
        /// A double click on a line of a bank's schedule makes it the current line and opens its
        /// supplier payment (the details grids are copies of the definition's grid, outside the
        /// view's DataContext, so their row comes from the event).
        /// </summary>
        private void FirstDetailsViewGrid_CellDoubleTapped(object sender, GridCellDoubleTappedEventArgs e)
        {
            // This is a direct cast, so a DataContext of any other type throws
            // InvalidCastException here, and no catch surrounds it.
            var vm = (Galvalia.ViewModels.mouvementbancaireViewModel)DataContext;
            vm.Mycurrentechfrs = e.Record as Galvalia.Model.detreleveclient;
            vm.Consulterfrs(null);
        }

        private void CltDetailsViewGrid_CellDoubleTapped(object sender, GridCellDoubleTappedEventArgs e)
        {
            var vm = (Galvalia.ViewModels.mouvementbancaireViewModel)DataContext;
            // The as-cast yields null when the record is not a detreleveclient, and Consulterclt
            // still runs with that null as the current line.
            vm.Mycurrentechclt = e.Record as Galvalia.Model.detreleveclient;
            vm.Consulterclt(null);
        }
    }


    





}
