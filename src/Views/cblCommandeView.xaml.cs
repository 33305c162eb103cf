/*
 * Code-behind for an order view. Whenever the list selection changes, the selected orders are
 * copied into the view model's Selected list and AfficherDetails is then called to show their
 * details. Select-all and unselect-all change that same list. Every handler here that has a body
 * catches all exceptions and discards them silently.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Galvalia.Views
{
    /// <summary>
    /// Logique d'interaction pour cblcommandeView.xaml
    /// </summary>
    public partial class cblcommandeView : UserControl
    {
        public cblcommandeView()
        {
            try
            {
                InitializeComponent();
            }
            catch (Exception)
            {

            }
        }

        private void TableView_ValidateRow(object sender, DevExpress.Xpf.Grid.GridRowValidationEventArgs e)
        {

        }

        private void TableView_InitNewRow(object sender, DevExpress.Xpf.Grid.InitNewRowEventArgs e)
        {

        }

        private void TableView_InvalidRowException(object sender, DevExpress.Xpf.Grid.InvalidRowExceptionEventArgs e)
        {

        }

        private void view_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            try
            {
                // Passes the grid's key event to the UserControl's own preview-key handling.
                base.OnPreviewKeyDown(e);
            }
            catch (System.Exception)
            {
            }
        }

        private void gridprix_IsKeyboardFocusWithinChanged(object sender, DependencyPropertyChangedEventArgs e)
        {

        }

        private void lookUpEditDatabase_Loaded(object sender, RoutedEventArgs e)
        {

        }

        private void lookUpEditDatabase_PopupOpening(object sender, DevExpress.Xpf.Editors.OpenPopupEventArgs e)
        {

        }

        private void mylistview_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // If DataContext is not a cblcommandeViewModel, the as cast yields null and the
            // assignment throws; the catch absorbs it and no details are shown.
            try
            {
                // The list is rebuilt from SelectedItems on every change, so Selected always holds
                // the whole current selection. For example, selecting three orders and then
                // deselecting one leaves two.
                System.Collections.Generic.List<Model.ccommande> list = new System.Collections.Generic.List<Model.ccommande>();
                // The cast in foreach throws on any item that is not a ccommande, and the catch
                // then leaves Selected unchanged.
                foreach (Model.ccommande cm in mylistview.SelectedItems)
                {
                    list.Add(cm);
                }
                (DataContext as ViewModels.cblcommandeViewModel).Selected = list;
                (DataContext as ViewModels.cblcommandeViewModel).AfficherDetails();
            }
            catch (System.Exception)
            {
            }
        }

        private void selectAll(object sender, RoutedEventArgs e)
        {
            try
            {
                // The view model is not updated here; it sees the new selection only through the
                // selection-changed path.
                mylistview.SelectAll();
            }
            catch (System.Exception)
            {
            }
        }

        private void unSelectAll(object sender, RoutedEventArgs e)
        {
            try
            {
                mylistview.UnselectAll();
            }
            catch (System.Exception)
            {
            }
        }
    }
}
