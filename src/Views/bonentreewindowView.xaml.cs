/*
 * Code-behind for the editing screen of one bonentree document, whose bonentreeViewModel is passed
 * to the constructor and kept in MyDataContext. The document's lines are shown by a framedetachat
 * placed in framedet. loadframe builds it from the current Entity, and reloadframe first refreshes
 * the view model and then rebuilds it. The Closed handlers of most child dialogs call reloadframe,
 * so the lines show what the dialog changed. A PreviewKeyDown handler maps Enter, Escape, Ctrl+P
 * and function keys to focus moves, save, document creation and printing. Nearly every handler
 * discards its exceptions, so a failure leaves the screen unchanged without any message.
 */
using DevExpress.Xpf.Editors;
using DevExpress.Xpf.Grid;
using Galvalia.Views.Journal;
using MahApps.Metro.Controls;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;

namespace Galvalia.Views
{
    public partial class bonentreewindowView : UserControl
    {
        /// <summary>
        /// Set only by the constructor; the handlers use it without a null check, so any
        /// NullReferenceException lands in their catch blocks.
        /// </summary>
        ViewModels.bonentreeViewModel MyDataContext;
        /// <summary>
        /// MyDataContext is assigned after InitializeComponent, so if the XAML load throws, the
        /// field stays null and the exception is swallowed.
        /// </summary>
        public bonentreewindowView(ViewModels.bonentreeViewModel MyDataContext)
        {
            try
            {
                InitializeComponent();
                this.MyDataContext = MyDataContext;
            }
            catch (Exception ex)
            {

            }
        }

        /// <summary>
        /// Puts the cursor on the new-row position of the detail lines when the frame holds a
        /// framedetachat, and otherwise just focuses the frame itself, for example before loadframe
        /// has run.
        /// </summary>
        private void focucednewrow()
        {
            try
            {
                var detail = framedet.Content as framedetachat;
                if (detail != null)
                    detail.focucednewrow();
                else
                    framedet.Focus();
            }
            catch (Exception ex)
            {

            }
        }
        /// <summary>
        /// Keys are tested in this order: Enter, Escape, any Ctrl combination, then F2, F5, F1, F6
        /// and F3. Because Ctrl is tested before the function keys, Ctrl+F5 enters the Ctrl branch
        /// and saves nothing, while Ctrl+Enter still moves focus.
        /// </summary>
        private void view_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            try
            {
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
                else if (e.Key == Key.Escape)
                {
                    // Escape sends focus back to the line-entry row without marking the key
                    // handled.
                    focucednewrow();
                }
                else if ((Keyboard.Modifiers & ModifierKeys.Control) == ModifierKeys.Control)
                {
                    // Ctrl shortcuts only apply to a note already in edit mode. Only Ctrl+P is
                    // marked handled; other Ctrl combinations are left to the focused control.
                    if (!MyDataContext.Isedit)
                        return;
                    // Checks the physical key state rather than e.Key, so the print fires whenever
                    // P is down while Ctrl is held.
                    if (Keyboard.IsKeyDown(Key.P))
                    {
                        e.Handled = true;
                        MyDataContext.MyPrint("etat_bl");
                    }
                }
                else if (e.Key == Key.F2)
                {
                    // In edit mode F2 is only consumed, so the focused control never receives it.
                    if (!MyDataContext.Isedit)
                        return;
                    e.Handled = true;
                }
                else if (e.Key == Key.F5)
                {
                    if ((this.DataContext == null))
                        return;
                    // A failed save shows its message and returns before loadframe, so the detail
                    // frame is rebuilt only after a successful save.
                    try
                    {
                        (this.DataContext as ViewModels.bonentreeViewModel).Save();
                    }
                    catch (Exception ex)
                    {
                        DevExpress.Xpf.Core.DXMessageBox.Show(ex.Message, "Erreur");
                        return;
                    }
                    // Builds a new detail frame bound to the saved Entity and moves focus to its
                    // new row.
                    loadframe();
                }
                else if (e.Key == Key.F1)
                {
                    // F1, F6 and F3 use this.DataContext, which the constructor does not set,
                    // whereas Ctrl+P and the print buttons use MyDataContext.
                    if ((this.DataContext == null))
                        return;
                    (this.DataContext as ViewModels.bonentreeViewModel).CreateDocument("bonentree");
                }
                else if (e.Key == Key.F6)
                {
                    if ((this.DataContext == null))
                        return;
                    (this.DataContext as ViewModels.bonentreeViewModel).MyPrint("etat_blsortie");
                }
                else if (e.Key == Key.F3)
                {
                    if ((this.DataContext == null))
                        return;
                    (this.DataContext as ViewModels.bonentreeViewModel).MyPrint("etat_ticket");
                }
            }
            catch (Exception)
            {
            }

        }

        private void lookclient_EditValueChanged(object sender, DevExpress.Xpf.Editors.EditValueChangedEventArgs e)
        {
        
        }

        /// <summary>
        /// Rebuilds the detail frame from the current Entity; no Save call is made in this handler.
        /// </summary>
        private void buttonsave_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                loadframe();
            }
            catch (Exception)
            {
               
            }
        }

        /// <summary>
        /// Opens the transaction journal filtered to table "bonentrees" and detail table
        /// "detbonentrees" for this document's id. The title carries the document number, and
        /// nothing is refreshed after the dialog closes.
        /// </summary>
        private void linkjournal_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                Journal.journaltransactionbytableView myc = new Journal.journaltransactionbytableView();
                myc.tablename = "bonentrees";
                myc.detailname = "detbonentrees";
                myc.keyid = MyDataContext.Entity.bonentreeid.ToString();
                myc.Title = " Journal Transaction BL N° " + MyDataContext.Entity.bonentreenumero.ToString();
                myc.ShowDialog();
            }
            catch (Exception)
            {

            }
        }

        /// <summary>
        /// A new document (not in edit mode) starts on the client lookup, while an existing one
        /// builds its detail frame straight away.
        /// </summary>
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                if (!MyDataContext.Isedit)
                    lookclient.Focus();
                else
                    loadframe();
            }
            catch (Exception)
            {

            }
        }

        private void Lddecor_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                framedet.Focus();
            }
            catch (Exception)
            {

            }
        }
        private void PART_code_EditValueChanged(object sender, DevExpress.Xpf.Editors.EditValueChangedEventArgs e)
        {
          
        }

        private void Button_Click_1(object sender, RoutedEventArgs e)
        {
           
        }

        private void mybuttonadd_Click(object sender, RoutedEventArgs e)
        {
           
        }

        private void txtmarge_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Returns without any message when mydbinit.verifdroitbyname refuses
                // "showinfoachat".
                if (!mydbinit.verifdroitbyname("showinfoachat"))
                    return;
                infosmarge myvalid = new infosmarge(MyDataContext.Entity);
                // Closing the margin dialog goes through Cmpp_Closed, which refreshes the view
                // model and rebuilds the lines.
                myvalid.Closed += Cmpp_Closed;
                try
                {
                    // The owner is the first open MetroWindow, if there is one. If setting it
                    // fails, the dialog is still shown, just without an owner.
                    var mymainwindow = Application.Current.Windows.OfType<MetroWindow>().FirstOrDefault();
                    if (mymainwindow != null)
                        myvalid.Owner = mymainwindow;
                }
                catch (Exception)
                {
                   
                }
                myvalid.ShowDialog();
            }
            catch (Exception ex)
            {

            }
        }

        /// <summary>
        /// Returns "Document Vide" when not in edit mode, and the refusal text when the
        /// "updatedocachat" right is missing or the check throws. Otherwise it returns the empty
        /// string.
        /// </summary>
        string verifupdatedoc()
        {
            try
            {
                if (!MyDataContext.Isedit)
                    return "Document Vide";
                if (!mydbinit.verifdroitbyname("updatedocachat"))
                    return "Modification non autorisé";
            }
            catch (Exception)
            {
                return "Modification non autorisé";
            }
            return "";
        }
        private void txtremise_Click(object sender, RoutedEventArgs e)
        {
         
        }

        /// <summary>
        /// Each call replaces the frame content with a new framedetachat, given this view, the view
        /// model, the value 8 and the current Entity.
        /// </summary>
        void loadframe()
        {
            try
            {
                framedet.Content = new framedetachat(this, MyDataContext, 8, MyDataContext.Entity);
                focucednewrow();
            }
            catch (Exception)
            {
                
            }
        }

        /// <summary>
        /// myrefresh runs before the frame is rebuilt, so the new framedetachat is built from the
        /// refreshed Entity rather than the previous one.
        /// </summary>
        void reloadframe()
        {
            try
            {
                MyDataContext.myrefresh();
                framedet.Content = new framedetachat(this, MyDataContext, 8, MyDataContext.Entity);
                focucednewrow();
            }
            catch (Exception)
            {
             
            }
        }
        private void refreshallafter_Closed(object sender, EventArgs e)
        {
            try
            {
                reloadframe();
            }
            catch (Exception)
            {

            }
        }

        /// <summary>
        /// Opens the complement dialog for this document's id and rebuilds the lines when it
        /// closes.
        /// </summary>
        private void linkcomplement_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                var myc = new complementcfacture(MyDataContext, 8, MyDataContext.Entity.bonentreeid);
                myc.Closed += Cmpp_Closed;
                myc.ShowDialog();
            }
            catch (Exception ex)
            {
            }
        }

        /// <summary>
        /// Shared Closed handler for the margin, complement and note dialogs; Creg_Closed,
        /// bonentreefact_Closed and refreshallafter_Closed do the same.
        /// </summary>
        private void Cmpp_Closed(object sender, EventArgs e)
        {
            try
            {
                reloadframe();
            }
            catch (Exception)
            {

            }
        }

        private void linkreglement_Click(object sender, RoutedEventArgs e)
        {
          
        }

        private void Creg_Closed(object sender, EventArgs e)
        {
            try
            {
                reloadframe();
            }
            catch (Exception)
            {

            }
        }

        private void linkbc_Click(object sender, RoutedEventArgs e)
        {
          
        }

        private void bonentreefact_Closed(object sender, EventArgs e)
        {
            try
            {
                reloadframe();
            }
            catch (Exception)
            {

            }
        }

        private void linkpiecejoint_Click(object sender, RoutedEventArgs e)
        {
          
        }

        /// <summary>
        /// Print buttons pass a report name to MyPrint; btprint2 and btprint3 print the same
        /// reports as F3 and F6.
        /// </summary>
        private void btprint1_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                MyDataContext.MyPrint("etat_blsansprix");
            }
            catch (Exception ex)
            {
            }
        }

        private void btprint2_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                MyDataContext.MyPrint("etat_ticket");
            }
            catch (Exception ex)
            {
            }
        }

        private void btprint3_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                MyDataContext.MyPrint("etat_blsortie");
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Opens the clone view maximized through mydbinit.Showwindow, passing the document id
        /// under the key "bonentree". The lines are rebuilt when that window closes.
        /// </summary>
        private void btfonction1_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                var myc = new clonageView(new Dictionary<string, object>() { { "bonentree", MyDataContext.Entity.bonentreeid } });
                myc.WindowState = WindowState.Maximized;
                myc.Closed += (s, a) => { reloadframe(); };
                mydbinit.Showwindow(myc);
            }
            catch (Exception ex)
            {
                DevExpress.Xpf.Core.DXMessageBox.Show("Erreur", ex.Message);
            }
        }

        private void btfonction2_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Any failure while sending the mail is discarded.
                MyDataContext.SendEmail();
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Manual refresh: reloads the view model and rebuilds the detail lines.
        /// </summary>
        private void btfonction3_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                reloadframe();
            }
            catch (Exception)
            {
            }
        }


        private void bteditprod_Click(object sender, RoutedEventArgs e)
        {
          
        }

        /// <summary>
        /// Opens the note dialog for this document, owned by the main MetroWindow when one exists,
        /// and rebuilds the lines when it closes.
        /// </summary>
        private void linknote_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                var myc = new notedocView(MyDataContext, 8, MyDataContext.Entity.bonentreeid);
                myc.Closed += Cmpp_Closed;
                try
                {
                    var mymainwindow = Application.Current.Windows.OfType<MetroWindow>().FirstOrDefault();
                    if (mymainwindow != null)
                        myc.Owner = mymainwindow;
                }
                catch (Exception)
                {
                   
                }
               
                myc.ShowDialog();
            }
            catch (Exception ex)
            {
            }
        }

   
        /// <summary>
        /// Works only in edit mode. Its Closed handler calls MyDataContext.reload rather than
        /// reloadframe, so the detail frame is not rebuilt after editing client information.
        /// </summary>
        private void updateinfoclient()
        {
            try
            {
                if (!MyDataContext.Isedit)
                    return;
                infosclient myc = new infosclient(MyDataContext, 8, MyDataContext.Entity.bonentreeid);
                myc.Closed += Wpinfoclt_Closed;
                try
                {
                    var mymainwindow = Application.Current.Windows.OfType<MetroWindow>().FirstOrDefault();
                    if (mymainwindow != null)
                        myc.Owner = mymainwindow;
                }
                catch (Exception)
                {
                
                }
                myc.ShowDialog();
            }
            catch (Exception ex)
            {
            }
        }

        private void Wpinfoclt_Closed(object sender, EventArgs e)
        {
            try
            {
                MyDataContext.reload();
            }
            catch (Exception)
            {

            }
        }

        private void txtraison_KeyDown(object sender, KeyEventArgs e)
        {
            try
            {
                // Checks whether F12 is currently held rather than reading e.Key, and opens the
                // client-information dialog.
                if (Keyboard.IsKeyDown(Key.F12))
                {
                    e.Handled = true;
                    updateinfoclient();
                }
            }
            catch (Exception ex)
            {

            }
        }

        private void txtraison_Button_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                updateinfoclient();
            }
            catch (Exception ex)
            {

            }
        }
    }
}
