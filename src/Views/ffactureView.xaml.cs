/*
 * Code-behind for an invoice-style user control that connects its controls to an ffactureViewModel
 * held in the DataContext. The view model is cached in one field, read lazily from DataContext and
 * shared by the handlers. Tab changes pass the selected tab's Tag to EditOrder, Enter moves focus
 * forward, F5 calls Save, and the payment link opens a modal freglementfact dialog whose closing
 * triggers myrefresh. Any exception in these handlers is caught and discarded.
 */
using DevExpress.Xpf.Core;
using DevExpress.Xpf.Grid;
using Galvalia.Views;
using System;
using System.Windows;
using System.Windows.Input;

namespace Galvalia.Views
{
    using Galvalia.ViewModels;
    using System;
    using DevExpress.Xpf.Editors;
    using DevExpress.Xpf.Editors.Settings;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Controls.Primitives;
    using System.Windows.Ink;
    using System.Windows.Input;
    using System.Windows.Media;
    using System.Windows.Media.Animation;

    /// <summary>
    /// Interaction logic for ffactureView.xaml
    /// </summary>
    public partial class ffactureView : UserControl
    {
        /// <summary>
        /// Cached view model used by the tab, link and dialog-closed handlers; it stays null until
        /// a handler finds an ffactureViewModel in DataContext.
        /// </summary>
        ffactureViewModel? MyDataContext;
        public ffactureView()
        {
            try
            {
                InitializeComponent();
                // The field starts null, so this always reads DataContext; if that is not yet an
                // ffactureViewModel the cast gives null and the tab and link handlers read it
                // again later.
                if (MyDataContext == null)
                {
                    MyDataContext = this.DataContext as ffactureViewModel;
                }
                // Subscribed in code only after InitializeComponent, which creates tabControl.
                tabControl.SelectionChanged += TabControl_SelectionChanged;

            }
            catch (Exception m_err)
            {
            }
        }
        private void TabControl_SelectionChanged(object sender, TabControlSelectionChangedEventArgs e)
        {
            try
            {
                // An index of -1 means no tab is selected, so EditOrder is not called.
                if (tabControl.SelectedIndex < 0) { return; }
                if (MyDataContext == null)
                {
                    MyDataContext = this.DataContext as ffactureViewModel;
                }
                if (MyDataContext != null)
                {
                    // The selected tab's Tag is the number the view model gives that tab.
                    MyDataContext.EditOrder((tabControl.SelectedItem as FrameworkElement)?.Tag);
                }
            }
            catch (Exception m_err)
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
                if (e.Key == Key.Enter)
                {
                    // Enter acts like Tab, sending focus to the next element in traversal order.
                    TraversalRequest tRequest = new TraversalRequest(FocusNavigationDirection.Next);
                    UIElement keyboardFocus = Keyboard.FocusedElement as UIElement;
                    if (keyboardFocus != null)
                    {
                        keyboardFocus.MoveFocus(tRequest);
                    }
                    // Marking the key handled in the preview stage keeps Enter from reaching the
                    // focused control.
                    e.Handled = true;
                }
                if (e.Key == Key.F5)
                {
                    // F5 saves through DataContext directly rather than through the cached field.
                    if (this.DataContext == null) { return; }
                    (this.DataContext as ffactureViewModel).Save();

                }

            }
            catch (Exception m_err)
            {
            }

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

        private void lookfournisseur_SelectedIndexChanged(object sender, RoutedEventArgs e)
        {

        }

        private void lookfournisseur_EditValueChanged(object sender, EditValueChangedEventArgs e)
        {

        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            // Keyboard focus starts on lookfournisseur when the control loads.
            lookfournisseur.Focus();
        }

        private void lookfournisseur_GotFocus(object sender, RoutedEventArgs e)
        {

        }

        private void lookfournisseur_LostFocus(object sender, RoutedEventArgs e)
        {

        }

        private void buttonsave_GotFocus(object sender, RoutedEventArgs e)
        {
            // Highlights the save button while it has focus; LostFocus restores its normal colour.
            buttonsave.Background = Brushes.LimeGreen;
        }

        private void buttonsave_LostFocus(object sender, RoutedEventArgs e)
        {
            buttonsave.Background = (SolidColorBrush)new BrushConverter().ConvertFrom("#253a51");
        }

        private void buttonnew_MouseMove(object sender, MouseEventArgs e)
        {
            // Gives the new button the same colour as the unfocused save button.
            buttonnew.Background = (SolidColorBrush)new BrushConverter().ConvertFrom("#253a51");
        }

        private void Cmpp_Closed(object? sender, EventArgs e)
        {
            try
            {
                // Runs when the payment dialog closes, so the view model can refresh after changes
                // made there.
                MyDataContext.myrefresh();
            }
            catch (Exception m_err)
            {
            }
        }

        private void linkreglement_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (MyDataContext == null)
                {
                    MyDataContext = this.DataContext as ffactureViewModel;
                }
                // The dialog opens only when Isedit is true.
                if (MyDataContext.Isedit == false) { return; }
                // The first argument is 0, followed by the amounts, ids and rate read from the
                // current entity.
                freglementfact m_view = new freglementfact(0, MyDataContext.Entity.netapayer, MyDataContext.Entity.ffactureid, MyDataContext.Entity.fournisseurid,
                    MyDataContext.Entity.totalttc,MyDataContext.Entity.tauxrs);
                // Closed is attached before ShowDialog, which blocks until the dialog closes, so
                // Cmpp_Closed runs at that point.
                m_view.Closed += Cmpp_Closed;
                m_view.ShowDialog();
            }
            catch (Exception m_err)
            {
            }
        }
    }
}
