/*
 * Code-behind for a user control that hosts a grid. The constructor loads the XAML and discards
 * any exception it raises, so construction does not fail. Id and Title are plain settable
 * properties. State is fixed as a document. The grid's custom cell appearance takes the
 * conditional-formatting value unchanged.
 */
using Galvalia.ViewModels;
using System;
using Syncfusion.Windows.Tools.Controls;
using System.Windows;
using System.Windows.Controls;
using DevExpress.Xpf.Grid;
using DevExpress.Xpf.Core.ConditionalFormatting;

namespace Galvalia.Views
{
    /// <summary>
    /// Interaction logic for fcommandeCollectionView.xaml
    /// </summary>
    public partial class fcommandeCollectionView : UserControl
    {
        public fcommandeCollectionView()
        {
            try
            {
                InitializeComponent();
            }
            catch (Exception ex) { }
        }

        public string? Id { get; set; }
        public string? Title { get; set; }
        /// <summary>
        /// Read-only and not backed by a field: every instance reports DockState.Document, whatever
        /// Id or Title hold.
        /// </summary>
        public DockState State { get { return DockState.Document; } }

        private void TableView_CustomCellAppearance(object sender, CustomCellAppearanceEventArgs e)
        {
            #region #CustomAppearlaw1
            e.Result = e.ConditionalValue;
            e.Handled = true;
            #endregion #CustomAppearlaw1
        }
    }
}
