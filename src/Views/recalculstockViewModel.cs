/*
 * Recalculates the expected stock and the gap of the validated inventory lines of one site, in a
 * DevExpress MVVM screen. Consulter fills detjournalproduits with the site's validated inventories
 * in date order. Corriger then walks those rows and, for each inventory line, sums every earlier
 * stock movement of its product and writes the new stockactuelle and ecart back with SQL. The site
 * and product come from the constructor (the current site) or from getparams, which then calls
 * Consulter. One lazily created context serves the lookups and the listing, while each
 * recalculation opens its own short-lived contexts.
 */
using DevExpress.Mvvm.DataAnnotations;
using DevExpress.Xpf.Grid;
using Galvalia.Model;
using Galvalia.ViewModels;
using Microsoft.EntityFrameworkCore;

using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data;
using System.Linq;
using System.Linq.Expressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Threading;

namespace Galvalia.Views
{
    /// <summary>
    /// View model behind the stock recalculation screen; it also carries filters, totals and
    /// selection collections bound by the view.
    /// </summary>
    public class recalculstockViewModel : DevExpress.Mvvm.ViewModelBase
    {

        /// <summary>
        /// Backing field for mycontext; stays null until the first read of mycontext.
        /// </summary>
        departmentContext _context;
        /// <summary>
        /// Shared context created on first use and reused by the lookups, Consulter, getachat and
        /// the outer loop of Corriger; assigning it replaces the instance and notifies the binding.
        /// </summary>
        protected departmentContext mycontext
        {
            get
            {

                return _context ?? (_context = new departmentContext());
            }
            set
            {
                _context = value;
                RaisePropertyChanged("mycontext");
            }
        }
        public virtual DateTime? datedebut { get; set; }
        public virtual DateTime? datefin { get; set; }
        public virtual long Myclientid { get; set; }
        int _selectedannee;
        /// <summary>
        /// Selected year; the setter returns early on an equal value so bindings get no redundant
        /// notification.
        /// </summary>
        public int Selectedannee
        {
            get
            {
                return _selectedannee;
            }
            set
            {
                if (_selectedannee == value)
                    return;

                _selectedannee = value;
                RaisePropertyChanged("Selectedannee");
            }
        }
        int _selectedtrimestre;
        /// <summary>
        /// Selected quarter, with the same equality guard as Selectedannee.
        /// </summary>
        public int Selectedtrimestre
        {
            get
            {
                return _selectedtrimestre;
            }
            set
            {
                if (_selectedtrimestre == value)
                    return;

                _selectedtrimestre = value;
                RaisePropertyChanged("Selectedtrimestre");
            }
        }


        client _SelectedClient;
        /// <summary>
        /// Selected client; the comparison is by reference, so assigning the same instance raises
        /// nothing.
        /// </summary>
        public client SelectedClient
        {
            get
            {
                return _SelectedClient;
            }
            set
            {
                if (_SelectedClient == value)
                    return;

                _SelectedClient = value;
                RaisePropertyChanged("SelectedClient");
            }
        }
        public decimal Myvalmin { get; set; }
        public decimal Myvalmax { get; set; }
        public decimal Myqtestockreel { get; set; }
        public decimal Myqteentree { get; set; }
        public decimal Myqtesortie { get; set; }

        List<int> _listeannees = new List<int>();
        /// <summary>
        /// Years offered to the view; replacing the list with the same reference raises no
        /// notification.
        /// </summary>
        public List<int> Listeannees
        {
            get
            {
                return _listeannees;
            }
            set
            {
                if (value == _listeannees) return;
                _listeannees = value;
                RaisePropertyChanged("Listeannees");
            }
        }

        public decimal Mytotligne { get; set; }
        public decimal Mytotht { get; set; }
        public decimal Mytotttc { get; set; }
        public decimal Mytotlignebr { get; set; }
        public decimal Mytothtbr { get; set; }
        public decimal Mytotttcbr { get; set; }
        List<int> _listetrims = new List<int>();
        public List<int> Listetrims
        {
            get
            {
                return _listetrims;
            }
            set
            {
                if (value == _listetrims) return;
                _listetrims = value;
                RaisePropertyChanged("Listetrims");
            }
        }


        ObservableCollection<produit> _LookUpproduits = new ObservableCollection<produit>();
        List<string> exeltype = new List<string>();
        /// <summary>
        /// Starts on the current user's site and enables correction only for root users or the
        /// "Admin" login; if either read throws, the exception is swallowed and Mysiteid stays 0
        /// and Iscorrection false, which makes Consulter return an empty list.
        /// </summary>
        public recalculstockViewModel()
        {
            try
            {
                Mysiteid = mydbinit.mysite.siteid;
                RaisePropertyChanged("Mysiteid");
                Iscorrection = mydbinit.isroot || mydbinit.CurrentUser.login == "Admin";
            }
            catch (Exception ex)
            {
            }
        }

        public virtual long Myproduitid { get; set; }
        int _Mysiteid;
        /// <summary>
        /// Site every query filters on; 0 means no site, and both Consulter and generer stop early
        /// on it.
        /// </summary>
        public int Mysiteid
        {
            get
            {
                return _Mysiteid;
            }
            set
            {
                if (_Mysiteid == value)
                    return;

                _Mysiteid = value;
                RaisePropertyChanged("Mysiteid");
            }
        }

        ObservableCollection<site> _Lookupsite;
        /// <summary>
        /// Each read builds a new collection from every row of sites through the shared context; on
        /// a query failure it returns null instead of throwing into the binding.
        /// </summary>
        public ObservableCollection<site> Lookupsite

        {
            get
            {
                try
                {
                    _Lookupsite = new ObservableCollection<site>(mycontext.sites);
                    return _Lookupsite;


                }
                catch (Exception ex)
                {
                }
                return null;
            }
            set
            {
                _Lookupsite = value;
                RaisePropertyChanged("Lookupsite");
            }
        }
        public string Myqtestock { get; set; }
        /// <summary>
        /// Each read re-queries the products that are stock-tracked and not hidden, without change
        /// tracking, so raising LookUpproduits makes bound lookups reload. A failure gives null.
        /// </summary>
        public ObservableCollection<produit> LookUpproduits

        {
            get
            {
                try
                {
                    return new ObservableCollection<produit>(produit.GetProduitInfo2(mycontext.produits.AsNoTracking().Where(x => x.isstock == true && x.ismasque == false)));
                }
                catch (Exception ex)
                {
                }
                return null;
            }
            set
            {
                _LookUpproduits = value;
                RaisePropertyChanged("LookUpproduits");
            }
        }


        #region Command

        /// <summary>
        /// Asks for confirmation, then saves the temporary context inside its own transaction; on
        /// failure the transaction is rolled back and the error message shown. Nothing happens when
        /// no site is set.
        /// </summary>
        [Command()]
        public void generer(object obj)
        {
            try
            {
                if (Mysiteid == 0)
                    return;
                if (DXMessageBox.Show("Confirmation", "Voulez vous générer bon transfert ?", MessageBoxButton.YesNo) == MessageBoxResult.No)
                    return;
                // A separate context keeps this save apart from the changes tracked by mycontext.
                using (var tmpcontext = new departmentContext())
                {
                    try
                    {
                        tmpcontext.Database.BeginTransaction();
                        
                        tmpcontext.SaveChanges();
                        tmpcontext.Database.CommitTransaction();

                    }
                    catch (Exception ex)
                    {
                        tmpcontext.Database.RollbackTransaction();

                        DXMessageBox.Show(ex.Message);
                    }
                }
                
                DXMessageBox.Show("Operation effctuée  avec sussés");
            }
            catch (Exception ex)
            {
                DXMessageBox.Show(ex.Message);
            }
        }

        

        [Command()]
        public void Remplir(object obj)
        {
        }
        public virtual DateTime? Mydatelivraison { get; set; }
        /// <summary>
        /// Closes the screen by removing the menu entry with the id "recalculstockView"; errors are
        /// ignored.
        /// </summary>
        [Command()]
        public void MyClose(object obj)
        {
            try
            {
                DevAVDbViewModel.DefaultMenu.RemoveByid("recalculstockView");

            }
            catch (Exception ex)
            {
            }
        }
        GridControl mygrid;
        /// <summary>
        /// Keeps the first non-null GridControl passed by the view; later calls leave the stored
        /// grid unchanged.
        /// </summary>
        [Command()]
        public void loadgrid(object obj)
        {
            try
            {
                if (obj != null && mygrid == null)
                    mygrid = (GridControl)obj;


            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        public int SelectedModeIndex { get; set; }
        public virtual DateTime? heuredebut { get; set; }
        public virtual DateTime? heurefin { get; set; }

        /// <summary>
        /// Applies navigation parameters and refreshes the journal. The "produitid" value must be
        /// boxed as a long and "siteid" as an int, because a different boxed type throws on the
        /// cast, the exception is swallowed and Consulter is skipped. A null dictionary skips
        /// straight to Consulter with the current site.
        /// </summary>
        public void getparams(Dictionary<string, object> parameter)
        {
            try
            {
                if (parameter != null)
                {
                    // Forces the product lookup to re-query before the selected product changes.
                    RaisePropertyChanged("LookUpproduits");
                    foreach (var item in parameter)
                    {
                        if (item.Key == "produitid")
                            Myproduitid = (long)item.Value;
                        else if (item.Key == "siteid")
                            Mysiteid = (int)item.Value;
                    }
                    // Raised explicitly because Myproduitid is a plain auto-property whose setter
                    // notifies nothing.
                    RaisePropertyChanged("Myproduitid");
                    RaisePropertyChanged("Mysiteid");
                }
                
                Consulter(null);
            }
            catch (Exception ex)
            {
            }
        }
        /// <summary>
        /// Builds the movement list of Myproduitid on Mysiteid, from datedepart onward when it has
        /// a value and with no lower bound when it is null. Incoming quantities go in qte and
        /// outgoing ones in qte2, so a running qte minus qte2 gives the stock. Any failure returns
        /// null rather than a partial list.
        /// </summary>
        List<journalproduit> getachat(DateTime? datedepart, TimeSpan? myheuredeb)
        {
            List<journalproduit> mlist = new List<journalproduit>();
            try
            {
                // Transfers sent from this site count as outgoing, while the transfers received
                // are read separately through siterecepteurid.
                mlist.AddRange(detbontransfert.GetProduitInfo(mycontext.detbontransferts.AsNoTracking().Where(x => x.siteid == Mysiteid && x.produitid == Myproduitid && (datedepart.HasValue ? x.bontransfert.bontransfertdate >= datedepart : true)), null).ToList().Select(l1 => new journalproduit { qte2 = l1.qte, date = l1.bontransfert.bontransfertdate, typeid = 9, doclibelle = "SortieTransfert", doctype = "Stock", docnumero = l1.bontransfert.bontransfertnumero }));
                mlist.AddRange(detbonsortie.GetProduitInfo(mycontext.detbonsorties.AsNoTracking().Where(x => x.siteid == Mysiteid && x.produitid == Myproduitid && (datedepart.HasValue ? x.bonsortie.bonsortiedate >=datedepart : true))).ToList().Select(l1 => new journalproduit { qte2 = l1.qte, date = l1.bonsortie.bonsortiedate, typeid = 7, doclibelle = "Sortie", doctype = "Stock", docnumero = l1.bonsortie.bonsortienumero }));
                mlist.AddRange(detbonentree.GetProduitInfo(mycontext.detbonentrees.AsNoTracking().Where(x => x.siteid == Mysiteid && x.produitid == Myproduitid && (datedepart.HasValue ? x.bonentree.bonentreedate >= datedepart : true))).ToList().Select(l1 => new journalproduit { qte = l1.qte, date = l1.bonentree.bonentreedate, typeid = 8, doclibelle = "Entree", doctype = "Stock", docnumero = l1.bonentree.bonentreenumero }));
                mlist.AddRange(detbontransfert.GetProduitInfo(mycontext.detbontransferts.AsNoTracking().Where(x => x.siterecepteurid == Mysiteid && x.produitid == Myproduitid && (datedepart.HasValue ? x.bontransfert.bontransfertdate>= datedepart : true)), null).ToList().Select(l1 => new journalproduit { qte = l1.qte, date = l1.bontransfert.bontransfertdate, totalttcnet = l1.totalttcnet, typeid = 9, doclibelle = "EntreeTransfert", doctype = "Stock", docnumero = l1.bontransfert.bontransfertnumero }));

                // Supplier delivery notes are joined in memory to fournisseurs to fill tiers; as
                // an inner join it drops lines whose supplier id has no match.
                mlist.AddRange(detfbl.GetProduitInfo(mycontext.detfbls.AsNoTracking().Where(x => x.siteid == Mysiteid && x.produitid == Myproduitid && (datedepart.HasValue ? x.fbl.fbldate >= datedepart : true))).ToList().Join(mycontext.fournisseurs.AsNoTracking(), l1 => l1.fbl.fournisseurid, l3 => l3.fournisseurid, (l1, l3) => new journalproduit { qte = l1.qte, date = l1.fbl.fbldate, totalttcnet = l1.totalttcnet, typeid = 2, doclibelle = "BL Achat", doctype = "Achat", docnumero = l1.fbl.fblnumero, tiers = l3.nom }));
                // Only supplier invoice lines with no detfblid are taken, so goods already counted
                // through a delivery note are not counted twice.
                mlist.AddRange(detffacture.GetProduitInfo(mycontext.detffactures.AsNoTracking().Where(x => x.siteid == Mysiteid && x.detfblid == null && x.produitid == Myproduitid && (datedepart.HasValue ? x.ffacture.ffacturedate >= datedepart : true))).ToList().Join(mycontext.fournisseurs.AsNoTracking(), l1 => l1.ffacture.fournisseurid, l3 => l3.fournisseurid, (l1, l3) => new journalproduit { qte = l1.qte, date = l1.ffacture.ffacturedate, totalttcnet = l1.totalttcnet, typeid = 3, doclibelle = "Facture Achat", doctype = "Achat", docnumero = l1.ffacture.ffacturenumero, tiers = l3.nom }));

                // Likewise, supplier credit notes linked to a return line (detfbrid) are skipped
                // because the return itself is listed below.
                mlist.AddRange(detfavoir.GetProduitInfo(mycontext.detfavoirs.AsNoTracking().Where(x => x.siteid == Mysiteid && x.detfbrid == null && x.produitid == Myproduitid && (datedepart.HasValue ? x.favoir.favoirdate >= datedepart : true))).ToList().Join(mycontext.fournisseurs.AsNoTracking(), l1 => l1.favoir.fournisseurid, l3 => l3.fournisseurid, (l1, l3) => new journalproduit { qte2 = l1.qte, date = l1.favoir.favoirdate, totalttcnet = l1.totalttcnet, typeid = 5, doclibelle = "Avoir Achat", doctype = "Achat", docnumero = l1.favoir.favoirnumero, tiers = l3.nom }));
                mlist.AddRange(mycontext.detfbrs.AsNoTracking().Where(x => x.siteid == Mysiteid && x.produitid == Myproduitid && (datedepart.HasValue ? x.fbr.fbrdate >= datedepart : true)).ToList().Join(mycontext.fournisseurs.AsNoTracking(), l1 => l1.fbr.fournisseurid, l3 => l3.fournisseurid, (l1, l3) => new journalproduit { qte2 = l1.qte, date = l1.fbr.fbrdate, totalttcnet = l1.totalttcnet, typeid = 5, doclibelle = "Retour Achat", doctype = "Achat", docnumero = l1.fbr.fbrnumero, tiers = l3.nom }));

                // Production documents are included only when the application runs with production
                // enabled.
                if (mydbinit.isproduction)
                {
                    // Confirmed production sheets add finished goods in packs: qtereel 120 with
                    // qteunitaire 12 gives qte 10, and a qteunitaire of 0 keeps the 120 as is.
                    mlist.AddRange(fichesuiveuse.GetfichesuiveuseInfo(mycontext.fichesuiveuses.AsNoTracking().Where(x => x.siteid == Mysiteid && x.confirme == true && x.produitid == Myproduitid && (datedepart.HasValue ? x.fichesuiveusedate >= datedepart : true))).ToList().Select(l1 => new journalproduit { qte = l1.qteunitaire > 0 ? (l1.qtereel / l1.qteunitaire) : l1.qtereel, date = l1.fichesuiveusedate, typeid = 11, doclibelle = "Prod.PF", doctype = "Stock", docnumero = l1.fichesuiveusenumero }));
                    // Raw materials and packaging used by confirmed sheets count as outgoing on
                    // the sheet's date.
                    mlist.AddRange(fichesuiveusedet.GetfichesuivedetInfo3(mycontext.fichesuiveusedets.AsNoTracking().Where(x => x.siteid == Mysiteid && x.produitid == Myproduitid && x.fichesuiveuse.confirme == true && (datedepart.HasValue ? x.fichesuiveuse.fichesuiveusedate >= datedepart : true))).ToList().Select(l1 => new journalproduit { qte2 = l1.qte, date = l1.fichesuiveuse.fichesuiveusedate, typeid = 14, doclibelle = "Prod.MP", doctype = "Stock", docnumero = l1.fichesuiveuse.fichesuiveusenumero }));
                    mlist.AddRange(emballage.GetfichesuivedetInfo(mycontext.emballages.AsNoTracking().Where(x => x.siteid == Mysiteid && x.fichesuiveuse.confirme == true && x.produitid == Myproduitid && (datedepart.HasValue ? x.fichesuiveuse.fichesuiveusedate >= datedepart : true))).ToList().Select(l1 => new journalproduit { qte2 = l1.qte, date = l1.fichesuiveuse.fichesuiveusedate, typeid = 14, doclibelle = "Prod.Emb", doctype = "Stock", docnumero = l1.fichesuiveuse.fichesuiveusenumero }));
                }


            }
            catch (Exception ex)
            {
                return null;
            }
            return mlist;
        }

        /// <summary>
        /// Set in the constructor from the user's rights; it is exposed for binding.
        /// </summary>
        public bool Iscorrection { get; set; }
        /// <summary>
        /// Static, so one progress dialog field is shared by every instance of this view model.
        /// </summary>
        static ProgressDialog pb;
        /// <summary>
        /// Recomputes every line of every inventory listed in detjournalproduits; it does nothing
        /// when the list is empty or the user does not confirm.
        /// </summary>
        [Command()]
        public void Corriger(object obj)
        {
            try
            {
                if (detjournalproduits == null || !detjournalproduits.Any())
                    return;

                if (DXMessageBox.Show("Confirmation", "Voulez vous recalcuer stock ?", MessageBoxButton.YesNo, MessageBoxImage.Question) != MessageBoxResult.Yes)
                    return;
                pb = new ProgressDialog();
                
                // The progress range runs to ten times the number of journal rows, and each row
                // advances it by 10, so 4 inventories fill 40.
                pb.SetProgressProprity(1, (detjournalproduits.Count*10), false);
                pb.Show();
                int myp = 0;
                foreach (var dd in detjournalproduits)
                {
                    
                    myp++;
                    pb.UpdateProgress(myp * 10);
                    // Lines are read through the shared context, but each recalculation queries
                    // and writes through fresh contexts, so the updates never touch entities
                    // tracked by mycontext.
                    foreach (var item in mycontext.detinventaires.Where(x => x.siteid == Mysiteid && x.inventaireid == dd.docid))
                    {
                        using (var tmpcontext = new departmentContext())
                        {
                            try
                            {
                                var dateaffectation = item.dateaffectaion;
                                var prodid = item.produitid;

                                // Every movement before the line's dateaffectaion is summed,
                                // signed by direction: customer delivery notes, sales tickets and
                                // customer invoices without a delivery note reduce stock, and
                                // ticket returns add back.
                                var myc = -tmpcontext.detcbls.Where(x => x.produitid == prodid && x.siteid == Mysiteid && x.cbl.cbldate < dateaffectation).Sum(x => x.qte);
                                var mycs = -tmpcontext.detctickets.Where(x => x.produitid == prodid && x.siteid == Mysiteid && x.retour == false && x.cticket.cticketdate < dateaffectation).Sum(x => x.qte);
                                var mycr = tmpcontext.detctickets.Where(x => x.produitid == prodid && x.siteid == Mysiteid && x.retour == true && x.cticket.cticketdate < dateaffectation).Sum(x => x.qte);
                                var myst = -tmpcontext.detcfactures.Where(x => x.produitid == prodid && x.detcblid == null && x.siteid == Mysiteid && x.cfacture.cfacturedate < dateaffectation).Sum(x => x.qte);
                                // Supplier receipts, supplier invoices without a delivery note,
                                // customer returns and customer credit notes without a return add
                                // stock, while supplier returns and supplier credit notes without
                                // a return remove it.
                                var myff = tmpcontext.detfbls.Where(x => x.produitid == prodid && x.siteid == Mysiteid && x.fbl.fbldate < dateaffectation).Sum(x => x.qte);
                                var myffs = tmpcontext.detffactures.Where(x => x.produitid == prodid && x.detfblid == null && x.siteid == Mysiteid && x.ffacture.ffacturedate < dateaffectation).Sum(x => x.qte);
                                var mycv = tmpcontext.detcbrs.Where(x => x.produitid == prodid && x.siteid == Mysiteid && x.cbr.cbrdate < dateaffectation).Sum(x => x.qte);
                                var myfv = -tmpcontext.detfbrs.Where(x => x.produitid == prodid && x.siteid == Mysiteid && x.fbr.fbrdate < dateaffectation).Sum(x => x.qte);
                                var myffb = tmpcontext.detcavoirs.Where(x => x.produitid == prodid && x.detcbrid == null && x.siteid == Mysiteid && x.cavoir.cavoirdate < dateaffectation).Sum(x => x.qte);
                                var myffv = -tmpcontext.detfavoirs.Where(x => x.produitid == prodid && x.detfbrid == null && x.siteid == Mysiteid && x.favoir.favoirdate < dateaffectation).Sum(x => x.qte);
                                // Exit notes, outgoing transfers and entry notes follow the same
                                // signs as in getachat; transfers received are matched on
                                // siterecepteurid.
                                var mysort = -tmpcontext.detbonsorties.Where(x => x.produitid == prodid && x.siteid == Mysiteid && x.bonsortie.bonsortiedate < dateaffectation).Sum(x => x.qte);
                                var myent = tmpcontext.detbonentrees.Where(x => x.produitid == prodid && x.siteid == Mysiteid && x.bonentree.bonentreedate < dateaffectation).Sum(x => x.qte);
                            var    mytransf = -tmpcontext.detbontransferts.Where(x => x.produitid == prodid && x.siteid == Mysiteid && x.bontransfert.bontransfertdate < dateaffectation).Sum(x => x.qte);
                            var    mytransfr = tmpcontext.detbontransferts.Where(x => x.produitid == prodid && x.siterecepteurid == Mysiteid && x.bontransfert.bontransfertdate < dateaffectation).Sum(x => x.qte);
                                // Gaps booked by earlier inventories of this product count as
                                // corrections already applied to the stock.
                                var myecart = tmpcontext.detinventaires.Where(x => x.produitid == prodid && x.siteid == Mysiteid && x.dateaffectaion < dateaffectation).Sum(x => x.ecart);

                                // Finished goods use the same pack conversion as getachat, with
                                // the divisor set to 1 when qteunitaire is 0, while raw materials
                                // and packaging from confirmed sheets are subtracted.
                                var detfichesuiveuses = tmpcontext.fichesuiveuses.Where(x => x.confirme == true && x.produitid == prodid && x.siteid == Mysiteid && x.fichesuiveusedate < dateaffectation).Sum(x => x.qtereel / (x.qteunitaire > 0 ? x.qteunitaire : 1));
                                var detfichesuivedets = -tmpcontext.fichesuiveusedets.Where(x => x.confirme == true && x.produitid == prodid && x.siteid == Mysiteid && x.fichesuiveuse.fichesuiveusedate < dateaffectation).Sum(y => y.qtereel);
                                var detemballages = -tmpcontext.emballages.Where(x => x.confirme == true && x.produitid == prodid && x.siteid == Mysiteid && x.fichesuiveuse.fichesuiveusedate < dateaffectation).Sum(y => y.qte);


                                // Theoretical stock just before the inventory date, e.g. receipts
                                // 100, sales −60 and an earlier gap of 2 give 42.
                                var totalqtestock = myc + mycs + mycr + myst + myff + myffs + mycv + myfv + myffb + myffv + mysort + myent + mytransf + mytransfr + myecart + detfichesuiveuses + detfichesuivedets + detemballages;

                                // New gap is counted stock minus theory; with stockreel 50 and the
                                // 42 above it is 8.
                                var mydiff = item.stockreel - totalqtestock;
                                using (var myctx = new departmentContext())
                                {
                                    try
                                    {
                                        myctx.Database.BeginTransaction();
                                        // The interpolated values are sent as SQL parameters. The
                                        // update matches on product and inventory, so every line
                                        // of that product in that inventory receives the same
                                        // values.
                                        myctx.Database.ExecuteSqlInterpolated($"update detinventaires set stockactuelle={totalqtestock},ecart={mydiff} where produitid={prodid} and inventaireid={item.inventaireid}");

                                        myctx.Database.CommitTransaction();
                                    }
                                    catch (Exception ex)
                                    {
                                        // A failed update is rolled back and the loop moves on to
                                        // the next line without any message.
                                        myctx.Database.RollbackTransaction();

                                    }
                                }
                               
                            }
                            catch (Exception ex)
                            {

                            }
                        }
                    }
                }
                pb.Close();
                DXMessageBox.Show($"calcul terminé !");


            }
            catch (Exception ex)
            {
            }

        }
        /// <summary>
        /// Rebuilds the journal shown in the grid. It clears the list and notifies first, so the
        /// grid empties even when no site is set, and then lists the site's validated inventories.
        /// </summary>
        [Command()]
        public void Consulter(object args)
        {
            try
            {
                List<journalproduit> mlist = new List<journalproduit>();
                detjournalproduits = new ObservableCollection<journalproduit>();
                RaisePropertyChanged("detjournalproduits");
                if (Mysiteid == 0)
                    return;
                // Each inventory becomes a journal row whose docid carries inventaireid, which
                // Corriger relies on, and whose tiers shows the validation date as text.
                mlist.AddRange(inventaire.GetinventaireInfo(mycontext.inventaires.AsNoTracking().Where(x => x.siteid == Mysiteid && x.validee == true).OrderBy(x => x.dateouverture.Date).ThenBy(x=>x.dateouverture.TimeOfDay)).ToList().Select(l1 => new journalproduit { date = l1.dateouverture, docid = l1.inventaireid, doclibelle = "Inventaire", doctype = "Stock", docnumero = l1.inventairenumero,tiers=l1.datevalidation.ToString() }));

                // Sorted again by day and then time of day, so rows from several sources would
                // interleave chronologically.
                detjournalproduits = new ObservableCollection<journalproduit>(mlist.OrderBy(x => x.date.Date).ThenBy(x => x.date.TimeOfDay));
                decimal solde;
                solde = 0;
                // Running balance: each row adds its qte and subtracts its qte2, and the running
                // total is stored in qtestock, so the last row holds the final balance.
                foreach (var item in detjournalproduits)
                {
                    solde += item.qte - item.qte2;

                    item.qtestock = solde;
                }


                RaisePropertyChanged("detjournalproduits");

            }
            catch (Exception ex)
            {
                DXMessageBox.Show(ex.Message);
            }
        }

        ObservableCollection<journalproduit> _detjournalproduits;
        /// <summary>
        /// Journal rows bound to the grid and the input of Corriger; each assignment raises a
        /// change notification.
        /// </summary>
        public ObservableCollection<journalproduit> detjournalproduits
        {
            get
            {
                try
                {
                    return _detjournalproduits;
                }
                catch (Exception ex)
                {
                }

                return null;
            }
            set
            {
                _detjournalproduits = value;
                RaisePropertyChanged("detjournalproduits");
            }
        }


        public ObservableCollection<ParentTestData> Data { get; set; }
        public ObservableCollection<ParentTestData> Databr { get; set; }
        ObservableCollection<TestData> _SelectedItems;
        public ObservableCollection<TestData> SelectedItems
        {
            get
            {
                return _SelectedItems;
            }
            set
            {
                _SelectedItems = value;
                RaisePropertyChanged("SelectedItems");
            }
        }
        ObservableCollection<TestData> _SelectedbrItems;
        public ObservableCollection<TestData> SelectedbrItems
        {
            get
            {
                return _SelectedbrItems;
            }
            set
            {
                _SelectedbrItems = value;
                RaisePropertyChanged("SelectedbrItems");
            }
        }
        private bool selectAllItems = false;
        private bool selectbrAllItems = false;

        /// <summary>
        /// Setting this ticks or unticks every row of Data after notifying; it throws if Data was
        /// never assigned.
        /// </summary>
        public bool SelectAllItems
        {
            get { return selectAllItems; }
            set
            {
                selectAllItems = value;
                RaisePropertyChanged("SelectAllItems");
                // The loop sets IsSelected on each parent row; the view is updated only if
                // ParentTestData raises its own notification.
                foreach (var item1 in Data)
                    item1.IsSelected = value;
            }
        }
        /// <summary>
        /// Same select-all behaviour as SelectAllItems, applied to Databr.
        /// </summary>
        public bool SelectbrAllItems
        {
            get { return selectbrAllItems; }
            set
            {
                selectbrAllItems = value;
                RaisePropertyChanged("SelectbrAllItems");
                foreach (var item1 in Databr)
                    item1.IsSelected = value;
            }
        }
        ObservableCollection<ParentTestData> _SelectedfactItems;

        /// <summary>
        /// Selection collection for a further grid; it notifies on every assignment.
        /// </summary>
        public ObservableCollection<ParentTestData> SelectedfactItems
        {
            get
            {
                return _SelectedfactItems;
            }
            set
            {
                _SelectedfactItems = value;
                RaisePropertyChanged("SelectedfactItems");
            }
        }
        #endregion //Command
    }
}
