/*
 * Code-behind for a user control that shows the solde and echeance of the fournisseur picked in
 * lookfournisseur, and handles focus and closing. When the lookup value changes, the two amounts
 * come from the selected item or, if there is none, from an untracked query on a context that is
 * created on first use. After either path, if the view model in DataContext has Mystate true, it
 * is asked to Afficherdocument(1). Enter moves focus forward, the search button changes colour
 * with focus, and a button closes the window passed to the constructor.
 */
using Galvalia.ViewModels;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

using Galvalia.Model;
using DevExpress.Xpf.Core;

using System.Windows.Media;

using System;

using Microsoft.EntityFrameworkCore;

namespace Galvalia.Views
{
    /// <summary>
    /// Interaction logic for freglementView.xaml
    /// </summary>
    public partial class freglementView : UserControl
    {
        /// <summary>
        /// Backing field for mycontext. It is filled on first access and reused for every later
        /// lookup.
        /// </summary>
        departmentContext _context;
        /// <summary>
        /// Only the EditValue-without-SelectedItem branch reads this, so no context is created
        /// until that branch runs.
        /// </summary>
        protected Galvalia.Model.departmentContext mycontext => _context ?? (_context = new Galvalia.Model.departmentContext());
        Window wdd;
        /// <summary>
        /// The host window is optional; when it is null, Button_Click closes nothing.
        /// </summary>
        public freglementView(Window ww = null)
        {
            try
            {
                InitializeComponent();
                this.wdd = ww;
            }
            catch (Exception ex)
            {
                // A failure while building the XAML is shown in a message box rather than passed
                // to the caller.
                DXMessageBox.Show(ex.Message);
            }
        }

        private void DXTabControl_SelectionChanged(object sender, TabControlSelectionChangedEventArgs e)
        {
            
        }

        private void LookUpEdit_ProcessNewValue(DependencyObject sender, DevExpress.Xpf.Editors.ProcessNewValueEventArgs e)
        {
            // Runs when the lookup gets typed text that matches no item. The popup is closed, and
            // any exception is rethrown unchanged.
            try
            {
                ((DevExpress.Xpf.Grid.LookUp.LookUpEdit)sender).ClosePopup();

            }
            catch (Exception r)
            {
                throw;
            }
        }

        private void DXTabControl_SelectionChanged_1(object sender, TabControlSelectionChangedEventArgs e)
        {
        }

        private void DXTabControl_SelectionChanged_2(object sender, TabControlSelectionChangedEventArgs e)
        {

        }

        private void DXTabControl_SelectionChanged_3(object sender, TabControlSelectionChangedEventArgs e)
        {
            
        }

        private void lookfournisseur_DefaultButtonClick(object sender, RoutedEventArgs e)
        {
 
        }

        private void lookfournisseur_EditValueChanged(object sender, DevExpress.Xpf.Editors.EditValueChangedEventArgs e)
        {
            try
            {
                // A null EditValue or one that prints as "0" counts as no selection, so both
                // amounts are reset to "0.000".
                if (lookfournisseur.EditValue == null || lookfournisseur.EditValue.ToString() == "0")
                {
                    xsolde.Text = "0.000";
                    xecheance.Text = "0.000";
                }
                else if (lookfournisseur.SelectedItem != null)
                {
                    var da = lookfournisseur.SelectedItem as fournisseur;
                    // The spaces in the format are literal group separators, and three decimals
                    // are always shown: 1234567.5 becomes "1 234 567.500".
                    xsolde.Text = da.solde.ToString("### ### ##0.000");
                    xecheance.Text = da.echeance.ToString("### ### ##0.000");

                    // If DataContext is not a freglementViewModel, the amounts are still shown but
                    // no document refresh is requested.
                    var _freglement = base.DataContext as freglementViewModel;
                    if (_freglement != null)
                    {if (_freglement.Mystate == true)
                            _freglement.Afficherdocument(1);
                    }

                }

                else if (lookfournisseur.EditValue != null)
                {
                    var _freglement = base.DataContext as freglementViewModel;
                    // The unboxing cast requires EditValue to hold a long. AsNoTracking keeps this
                    // read-only entity out of the shared context's change tracker.
                    var frs = mycontext.fournisseurs.AsNoTracking().Where(x => x.fournisseurid == (long)lookfournisseur.EditValue).FirstOrDefault();
                    xsolde.Text = frs.solde.ToString("### ### ##0.000");
                    xecheance.Text = frs.echeance.ToString("### ### ##0.000");
                    // Same Mystate check as the SelectedItem branch, so both paths refresh the
                    // same way.
                    if (_freglement != null)
                    {
                        if (_freglement.Mystate == true)
                            _freglement.Afficherdocument(1);
                    }
                }
            }
            catch (Exception ex)
            {
            }
        }

        private void lookfournisseur_SelectedIndexChanged(object sender, RoutedEventArgs e)
        {
        }

        private void buttonbuscar_GotFocus(object sender, RoutedEventArgs e)
        {
            try
            {
                // Highlights the search button while it has keyboard focus; LostFocus restores the
                // colour.
                buttonbuscar.Background = Brushes.LimeGreen;
            }
            catch (Exception r)
            {

            }
        }

        private void buttonbuscar_LostFocus(object sender, RoutedEventArgs e)
        {
            try
            {
                // Restores the button's resting colour, parsed from its hex form each time focus
                // leaves.
                buttonbuscar.Background = (SolidColorBrush)new BrushConverter().ConvertFrom("#2d89ef");
            }
            catch (Exception a)
            {
            }
        }
        private void UserControl_KeyDown(object sender, KeyEventArgs e)
        {
            try
            {
                // Enter acts like Tab, moving focus to the next element. Marking it handled stops
                // the key from reaching other handlers.
                if (e.Key == Key.Enter)
                {
                    TraversalRequest tRequest = new TraversalRequest(FocusNavigationDirection.Next);
                    UIElement keyboardFocus = Keyboard.FocusedElement as UIElement;

                    if (keyboardFocus != null)
                        keyboardFocus.MoveFocus(tRequest);

                    e.Handled = true;
                }
            }
            catch (Exception ex)
            {
                DXMessageBox.Show(ex.Message);
            }
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                // Gives the fournisseur lookup initial focus so typing can start at once.
                lookfournisseur.Focus();
            }
            catch (Exception ex)
            {
                DXMessageBox.Show(ex.Message);
            }
        }

        private void buttonbuscar_Click(object sender, RoutedEventArgs e)
        {
            try
            {

                // After a search click, focus moves to bouttonnew.
                bouttonnew.Focus();

            }
            catch (Exception ex)
            {
                DXMessageBox.Show(ex.Message);
            }
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Only a window passed to the constructor can be closed from here.
                if (this.wdd != null)
                    wdd.Close();
            }
            catch (Exception ex)
            {
            }
        }
    }
}
