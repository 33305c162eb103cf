/*
 * Code-behind for a screen built around a client lookup. When the lookup's value or selection
 * changes, it shows the chosen client's solde and echeance with three decimals. If the lookup has
 * a value but no loaded item, it reads the client by id from the database instead. It then asks
 * the view model to redisplay its document when Mystate is true. Enter moves focus to the next
 * control, focus starts on the lookup when loaded, and the search button changes colour while it
 * holds focus.
 */
using Galvalia.Model;
using Galvalia.ViewModels;
using Microsoft.EntityFrameworkCore;
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace Galvalia.Views
{
    /// <summary>
    /// Logique d'interaction pour creglementView.xaml
    /// </summary>
    public partial class creglementView : UserControl
    {
        /// <summary>
        /// Created lazily through mycontext, so a database context is opened only when the id-based
        /// fallback query in lookclient_EditValueChanged actually runs.
        /// </summary>
        private departmentContext? _context;
        protected departmentContext mycontext => _context ??= new departmentContext();
        public creglementView()
        {
            try
            {
                InitializeComponent();
            }
            catch (Exception ex) { }
        }

        private void DXTabControl_SelectionChanged(object sender, DevExpress.Xpf.Core.TabControlSelectionChangedEventArgs e)
        {

        }

        /// <summary>
        /// Closes the popup when the user enters a value that is not in the list; the event is not
        /// marked handled here.
        /// </summary>
        private void LookUpEdit_ProcessNewValue(DependencyObject sender, DevExpress.Xpf.Editors.ProcessNewValueEventArgs e)
        {
            ((DevExpress.Xpf.Grid.LookUp.LookUpEdit)sender).ClosePopup();
        }

        private void DXTabControl_SelectionChanged_1(object sender, DevExpress.Xpf.Core.TabControlSelectionChangedEventArgs e)
        {

        }

        private void DXTabControl_SelectionChanged_2(object sender, DevExpress.Xpf.Core.TabControlSelectionChangedEventArgs e)
        {

        }

        private void DXTabControl_SelectionChanged_3(object sender, DevExpress.Xpf.Core.TabControlSelectionChangedEventArgs e)
        {

        }

        /// <summary>
        /// Uses the same display and refresh logic as lookclient_EditValueChanged, but has no reset
        /// for an empty value and no database fallback.
        /// </summary>
        private void lookclient_SelectedIndexChanged(object sender, RoutedEventArgs e)
        {
               
            try
            {
                if (lookclient.SelectedItem != null)
                {
                    client clientselectionne = lookclient.SelectedItem as client;
                    xsolde.Text = clientselectionne.solde.ToString("### ### ##0.000");
                    xecheance.Text = clientselectionne.echeance.ToString("### ### ##0.000");

                    creglementViewModel mdata = DataContext as creglementViewModel;
                    if (mdata != null)
                    {

                        // Afficherdocument(1) is requested only while Mystate is true, so the
                        // displayed amounts update even when the document is not refreshed.
                        if (mdata.Mystate == true)
                        {
                            mdata.Afficherdocument(1);
                        }
                        
                    }
                }
            }
            catch (Exception ex) { }
        }

        private void lookclient_EditValueChanged(object sender, DevExpress.Xpf.Editors.EditValueChangedEventArgs e)
        {
               
            try
            {
                // A null value, or one whose text is "0", counts as no client. Both amounts reset
                // to 0.000, and the view model is not asked to refresh.
                if (lookclient.EditValue == null || lookclient.EditValue.ToString() == "0")
                {
                    xsolde.Text = "0.000";
                    xecheance.Text = "0.000";
                    return ;
                }
                // The lookup's loaded item already carries solde and echeance, so no query is
                // needed on this path.
                if (lookclient.SelectedItem != null)
                {
                    client clientselectionne = lookclient.SelectedItem as client;
                    xsolde.Text = clientselectionne.solde.ToString("### ### ##0.000");
                    xecheance.Text = clientselectionne.echeance.ToString("### ### ##0.000");

                    creglementViewModel mdata = DataContext as creglementViewModel;
                    if (mdata != null)
                    {

                        if (mdata.Mystate == true)
                        {
                            mdata.Afficherdocument(1);
                        }

                    }
                }
                else if (lookclient.EditValue != null)
                {
                    creglementViewModel mdata = DataContext as creglementViewModel;
                    // The cast requires EditValue to be a boxed long; any other type throws and
                    // lands in the catch below.
                    client clientselectionne = mycontext.clients.AsNoTracking().Where(x => x.clientid == (long)lookclient.EditValue).FirstOrDefault();
               
                    xsolde.Text = clientselectionne.solde.ToString("### ### ##0.000");
                    xecheance.Text = clientselectionne.echeance.ToString("### ### ##0.000");

                   
                    if (mdata != null)
                    {

                        if (mdata.Mystate == true)
                        {
                            mdata.Afficherdocument(1);
                        }

                    }

                }
            }
            catch (Exception ex) { }
        }

        private void lookclient_DefaultButtonClick(object sender, RoutedEventArgs e)
        {

        }

        /// <summary>
        /// Makes Enter act like Tab. Focus moves to the next element in tab order from whatever has
        /// keyboard focus, and the key is marked handled so the focused control does not also
        /// process it.
        /// </summary>
        private void UserControl_KeyDown(object sender, KeyEventArgs e)
        {
            try
            {
                if (e.Key == System.Windows.Input.Key.Enter)
                {

                    TraversalRequest trveralRequest = new TraversalRequest(FocusNavigationDirection.Next);
                    UIElement? keybordFocusElement = Keyboard.FocusedElement as UIElement;

                    if (keybordFocusElement != null)
                    {
                        keybordFocusElement.MoveFocus(trveralRequest);
                    }

                    e.Handled = true;
                }
            }
            catch (Exception ex) { }
        }

        private void buttonbuscar_GotFocus(object sender, RoutedEventArgs e)
        {
            try
            {
                // Highlights the button while it has focus; LostFocus puts back the #2d89ef
                // background.
                this.buttonbuscar.Background = System.Windows.Media.Brushes.LimeGreen;

            }
            catch (Exception ex) { }
        }

        private void buttonbuscar_LostFocus(object sender, RoutedEventArgs e)
        {
            try
            {
                // The hex colour is parsed into a new brush each time focus is lost.
                this.buttonbuscar.Background = (SolidColorBrush)new BrushConverter().ConvertFrom("#2d89ef");

            }
            catch (Exception ex) { }
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                // Starts focus on the client lookup so that selecting a client is the first step
                // once the screen loads.
                lookclient.Focus();
            }
            catch (Exception ex) { }
        }

        private void buttonbuscar_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // After the click, focus moves to bouttonnew, which keeps the Enter-driven flow
                // going forward.
                bouttonnew.Focus();
            }
            catch (Exception ex) { }
        }
    }
}
