/*
 * Code-behind for gamme1CollectionView; it loads its XAML, then gives prodprintGrid a
 * SearchHelperExt bound to that grid, and reports any failure in a message box.
 */
using DevExpress.Mvvm.Native;
using Galvalia;
using System;
using System.Windows;
using System.Windows.Controls;

namespace LorraFen.Views
{
    /// <summary>
    /// Logique d'interaction pour gamme1CollectionView.xaml
    /// </summary>
    public partial class gamme1CollectionView : UserControl
    {
        public gamme1CollectionView()
        {
            try
            {
                InitializeComponent();
                // Needs InitializeComponent first, which creates prodprintGrid.
                prodprintGrid.SearchHelper  = new SearchHelperExt(prodprintGrid);

            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

    }
}
