/*
 * Code-behind for a WPF user control showing sale details, reported to its host as a
 * document-state dock item. Exceptions raised while loading the markup or during preview key
 * handling are caught and discarded. The grid and lookup handlers have empty bodies.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using DevExpress.Xpf.Grid;
using DevExpress.Data;
using System.Windows.Threading;
using Syncfusion.Windows.Tools.Controls;
using Syncfusion.UI.Xaml.Charts;
using DevExpress.Xpf.Editors;
using Galvalia.Model;

namespace Galvalia.Views
{
    /// <summary>
    /// Logique d'interaction pour detailventeView.xaml
    /// </summary>
    public partial class detailventeView : UserControl
    {
        public detailventeView()
        {
            // An exception thrown by InitializeComponent is caught and discarded, so construction
            // still completes, possibly with only part of the markup loaded.
            try
            {
                InitializeComponent();
            }
            catch (Exception)
            {

            }
           
        }

        /// <summary>
        /// Title is a plain settable property; nothing in this class reads or assigns it.
        /// </summary>
        public string Title { get; set; }

        /// <summary>
        /// State has no setter and returns DockState.Document on every read.
        /// </summary>
        public DockState State
        {
            get
            {
                return DockState.Document;
            }
        }

        /// <summary>
        /// The grid validation, new-row and invalid-row handlers have empty bodies, so they add no
        /// behaviour of their own.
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
                // Forwards the key event to the base OnPreviewKeyDown; any exception it throws is
                // caught and dropped.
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
