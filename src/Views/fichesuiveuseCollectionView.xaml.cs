/*
 * User control for the fiche list. Its constructor only loads the XAML and discards any exception
 * from that, and its cell appearance handler is empty, so cells keep the grid's normal appearance.
 */
using DevExpress.Mvvm.DataAnnotations;
using DevExpress.Xpf.Grid;
using Galvalia.Common;
using Galvalia.Model;
using Galvalia.ViewModels;
using System;
using System.Windows.Controls;

namespace Galvalia.Views
{
    /// <summary>
    /// Logique d'interaction pour fichesuiveuseCollectionView.xaml
    /// </summary>
    public partial class fichesuiveuseCollectionView : UserControl
    {
        #region Function

        public fichesuiveuseCollectionView()
        {
            try
            {
                InitializeComponent();
            }
            catch(Exception)
            {
            }
        }


        #endregion

        private void TableView_CustomCellAppearance(object sender, CustomCellAppearanceEventArgs e)
        {

        }
    }
  
}
