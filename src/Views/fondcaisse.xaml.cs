/*
 * A WPF dialog records the opening cash float for a session. The date picker starts at the current
 * time, and the amount field starts at zero with a minimum of zero. When the user confirms, the
 * dialog inserts an open cash-journal row inside a transaction. It then stores the saved entity
 * and an "open day" flag in the shared mydbinit state and closes. Pressing Enter moves focus
 * forward instead of submitting.
 */
using System;
using DevExpress.Xpf.Core;
using Galvalia.Model;
using Microsoft.EntityFrameworkCore;
using System.Windows;
using System.Windows.Input;

namespace Galvalia.Views
{
    /// <summary>
    /// Logique d'interaction pour fondcaisse.xaml
    /// </summary>
    public partial class FondCaisse : Window
    {
        /// <summary>
        /// The amount captured when the user confirms, reused in the prompt and in the inserted
        /// row.
        /// </summary>
        decimal Myfondcaisse;
        public FondCaisse()
        {
            try
            {
                InitializeComponent();

                this.txtdate.DateTime = DateTime.Now;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        private void btn_Cancel_Click(object sender, RoutedEventArgs e)
        {
            try
            {

                this.Close();
            }
            catch (Exception)
            {

            }
        }

        private void btadd_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                Myfondcaisse = txtmontant.Value;
                // Any answer other than Yes returns early, so nothing is written and the window
                // stays open.
                if (DXMessageBox.Show("Fond de caisse :" + Myfondcaisse.ToString(),
                "Voulez vous valider ce Fond de caisse ?", MessageBoxButton.YesNo, MessageBoxImage.Warning)
                != MessageBoxResult.Yes)
                    return;
                using (departmentContext context = new departmentContext())
                {
                    try
                    {

                        context.Database.BeginTransaction();

                        // Opening and closing dates both start at now, and the totals start at
                        // zero, so the row marks a journal that is not yet closed. The cashier,
                        // site and register must already be set on mydbinit; if any is null, the
                        // property access throws, and the catch below rolls back.
                        var jrcaisse = context.journalcaisses.Add(new journalcaisse()
                        {
                            userid = mydbinit.CurrentUser.userid,
                            employeeid = mydbinit.mycaissier.employeeid,
                            siteid = mydbinit.mysite.siteid,
                            dateouverture = DateTime.Now,
                            datecloture = DateTime.Now,
                            fondcaisse = Myfondcaisse,
                            montanttheorique = 0,
                            montantcloture = 0,
                            isclosed = false,
                            envoyee = false,
                            agencebid = mydbinit.mycaisse.agencebid,
                            caisseid = mydbinit.mycaisse.caisseid

                        });
                        context.SaveChanges();
                        // Read after SaveChanges, so the shared state holds the entity as it was
                        // saved.
                        mydbinit.CurrentJournalCaisse = jrcaisse.Entity;
                        mydbinit.IsClosedJournee = false;
                        context.Database.CommitTransaction();

                    }
                    catch (Exception ex)
                    {
                        // The exception is handled here, so execution continues and the window
                        // still closes at the end.
                        context.Database.RollbackTransaction();
                        DXMessageBox.Show(ex.Message);
                    }
                }
                this.Close();
            }
            catch (Exception ex)
            {
                DXMessageBox.Show(ex.Message);
            }
        }

        private void view_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            try
            {
                // Enter moves focus to the next control, and marking the key handled stops its
                // default processing.
                if (e.Key == Key.Enter)
                {
                    TraversalRequest tRequest = new TraversalRequest(FocusNavigationDirection.Next);
                    UIElement keyboardFocus = Keyboard.FocusedElement as UIElement;
                    if (keyboardFocus != null)
                    {
                        keyboardFocus.MoveFocus(tRequest);
                    }
                    e.Handled = true;
                }
            }
            catch (Exception)
            {
            }
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                txtmontant.Focus();
                // The decimal literal matches the field's decimal value, and SelectAll lets the
                // first keystroke replace the zero.
                txtmontant.EditValue = 0m;
                txtmontant.MinValue = 0;
                txtmontant.SelectAll();
            }
            catch (Exception)
            {

            }
        }
    }
}
