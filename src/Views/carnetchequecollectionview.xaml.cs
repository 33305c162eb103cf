/*
 * Code-behind for a WPF user control hosted as a dockable document. The constructor loads the XAML
 * and gives the grid a custom search helper. Combo box selection changes are passed to the view
 * model's filter method.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata;
using Microsoft.Win32;
using Syncfusion.UI.Xaml.Grid;
using Syncfusion.Windows.Tools.Controls;

using System.Windows;
using System.Windows.Controls;
using System;

namespace Galvalia.Views
{
    public partial class carnetchequeCollectionView : UserControl
    {
        public string Id { get; set; }
        public string Title { get; set; }
        /// <summary>
        /// This is always Document, so the Syncfusion docking layout treats this control as a
        /// document.
        /// </summary>
        public Syncfusion.Windows.Tools.Controls.DockState State => Syncfusion.Windows.Tools.Controls.DockState.Document;
        public carnetchequeCollectionView()
            {
            try
            {
                InitializeComponent();
                // This must follow InitializeComponent, because FamilyMembersGrid exists only
                // after the XAML has loaded.
                FamilyMembersGrid.SearchHelper = new SearchHelperExt(FamilyMembersGrid);
            }
            catch (Exception) { }
        }
        /// <summary>
        /// Passes e.Source to the view model, which is read from DataContext as a
        /// carnetchequeCollectionViewModel.
        /// </summary>
        private void ComboBoxAdv_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                (DataContext as Galvalia.ViewModels.carnetchequeCollectionViewModel).Filtrercheque(e.Source);
            }
            catch (Exception) { }
        }
    }
}
