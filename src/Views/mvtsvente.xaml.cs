/*
 * Code-behind for a window whose sfgrid qte column header reads "Qte Vendue" when isvente is true
 * and "Qte Achetée" otherwise. Moving the current cell passes that row's data to
 * AfficherTailleCouleur on the mvtsachatViewModel in DataContext, then opens expander1. Failures
 * in the constructor and during navigation are shown in a DXMessageBox instead of propagating.
 */
using Galvalia.ViewModels;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using System.Windows.Media.Animation;

namespace Galvalia.Views
{
    /// <summary>
    /// Logique d'interaction pour mvtsvente.xaml
    /// </summary>
    public partial class mvtsvente : Window
    {
        
     
        public mvtsvente(bool isvente)
        {
               try
                 {
                     InitializeComponent();

                     if (isvente)
                     {
                         // The column is looked up by its "qte" key. If that key is absent, the
                         // catch below reports the exception.
                         this.sfgrid.Columns["qte"].HeaderText = "Qte Vendue";

                     }

                     else
                     {
                         this.sfgrid.Columns["qte"].HeaderText = "Qte Achetée";

                     }
                 }
                catch (Exception ex)
                {
                    DXMessageBox.Show(ex.Message);
                }
            

        }
       
        private void btn_Cancel_Click(object sender, RoutedEventArgs e)
        {
      
            // DialogResult is set before Close so that a caller using ShowDialog gets true back.
            DialogResult = true;
            Close();
        }
      
       

        private void sfgrid_CurrentCellRequestNavigate(object sender, Syncfusion.UI.Xaml.Grid.CurrentCellRequestNavigateEventArgs e)
        {
            try
            {
                // If DataContext is not a mvtsachatViewModel, mvtVm is null and the next call
                // throws, which the message box then reports.
                Galvalia.ViewModels.mvtsachatViewModel mvtVm = this.DataContext as Galvalia.ViewModels.mvtsachatViewModel;

                mvtVm.AfficherTailleCouleur(e.RowData);


                if (this.expander1.IsExpanded == false)
                {

                    this.expander1.IsExpanded = true;
                }

            }
            catch (Exception ex)
            {

                DXMessageBox.Show(ex.Message);
            }
        }

        private void expander1_Expanded(object sender, RoutedEventArgs e)
        {
        }
    }
}
