/*
 * Code-behind for a user control that edits one bonsortie document held by the bonsortieViewModel
 * passed to its constructor. Keyboard shortcuts and buttons hand saving, printing, e-mailing and
 * document creation to that view model. A detail area, framedet, is filled with a framedetachat
 * built from the view model and its Entity. Dialogs opened from the control (margin info,
 * complements, notes, cloning) rebuild that frame through reloadframe when they close, and
 * reloadframe refreshes the view model first. The client-info dialog instead reloads only the view
 * model when it closes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Controls;
using DevExpress.Xpf.Core;
using Galvalia.ViewModels;

namespace Galvalia.Views
{
	/// <summary>
	/// Logique d'interaction pour bonsortiewindowView.xaml
	/// </summary>
	public partial class bonsortiewindowView : UserControl
    {
        /// <summary>
        /// View model given to the constructor; most handlers use this field, while the F5, F1, F6
        /// and F3 shortcuts read the control's DataContext instead.
        /// </summary>
        bonsortieViewModel MyDataContext;

        public bonsortiewindowView(bonsortieViewModel MyDataContext)
        {
            try
            {
                this.InitializeComponent();
                // Assigned after InitializeComponent, so if initialization throws, the constructor
                // returns early and this field stays null.
                this.MyDataContext = MyDataContext;
            }
            catch (Exception ex)
            {
                return;
            }
        }

        /// <summary>
        /// Puts focus on the new-entry row of the detail frame when the frame holds a
        /// framedetachat; if the frame is empty or holds something else, the frame element itself
        /// gets focus.
        /// </summary>
        private void focucednewrow()
        {
            try
            {
                var myframe = framedet.Content as framedetachat;
                if (myframe != null)
                {
                    myframe.focucednewrow();
                }
                else
                {
                    framedet.Focus();
                }
            }
            catch (Exception ex)
            {

            }
        }

        /// <summary>
        /// Handles shortcuts before child controls see them; the branches form one else-if chain,
        /// so only the first match runs: while Ctrl is held, every key goes to the Ctrl branch, so
        /// Ctrl+F5 never reaches the save branch.
        /// </summary>
        private void view_PreviewKeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            try
            {               


                if (e.Key == System.Windows.Input.Key.Enter)
                {
                    // Enter acts like Tab: focus moves to the next element, and the key is marked
                    // handled so the focused control does not process Enter itself.
                    System.Windows.Input.TraversalRequest tRequest = new System.Windows.Input.TraversalRequest(System.Windows.Input.FocusNavigationDirection.Next);
                    var keyboardFocus = System.Windows.Input.Keyboard.FocusedElement as System.Windows.UIElement;

                    if (keyboardFocus != null) keyboardFocus.MoveFocus(tRequest);
                    e.Handled = true;
                }


                else if (e.Key == System.Windows.Input.Key.Escape)
                {
                    // Escape returns focus to the detail frame's new row and leaves the key
                    // unhandled.
                    focucednewrow();
                }
                
            
                else if ((System.Windows.Input.Keyboard.Modifiers & System.Windows.Input.ModifierKeys.Control) == System.Windows.Input.ModifierKeys.Control)
                {
                    // Ctrl shortcuts apply only to a document in edit mode; P is tested with
                    // Keyboard.IsKeyDown rather than e.Key, so the check reads the key state when
                    // the event arrives.
                    if (MyDataContext.Isedit)
                    {                      
                            if (System.Windows.Input.Keyboard.IsKeyDown(System.Windows.Input.Key.P))
                        {
                            e.Handled = true;
                            MyDataContext.MyPrint("etat_bl");
                            }
                    }
                }


                else if (e.Key == System.Windows.Input.Key.F2 )
                {
                    // In edit mode F2 is marked handled so no child control acts on it; outside
                    // edit mode it passes through.
                    if (MyDataContext.Isedit)
                    {
                        e.Handled = true;
                    }
                }


                else if (e.Key == System.Windows.Input.Key.F5)
                {
                    // F5 saves through the DataContext view model; a failed save shows the
                    // exception message and returns before loadframe, so the detail frame is
                    // rebuilt only after a save that did not throw.
                    if (this.DataContext == null) return;
                    try
                    {
                        (this.DataContext as bonsortieViewModel).Save();
                    }
                    catch (Exception ex)
                    {
                        DXMessageBox.Show(ex.Message, "Erreur");
                        return;
                    }
                    loadframe();
                }
                else if (e.Key == System.Windows.Input.Key.F1)
                {
                    // F1, F6 and F3 do nothing when DataContext is null; F1 passes "bonsortie" to
                    // CreateDocument, while F6 and F3 pass their names to MyPrint.
                    if (this.DataContext == null) return;
                    (this.DataContext as bonsortieViewModel).CreateDocument("bonsortie");
                }
                else if (e.Key == System.Windows.Input.Key.F6)
                {
                    if (this.DataContext == null) return;
                    (this.DataContext as bonsortieViewModel).MyPrint("etat_blsortie");
                }
                else if (e.Key == System.Windows.Input.Key.F3)
                {
                    if (this.DataContext == null) return;
                    (this.DataContext as bonsortieViewModel).MyPrint("etat_ticket");
                }                
            }
            catch (Exception ex)
            {

            }
        }

        private void lookclient_EditValueChanged(object sender, DevExpress.Xpf.Editors.EditValueChangedEventArgs e)
        {

        }

        /// <summary>
        /// This handler only rebuilds the detail frame; it does not call Save itself.
        /// </summary>
        private void buttonsave_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            try
            {
                loadframe();
            }
            catch (Exception ex)
            {

            }

        }

        private void linkjournal_Click(object sender, System.Windows.RoutedEventArgs e)
        {
                      
            try
            {
                // Opens a modal journal dialog for the bonsorties table, its detbonsorties detail
                // table and the current document id, titled with the document number; it needs
                // MyDataContext.Entity to be set.
                new Views.Journal.journaltransactionbytableView() { tablename="bonsorties",detailname="detbonsorties",keyid=MyDataContext.Entity.bonsortieid.ToString() , Title = " Journal Transaction BL N° " + MyDataContext.Entity.bonsortienumero.ToString() }.ShowDialog();
            }
            catch (Exception ex)
            {

            }

        }

       
        /// <summary>
        /// A document not in edit mode puts focus on the client lookup so entry starts there; a
        /// document in edit mode builds the detail frame instead.
        /// </summary>
        private void UserControl_Loaded(object sender, System.Windows.RoutedEventArgs e)
        {
            try
            {
                if (!MyDataContext.Isedit)
                {
                    lookclient.Focus();
                }
                else
                {
                    loadframe();
                }
            }
            catch (Exception ex)
            {

            }
        }

        private void Lddecor_Loaded(object sender, System.Windows.RoutedEventArgs e)
        {
            try
            {
                framedet.Focus();
            }
            catch (Exception ex)
            {
            }
        }

        private void PART_code_EditValueChanged(object sender, DevExpress.Xpf.Editors.EditValueChangedEventArgs e)
        {

        }

        private void Button_Click_1(object sender, System.Windows.RoutedEventArgs e)
        {

        }

        private void mybuttonadd_Click(object sender, System.Windows.RoutedEventArgs e)
        {

        }

        /// <summary>
        /// Shared Closed handler for the margin, complement and note dialogs: it rebuilds the
        /// detail frame after the dialog closes, refreshing the view model first.
        /// </summary>
        void Cmpp_Closed(object sender, EventArgs e)
        {
            try
            {
                reloadframe();
            }
            catch (Exception ex)
            {

            }
        }

        /// <summary>
        /// Returns an empty string only when the document is in edit mode and the user holds the
        /// updatedocachat right; otherwise "Document Vide" when not in edit mode, or "Modification
        /// non autorisé" when the right is missing or the check throws.
        /// </summary>
        string verifupdatedoc()
        {
            try
            {
                if (!MyDataContext.Isedit) return "Document Vide";
                if (!mydbinit.verifdroitbyname("updatedocachat"))
                {
                    return "Modification non autorisé";
                }

            }
            catch (Exception ex)
            {
                return "Modification non autorisé";
            }
            return "";
        }

        private void txtmarge_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            try
            {
                // Users without the showinfoachat right get neither a dialog nor a message.
                if (!mydbinit.verifdroitbyname("showinfoachat"))
                {                                       
                    return;
                }
                // The margin dialog works on the current Entity; closing it rebuilds the detail
                // frame through Cmpp_Closed.
                var w = new infosmarge(MyDataContext.Entity);
                w.Closed += Cmpp_Closed;

                try
                {
                    // The first open MetroWindow becomes the owner when there is one; this lookup
                    // has its own catch, so the dialog still opens without an owner if it fails.
                    var mywin = System.Windows.Application.Current.Windows.OfType<MahApps.Metro.Controls.MetroWindow>().FirstOrDefault();
                    if (mywin != null)
                    {
                        w.Owner = mywin;
                    }
                }
                catch (Exception ex)
                {
                }
                w.ShowDialog();

            }
            catch (Exception ex)
            {

            }
        }

        private void txtremise_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            
        }

       
        void loadframe()
        {
            try
            {               
                // Replaces any previous frame content with a new framedetachat built from this
                // control, the view model and its Entity, then puts focus on its new row.
                framedet.Content = new framedetachat(this, MyDataContext, 7, MyDataContext.Entity);
                focucednewrow();
            }
            catch (Exception ex)
            {

            }

        }

        void reloadframe()
        {
            try
            {
                 // Refreshes the view model before building the new frame, so the frame is created
                 // after myrefresh has run.
                 MyDataContext.myrefresh();
                 framedet.Content = new framedetachat(this, MyDataContext, 7, MyDataContext.Entity);
                 focucednewrow();
            }
            catch (Exception ex)
            {

            }
        }

        /// <summary>
        /// Like Cmpp_Closed, this handler and the Creg_Closed and bonsortiefact_Closed handlers
        /// below rebuild the frame after a refresh.
        /// </summary>
        private void refreshallafter_Closed(object sender, EventArgs e)
        {
            try
            {
                reloadframe();
            }
            catch (Exception ex)
            {
            }
        }

       

         
        private void linkcomplement_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            try
            {
                // Opens the complement dialog for the current document id modally with no owner
                // set; closing it rebuilds the detail frame.
                var w = new complementcfacture(MyDataContext, 7, MyDataContext.Entity.bonsortieid);
                w.Closed += Cmpp_Closed;
                w.ShowDialog();
            }
            catch (Exception ex)
            {

            }
        }

      

        private void linkreglement_Click(object sender, System.Windows.RoutedEventArgs e)
        {
        }

        private void Creg_Closed(object sender, EventArgs e)
        {
            try
            {
                reloadframe();
            }
            catch (Exception ex)
            {

            }

        }

      

        private void linkbc_Click(object sender, System.Windows.RoutedEventArgs e)
        {
        }

      

        private void bonsortiefact_Closed(object sender, EventArgs e)
        {
            try
            {
                reloadframe();
            }
            catch (Exception ex)
            {

            }
        }

        private void linkpiecejoint_Click(object sender, System.Windows.RoutedEventArgs e)
        {
        }

        private void btprint1_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            try
            {
                // The print buttons each pass a fixed name to MyPrint; unlike Ctrl+P, they do not
                // require edit mode.
                MyDataContext.MyPrint("sansprix");
            }
            catch (Exception ex)
            {

            }
        }

        private void btprint2_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            try
            {
                MyDataContext.MyPrint("etat_ticket");
            }
            catch (Exception ex)
            {

            }
        }

        private void btprint3_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            try
            {
                MyDataContext.MyPrint("etat_blsortie");
            }
            catch (Exception ex)
            {

            }
        }

        private void btfonction1_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            try
            {
                // Opens the cloning view with the current document id under the key "bonsortie";
                // it is maximized, shown through mydbinit.Showwindow, and rebuilds the detail
                // frame when it closes.
                clonageView mywin = new clonageView(new Dictionary<string, object>() { { "bonsortie", MyDataContext.Entity.bonsortieid } });
                mywin.WindowState = System.Windows.WindowState.Maximized;
                mywin.Closed += (object sender, EventArgs e) =>
                {
                    reloadframe();
                };
                mydbinit.Showwindow(mywin);
                
            }
            catch (Exception ex)
            {
                // Errors here are shown in a message box, unlike most handlers in this control.
                DXMessageBox.Show("Erreur",ex.Message);

            }
        }

        private void btfonction2_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            try
            {
                MyDataContext.SendEmail();
            }
            catch (Exception ex)
            {

            }
        }

        private void btfonction3_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            try
            {
                // Manual refresh: refreshes the view model and rebuilds the detail frame.
                reloadframe();
            }
            catch (Exception ex)
            {

            }
        }

        private void bteditprod_Click(object sender, System.Windows.RoutedEventArgs e)
        {
        }

        private void linknote_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            try
            {
                // Note dialog for the current document id, owned by the first MetroWindow when one
                // exists; closing it rebuilds the frame.
                var w = new Views.notedocView(MyDataContext, 7, MyDataContext.Entity.bonsortieid);
                w.Closed += Cmpp_Closed;

                try
                {
                    var mywin = System.Windows.Application.Current.Windows.OfType<MahApps.Metro.Controls.MetroWindow>().FirstOrDefault();
                    if (mywin != null)
                    {
                        w.Owner = mywin;
                    }
                }
                catch (Exception ex)
                {
                }

                w.ShowDialog();                            
            }
            catch (Exception ex)
            {

            }
        }

        void updateinfoclient()
        {
            try
            {
                // Client details open only for a document in edit mode; otherwise nothing happens.
                if (!MyDataContext.Isedit) return;
                var w = new infosclient(MyDataContext, 7, MyDataContext.Entity.bonsortieid);
                // Closing this dialog reloads the view model through Wpinfoclt_Closed but, unlike
                // the other dialogs, does not rebuild the detail frame.
                w.Closed += Wpinfoclt_Closed;

                try
                {
                    var mywin = System.Windows.Application.Current.Windows.OfType<MahApps.Metro.Controls.MetroWindow>().FirstOrDefault();
                    if (mywin != null)
                    {
                        w.Owner = mywin;
                    }
                }
                catch (Exception ex)
                {
                }
                w.ShowDialog();                            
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
            catch (Exception ex)
            {

            }
        }
        
        private void txtraison_KeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            try
            {
                // F12 in the client-name field opens the client-info dialog; the key is marked
                // handled before the dialog opens, so the field does not process it.
                if (System.Windows.Input.Keyboard.IsKeyDown(System.Windows.Input.Key.F12))
                {
                    e.Handled = true;
                    updateinfoclient();                                    
                }
            }
            catch (Exception ex)
            {

            }
        }

        private void txtraison_Button_Click(object sender, System.Windows.RoutedEventArgs e)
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
