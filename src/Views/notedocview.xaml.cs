/*
 * Shows a dialog for editing the note text of one document and writes that text back to the
 * database. The constructor stores the view model, a table code and a row id, then fills the text
 * box from the view model entity's notelibelle. On validation, a fresh departmentContext looks up
 * the row whose key equals the id in the table chosen by the code, sets its notelibelle from the
 * text box and saves, and the dialog then closes. Only the database row is written here, and the
 * view model passed in is only read. Any exception during saving is shown in a message box and the
 * dialog stays open.
 */
using System;
using System.Linq;
using DevExpress.Xpf.Core;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using DevExpress.Data.Filtering;
using DevExpress.Mvvm.DataModel;
using Galvalia.Model;
using EntityState = Microsoft.EntityFrameworkCore.EntityState;

namespace Galvalia.Views
{
    /// <summary>
    /// Logique d'interaction pour notedocView.xaml
    /// </summary>
    public partial class notedocView : Window
    {
        /// <summary>
        /// Kept as object and read only through dynamic binding, so any view model exposing
        /// Entity.notelibelle works here.
        /// </summary>
        private object Myviewmodel;
        /// <summary>
        /// Selects which table the note is written to: 0 to 6, 12, 13, 15 to 18 and 22 are handled, any
        /// other value saves nothing but still closes the dialog.
        /// </summary>
        private int Mytypeid;
        /// <summary>
        /// Key value compared with the id column of whichever table Mytypeid selects.
        /// </summary>
        private long Mydocumentid;

        /// <summary>
        /// InitializeComponent must run before txtdescription is touched, because the named
        /// controls are created by it. The catch swallows every failure, so a view model without
        /// Entity or notelibelle leaves the text box empty instead of stopping the dialog from
        /// opening.
        /// </summary>
        public notedocView(object _Myviewmodel, int _typeid, long docid)
        {
            try
            {
                InitializeComponent();
                // XAML bindings therefore resolve against the window itself, not against the view
                // model passed in.
                this.DataContext = this;
                Myviewmodel = _Myviewmodel;
                Mytypeid =_typeid;
                Mydocumentid = docid;
                // Resolved at run time; a missing member raises a binder exception that the empty
                // catch below absorbs.
                txtdescription.Text = ((dynamic)Myviewmodel).Entity.notelibelle;
            }
            catch (Exception e)
            {
            }



        }

        private void bvalider_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Declared dynamic so each branch can hold a different entity type and still set
                // notelibelle by name, with the member checked only at run time.
                var sentItem = default(dynamic);
                // The context lives only for this save and is disposed before the window closes.
                using (var context = new departmentContext())
                {


                    // Every handled code follows the same steps: load by key, overwrite the note,
                    // mark modified, save. Only the set and key column change, so a new code needs
                    // one more case with the same shape.
                    switch (Mytypeid)
                    {
                        case 0:
                            // FirstOrDefault gives null when no row has this id, in which case
                            // nothing is saved but the dialog still closes below.
                            sentItem =(context.cdeviss.Where(x => x.cdevisid == Mydocumentid).FirstOrDefault());
                            if (sentItem != null)
                            {
                                sentItem.notelibelle = txtdescription.Text;

                                // Setting the state to Modified flags every property of the
                                // entity, so SaveChanges issues an update for all columns of the
                                // row, not just the note.
                                context.Entry(sentItem).State = EntityState.Modified;
                                context.SaveChanges();
                            }
                            break;

                        case 1:
                            sentItem = (context.ccommandes.Where(x => x.ccommandeid == Mydocumentid).FirstOrDefault());
                            if (sentItem != null)
                            {
                                sentItem.notelibelle = txtdescription.Text;

                                context.Entry(sentItem).State = EntityState.Modified;
                                context.SaveChanges();
                            }
                            break;

                        case 2:
                            sentItem = (context.cbls.Where(x => x.cblid == Mydocumentid).FirstOrDefault());
                            if (sentItem != null)
                            {
                                sentItem.notelibelle = txtdescription.Text;

                                context.Entry(sentItem).State = EntityState.Modified;
                                context.SaveChanges();
                            }
                            break;

                        case 3:
                            sentItem = (context.cfactures.Where(x => x.cfactureid == Mydocumentid).FirstOrDefault());
                            if (sentItem != null)
                            {
                                sentItem.notelibelle = txtdescription.Text;

                                context.Entry(sentItem).State = EntityState.Modified;
                                context.SaveChanges();
                            }
                            break;

                        case 4:
                            sentItem = (context.ctickets.Where(x => x.cticketid == Mydocumentid).FirstOrDefault());
                            if (sentItem != null)
                            {
                                sentItem.notelibelle = txtdescription.Text;

                                context.Entry(sentItem).State = EntityState.Modified;
                                context.SaveChanges();
                            }
                            break;

                        case 5:
                            sentItem = (context.cbrs.Where(x => x.cbrid == Mydocumentid).FirstOrDefault());
                            if (sentItem != null)
                            {
                                sentItem.notelibelle = txtdescription.Text;

                                context.Entry(sentItem).State = EntityState.Modified;
                                context.SaveChanges();
                            }
                            break;

                        case 6:
                            sentItem = (context.cavoirs.Where(x => x.cavoirid == Mydocumentid).FirstOrDefault());
                            if (sentItem != null)
                            {
                                sentItem.notelibelle = txtdescription.Text;

                                context.Entry(sentItem).State = EntityState.Modified;
                                context.SaveChanges();
                            }
                            break;

                        // Code 22 sits apart from the numeric run of 0 to 6 but follows the same
                        // pattern on the cblts table.
                        case 22:
                            sentItem = (context.cblts.Where(x => x.cbltid == Mydocumentid).FirstOrDefault());
                            if (sentItem != null)
                            {
                                sentItem.notelibelle = txtdescription.Text;

                                context.Entry(sentItem).State = EntityState.Modified;
                                context.SaveChanges();
                            }
                            break;

                        // Codes 12 to 18 address the purchase-side tables (f prefix), mirroring
                        // the sales-side codes 0 to 6 (c prefix).
                        case 12:
                            sentItem = (context.fdeviss.Where(x => x.fdevisid == Mydocumentid).FirstOrDefault());
                            if (sentItem != null)
                            {
                                sentItem.notelibelle = txtdescription.Text;

                                context.Entry(sentItem).State = EntityState.Modified;
                                context.SaveChanges();
                            }
                            break;

                        case 13:
                            sentItem = (context.fcommandes.Where(x => x.fcommandeid == Mydocumentid).FirstOrDefault());
                            if (sentItem != null)
                            {
                                sentItem.notelibelle = txtdescription.Text;

                                context.Entry(sentItem).State = EntityState.Modified;
                                context.SaveChanges();
                            }
                            break;
                        case 15:
                            sentItem = (context.fbls.Where(x => x.fblid == Mydocumentid).FirstOrDefault());
                            if (sentItem != null)
                            {
                                sentItem.notelibelle = txtdescription.Text;

                                context.Entry(sentItem).State = EntityState.Modified;
                                context.SaveChanges();
                            }
                            break;

                        case 16:
                            sentItem = (context.ffactures.Where(x => x.ffactureid == Mydocumentid).FirstOrDefault());
                            if (sentItem != null)
                            {
                                sentItem.notelibelle = txtdescription.Text;

                                context.Entry(sentItem).State = EntityState.Modified;
                                context.SaveChanges();
                            }
                            break;

                        case 17:
                            sentItem = (context.fbrs.Where(x => x.fbrid == Mydocumentid).FirstOrDefault());
                            if (sentItem != null)
                            {
                                sentItem.notelibelle = txtdescription.Text;

                                context.Entry(sentItem).State = EntityState.Modified;
                                context.SaveChanges();
                            }
                            break;

                        case 18:
                            sentItem = (context.favoirs.Where(x => x.favoirid == Mydocumentid).FirstOrDefault());
                            if (sentItem != null)
                            {
                                sentItem.notelibelle = txtdescription.Text;

                                context.Entry(sentItem).State = EntityState.Modified;
                                context.SaveChanges();
                            }
                            break;
                            
                        // Unlisted codes fall through here with no database write, and the dialog
                        // still closes.
                        default:
                            break;
                    }



                    
                }
                // Reached after any successful branch, after a missing row and after the default
                // case, so closing alone does not mean a note was stored.
                this.Close();



            }
            catch (Exception exception)
            {
                // The window stays open with the typed text intact, so the user can press validate
                // again.
                DXMessageBox.Show(exception.Message);
            }
        }
         

        /// <summary>
        /// Closes without touching the database, discarding any edit in the text box.
        /// </summary>
        private void Button_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
        }

        private void Window_KeyDown(object sender, KeyEventArgs e)
        {
            try
            {
                // Enter acts like Tab here: it moves focus to the next control in tab order.
                if (e.Key == Key.Enter)
                {
                    TraversalRequest tRequest = new TraversalRequest(FocusNavigationDirection.Next);
                    // FocusedElement can be null or a non-UIElement; then focus does not move, but
                    // the key is still marked handled.
                    UIElement keyboardFocus = Keyboard.FocusedElement as UIElement;
                    if (keyboardFocus != null)
                        keyboardFocus.MoveFocus(tRequest);
                    // Marking the event handled stops Enter from routing further once focus has
                    // been moved.
                    e.Handled = true;
                }
            }
            catch (Exception e1)
            {
            }
             
        }
    }
}
