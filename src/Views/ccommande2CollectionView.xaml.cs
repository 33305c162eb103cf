/*
 * Code-behind for a grid collection control exposing a settable Title, with each cell's appearance
 * taken from conditional formatting.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Galvalia.Model;
using Microsoft.EntityFrameworkCore;

namespace Galvalia.Views
{
    /// <summary>
    /// Interaction logic for ccommande2CollectionView.xaml
    /// </summary>
    public partial class ccommande2CollectionView : UserControl
    {

        public ccommande2CollectionView()
        {
            try
            {
                InitializeComponent();
            }
            catch (Exception ex)
            {
                // A failure while loading the XAML shows its message instead of propagating.
                DXMessageBox.Show(ex.Message);
            }
        }
        public string Title { get; set; }
        private void TableView_CustomCellAppearance(object sender, DevExpress.Xpf.Grid.CustomCellAppearanceEventArgs e)
        {
            // Applies the appearance computed by conditional formatting unchanged, and marks the
            // event handled.
            e.Result = e.ConditionalValue;
            e.Handled = true;
        }
    }
}
