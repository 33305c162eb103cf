/*
 * User control for a grid of echantillon records whose only working action exports the grid
 * through mydbinit.exportgridtoxls under the name echantillon.
 */
using DevExpress.Xpf.Core;
using DevExpress.Xpf.Core.Native;
using DevExpress.Xpf.Grid;
using Galvalia.ViewModels;
using System;
using System.Windows;
using System.Windows.Controls;
using DevExpress.Mvvm.Native;

namespace Galvalia.Views
{
    /// <summary>
    /// Logique d'interaction pour echantillonCollectionView.xaml
    /// </summary>
    public partial class echantillonCollectionView : UserControl
    {
 
        public echantillonCollectionView()
        {
            // Initialization errors are shown in a message box instead of propagating, so the
            // control is still created.
            try
            {
                InitializeComponent();
            }
            catch (Exception ex)
            {
                DXMessageBox.Show(ex.Message);
            }

        }
        private void gridControl_CustomColumnDisplayText(object sender, DevExpress.Xpf.Grid.CustomColumnDisplayTextEventArgs e)
        {


        }
        private void btprint1_Click(object sender, RoutedEventArgs e)
        {

        }
        private void btprint2_Click(object sender, RoutedEventArgs e)
        {
        }
        private void btexport_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                mydbinit.exportgridtoxls(gridControl, "echantillon");
            }
            catch (Exception)
            {

                // The export error is rethrown unchanged, so this catch adds no handling of its
                // own.
                throw;
            }
        }
    }
}
