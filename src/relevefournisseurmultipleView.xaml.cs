/*
 * Lists every non-blocked supplier in a DevExpress grid with balances computed from purchase
 * invoices, credit notes, delivery notes (BL), return notes (BR) and payments, and builds a dated
 * statement for one supplier that can be printed. remplirclt sets up the grid columns from a
 * stored view definition on first use, then sums each supplier's documents and sorts the list by
 * current balance. The combomode selection decides which document families count, in both the grid
 * balance and the statement: index 0 uses all of them, 1 only invoices and credit notes, and 2
 * only BL and BR. remplir_releve builds the statement rows, computes a running balance and
 * publishes totals through PropertyChanged, and MyPrint hands those rows to mycalcul for printing.
 * Dialog closings and the refresh button reload the list through remplirclt, and reselectrow then
 * keeps the same supplier selected.
 */
using DevExpress.Mvvm.DataAnnotations;
using DevExpress.Xpf.Core;
using DevExpress.Xpf.Grid;
using Galvalia.Model;
using Galvalia.ViewModels;
using Galvalia.Views;
using Microsoft.EntityFrameworkCore;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Galvalia
{
    /// <summary>
    /// Logique d'interaction pour relevefournisseurmultipleView.xaml
    /// </summary>
    public partial class relevefournisseurmultipleView : UserControl, INotifyPropertyChanged
    {
        /// <summary>
        /// Backing field for mycontext. It stays null until the getter first runs, and
        /// remplir_releve replaces it with a fresh context on every call.
        /// </summary>
        private departmentContext _context;

        /// <summary>
        /// Creates the EF Core context on first read, so every query in this control goes through
        /// one shared instance until it is replaced. Setting it raises PropertyChanged for
        /// "mycontext".
        /// </summary>
        protected departmentContext mycontext
        {
            get { return _context ?? (_context = new departmentContext()); }
            set
            {
                _context = value;
                RaisePropertyChanged("mycontext");
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Copies the event to a local before invoking it, so a handler removed between the check
        /// and the call cannot cause a null invocation. With no subscribers nothing happens.
        /// </summary>
        private void RaisePropertyChanged(string propertyName)
        {
            PropertyChangedEventHandler propertyChanged = PropertyChanged;
            propertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }


        /// <summary>
        /// Builds the XAML tree, binds the control to itself and loads the supplier list at once.
        /// Any exception during construction is swallowed, so the control can appear with an empty
        /// grid.
        /// </summary>
        public relevefournisseurmultipleView()
        {

            try
            {
                InitializeComponent();
                // With the control as its own DataContext, bindings in the markup resolve against
                // the public properties declared in this class.
                DataContext = this;
                remplirclt();

            }
            catch (Exception) { }
        }

        /// <summary>
        /// Reloads the supplier grid. On the first call it also sets up the grid columns. On every
        /// call it rebuilds Listefournisseurs from the database with freshly summed totals, which
        /// is why reselectrow and Button_Click use it as their refresh path. An exception leaves
        /// the previous list in place.
        /// </summary>
        private void remplirclt()
        {
            try
            {
                // Columns are added only while the grid has none, because Affectcolumns appends
                // columns and a second pass would duplicate every one of them.
                if (gridControl0.Columns == null || !gridControl0.Columns.Any())
                {

                    // Reads the stored view definitions for this screen. The first one returned
                    // supplies the view id that drives the column layout.
                    var myview = mydbinit.GetListMasterview("relevefournisseurmultipleView", mycontext);
                    int viewid = 0;
                    // If no view exists and no class record named after this screen exists either,
                    // a default class record and a public "Standard" view are created and the
                    // lookup is repeated. If the class record exists but no view is returned,
                    // viewid stays 0 and Affectcolumns receives 0.
                    if (!myview.Any())
                    {
                        if (mycontext.masterviewclasses.AsNoTracking().Where(x => x.libelle == "relevefournisseurmultipleView").FirstOrDefault() == null)
                        {
                            try
                            {
                                // A separate, short-lived context performs the insert, so no
                                // entities are added to the shared mycontext. A failed save is
                                // swallowed, and the repeated lookup below then finds nothing.
                                using (departmentContext clx = new departmentContext())
                                {
                                    var colcli = new masterviewclasse()
                                    {
                                        libelle = "relevefournisseurmultipleView",
                                        tablename = "fournisseur",
                                        titre = "Relevés Fournisseurs",
                                        isvisible = true
                                    };

                                    clx.masterviewclasses.Add(colcli);
                                    var viewdef = new masterview()
                                    {
                                        classename = "relevefournisseurmultipleView",
                                        libelle = "Standard",
                                        standard = true,
                                        ispublic = true
                                    };
                                    clx.masterviews.Add(viewdef);
                                    // One SaveChanges call writes the class record and the view
                                    // together.
                                    clx.SaveChanges();
                                }
                            }
                            catch (Exception) { }
                            // The view is read again through mycontext after the insert. viewid
                            // remains 0 if the save failed.
                            myview = mydbinit.GetListMasterview("relevefournisseurmultipleView", mycontext);
                            if (myview != null && myview.Any())
                            {
                                viewid = myview.FirstOrDefault().masterviewid;
                            }
                        }
                    }
                    else viewid = myview.FirstOrDefault().masterviewid;
                    // Applies the layout of the chosen view id to gridControl0.
                    Affectcolumns(this.gridControl0, viewid, "relevefournisseurmultipleView");
                }

                // Only suppliers whose bloque is false are listed. The result of
                // GetfournisseurInfo is materialised with ToList so the totals below can be
                // assigned to each object before the list is wrapped for the grid.
                var tmp = fournisseur.GetfournisseurInfo(mycontext.fournisseurs.AsNoTracking().Where(x => x.bloque == false)).ToList();

                foreach (var cc in tmp)
                {

                    // Five aggregate queries run for each supplier. BL and BR count only while
                    // transfere is false, invoices and credit notes count whatever their state,
                    // and payments with status id 4 are left out.
                    decimal totbl = mycontext.fbls.AsNoTracking().Where(x => x.fournisseurid == cc.fournisseurid && x.transfere == false).Sum(x => x.totalttc);
                    decimal totfacture = mycontext.ffactures.AsNoTracking().Where(x => x.fournisseurid == cc.fournisseurid).Sum(x => x.totalttc);
                    decimal totbr = mycontext.fbrs.AsNoTracking().Where(x => x.fournisseurid == cc.fournisseurid && x.transfere == false).Sum(x => x.totalttc);
                    decimal totavoir = mycontext.favoirs.AsNoTracking().Where(x => x.fournisseurid == cc.fournisseurid).Sum(x => x.totalttc);
                    // Payments are summed on montant.
                    decimal totreglement = mycontext.freglements.AsNoTracking().Where(x => x.fournisseurid == cc.fournisseurid && x.statusreglementid != 4).Sum(x => x.montant);
                    cc.totbl = totbl;
                    cc.totfacture = totfacture;
                    cc.totavoir = totavoir;
                    cc.totbr = totbr;
                    cc.totreglement = totreglement;
                    // ca is purchases net of returns and credit notes. Example: totbl 500,
                    // totfacture 1000, totbr 50 and totavoir 200 give ca = 1250.
                    cc.ca = totbl + totfacture - totbr - totavoir;
                    cc.debutsolde = cc.soldeinitial;
                    // This value stays when combomode has none of the three handled indices;
                    // otherwise the chain below overwrites it. Continuing the example with
                    // soldeinitial 100 and totreglement 600: index 0 gives 100 + 1250 - 600 = 750,
                    // index 1 gives 100 + 1000 - 200 - 600 = 300, and index 2 gives 100 + 500 - 50
                    // - 600 = -50.
                    cc.soldeactuel = cc.soldeinitial + cc.ca - cc.totreglement;

                    if (combomode.SelectedIndex == 0) cc.soldeactuel = cc.soldeinitial + cc.ca - cc.totreglement;
                    else if (combomode.SelectedIndex == 1) cc.soldeactuel = cc.soldeinitial + cc.totfacture - cc.totavoir - cc.totreglement;
                    else if (combomode.SelectedIndex == 2) cc.soldeactuel = cc.soldeinitial + cc.totbl - cc.totbr - cc.totreglement;

                }




                // A new collection is assigned through the property setter so the grid is
                // notified. The supplier with the largest current balance comes first.
                Listefournisseurs = new ObservableCollection<fournisseur>(tmp.OrderByDescending(x => x.soldeactuel));

            }
            catch (Exception) { }
        }

        /// <summary>
        /// Opens the statement window for the grid's current row. Both the bound selection and the
        /// grid's current item must be set. The window receives CurrentItem, not
        /// Selectedfournisseur. Exceptions are shown in a message box instead of being swallowed.
        /// </summary>
        [Command]
        public void Regler()
        {
            try
            {
                if (Selectedfournisseur == null)
                    return;
                if (gridControl0.CurrentItem == null)
                    return;
                // ShowDialog blocks until the window closes. No Closed handler is attached here,
                // so the list is not reloaded afterwards, unlike in showreleve.
                relevefournisseurwindowView cc = new relevefournisseurwindowView(this.gridControl0.CurrentItem as fournisseur);

                cc.ShowDialog();

            }
            catch (Exception ex)
            {
                DXMessageBox.Show(ex.Message);
            }
        }



        /// <summary>
        /// Reloads the list and restores the selection through reselectrow when the dialog it is
        /// attached to closes.
        /// </summary>
        private void Reselectrow_Closed(object sender, EventArgs e)
        {
            try
            {
                reselectrow();
            }
            catch (Exception) { }
        }

        /// <summary>
        /// Identical to Reselectrow_Closed.
        /// </summary>
        private void Reselectrow2_Closed(object sender, EventArgs e)
        {
            try
            {
                reselectrow();
            }
            catch (Exception) { }
        }

        /// <summary>
        /// Refresh button: recomputes every supplier's totals with the current combomode choice.
        /// </summary>
        private void Button_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                remplirclt();
            }
            catch (Exception) { }
        }
        /// <summary>
        /// Backing field for Selectedfournisseur; null when no row is selected.
        /// </summary>
        private fournisseur selectedfournisseur;
        public fournisseur Selectedfournisseur
        {
            get
            {
                return selectedfournisseur;
            }
            set
            {
                // Assigning the object that is already selected returns early, so no notifications
                // are raised.
                if (selectedfournisseur == value)
                    return;

                selectedfournisseur = value;
                // Mysolde and Myecheance are copied from the supplier because they are plain
                // auto-properties, so this setter raises their change notifications itself. When
                // the value is null, both are reset to 0.
                if (selectedfournisseur != null)
                {
                    Mysolde = selectedfournisseur.solde;
                    Myecheance = selectedfournisseur.echeance;
                }
                else
                {
                    Mysolde = 0;
                    Myecheance = 0;
                    RaisePropertyChanged("Myecheance");
                }

                RaisePropertyChanged("Mysolde");
                RaisePropertyChanged("Selectedfournisseur");


            }
        }

        /// <summary>
        /// Statement date range. A null bound means no limit on that side. These are plain
        /// auto-properties with no change notification. remplir_releve may move datedebut while it
        /// runs and restores it before returning.
        /// </summary>
        public virtual DateTime? datedebut { get; set; }
        public virtual DateTime? datefin { get; set; }

        /// <summary>
        /// Statement title and totals. remplir_releve assigns them and then raises PropertyChanged
        /// for each one by name.
        /// </summary>
        public virtual string Mytitle { get; set; }
        public virtual decimal Mysoldedepart { get; set; }
        public virtual decimal Mysoldefinal { get; set; }
        public virtual decimal Mytotalfacture { get; set; }
        public virtual decimal Mytotalbl { get; set; }
        public virtual decimal Mytotalreglement { get; set; }
        public virtual decimal Mytotalavoir { get; set; }
        /// <summary>
        /// These four are not virtual and have no notification of their own. Myecheance and Mysolde
        /// are notified by the Selectedfournisseur setter and by remplir_releve.
        /// </summary>
        public decimal Mytotalsolde { get; set; }
        public decimal Mytotalecheance { get; set; }
        public decimal Myecheance { get; set; }
        public decimal Mysolde { get; set; }



        private void TextEdit_EditValueChanged(object sender, DevExpress.Xpf.Editors.EditValueChangedEventArgs e)
        {
        }

        /// <summary>
        /// Statement rows for the selected supplier. remplir_releve writes the field directly while
        /// it builds the rows and raises "Detreleves" once the running balance is done, so bindings
        /// see only the finished list.
        /// </summary>
        private ObservableCollection<detreleveclient> _detreleves;
        public ObservableCollection<detreleveclient> Detreleves
        {
            get
            {
                try
                {

                    return _detreleves;
                }
                catch (Exception) { }
                return null;
            }
            set
            {
                _detreleves = value;
                RaisePropertyChanged("Detreleves");
            }
        }
        /// <summary>
        /// Supplier rows bound to the grid. remplirclt replaces the whole collection instead of
        /// editing it in place.
        /// </summary>
        private ObservableCollection<fournisseur> _Listefournisseurs;
        public ObservableCollection<fournisseur> Listefournisseurs
        {
            get
            {
                try
                {

                    return _Listefournisseurs;
                }
                catch (Exception) { }
                return null;
            }
            set
            {
                _Listefournisseurs = value;
                RaisePropertyChanged("Listefournisseurs");
            }
        }


        /// <summary>
        /// Returns the bracketed label of an invoice type. The result is null for a null id, ""
        /// when no type row matches or the query fails, and otherwise "(" + libelle + ")". For
        /// example, a type whose libelle is Achat gives "(Achat)".
        /// </summary>
        private string getTypeFacture(int? typeid)
        {
            string ret = "";

            if (typeid == null)
                return null;
            try
            {

                var tt = mycontext.typefactures.Where(x => x.typefactureid == typeid).FirstOrDefault();
                if (tt != null)
                {
                    ret = "(" + tt.libelle + ")";

                }
            }
            catch (Exception) { }
            return ret;
        }

        /// <summary>
        /// Builds the text that lists which documents a payment settles, with entries joined by "
        /// \r\n", so it can be appended to the payment's designation. creg.typeid picks the
        /// document family. A nonzero creg.documentid points at a single document; otherwise the
        /// payment's freglementdets rows are read and each one is described. Each branch that reads
        /// det first replaces it with its own query. An unhandled typeid or a failure returns "".
        /// </summary>
        private string getdofreglement(freglement creg, List<freglementdet> det)
        {
            string myvalue = "";

            try
            {

                switch (creg.typeid)
                {
                    // Invoice payments. A single linked invoice gives only its number, with no
                    // amount. Split lines list invoices (line typeid 0) and credit notes (line
                    // typeid 5) with the amount allocated to each, and a documentid of 0 or less
                    // reads as an advance on balance. A line with any other typeid adds only the
                    // separator.
                    case 0:
                        if (creg.documentid != 0)
                        {
                            var myvente1 = mycontext.ffactures.Where(x => x.ffactureid == creg.documentid).FirstOrDefault();
                            if (myvente1 != null)
                                myvalue = "  > F " + myvente1.ffacturenumero;
                        }
                        else
                        {
                            det = mycontext.freglementdets.AsNoTracking().Where(x => x.freglementid == creg.freglementid).ToList();
                            foreach (var ff in det)
                            {
                                if (myvalue != "")
                                    myvalue += " \r\n";
                                if (ff.documentid > 0)
                                {
                                    if (ff.typeid == 0)
                                    {
                                        var myvente2 = mycontext.ffactures.Where(x => x.ffactureid == ff.documentid).FirstOrDefault();
                                        if (myvente2 != null)
                                        {
                                            myvalue = myvalue + "  > F " + myvente2.ffacturenumero + "  " + ff.montant.ToString("# ##0.000");
                                        }
                                    }
                                    else if (ff.typeid == 5)
                                    {
                                        var myvente2 = mycontext.favoirs.Where(x => x.favoirid == ff.documentid).FirstOrDefault();
                                        if (myvente2 != null)
                                        {
                                            myvalue = myvalue + "  > AV " + myvente2.favoirnumero + "  " + ff.montant.ToString("# ##0.000");
                                        }
                                    }
                                }
                                else
                                {
                                    myvalue = myvalue + "  > Acompte sur Solde  " + ff.montant.ToString("# ##0.000");
                                }
                            }
                        }

                        break;

                    // Delivery-note payments. A single BL shows its number with creg.montantnet.
                    // Split lines list BLs (typeid 2) and return notes (typeid 6), and a
                    // documentid of 0 or less reads as an advance on balance.
                    case 2:
                        if (creg.documentid != 0)
                        {
                            var mybl = mycontext.fbls.AsNoTracking().Where(x => x.fblid == creg.documentid).FirstOrDefault();
                            if (mybl != null)
                                myvalue = "  > BL " + mybl.fblnumero + "  " + creg.montantnet.ToString("# ##0.000") ; 
                        }
                        else
                        {
                            det = mycontext.freglementdets.AsNoTracking().Where(x => x.freglementid == creg.freglementid).ToList();
                            foreach (var ff in det)
                            {
                                if (myvalue != "")
                                    myvalue += " \r\n";
                                if (ff.documentid > 0)
                                {
                                    if (ff.typeid == 2)
                                    {
                                        var mybl = mycontext.fbls.AsNoTracking().Where(x => x.fblid == ff.documentid).FirstOrDefault();
                                        if (mybl != null)
                                        {
                                            myvalue = myvalue + "  > BL " + mybl.fblnumero + "  " + ff.montant.ToString("# ##0.000");
                                        }
                                    }
                                    else if (ff.typeid == 6)
                                    {
                                        var mybr = mycontext.fbrs.AsNoTracking().Where(x => x.fbrid == ff.documentid).FirstOrDefault();
                                        if (mybr != null)
                                        {
                                            myvalue = myvalue + "  > BR " + mybr.fbrnumero + "  " + ff.montant.ToString("# ##0.000");
                                        }
                                    }
                                }
                                else
                                {
                                    myvalue = myvalue + "  > Acompte sur Solde  " + ff.montant.ToString("# ##0.000");
                                }
                            }
                        }


                        break;

                    // Order payments follow the same pattern against fcommandes. Split lines name
                    // only typeid 3 entries, plus advances for a documentid of 0 or less.
                    case 3:
                        if (creg.documentid != 0)
                        {
                            var mybc = mycontext.fcommandes.AsNoTracking().Where(x => x.fcommandeid == creg.documentid).FirstOrDefault();
                            if (mybc != null)
                                myvalue = "  > BC " + mybc.fcommandenumero + "  " + creg.montantnet.ToString("# ##0.000"); 
                        }
                        else
                        {
                            det = mycontext.freglementdets.AsNoTracking().Where(x => x.freglementid == creg.freglementid).ToList();
                            foreach (var ff in det)
                            {
                                if (myvalue != "")
                                    myvalue += " \r\n";
                                if (ff.documentid > 0)
                                {
                                    if (ff.typeid == 3)
                                    {
                                        var mybc = mycontext.fcommandes.AsNoTracking().Where(x => x.fcommandeid == ff.documentid).FirstOrDefault();
                                        if (mybc != null)
                                        {
                                            myvalue = myvalue + "  > BC " + mybc.fcommandenumero + "  " + ff.montant.ToString("# ##0.000");
                                        }
                                      
                                    }
                                }
                                else
                                {
                                    myvalue = myvalue + "  > Acompte sur Solde  " + ff.montant.ToString("# ##0.000");
                                }
                            }
                        }

                        break;


                    // Every detail line with a positive documentid is looked up as a credit note,
                    // whatever the line's own typeid, and creg.documentid is not consulted. Lines
                    // with a documentid of 0 or less add only the separator. Unlike the cases
                    // above, this query and the one in case 98 load their rows without
                    // AsNoTracking.
                    case 99:
                        det = mycontext.freglementdets.Where(x => x.freglementid == creg.freglementid).ToList();
                        foreach (var ff in det)
                        {
                            if (myvalue != "")
                                myvalue += " \r\n";
                            if (ff.documentid > 0)
                            {

                                var myvente1 = mycontext.favoirs.AsNoTracking().Where(x => x.favoirid == ff.documentid).FirstOrDefault();
                                if (myvente1 != null)
                                {
                                    myvalue = myvalue + "  > AV " + myvente1.favoirnumero + "  " + ff.montant.ToString("# ##0.000");
                                }
                            }
                        }


                        break;

                    // Same as case 99, but looked up against return notes.
                    case 98:
                        det = mycontext.freglementdets.Where(x => x.freglementid == creg.freglementid).ToList();
                        foreach (var ff in det)
                        {
                            if (myvalue != "")
                                myvalue += " \r\n";
                            if (ff.documentid > 0)
                            {

                                var myvente1 = mycontext.fbrs.AsNoTracking().Where(x => x.fbrid == ff.documentid).FirstOrDefault();
                                if (myvente1 != null)
                                {
                                    myvalue = myvalue + "  > BR " + myvente1.fbrnumero + "  " + ff.montant.ToString("# ##0.000");
                                }
                            }
                        }


                        break;

                }


            }
            catch (Exception) { }
            return myvalue;
        }

        /// <summary>
        /// Computes a supplier's balance as of fincalcul: documents dated strictly before that day
        /// minus payments dated before it, leaving out payments with status id 4. Invoices and
        /// credit notes count for combomode index 1 or lower, and only when mydbinit.cfacturefictif
        /// is false. Non-transferred BL and BR count for index 0 or 2. Example at index 0: invoices
        /// 1000, credit notes 200, BL 300, BR 50 and payments 400 give 650. The stored initial
        /// balance is not included; the caller adds it.
        /// </summary>
        private decimal calculsoldedepart(long cltid, DateTime fincalcul)
        {
            // SelectedIndex -1, when nothing is selected, also satisfies this test.
            bool okestimate = combomode.SelectedIndex <= 1;
            bool okfactobr = combomode.SelectedIndex == 0 || combomode.SelectedIndex == 2;
            decimal ret = 0;


            try
            {
                if (okestimate)
                {
                    if (!mydbinit.cfacturefictif)
                    {
                        var myfact = mycontext.ffactures.AsNoTracking()
                                                        .Where(x => x.fournisseurid == cltid && x.ffacturedate.Date < fincalcul)
                                                        .Sum(x => x.totalttc);
                        var myfavoi = mycontext.favoirs.AsNoTracking()
                                                        .Where(x => x.fournisseurid == cltid && x.favoirdate.Date < fincalcul)
                                                        .Sum(x => x.totalttc);
                        ret = ret + myfact - myfavoi;
                    }
                }

                // BL and BR use the same transfere filter as the grid totals in remplirclt.
                if (okfactobr)
                {

                    var myfact1 = mycontext.fbls.AsNoTracking()
                                                    .Where(x => x.fournisseurid == cltid && x.transfere == false && x.fbldate.Date < fincalcul)
                                                    .Sum(x => x.totalttc);
                    var myfavoi1 = mycontext.fbrs.AsNoTracking()
                                                    .Where(x => x.fournisseurid == cltid && x.transfere == false && x.fbrdate.Date < fincalcul)
                                                    .Sum(x => x.totalttc);
                    ret = ret + myfact1 - myfavoi1;
                }

                // Payments reduce the balance in every mode.
                var myreg = mycontext.freglements.AsNoTracking()
                                                 .Where(x => x.fournisseurid == cltid && x.statusreglementid != 4 && x.date.Date < fincalcul)
                                                 .Sum(x => x.montant);
                ret = ret - myreg;
            }
            catch (Exception) { throw; }
            return ret;

        }
        /// <summary>
        /// Builds the statement rows for one supplier between datedebut and datefin and returns
        /// them. It also stores them in _detreleves and sets the title and totals. The rows are an
        /// opening balance (priorite 0), one row per invoice, credit note, BL, BR and payment, a
        /// withholding row where one applies, and a closing row. They are then sorted by date and
        /// priorite and given a running balance of debit minus credit. A null supplier returns an
        /// empty list. On error a message is shown and whatever rows were built are returned.
        /// </summary>
        private ObservableCollection<detreleveclient> remplir_releve(fournisseur myfournisseur)
        {
            // datedebut is saved because the opening-balance logic below may overwrite it. It is
            // restored after the try block, including after an exception.
            var datedebutsaisie = datedebut;
            try
            {

                bool okestimate = combomode.SelectedIndex <= 1;
                bool okfactobr = combomode.SelectedIndex == 0 || combomode.SelectedIndex == 2;

                // A fresh context for each call, so the statement is read from the database and
                // not from entities already tracked by earlier queries.
                mycontext = new departmentContext();

                _detreleves = new ObservableCollection<detreleveclient>();

                // The early return skips the restore of datedebut, which is harmless because
                // nothing has changed it yet. Mytitle is set here without a notification.
                if (myfournisseur == null)
                {
                    Mytitle = "Relevé fournisseur : ";
                    return _detreleves;
                }
                else
                {

                    Mytitle = "Relevé fournisseur : " + myfournisseur.nom;

                    RaisePropertyChanged("Mytitle");
                }


                // This block chooses the statement start date and the opening balance. A stored
                // initial balance is used as-is when its date falls on or after the requested
                // start, or when there is no start date; in both cases datedebut is moved to that
                // date so earlier documents are left out. Otherwise the opening balance is
                // the stored initial balance plus all movements dated before datedebut.
                var echdepart = DateTime.Now;
                decimal soldedep = 0;
                if (myfournisseur.soldeinitial != 0)
                {
                    if (datedebut != null && myfournisseur.datesoldeinitial.Date >= datedebut)
                    {
                        echdepart = myfournisseur.datesoldeinitial;
                        soldedep = myfournisseur.soldeinitial;
                        datedebut = myfournisseur.datesoldeinitial.Date;
                    }
                    else
                    {
                        // When the initial balance is dated before datedebut, the opening balance
                        // is the stored initial balance plus the movements before datedebut.
                        // Example: soldeinitial 100 and calculsoldedepart 650 give 750.
                        if (datedebut != null)
                        {
                            echdepart = (DateTime)datedebut;
                            soldedep = myfournisseur.soldeinitial + calculsoldedepart(myfournisseur.fournisseurid, echdepart) ;
                        }
                        else
                        {
                            echdepart = myfournisseur.datesoldeinitial.Date;
                            soldedep = myfournisseur.soldeinitial;
                            datedebut = echdepart;
                        }
                    }

                }
                else
                {
                     // Without a stored initial balance, the opening balance is just the movements
                     // before datedebut. With no datedebut it stays 0, and its date is corrected
                     // later from the earliest row.
                     if (datedebut != null)
                    {
                        echdepart = (DateTime)datedebut;
                        soldedep = calculsoldedepart(myfournisseur.fournisseurid, echdepart);
                    }

                    
                }


                // These lists stay empty unless okestimate is true, so their loops and totals then
                // contribute nothing. Each date test compares the date part of the document with
                // the bounds, and both bounds are inclusive.
                var tabfact = new List<ffacture>();
                var tabavoir = new List<favoir>();

                if (okestimate)
                {
                    tabfact.AddRange(mycontext.ffactures.Where(x => x.fournisseurid == myfournisseur.fournisseurid
                                                                 && (datedebut != null ? x.ffacturedate.Date >= datedebut : true)
                                                                 && (datefin != null ? x.ffacturedate.Date <= datefin : true))
                                      .OrderBy(x => x.ffacturedate).ThenBy(x => x.ffacturenumero));
                    tabavoir.AddRange(mycontext.favoirs.Where(x => x.fournisseurid == myfournisseur.fournisseurid
                                                                && (datedebut != null ? x.favoirdate.Date >= datedebut : true)
                                                                && (datefin != null ? x.favoirdate.Date <= datefin : true))
                                      .OrderBy(x => x.favoirdate).ThenBy(x => x.favoirnumero));

                }



                // The BL and BR queries stay null unless okfactobr is true. They are deferred
                // queries, enumerated once in their loops and again by the Sum calls at the end.
                IEnumerable<fbl> tabbl = null;
                IEnumerable<fbr> tabbr = null;

                if (okfactobr)
                {
                    tabbl = mycontext.fbls.Where(x => x.fournisseurid == myfournisseur.fournisseurid && x.transfere == false
                                                   && (datedebut != null ? x.fbldate.Date >= datedebut : true)
                                                   && (datefin != null ? x.fbldate.Date <= datefin : true))
                                                                   .OrderBy(x => x.fbldate).ThenBy(x => x.fblnumero);
                    tabbr = mycontext.fbrs.Where(x => x.fournisseurid == myfournisseur.fournisseurid && x.transfere == false
                                                   && (datedebut != null ? x.fbrdate.Date >= datedebut : true)
                                                   && (datefin != null ? x.fbrdate.Date <= datefin : true))
                                          .OrderBy(x => x.fbrdate).ThenBy(x => x.fbrnumero);

                }
                // Payments are loaded in every mode, including those with status id 4. The rows
                // from GetfichesuivedetInfo must carry modereglement, because the payment loop
                // reads its libelle.
                var tabreg = freglement.GetfichesuivedetInfo(mycontext.freglements
                                                            .Where(x => x.fournisseurid == myfournisseur.fournisseurid
                                                                         && (datedebut != null ? x.date.Date >= datedebut : true)
                                                                         && (datefin != null ? x.date.Date <= datefin : true))
                                                            .OrderBy(x => x.date).ThenBy(x => x.freglementid));

                // Passed to getdofreglement, which replaces its own copy, so this variable stays
                // null.
                List<freglementdet> tabregdet = null;

                // priorite numbers the statement rows in build order: 0 for the opening balance,
                // then invoices, credit notes, BL, BR, payments with their withholdings, and
                // finally the closing row. After the sort by date it breaks ties, so documents
                // dated the same day keep this order.
                var priorite = 0;

                // remise counts product lines across all documents and serves as their priorite.
                // It is not a discount amount.
                var remise = 0;
                // totsolde stays 0. It seeds the closing row, whose real values are computed after
                // sorting.
                var totsolde = (decimal)0;
                // Rows dated after datemaxi are flagged isvisible false. Example: with datefin
                // three days before today, datemaxi is datefin; with no datefin, or a datefin
                // after today, it is today.
                DateTime datemaxi = DateTime.Now.Date;
                if (datefin != null && datemaxi > datefin) datemaxi = (DateTime)datefin;


                // detail holds the product lines of the current document and is cleared before
                // each document. detlist collects the lines of all documents.
                var detail = new ObservableCollection<detreleveclient>();
                var detlist = new List<detreleveclient>();

                // Opening-balance row. Its debit is soldedep, so the running balance starts from
                // that amount.
                _detreleves.Add(new detreleveclient()
                {
                    priorite = priorite,
                    detid = 0,
                    docid = "",
                    dateoperation = echdepart,
                    designation = "Solde de départ",
                    typelibelle = "soldedepart",
                    mode = "",
                    etat = "",
                    debit = soldedep,
                    credit = 0,
                    solde = soldedep,
                    echeance = echdepart,
                });



                // Invoice rows add to debit. etat compares netapayer rounded to three decimals
                // with 0, so a remainder of 0.0004 counts as settled. docid uses numerointerne
                // when it is set and the invoice number otherwise.
                foreach (var cc in tabfact)
                {
                    priorite++;
                    _detreleves.Add(new detreleveclient()
                    {
                        priorite = priorite,
                        detid = cc.ffactureid,
                        docid = !string.IsNullOrEmpty(cc.numerointerne) ? cc.numerointerne : cc.ffacturenumero.ToString(),
                        dateoperation = cc.ffacturedate.Date,
                        designation = "Facture",
                        mode = "Facture",
                        typelibelle = "Facture",
                        etat = Math.Round(cc.netapayer, 3) > 0 ? "Non réglée" : "Réglée",
                        debit = cc.totalttc,
                        credit = 0,
                        solde = soldedep,
                        echeance = cc.ffacturedate.Date,
                        isvisible = cc.ffacturedate.Date <= datemaxi ? true : false


                    });

                    // One detail row per product line. punet is totalttcnet / qte, or 0 when qte
                    // is 0. item.produit must be loaded because its produitlibelle is read.
                    var mydet = detffacture.GetProduitInfo(mycontext.detffactures.Where(x => x.ffactureid == cc.ffactureid));
                    detail.Clear();
                    foreach (var item in mydet)
                    {
                        remise++;

                        detail.Add(new detreleveclient()
                        {
                            priorite = remise,
                            detid = cc.ffactureid,
                            docid = !string.IsNullOrEmpty(cc.numerointerne) ? cc.numerointerne : cc.ffacturenumero.ToString(),
                            dateoperation = cc.ffacturedate.Date,
                            designation = item.produit.produitlibelle,
                            mode = "Facture",
                            typelibelle = "Facture",
                            pu = item.ttc,
                            remise = item.remise,
                            punet = item.qte != 0 ? item.totalttcnet / item.qte : 0,
                            qte = item.qte,
                            debit = item.totalttcnet,
                            typeid = 0,
                            credit = 0,
                            echeance = cc.ffacturedate.Date,
                            isvisible = cc.ffacturedate.Date <= datemaxi ? true : false
                        });
                    }


                    // ToList copies the current lines before detail is cleared for the next
                    // document.
                    detlist.AddRange(detail.ToList());

                }

                // Credit-note rows add to credit and so lower the balance. Their product lines
                // still carry the amount in debit.
                foreach (var cc in tabavoir)
                {
                    priorite++;
                    _detreleves.Add(new detreleveclient()
                    {
                        priorite = priorite,
                        detid = cc.favoirid,
                        docid = !string.IsNullOrEmpty(cc.numerointerne) ? cc.numerointerne : cc.favoirnumero.ToString(),
                        dateoperation = cc.favoirdate.Date,
                        designation = "Avoir",
                        mode = "Avoir",
                        typelibelle = "Avoir",
                        etat = Math.Round(cc.netapayer, 3) > 0 ? "Non réglé" : "Réglé",
                        debit = 0,
                        credit = cc.totalttc,
                        solde = soldedep,
                        echeance = cc.favoirdate.Date,
                        isvisible = cc.favoirdate.Date <= datemaxi ? true : false
                    });

                    var mydet = detfavoir.GetProduitInfo(mycontext.detfavoirs.Where(x => x.favoirid == cc.favoirid));
                    detail.Clear();
                    foreach (var item in mydet)
                    {
                        remise++;

                        detail.Add(new detreleveclient()
                        {
                            priorite = remise,
                            detid = cc.favoirid,
                            docid = !string.IsNullOrEmpty(cc.numerointerne) ? cc.numerointerne : cc.favoirnumero.ToString(),
                            dateoperation = cc.favoirdate.Date,
                            designation = item.produit.produitlibelle,
                            mode = "Avoir",
                            etat = "Avoir",
                            typelibelle = "Avoir",
                            pu = item.ttc,
                            remise = item.remise,
                            punet = item.qte != 0 ? item.totalttcnet / item.qte : 0,
                            qte = item.qte,
                            debit = item.totalttcnet,
                            credit = 0,
                            typeid = 0,
                            echeance = cc.favoirdate.Date,
                            isvisible = cc.favoirdate.Date <= datemaxi ? true : false
                        });
                    }


                    detlist.AddRange(detail.ToList());

                }



                // BL rows add to debit like invoices, and BR rows below add to credit. tabbr is
                // non-null whenever tabbl is, because both are set together.
                if (tabbl != null)
                {
                    foreach (var cc in tabbl)
                    {
                        priorite++;
                        _detreleves.Add(new detreleveclient()
                        {
                            priorite = priorite,
                            detid = cc.fblid,
                            docid = !string.IsNullOrEmpty(cc.numerointerne) ? cc.numerointerne : cc.fblnumero.ToString(),
                            dateoperation = cc.fbldate.Date,
                            designation = "BL",
                            mode = "BL",
                            typelibelle = "BL",
                            etat = Math.Round(cc.netapayer, 3) > 0 ? "Non réglée" : "Réglée",
                            debit = cc.totalttc,
                            credit = 0,
                            solde = soldedep,
                            echeance = cc.fbldate.Date,
                            isvisible = cc.fbldate.Date <= datemaxi ? true : false

                        });

                        var mydet1 = detfbl.GetProduitInfo(mycontext.detfbls.Where(x => x.fblid == cc.fblid));
                        detail.Clear();
                        foreach (var item in mydet1)
                        {
                            remise++;

                            detail.Add(new detreleveclient()
                            {
                                priorite = remise,
                                detid = cc.fblid,
                                docid = !string.IsNullOrEmpty(cc.numerointerne) ? cc.numerointerne : cc.fblnumero.ToString(),
                                dateoperation = cc.fbldate.Date,
                                designation = item.produit.produitlibelle,
                                mode = "BL",
                                etat = "BL",
                                typelibelle = "BL",
                                pu = item.ttc,
                                remise = item.remise,
                                punet = item.qte != 0 ? item.totalttcnet / item.qte : 0,
                                qte = item.qte,
                                debit = item.totalttcnet,
                                credit = 0,
                                echeance = cc.fbldate.Date,
                                typeid = 0,
                                isvisible = cc.fbldate.Date <= datemaxi ? true : false
                            });
                        }


                        detlist.AddRange(detail.ToList());
                    }

                    foreach (var cc in tabbr)
                    {
                        priorite++;
                        _detreleves.Add(new detreleveclient()
                        {
                            priorite = priorite,
                            detid = cc.fbrid,
                            docid = !string.IsNullOrEmpty(cc.numerointerne) ? cc.numerointerne : cc.fbrnumero.ToString(),
                            dateoperation = cc.fbrdate.Date,
                            designation = "BR",
                            mode = "BR",
                            typelibelle = "BR",
                            etat = Math.Round(cc.netapayer, 3) > 0 ? "Non réglée" : "Réglée",
                            credit = cc.totalttc,
                            debit = 0,
                            solde = soldedep,
                            echeance = cc.fbrdate.Date,
                            isvisible = cc.fbrdate.Date <= datemaxi ? true : false
                        });

                        var mydet1 = detfbr.GetProduitInfo(mycontext.detfbrs.Where(x => x.fbrid == cc.fbrid));
                        detail.Clear();
                        foreach (var item in mydet1)
                        {
                            remise++;

                            detail.Add(new detreleveclient()
                            {
                                priorite = remise,
                                detid = cc.fbrid,
                                docid = !string.IsNullOrEmpty(cc.numerointerne) ? cc.numerointerne : cc.fbrnumero.ToString(),
                                dateoperation = cc.fbrdate.Date,
                                designation = item.produit.produitlibelle,
                                mode = "BR",
                                etat = "BR",
                                typelibelle = "BR",
                                pu = item.ttc,
                                remise = item.remise,
                                punet = item.qte != 0 ? item.totalttcnet / item.qte : 0,
                                qte = item.qte,
                                credit = item.totalttcnet,
                                debit = 0,
                                echeance = cc.fbrdate.Date,
                                typeid = 0,
                                isvisible = cc.fbrdate.Date <= datemaxi ? true : false
                            });
                        }


                        detlist.AddRange(detail.ToList());

                    }
                }








                // One row per payment, followed by a withholding row when montantrs is positive.
                foreach (var cc in tabreg)
                {

                    // The settled-documents text is prefixed with a line break so it appears under
                    // the payment label in designation.
                    var myreg = getdofreglement(cc, tabregdet);
                    if (myreg != null && myreg != "")
                        myreg = " \r\n" + myreg;
                    priorite++;
                    // For etat, status id 4 gives "Impayé"; any other status gives "Echu" when
                    // echeance is after today and "Payé" when it is today or earlier. credit is
                    // montantnet when positive, else montant. For status 4, debit equals
                    // montantnet, so montantnet 500 gives debit 500 and credit 500 and leaves the
                    // balance unchanged.
                    _detreleves.Add(new detreleveclient()
                    {
                        priorite = priorite,
                        detid = cc.freglementid,
                        docid = cc.freglementid.ToString(),

                        dateoperation = cc.date.Date,
                        designation = "Reglement " + cc.modereglement.libelle + " " + cc.numero + myreg,
                        mode = cc.modereglement.libelle,
                        typelibelle = "Reglement",
                        etat = cc.statusreglementid != 4 ? cc.echeance.Date > DateTime.Now.Date ? "Echu" : "Payé" : "Impayé",
                        debit = (cc.statusreglementid == 4 ? cc.montantnet : 0),
                        credit = cc.montantnet > 0 ? cc.montantnet : cc.montant,
                        solde = soldedep,
                        echeance = cc.echeance.Date,
                        isvisible = cc.date.Date <= datemaxi ? true : false


                    });
                    // remise moves forward here although no product lines follow, so it keeps
                    // counting upward.
                    remise++;
                    remise++;



                    // Withholding row credited with montantrs. For status id 4 the same amount is
                    // also debited, which cancels it.
                    if (cc.montantrs > 0)
                    {
                        priorite++;
                        _detreleves.Add(new detreleveclient()
                        {
                            priorite = priorite,
                            detid = cc.freglementid,
                            docid = "",
                            dateoperation = cc.date.Date,
                            designation = "Retenue à la source N° " + cc.freglementid,
                            mode = "RS",
                            typelibelle = "RS",
                            etat = "Retenue",
                            debit = (cc.statusreglementid == 4 ? cc.montantrs : 0),
                            credit = cc.montantrs,
                            solde = soldedep,
                            echeance = cc.date.Date,
                            isvisible = cc.date.Date <= datemaxi ? true : false


                        });
                        remise++;
                    }

                }



                // datedebut is still null only when there was neither an initial balance nor a
                // start date. The opening row then carries DateTime.Now and is moved to the
                // earliest date among the rows so it sorts first.
                var firt = _detreleves.OrderBy(x => x.dateoperation).FirstOrDefault();
                // Only the opening row has priorite 0, so this finds it. Resetting debit to
                // soldedep leaves the value it was built with.
                var tmf = _detreleves.Where(x => x.priorite == 0).FirstOrDefault();
                if (tmf != null)
                {
                    tmf.debit = soldedep;
                    if (datedebut == null)
                    {
                        tmf.dateoperation = firt.dateoperation;
                        tmf.echeance = firt.dateoperation;

                    }

                }



                // ajoute le solde final
                priorite++;
                // Closing row dated datemaxi. Its solde becomes the running balance at its place
                // in the sorted list, and the loop below then replaces its debit and credit with
                // the sums over all other rows.
                _detreleves.Add(new detreleveclient()
                {
                    priorite = priorite,
                    detid = 0,
                    docid = "",
                    dateoperation = datemaxi,
                    designation = "Solde Final",
                    mode = "",
                    etat = "",
                    typelibelle = "soldefinal",
                    debit = totsolde,
                    credit = 0,
                    solde = totsolde,
                    echeance = datemaxi,

                });
                remise++;
                // tri par dateoperation et priorite par ligne

                _detreleves = new ObservableCollection<detreleveclient>(_detreleves.OrderBy(x => x.dateoperation.Date).ThenBy(x => x.priorite));




                // Running balance in sorted order: each row adds its debit and subtracts its
                // credit. Example: an opening balance of 100, an invoice of 1000 and a payment of
                // 400 give 100, 1100 and 700. The closing row enters with debit and credit 0, so
                // its solde equals the balance of the rows sorted before it.
                var somsolde = (decimal)0;

                foreach (var cc in _detreleves)
                {
                    somsolde = somsolde + cc.debit - cc.credit;

                    cc.solde = somsolde;

                    // The totals are written after solde is set, so they do not feed the running
                    // balance. Both sums include the opening row: in the example above, debit is
                    // 1100 and credit is 400.
                    if (cc.typelibelle == "soldefinal")
                    {
                        cc.debit = _detreleves.Where(x => x.typelibelle != "soldefinal").Sum(x => x.debit);
                        cc.credit = _detreleves.Where(x => x.typelibelle != "soldefinal").Sum(x => x.credit);
                    }




                }





                // A single notification once the running balance is complete.
                RaisePropertyChanged("Detreleves");

                // These totals come from the loaded document lists, so they follow the same date
                // range and mode filters. The payment total sums montant over all loaded payments,
                // including those with status id 4.
                Mytotalfacture = tabfact.Sum(x => x.totalttc);
                if (tabbl != null)
                    Mytotalbl = tabbl.Sum(x => x.totalttc);
                else Mytotalbl = 0;
                Mytotalreglement = tabreg.Sum(x => x.montant);

                Mytotalavoir = tabavoir.Sum(x => x.totalttc);
                Mysoldefinal = somsolde;
                // Requires Selectedfournisseur to be set; otherwise the exception reaches the
                // catch and its message is shown. MyPrint checks the selection before calling this
                // method.
                Myecheance = Selectedfournisseur.echeance;

                RaisePropertyChanged("Mytotalfacture");
                RaisePropertyChanged("Mytotalbl");
                RaisePropertyChanged("Mytotalreglement");
                RaisePropertyChanged("Mysoldefinal");
                RaisePropertyChanged("Myecheance");


            }
            catch (Exception ex) { DXMessageBox.Show(ex.Message); }
            // Restores the user's start date so a moved date does not carry over to the next call.
            datedebut = datedebutsaisie;
            return _detreleves;

        }


        /// <summary>
        /// Prints the statement of the selected supplier. obj carries an index that Convert.ToInt32
        /// reads from a string or a number; null means 0. Any exception, including one from a
        /// non-numeric obj, is swallowed.
        /// </summary>
        [Command]
        public void MyPrint(object obj)
        {
            try
            {


                int indice = 0;
                if (obj != null)
                    indice = Convert.ToInt32(obj);

                // Indices 0 to 3 need a selected supplier. Higher indices pass this test, but the
                // printing branch below still needs one.
                if (indice <= 3 && Selectedfournisseur == null)
                    return;

                string titre = "";
                // Builds the period caption. A missing bound is shown as a dashed placeholder, and
                // with neither bound the caption stays "". Example: with only datefin set, the
                // caption is " DU : ------------------- AU : " followed by its short date.
                if (datedebut != null || datefin != null)
                {
                    if (datedebut != null)
                        titre = titre + " DU : " + ((DateTime)datedebut).ToShortDateString();
                    else titre = titre + " DU : -------------------";
                    if (datefin != null)
                        titre = titre + " AU : " + ((DateTime)datefin).ToShortDateString();
                    else titre = titre + " AU : -------------------";

                }


                // Index 2 skips the printing branch.
                if (indice != 2 && Selectedfournisseur != null)
                {

                    // A supplier record read again by id is passed to the printer together with
                    // the rows.
                    var tmp = new ObservableCollection<fournisseur>(fournisseur.GetfournisseurInfo(mycontext.fournisseurs.Where(x => x.fournisseurid == Selectedfournisseur.fournisseurid)));

                    // The statement is rebuilt just before printing so it matches the current
                    // dates and mode. Its result is read back through Detreleves.
                    this.remplir_releve(Selectedfournisseur);

                    // The closing row is left out of the printed rows, and the final balance is
                    // passed as a separate argument.
                    mycalcul.Printrelevefrs(new ObservableCollection<detreleveclient>(Detreleves.Where(x => x.typelibelle != "soldefinal")), tmp, titre, Mysoldefinal);
                }






            }
            catch (Exception) { }
        }

        /// <summary>
        /// Enter moves focus to the next element and is marked handled, so it goes no further.
        /// Ctrl+P prints with index 0.
        /// </summary>
        private void Window_KeyDown(object sender, KeyEventArgs e)
        {

            try
            {
                if (e.Key == Key.Enter)
                {
                    TraversalRequest request = new TraversalRequest(FocusNavigationDirection.Next);
                    if (Keyboard.FocusedElement is UIElement keyboardFocus)
                        keyboardFocus.MoveFocus(request);
                    e.Handled = true;
                }
                else if ((Keyboard.Modifiers & ModifierKeys.Control) == ModifierKeys.Control && Keyboard.IsKeyDown(Key.P))
                {
                    // null becomes index 0, which requires a selected supplier.
                    MyPrint(null);

                }

            }
            catch (Exception) { }



        }

        /// <summary>
        /// Opens the statement window for the current row without the checks that Regler makes.
        /// When there is no current row, the window receives null.
        /// </summary>
        private void buttonnew_Click(object sender, RoutedEventArgs e)
        {
            try
            {


                relevefournisseurwindowView cc = new relevefournisseurwindowView(this.gridControl0.CurrentItem as fournisseur);

                cc.ShowDialog();



            }
            catch (Exception) { }
        }

        private void txtcode_KeyDown(object sender, KeyEventArgs e)
        {

        }


        /// <summary>
        /// Prints with index 0.
        /// </summary>
        private void btprint_Click(object sender, RoutedEventArgs e)
        {
            try
            {


                MyPrint(null);



            }
            catch (Exception) { }
        }

        /// <summary>
        /// Index 4 passes the first check without a selection, but printing still needs
        /// Selectedfournisseur.
        /// </summary>
        private void btprint1_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                MyPrint("4");
            }
            catch (Exception) { }
        }

        /// <summary>
        /// With index 2 the selection check applies, and the printing branch is skipped.
        /// </summary>
        private void btprint2_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                MyPrint("2");
            }
            catch (Exception) { }
        }

        private void btprint3_Click(object sender, RoutedEventArgs e)
        {
        }

        /// <summary>
        /// Each Affectcolumns call resets this to an empty collection. The grid columns themselves
        /// are added straight to gridControl0.Columns.
        /// </summary>
        public virtual ObservableCollection<Column> Columns { get; set; }
        /// <summary>
        /// Applies a stored view definition to gridControl0: search panel, filter row, summary
        /// visibility, columns in ordree order with editors chosen by coltype, summary items and
        /// sorting. Columns and summary items are appended, so the grid must have none yet;
        /// remplirclt ensures this for the columns. Exceptions are swallowed, possibly after only
        /// part of the layout has been applied.
        /// </summary>
        public void Affectcolumns(GridControl griddata, int viewid, string classename)
        {
            try
            {
                // Nothing below runs when this returns null.
                var myview = mydbinit.GetMasterview(classename, viewid, mycontext);

                if (myview != null)
                {
                    gridControl0.View.ShowSearchPanelMode = myview.allowfiltermulticolumn ? DevExpress.Xpf.Grid.ShowSearchPanelMode.Always : DevExpress.Xpf.Grid.ShowSearchPanelMode.Never;
                    // filtermulticolumnposition maps 0 to Center, 1 to Stretch, 2 to Right, and
                    // any other value to Left.
                    gridControl0.View.SearchPanelHorizontalAlignment = myview.filtermulticolumnposition == 0 ? HorizontalAlignment.Center : myview.filtermulticolumnposition == 1 ? HorizontalAlignment.Stretch : myview.filtermulticolumnposition == 2 ? HorizontalAlignment.Right : HorizontalAlignment.Left;
                    (gridControl0.View as TableView).ShowAutoFilterRow = myview.hidefilterrow ? false : true;
                    ((DataViewBase)(gridControl0.View as TableView)).ShowTotalSummary = myview.showsummary;

                    // Only visible detail rows become columns, in ascending ordree. FieldName
                    // comes from libelle and must name a fournisseur property for the cells to
                    // show data.
                    var mydetviews = mycontext.masterviewdets.AsNoTracking().Where(x => x.masterviewid == viewid && x.visible == true).OrderBy(x => x.ordree).ToList();
                    Columns = new ObservableCollection<Column>();
                    foreach (var cc in mydetviews)
                    {
                        // Int64 columns filter by equality on the displayed text.
                        if (cc.coltype == "System.Int64")
                        {
                            gridControl0.Columns.Add(new GridColumn()
                            {
                                FieldName = cc.libelle,
                                Header = cc.caption,
                                AutoFilterCriteria = DevExpress.Data.Filtering.Helpers.ClauseType.Equals,
                                ColumnFilterMode = ColumnFilterMode.DisplayText,
                                MinWidth = cc.minlargeur,
                                ShowCriteriaInAutoFilterRow = true,
                                AllowConditionalFormattingMenu = true,
                                // the edit setting of the Editor column

                                EditSettings = new DevExpress.Xpf.Editors.Settings.TextEditSettings()
                                {
                                    // the alignment of any cell text inside the column
                                    HorizontalContentAlignment = DevExpress.Xpf.Editors.Settings.EditSettingsHorizontalAlignment.Default,
                                }

                            });
                        }
                        else if (cc.coltype == "System.Decimal")
                        {
                            // Decimal columns filter by value and show three decimals unless
                            // displayformat is set.
                            gridControl0.Columns.Add(new GridColumn()
                            {
                                FieldName = cc.libelle,
                                Header = cc.caption,
                                AutoFilterCriteria = DevExpress.Data.Filtering.Helpers.ClauseType.Equals,
                                ColumnFilterMode = ColumnFilterMode.Value,
                                MinWidth = cc.minlargeur,
                                ShowCriteriaInAutoFilterRow = true,
                                AllowConditionalFormattingMenu = true,
                                // the edit setting of the Editor column

                                EditSettings = new DevExpress.Xpf.Editors.Settings.SpinEditSettings()
                                {
                                    DisplayFormat = (!string.IsNullOrEmpty(cc.displayformat)) ? cc.displayformat : "{0:### ### ##0.000}"

                                }

                            });
                        }
                        else if (cc.coltype == "System.Boolean")
                        {

                            // Boolean columns use a two-state check box, and a null value shows as
                            // unchecked.
                            gridControl0.Columns.Add(new GridColumn()
                            {
                                FieldName = cc.libelle,
                                Header = cc.caption,
                                AutoFilterCriteria = DevExpress.Data.Filtering.Helpers.ClauseType.Equals,
                                MinWidth = cc.minlargeur,
                                ShowCriteriaInAutoFilterRow = true,
                                AllowConditionalFormattingMenu = true,
                                // the edit setting of the Editor column

                                EditSettings = new DevExpress.Xpf.Editors.Settings.CheckEditSettings()
                                {
                                    IsThreeState = false,
                                    NullValue = (bool?)false
                                }
                            });

                        }
                        else if (cc.coltype == "System.DateTime")
                        {

                            // DateTime columns show day/month/year unless displayformat is set.
                            gridControl0.Columns.Add(new GridColumn()
                            {
                                FieldName = cc.libelle,
                                Header = cc.caption,
                                ColumnFilterMode = ColumnFilterMode.DisplayText,
                                MinWidth = cc.minlargeur,
                                ShowCriteriaInAutoFilterRow = true,
                                AllowConditionalFormattingMenu = true,
                                // the edit setting of the Editor column

                                EditSettings = new DevExpress.Xpf.Editors.Settings.DateEditSettings
                                {
                                    DisplayFormat = (!string.IsNullOrEmpty(cc.displayformat)) ? cc.displayformat : "dd/MM/yyyy"
                                },
                            });

                        }
                        else
                        {
                            // Any other type is treated as text with a begins-with filter. The
                            // editor's MaxWidth is the larger of maxlargeur and minlargeur, so a
                            // maxlargeur of 0 falls back to minlargeur.
                            gridControl0.Columns.Add(new GridColumn()

                            {

                                FieldName = cc.libelle,
                                Header = cc.caption,
                                AutoFilterCriteria = DevExpress.Data.Filtering.Helpers.ClauseType.BeginsWith,
                                ColumnFilterMode = ColumnFilterMode.DisplayText,
                                MinWidth = cc.minlargeur,
                                ShowCriteriaInAutoFilterRow = true,
                                AllowConditionalFormattingMenu = true,
                                // the edit setting of the Editor column

                                EditSettings = new DevExpress.Xpf.Editors.Settings.TextEditSettings()
                                {
                                    // the alignment of any cell text inside the column
                                    MaxWidth = cc.maxlargeur > cc.minlargeur ? cc.maxlargeur : cc.minlargeur,
                                    HorizontalContentAlignment = DevExpress.Xpf.Editors.Settings.EditSettingsHorizontalAlignment.Default
                                }


                            });

                        }
                    }

                    gridControl0.RefreshData();


                    // The first non-total column gets a row count, and every istotal column gets a
                    // sum formatted with displayformat or the three-decimal default.
                    if (myview.showsummary)
                    {
                        var mypkview = mydetviews.Where(x => !x.istotal).FirstOrDefault();
                        if (mypkview != null)
                        {
                            gridControl0.TotalSummary.Add(new GridSummaryItem()
                            {
                                SummaryType = DevExpress.Data.SummaryItemType.Count,
                                FieldName = mypkview.libelle,
                                DisplayFormat = "{0}"
                            });
                        }
                        foreach (var cc in mydetviews.Where(x => x.istotal))
                        {
                            gridControl0.TotalSummary.Add(new GridSummaryItem()
                            {
                                SummaryType = DevExpress.Data.SummaryItemType.Sum,
                                FieldName = cc.libelle,
                                DisplayFormat = (!string.IsNullOrEmpty(cc.displayformat)) ? cc.displayformat : "{0:### ### ##0.000}"



                            });

                        }


                    }

                    // The stored sort definitions replace any current sorting, in ordree order. A
                    // tritype of "Ascending" sorts ascending, and any other value sorts
                    // descending.
                    if (myview.allowSorting)
                    {
                        var mytrie = myview.masterviewtrie;
                        if (mytrie != null)
                        {
                            gridControl0.ClearSorting();
                            foreach (var cc1 in mytrie.OrderBy(x => x.ordree))
                            {
                                var gridSort = new DevExpress.Xpf.Grid.GridSortInfo(cc1.libelle, cc1.tritype == "Ascending" ? ListSortDirection.Ascending : ListSortDirection.Descending);
                                gridControl0.SortInfo.Add(gridSort);
                            }
                        }

                    }
                    // Pins the first column to the left edge so it stays visible during horizontal
                    // scrolling.
                    if (gridControl0.Columns.Count > 0)
                        gridControl0.Columns[0].Fixed = FixedStyle.Left;



                }
            }
            catch (Exception) { }



        }


        /// <summary>
        /// Opens the view editor for this screen in a new tab, with this control set as the parent
        /// view model.
        /// </summary>
        private void btconfig_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                var viewname = "EditMasterrelevefournisseurmultipleView";
                var editValue = detailMasterViewModel.Create(null, "relevefournisseurmultipleView", viewname);
                editValue.ParentViewModel = this;

                DevAVDbViewModel.DefaultMenu.Showdetail(new TabItem(new EditMasterView(null) { DataContext = editValue }, "MasterViewrelevefournisseur", viewname, null));

            }
            catch (Exception) { }
        }

        private void gridControl0_Loaded(object sender, RoutedEventArgs e)
        {

        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
        }

        /// <summary>
        /// Removes the entry registered under this screen's name from the default menu.
        /// </summary>
        private void btclose_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                DevAVDbViewModel.DefaultMenu.RemoveByid("relevefournisseurmultipleView");

            }
            catch (Exception) { }
        }

        /// <summary>
        /// Reloads the list and selects the previously selected supplier again. The match is made
        /// by fournisseurid because remplirclt creates new objects, so the old reference is no
        /// longer in the list. If that supplier no longer appears, for example after being blocked,
        /// the selection is left as the grid sets it.
        /// </summary>
        private void reselectrow()
        {
            try
            {
                var ancienneselection = gridControl0.SelectedItem;
                remplirclt();
                if (ancienneselection != null)
                {
                    var myselect = Listefournisseurs.Where(x => x.fournisseurid == (ancienneselection as fournisseur).fournisseurid).FirstOrDefault();
                    if (myselect != null)
                    {
                        this.gridControl0.SelectedItem = myselect;
                        this.gridControl0.CurrentItem = myselect;
                        Selectedfournisseur = myselect;

                        RaisePropertyChanged("Selectedfournisseur");
                    }

                }
            }
            catch (Exception) { }
        }

        private void Releve_Closed(object sender, EventArgs e)
        {
            try
            {
                reselectrow();
            }
            catch (Exception) { }
        }

        /// <summary>
        /// Opens the statement window for the current row with an untracked copy read again by id,
        /// and reloads the list when the window closes so changes made meanwhile appear in the
        /// grid.
        /// </summary>
        private void showreleve()
        {
            try
            {

                var fournisseurcourant = gridControl0.CurrentItem as fournisseur;
                if (fournisseurcourant == null)
                    return;
                relevefournisseurwindowView mdlg = new relevefournisseurwindowView(mycontext.fournisseurs.AsNoTracking().Where(x => x.fournisseurid == fournisseurcourant.fournisseurid).FirstOrDefault());
                // The handler must be attached before ShowDialog, because ShowDialog blocks until
                // the window closes.
                mdlg.Closed += Releve_Closed;

                mdlg.ShowDialog();

            }
            catch (Exception) { }
        }
        /// <summary>
        /// Double-clicking anywhere on the grid opens the statement of the current row.
        /// </summary>
        private void gridControl0_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            try
            {
                showreleve();

            }
            catch (Exception) { }
        }
    }
    }
