/*
 * Code-behind for a WPF user control that drives a cblViewModel from UI events. Tab changes open
 * the matching order through EditOrder, and function keys call save, create and print on the view
 * model. A link opens a modal reglementwindow for the current entity and calls myrefresh when it
 * closes. Some buttons change background on focus or mouse movement. MyDataContext caches the
 * DataContext cast and is resolved again in handlers while it is still null.
 */
using DevExpress.Xpf.Core;
using DevExpress.Xpf.Editors;
using DevExpress.Xpf.Grid;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using Window = System.Windows.Window;
using Galvalia.ViewModels;
using Syncfusion.UI.Xaml.Grid;

namespace Galvalia.Views
{
    /// <summary>
    /// Logique d'interaction pour cblview.xaml
    /// </summary>
    public partial class cblView : UserControl
    {
        /// <summary>
        /// Null until DataContext holds a cblViewModel; the constructor and handlers each retry the
        /// cast while it is null.
        /// </summary>
        private cblViewModel MyDataContext;
        public cblView()
        {
            // Any exception here is swallowed, so a failure in InitializeComponent or the cast
            // raises no message.
            try {InitializeComponent();
                tabControl.SelectionChanged += TabControl_SelectionChanged;
                 if (MyDataContext == null) { MyDataContext = this.DataContext as cblViewModel; }}
            catch (Exception) { }
        }
        private void TabControl_SelectionChanged(object sender, TabControlSelectionChangedEventArgs e)
        {
            // SelectedIndex is -1 when no tab is selected, and EditOrder is never called with a
            // negative index.
            try { if (tabControl.SelectedIndex < 0) { return; }
                 if (MyDataContext == null) { MyDataContext = this.DataContext as cblViewModel; }
                if (MyDataContext != null) { MyDataContext.EditOrder(tabControl.SelectedIndex); }}
            catch (Exception) { }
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
            // Tab moves focus to the next element and sets Handled, so the focused control's own
            // Tab handling is skipped. F3 saves, F2 calls CreateDocument("cbl"), and F4 and F5
            // call MyPrint with two report names. These keys use DataContext directly rather than
            // MyDataContext, and any exception is shown in a message box.
            try { if (e.Key == Key.Tab) { TraversalRequest myTraversalRequest = new TraversalRequest(FocusNavigationDirection.Next); UIElement keyboardFocus = Keyboard.FocusedElement as UIElement; if (keyboardFocus != null) { keyboardFocus.MoveFocus(myTraversalRequest); } e.Handled = true; }
                else if(e.Key == Key.F3) { if (this.DataContext == null) { return; } (this.DataContext as cblViewModel).Save(); }
                else if (e.Key == Key.F2) { if (this.DataContext == null) { return; } (this.DataContext as cblViewModel).CreateDocument("cbl"); }
                else if (e.Key == Key.F4) { if (this.DataContext == null) { return; } (this.DataContext as cblViewModel).MyPrint("etat_bl"); }
                else if (e.Key == Key.F5) { if (this.DataContext == null) { return; } (this.DataContext as cblViewModel).MyPrint("etat_ticket"); }
            }
            catch (Exception ex) { System.Windows.MessageBox.Show(ex.Message); }
        }

        private void lookUpEditDatabase_Loaded(object sender, RoutedEventArgs e)
        {
        }

        private void lookUpEditDatabase_PopupOpening(object sender, OpenPopupEventArgs e)
        {
        }

        private void DXTabControl_SelectionChanged_3(object sender, TabControlSelectionChangedEventArgs e)
        {
        }

        private void lookclient_EditValueChanged(object sender, EditValueChangedEventArgs e)
        {
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            // Puts keyboard focus on the client lookup as soon as the control is loaded.
            try { lookclient.Focus(); }
            catch (Exception) { }
        }

        private void buttonsave_GotFocus(object sender, RoutedEventArgs e)
        {
            // Highlights the save button while it holds keyboard focus.
            buttonsave.Background = System.Windows.Media.Brushes.LimeGreen;
        }

        /// <summary>
        /// Restores the save button's look by copying buttonnew's current background rather than a
        /// fixed brush.
        /// </summary>
        private void buttonsave_LostFocus(object sender, RoutedEventArgs e)
        {buttonsave.Background = buttonnew.Background;
        }

        private void sfMultiColumn_PopupOpening(object sender, Syncfusion.UI.Xaml.Grid.PopupOpeningEventArgs e)
        {
        }

        private void sfMultiColumn_PopupOpened(object sender, Syncfusion.UI.Xaml.Grid.PopupOpenedEventArgs e)
        {
        }

        private void mycbl_Closed(object sender, EventArgs e)
        {
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
        }

        private void buttonnew_GotFocus(object sender, RoutedEventArgs e)
        {
        }

        private void buttonnew_LostFocus(object sender, RoutedEventArgs e)
        {
        }

        private void buttonnew_LostMouseCapture(object sender, MouseEventArgs e)
        {
        }

        private void buttonnew_GotMouseCapture(object sender, MouseEventArgs e)
        {
        }

        private void buttonnew_MouseDown(object sender, MouseButtonEventArgs e)
        {
        }

        private void buttonnew_MouseMove(object sender, MouseEventArgs e)
        {
            // Each mouse move over buttonnew sets its background to the print button's background.
            buttonnew.Background = buttonprint.Background;
        }

        private void linkreglement_Click(object sender, RoutedEventArgs e)
        {
            try { if (MyDataContext == null) { MyDataContext = this.DataContext as cblViewModel; }
                // The payment window opens only while the view model is in edit mode, and
                // exceptions raised here are swallowed.
                if(!MyDataContext.Isedit) { return; }
                // Passes 2, netapayer, cblid, clientid, totalttc, 0 and the entity itself, in that
                // order, to reglementwindow.
                reglementwindow Creg = new reglementwindow(2, MyDataContext.Entity.netapayer, MyDataContext.Entity.cblid, MyDataContext.Entity.clientid, MyDataContext.Entity.totalttc, 0, MyDataContext.Entity);
                Creg.Closed += Creg_Closed;
                // ShowDialog blocks until the window closes, and Creg_Closed runs when it does.
                Creg.ShowDialog();
            }
            catch (Exception) { }
        }

        private void Creg_Closed(object sender, EventArgs e)
        {
            try {
               if (MyDataContext == null) { MyDataContext = this.DataContext as cblViewModel; }
               // Calls myrefresh after the payment window closes, but only when a cblViewModel can
               // be resolved.
               if(MyDataContext != null)MyDataContext.myrefresh();
            }
            catch (Exception) { }
        }
    }
}
