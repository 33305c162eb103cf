/*
 * Page that hosts the steps editor and moves between pages. The constructor sets the view model as
 * DataContext before InitializeComponent, so the steps are loaded before the bindings are created.
 * The buttons go forward to a new modeoperatoireView or back in the navigation history, and errors
 * are shown in a message box.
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
    /// Logique d'interaction pour etapedepesageView.xaml
    /// </summary>
    public partial class etapedepesageView : Page
    {
        #region Function

          public etapedepesageView()
        {
            try
            {
                DataContext = new etapedepesageViewModel();
                InitializeComponent();
              

            }
            catch (Exception ex)
            {
                DXMessageBox.Show(ex.Message);
            }
        }

        #endregion

        private void PART_NextPageButton_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // A new instance is created on each click, so the next page starts from a fresh
                // view.
                var productionview = new modeoperatoireView();
                NavigationService.Navigate(productionview);
            }
            catch (Exception ex)
            {
                DXMessageBox.Show(ex.Message);
            }
        }

        private void PART_PrecedentePageButton_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // GoBack throws InvalidOperationException when there is no back entry; the catch
                // shows that message.
                NavigationService.GoBack();
            }
            catch (Exception ex)
            {
                DXMessageBox.Show(ex.Message);
            }
        }
    }

}
