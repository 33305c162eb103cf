/*
 * Code-behind for a WPF UserControl whose layout comes from its XAML markup. The constructor loads
 * that markup, and only the key handler does any work, passing the key event to the control's own
 * OnPreviewKeyDown. The grid, focus and lookup handlers take no action.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using DevExpress.Mvvm;
using DevExpress.Xpf.Core;
using DevExpress.Xpf.Editors;
using DevExpress.Xpf.Grid;
using System.Windows.Interop;
using System.Windows.Threading;
using System.Runtime.CompilerServices;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Windows.Media.Media3D;
using Syncfusion.XlsIO;
using System.Security.Cryptography;

namespace Galvalia.Views
{
    /// <summary>
    /// Logique d'interaction pour detailachatView.xaml
    /// </summary>
    public partial class detailachatView : UserControl
    {
        public detailachatView()
        {
            // Any exception raised while the markup loads is caught and dropped, so construction
            // never fails here, but the control may be left without its markup elements.
            try
            {
                InitializeComponent();
            }
            catch (Exception)
            {

            }
        }

        /// <summary>
        /// Makes no change to the event args, so it has no effect on the row.
        /// </summary>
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
                // Hands the event args to UserControl's OnPreviewKeyDown, and any exception thrown
                // from that call is swallowed.
                base.OnPreviewKeyDown(e);
            }
            catch (Exception)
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
    }
}
