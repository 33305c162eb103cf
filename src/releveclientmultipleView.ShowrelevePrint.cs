/*
 * Handles keyboard shortcuts, opens a statement dialog for the client in the current grid row,
 * restores the grid selection after that dialog closes, and starts the print actions. The
 * statement path runs buttonnew_Click, then showreleve, which opens the modal dialog, then
 * Releve_Closed, then reselectrow, which reloads the list through remplirclt and selects the same
 * client again by clientid. The print buttons call MyPrint with or without a string argument.
 * btprint3 instead builds a receivables report from invoices, credit notes and unpaid payments and
 * hands it to mycalcul.ShowReport. Most handlers catch and discard any exception.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Microsoft.EntityFrameworkCore;
using Galvalia.Model;

namespace Galvalia
{
    /// <summary>
    /// Interaction logic for releveclientmultipleView.xaml
    /// </summary>
    public partial class releveclientmultipleView : UserControl, INotifyPropertyChanged
    {
        /// <summary>
        /// Tab moves focus to the next element instead of using the default Tab behaviour. Control
        /// held together with F4 being down prints through MyPrint with no argument; F4 is tested
        /// with Keyboard.IsKeyDown, not with e.Key.
        /// </summary>
        private void Window_KeyDown(object sender, KeyEventArgs e)
        {
            try
            {

                if (e.Key == Key.Tab)
                {
                    TraversalRequest tRequest = new TraversalRequest(FocusNavigationDirection.Next);
                    UIElement keyboardFocus = Keyboard.FocusedElement as UIElement;
                    if (keyboardFocus != null)
                    {
                        keyboardFocus.MoveFocus(tRequest);
                    }
                    // Marking the event handled stops the default Tab processing, so focus moves
                    // only once per key press.
                    e.Handled = true;
                }
                else if (((Keyboard.Modifiers & ModifierKeys.Control) == ModifierKeys.Control) && Keyboard.IsKeyDown(Key.F4))
                {
                    MyPrint();
                }


            }
            catch (Exception ex)
            {
                return;
            }

        }

        private void showreleve()
        {
            try
            {
              
                // The row is read with "as", so the method returns early if no row is current or
                // the row is not a verifsoldeclt.
                verifsoldeclt clientcourant = gridControl0.CurrentItem as verifsoldeclt;

                if (clientcourant == null)
                {
                    return;
                }


                // The client is reloaded by clientid without change tracking. FirstOrDefault
                // passes null to the dialog when no client matches.
                releveclientwindowView d = new releveclientwindowView(mycontext.clients.AsNoTracking().Where(x => x.clientid == clientcourant.clientid).FirstOrDefault());
           // The handler is attached before ShowDialog, which blocks until the dialog closes, so
           // the handler is in place when the close happens.
           d.Closed += Releve_Closed;
                d.ShowDialog();
                return;
    
            }
            catch (Exception ex)
            {
                return;
            }
        }

        private void reselectrow()
        {
            try
            {
  

                // The selection is captured before remplirclt reloads the list, because after the
                // reload the old object is no longer among the items. The match is therefore made
                // by clientid. For example, if client 12 was selected, the item with clientid 12
                // in the new Listeclients is selected.
                var ancienneselection = gridControl0.SelectedItem;

                remplirclt();


                if (ancienneselection != null)
                {


                    var item = Listeclients.Where(x => x.clientid == (ancienneselection as verifsoldeclt).clientid).FirstOrDefault();

                    if (item != null)
                    {
                        // SelectedItem, CurrentItem and Selectedclient are all set so that the
                        // grid highlight, the grid cursor and the bound property point at the same
                        // row. The notification tells bindings that Selectedclient changed.
                        gridControl0.SelectedItem = item;
                        gridControl0.CurrentItem = item;
                        Selectedclient = item;
                        RaisePropertyChanged("Selectedclient");




                    }
                }


            }
            catch (Exception ex)
            {
                return;
            }
        }


        private void Releve_Closed(object sender, EventArgs e)
        {
            try
            {

                reselectrow();



            }
            catch (Exception ex)
            {
                return;
            }
        }

        private void buttonnew_Click(object sender, RoutedEventArgs e)
        {
            try
            {


                showreleve();


            }
            catch (Exception ex)
            {
                return;
            }
        }

        private void txtcode_KeyDown(object sender, KeyEventArgs e)
        {
        }

        /// <summary>
        /// Prints with no argument. btprint1 and btprint2 pass "1" and "2" to MyPrint instead.
        /// </summary>
        private void btprint_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                MyPrint();
            }
            catch (Exception ex)
            {
               
            }
        }
        private void btprint1_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                MyPrint("1");
            }
            catch (Exception ex)
            {
               
            }
        }

        private void btprint2_Click(object sender, RoutedEventArgs e)
        {
            try
            {

                MyPrint("2");
            }
            catch (Exception ex)
            {
           
            }
        }
        private void btprint3_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Selectedclient only decides whether the report runs; the queries below are not
                // filtered by client.
                if (Selectedclient == null)
                {
                    return;
                }

                string code = "";


                // Only invoices whose netapayer is above 0.1 are kept, so remainders of ten cents
                // or less are left out. Rows are sorted by calendar date with the time of day
                // ignored.
                IQueryable<cfacture> elm = mycontext.cfactures.AsNoTracking().Where(x => (x.netapayer > (decimal).1));
                List<cfacture> liste = cfacture.GetfactureInfo(elm).OrderBy(x => x.cfacturedate.Date).ToList();
                IQueryable<cavoir> elm2 = mycontext.cavoirs.AsNoTracking().Where(x => (x.netapayer > (decimal).1));
                List<cavoir> liste2 = cavoir.GetfactureInfo(elm2).OrderBy(x => x.cavoirdate.Date).ToList();
                // Keeps payments with statusreglementid 4 whose montantnet minus acompteimpaye
                // exceeds 0.1. For example, 500 net with 499.95 already paid leaves 0.05, so that
                // payment is excluded.
                IQueryable<creglement> elm1 =
                mycontext.creglements.AsNoTracking().Where(x => ((x.statusreglementid == 4 && (x.montantnet - x.acompteimpaye) > .1m)));
                List<creglement> liste1 = creglement.GetfichesuivedetInfo(elm1).OrderBy(x => x.echeance).ToList();
                ObservableCollection<Galvalia.Model.creglement> Listeimp = new ObservableCollection<creglement>(liste1);

                Galvalia.Model.MyMasterObjectSource m = new Galvalia.Model.MyMasterObjectSource();


                // Each source is mapped to the same lignecreance shape. A missing employee shows
                // as "ADMIN" and a missing clientcategorie2 gives an empty zone. For invoices and
                // credit notes, the piece date is also used as the due date.
                IEnumerable<lignecreance> limp1 = liste.Select(fac => new lignecreance
                {
                    commercial = fac.employee != null ? fac.employee.name : "ADMIN",
                    clientlibelle = fac.client.nom,
                    clientville = fac.client.ville,
                    clientzone = fac.client.clientcategorie2 != null ? fac.client.clientcategorie2.libelle : "",
                    piecetype = "Facture",
                    typend = fac.typefacture != null ? fac.typefacture.libelle : "",
                    piecenumero = fac.cfacturenumero.ToString(),
                    date = fac.cfacturedate,
                    echeance = fac.cfacturedate,
                    montant = fac.totalttc,
                    montantpaye = fac.acompte,
                    montantht = fac.totalnetht,
                    resteapayer = fac.netapayer,
                    etatlibelle = "Nom Payé",
                    soldeclient = fac.client.solde,

                });

                IEnumerable<lignecreance> limp2 = liste2.Select(av => new lignecreance
                {
                    commercial = av.employee != null ? av.employee.name : "ADMIN",
                    clientlibelle = av.client.nom,
                    clientville = av.client.ville,
                    clientzone = av.client.clientcategorie2 != null ? av.client.clientcategorie2.libelle : "",
                    piecetype = "Avoir",
                    typend = av.typefacture != null ? av.typefacture.libelle : "",
                    piecenumero = av.cavoirnumero.ToString(),
                    date = av.cavoirdate,
                    echeance = av.cavoirdate,
                    montant = av.totalttc,
                    montantpaye = av.acompte,
                    montantht = av.totalnetht,
                    resteapayer = av.netapayer,
                    etatlibelle = "Avoir",
                    soldeclient = av.client.solde,

                });

                // For unpaid payments, montantnet fills both montant and montantht, and the amount
                // left to pay comes from resteimpaye.
                IEnumerable<lignecreance> limp3 = liste1.Select(reg => new lignecreance
                {
                    commercial = reg.employee != null ? reg.employee.name : "ADMIN",
                    clientlibelle = reg.client.nom,
                    clientville = reg.client.ville,
                    clientzone = reg.client.clientcategorie2 != null ? reg.client.clientcategorie2.libelle : "",
                    piecetype = "Impayé",
                    typend = reg.modereglement.libelle,
                    piecenumero = reg.numero,
                    date = reg.date,
                    echeance = reg.echeance,
                    montant = reg.montantnet,
                    montantpaye = reg.acompteimpaye,
                    montantht = reg.montantnet,
                    resteapayer = reg.resteimpaye,
                    etatlibelle = "Impayé",
                    soldeclient = reg.client.solde,
              
                });
           
                // Rows are combined in a fixed order: invoices first, then credit notes, then
                // unpaid payments.
                ObservableCollection<lignecreance> l1 = new ObservableCollection<lignecreance>(limp1.Concat(limp2).Concat(limp3).ToList());
                // Rows are grouped by client name and only the first row's soldeclient in each
                // group is summed, so each balance counts once. For example, client A with three
                // rows at 100 and client B with one row at 50 give 150. Two clients with the same
                // name share a single balance.
                decimal solde = l1.GroupBy(x => x.clientlibelle).Select(g => new { Key = g.Key, SoldeClient = g.FirstOrDefault().soldeclient }).ToList().Sum(x => x.SoldeClient);
                                m.lignecreances = l1;
                m.paramdecimal = solde;

                m.lignecreances = l1;
                ObservableCollection<Galvalia.Model.cfacture> List = new ObservableCollection<cfacture>(liste);
                // paramint is set to 77 only when at least one unpaid payment was found; otherwise
                // it keeps its default value.
                if ((Listeimp != null) && (Listeimp.Any()))
                {
                    m.paramint = 77;

                }

                ObservableCollection<Galvalia.Model.employee> Listeemployee = new ObservableCollection<Galvalia.Model.employee>();


                // The report receives an empty employee collection and an empty paramstring.
                m.employees = Listeemployee;
                m.paramstring = code;
                // The report is named "etatcreance".
                mycalcul.ShowReport(m, "etatcreance");   //etatcreance

            }
            catch (Exception ex)
            {
                
            }
        }
        ObservableCollection<Column> _Columns;
        /// <summary>
        /// The getter returns the backing field, and the setter raises a change notification so
        /// that bindings refresh when the column set is replaced.
        /// </summary>
        public ObservableCollection<Column> Columns
        {
            get
            {
                try
                {
                    return _Columns;
                }
                catch (Exception ex)
                {
                    return null;
                }
            }
            set
            {
                _Columns = value;
                RaisePropertyChanged("Columns");
            }

        }

        
    }
}
