/*
 * Code-behind for a billing view built around a multi-select list of fbl items. Each selection
 * change copies the whole current selection into the ffacturationblViewModel's Selected list and
 * then calls AfficherDetails on it. Two buttons select or clear all items. In a table view, Enter
 * moves to the next cell. Several grid and lookup handlers have empty bodies, and every non-empty
 * handler catches and discards its exceptions without notice.
 */
using DevExpress.Xpf.Grid;
using System;
using System.Windows.Input;
using DevExpress.Xpf.Editors;
using DevExpress.Xpf.Editors.Settings;
using Galvalia.ViewModels;
using System.Data.SqlClient;
using System.IO.Ports;
using Syncfusion.Windows.Tools.Controls;
using Syncfusion.Windows.Tools;
using System.Windows.Controls;
using System.Windows;
using System.Windows.Threading;
using System.Collections.Generic;
using Galvalia.Model;
using Syncfusion.UI.Xaml.Grid;
using Syncfusion.UI.Xaml.Grid.Helpers;
using RoutedEventArgs = System.Windows.RoutedEventArgs;

namespace Galvalia.Views
{
    public partial class fblFacturationView : UserControl
    {
        public fblFacturationView()
        {
            try
            {
                this.InitializeComponent();
            }
            catch (Exception ex)
            {
            }
        }
        private void TableView_ValidateRow(object sender, GridRowValidationEventArgs e)
        {

        }
        private void TableView_InitNewRow(object sender, InitNewRowEventArgs e)
        {

        }
        private void TableView_InvalidRowException(object sender, InvalidRowExceptionEventArgs e)
        {

        }
        private void view_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            try
            {
                // Enter moves to the next cell and is marked handled, so later handlers do not see
                // the key. If sender is not a TableView, the cast yields null and the resulting
                // exception is swallowed.
                if (e.Key == Key.Enter)
                {
                    (sender as TableView).MoveNextCell();
                    e.Handled = true;
                }
                // Runs for every key, Enter included, passing the same event arguments to the
                // control's own OnPreviewKeyDown.
                base.OnPreviewKeyDown(e);
            }
            catch (Exception ex)
            {

            }
        }
        private void gridprix_IsKeyboardFocusWithinChanged(object sender, DependencyPropertyChangedEventArgs e)
        {

        }
        private void lookUpEditDatabase_Loaded(object sender, RoutedEventArgs e)
        {

        }
        private void lookUpEditDatabase_PopupOpening(object sender, OpenPopupEventArgs e)
        {

        }
        private void selectAll(object sender, System.Windows.RoutedEventArgs e)
        {
            try
            {
                mylistview.SelectAll();
            }
            catch (Exception ex) { }
        }
        private void unSelectAll(object sender, System.Windows.RoutedEventArgs e)
        {
            try
            {
                mylistview.UnselectAll();
            }
            catch (Exception ex) { }
        }
        private void mylistview_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                // Rebuilds the list from SelectedItems each time instead of using the added or
                // removed items, so the view model always gets the full selection. For example,
                // selecting a third item sends a list of three. Selected is assigned before
                // AfficherDetails runs, so the details use the new list. If an item is not a
                // Model.fbl, or DataContext is not the view model, the handler throws and the
                // exception is swallowed.
                List<Model.fbl> myseleted = new List<Model.fbl>();
                foreach (Model.fbl bl in mylistview.SelectedItems)
                {
                    myseleted.Add(bl);
                }
                (this.DataContext as ffacturationblViewModel).Selected = myseleted;
                (this.DataContext as ffacturationblViewModel).AfficherDetails();
            }
            catch(Exception ex) { }
        }
    }
}
