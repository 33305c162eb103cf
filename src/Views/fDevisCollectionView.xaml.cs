/*
 * Code-behind for a dockable document view whose grid cells take their look from the
 * conditional-format value; Id and Title are plain settable strings.
 */
using DevExpress.Xpf.Grid;
using System;
using System.Windows;
using System.Windows.Controls;

namespace Galvalia.Views
{

    /// <summary>
    /// Interaction logic for fDevisCollectionView.xaml
    /// </summary>
    public partial class fdevisCollectionView : UserControl
    {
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
        /// Read-only and fixed at DockState.Document.
        /// </summary>
        public Syncfusion.Windows.Tools.Controls.DockState State { get { return Syncfusion.Windows.Tools.Controls.DockState.Document; } }

        public fdevisCollectionView()
        {
            try
            {
                InitializeComponent();
            }
            catch (Exception)
            {
            }

        }
        /// <summary>
        /// Uses the conditional-format value as the cell's result and marks the event handled, so
        /// the value set here stands.
        /// </summary>
        private void TableView_CustomCellAppearance(object sender, CustomCellAppearanceEventArgs e)
        {
            e.Result = e.ConditionalValue;
            e.Handled = true;
        }
    }
}
