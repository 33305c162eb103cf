/*
 * Lists supplier invoices and supplier credit notes that exist for the current site in the context
 * built with departmentContext(true) but are not yet in the context built with the parameterless
 * constructor, and copies the rows the user ticks from the first into the second. Consulter fills
 * Data with invoices and then calls Consulterbr to fill Databr with credit notes. Each list is
 * filtered by date range, optional supplier, positive total and absence of the same id in the
 * target, and its totals are summed. Confirmer and Confirmerbr walk the ticked rows inside one
 * transaction on the target, copying any missing supplier and product (and, for invoices, family
 * and sub-family) before the header and its lines. They then commit and call Consulter, so
 * imported rows drop out of both lists; the static progress dialog is shared by both imports.
 */
using DevExpress.Mvvm;
using DevExpress.Mvvm.DataAnnotations;
using Galvalia.Model;
using Galvalia.ViewModels;
using Galvalia.Views;
using Microsoft.EntityFrameworkCore;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;

namespace Galvalia.Views
{
    /// <summary>
    /// Change notification comes from ViewModelBase's RaisePropertyChanged; auto-properties such as
    /// Data and the totals do not notify by themselves, so the methods that set them raise the
    /// notification explicitly.
    /// </summary>
    public class importffactureViewModel : ViewModelBase
    {
        /// <summary>
        /// Backing field for mycontext; stays null until mycontext is first read.
        /// </summary>
        private departmentContext _context;
        private fournisseur _Selectedfournisseur;
        /// <summary>
        /// Static, so a single dialog reference is shared by every instance; each import replaces
        /// it and closes it in its finally block.
        /// </summary>
        private static ProgressDialog pb;
        /// <summary>
        /// Created on first read and then reused for every listing query and the supplier lookup;
        /// MyClose disposes it.
        /// </summary>
        protected departmentContext mycontext
        {
            get
            {
                return this._context ?? (this._context = new departmentContext(true));
            }
            set
            {
                this._context = value;
                this.RaisePropertyChanged("mycontext");
            }

        }
        /// <summary>
        /// Nullable: a null start or end date removes that bound from the listing filters.
        /// </summary>
        public virtual DateTime? datedebut
        {
            get;
            set;
        }
        public virtual DateTime? datefin
        {
            get;
            set;
        }
        /// <summary>
        /// Supplier id compared by the listing filters; it only applies while Selectedfournisseur
        /// is non-null.
        /// </summary>
        public virtual long Myfournisseurid
        {
            get;
            set;
        }

        /// <summary>
        /// Only whether this is non-null matters to the listing queries: when it is set they filter
        /// on Myfournisseurid, not on this object's id. Notification fires only when the reference
        /// changes.
        /// </summary>
        public fournisseur Selectedfournisseur { 
            get
            {
                return _Selectedfournisseur;
            }
            set
            {
                if (_Selectedfournisseur != value)
                {
                    _Selectedfournisseur = value;
                    RaisePropertyChanged("Selectedfournisseur");
                }
            }
        } 

        public decimal Myvalmin { get; set; }
        public decimal Myvalmax { get; set; }
        /// <summary>
        /// Invoice list totals recomputed by Consulter; the br-suffixed properties below hold the
        /// same totals for the credit-note list filled by Consulterbr.
        /// </summary>
        public decimal Mytotligne { get; set; }

        public decimal Mytotht { get; set; }
        public decimal Mytotttc { get; set; }

        public decimal Mytotlignebr { get; set; }

        public decimal Mytothtbr { get; set; }
        public decimal Mytotttfbr { get; set; }

        private ObservableCollection<fournisseur> _LookUpfournisseurs = new ObservableCollection<fournisseur>();
        public importffactureViewModel()
        {
            // Both bounds start at today's date, so the first listing covers only today's
            // documents until the user widens the range.
            this.datedebut = DateTime.Now.Date;
            this.datefin = DateTime.Now.Date;
            // A configured bound of zero or less falls back to the fixed default, e.g. maxcfacture
            // 0 gives 4990, while mincfacture 250 stays 250.
            Myvalmax = mydbinit.maxcfacture > 0 ? mydbinit.maxcfacture : 4990;
            Myvalmin = mydbinit.mincfacture > 0 ? mydbinit.mincfacture : 100;
        }

        #region Commands

        /// <summary>
        /// Imports the ticked invoices; nothing happens when the list is missing or empty, when no
        /// row is ticked, or when the user answers No.
        /// </summary>
        [Command]
        public void Confirmer(object args)
        {
            try
            {
                if (Data == null || !Data.Any())
                    return;
                if (!Data.Where(x => x.IsSelected).Any())
                    return;
                // Only an explicit No cancels; any other dialog result goes on with the import.
                if (
                    DXMessageBox.Show("Confirmation", "Voulez vous confirmer ?", MessageBoxButton.YesNo) ==
                    MessageBoxResult.No)
                {
                    return;
                }
                pb = new ProgressDialog();
                // The range is set from the whole list size, while i below counts only ticked rows
                // already processed, e.g. 10 listed with 3 ticked reports 0, 1 and 2.
                pb.SetProgressProprity(1, Data.Count, false);
                pb.Show();
                int i = 0;
                // Source context read by the import, separate from mycontext; dpc is the target
                // that receives the copies and is disposed at the end of the using block.
                var _mycontext = new departmentContext(true);
                using (departmentContext dpc = new departmentContext())
                {
                    try
                    {
                        // Every SaveChanges below runs inside this one transaction, so a failure
                        // on any invoice rolls back all invoices of this run, not only the current
                        // one.
                        dpc.Database.BeginTransaction();
                        foreach (var ff in Data.Where(x => x.IsSelected))
                        {
                            pb.UpdateProgress(i);


                            // This query goes to the database, which does not see unsaved
                            // additions; saving right after the add lets a later ticked invoice
                            // from the same supplier find it here instead of adding it twice.
                            if (dpc.fournisseurs.Where(x => x.fournisseurid == ff.fournisseurid).FirstOrDefault() == null)
                            {
                                var fr = _mycontext.fournisseurs.Where(x => x.fournisseurid == ff.fournisseurid).FirstOrDefault();
                                if (fr != null)
                                {
                                    // A new object with the listed fields is built instead of
                                    // adding the source entity, which the source context is
                                    // tracking.
                                    dpc.fournisseurs.Add(new fournisseur
                                    {
                                        fournisseurid = fr.fournisseurid,
                                        fournisseurcode = fr.fournisseurcode,
                                        nom = fr.nom,
                                        mf = fr.mf,
                                        rc = fr.rc,
                                        tel = fr.tel,
                                        adressefacturation = fr.adressefacturation,
                                        adresselivraison = fr.adresselivraison,
                                        fax = fr.fax,
                                        modepieceid = fr.modepieceid
                                    });
                                    dpc.SaveChanges();
                                }
                            }
                            // The header keeps the source id, which is the key Consulter matches
                            // to hide invoices already imported. totalbrutht takes the row's
                            // totalht, itself filled from the source totalbrutht, and the site
                            // comes from the current site rather than from the row.
                            dpc.ffactures.Add(new ffacture
                            {
                                ffactureid = ff.id,
                                fournisseurid = ff.fournisseurid,
                                ffacturenumero = ff.numero,
                                ffacturedate = ff.date,
                                totalbrutht = ff.totalht,
                                siteid = mydbinit.mysite.siteid,
                                droittimbre = ff.droittimbre
                            });
                            // The header is saved before any of its lines is added.
                            dpc.SaveChanges();
                            // Lines are read from the source context by invoice id and current
                            // site.
                            foreach (var dd in _mycontext.detffactures.Where(x => x.ffactureid == ff.id && x.siteid == mydbinit.mysite.siteid))
                            {
                                // Saved per product for the same reason as the supplier: when two
                                // lines share a product, the second must see the first insert
                                // through this database query.
                                if (dpc.produits.Where(x => x.produitid == dd.produitid).FirstOrDefault() == null)
                                {
                                    var produitorigine =
                                        _mycontext.produits.Where(x => x.produitid == dd.produitid).FirstOrDefault();


                                    if (produitorigine != null)
                                    {
                                        // Family and sub-family are checked only when the product
                                        // itself is missing; they are written by the product's
                                        // SaveChanges below, so a later product in the same family
                                        // finds it.
                                        if (dpc.familles.Where(x => x.familleid == produitorigine.familleid)
                                                .FirstOrDefault() == null)
                                        {
                                            var facille = _mycontext.familles
                                                .Where(x => x.familleid == produitorigine.familleid).FirstOrDefault();
                                            // Unlike the supplier and product, the entity object
                                            // loaded from the source context is added as it is,
                                            // not a copy.
                                            if (facille != null) dpc.familles.Add(facille);
                                        }

                                        if (dpc.sousfamilles.Where(x => x.sousfamilleid == produitorigine.sousfamilleid)
                                                 .FirstOrDefault() == null)
                                        {
                                            var sousfamille = _mycontext.sousfamilles
                                                .Where(x => x.sousfamilleid == produitorigine.sousfamilleid)
                                                .FirstOrDefault();
                                            if (sousfamille != null) dpc.sousfamilles.Add(sousfamille);
                                        }
                                        // Copies the listed product fields into a new object, as
                                        // for the supplier above.
                                        dpc.produits.Add(new produit
                                        {
                                            produitid = produitorigine.produitid,
                                            produitcode = produitorigine.produitcode,
                                            produitlibelle = produitorigine.produitlibelle,
                                            produitlibellecourt = produitorigine.produitlibellecourt,
                                            typeproduitid = produitorigine.typeproduitid,
                                            familleid = produitorigine.familleid,
                                            sousfamilleid = produitorigine.sousfamilleid,
                                            reference = produitorigine.reference,
                                            uniteid = produitorigine.uniteid,
                                            ht_achat = produitorigine.ht_achat,
                                            ttc_achat = produitorigine.ttc_achat,
                                            ht_vente = produitorigine.ht_vente,
                                            ht_vente2 = produitorigine.ht_vente2,
                                            ttc_vente = produitorigine.ttc_vente,
                                            ttc_vente2 = produitorigine.ttc_vente2,
                                            fodecachat = produitorigine.fodecachat,
                                            dcachat = produitorigine.dcachat,
                                            fodecvente = produitorigine.fodecvente,
                                            dcvente = produitorigine.dcvente,
                                            tvaachat = produitorigine.tvaachat,
                                            tvavente = produitorigine.tvavente,
                                            taxefamilleid = produitorigine.taxefamilleid,
                                            barcode2 = produitorigine.barcode2,
                                        });
                                        dpc.SaveChanges();
                                    }
                                }

                                // Tax amounts are recomputed from totalhtnet, with tva applied to
                                // the base plus both taxes: totalhtnet 100, taxe1 1, taxe2 0 and
                                // tva 19 give vtaxe1 1, vtaxe2 0 and vtva 100 × 1.01 × 0.19 =
                                // 19.19. The other amounts are copied unchanged.
                                dpc.detffactures.Add(new detffacture
                                {
                                    ffactureid = ff.id,
                                    siteid = dd.siteid,
                                    produitid = dd.produitid,
                                    description = dd.description,
                                    ht = dd.ht,
                                    ttc = dd.ttc,
                                    qte = dd.qte,
                                    remise = dd.remise,
                                    taxe1 = dd.taxe1,
                                    vtaxe1 = dd.totalhtnet * dd.taxe1 / 100,
                                    taxe2 = dd.taxe2,
                                    vtaxe2 = dd.totalhtnet * dd.taxe2 / 100,
                                    tva = dd.tva,
                                    vtva = dd.totalhtnet * (1 + (dd.taxe1 + dd.taxe2) / 100) * (dd.tva / 100),
                                    taxefamilleid =  dd.taxefamilleid,
                                    totalht = dd.totalht,
                                    totalhtnet = dd.totalhtnet,
                                    totalttc = dd.totalttc,
                                    totalttcnet = dd.totalttcnet
                                });
                            }
                            // Writes this invoice's lines; i then moves the progress on to the
                            // next ticked row.
                            dpc.SaveChanges();
                            i++;
                        }
                        // Reached only when every ticked invoice was written; Consulter then
                        // reloads both lists, so the imported ids no longer appear.
                        dpc.Database.CommitTransaction();
                        DXMessageBox.Show("Information", "Import Terminé avec sussés");
                        Consulter(null);
                    }
                    catch (Exception ee)
                    {
                        // Undoes every write of this run, including suppliers, families and
                        // products copied for earlier invoices.
                        dpc.Database.RollbackTransaction();
                        DXMessageBox.Show(ee.Message);
                    }
                }
            }
            catch (Exception ee)
            {
                // Catches failures outside the transaction, such as those raised while creating
                // the dialog or the contexts.
                DXMessageBox.Show(ee.Message);
            }
            finally
            {

                // Closes the dialog on every exit from the try block, success or failure.
                if (pb != null)
                    pb.Close();
            }
        }
        
        /// <summary>
        /// Same flow as Confirmer for the ticked credit notes in Databr, writing favoir headers and
        /// detfavoir lines; unlike Confirmer it copies missing products without checking their
        /// family and sub-family.
        /// </summary>
        [Command]
        public void Confirmerbr(object args)
        {
            try
            {
                if (Databr == null || !Databr.Any())
                    return;
                if (!Databr.Where(x => x.IsSelected).Any())
                    return;
                if (
                    DXMessageBox.Show("Confirmation", "Voulez vous générer des avoirs ?", MessageBoxButton.YesNo) ==
                    MessageBoxResult.No)
                {
                    return;
                }
                // The dialog range comes from the full Databr size; i counts only the ticked rows
                // already processed.
                pb = new ProgressDialog();
                pb.SetProgressProprity(1, Databr.Count, false);
                pb.Show();
                int i = 0;
                // Fresh source context for this import, separate from mycontext; dpc below is the
                // target.
                var _mycontext = new departmentContext(true);
                using (departmentContext dpc = new departmentContext())
                {
                    try
                    {
                        // One transaction covers all ticked credit notes, so one failure rolls
                        // back the whole run.
                        dpc.Database.BeginTransaction();
                        foreach (var ff in Databr.Where(x => x.IsSelected))
                        {
                            pb.UpdateProgress(i);


                            // Supplier copy, saved at once so a later credit note from the same
                            // supplier finds it through this database query.
                            if (dpc.fournisseurs.Where(x => x.fournisseurid == ff.fournisseurid).FirstOrDefault() == null)
                            {
                                var fr = _mycontext.fournisseurs.Where(x => x.fournisseurid == ff.fournisseurid).FirstOrDefault();
                                if (fr != null)
                                {
                                    dpc.fournisseurs.Add(new fournisseur
                                    {
                                        fournisseurid = fr.fournisseurid,
                                        fournisseurcode = fr.fournisseurcode,
                                        nom = fr.nom,
                                        mf = fr.mf,
                                        rc = fr.rc,
                                        tel = fr.tel,
                                        adressefacturation = fr.adressefacturation,
                                        adresselivraison = fr.adresselivraison,
                                        fax = fr.fax,
                                        modepieceid = fr.modepieceid
                                    });
                                    dpc.SaveChanges();
                                }
                            }
                            // The header keeps the source id, which Consulterbr matches against
                            // the target to hide the credit note after import; the site is the
                            // current site.
                            dpc.favoirs.Add(new favoir
                            {
                                favoirid = ff.id,
                                fournisseurid = ff.fournisseurid,
                                favoirnumero = ff.numero,
                                favoirdate = ff.date,
                                totalbrutht = ff.totalht,
                                siteid = mydbinit.mysite.siteid,
                                droittimbre = ff.droittimbre
                            });
                            dpc.SaveChanges();
                            // Lines are taken by credit note id and current site; their tax
                            // amounts are recomputed below exactly as for invoice lines.
                            foreach (var dd in _mycontext.detfavoirs.Where(x => x.favoirid == ff.id && x.siteid == mydbinit.mysite.siteid))
                            {
                                if (dpc.produits.Where(x => x.produitid == dd.produitid).FirstOrDefault() == null)
                                {
                                    var produitorigine =
                                        _mycontext.produits.Where(x => x.produitid == dd.produitid).FirstOrDefault();
                                    if (produitorigine != null)
                                    {
                                        dpc.produits.Add(new produit
                                        {
                                            produitid = produitorigine.produitid,
                                            produitcode = produitorigine.produitcode,
                                            produitlibelle = produitorigine.produitlibelle,
                                            produitlibellecourt = produitorigine.produitlibellecourt,
                                            typeproduitid = produitorigine.typeproduitid,
                                            familleid = produitorigine.familleid,
                                            sousfamilleid = produitorigine.sousfamilleid,
                                            reference = produitorigine.reference,
                                            uniteid = produitorigine.uniteid,
                                            ht_achat = produitorigine.ht_achat,
                                            ttc_achat = produitorigine.ttc_achat,
                                            ht_vente = produitorigine.ht_vente,
                                            ht_vente2 = produitorigine.ht_vente2,
                                            ttc_vente = produitorigine.ttc_vente,
                                            ttc_vente2 = produitorigine.ttc_vente2,
                                            fodecachat = produitorigine.fodecachat,
                                            dcachat = produitorigine.dcachat,
                                            fodecvente = produitorigine.fodecvente,
                                            dcvente = produitorigine.dcvente,
                                            tvaachat = produitorigine.tvaachat,
                                            tvavente = produitorigine.tvavente,
                                            taxefamilleid =  produitorigine.taxefamilleid,
                                            barcode2 = produitorigine.barcode2,
                                        });
                                        // Saved per product so a later line with the same product
                                        // finds it through the query above.
                                        dpc.SaveChanges();
                                    }
                                }
                                dpc.detfavoirs.Add(new detfavoir
                                {
                                    favoirid = ff.id,
                                    siteid = dd.siteid,
                                    produitid = dd.produitid,
                                    description = dd.description,
                                    ht = dd.ht,
                                    ttc = dd.ttc,
                                    qte = dd.qte,
                                    remise = dd.remise,
                                    taxe1 = dd.taxe1,
                                    vtaxe1 = dd.totalhtnet * dd.taxe1 / 100,
                                    taxe2 = dd.taxe2,
                                    vtaxe2 = dd.totalhtnet * dd.taxe2 / 100,
                                    tva = dd.tva,
                                    vtva = dd.totalhtnet * (1 + (dd.taxe1 + dd.taxe2) / 100) * (dd.tva / 100),
                                    taxefamilleid = dd.taxefamilleid,
                                    totalht = dd.totalht,
                                    totalhtnet = dd.totalhtnet,
                                    totalttc = dd.totalttc,
                                    totalttcnet = dd.totalttcnet
                                });
                            }
                            dpc.SaveChanges();
                            i++;
                        }
                        // Consulter also calls Consulterbr, so both lists are refreshed after the
                        // commit.
                        dpc.Database.CommitTransaction();
                        DXMessageBox.Show("Information", "Import avoir Terminé avec sussés");
                        Consulter(null);
                    }
                    catch (Exception ee)
                    {
                        // Rolls back every credit note, supplier and product written in this run.
                        dpc.Database.RollbackTransaction();
                        DXMessageBox.Show(ee.Message);
                    }
                }
            }
            catch (Exception ee)
            {
                DXMessageBox.Show(ee.Message);
            }
            finally
            {

                if (pb != null)
                    pb.Close();
            }
        }


        /// <summary>
        /// Removes this view's entry from the default menu and disposes the shared context; any
        /// exception is swallowed, so closing never reports an error.
        /// </summary>
        [Command]
        public void MyClose(object obj)
        {
            try
            {
                DevAVDbViewModel.DefaultMenu.RemoveByid("importffactureView");

                this.mycontext.Dispose();
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Rebuilds the invoice list and its totals, then refreshes the credit-note list through
        /// Consulterbr; any error is shown in a message box.
        /// </summary>
        [Command]
        public void Consulter(object args)
        {
            try
            {
                DateTime? datedepart = datedebut;
                // Time of day is stripped so the comparisons below work on whole days; the end
                // bound is inclusive, so a range ending on a day still includes invoices dated
                // late that day.
                if (datedebut.HasValue) datedepart = datedebut.Value.Date;

                DateTime? mydatefin = datefin;
                if (datefin.HasValue) mydatefin = datefin.Value.Date;

                mycontext.fournisseurs.AsNoTracking().Select(x => new fournisseur
                {
                    fournisseurid = x.fournisseurid,
                    nom = x.nom,
                    fournisseurcode = x.fournisseurcode
                }).ToList();
                // The supplier filter switches on whenever a supplier object is selected, but it
                // compares against Myfournisseurid.
                bool isfournisseur = false;
                if (Selectedfournisseur != null)
                    isfournisseur = true;

                departmentContext dplocal = new departmentContext();
                // Ids of every invoice already in the target context, across all sites; the query
                // below leaves out any source invoice whose id is in this list.
                List<long> lsfbls2 = dplocal.ffactures.AsNoTracking().Select(x => x.ffactureid).ToList();

                // Each optional bound collapses to true when its value is null, so a missing start
                // date, end date or supplier removes that condition; only invoices of the current
                // site with totalttc above zero are kept, and the rows returned by GetfactureInfo
                // are mapped to list rows.
                Data = new ObservableCollection<ParentTestData>(
                    ffacture.GetfactureInfo(mycontext.ffactures.AsNoTracking().Where(x => true && x.siteid == mydbinit.mysite.siteid && !lsfbls2.Contains(x.ffactureid) && x.totalttc > 0 && (datedepart != null ? x.ffacturedate.Date >= datedepart : true == true) && (mydatefin != null ? x.ffacturedate.Date <= mydatefin : true == true) && (isfournisseur ? x.fournisseurid == Myfournisseurid : true)))
                    .Select(l1 => new ParentTestData
                    {
                        id = l1.ffactureid,
                        totalht = l1.totalbrutht,
                        totalhtnet = l1.totalnetht,
                        remise = l1.remise,
                        totaltva = l1.totaltva,
                        totalfodec = l1.totalfodec,
                        totaldc = l1.totaldc,
                        totalttc = l1.totalttc,
                        date = l1.ffacturedate,
                        raison = l1.fournisseur.nom,
                        fournisseurid = l1.fournisseurid,
                        fournisseurcode = l1.fournisseur.fournisseurcode,
                        numero = l1.ffacturenumero,
                        droittimbre = l1.droittimbre
                    }));
                // Data is a plain auto-property, so the binding learns of the new collection only
                // through this call.
                RaisePropertyChanged("Data");
                // A missing or empty result resets all three totals to zero instead of keeping the
                // previous figures.
                if (Data != null && Data.Any())
                {
                    Mytotligne = mycalcul.Count(Data);
                    // The HT total sums the net amounts, not the gross totalht shown per row.
                    Mytotht = Data.Sum(x => x.totalhtnet);
                    Mytotttc = Data.Sum(x => x.totalttc);
                }
                else
                {
                    Mytotligne = 0;
                    Mytotht = 0;
                    Mytotttc = 0;
                }
                RaisePropertyChanged("Mytotligne");
                RaisePropertyChanged("Mytotht");
                RaisePropertyChanged("Mytotttc");
                Consulterbr(null);
            }
            catch (Exception ex)
            {
                DXMessageBox.Show(ex.Message);
            }
        }


       /// <summary>
       /// Same listing as Consulter for credit notes, filling Databr and the br totals; it carries
       /// no Command attribute and runs at the end of Consulter.
       /// </summary>
       public void Consulterbr(object args)
        {
            try
            {
                DateTime? datedepart = datedebut;
                if (datedebut.HasValue) datedepart = datedebut.Value.Date;

                DateTime? mydatefin = datefin;
                 if (datefin.HasValue) mydatefin = datefin.Value.Date;

                mycontext.fournisseurs.AsNoTracking().Select(x => new fournisseur
                {
                    fournisseurid = x.fournisseurid,
                    nom = x.nom,
                    fournisseurcode = x.fournisseurcode
                }).ToList();
                bool isfournisseur = false;
                if (Selectedfournisseur != null)
                    isfournisseur = true;

                departmentContext dplocal = new departmentContext();
                // Credit note ids already in the target; matching source rows are left out, so
                // imported ones vanish on the next refresh.
                List<long> lsfbls2 = dplocal.favoirs.AsNoTracking().Select(x => x.favoirid).ToList();

                // Same filter as for invoices: null bounds become true, only the current site, and
                // totalttc above zero.
                Databr = new ObservableCollection<ParentTestData>(
                    favoir.GetfactureInfo(mycontext.favoirs.AsNoTracking().Where(x=>true && x.siteid == mydbinit.mysite.siteid && !lsfbls2.Contains(x.favoirid) && x.totalttc > 0 && (datedepart != null ? x.favoirdate.Date >= datedepart : true == true )&& (mydatefin != null ? x.favoirdate.Date <= mydatefin : true == true ) && (isfournisseur ? x.fournisseurid == Myfournisseurid : true)))
                    .Select(l1 => new ParentTestData
                    {
                        id = l1.favoirid,
                        totalht = l1.totalbrutht,
                        totalhtnet = l1.totalnetht,
                        remise = l1.remise,
                        totaltva = l1.totaltva,
                        totalfodec = l1.totalfodec,
                        totaldc = l1.totaldc,
                        totalttc = l1.totalttc,
                        date = l1.favoirdate,
                        raison = l1.fournisseur.nom,
                        fournisseurid = l1.fournisseurid,
                        fournisseurcode = l1.fournisseur.fournisseurcode,
                        numero = l1.favoirnumero,
                        droittimbre = l1.droittimbre
                    }));
                RaisePropertyChanged("Databr");
                // A missing or empty result zeroes the three br totals.
                if (Databr != null && Databr.Any())
                {
                    Mytotlignebr = mycalcul.Count(Databr);
                    Mytothtbr = Databr.Sum(x => x.totalhtnet);
                    Mytotttfbr = Databr.Sum(x => x.totalttc);
                }
                else
                {
                    Mytotlignebr = 0;
                    Mytothtbr = 0;
                    Mytotttfbr = 0;
                }
                RaisePropertyChanged("Mytotlignebr");
                RaisePropertyChanged("Mytothtbr");
                RaisePropertyChanged("Mytotttfbr");


            }
            catch (Exception ex)
            {
                DXMessageBox.Show(ex.Message);
            }
        }
        #endregion
        /// <summary>
        /// Each read queries the suppliers again through GetfournisseurInfo on mycontext and wraps
        /// them in a new collection; on an exception the lookup gets null.
        /// </summary>
        public ObservableCollection<fournisseur> LookUpfournisseurs
        {
            get
            {
                try
                {
                    return new ObservableCollection<fournisseur>(fournisseur.GetfournisseurInfo(this.mycontext.fournisseurs));
                }
                catch (Exception)
                {
                    return null;
                }
            }
            // Stores into _LookUpfournisseurs and notifies; the getter above builds its value from
            // the query instead of this field.
            set
            {
                _LookUpfournisseurs = value;
                RaisePropertyChanged("LookUpfournisseurs");
            }
        }
        /// <summary>
        /// Rows of the invoice list; Confirmer imports those whose IsSelected is true.
        /// </summary>
        public ObservableCollection<ParentTestData> Data { get; set; }
        /// <summary>
        /// Credit-note counterpart of Data, read by Confirmerbr.
        /// </summary>
        public ObservableCollection<ParentTestData> Databr { get; set; }

        private ObservableCollection<TestData> _SelectedItems;
        private ObservableCollection<TestData> _SelectedbrItems;

        public ObservableCollection<TestData> SelectedItems
        {
            get { return _SelectedItems; }
            set { _SelectedItems = value; RaisePropertyChanged("SelectedItems"); }
        }
        public ObservableCollection<TestData> SelectedbrItems
        {
            get { return _SelectedbrItems; }
            set { _SelectedbrItems = value; RaisePropertyChanged("SelectedbrItems"); }
        }


        private bool selectAllItems = false;
        private bool selectbrAllItems = false;
        /// <summary>
        /// Setting it ticks or unticks every row of Data, which must already be loaded because the
        /// loop reads it directly.
        /// </summary>
        public bool SelectAllItems
        {
            get { return selectAllItems; }
            set
            {
                selectAllItems = value;
                this.RaisePropertyChanged("SelectAllItems");

                foreach (var ord in this.Data)
                {
                    ord.IsSelected = value;
                }
            }
        }
        /// <summary>
        /// Setting it ticks or unticks every row of Databr, which must already be loaded by
        /// Consulterbr.
        /// </summary>
        public bool SelectbrAllItems
        {
            get { return selectbrAllItems; }
            set
            {
                selectbrAllItems = value;
                this.RaisePropertyChanged("SelectbrAllItems");

                foreach (var ord in this.Databr)
                {
                    ord.IsSelected = value;
                }
            }
        }

        private ObservableCollection<ParentTestData> _SelectedfactItems;
        public ObservableCollection<ParentTestData> SelectedfactItems
        {
            get { return _SelectedfactItems; }
            set { _SelectedfactItems = value; RaisePropertyChanged("SelectedfactItems"); }
        }
    }
}
