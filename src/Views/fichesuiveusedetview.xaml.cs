/*
 * User control for a fiche's details, whose behaviour is defined mostly in XAML. A load error is
 * reported with the standard WPF MessageBox. The sorting handler and the first cell appearance
 * handler are empty, so only the second appearance handler changes how cells look.
 */
using DevExpress.Mvvm.DataAnnotations;
using DevExpress.Xpf.Grid;
using Galvalia.Common;
using Galvalia.Model;
using Galvalia.ViewModels;
using System;
using System.Windows;
using System.Windows.Controls;

namespace Galvalia.Views
{
    /// <summary>
    /// Logique d'interaction pour fichesuiveusedetView.xaml
    /// </summary>
    public partial class fichesuiveusedetView : UserControl
    {
        #region Function

        public fichesuiveusedetView()
        {
            try
            {
                InitializeComponent();
            }
            catch(Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

      
        #endregion

        private void Gridfichesuiveusedet_EndSorting(object sender, RoutedEventArgs e)
        {
            
        }

        private void TableView_CustomCellAppearance(object sender, CustomCellAppearanceEventArgs e)
        {

        }

        private void TableView_CustomCellAppearance_1(object sender, CustomCellAppearanceEventArgs e)
        {
            // Applies the value computed by the conditional formatting as the cell's appearance;
            // setting Handled marks the appearance as supplied by this handler.
            e.Result = e.ConditionalValue;
            e.Handled = true;
        }
    }
  
}
