/*
 * A WPF user control whose constructor loads its XAML layout, and which exposes settable Id and
 * Title strings plus a read-only dock state that is always Document.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace Galvalia.Views
{
    /// <summary>
    /// Logique d'interaction pour inventaireCollectionView.xaml
    /// </summary>
    public partial class inventaireCollectionView : UserControl
    {
        public inventaireCollectionView()
        {                

            // Any exception thrown while loading the XAML is caught and discarded, so construction
            // still completes even if the control's content was not fully built.
            try
            {
                this.InitializeComponent();
            }
            catch (Exception)
            {

            }
        }
       
        public string Id { get; set; }
        public string Title { get; set; }

        /// <summary>
        /// There is no setter, so the value reported to the host can never change.
        /// </summary>
        public Syncfusion.Windows.Tools.Controls.DockState State
        {
            get { return Syncfusion.Windows.Tools.Controls.DockState.Document; }
        }

        private void TableView_CustomCellAppearance(object sender, DevExpress.Xpf.Grid.CustomCellAppearanceEventArgs e)
        {

        }
    }
}
