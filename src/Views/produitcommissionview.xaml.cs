/*
 * Code-behind for a user control that switches part of its layout from a combo box and sets up its
 * grid's columns on load. When the combo box selection changes, tab2 and the confirm button are
 * shown or hidden. On load, it looks up the first master view record named "produitcommissionView"
 * and has the view model build the grid columns for that record's id.
 */
using DevExpress.Xpf.Core;
using DevExpress.Xpf.Editors;
using DevExpress.Xpf.Grid;
using DevExpress.Xpf.Grid.LookUp;
using Galvalia.Model;
using Galvalia.ViewModels;
using Syncfusion.Windows.Shared;
using Syncfusion.Windows.Tools.Controls;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace Galvalia.Views
{
    /// <summary>
    /// Logique d'interaction pour produitcommissionView.xaml
    /// </summary>
    public partial class produitcommissionView : UserControl
    {
        public produitcommissionView()
        {
            try
            {
                // If building the XAML fails, the message is shown in a box and the control is
                // still created.
                InitializeComponent();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }

        }
        private void comboBox0_SelectedIndexChanged(object sender, RoutedEventArgs e)
        {
            try
            {
                TypeDescriptor.GetConverter(typeof(FontStyle));
                // Only index 0 shows the tab and button. A cleared selection of -1 also takes the
                // else branch, while index 1 or higher hides them.
                if ((sender as ComboBoxEdit).SelectedIndex > 0)
                {
                    // Hidden keeps the layout space reserved, so surrounding elements do not move.
                    tab2.Visibility = Visibility.Hidden;
                    btconfirmer.Visibility = Visibility.Hidden;
                }
                else
                {
                    btconfirmer.Visibility = Visibility.Visible;
                    tab2.Visibility = Visibility.Visible;

                }

            }
            catch (Exception ex)
            {
            }
        }
        #region Loaded

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {

                // Without a produitcommissionViewModel as DataContext, the grid is left with its
                // default columns.
                var dataContext = DataContext as produitcommissionViewModel;
                if (dataContext != null)
                {
                    List<masterview> Listg;
                    Listg = mydbinit.GetListMasterview("produitcommissionView", mydbinit.mycontext);
                    if (Listg.FirstOrDefault() != null)
                    {
                        // The view id is stored first because Affectcolumns receives it to pick
                        // the column definitions.
                        dataContext.Myviewid = Listg.FirstOrDefault().masterviewid;
                        dataContext.Affectcolumns(prodprintGrid, dataContext.Myviewid, "produitcommissionView");
                        // Binding after Affectcolumns has filled Columns, then refreshing, redraws
                        // the grid with the new column set.
                        prodprintGrid.ColumnsSource = dataContext.Columns;
                        prodprintGrid.RefreshData();
                    }
                }
            }
            catch (Exception ex)
            {
            }
        }

        #endregion
    }
}
