/*
 * Handles printing, searching and keyboard shortcuts for the client statement window, working on
 * the shared `mycontext`, `Selectedclient`, the `datedebut`/`datefin` range and the `Detreleves`
 * rows. `MyPrint` picks a report by an integer index. Index 4 prints clients with a positive
 * balance and their amounts dated today or later. Index 55 prints per-client balances over the
 * date range. The fallback prints the selected client's statement. Button, key and code-box
 * handlers mostly route into `MyPrint`, `Search`, `Regler` or `Remplir_releve`, and each wraps its
 * call in a try/catch that discards any exception.
 */
using System;
using System.Windows;
using System.Linq;
using System.Windows.Controls;
using System.Windows.Input;
using System.Runtime.CompilerServices;
using System.ComponentModel;
using System.Text;
using Galvalia.Model;
using System.Collections.ObjectModel;
using Microsoft.EntityFrameworkCore;

namespace Galvalia
{
    public partial class releveclientwindowView : Window, INotifyPropertyChanged
    {
        /// <summary>
        /// Builds a line from the family label, then `libelle` when it differs case-insensitively
        /// from that label, then `description` when `libelle` is empty or differs from it, then
        /// `numero`. For example, family "Loyer", libelle "loyer", description "Mars" and numero 12
        /// give "Loyer Mars 12".
        /// </summary>
        private string getdescription(depense cc)
        {
            var txtMain = new StringBuilder(cc.familledepense.libelle);
            if (!string.IsNullOrEmpty(cc.libelle) && cc.libelle.ToLower() != cc.familledepense.libelle.ToLower())
            {
                txtMain.Append(" " + cc.libelle);
            }
            if (!string.IsNullOrEmpty(cc.description))
            {
                if (string.IsNullOrEmpty(cc.libelle) || cc.description.ToLower() != cc.libelle.ToLower())
                {
                    txtMain.Append(" " + cc.description);
                }
            }
            txtMain.Append(" " + cc.numero);
            return txtMain.ToString();
        }

        /// <summary>
        /// Notifies bindings for twelve computed total properties at once, so all displayed totals
        /// refresh after the underlying data changes.
        /// </summary>
        private void raisemultipleproperties()
        {
            var arrproperties = new string[] { nameof(Mytotalnaffect), nameof(Mytotalfacture), nameof(Mytotalavoir)
            , nameof(Mytotalrestefacture), nameof(Mytotalresteavoir) ,nameof(Mytotalbl) ,nameof(Mytotalretour),nameof(Mytotalreglement),
           nameof(Mysoldefinal),nameof(Myecheance),nameof(Mytotalrestebl),nameof(Mytotalrestebr)};
            foreach (var item in arrproperties)
            {
                RaisePropertyChanged(item);
            }
        }
        /// <summary>
        /// The DevExpress attribute exposes this method as a bindable command, in addition to the
        /// direct calls from the handlers below.
        /// </summary>
        [DevExpress.Mvvm.DataAnnotations.Command]
        public void MyPrint(object obj)
        {
            try
            {
                // `Convert.ToInt32` accepts the string arguments the buttons pass, such as "4". A
                // null argument leaves index 0, which selects the client statement.
                int index = 0;
                if (obj != null)
                {
                    index = Convert.ToInt32(obj);
                }
                // Indexes of 3 or less need a selected client. Indexes 4 and 55 cover all clients,
                // so they skip this check.
                if (index <= 3 && Selectedclient == null)
                {
                    return;
                }
                var ss = getdaterangestring();
                if (index != 2 && index != 3)
                {
                    if (index == 4)
                    {
                        DateTime datauj;
                        // Index 4 takes clients with a positive balance, excludes counter-sale
                        // clients, and orders them from highest balance down.
                        var m = new ObservableCollection<client>(client.GetclientInfo(mycontext.clients.AsNoTracking(), false).Where(x => x.solde > 0 && x.isventecomptoir == false).OrderByDescending(x => x.solde));
                        datauj = DateTime.Now.Date;
                        // Invoices and untransferred delivery notes dated today or later with a
                        // positive net amount are each loaded once, then summed per client in
                        // memory.
                        var listfact = mycontext.cfactures.AsNoTracking().Where(x => x.cfacturedate.Date >= datauj.Date && x.netapayer > 0).ToList();
                        var listbl = mycontext.cbls.AsNoTracking().Where(x => x.cbldate.Date >= datauj.Date && x.transfere == false && x.netapayer > 0).ToList();
                        foreach (var cc in m)
                        {
                            cc.cajournalier = listfact.Where(x => x.clientid == cc.clientid).Sum(x => x.netapayer) + listbl.Where(x => x.clientid == cc.clientid).Sum(x => x.netapayer);
                            // For example, a balance of 1500 with 300 in invoices and 200 in
                            // delivery notes gives cajournalier 500 and anciensolde 1000.
                            cc.anciensolde = cc.solde - cc.cajournalier;
                        }
                        mycalcul.Printsuivieclient(m);
                    }
                    else if (index == 55)
                    {
                        var list = new ObservableCollection<client>(client.GetclientInfo(mycontext.clients.AsNoTracking(), false).Where(x => x.isventecomptoir == false).OrderByDescending(x => x.solde));
                        // A null bound makes its condition `true`, so an unset `datedebut` or
                        // `datefin` leaves that side of the range open.
                        var listfact = mycontext.cfactures.Where(x => true && (datedebut != null ? x.cfacturedate.Date >= datedebut : true) &&
                         (datefin != null ? x.cfacturedate.Date <= datefin : true)).OrderBy(x => x.cfacturedate).ToList();
                        var listavoir = mycontext.cavoirs.Where(x => true && (datedebut != null ? x.cavoirdate.Date >= datedebut : true) &&
                         (datefin != null ? x.cavoirdate.Date <= datefin : true)).OrderBy(x => x.cavoirdate).ToList();
                        // Payments are filtered by their `echeance` date but ordered by `date`.
                        var listreg = creglement.GetfichesuivedetInfo(mycontext.creglements.Where(x => true && (datedebut != null ? x.echeance.Date >= datedebut : true) &&
                         (datefin != null ? x.echeance.Date <= datefin : true)).OrderBy(x => x.date));

                        foreach (var cc in list)
                        {
                            // In this report, `cajournalier` holds invoiced minus credited TTC,
                            // `anciensolde` holds payments, and `solde` is overwritten with their
                            // difference. For example, invoices 1000, credit notes 100 and
                            // payments 600 give 900, 600 and 300.
                            cc.cajournalier = listfact.Where(x => x.clientid == cc.clientid).Sum(x => x.totalttc) - listavoir.Where(x => x.clientid == cc.clientid).Sum(x => x.totalttc);
                            cc.anciensolde = listreg.Where(x => x.clientid == cc.clientid).Sum(x => x.montant);
                            cc.solde = cc.cajournalier - cc.anciensolde;
                        }
                        // Only clients with some invoicing or payment in the range are printed.
                        mycalcul.Printsoldeclient(new ObservableCollection<client>(list.Where(x => x.cajournalier != 0 || x.anciensolde != 0)), ss);
                    }
                    else
                    {
                        // Any other index reaches this branch, reloading the selected client by id
                        // to get its computed info.
                        var list = new ObservableCollection<client>(client.GetclientInfo(mycontext.clients.Where(x => x.clientid == Selectedclient.clientid), false));
                        // The "soldefinal" row is left out of the detail rows, and the final
                        // balance is passed separately as `Mysoldefinal`.
                        mycalcul.Printreleveclt(new ObservableCollection<detreleveclient>(Detreleves.Where(x => x.typelibelle != "soldefinal")), list, ss, Mysoldefinal);
                    }
                }
            }
            catch (Exception)
            {

            }
        }
        /// <summary>
        /// Returns an empty string when neither bound is set. Otherwise both " DU :" and " AU :"
        /// appear, with a line of dashes standing in for a missing bound.
        /// </summary>
        private string getdaterangestring()
        {
            var sb = new StringBuilder();
            if (datedebut.HasValue || datefin.HasValue)
            {
                sb.Append(datedebut.HasValue ? " DU : " + (datedebut.Value.ToShortDateString()) : " DU : -------------------");
                sb.Append(datefin.HasValue ? " AU : " + (datefin.Value.ToShortDateString()) : " AU : -------------------");
            }
            return sb.ToString();
        }
        private void btsearch_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                Search();
            }
            catch (Exception)
            {
            }
        }
        private void txtcode_DefaultButtonClick(object sender, RoutedEventArgs e)
        {

        }
        private void Window_KeyDown(object sender, KeyEventArgs e)
        {
            try
            {
                // Enter moves focus to the next control, as Tab does. Marking the event handled
                // stops it from routing further.
                if (e.Key == Key.Enter)
                {
                    var tr = new TraversalRequest(FocusNavigationDirection.Next);
                    // Gets the element with keyboard focus.
                    UIElement elementWithFocus = Keyboard.FocusedElement as UIElement;
                    // Change keyboard focus.
                    if (elementWithFocus != null)
                    {
                        elementWithFocus.MoveFocus(tr);
                    }
                    e.Handled = true;
                }
                else if ((Keyboard.Modifiers & ModifierKeys.Control) == ModifierKeys.Control)
                {
                    // `Keyboard.IsKeyDown` reads the live key state, so Ctrl+P and Ctrl+F are
                    // detected even when `e.Key` reports the modifier key.
                    if (Keyboard.IsKeyDown(Key.P))
                    {
                        MyPrint(null);
                    }
                    else if (Keyboard.IsKeyDown(Key.F))
                    {
                        Search();
                    }
                }
            }
            catch (Exception)
            {
            }
        }
        private void buttonnew_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                Regler();
            }
            catch (Exception)
            {
            }
        }
        private void txtcode_KeyDown(object sender, KeyEventArgs e)
        {
            try
            {
                // Enter looks up a client by exact code. If none matches, the current selection
                // and statement stay unchanged.
                if (e.Key == Key.Enter)
                {
                    if (!string.IsNullOrEmpty(txtcode.Text))
                    {
                        var cc = mycontext.clients.AsNoTracking().Where(vv => vv.clientcode == txtcode.Text).FirstOrDefault();
                        if (cc != null)
                        {
                            Selectedclient = cc;
                            Remplir_releve(Selectedclient);
                        }
                    }
                }
                else if ((Keyboard.Modifiers & ModifierKeys.Control) == ModifierKeys.Control)
                {
                    // Every Ctrl combination in the code box is marked handled before the F check,
                    // so the event stops routing further.
                    e.Handled = true;
                    if (Keyboard.IsKeyDown(Key.F))
                    {
                        Search();
                    }
                }
            }
            catch (Exception)
            {
            }
        }
        private void btprint_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                MyPrint(null);
            }
            catch (Exception)
            {
            }
        }
        /// <summary>
        /// Passes "4" to print the positive-balance follow-up report for all clients.
        /// </summary>
        private void btprint1_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                MyPrint("4");
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Passes "2", which still requires a selected client to pass the guard in `MyPrint`.
        /// </summary>
        private void btprint2_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                MyPrint("2");
            }
            catch (Exception)
            {
            }
        }
    }
}
