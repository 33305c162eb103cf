/*
 * Drives a stock-restocking screen that moves goods from the current site (Mysiteid) to up to four
 * other sites chosen in Selectedsites. The position of each selected site fixes its column slot:
 * the first goes to qtetrans2/qtesor2/paramstring2, the second to slot 3, and so on up to slot 5.
 * The three Remplir commands fill the qtetrans slots of the rows in detjournalproduits, and
 * generer turns those rows into one transfer document per site inside a single database
 * transaction. loadgrid must capture the grid before Print, Remplir, Remplirtous or Remplirvendu
 * run, because those commands read or refresh mygrid. The lookup properties run a new query on
 * every read, so the UI always sees current database rows.
 */
using Galvalia.Model;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Runtime.CompilerServices;

using DevExpress.Mvvm;
using DevExpress.Mvvm.DataAnnotations;
using DevExpress.Mvvm.POCO;

using Galvalia.ViewModels;

using DevExpress.Data;
using DevExpress.Data.Filtering;
using System.Data;
using System.Security.Principal;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;
using DevExpress.Xpf.Core;
using Microsoft.EntityFrameworkCore;
using MimeKit;
using DevExpress.Xpf.Grid;
using System.Management;
using System.Dynamic;

namespace Galvalia.Views
{
    public partial class reassortViewModel : DevExpress.Mvvm.ViewModelBase
    {
        private departmentContext _context;
        private client _SelectedClient;

        /// <summary>
        /// Creates the context lazily on first access and then reuses it for every lookup query of
        /// this view model. generer does not use it and opens its own context for the transaction.
        /// </summary>
        protected departmentContext mycontext
        {
            get { return _context ?? (_context = new departmentContext()); }
            set { _context = value; RaisePropertyChanged("mycontext"); }
        }

        public virtual DateTime? datedebut { get; set; }
        public virtual DateTime? datefin { get; set; }

        public virtual long Myclientid { get; set; }

 
        /// <summary>
        /// Only raises change notification when a different reference is assigned, so setting the
        /// same client twice does nothing.
        /// </summary>
        public client SelectedClient
        {
            get { return _SelectedClient; }
            set { if (_SelectedClient == value) return; _SelectedClient = value; RaisePropertyChanged("SelectedClient"); }
        }

        public decimal Myvalmin { get; set; }
        public decimal Myvalmax { get; set; }

        public decimal Mytotligne { get; set; }
        public decimal Mytotht { get; set; }
        public decimal Mytotttc { get; set; }
        
        public decimal Mytotlignebr { get; set; }
        public decimal Mytothtbr { get; set; }
        public decimal Mytotttcbr { get; set; }

        private ObservableCollection<fournisseur> _LookUpfournisseurs = new ObservableCollection<fournisseur>();
        private ObservableCollection<produit> _LookUpproduits = new ObservableCollection<produit>();

        private List<string> exeltype = new List<string>();

        /// <summary>
        /// Sets the current site from mydbinit and preselects one destination site from the
        /// "site1id" default config entry, whose paramintvalue is a site id. Any exception here is
        /// caught and ignored, so the view model is still built, with Selectedsites possibly left
        /// null.
        /// </summary>
        public reassortViewModel()
        {
            try
            {
                Mysiteid = mydbinit.mysite.siteid;
                RaisePropertyChanged("Mysiteid");

                var site2id = mydbinit.mydefaultconfigs.Where(x => x.paramstringname == "site1id").FirstOrDefault();
                if (site2id != null)
                {
                    // Looks the id up in sites, which already excludes the current site and any
                    // site not flagged istransfert, so the preselection only lands on a valid
                    // transfer target.
                    var ist2 = sites.Where(x => x.siteid == site2id.paramintvalue).FirstOrDefault();
                    Selectedsites = new List<object> { ist2.siteid };
                    RaisePropertyChanged("Selectedsites");
                }
            }
            catch (Exception ex)
            {
            }

        }

        /// <summary>
        /// Holds the selected destination site ids as boxed ints; Print and generer unbox each
        /// entry with (int). The order of the entries decides which qtetrans slot each site uses.
        /// </summary>
        public List<object> Selectedsites
        {
            get { return selectedsites; }
            set { if (selectedsites != value) { selectedsites = value; RaisePropertyChanged("Selectedsites"); } }
        }

        public virtual long? Myproduitid { get; set; }

        /// <summary>
        /// Changing the site also reloads the destination list, because sites must exclude the new
        /// current site.
        /// </summary>
        public int Mysiteid
        {
            get { return _Mysiteid; }
            set { if (_Mysiteid == value) return; _Mysiteid = value; RaisePropertyChanged("Mysiteid");

                sites = new ObservableCollection<site>(mycontext.sites.AsNoTracking().Where(x => x.siteid != Mysiteid && x.istransfert == true));
                RaisePropertyChanged("sites");
            }
        }

        public virtual long Myfournisseurid { get; set; }

        public fournisseur SelectedFournisseur
        {
            get { return _SelectedFournisseur; }
            set { if (_SelectedFournisseur == value) return; _SelectedFournisseur = value; RaisePropertyChanged("SelectedFournisseur"); }
        }

        private int _Mysiteid;
        private fournisseur _SelectedFournisseur;

        /// <summary>
        /// Holds the chosen family filter values. Notification is raised only when a different list
        /// instance is assigned, so changes made inside the same list raise nothing.
        /// </summary>
        public List<object> Selectedfamilles
        {
            get
            {
                return selectedfamilles;
            }
            set
            {
                if (selectedfamilles != value)
                {
                    selectedfamilles = value;
                    RaisePropertyChanged("Selectedfamilles");
                }

            }
        }

        public List<object> Selectedsousfamilles
        {
            get
            {
                return selectedsousfamilles;
            }
            set
            {
                if (selectedsousfamilles != value)
                {
                    selectedsousfamilles = value;
                    RaisePropertyChanged("Selectedsousfamilles");
                }

            }
        }

        private List<object> selectedsites;
        private List<object> selectedfamilles;
        private List<object> selectedsousfamilles;

        private ObservableCollection<site> _Lookupsite;

        /// <summary>
        /// Returns every site, with no transfer filter, by querying again on each read. Print uses
        /// it to resolve the label of the current site. If the query throws, the getter returns
        /// null.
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

        private ObservableCollection<site> _sites;

        /// <summary>
        /// Runs a new no-tracking query on each read and keeps only sites other than Mysiteid with
        /// istransfert set. A value assigned through the setter is therefore replaced on the next
        /// read.
        /// </summary>
        public ObservableCollection<site> sites
        {
            get
            {
                try
                {
                    _sites = new ObservableCollection<site>(mycontext.sites.AsNoTracking().Where(x => x.siteid != Mysiteid && x.istransfert == true));
                    return _sites;
                }
                catch (Exception ex)
                {
                }
                return null;
            }

            set
            {
                _sites = value;
                RaisePropertyChanged("sites");
            }
        }

        /// <summary>
        /// Fixed quantity that Remplir writes into every active transfer slot; it must be greater
        /// than zero.
        /// </summary>
        public decimal Myqteremplir { get; set; }

        private ObservableCollection<sousfamille> _sousfamilles;

        public ObservableCollection<sousfamille> sousfamilles
        {
            get
            {
                try
                {
                    _sousfamilles = new ObservableCollection<sousfamille>(mycontext.sousfamilles);
                    return _sousfamilles;
                }
                catch (Exception ex)
                {
                }
                return null;
            }

            set
            {
                _sousfamilles = value;
                RaisePropertyChanged("sousfamilles");
            }
        }

        private ObservableCollection<famille> _familles;

        public ObservableCollection<famille> familles
        {
            get
            {
                try
                {
                    _familles = new ObservableCollection<famille>(mycontext.familles);
                    return _familles;
                }
                catch (Exception ex)
                {
                }
                return null;
            }

            set
            {
                _familles = value;
                RaisePropertyChanged("familles");
            }
        }

        /// <summary>
        /// Builds a new collection from the database on every read, so the private field set by the
        /// setter is never returned by the getter.
        /// </summary>
        public ObservableCollection<fournisseur> LookUpfournisseurs
        {
            get
            {
                try
                {
                    return new ObservableCollection<fournisseur>(fournisseur.GetfournisseurInfo(mycontext.fournisseurs));
                }
                catch (Exception ex)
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

        public ObservableCollection<produit> LookUpproduits
        {
            get
            {
                try
                {
                    return new ObservableCollection<produit>(produit.GetProduitInfo2(mycontext.produits));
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

        /// <summary>
        /// Builds the "journalreassort" report from the rows currently visible in the grid, so the
        /// grid's filtering and sorting carry over to the printout. Any exception is shown in a
        /// message box instead of being thrown.
        /// </summary>
        [Command]
        public void Print(Object obj)
        {
            try
            {

                string generalinfo = "";

                MyMasterObjectSource mydataclass = new MyMasterObjectSource();

                // VisibleItems is cast to ObservableCollection<object>. Rows that are not
                // journalproduit become null through the "as" cast.
                ObservableCollection<journalproduit> myjournalproduits
                    = new ObservableCollection<journalproduit>(((ObservableCollection<object>)mygrid.VisibleItems).Select(x => x as journalproduit).ToList());


                // Adds the period header. A missing bound prints a dotted placeholder, for example
                // "Periode DU : ................. AU : " followed by the end date.
                if (datedebut.HasValue)
                {
                    generalinfo += "Periode DU : " + datedebut.Value.ToShortDateString();
                }
                else
                {
                    generalinfo += "Periode DU : .................";
                }

                if (datefin.HasValue)
                {
                    generalinfo += " AU : " + datefin.Value.ToShortDateString();
                }
                else
                {
                    generalinfo += " AU : .................";
                }

                mydataclass.journalproduits = myjournalproduits;

                var psite = Lookupsite.Where(x => x.siteid == Mysiteid).FirstOrDefault();
                if (psite != null)
                {
                    mydataclass.paramstring = psite.libelle;
                }
                // p starts at 1, so the first selected site gives p = 2 and fills paramstring2,
                // matching the slot numbering used by generer. A fifth or later site gives p above
                // 5 and sets no label.
                int p = 1;
                foreach (var ss in Selectedsites)
                {
                    p += 1;
                    var ist = sites.Where(x => x.siteid == (int)ss).FirstOrDefault();
                    if (p == 2)
                    {
                        mydataclass.paramstring2 = ist.libelle;
                    }
                    else if (p == 3)
                    {
                        mydataclass.paramstring3 = ist.libelle;
                    }
                    else if (p == 4)
                    {
                        mydataclass.paramstring4 = ist.libelle;
                    }
                    else if (p == 5)
                    {
                        mydataclass.paramstring5 = ist.libelle;
                    }

                }


                mycalcul.ShowReport(mydataclass, "journalreassort");

            }
            catch (Exception ex)
            {
                DXMessageBox.Show(ex.Message);
            }



        }

        [Command]
        public void generer(Object obj)
        {
            try
            {
                // Nothing is done without a current site and at least one destination.
                if (Mysiteid == 0 || Selectedsites == null || !Selectedsites.Any())
                {
                    return;
                }

                if (DXMessageBox.Show("Confirmation", "Voulez vous générer bon transfert ?", System.Windows.MessageBoxButton.YesNo) ==
                    System.Windows.MessageBoxResult.No)
                {
                    return;
                }
                int p = 1;
                decimal qtet;
                qtet = 0;

                // When mode index 0 is selected, rejects the whole operation if any row's four
                // transfer quantities add up to more than qtestock. For example, stock 10 with 6
                // and 5 asked for two sites fails. Other mode values skip this check.
                if (SelectedMode0Index == 0)
                {
                    var vv = detjournalproduits.Where(x => x.qtestock < x.qtetrans2 + x.qtetrans3 + x.qtetrans4 + x.qtetrans5).FirstOrDefault();
                    if (vv != null)
                    {
                        DXMessageBox.Show(vv.produit.produitlibelle + "\r\nQte à transferer dépasse la quantité disponible");
                        return;
                    }
                }


                List<journalproduit> ll = new List<journalproduit>();

                // Uses a separate context so the transaction does not involve the long-lived
                // mycontext. All transfer documents for all sites are committed together or rolled
                // back together.
                using (departmentContext mydepartmentcontext = new departmentContext())
                {
                    try
                    {
                        mydepartmentcontext.Database.BeginTransaction();
                        // Each selected site gets its own transfer document, built from the rows
                        // whose matching qtetrans slot is above zero. Rows are sorted by product
                        // code and then supplier, which sets the ordre numbering of the lines.
                        foreach (var ss in Selectedsites)
                        {
                            p += 1;

                            int siterecipient = (int)(ss);

                            ll = new List<journalproduit>();

                            if (p == 2)
                            {
                                ll = detjournalproduits.Where(x => x.qtetrans2 > 0).OrderBy(x => x.produit.produitcode).ThenBy(x => x.fournisseurid).ToList();
                            }
                            else if (p == 3)
                            {
                                ll = detjournalproduits.Where(x => x.qtetrans3 > 0).OrderBy(x => x.produit.produitcode).ThenBy(x => x.fournisseurid).ToList();
                            }
                            else if (p == 4)
                            {
                                ll = detjournalproduits.Where(x => x.qtetrans4 > 0).OrderBy(x => x.produit.produitcode).ThenBy(x => x.fournisseurid).ToList();
                            }
                            else if (p == 5)
                            {
                                ll = detjournalproduits.Where(x => x.qtetrans5 > 0).OrderBy(x => x.produit.produitcode).ThenBy(x => x.fournisseurid).ToList();
                            }

                            // A site with no positive quantities gets no document at all.
                            if (ll != null && ll.Any())
                            {
                                // bontransfert.Getnumber receives the current year and site to
                                // produce the document number.
                                var mybrt = mydepartmentcontext.bontransferts.Add(new bontransfert
                                {
                                    siteid = Mysiteid,
                                    siterecepteurid = siterecipient,

                                    datedebut = DateTime.Now,
                                    datefin = DateTime.Now,

                                    bontransfertdate = DateTime.Now,
                                    bontransfertnumero = bontransfert.Getnumber(mydepartmentcontext.bontransferts,DateTime.Now.Year,Mysiteid)

                                });
                                // Saves the header right away so the database assigns
                                // bontransfertid before the detail lines refer to it. This happens
                                // inside the open transaction, so a later failure still rolls it
                                // back.
                                mydepartmentcontext.SaveChanges();
                                // i numbers the lines within this document only, starting at 1.
                                int i = 0;


                                foreach (var l in ll)
                                {
                                    if (p == 2)
                                    {
                                        qtet = l.qtetrans2;
                                    }
                                    else if (p == 3)
                                    {
                                        qtet = l.qtetrans3;
                                    }
                                    else if (p == 4)
                                    {
                                        qtet = l.qtetrans4;
                                    }
                                    else if (p == 5)
                                    {
                                        qtet = l.qtetrans5;
                                    }

                                    if (qtet > 0)
                                    {
                                        i += 1;
                                        // Unit price is the purchase price less its purchase
                                        // discount. For example, ht_achat 100 with remise_achat 10
                                        // gives 100 × 0.9 = 90.
                                        decimal pu = l.produit.ht_achat * (1 - l.produit.remise_achat / 100);
                                        decimal pttc = l.produit.ttc_achat;

                                        decimal tva = l.produit.tvaachat;
                                        decimal tv1 = l.produit.dcachat;
                                        decimal tv2 = l.produit.fodecachat;

                                        // With the sale-price setting on, the sale HT, TTC and
                                        // both sale taxes replace the purchase values, but tva
                                        // keeps the purchase rate tvaachat.
                                        if (mydbinit.transfertprixvente)
                                        {
                                            pu = l.produit.ht_vente;
                                            pttc = l.produit.ttc_vente;
                                            tv1 = l.produit.dcvente;
                                            tv2 = l.produit.fodecvente;
                                        }

                                        // Both extra taxes are percentages of the line HT. The VAT
                                        // is taken on HT plus those two percentages. For example,
                                        // pu 90, qtet 2, tv1 1, tv2 1, tva 19 gives vtaxe1 1.8 and
                                        // vtva 180 × 1.02 × 0.19 = 34.884.
                                        decimal vtv1 = pu * qtet * tv1 / 100;
                                        decimal vtv2 = pu * qtet * tv2 / 100;
                                        decimal vttva = (pu * qtet * (1 + (tv1 + tv2) / 100)) * tva / 100;

                                        // The discount is stored as 0, so the net totals equal the
                                        // gross totals. TTC totals use the stored unit TTC instead
                                        // of recomputing it from the taxes.
                                        mydepartmentcontext.detbontransferts.Add(new detbontransfert
                                        {
                                            ordre = i,

                                            bontransfertid= mybrt.Entity.bontransfertid,

                                            siteid = Mysiteid,
                                            siterecepteurid = siterecipient,

                                            date = DateTime.Now,

                                            qte = qtet,

                                            produitid = l.produitid,

                                            taxefamilleid = l.produit.taxefamilleid,

                                            tva = tva,

                                            taxe1 = tv1,
                                            taxe2 = tv2,

                                            vtva = vttva,
                                            vtaxe1 = vtv1,
                                            vtaxe2 = vtv2,

                                            ht = pu,
                                            ttc = pttc,

                                            remise = 0,

                                            totalht = pu * qtet,
                                            totalhtnet = pu * qtet,
                                            totalttc = pttc * qtet,
                                            totalttcnet = pttc * qtet




                                        });
                                    }

                                }



                            }

                        }


                        // Saves all detail lines from every site in one call, then commits. Any
                        // exception before the commit reaches the catch, which rolls back headers
                        // and lines alike.
                        mydepartmentcontext.SaveChanges();
                        mydepartmentcontext.Database.CommitTransaction();

                        DXMessageBox.Show("Operation effctuée  avec sussés");

                        // The rows are cleared only after a successful commit, so a failed run
                        // leaves the entered quantities in place for another try.
                        detjournalproduits.Clear();

                    }
                    catch (Exception exd)
                    {
                        mydepartmentcontext.Database.RollbackTransaction();
                        DXMessageBox.Show(exd.Message);


                    }

                }





            }
            catch (Exception ex)
            {
                DXMessageBox.Show(ex.Message);
            }



        }

        /// <summary>
        /// Puts the same quantity Myqteremplir into the transfer slot of each selected site on
        /// every row. Slots for sites that are not selected keep their old values.
        /// </summary>
        [Command]
        public void Remplir(Object obj)
        {
            try
            {

                if (Myqteremplir <= 0)
                {
                    DXMessageBox.Show("Qte non valide");
                    return;
                }

                if (Mysiteid == 0 || Selectedsites == null || !Selectedsites.Any())
                {
                    return;
                }

                int p = 0;
                decimal qtet;
                qtet = 0;


                foreach (var x in detjournalproduits)
                {
                    // p is reset for each row so slot numbering starts again at 2 for the first
                    // selected site.
                    p = 1;

                    qtet = Myqteremplir;

                    foreach (var ss in Selectedsites)
                    {
                        p += 1;

                        if (p == 2)
                        {
                            x.qtetrans2 = qtet;
                        }
                        else if (p == 3)
                        {
                            x.qtetrans3 = qtet;
                        }
                        else if (p == 4)
                        {
                            x.qtetrans4 = qtet;
                        }
                        else if (p == 5)
                        {
                            x.qtetrans5 = qtet;
                        }

                    }


                }

                // Refreshes the grid because the rows are changed in place and may not raise their
                // own change notices.
                RaisePropertyChanged("detjournalproduits");
                mygrid.RefreshData();


            }
            catch (Exception ex)
            {
                DXMessageBox.Show(ex.Message);
            }



        }

        /// <summary>
        /// Splits each row's stock evenly across the selected sites. With one site, the whole stock
        /// goes to that site.
        /// </summary>
        [Command]
        public void Remplirtous(Object obj)
        {
            try
            {

                if (Mysiteid == 0 || Selectedsites == null || !Selectedsites.Any())
                {
                    return;
                }

                int p = 0;
                decimal qtestock;
                decimal qtet;
                qtet = 0;


                foreach (var x in detjournalproduits)
                {
                    p = 1;
                    qtestock = x.qtestock;

                    // Convert.ToInt32 on a decimal rounds to the nearest integer, and exact halves
                    // go to the even value. Stock 10 over 3 sites gives 3 each, and stock 5 over 2
                    // sites gives 2 each. The divisor is the full count of selected sites, even
                    // though only four slots exist.
                    if (Selectedsites.Count > 1)
                        qtet = Convert.ToInt32(qtestock / Selectedsites.Count);
                    else
                        qtet = qtestock;

                    foreach (var ss in Selectedsites)
                    {
                        p += 1;

                        if (p == 2)
                        {
                            x.qtetrans2 = qtet;
                        }
                        else if (p == 3)
                        {
                            x.qtetrans3 = qtet;
                        }
                        else if (p == 4)
                        {
                            x.qtetrans4 = qtet;
                        }
                        else if (p == 5)
                        {
                            x.qtetrans5 = qtet;
                        }

                    }


                }

                RaisePropertyChanged("detjournalproduits");
                mygrid.RefreshData();


            }
            catch (Exception ex)
            {
                DXMessageBox.Show(ex.Message);
            }



        }

        /// <summary>
        /// Proposes, for each selected site, transferring exactly what that site sold: qtesorN is
        /// copied into qtetransN for the same slot.
        /// </summary>
        [Command]
        public void Remplirvendu(Object obj)
        {
            try
            {
                if (Mysiteid == 0 || Selectedsites == null || !Selectedsites.Any())
                {
                    return;
                }

                int p = 0;

                foreach (var x in detjournalproduits)
                {
                    p = 1;
                    foreach (var ss in Selectedsites)
                    {
                        p += 1;

                        if (p == 2)
                        {
                            x.qtetrans2 = x.qtesor2;
                        }
                        else if (p == 3)
                        {
                            x.qtetrans3 = x.qtesor3;
                        }
                        else if (p == 4)
                        {
                            x.qtetrans4 = x.qtesor4;
                        }
                        else if (p == 5)
                        {
                            x.qtetrans5 = x.qtesor5;
                        }

                    }


                }

                RaisePropertyChanged("detjournalproduits");
                mygrid.RefreshData();


            }
            catch (Exception ex)
            {
                DXMessageBox.Show(ex.Message);
            }



        }

        public virtual DateTime? Mydatelivraison { get; set; }

        private static ProgressDialog pb = null;

        /// <summary>
        /// Closes the screen by removing its "reassortView" entry from the default menu. Any error
        /// is ignored.
        /// </summary>
        [Command]
        public void MyClose(Object obj)
        {
            try
            {
                DevAVDbViewModel.DefaultMenu.RemoveByid("reassortView");

            }
            catch (Exception ex)
            {
            }

        }

        private DevExpress.Xpf.Grid.GridControl mygrid;

        /// <summary>
        /// Keeps the first non-null grid passed in, and later calls do not replace it. The Print
        /// and fill commands depend on this having run first.
        /// </summary>
        [Command]
        public void loadgrid(Object obj)
        {
            try
            {
                if (obj != null)
                {
                    if (mygrid == null)
                    {
                        mygrid = (DevExpress.Xpf.Grid.GridControl)obj;
                    }



                }

            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// generer checks this value: 0 turns on the stock check before documents are written.
        /// </summary>
        public int SelectedMode0Index { get; set; }
        public int SelectedModeIndex { get; set; }

        private ObservableCollection<journalproduit> _detjournalproduits;

        private ObservableCollection<TestData> _SelectedItems;

        private ObservableCollection<TestData> _SelectedbrItems;

        private bool selectAllItems = false;

        private bool selectbrAllItems = false;

        private ObservableCollection<ParentTestData> _SelectedfactItems;

    }

}
