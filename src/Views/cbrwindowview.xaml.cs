/*
 * Code-behind for a document editing control built around a cbrViewModel handed to the
 * constructor. Keyboard shortcuts and button handlers either open related windows or call
 * view-model actions such as save, print, email and price update. The related windows cover client
 * history, journal, margin info, discount, settlements, notes, complements and cloning. The detail
 * lines live in a framedetvente placed inside framedet: loadframe builds it, while reloadframe
 * refreshes the view model first and then rebuilds it. Most dialogs hook their Closed event to
 * reloadframe, so the lines show what was changed there.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using DevExpress.Mvvm;
using Galvalia.ViewModels;
using DevExpress.Utils;
using Microsoft.EntityFrameworkCore;

namespace Galvalia.Views
{
    /// <summary>
    /// Logique d'interaction pour cbrwindowView.xaml
    /// </summary>
    public partial class cbrwindowView : UserControl
    {
        /// <summary>
        /// Set once in the constructor and read by most handlers; the F1 and F5 shortcuts instead
        /// cast the control's own DataContext to cbrViewModel.
        /// </summary>
        cbrViewModel MyDataContext;
        public cbrwindowView(cbrViewModel MyDataContext)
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

        private void btnHistorique_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // The title below reads Selectedclient directly, so both the view model and the
                // selected client must be present before building it.
                if(MyDataContext==null || MyDataContext.Selectedclient == null)
                {
                    DXMessageBox.Show("Aucun client selectionné");
                    return;
                }
                // Example title: nom "X" and solde 1234.5 give "X   /// (Solde Actuel=1 234.500)"
                // when the culture uses a dot decimal separator; a null nom becomes "(client)" and
                // a missing client id becomes 0.
                ResumeClientWindow wp = new(MyDataContext?.Myclientid ?? 0, (MyDataContext.Selectedclient.nom ?? "(client)")+"   /// (Solde Actuel="+ (MyDataContext?.Selectedclient.solde.ToString("# ##0.000") ?? "0")+")");
                Window winndow = new();
                winndow.Content = wp;
                winndow.WindowState = WindowState.Maximized;
                winndow.Title="Historique Client";
                mydbinit.Showwindow(winndow);
            }
            catch (Exception ex)
            {

            }
        }
        /// <summary>
        /// Puts the cursor on the new-row entry of the detail grid when framedet holds a
        /// framedetvente. Otherwise, for example on a new document before loadframe has run, it
        /// focuses the frame itself.
        /// </summary>
        void focucednewrow()
        {
            try
            {
                if (framedet.Content is framedetvente view)
                {
                    view.focucednewrow();
                }
                else
                {
                    this.framedet.Focus();
                }
            }
            catch (Exception ex)
            {

            }
        }
        /// <summary>
        /// Handled on the tunnelling Preview event, so it sees keys before the focused child
        /// control does. Branch order matters: any key pressed with Ctrl down enters the Ctrl
        /// branch, so Ctrl+F1, Ctrl+F2 and Ctrl+F5 never reach the function-key branches below.
        /// </summary>
        private void view_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            try
            {

                // Enter behaves like Tab, moving focus to the next element; marking it handled
                // keeps the child control from also acting on Enter.
                if (e.Key==Key.Enter)
                {
                    TraversalRequest request = new(FocusNavigationDirection.Next);
                    if (Keyboard.FocusedElement is UIElement elementWithFocus)
                    {
                        elementWithFocus.MoveFocus(request);
                    }
                    e.Handled = true;
                }
                else if (e.Key == Key.Escape)

                {
                    focucednewrow();
                }

                else if ((Keyboard.Modifiers & ModifierKeys.Control) == ModifierKeys.Control)
                {
                    if (MyDataContext.Isedit)
                    {

                        // The letter is tested with Keyboard.IsKeyDown rather than e.Key, so it is
                        // the key currently held together with Ctrl that counts.
                        if (Keyboard.IsKeyDown(Key.P))
                        {
                            e.Handled = true;
                            MyDataContext.MyPrint("etat_bl");
                        }
                        else if (Keyboard.IsKeyDown(Key.F))
                        {
                        }
                    }
                }
                else if (e.Key == Key.F2)
                {
                    // Outside edit mode F2 is not marked handled and passes on to the focused
                    // control.
                    if (MyDataContext.Isedit)
                    {
                        e.Handled = true;

                        if (Keyboard.IsKeyDown(Key.F2))
                        {
                            MyDataContext.MyPrint("etat_cbr");
                        }
                    }
                }
                else if (e.Key == Key.F5)
                {
                    // Saving goes through DataContext; if Save throws, its message is shown and
                    // loadframe is skipped, so the detail frame is rebuilt only after a successful
                    // save.
                    if (base.DataContext == null)
                    {
                        return;
                    }
                    
                    try
                    {
                        (base.DataContext as cbrViewModel).Save();
                    }
                    catch (Exception ex)
                    {
                        DXMessageBox.Show(ex.Message, "Erreur");
                        return;
                    }
                    loadframe();
                }
                else if (e.Key == Key.F1)
                {
                    if (base.DataContext == null)
                    {
                        return;
                    }
                    (base.DataContext as cbrViewModel).CreateDocument("cbr");
                }
                else if (e.Key == Key.F2)
                {
                    if (base.DataContext == null)
                    {
                        return;
                    }
                  (base.DataContext as cbrViewModel).MyPrint("etat_cbr");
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
        /// Rebuilds the detail frame only, without calling Save; the F5 shortcut is the path that
        /// saves first.
        /// </summary>
        private void buttonsave_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                loadframe();
            }
            catch (Exception ex)
            {
            }
        }

        private void linkjournal_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // The journal is filtered by the header and detail table names plus the document
                // id as a string key, and it is shown modally.
                Views.Journal.journaltransactionbytableView jrd = new()
                {
                    tablename = "cbrs",
                    detailname = "detcbrs",
                    keyid = MyDataContext.Entity.cbrid.ToString(),
                   Title = " Journal Transaction BL N° "+ MyDataContext.Entity.cbrnumero.ToString()
                };
                jrd.ShowDialog();
            }
            catch (Exception ex)
            {
            }
        }

        /// <summary>
        /// A new document (Isedit false) has no lines yet, so the cursor goes to the client lookup;
        /// an existing one gets its detail frame built straight away.
        /// </summary>
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
     
                if (!MyDataContext.Isedit)
                {
                    this.lookclient.Focus();
                }
                else
                {
                    loadframe();
                }

                if (mydbinit.modestock > 0)
                {
                    // When modestock is positive, stkd shows the libelle of the typestocks row
                    // with the lowest typestockid and stkn the highest. With a single row, both
                    // labels show the same text. AsNoTracking keeps these read-only rows out of
                    // mycontext's change tracking, and Any, FirstOrDefault and LastOrDefault each
                    // run their own query.
                    var sr = MyDataContext.mycontext.typestocks.AsNoTracking().OrderBy(x=>x.typestockid);
                    if (sr.Any())
                    {
                        this.stkd.Content = sr.FirstOrDefault().libelle;
                        this.stkn.Content = sr.LastOrDefault().libelle;
                    }
                }

            }
            catch (Exception ex)
            {
            }
        }

        private void Lddecor_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                this.framedet.Focus();

            }
            catch (Exception ex) { }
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
                // Without the "showinfoachat" right the click does nothing, with no message.
                if (!mydbinit.verifdroitbyname("showinfoachat") ) { return; }
                infosmarge margeinfo = new(MyDataContext.Entity);
                margeinfo.Closed += Cmpp_Closed;
                try
                {
                    // The first MetroWindow found becomes the owner, so the modal dialog stays
                    // above it; if none is found the dialog opens without an owner.
                    MahApps.Metro.Controls.MetroWindow window = Application.Current.Windows.OfType<MahApps.Metro.Controls.MetroWindow>().FirstOrDefault();

                    if (window != null)
                    {
                        margeinfo.Owner = window;
                    }
                }
                catch (Exception ex) { }
                margeinfo.ShowDialog();
            }
            catch (Exception ex)
            {
            }
        }
        /// <summary>
        /// Returns the first reason the document may not be changed, or an empty string when every
        /// check passes. The checks run in this order: not in edit mode, transferred, any line with
        /// qtetrans above zero, missing "updatedocvente" right, and then the user's
        /// notupdatedocregle flag. That flag blocks only when acompte and totalqte are both
        /// positive, so with acompte 0 it passes even when set. Any exception yields "Modification
        /// non autorisé".
        /// </summary>
        string verifupdatedoc()
        {
            try
            {
                if(!MyDataContext.Isedit) return "Document Vide";
                if (MyDataContext.Entity.transfere) return "Document transferé";
                if (MyDataContext.Listedets.Any(x => x.qtetrans > 0)) return "Modification impossible ,ligne bl facturé";
                if (!mydbinit.verifdroitbyname("updatedocvente")) { return "Modification non autorisé"; }
                if (mydbinit.CurrentUserdroit.notupdatedocregle && MyDataContext.Entity.acompte > 0 && MyDataContext.Entity.totalqte > 0)
                {
                    return "Operation Réfusé,Reglement affecté ! ";
                }
            }
            catch (Exception ex)
            {
                return "Modification non autorisé";
            }
            return "";
        }
        private void txtremise_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                string verif = verifupdatedoc();
                // An empty result means the discount dialog may open; any other text is shown and
                // the click stops.
                if (verif != null && verif.Length>0) { DXMessageBox.Show(verif); return; }
                var o = MyDataContext.Entity.cbrnumero;
                decimal orgttc = MyDataContext.Entity.totalttc;
                decimal orghtnet = MyDataContext.Entity.totalnetht;
                decimal orgremise = MyDataContext.Entity.remise;
                decimal orgvremise = MyDataContext.Entity.vremise;
                decimal org_htt = MyDataContext.Entity.totalbrutht;

                decimal totaldetailttc;
                totaldetailttc = 0;
                decimal droittimbre = 0;

                // With an existing discount, the base is the sum of the line totals; without one
                // it is the current totalttc. Example: lines summing to 1000 with totalttc 900
                // give totaldetailttctmp = 1000 - 900 - 0 = 100. With no discount the base equals
                // totalttc, so the difference is 0.
                if (orgremise > 0)
                {
                    totaldetailttc = MyDataContext.Listedets.Sum(
                        x => x.totalttc
                        );
                }
                else
                {
                    totaldetailttc = orgttc;
                }
                decimal totaldetailttctmp = totaldetailttc - orgttc - droittimbre;
                // The same type value 5 is passed to framedetvente, the settlement, complement,
                // note and client-info windows in this control.
                int typeid = 5;
                masterremise view = new();
                masterremiseViewModel vm = new(view);
                // The starting figures are handed to the discount view model by key before the
                // view is shown.
                Dictionary<string, object> parms = new();
                parms.Add("documentid", MyDataContext.Entity.cbrid);
                parms.Add("Mytitle", " BR N° : " + MyDataContext.Entity.cbrnumero.ToString());
                parms.Add("Myinitnet", MyDataContext.Entity.totalttc);
                parms.Add("Myinitbrutnet", totaldetailttc);
                parms.Add("Myinithtnet", orghtnet);
                parms.Add("Myinitpremise", orgremise);
                parms.Add("Myinitvremise", orgvremise);
                parms.Add("Myvremisettc", totaldetailttctmp);
                parms.Add("typeid", typeid);
                parms.Add("Myinittimbre", droittimbre);
                parms.Add("Myinitht", org_htt);
                vm.getparams(parms);
                view.DataContext = vm;
                // Closing the discount dialog refreshes the view model and rebuilds the lines, so
                // the new totals appear.
                view.Closed += refreshallafter_Closed;
                view.ShowDialog();
            }
            catch (Exception ex)
            {
            }
        }
        void loadframe()
        {
            try
            {
                // A new framedetvente replaces the previous one each time and is built from the
                // Entity current at that moment.
                this.framedet.Content = new framedetvente(this, MyDataContext, 5, MyDataContext.Entity);

                this.focucednewrow();

            }
            catch (Exception ex)
            {

            }
        }
        void reloadframe()
        {
            try
            {
                // The refresh must run before the frame is built, because framedetvente receives
                // MyDataContext.Entity at construction; building first would keep whatever Entity
                // existed before the refresh.
                MyDataContext.myrefresh();
                
                this.framedet.Content = new framedetvente(this, MyDataContext, 5, MyDataContext.Entity);
                this.focucednewrow();
            }
            catch (Exception ex)
            { }
        }
        private void refreshallafter_Closed(object sender, EventArgs e)
        {
            try
            {
                reloadframe();

            }
            catch (Exception ex)
            { }
        }

        private void linkcomplement_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                complementcfacture win = new(MyDataContext, 5, MyDataContext.Entity.cbrid);
                win.Closed += Cmpp_Closed;
                win.ShowDialog();
            }
            catch (Exception ex)
            {
            }
        }

  
        private void Cmpp_Closed(object sender, EventArgs e)
        {
            try
            {
                reloadframe();
            }
            catch (Exception ex)
            { }
        }

        private void linkreglement_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Settlements apply only to a document in edit mode; the window gets the amount to
                // pay, document id, client id and totalttc.
                if (!MyDataContext.Isedit) return;
                reglementwindow refreglement = new reglementwindow(5, MyDataContext.Entity.netapayer, MyDataContext.Entity.cbrid, MyDataContext.Entity.clientid,MyDataContext.Entity.totalttc, 0m, MyDataContext.Entity);
                refreglement.Closed += Creg_Closed;
                refreglement.ShowDialog();
            }
            catch (Exception ex)
            {

            }
        }

        private void Creg_Closed(object sender, EventArgs e)
        {
            try
            {
                reloadframe();
            }
            catch (Exception ex)
            { }

        }
        private void cbrfact_Closed(object sender, EventArgs e)
        {
            try
            {
                reloadframe();
            }
            catch (Exception ex)
            { }
        }

        private void linkpiecejoint_Click(object sender, RoutedEventArgs e)
        {
        }


        private void btprint1_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                MyDataContext.MyPrint("nv");
      
            }
            catch (Exception ex)
            {

            }
        }

        private void btfonction1_Click(object sender, RoutedEventArgs e)
        {
            try
            {
     
                // The cloning window receives the document id under the key "cbr", and the lines
                // are rebuilt when it closes.
                clonageView win = new clonageView(new Dictionary<string, object>() { { "cbr", MyDataContext.Entity.cbrid }});
                    win.WindowState = WindowState.Maximized;
                win.Closed += (object? sender,EventArgs e) =>
                {
                    reloadframe();
                };
                mydbinit.Showwindow(win);
                }
            catch (Exception ex)
            {
                    DXMessageBox.Show("Erreur", ex.Message);
                
            }
        }

        private void btfonction2_Click(object sender, RoutedEventArgs e)
        {
            try
            {

                MyDataContext.SendEmail();
            }
            catch (Exception ex)
            {

            }
        }

        private void btfonction3_Click(object sender, RoutedEventArgs e)
        {
            try
            {

                // The lines are rebuilt after the price update so the grid shows the new prices.
                MyDataContext.Updateprix();
                reloadframe();
            }
            catch (Exception ex)
            {

            }
        }

        private void bteditprod_Click(object sender, RoutedEventArgs e)
        {

        }

        private void linknote_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                notedocView win = new(MyDataContext, 5, MyDataContext.Entity.cbrid);
                win.Closed += Cmpp_Closed;
                try
                {
                    MahApps.Metro.Controls.MetroWindow window = Application.Current.Windows.OfType<MahApps.Metro.Controls.MetroWindow>().FirstOrDefault();

                    if (window != null)
                    {
                        win.Owner = window;
                    }
                }
                catch (Exception ex) { }
                win.ShowDialog();
            }
            catch (Exception ex)
            {
            }
        }
        /// <summary>
        /// Only for a document in edit mode; closing the client-info window calls reload on the
        /// view model instead of rebuilding the detail frame.
        /// </summary>
        void updateinfoclient()
        {
            try
            {
                if(!MyDataContext.Isedit) return;
                infosclient wpinfoclt = new infosclient(MyDataContext, 5, MyDataContext.Entity.cbrid);
                wpinfoclt.Closed += Wpinfoclt_Closed;
                try
                {
                    MahApps.Metro.Controls.MetroWindow window = Application.Current.Windows.OfType<MahApps.Metro.Controls.MetroWindow>().FirstOrDefault();

                    if (window != null)
                    {
                        wpinfoclt.Owner = window;
                    }
                }
                catch (Exception ex) { }

                wpinfoclt.ShowDialog();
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

        private void txtraison_KeyDown(object sender, KeyEventArgs e)
        {
            try
            {
              
                // F12 is read with Keyboard.IsKeyDown, and the event is marked handled so the text
                // box does not process it.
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
