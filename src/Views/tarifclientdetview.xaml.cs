/*
 * Code-behind for a WPF UserControl that hosts a DevExpress grid. Its one active behaviour is
 * turning the Enter key into a move to the next grid cell. All the other handlers have empty
 * bodies.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using DevExpress.Xpf.Grid;

namespace Galvalia.Views
{
    /// <summary>
    /// Logique d'interaction pour tarifclientdetView.xaml
    /// </summary>
    public partial class tarifclientdetView : UserControl
    {
        public tarifclientdetView()
        {
            try
            {
                InitializeComponent();


            }
            catch (Exception ex)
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
                // Enter moves to the next cell instead of doing the grid's own Enter handling. The
                // cast assumes the handler is attached to a TableView. Setting Handled stops
                // handlers further along the route that do not ask for handled events.
                if (e.Key == Key.Enter )
                {
                    ((TableView)sender).MoveNextCell();
                    e.Handled = true;
                }
             
                // Passes the same event arguments, possibly already marked handled, on to the
                // UserControl's own preview-key handling.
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

        private void lookUpEditDatabase_PopupOpening(object sender, DevExpress.Xpf.Editors.OpenPopupEventArgs e)
        {

        }
    }
}
