/*
 * A user control listing expenses, bound to the view model returned by
 * depenseCollectionViewModel.Create, with any creation error shown in a message box. Id, Title and
 * State describe the control to a docking host. The grid's cell-appearance handler applies each
 * conditional-formatting result unchanged.
 */
using DevExpress.Data.Filtering;
using DevExpress.Xpf.Core.ConditionalFormatting;
using Galvalia.Common;
using Galvalia.Model;
using Syncfusion.Data;
using Syncfusion.UI.Xaml.Grid;
using Syncfusion.Windows.Tools.Controls;
using System;
using System.Windows;
using System.Windows.Controls;
using DevExpress.Xpf.Core;

namespace Galvalia.Views
{
    /// <summary>
    /// Logique d'interaction pour depenseCollectionView.xaml
    /// </summary>
  
    public partial class depenseCollectionView : UserControl
    {

        public depenseCollectionView()
        {
            try
            {
                this.InitializeComponent();
                // The menu opens this list without a view model; the till's menu sets its own after.
                DataContext = Galvalia.ViewModels.depenseCollectionViewModel.Create();
           }

            catch (Exception ex)
            {


                DXMessageBox.Show(ex.Message);
            }
        }

 
        public string Id
        {
            get;
            set;
        }

        public string Title
        {
            get;
            set;
        }
        /// <summary>
        /// Always reports the document dock state, so the host opens this view as a document tab.
        /// </summary>
        public DockState State
        {
            get { return DockState.Document; }
        }

        private void prodprintGrid_SelectionChanged(object sender, GridSelectionChangedEventArgs e)
        {
           
        }

        /// <summary>
        /// Uses the conditional-formatting value as the cell's appearance, and marking the event
        /// handled keeps the grid from applying its default.
        /// </summary>
        private void TableView_CustomCellAppearance(object sender, DevExpress.Xpf.Grid.CustomCellAppearanceEventArgs e)
        {
            e.Result = e.ConditionalValue;
            e.Handled = true;
        }
    }
}
