/*
 * Code-behind for a user control that only loads its XAML and shows any load error in a standard
 * message box; its sorting and cell-appearance handlers have empty bodies.
 */
using Galvalia.ViewModels;
using System;
using System.Windows;
using System.Windows.Controls;

namespace Galvalia.Views
{
    /// <summary>
    /// Logique d'interaction pour detlotfichesuiveuse.xaml
    /// </summary>
    public partial class detlotfichesuiveuseView : UserControl
    {
        public detlotfichesuiveuseView()
        {
            try
            {
                InitializeComponent();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        private void Gridfichesuiveusedet_EndSorting(object sender, RoutedEventArgs e)
        {

        }

        private void TableView_CustomCellAppearance(object sender, DevExpress.Xpf.Grid.CustomCellAppearanceEventArgs e)
        {
            
        }
    }
}
