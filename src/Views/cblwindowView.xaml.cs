/*
 * Hosts the editing screen for one BL document, as its titles call it, bound to the cblViewModel
 * passed to the constructor. The detail lines live in a framedetvente placed in the framedet
 * frame. loadframe builds that frame, while reloadframe first calls myrefresh on the view model
 * and then rebuilds it. Dialogs that can change the document (discount, payment, orders,
 * complement, note, margin, cloning) therefore reload the frame when they close. Printing goes
 * through MyPrint with a report name, and editing actions are gated by Isedit and by rights
 * checked through mydbinit. Most handlers catch exceptions and discard them, leaving the screen as
 * it was without a message.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using DevExpress.Xpf.Core;
using Galvalia.ViewModels;
using Microsoft.EntityFrameworkCore;

namespace Galvalia.Views;

/// <summary>
/// Logique d'interaction pour cblwindowView.xaml
/// </summary>
public partial class cblwindowView : UserControl
{
    /// <summary>
    /// View model received by the constructor and used by most handlers; the F5, F1, F6 and F3
    /// shortcuts read the control's DataContext instead.
    /// </summary>
    cblViewModel MyDataContext;

    public cblwindowView(cblViewModel MyDataContext)
    {
        try
        {
            InitializeComponent();
            // Assigned only after InitializeComponent succeeds, so if that throws, the field stays
            // null and later handlers fall into their own catch blocks.
            this.MyDataContext = MyDataContext;
        }
        catch (Exception ex)
        {
        }
    }

    private void btnHistorique_Click(object sender, System.Windows.RoutedEventArgs e)
    {
        try
        {
            if (MyDataContext == null || MyDataContext.Selectedclient == null) { DXMessageBox.Show("Aucun client selectionné"); return; }
            // Selectedclient is non-null past the guard, so "(client)" only appears when nom is
            // null. The balance uses the custom pattern "# ##0.000" with a literal space, so
            // 1234.5 shows as "1 234.500".
            ResumeClientWindow document = new ResumeClientWindow(MyDataContext?.Myclientid ?? 0,
                string.Format("{0}   /// (Solde Actuel={1})", MyDataContext?.Selectedclient.nom ?? "(client)", MyDataContext?.Selectedclient.solde.ToString("# ##0.000") ?? "0"));
            Window mywindow = new Window()
            {
                Content = document,
                WindowState = WindowState.Maximized,
                Title = "Historique Client",
            };
            mydbinit.Showwindow(mywindow);
            return;
        }
        catch (Exception)
        {
        }
    }


    /// <summary>
    /// When the frame holds a framedetvente, focus goes to its new-row entry; otherwise, for
    /// example before loadframe has run, the frame itself is focused.
    /// </summary>
    void focucednewrow()
    {
        try
        {
            if (framedet.Content is framedetvente ca)
            {
                ca.focucednewrow();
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


    private void view_PreviewKeyDown(object sender, System.Windows.Input.KeyEventArgs e)
    {
        try
        {
            // Branches are tested in order, so Enter and Escape act even with Ctrl held, while
            // Ctrl blocks every F-key branch below; for example, Ctrl+F5 does not save.
            if (e.Key == System.Windows.Input.Key.Enter)
            {
                // Enter behaves like Tab, moving focus to the next element; marking the event
                // handled keeps the focused editor from also acting on Enter.
                var tRequest = new System.Windows.Input.TraversalRequest(System.Windows.Input.FocusNavigationDirection.Next);
                if (Keyboard.FocusedElement is UIElement element) element.MoveFocus(tRequest);
                e.Handled = true;
            }
            else if (e.Key == System.Windows.Input.Key.Escape)
            {
                // Escape returns focus to the new row but is not marked handled, so the focused
                // control still receives it.
                focucednewrow();
            }
            else if ((System.Windows.Input.Keyboard.Modifiers & ModifierKeys.Control) == ModifierKeys.Control)
            {
                // With Ctrl held on an open document only Ctrl+P is consumed, printing the
                // standard layout; other Ctrl combinations are left to the focused control.
                if (MyDataContext.Isedit)
                {
                    // Reads the current key state rather than e.Key, so P counts whenever it is
                    // down together with Ctrl.
                    if (System.Windows.Input.Keyboard.IsKeyDown(Key.P))
                    {
                        e.Handled = true;
                        MyDataContext.MyPrint("etat_bl");
                    }
                }
            }
            else if (e.Key == Key.F2)
            {
                if (MyDataContext.Isedit)
                {
                    // On an open document F2 is consumed with no action, so the focused control
                    // never sees it.
                    e.Handled = true;
                }
            }
            else if (e.Key == Key.F5)
            {
                // If DataContext is not a cblViewModel, the as-cast gives null and the call
                // throws, which the outer catch swallows.
                if (this.DataContext == null) { return; }
                (this.DataContext as cblViewModel).Save();
                // Rebuilds the detail frame after saving, so the grid reflects the saved document.
                loadframe();
            }

            else if (e.Key == Key.F1)
            {
                // Starts a new document of kind "cbl".
                if (this.DataContext == null) { return; }
                (this.DataContext as cblViewModel).CreateDocument("cbl");
            }
            else if (e.Key == Key.F6)
            {
                if (this.DataContext == null) { return; }
                (this.DataContext as cblViewModel).MyPrint("etat_blsortie");
            }
            else if (e.Key == Key.F3)
            {
                if (this.DataContext == null) { return; }
                (this.DataContext as cblViewModel).MyPrint("etat_ticket");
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
    /// Only rebuilds the detail frame; unlike F5, this handler does not call Save.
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
            // The journal is filtered by the header table "cbls", the detail table "detcbls" and
            // this document's id as text.
            Journal.journaltransactionbytableView document = new()
            {
                tablename = "cbls",
                detailname = "detcbls",
                keyid = MyDataContext.Entity.cblid.ToString(),
                Title = " Journal Transaction BL N° " + MyDataContext.Entity.cblnumero.ToString()
            };
            document.ShowDialog();
            return;
        }
        catch (Exception ex)
        {
        }
    }

    private void UserControl_Loaded(object sender, System.Windows.RoutedEventArgs e)
    {
        try
        {


            // A new, unopened document starts on the client lookup; an open one gets its detail
            // frame built immediately.
            if (MyDataContext.Isedit == false)
            {
                lookclient.Focus();
            }
            else
            {
                loadframe();
                
            }

            // When stock mode is on, the two stock labels take the libelle of the lowest and
            // highest typestockid; with a single stock type, both labels show the same text.
            if (mydbinit.modestock>0)
            {
                // AsNoTracking keeps these label reads out of the context's change tracker. The
                // query runs separately for Any, FirstOrDefault and LastOrDefault.
                var xs = MyDataContext.mycontext.typestocks.AsNoTracking().OrderBy(x => x.typestockid);
                if (xs.Any())
                {
                    stkd.Content = xs.FirstOrDefault().libelle;
                    stkn.Content = xs.LastOrDefault().libelle;
                    
                }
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
            return;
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

    private void txtmarge_Click(object sender, System.Windows.RoutedEventArgs e)
    {
        try
        {
            // Without the "showinfoachat" right the margin dialog is not opened, and no message is
            // shown.
            if (mydbinit.verifdroitbyname("showinfoachat") == false) {
                return;
            }
            infosmarge Wmsg = new infosmarge(MyDataContext.Entity);

            // Closing the margin dialog reloads the view model and rebuilds the detail frame
            // through Cmpp_Closed.
            Wmsg.Closed += Cmpp_Closed;
            try
            {
                // Owner becomes the first open MetroWindow, or null if none is open.
                Wmsg.Owner = Application.Current.Windows.OfType<MahApps.Metro.Controls.MetroWindow>().FirstOrDefault();
            }
            catch (Exception ex) { }
            Wmsg.ShowDialog();
        }
        catch (Exception ex) { }
    }
    /// <summary>
    /// Returns an empty string when the document may be edited, otherwise the refusal message.
    /// Checks run in order: no open document, transferred document, missing "updatedocvente" right,
    /// then, for users flagged notupdatedocregle, a payment already applied. For example, acompte
    /// 50 with totalqte 3 is refused, while totalqte 0 passes. Any exception yields a refusal.
    /// </summary>
    private string verifupdatedoc()
    {
        try
        {
            if (MyDataContext.Isedit == false)
                return "Document Vide";

            if (MyDataContext.Entity.transfere == true) return "Document transferé";
            if (mydbinit.verifdroitbyname("updatedocvente") == false)
                return "Modification non autorisé";
            if (mydbinit.CurrentUserdroit.notupdatedocregle)
                if (MyDataContext.Entity.acompte > 0 && MyDataContext.Entity.totalqte>0)
                    return "Operation Réfusé,Reglement affecté ! ";
        }
        catch (Exception ex)
        {
            return "Modification non autorisé";
        }
        return "";
    }
    private void txtremise_Click(object sender, System.Windows.RoutedEventArgs e)
    {
        try
        {

            // A non-empty message is shown and stops the discount dialog from opening.
            if ((verifupdatedoc() is string s) && s.Length > 0)
            {
                DXMessageBox.Show(s);
                return;
            }
            var initnum = MyDataContext.Entity.cblnumero;
            decimal initttc = MyDataContext.Entity.totalttc;
            decimal initnet = MyDataContext.Entity.totalnetht;
            decimal myinitpercent = MyDataContext.Entity.remise;
            decimal myinitvremise = MyDataContext.Entity.vremise;
            decimal initht = MyDataContext.Entity.totalbrutht;
            decimal initbrut = 0;
            decimal initimb = 0;
            // With a percentage discount already set, the base is rebuilt from the sum of the
            // lines' totalttc; otherwise the document totalttc is used, which makes inittva zero.
            if (myinitpercent > 0)
            {
                initbrut = MyDataContext.Listedets.Sum(x => x.totalttc);
            }
            else
            {
                initbrut = initttc;
            }
            // initimb is always 0 here, so inittva is the gap between line totals and document
            // total. For example, lines summing 1000 against a totalttc of 950 give 50, passed as
            // Myvremisettc.
            decimal inittva = initbrut - initttc - initimb;
            // The value 2 is also passed to framedetvente, complementcfacture, reglementwindow,
            // notedocView and infosclient.
            int tid = 2;
            masterremise Wmsg = new masterremise();
            masterremiseViewModel vm = new masterremiseViewModel(Wmsg);
            Dictionary<string, object> paramss1 = new Dictionary<string, object>();
            paramss1.Add("documentid", MyDataContext.Entity.cblid);
            paramss1.Add("Mytitle", " BL N° : " + MyDataContext.Entity.cblnumero.ToString());
            paramss1.Add("Myinitnet", MyDataContext.Entity.totalttc);
            paramss1.Add("Myinitbrutnet", initbrut);
            paramss1.Add("Myinithtnet", initnet);
            paramss1.Add("Myinitpremise", myinitpercent);
            paramss1.Add("Myinitvremise", myinitvremise);
            paramss1.Add("Myvremisettc", inittva);
            paramss1.Add("typeid", tid);
            paramss1.Add("Myinittimbre", initimb);
            paramss1.Add("Myinitht", initht);

            // The view model receives its parameters before it becomes the dialog's DataContext
            // and before the dialog is shown.
            vm.getparams(paramss1);
            Wmsg.DataContext = vm;
            // After the dialog closes, the view model is refreshed and the frame rebuilt, so
            // changed totals appear.
            Wmsg.Closed += refreshallafter_Closed;
            Wmsg.ShowDialog();

        }
        catch (Exception ex) { }

    }

    void loadframe()
    {
        try
        {
            // Each call replaces the previous framedetvente with a new one built from the current
            // Entity.
            framedet.Content = new framedetvente(this,MyDataContext, 2, MyDataContext.Entity);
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
            // myrefresh runs first because Entity is read afterwards, so the new frame is built
            // from the refreshed document.
            MyDataContext.myrefresh();
            framedet.Content = new framedetvente(this, MyDataContext, 2, MyDataContext.Entity);
            focucednewrow();
        }
        catch (Exception ex)
        {
        }
    }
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
            complementcfacture Wmsg = new complementcfacture(MyDataContext, 2, MyDataContext.Entity.cblid);
            Wmsg.Closed += Cmpp_Closed;
            Wmsg.ShowDialog();
        }
        catch (Exception ex) { }
    }

    private void Cmpp_Closed(object sender, EventArgs e)
    {
        try
        {
            reloadframe();
        }
        catch (Exception ex)
        {
        }
    }

    private void linkreglement_Click(object sender, System.Windows.RoutedEventArgs e)
    {
        try
        {
            if (MyDataContext.Isedit == false)
                return;
            // Opening payments requires an open document; netapayer, ids, totalttc, 0 and the
            // entity itself are passed to the payment window.
            reglementwindow Wmsg = new reglementwindow(2, MyDataContext.Entity.netapayer, MyDataContext.Entity.cblid, MyDataContext.Entity.clientid, MyDataContext.Entity.totalttc, 0, MyDataContext.Entity);
            Wmsg.Closed += Creg_Closed;
            Wmsg.ShowDialog();
           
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
        {
        }
    }

    private void linkbc_Click(object sender, System.Windows.RoutedEventArgs e)
    {
        try
        {
            if (MyDataContext.Isedit == false)
                return;
            // Shown through Showwindow rather than ShowDialog; the frame is rebuilt whenever the
            // window closes.
            cblcommandewindow Wmsg = new cblcommandewindow(MyDataContext.Entity.cblid, MyDataContext.Entity.clientid, MyDataContext.Entity);
            Wmsg.Closed += Cblfact_Closed;
            mydbinit.Showwindow(Wmsg);
           
        }
        catch (Exception ex)
        {
        }
    }

    private void Cblfact_Closed(object sender, EventArgs e)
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

            // Prints the "etat_blsansprix" layout.
            MyDataContext.MyPrint("etat_blsansprix");
        }
        catch (Exception ex)
        {
        }
    }

    private void btprint2_Click(object sender, System.Windows.RoutedEventArgs e)
    {
        try
        {
            // Same report as the F3 shortcut.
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
            // Same report as the F6 shortcut.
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
            // The cloning view receives a dictionary mapping "cbl" to this document's id, and the
            // frame is rebuilt when that view closes.
            clonageView Wmsg = new clonageView(new() { ["cbl"] = MyDataContext.Entity.cblid });
            Wmsg.WindowState = WindowState.Maximized;
            Wmsg.Closed += (s, args) => { reloadframe(); };
            mydbinit.Showwindow(Wmsg);
        }
        catch (Exception ex)
        {
            // Unlike the other handlers, this one reports the exception message in a message box.
            DXMessageBox.Show("Erreur", ex.Message);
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
           // The frame is rebuilt after Updateprix so the grid shows the updated prices.
           MyDataContext.Updateprix();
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
            notedocView Wmsg = new notedocView(MyDataContext, 2, MyDataContext.Entity.cblid);
            Wmsg.Closed += Cmpp_Closed;
            try
            {
                Wmsg.Owner = Application.Current.Windows.OfType<MahApps.Metro.Controls.MetroWindow>().FirstOrDefault();
            }
            catch (Exception ex) { }
            Wmsg.ShowDialog();
        }
        catch (Exception ex) { }
    }

    void updateinfoclient()
    {
        try
        {
            if (MyDataContext.Isedit == false)
                return;
            // Requires an open document. Closing this dialog calls reload on the view model, and,
            // unlike the other dialogs, does not rebuild the detail frame.
            infosclient Wmsg = new infosclient(MyDataContext, 2, MyDataContext.Entity.cblid);
            Wmsg.Closed += Wpinfoclt_Closed;
            try
            {
                Wmsg.Owner = Application.Current.Windows.OfType<MahApps.Metro.Controls.MetroWindow>().FirstOrDefault();
            }
            catch (Exception ex) { }
            Wmsg.ShowDialog();
        }
        catch (Exception ex) { }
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
            // F12 is detected from the key state, and the event is marked handled before the
            // client-info dialog opens.
            if (System.Windows.Input.Keyboard.IsKeyDown(Key.F12))
            {
                e.Handled = true;
                updateinfoclient();

            }
        }
        catch (Exception ex) { }
    }

    private void txtraison_Button_Click(object sender, RoutedEventArgs e)
    {
        try
        {
            // Same path as F12 in the name field.
            updateinfoclient();
        }
        catch (Exception ex) { }
    }
}
