/*
 * Builds a supplier account statement for a WPF screen. Picking a supplier loads its invoices,
 * credit notes, payments and, optionally, its delivery and return notes from the database, and
 * turns them into three bound collections. Selectedfournisseur's setter drives this: it calls
 * Afficher, which calls remplir_releve to rebuild three collections. Detreleves holds one row per
 * document with a running balance, Detreleve2s one row per product line or payment, and Journalclt
 * one entry per document plus a total. datedebut and datefin bound and label the rows, and
 * Affichbl, read from a configuration parameter, decides whether delivery and return notes count.
 * Commands open documents in tabs, print the statement or the journal, and reload a supplier given
 * a payment.
 */
using DevExpress.Mvvm;
using DevExpress.Mvvm.DataAnnotations;
using DevExpress.Mvvm.ViewModel;
using Galvalia.Model;
using Galvalia.Views;
using Microsoft.EntityFrameworkCore;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Controls;
using Syncfusion.UI.Xaml.Grid;

namespace Galvalia.ViewModels
{

    public class relevefournisseurViewModel : DevExpress.Mvvm.ViewModelBase
    {
        /// <summary>
        /// Looked up through GetService on every read rather than cached, so it returns whichever
        /// IDocumentManagerService is available at that moment.
        /// </summary>
        protected IDocumentManagerService DocumentManagerService
        {
            get { return this.GetService<IDocumentManagerService>(); }
        }

        /// <summary>
        /// Backing field for mycontext. It is null until the first read and is replaced by a new
        /// context each time remplir_releve runs.
        /// </summary>
        departmentContext _context;

        protected departmentContext mycontext
        {
            get
            {
                // Creates the context lazily, so LookUpfournisseurs and the edit commands can
                // query before any statement has been built.
                return _context ??= new departmentContext();
            }

            set
            {
                _context = value;
                RaisePropertyChanged("mycontext");
            }
        }

        /// <summary>
        /// Only sets up Affichbl. The statement itself is built later, when a supplier is selected.
        /// </summary>
        public relevefournisseurViewModel()
        {

            try
            {
                // A modereleve value of 1 or more turns Affichbl on. When no such row exists,
                // FirstOrDefault yields null, the lifted comparison null >= 1 is false, and
                // Affichbl becomes false. If the read itself throws, the exception is discarded
                // and Affichbl keeps its initial true.
                Affichbl = mydbinit.mydefaultconfigs.Where(x => x.paramstringname == "modereleve")
                          .FirstOrDefault()?.paramintvalue >= 1;
                RaisePropertyChanged("Affichbl");
            }
            catch (Exception)
            {

            }
        }

        /// <summary>
        /// Set by Refreshfournisseur to the id of the supplier that was selected before the reload.
        /// </summary>
        public virtual long Myfournisseurid { get; set; }
        /// <summary>
        /// Starts true, so delivery and return notes are included unless the constructor's
        /// configuration read sets it otherwise.
        /// </summary>
        private bool affichbl = true;

        public bool Affichbl
        {
            get => affichbl;
            set
            {
                // Change notification is raised only when the value actually changes.
                if (affichbl == value)
                    return;
                affichbl = value;
                RaisePropertyChanged("Affichbl");
            }
        }

        /// <summary>
        /// Optional bounds of the statement. Only datedebut filters the queries, while datefin caps
        /// vdatefin in remplir_releve and appears in the printed header.
        /// </summary>
        public virtual DateTime? datedebut { get; set; }
        public virtual DateTime? datefin { get; set; }
        public virtual string Mytitle { get; set; }
        public virtual decimal Mysoldedepart { get; set; }
        /// <summary>
        /// Receives the running balance reached at the Solde Final row of the statement.
        /// </summary>
        public virtual decimal Mysoldefinal { get; set; }

        /// <summary>
        /// Totals shown with the statement. Each is summed in remplir_releve over the loaded
        /// documents dated up to vdatefin.
        /// </summary>
        public virtual decimal Mytotalfacture { get; set; }
        public virtual decimal Mytotalbl { get; set; }
        public virtual decimal Mytotalreglement { get; set; }
        public virtual decimal Mytotalavoir { get; set; }

        /// <summary>
        /// Starts true, and change notification is raised only when the value actually changes.
        /// </summary>
        private bool affichaffectation = true;

        public bool Affichaffectation
        {
            get => affichaffectation;
            set
            {
                if (affichaffectation == value)
                    return;
                affichaffectation = value;
                RaisePropertyChanged("Affichaffectation");
            }
        }

        fournisseur selectedfournisseur;

        /// <summary>
        /// Selecting a supplier drives the screen. The old statement is cleared at once, the
        /// supplier's stored balance and due amount are copied into Mysolde and Myecheance, and
        /// Afficher rebuilds all three collections. Assigning the same reference again returns
        /// early without rebuilding, which is why Refreshfournisseur sets the selection to null
        /// before reassigning it.
        /// </summary>
        public fournisseur Selectedfournisseur
        {
            get => selectedfournisseur;
            set
            {
                if (selectedfournisseur == value) return;
                selectedfournisseur = value;

                // Cleared first, so deselecting leaves an empty statement rather than the previous
                // supplier's rows.
                _detreleves.Clear();
                RaisePropertyChanged("Detreleves");

                if (selectedfournisseur != null)
                {
                    Mysolde = selectedfournisseur.solde;
                    Myecheance = selectedfournisseur.echeance;
                    // Afficher reads Selectedfournisseur, so the field must already hold the new
                    // supplier, as the assignment above ensures.
                    Afficher(null);
                }
                else
                {
                    // With no supplier the figures fall back to zero. Myecheance is announced only
                    // here because in the other branch remplir_releve raises it after recomputing
                    // it.
                    Mysolde = 0;
                    Myecheance = 0;
                    RaisePropertyChanged("Myecheance");
                }

                RaisePropertyChanged("Mysolde");
                RaisePropertyChanged("Selectedfournisseur");
            }
        }

        /// <summary>
        /// Opens a tab for a new payment by the selected supplier and returns at once when none is
        /// selected. Because the tab name carries the supplier id, each supplier gets its own tab
        /// name, and this view model becomes the parent of the payment view model. Exceptions are
        /// shown in a message box.
        /// </summary>
        [Command]
        public void Regler()
        {
            try
            {
                if (Selectedfournisseur == null)
                {
                    return;
                }

                var frmName = "freglementViewNew" + Selectedfournisseur.fournisseurid.ToString();

                var initinfo = new ViewModelInitInfo {
                    UnitOfWorkPolicy = UnitOfWorkPolicy.Reuse,
                    UnitOfWorkFactory = null,
                    IsSharedTreeRoot = false,
                };
                // The two trailing arguments are 0 and the supplier id. Edit passes 0 and 0 when
                // it opens an existing payment.
                var mydoc = freglementViewModel.Create(null, initinfo, frmName, 0, Selectedfournisseur.fournisseurid);
                mydoc.ParentViewModel = this;
                DevAVDbViewModel.DefaultMenu.Adddetail(
                    new TabItem(new freglementView(null) { DataContext = mydoc }, "Nouveau "
                           + "Reglement " + "Fournisseur", frmName, null));
            }
            catch (Exception exception)
            {
                DXMessageBox.Show(exception.Message);
            }
        }

        /// <summary>
        /// Prints either the journal, when the command parameter is 2, or the statement, for any
        /// other value or none. A date-range header is built first: a missing bound shows as a run
        /// of dashes, and with neither bound the header stays empty. Exceptions are discarded, so a
        /// failed print shows nothing.
        /// </summary>
        [Command]
        public void MyPrint(Object obj)
        {
            try
            {
                int mymode = 0;
                if (Selectedfournisseur == null)
                {
                    return;
                }

                string dateentete = "";

                // For example, with only datedebut set, dateentete becomes " DU : " plus the short
                // start date, then " AU : " plus the dashes.
                if (datedebut.HasValue || datefin.HasValue)
                {
                    if (datedebut.HasValue)
                    {
                        dateentete = dateentete + " DU : " + datedebut.Value.ToShortDateString();
                    }
                    else
                    {
                        dateentete = dateentete + " DU : " + "-------------------";
                    }

                    if (datefin.HasValue)
                    {
                        dateentete = dateentete + " AU : " + datefin.Value.ToShortDateString();
                    }
                    else
                    {
                        dateentete = dateentete + " AU : " + "-------------------";
                    }
                }

                if (obj != null)
                {
                    // Convert.ToInt32 accepts a boxed int or a numeric string such as the text 2.
                    // A non-numeric value throws, and the catch below ends the print.
                    mymode = Convert.ToInt32(obj);
                }

                // Mode 2 prints the product and payment lines held in Detreleve2s with the
                // Journalclt report, instead of the statement.
                if (mymode == 2)
                {
                    MyMasterObjectSource x = new MyMasterObjectSource();

                    x.detreleveclients = Detreleve2s;

                    x.paramstring = "Journal Fournisseur : " + Selectedfournisseur.nom;

                    // The second header line adds the supplier's mf value only when it is
                    // non-empty.
                    if (!string.IsNullOrEmpty(Selectedfournisseur.mf))
                    {
                        x.paramstring2 = "Fournisseur : " + Selectedfournisseur.nom + "           " +
                                           "MF :" + Selectedfournisseur.mf;
                    }
                    else
                    {
                        x.paramstring2 = "Fournisseur : " + Selectedfournisseur.nom;
                    }

                    // The printed title is this journal label followed by the date range from
                    // dateentete, while paramstring2 carries the supplier name.
                    x.paramstring = "Journal Fournisseur  " + dateentete;

                    // The printed debit and credit totals are summed over all rows. Payment rows
                    // are typeid 1 and carry debits only under status 4.
                    x.paramdecimal = Detreleve2s.Sum(x => x.debit);
                    x.paramdecimal2 = Detreleve2s.Sum(x => x.credit);
                    // paramdecimal3 is debits minus credits. For example, debits of 1,000 and
                    // credits of 300 print 700.
                    x.paramdecimal3 = x.paramdecimal - x.paramdecimal2;

                    mycalcul.ShowReport(x, "Journalclt");
                    return;
                }

                // Wraps the selected supplier, found by id in LookUpfournisseurs and passed
                // through GetfournisseurInfo, in a collection for the statement report. If the
                // supplier is not in the list, the collection is empty.
                var myclt = new ObservableCollection<fournisseur>(fournisseur.GetfournisseurInfo(LookUpfournisseurs.AsQueryable()).Where(x => x.fournisseurid == Selectedfournisseur.fournisseurid));
                // The statement report receives the document-level rows from Detreleves and the
                // header text, and its last argument is 0.
                mycalcul.Printrelevefrs(Detreleves, myclt, dateentete, 0);
            }
            catch (Exception)
            {
            }
        }
        void CustomMethod(string Data)
        {
            try
            {
                if (Data == null)
                {
                    return;
                }

                var myparam = Data;

                if (myparam == "MyTitle")
                {
                }
            }

            catch (Exception)
            {
            }
        }
        /// <summary>
        /// Rebuilds the statement for one supplier and returns Detreleves. It loads documents and
        /// payments dated from datedebut onward and appends, for each one, a statement row, its
        /// product or payment lines and a journal entry. It then sorts each collection by date and
        /// insertion order and computes running balances. The vpriorite, vpriorite2 and vpriorite3
        /// counters record insertion order for statement rows, lines and journal entries, and break
        /// ties between rows of the same date. Any exception is shown in a message box, and the
        /// rows built so far are returned.
        /// </summary>
        private ObservableCollection<detreleveclient> remplir_releve(fournisseur myfournisseur)
        {
            try
            {
                // A new context for each rebuild makes the queries read current data instead of
                // entities that the previous context already tracks.
                mycontext = new departmentContext();
                // All three collections are emptied before the null check, so a null supplier
                // yields an empty statement and journal.
                _detreleves.Clear();
                _detreleve2s.Clear();
                _journalclt.Clear();



                // Returns the emptied statement without running any query.
                if (myfournisseur == null)
                {
                    this.Mytitle = "Relevé fournisseur : " + "";
                    return _detreleves;
                }

                this.Mytitle = "Relevé fournisseur : " + myfournisseur.nom;
                RaisePropertyChanged("Mytitle");

                List<ffacture> myfactures = new List<ffacture>();
                List<favoir> myavoirs = new List<favoir>();
                IEnumerable<fbl> mybls = null;
                IEnumerable<fbr> mybrs = null;

                // Each query filters on the supplier and, when datedebut is set, on documents
                // dated that day or later. There is no upper bound. Ordering by date then number
                // fixes the order of same-day documents, and that order becomes their vpriorite
                // order.
                myfactures =
                   this.mycontext.ffactures
                       .Where(x => x.fournisseurid == myfournisseur.fournisseurid && (this.datedebut != null ? x.ffacturedate.Date >= this.datedebut : true))
                       .OrderBy(x => x.ffacturedate).ThenBy(x => x.ffacturenumero).ToList();
                myavoirs =
                   this.mycontext.favoirs
                       .Where(x => x.fournisseurid == myfournisseur.fournisseurid && (this.datedebut != null ? x.favoirdate.Date >= this.datedebut : true))
                       .OrderBy(x => x.favoirdate).ThenBy(x => x.favoirnumero).ToList();

                // Delivery and return notes join only when Affichbl is true, and only those with
                // transfere false. Otherwise mybls and mybrs stay null, and the loops and
                // Mytotalbl below skip them.
                if (this.Affichbl)
                {
                    // These two stay deferred queries. Each runs when iterated below, and mybls
                    // runs again when Mytotalbl is summed.
                    mybls =
                   this.mycontext.fbls
                       .Where(x => x.fournisseurid == myfournisseur.fournisseurid && x.transfere ==false  && (this.datedebut != null ? x.fbldate.Date >= this.datedebut : true))
                       .OrderBy(x => x.fbldate).ThenBy(x => x.fblnumero);
                    mybrs =
                   this.mycontext.fbrs
                       .Where(x => x.fournisseurid == myfournisseur.fournisseurid && x.transfere == false && (this.datedebut != null ? x.fbrdate.Date >= this.datedebut : true))
                       .OrderBy(x => x.fbrdate).ThenBy(x => x.fbrnumero);
                }


                // Payments are ordered by date then id and passed through GetfichesuivedetInfo.
                // ToList runs the query once, so the loop and the Mytotalreglement sum share the
                // same list.
                var myreglements = freglement.GetfichesuivedetInfo(this.mycontext.freglements
                       .Where(x => x.fournisseurid == myfournisseur.fournisseurid && (this.datedebut != null ? x.date.Date >= this.datedebut : true))
                       .OrderBy(x => x.date).ThenBy(x => x.freglementid)).ToList();
                var _myreglementdets = new List<freglementdet>();

                // All three counters start at 0. The starting-balance row keeps priority 0, so
                // every later statement row gets 1 or more.
                int vpriorite = 0;
                int vpriorite2 = 0;
                int vpriorite3 = 0;

                // SoldeDepart holds the supplier's initial balance when it applies. SoldeDepart2
                // stays 0 and is the amount put on the Solde Final row.
                decimal SoldeDepart = 0;
                decimal SoldeDepart2 = 0;
                // vdatefin is today or the chosen end date, whichever is earlier. Queries filter
                // only on the start date, so later documents are still loaded and shown with
                // isvisible false. They still count in the running balances of later rows, but not
                // in the final balance or the totals.
                DateTime vdatefin = DateTime.Now.Date;
                if (datefin != null && vdatefin > datefin.Value)
                {
                    vdatefin = datefin.Value;
                }

                ObservableCollection<detreleveclient> calcullist = new ObservableCollection<detreleveclient>();
                List<detreleveclient> calcullist1 = new List<detreleveclient>();

                // The starting-balance row is dated today by default, or datedebut when a start is
                // chosen.
                DateTime xxdatedepart = DateTime.Now;
                if (datedebut != null)
                {
                    xxdatedepart = datedebut.Value;
                }
                if (datedebut != null)
                {
                    xxdatedepart = datedebut.Value;
                }

                // The initial balance applies only when it is non-zero and, if a start date is
                // set, dated on or after that date. For example, 500 dated after datedebut gives a
                // start row of 500 on its own date. Dated before datedebut, it is left out and the
                // row shows 0.
                if (Selectedfournisseur.soldeinitial != 0)
                {
                    if (datedebut != null)
                    {
                        if (Selectedfournisseur.datesoldeinitial.Date >= datedebut)
                        {
                            xxdatedepart = Selectedfournisseur.datesoldeinitial;
                            SoldeDepart = Selectedfournisseur.soldeinitial;
                        }
                    }
                    else
                    {
                        xxdatedepart = Selectedfournisseur.datesoldeinitial;
                        SoldeDepart = Selectedfournisseur.soldeinitial;
                    }
                }

                // Priority 0 keeps this row ahead of the other rows of its date once the statement
                // is sorted by date and then priority.
                _detreleves.Add(new detreleveclient()
                {
                    priorite = vpriorite,
                    detid = 0,
                    docid = "",
                    dateoperation = xxdatedepart,
                    designation = "Solde de départ",
                    typelibelle = "soldedepart",
                    mode = "",
                    etat = "",
                    debit = SoldeDepart,
                    credit = 0,
                    solde = SoldeDepart,
                    echeance = xxdatedepart,
                });

                // Each invoice adds a debit row to the statement, its product lines to
                // calcullist1, and a journal entry whose Detecheanciers hold those lines.
                foreach (var myfacure in myfactures)
                {
                    vpriorite = vpriorite + 1;
                    // etat rounds netapayer to three decimals, so a remainder of 0.0004 counts as
                    // settled. The solde set here is a placeholder, replaced when running balances
                    // are computed after sorting.
                    _detreleves.Add(new detreleveclient()
                    {
                        priorite = vpriorite,
                        detid = myfacure.ffactureid,
                        docid = string.IsNullOrEmpty(myfacure.numerointerne) ? myfacure.ffacturenumero.ToString() : myfacure.numerointerne,
                        dateoperation = (myfacure.ffacturedate).Date,
                        designation = "Facture",
                        mode = "Facture",
                        typelibelle = "Facture",
                        etat = Math.Round(myfacure.netapayer, 3) > 0 ? "Non réglée" : "Réglée",
                        debit = myfacure.totalttc,
                        credit = 0,
                        solde = SoldeDepart,
                        echeance = (myfacure.ffacturedate).Date,
                        isvisible = (myfacure.ffacturedate).Date <= vdatefin ? true : false,
                    });


                    // Runs one query per invoice to load its lines through GetProduitInfo.
                    var mydetails = detffacture.GetProduitInfo(mycontext.detffactures.Where(x => x.ffactureid == myfacure.ffactureid));
                    // calcullist is shared by every document, so it is cleared here and copied
                    // with ToList before being stored. Storing the collection itself would leave
                    // every journal entry pointing at the lines of the last document processed.
                    calcullist.Clear();
                    foreach (var myffdet in mydetails)
                    {

                        vpriorite2 = vpriorite2 + 1;
                        // punet divides the net line total by the quantity, with 0 for a zero
                        // quantity. For example, 90 over 3 units gives 30.
                        calcullist.Add(new detreleveclient()
                        {
                            priorite = vpriorite2,
                            detid = myfacure.ffactureid,
                            docid = string.IsNullOrEmpty(myfacure.numerointerne) ? myfacure.ffacturenumero.ToString() : myfacure.numerointerne,
                            dateoperation = (myfacure.ffacturedate).Date,
                            designation = myffdet.produit.produitlibelle,
                            mode = "Facture",
                            typelibelle = "Facture",
                             pu = myffdet.ttc,
                            remise = myffdet.remise,
                            punet = myffdet.qte != 0 ? myffdet.totalttcnet / myffdet.qte : 0,
                            qte = myffdet.qte,
                            debit = myffdet.totalttcnet,
                            typeid = 0,
                            credit = 0,
                            echeance = (myfacure.ffacturedate).Date,
                            isvisible = (myfacure.ffacturedate).Date <= vdatefin ? true : false,

                        });
                    }
                    calcullist1.AddRange( calcullist.ToList());


                    vpriorite3 = vpriorite3 + 1;
                    var xmyechance = new echeancier();
                    xmyechance.priorite = vpriorite3;
                    xmyechance.detid = myfacure.ffactureid;
                    xmyechance.docid = myfacure.ffacturenumero.ToString();
                    xmyechance.mode = "Facture";
                    xmyechance.debit = myfacure.totalttc;
                    xmyechance.date = (myfacure.ffacturedate).Date;
                    // debit30 carries the total quantity of the document's lines, not an amount.
                    // The Total entry later sums it.
                    xmyechance.debit30 = calcullist.Sum(x => x.qte);




                    xmyechance.Detecheanciers = calcullist.ToList();
                    _journalclt.Add(xmyechance);

                }

                // A credit note is a credit on the statement, and its product lines in the journal
                // are written as credits with typeid 0.
                foreach (var myfavoir in myavoirs)
                {
                    vpriorite = vpriorite + 1;
                    _detreleves.Add(new detreleveclient()
                    {
                        priorite = vpriorite,
                        detid = myfavoir.favoirid,
                        docid = string.IsNullOrEmpty(myfavoir.numerointerne) ? myfavoir.favoirnumero.ToString() : myfavoir.numerointerne,
                        dateoperation = (myfavoir.favoirdate).Date,
                        designation = "Avoir",
                        mode = "Avoir",
                        typelibelle="Avoir",
                        etat = Math.Round(myfavoir.netapayer, 3) > 0 ? "Non réglé" : "Réglé",
                        debit = 0,
                        credit = myfavoir.totalttc,
                        solde = SoldeDepart,
                        echeance = (myfavoir.favoirdate).Date,
                        isvisible = (myfavoir.favoirdate).Date <= vdatefin ? true : false,
                    });


                    var mydetails = detfavoir.GetProduitInfo(mycontext.detfavoirs.Where(x => x.favoirid == myfavoir.favoirid));
                    calcullist.Clear();
                    foreach (var myffdet in mydetails)
                    {

                        vpriorite2 = vpriorite2 + 1;
                        calcullist.Add(new detreleveclient()
                        {
                            priorite = vpriorite2,
                            detid = myfavoir.favoirid,
                            docid = string.IsNullOrEmpty(myfavoir.numerointerne) ? myfavoir.favoirnumero.ToString() : myfavoir.numerointerne,
                            dateoperation = (myfavoir.favoirdate).Date,
                            designation = myffdet.produit.produitlibelle,
                            mode = "Avoir",
                            etat = "Avoir",
                            typelibelle = "Avoir",
                            pu = myffdet.ttc,
                            remise = myffdet.remise,
                            punet = myffdet.qte != 0 ? myffdet.totalttcnet / myffdet.qte : 0,
                            qte = myffdet.qte,
                            debit = 0,
                            credit =  myffdet.totalttcnet,
                            typeid= 0,
                            echeance = (myfavoir.favoirdate).Date,
                            isvisible = (myfavoir.favoirdate).Date <= vdatefin ? true : false,
                        });
                    }
                    calcullist1.AddRange(calcullist.ToList());


                    // The journal entry for a credit note carries the amount as credit, so it
                    // lowers the running journal balance.
                    vpriorite3 = vpriorite3 + 1;
                    var xmyechance = new echeancier();
                    xmyechance.priorite = vpriorite3;
                    xmyechance.detid = myfavoir.favoirid;
                    xmyechance.docid = myfavoir.favoirnumero.ToString();
                    xmyechance.mode = "Avoir";
                    xmyechance.credit = myfavoir.totalttc;
                    xmyechance.date = (myfavoir.favoirdate).Date;
                    xmyechance.debit30 = calcullist.Sum(x => x.qte);
                    xmyechance.Detecheanciers = calcullist.ToList();

                    _journalclt.Add(xmyechance);

                }

                // The return-note loop also sits inside this check, so return notes are skipped
                // whenever delivery notes are, just as both queries are set only under Affichbl.
                if (mybls != null)
                {
                    foreach (var myfbl in mybls)
                    {
                        vpriorite = vpriorite + 1;
                        // A delivery note is a debit, like an invoice, and its etat uses the same
                        // three-decimal test.
                        _detreleves.Add(new detreleveclient()
                        {
                            priorite = vpriorite,
                            detid = myfbl.fblid,
                            docid = string.IsNullOrEmpty(myfbl.numerointerne) ? myfbl.fblnumero.ToString() : myfbl.numerointerne,
                            dateoperation = (myfbl.fbldate).Date,
                            designation = "BL",
                            mode = "BL",
                            typelibelle = "BL",
                            etat = Math.Round(myfbl.netapayer, 3) > 0 ? "Non réglée" : "Réglée",
                            debit = myfbl.totalttc,
                            credit = 0,
                            solde = SoldeDepart,
                            echeance = (myfbl.fbldate).Date,
                            isvisible = (myfbl.fbldate).Date <= vdatefin ? true : false,
                        });


                        var mydetails = detfbl.GetProduitInfo(mycontext.detfbls.Where(x => x.fblid == myfbl.fblid));
                        calcullist.Clear();
                        foreach (var myffdet in mydetails)
                        {

                            vpriorite2 = vpriorite2 + 1;
                            calcullist.Add(new detreleveclient()
                            {
                                priorite = vpriorite2,
                                detid = myfbl.fblid,
                                docid = string.IsNullOrEmpty(myfbl.numerointerne) ? myfbl.fblnumero.ToString() : myfbl.numerointerne,
                                dateoperation = (myfbl.fbldate).Date,
                                designation = myffdet.produit.produitlibelle,
                                mode = "BL",
                                etat = "BL",
                                typelibelle = "BL",
                                pu = myffdet.ttc,
                                remise = myffdet.remise,
                                punet = myffdet.qte != 0 ? myffdet.totalttcnet / myffdet.qte : 0,
                                qte = myffdet.qte,
                                debit = myffdet.totalttcnet,
                                credit = 0,
                                echeance = (myfbl.fbldate).Date,
                                typeid = 0,
                                isvisible = (myfbl.fbldate).Date <= vdatefin ? true : false,
                            });
                        }
                        calcullist1.AddRange(calcullist.ToList());

                        vpriorite3 = vpriorite3 + 1;
                        var xmyechance = new echeancier();
                        xmyechance.priorite = vpriorite3;
                        xmyechance.detid = myfbl.fblid;
                        xmyechance.docid = myfbl.fblnumero.ToString();
                        xmyechance.mode = "BL";
                        xmyechance.debit = myfbl.totalttc;
                        xmyechance.debit30 = calcullist.Sum(x => x.qte);
                        xmyechance.date = (myfbl.fbldate).Date;
                        xmyechance.Detecheanciers = calcullist.ToList();
                        _journalclt.Add(xmyechance);

                    }

                    // Return notes are the reverse of delivery notes: the statement row, each
                    // product line and the journal entry put the amount on the credit side.
                    foreach (var myfbl in mybrs)
                    {
                        vpriorite = vpriorite + 1;
                        _detreleves.Add(new detreleveclient()
                        {
                            priorite = vpriorite,
                            detid = myfbl.fbrid,
                            docid = string.IsNullOrEmpty(myfbl.numerointerne) ? myfbl.fbrnumero.ToString() : myfbl.numerointerne,
                            dateoperation = (myfbl.fbrdate).Date,
                            designation = "BR",
                            mode = "BR",
                            typelibelle = "BR",
                            etat = Math.Round(myfbl.netapayer, 3) > 0 ? "Non réglée" : "Réglée",
                            credit = myfbl.totalttc,
                            debit = 0,
                            solde = SoldeDepart,
                            echeance = (myfbl.fbrdate).Date,
                            isvisible = (myfbl.fbrdate).Date <= vdatefin ? true : false,
                        });


                        var mydetails = detfbr.GetProduitInfo(mycontext.detfbrs.Where(x => x.fbrid == myfbl.fbrid));
                        calcullist.Clear();
                        foreach (var myffdet in mydetails)
                        {

                            vpriorite2 = vpriorite2 + 1;
                            calcullist.Add(new detreleveclient()
                            {
                                priorite = vpriorite2,
                                detid = myfbl.fbrid,
                                docid = string.IsNullOrEmpty(myfbl.numerointerne) ? myfbl.fbrnumero.ToString() : myfbl.numerointerne,
                                dateoperation = (myfbl.fbrdate).Date,
                                designation = myffdet.produit.produitlibelle,
                                mode = "BR",
                                etat = "BR",
                                typelibelle = "BR",
                                pu = myffdet.ttc,
                                remise = myffdet.remise,
                                punet = myffdet.qte != 0 ? myffdet.totalttcnet / myffdet.qte : 0,
                                qte = myffdet.qte,
                                credit = myffdet.totalttcnet,
                                debit = 0,
                                echeance = (myfbl.fbrdate).Date,
                                isvisible = (myfbl.fbrdate).Date <= vdatefin ? true : false,
                                typeid = 0,
                            });
                        }

                        calcullist1.AddRange(calcullist.ToList());

                        vpriorite3 = vpriorite3 + 1;
                        var xmyechance = new echeancier();
                        xmyechance.priorite = vpriorite3;
                        xmyechance.detid = myfbl.fbrid;
                        xmyechance.docid = myfbl.fbrnumero.ToString();
                        xmyechance.mode = "BR";
                        xmyechance.credit = myfbl.totalttc;
                        xmyechance.debit30 = calcullist.Sum(x => x.qte);
                        xmyechance.date = (myfbl.fbrdate).Date;
                        xmyechance.Detecheanciers = calcullist.ToList();
                        _journalclt.Add(xmyechance);

                    }
                }



                // Each payment adds a statement row, a journal line with typeid 1 and a journal
                // entry. When montantrs is positive, it adds a second set of the three for the
                // withholding.
                foreach (var myreglement in myreglements)
                {
                    vpriorite = vpriorite + 1;
                    // etat is Impayé for status 4; otherwise it is Payé when the due date is today
                    // or earlier and Echu when it is later. For status 4 with a positive
                    // montantnet, the debit equals the credit, so the row leaves the balance
                    // unchanged: 300 debit and 300 credit net to 0. The credit falls back to
                    // montant when montantnet is zero or negative. docid lists the documents the
                    // payment covers.
                    _detreleves.Add(new detreleveclient()
                    {
                        priorite = vpriorite,
                        detid = myreglement.freglementid,
                        docid = getdofreglement(myreglement, _myreglementdets),
                        dateoperation = (myreglement.date).Date,
                        designation = "Reglement " + myreglement.freglementid.ToString() + " " + myreglement.modereglement.libelle + " " + myreglement.numero,
                        mode = myreglement.modereglement.libelle,
                        typelibelle = "Reglement",
                        etat = myreglement.statusreglementid != 4 ? (myreglement.echeance.Date <= DateTime.Now.Date ? "Payé" : "Echu") : "Impayé",
                        debit = myreglement.statusreglementid == 4 ? myreglement.montantnet : 0,
                        credit = myreglement.montantnet > 0 ? myreglement.montantnet : myreglement.montant,
                        solde = SoldeDepart,
                        echeance = (myreglement.echeance).Date,
                        isvisible = (myreglement.date).Date <= vdatefin ? true : false,
                    });

                    // This line always credits montantnet, unlike the statement row, which falls
                    // back to montant.
                    vpriorite2 = vpriorite2 + 1;
                    calcullist1.Add(new detreleveclient()
                    {
                        priorite = vpriorite2,
                        detid = myreglement.freglementid,
                        docid = myreglement.freglementid.ToString(),
                        dateoperation = (myreglement.date).Date,
                        designation = "Reglement " + myreglement.freglementid.ToString() + " " + myreglement.modereglement.libelle + " " + myreglement.numero,
                        mode = myreglement.modereglement.libelle,
                        typelibelle = "Reglement",
                        etat = myreglement.statusreglementid != 4 ? (myreglement.echeance.Date <= DateTime.Now.Date ? "Payé" : "Echu") : "Impayé",
                        debit = myreglement.statusreglementid == 4 ? myreglement.montantnet : 0,
                        credit = myreglement.montantnet,
                        solde = SoldeDepart,
                        echeance = (myreglement.echeance).Date,
                        typeid = 1,
                        isvisible = (myreglement.date).Date <= vdatefin ? true : false,
                    });
                    vpriorite2 = vpriorite2 + 1;

                    // The journal entry credits montantnet and assigns no debit, so, unlike the
                    // statement row, it lowers the journal balance even for status 4.
                    vpriorite3 = vpriorite3 + 1;
                    var xmyechance1 = new echeancier();
                    xmyechance1.priorite = vpriorite3;
                    xmyechance1.detid = myreglement.freglementid;
                    xmyechance1.docid = myreglement.freglementid.ToString();
                    xmyechance1.mode = "Reglement " + myreglement.modereglement.libelle;
                    xmyechance1.credit = myreglement.montantnet;
                    xmyechance1.date = (myreglement.date).Date;
                    _journalclt.Add(xmyechance1);

                    // The withholding is a separate credit on the payment date. On the statement
                    // and in the lines, status 4 again adds a matching debit, while its journal
                    // entry assigns only the credit.
                    if (myreglement.montantrs > 0)
                    {
                        vpriorite = vpriorite + 1;
                        _detreleves.Add(new detreleveclient()
                        {
                            priorite = vpriorite,
                            detid = myreglement.freglementid,
                            docid = "",
                            dateoperation = (myreglement.date).Date,
                            designation = "Retenue à la source N° " + myreglement.freglementid,
                            mode = "RS",
                            typelibelle = "RS",
                            etat = "Retenue",
                            debit = myreglement.statusreglementid == 4 ? myreglement.montantrs : 0,
                            credit = myreglement.montantrs,
                            solde = SoldeDepart,
                            echeance = (myreglement.date).Date,
                            isvisible = (myreglement.date).Date <= vdatefin ? true : false,
                        });
                        vpriorite2 = vpriorite2 + 1;
                        calcullist1.Add(new detreleveclient()
                        {
                            priorite = vpriorite2,
                            detid = myreglement.freglementid,
                            docid = "RS " + myreglement.freglementid.ToString(),
                            dateoperation = (myreglement.date).Date,
                            designation = "Retenue à la source N° " + myreglement.freglementid,
                            mode = "RS",
                            typelibelle = "RS",
                            etat = "",
                            debit = myreglement.statusreglementid == 4 ? myreglement.montantrs : 0,
                            credit = myreglement.montantrs,
                            solde = SoldeDepart,
                            echeance = (myreglement.date).Date,
                            typeid = 1,
                            isvisible = (myreglement.date).Date <= vdatefin ? true : false,
                        });

                        vpriorite3 = vpriorite3 + 1;
                        var xmyechance = new echeancier();
                        xmyechance.priorite = vpriorite3;
                        xmyechance.detid = myreglement.freglementid;
                        xmyechance.docid = "RS " + myreglement.freglementid.ToString();
                        xmyechance.mode = "Retenue à la source";
                        xmyechance.credit = myreglement.montantrs;
                        xmyechance.date = (myreglement.date).Date;
                        _journalclt.Add(xmyechance);
                    }

                }

                // moosld is the earliest-dated row and jodebit the priority-0 starting row. Both
                // exist here because the starting row was always added.
                detreleveclient moosld = _detreleves.OrderBy(x => x.dateoperation).FirstOrDefault();
                detreleveclient jodebit = _detreleves.Where(x => x.priorite == 0).FirstOrDefault();

                if (jodebit != null)
                {
                    jodebit.debit = SoldeDepart;

                    // Without a start date, the starting row moves to the earliest row's date. It
                    // was dated today or on the initial-balance date, so an older invoice would
                    // otherwise sort ahead of it. After the move, priority 0 puts it first.
                    if (datedebut == null)
                    {
                        jodebit.dateoperation = moosld.dateoperation;
                        jodebit.echeance = moosld.dateoperation;
                    }

                }

                // The Solde Final row gets the highest vpriorite and is dated vdatefin, so it
                // sorts after every row of that day and before any later row. Its debit of
                // SoldeDepart2, which is 0, leaves the balance unchanged, so its solde is the
                // balance up to vdatefin.
                vpriorite = vpriorite + 1;
                _detreleves.Add(new detreleveclient()
                {
                    priorite = vpriorite,
                    detid = 0,
                    docid = "",
                    dateoperation = vdatefin,
                    designation = "Solde Final",
                    mode = "",
                    etat = "",
                    typelibelle = "soldefinal",
                    debit = SoldeDepart2,
                    credit = 0,
                    solde = SoldeDepart2,
                    echeance = vdatefin,
                });

              
                // The line collection is replaced by a new sorted instance rather than refilled,
                // so the view sees it only through the Detreleve2s notification raised below.
                _detreleve2s = new ObservableCollection<detreleveclient>(calcullist1.OrderBy(x => x.dateoperation.Date).ThenBy(x => x.priorite));



                vpriorite2 = vpriorite2 + 1;
                vpriorite3 = vpriorite3 + 1;
                decimal myttd = 0;
                decimal myttc = 0;
                decimal mytrg = 0;


                // The totals are taken before the Total entry is added, so it does not count
                // itself. debit30 sums quantities.
                myttc = _journalclt.Sum(x => x.debit);
                mytrg = _journalclt.Sum(x => x.credit);
                myttd = _journalclt.Sum(x => x.debit30);
                // Dated vdatefin and given the next vpriorite3, the Total entry sorts after that
                // day's entries.
                _journalclt.Add(new echeancier()
                {
                    priorite = vpriorite3,
                    detid = 0,
                    docid = "Total",
                    date = vdatefin,
                    libelle = "Total",
                    mode = "",
                    debit30 = myttd,
                    debit = myttc,
                    credit = mytrg,
                    solde = myttc - mytrg,


                });


                // Both collections are rebuilt in date order, with priority as the tiebreak. The
                // new instances replace the fields, so Detreleves and Journalclt must be announced
                // again before the view shows them.
                _journalclt = new ObservableCollection<echeancier>(_journalclt.OrderBy(x => x.date.Date).ThenBy(x => x.priorite));
                _detreleves = new ObservableCollection<detreleveclient>(_detreleves.OrderBy(x => x.dateoperation.Date).ThenBy(x => x.priorite));

                decimal xsold = 0;

                // Each journal entry gets the running sum of debit minus credit up to and
                // including itself. The Total entry instead shows only its own debit minus credit.
                foreach (var v1 in _journalclt)
                {
                    xsold = xsold + (v1.debit - v1.credit);
                    if (v1.docid== "Total")
                    {
                        v1.solde = (v1.debit - v1.credit);
                    }
                    else
                    {
                        v1.solde = xsold;
                    }
                   
                }

                decimal xsold2 = 0;
                decimal xsoldfin = 0;
              
                    // Running balance over the sorted statement: a start of 500, an invoice of
                    // 1,000 and a payment of 300 give soldes of 500, 1,500 and 1,200. The value
                    // reached on the Solde Final row is kept as xsoldfin.
                    foreach (var v1 in _detreleves)
                    {
                    xsold2 = xsold2 + (v1.debit - v1.credit);
                    v1.solde = xsold2;
                    if (v1.typelibelle == "soldefinal") xsoldfin = xsold2;

                    }


                RaisePropertyChanged("Detreleves");
                RaisePropertyChanged("Detreleve2s");

                // Each total counts only documents dated up to vdatefin.
                this.Mytotalfacture = myfactures.Where(x => x.ffacturedate.Date <= vdatefin).Sum(x => x.totalttc);
                if (mybls != null)
                {
                    // Enumerating mybls here runs its delivery-note query a second time against
                    // the same context.
                    this.Mytotalbl = mybls.Where(x => x.fbldate.Date <= vdatefin).Sum(x => x.totalttc);
                }
                else
                {
                    this.Mytotalbl = 0;

                }

                // This total is the sum of montant over loaded payments up to vdatefin, including
                // status 4. It can differ from the payment credits on the statement.
                this.Mytotalreglement = myreglements.Where(x => x.date.Date <= vdatefin).Sum(x => x.montant);
                this.Mytotalavoir = myavoirs.Where(x => x.favoirdate.Date <= vdatefin).Sum(x => x.totalttc);
                // Mysoldefinal takes the balance captured at the Solde Final row, and Myecheance
                // is reread from the selected supplier.
                this.Mysoldefinal = xsoldfin;
                this.Myecheance = this.Selectedfournisseur.echeance;
                RaisePropertyChanged("Mytotalfacture");
                
                RaisePropertyChanged("Mytotalbl");
                RaisePropertyChanged("Mytotalreglement");
                RaisePropertyChanged("Mysoldefinal");
                RaisePropertyChanged("Myecheance");
            }

            catch (Exception exception)
            {
                // The error is shown, and the method still returns whatever rows were built before
                // it.
                DXMessageBox.Show(exception.Message);
            }

            return _detreleves;
        }

        /// <summary>
        /// Builds the document reference shown for a payment. typeid 0 looks up invoices, 2
        /// delivery notes and 3 orders, and any other typeid returns an empty string. A payment
        /// with its own documentid returns that document's number. Otherwise every allocation line
        /// of the payment is listed, with Acompte sur Solde for a line without a document. Any
        /// exception is discarded, and the text built so far is returned.
        /// </summary>
        private string getdofreglement(freglement creg, List<freglementdet> det)
        {
            string vres = "";
            try
            {
                switch (creg.typeid)
                {
                    case 0:
                        if (creg.documentid != 0)
                        {
                            var myffac = mycontext.ffactures.Where(x => x.ffactureid == creg.documentid).FirstOrDefault();
                            vres = myffac.ffacturenumero.ToString();
                        }
                        else
                        {
                            det = mycontext.freglementdets.Where(x => x.freglementid == creg.freglementid).ToList();

                            // For a payment split over two invoices plus an unallocated part, the
                            // result is the two invoice numbers and Acompte sur Solde, separated
                            // by a space and a line break.
                            foreach (var ff in det.Where(x => x.freglementid == creg.freglementid))
                            {
                                // The separator goes before every item but the first, so there is
                                // no trailing break.
                                if (vres != "")
                                {
                                    vres = vres + " " + "\r\n";

                                }

                                if (ff.documentid > 0)
                                {
                                    // The ?. yields null when no invoice has that id, and
                                    // concatenating null adds nothing, so that line stays empty.
                                    vres = vres + "" + mycontext.ffactures.Where(x => x.ffactureid == ff.documentid).FirstOrDefault()?.ffacturenumero;

                                }
                                else
                                {
                                    vres = vres + "Acompte sur Solde";

                                }

                            }
                        }
                        break;

                    case 2:

                        if (creg.documentid != 0)
                        {
                            var bl =mycontext.fbls.Where(x => x.fblid == creg.documentid).FirstOrDefault();
                            vres = bl.fblnumero.ToString();
                        }
                        else
                        {
                            det = mycontext.freglementdets.Where(x => x.freglementid == creg.freglementid).ToList();

                            foreach (var ff in det.Where(x => x.freglementid == creg.freglementid))
                            {
                                if (vres != "")
                                {
                                    vres = vres + " " + "\r\n";

                                }

                                if (ff.documentid > 0)
                                {
                                    vres = vres + "" + mycontext.fbls.Where(x => x.fblid == ff.documentid).FirstOrDefault()?.fblnumero;
                                }
                                else
                                {
                                    vres = vres + "Acompte sur Solde";

                                }

                            }
                        }
                        break;

                    case 3:

                        if (creg.documentid != 0)
                        {
                            var myvcomm = mycontext.fcommandes.Where(x => x.fcommandeid == creg.documentid).FirstOrDefault();
                            vres = myvcomm.fcommandenumero.ToString();
                        }
                        else
                        {
                            det = mycontext.freglementdets.Where(x => x.freglementid == creg.freglementid).ToList();

                            foreach (var ff in det.Where(x => x.freglementid == creg.freglementid))
                            {
                                if (vres != "")
                                {
                                    vres = vres + " " + "\r\n";

                                }

                                if (ff.documentid > 0)
                                {
                                    vres = vres + "" + mycontext.fcommandes.Where(x => x.fcommandeid == ff.documentid).FirstOrDefault()?.fcommandenumero;

                                }
                                else
                                {
                                    vres = vres + "Acompte sur Solde";

                                }

                            }
                        }
                        break;
                }
            }
            catch (Exception)
            {
            }

            return vres;
        }

        /// <summary>
        /// Closes this screen by removing the tab registered under relevefournisseurView. Any
        /// failure is ignored.
        /// </summary>
        [Command]
        public void MyClose(object obj)
        {
            try
            {
                DevAVDbViewModel.DefaultMenu.RemoveByid("relevefournisseurView");
                return;
            }
            catch (Exception)
            {
            }
        }
        /// <summary>
        /// Reloads one supplier, found by the payment's fournisseurid, without tracking, and swaps
        /// it into LookUpfournisseurs at the same index. Whatever supplier was selected is
        /// reselected, which rebuilds its statement. Nothing happens when the payment or the list
        /// is null or the supplier is not in the list, and any exception is discarded.
        /// </summary>
        public void Refreshfournisseur(freglement reglement)
        {
            try
            {
                if (reglement is null || LookUpfournisseurs is null)
                {
                    return;
                }
                var nouveaufournisseur =
                    fournisseur.GetfournisseurInfo(mycontext.fournisseurs.AsNoTracking().Where(x => x.fournisseurid == reglement.fournisseurid))
                     .FirstOrDefault();

                var actualselectitem = Selectedfournisseur;
                var ancienfournisseur =
                    LookUpfournisseurs.FirstOrDefault(i => i.fournisseurid == reglement.fournisseurid);

                // IndexOf finds the old entry. -1, when the supplier is absent, skips the whole
                // update.
                var wx1 = LookUpfournisseurs.IndexOf(ancienfournisseur);
                if (wx1 >= 0)
                {
                    LookUpfournisseurs[wx1] = nouveaufournisseur;

                    // Setting null first clears the statement and forces the next assignment
                    // through the setter, which returns early when handed the same reference.
                    Selectedfournisseur = null;
                    if (actualselectitem != null)
                    {
                        Myfournisseurid = actualselectitem.fournisseurid;
                        RaisePropertyChanged("Myfournisseurid");
                        // The fresh copy is substituted only when the selected supplier is the one
                        // just reloaded. Reselecting an unrelated supplier still rebuilds its
                        // statement.
                        if (Myfournisseurid == reglement.fournisseurid)
                        {
                            actualselectitem = nouveaufournisseur;
                        }

                        // The previously selected supplier is restored, as the refreshed copy when
                        // it is the supplier that was saved.
                        Selectedfournisseur = actualselectitem;

                        RaisePropertyChanged("Selectedfournisseur");
                        (mylistview.SelectedItem as fournisseur).solde = Selectedfournisseur.solde;
                    }

                }
            }
            catch (Exception)
            {
            }
            return;
        }

        /// <summary>
        /// View controls handed over by the LoadList and Getmygridglobal commands. Each stays null
        /// until its command receives a parameter.
        /// </summary>
        ListView mylistview;
        SfDataGrid mygridglobal;

        [Command]
        public void LoadList(object obj)
        {
            try
            {

                if (obj != null)
                {

                    // The as cast leaves mylistview null when the parameter is not a ListView.
                    mylistview = obj as ListView;
                }


            }
            catch (Exception ex)
            {
                DXMessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Stores the grid passed by the view and recomputes Mytotalsolde and Mytotalecheance over
        /// every supplier in LookUpfournisseurs, which loads the list on first use. Exceptions are
        /// discarded.
        /// </summary>
        [Command]
        public void Getmygridglobal(object obj)
        {
            try
            {
                if (obj != null)
                {
                    mygridglobal = obj as Syncfusion.UI.Xaml.Grid.SfDataGrid;
                }
                Mytotalsolde = LookUpfournisseurs.Sum(x => x.solde);
                RaisePropertyChanged("Mytotalsolde");
                Mytotalecheance = LookUpfournisseurs.Sum(x => x.echeance);
                RaisePropertyChanged("Mytotalecheance");

            }
            catch (Exception)
            {
            }
            return;
        }

        /// <summary>
        /// Rebuilds the statement for the current selection and announces all three collections.
        /// Journalclt has to be raised here because remplir_releve swaps in a new journal instance
        /// without announcing it.
        /// </summary>
        [Command]
        public void Afficher(object obj)
        {
            try
            {
                var val = remplir_releve(Selectedfournisseur);
                var val2 = Detreleves;
                RaisePropertyChanged("Detreleves");
                RaisePropertyChanged("Journalclt");
                RaisePropertyChanged("Detreleve2s");

            }

            catch (Exception)
            {
            }
        }


        /// <summary>
        /// Opens the document behind a statement row in a detail tab. typelibelle chooses the view
        /// model, and detid is passed as the primary key. Rows typed soldedepart, soldefinal or RS
        /// match no case and open nothing. Tab names combine a type prefix with detid, and titles
        /// use docid, except payment titles, which use detid. Exceptions are discarded.
        /// </summary>
        [Command]
        public void Edit(detreleveclient projectionEntity)
        {
            try
            {
                var taxs = mycontext.modereglements.Select(x => x.libelle).Distinct().ToList();
                if (projectionEntity != null)
                {
                    var initinfo = new ViewModelInitInfo
                    {
                        UnitOfWorkPolicy = UnitOfWorkPolicy.Reuse,
                        PrimaryKey = projectionEntity.detid,
                        UnitOfWorkFactory = null,
                        IsSharedTreeRoot = false,
                    };
                    string frmName;


                    // Each case makes this view model the parent of the document view model it
                    // creates.
                    switch (projectionEntity.typelibelle)
                    {
                        case "Facture":
                            frmName = String.Format("ffacture {0}", projectionEntity.detid);
                            var mydoc21 = ffactureViewModel.Create(null, initinfo, frmName);
                            mydoc21.ParentViewModel = this;
                            DevAVDbViewModel.DefaultMenu.Showdetail(new TabItem(
                            new ffactureView() { DataContext = mydoc21 },
                            String.Format("Facture Fournisseur {0}", projectionEntity.docid), frmName, null));
                            break;
                        case "BL":
                            frmName = String.Format("fbl {0}", projectionEntity.detid);
                            var mydoc22 = fblViewModel.Create(null, initinfo, frmName);
                            mydoc22.ParentViewModel = this;
                            DevAVDbViewModel.DefaultMenu.Showdetail(new TabItem(
                            new fblView() { DataContext = mydoc22 },
                            String.Format("Bon de Reception {0}", projectionEntity.docid), frmName, null));
                            break;
                        case "Commande":
                            frmName = String.Format("fcommand {0}", projectionEntity.detid);
                            var mydoc23 = fcommandeViewModel.Create(null, initinfo, frmName);
                            mydoc23.ParentViewModel = this;
                            DevAVDbViewModel.DefaultMenu.Showdetail(new TabItem(
                            new fcommandeView() { DataContext = mydoc23 },
                            String.Format("Commande Fournisseur {0}", projectionEntity.docid), frmName, null));
                            break;
                        case "Avoir":
                            frmName = String.Format("favoir {0}", projectionEntity.detid);
                            var mydoc24 = favoirViewModel.Create(null, initinfo, frmName);
                            mydoc24.ParentViewModel = this;
                            DevAVDbViewModel.DefaultMenu.Showdetail(new TabItem(
                            new favoirView() { DataContext = mydoc24 },
                            String.Format("Avoir Fournisseur {0}", projectionEntity.docid), frmName, null));
                            break;

                        case "BR":
                            frmName = String.Format("fbr {0}", projectionEntity.detid);
                            var mydoc25 = fbrViewModel.Create(null, initinfo, frmName);
                            mydoc25.ParentViewModel = this;
                            DevAVDbViewModel.DefaultMenu.Showdetail(new TabItem(
                            new fbrView() { DataContext = mydoc25 },
                            String.Format("Br Fournisseur {0}", projectionEntity.docid), frmName, null));
                            break;

                        case "Reglement":
                            frmName = String.Format("freglement {0}", projectionEntity.detid);
                            // An existing payment is opened with 0 and 0 as the extra arguments,
                            // unlike Regler, which passes the supplier id.
                            var mydoc26 = freglementViewModel.Create(null, initinfo, frmName, 0, 0);
                            mydoc26.ParentViewModel = this;
                            DevAVDbViewModel.DefaultMenu.Showdetail(new TabItem(
                            new freglementView(null) { DataContext = mydoc26 },
                            String.Format("Réglement Fournisseur {0}", projectionEntity.detid), frmName, null));
                            break;

                    }

                }

            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Records the selected tab index from the command parameter.
        /// </summary>
        [Command]
        public virtual void EditOrder(object parameter)
        {
            try
            {
                if (parameter != null)
                {
                    // The direct cast requires a boxed int. Any other type throws, and tabindex
                    // keeps its previous value.
                    int x = (int)parameter;
                    tabindex = x;

                }
            }
            catch (Exception)
            {
            }
            return;

        }

        public int tabindex { get; set; }

        /// <summary>
        /// Statement rows: one per document, payment and withholding, plus the start and final
        /// balance rows. remplir_releve replaces this instance with a sorted one.
        /// </summary>
        ObservableCollection<detreleveclient> _detreleves = new ObservableCollection<detreleveclient>();

        /// <summary>
        /// Product and payment lines for the journal print. Each rebuild replaces this instance
        /// with a sorted one.
        /// </summary>
        ObservableCollection<detreleveclient> _detreleve2s = new ObservableCollection<detreleveclient>();

        public ObservableCollection<detreleveclient> Detreleve2s
        {
            get
            {
                try
                {
                    return _detreleve2s;

                }
                catch (Exception)
                {
                }
                return null;
            }
            set
            {
                _detreleve2s = value;
                RaisePropertyChanged("Detreleve2s");
            }
        }

        /// <summary>
        /// Journal entries: one per document, payment and withholding, plus a Total entry.
        /// </summary>
        ObservableCollection<echeancier> _journalclt = new ObservableCollection<echeancier>();

        public ObservableCollection<echeancier> Journalclt
        {
            get
            {
                try
                {
                    return _journalclt;
                }
                catch (Exception)
                {
                }
                return null;
            }
            set
            {
                _journalclt = value;
                RaisePropertyChanged("Journalclt");
            }
        }


        public ObservableCollection<detreleveclient> Detreleves
        {
            get
            {
                try
                {
                    return _detreleves;

                }
                catch (Exception)
                {
                }
                return null;

            }
            set
            {
                _detreleves = value;
                RaisePropertyChanged("Detreleves");
            }
        }
        bool firstaff = true;
        /// <summary>
        /// Plain properties without change notification of their own. Code that assigns them here
        /// raises RaisePropertyChanged explicitly afterwards.
        /// </summary>
        public decimal Mytotalsolde { get; set; }

        public decimal Mytotalecheance { get; set; }

        public decimal Myecheance { get; set; }

        public decimal Mysolde { get; set; }

        /// <summary>
        /// Supplier list loaded on first read, without tracking and sorted by balance, highest
        /// first. Refreshfournisseur replaces single entries in place.
        /// </summary>
        ObservableCollection<fournisseur> _LookUpfournisseurs;

        public ObservableCollection<fournisseur> LookUpfournisseurs
        {
            get
            {
                try
                {
                    if (_LookUpfournisseurs == null)
                    {
                        // If this query throws, the getter returns null and the field stays null,
                        // so the next read tries again.
                        _LookUpfournisseurs = new ObservableCollection<fournisseur>(fournisseur.GetfournisseurInfo(mycontext.fournisseurs.AsNoTracking()).OrderByDescending(x=>x.solde));
                    }

                    return _LookUpfournisseurs;

                }
                catch (Exception)
                {
                }
                return null;
            }
            set
            {
                _LookUpfournisseurs = value;
                RaisePropertyChanged("LookUpfournisseurs");
            }
        }


    }
}
