/*
 * Hosts a dockable user control built from its XAML, and shows the message of any exception thrown
 * while building it in a DXMessageBox. The hosting window reads Id and Title from it, and State
 * docks it as a document. A cell-appearance handler takes the grid's conditional formatting result
 * as the final look of each cell.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Printing;
using Galvalia.ViewModels;

namespace Galvalia.Views
{
    /// <summary>
    /// Logique d'interaction pour alimentationcollectionview.xaml
    /// </summary>
    public partial class alimentationCollectionView : UserControl
    {
        //method to initialize form
        public alimentationCollectionView()
        {
            try
            {

                InitializeComponent();
            }
            catch (Exception ex) { DXMessageBox.Show(ex.Message); }
        }

        //properties to transfer variables to window
        public string Id { get; set; }
        public string Title { get; set; }
        /// <summary>
        /// State has no setter and always returns Document, so the dock host places this control as
        /// a document tab.
        /// </summary>
        public Syncfusion.Windows.Tools.Controls.DockState State
        { get { return Syncfusion.Windows.Tools.Controls.DockState.Document; } }

        private void prodprintGrid_SelectionChanged(object sender, Syncfusion.UI.Xaml.Grid.GridSelectionChangedEventArgs e)
        {

        }

        private void TableView_CustomCellAppearance(object sender, DevExpress.Xpf.Grid.CustomCellAppearanceEventArgs e)
        {
            // The conditional value is used as the result, and the event is marked handled so the
            // grid applies that appearance.
            e.Result = e.ConditionalValue;
            e.Handled = true;
        }


        
        



    }
}
