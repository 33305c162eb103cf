/*
 * Lists the fbl and fbr documents of the context built with true that are not yet in the context
 * built with no argument, and copies the ticked ones across, each supplier's batch becoming one
 * ffacture or favoir. Consulter filters the source by dates, supplier and positive totalttc, and
 * sums each document's current-site detail lines. It groups the documents per supplier into Data,
 * as ParentTestData parents with TestData children in DetData, then calls Consulterbr to build
 * Databr the same way for fbr. Confirmer and Confirmerbr write the ticked rows to the target in
 * one transaction, then call Consulter so the imported documents drop out of both lists.
 */
using DevExpress.Mvvm;
using DevExpress.Mvvm.DataAnnotations;
using DevExpress.Mvvm.POCO;
using Galvalia;
using Galvalia.Model;
using Galvalia.ViewModels;
using Microsoft.EntityFrameworkCore;
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Linq.Expressions;

namespace Galvalia.Views
{
    public partial class importachatViewModel : ViewModelBase
    {
        /// <summary>
        /// Built on first read with the argument true and kept in _context. It is the source for
        /// the supplier lookup and both searches, and MyClose disposes it.
        /// </summary>
        protected departmentContext mycontext
        {
            get { return _context ??= new departmentContext(true); }
            set
            {
                _context = value;
                RaisePropertyChanged("mycontext");
            }
        }

        /// <summary>
        /// Null until mycontext is first read or assigned.
        /// </summary>
        departmentContext _context;

        /// <summary>
        /// Both searches compare only the date part of these bounds. A null bound removes that side
        /// of the range filter, so two nulls list every date.
        /// </summary>
        public virtual DateTime? datedebut { get; set; }
        public virtual DateTime? datefin { get; set; }
        /// <summary>
        /// The searches filter on this value whenever Selectedfournisseur is non-null. They never
        /// read the id of the selected object itself.
        /// </summary>
        public virtual long Myfournisseurid { get; set; }
        /// <summary>
        /// Assigning the same reference returns before notifying. Only whether the value is null
        /// matters to the searches.
        /// </summary>
        public Model.fournisseur Selectedfournisseur
        {
            get { return _Selectedfournisseur; }
            set
            {
                if (_Selectedfournisseur == value)
                    return;
                _Selectedfournisseur = value;
                RaisePropertyChanged("Selectedfournisseur");
            }
        }
        Model.fournisseur _Selectedfournisseur;
        /// <summary>
        /// Set in the constructor from mydbinit, with fallbacks when the configured values are zero
        /// or below.
        /// </summary>
        public decimal Myvalmin { get; set; }
        public decimal Myvalmax { get; set; }
        /// <summary>
        /// Filled by Consulter from Data. Mytotligne comes from mycalcul.Count, and Mytotht and
        /// Mytotttc are the sums of the groups' totalhtnet and totalttc. They are plain
        /// auto-properties, so Consulter raises their notifications by hand.
        /// </summary>
        public decimal Mytotligne { get; set; }
        public decimal Mytotht { get; set; }
        public decimal Mytotttc { get; set; }
        /// <summary>
        /// The fbr counterparts of the three totals above, filled by Consulterbr from Databr in the
        /// same way.
        /// </summary>
        public decimal Mytotlignebr { get; set; }
        public decimal Mytothtbr { get; set; }
        public decimal Mytotttfbr { get; set; }
        /// <summary>
        /// Static, so every instance of this view model shares it. Each confirm command replaces it
        /// with a new dialog, and its finally block closes whichever dialog the field holds at that
        /// moment.
        /// </summary>
        static ProgressDialog pb;
        /// <summary>
        /// Both dates start at today's date, so the first search covers a single day.
        /// </summary>
        public importachatViewModel()
        {
            datedebut = DateTime.Now.Date;
            datefin = DateTime.Now.Date;
            // Each bound takes the mydbinit value when it is above zero and otherwise a fallback;
            // for example, maxcfacture 0 gives Myvalmax 4990 and mincfacture 250 gives Myvalmin
            // 250.
            Myvalmax = mydbinit.maxcfacture > 0 ? mydbinit.maxcfacture : 4990;
            Myvalmin = mydbinit.mincfacture > 0 ? mydbinit.mincfacture : 100;
        }

        ObservableCollection<Model.fournisseur> _LookUpfournisseurs = new ObservableCollection<Model.fournisseur>();
        public ObservableCollection<Model.fournisseur> LookUpfournisseurs
        {
            get
            {
                try
                {
                    // Each read queries the source fournisseurs again through
                    // fournisseur.GetfournisseurInfo and returns a new collection. Any exception
                    // yields null, so a failing lookup leaves the list empty instead of throwing.
                    return new ObservableCollection<Model.fournisseur>(Model.fournisseur.GetfournisseurInfo(mycontext.fournisseurs));
                }
                catch (Exception)
                {
                    return null;
                }
            }
            set
            {
                _LookUpfournisseurs = value;
                RaisePropertyChanged("LookUpfournisseurs");
            }
        }

        /// <summary>
        /// Replaced as a whole by Consulter, with one ParentTestData per supplier and its documents
        /// in DetData. The setter raises nothing, so Consulter raises Data itself.
        /// </summary>
        public ObservableCollection<ParentTestData> Data { get; set; }

        /// <summary>
        /// The fbr list, built by Consulterbr in the same shape as Data.
        /// </summary>
        public ObservableCollection<ParentTestData> Databr { get; set; }

        /// <summary>
        /// Imports the ticked rows of Data. A supplier is handled only when its parent row is
        /// ticked and at least one child is ticked, and unticked children are left out. All writes
        /// go through one target context in a single transaction, so a failure at any supplier
        /// undoes the whole run.
        /// </summary>
        [Command]
        public void Confirmer(object args)
        {
            try
            {
                if (Data == null || !Data.Any())
                    return;
                // This test looks only at parent ticks. A ticked parent with no ticked child
                // passes it, but the loop filter below skips that parent.
                if (!Data.Where(x => x.IsSelected).Any())
                    return;
                // Answering No returns before any dialog or context is created.
                if (DXMessageBox.Show("Confirmation", "Voulez vous générer des factures ?", System.Windows.MessageBoxButton.YesNo) == System.Windows.MessageBoxResult.No)
                    return;
                pb = new ProgressDialog();
                // The range is the number of listed suppliers. i starts at 0 and advances only for
                // suppliers that are actually imported.
                pb.SetProgressProprity(1, Data.Count, false);
                pb.Show();
                var i = 0;
                // Existing fournisseur, detfbl and produit rows are read from this source context,
                // and every write goes to new_context. Only new_context takes part in the
                // transaction.
                var OLD_context = new departmentContext(true);
                using (var new_context = new departmentContext())
                {
                    try
                    {
                        // Each SaveChanges below runs inside this transaction, and none of it
                        // becomes permanent until CommitTransaction.
                        new_context.Database.BeginTransaction();
                        foreach (var ff in Data.Where(x => x.IsSelected && x.DetData.Any(d => d.IsSelected)))
                        {
                            pb.UpdateProgress(i);
                            // A supplier missing from the target is copied with its source id and
                            // the listed fields. If it is also missing from the source, nothing is
                            // copied and the fbl rows are still added with that fournisseurid.
                            if (new_context.fournisseurs.Where(x => x.fournisseurid == ff.fournisseurid).FirstOrDefault() == null)
                            {
                                var local_fournisseur = OLD_context.fournisseurs.Where(x => x.fournisseurid == ff.fournisseurid).FirstOrDefault();
                                if (local_fournisseur != null)
                                {
                                    new_context.fournisseurs.Add(new fournisseur() { fournisseurid = local_fournisseur.fournisseurid, fournisseurcode = local_fournisseur.fournisseurcode, nom = local_fournisseur.nom, mf = local_fournisseur.mf, rc = local_fournisseur.rc, tel = local_fournisseur.tel, adressefacturation = local_fournisseur.adressefacturation, adresselivraison = local_fournisseur.adresselivraison, fax = local_fournisseur.fax, modepieceid = local_fournisseur.modepieceid });
                                    // Saved at once, so the supplier already exists in the target
                                    // when the fbl rows are saved.
                                    new_context.SaveChanges();
                                }
                            }

                            foreach (var cc in ff.DetData.Where(x => x.IsSelected))
                            {
                                // fblid keeps the source id cc.id. The number, date and totalht
                                // come from the grid row, not from the source fbl, and siteid is
                                // the current site. Saving here stores the header before its
                                // detail lines are added.
                                new_context.fbls.Add(new fbl() { fblid = cc.id, fournisseurid = cc.fournisseurid, fblnumero = cc.numero, fbldate = cc.date, totalbrutht = cc.totalht, siteid = mydbinit.mysite.siteid });
                                new_context.SaveChanges();
                                // Detail lines are read from the source with the current site id,
                                // as the search counted them.
                                foreach (var dd in OLD_context.detfbls.Where(x => x.fblid == cc.id && x.siteid == mydbinit.mysite.siteid))
                                {
                                    // Products are copied to the target the first time a line
                                    // needs them. Products added earlier in this run are found by
                                    // this check, because they were saved on the same transaction.
                                    if (new_context.produits.Where(x => x.produitid == dd.produitid).FirstOrDefault() == null)
                                    {
                                        var local_produit = OLD_context.produits.Where(x => x.produitid == dd.produitid).FirstOrDefault();
                                        if (local_produit != null)
                                        {
                                            new_context.produits.Add(new produit() { produitid = local_produit.produitid, produitcode = local_produit.produitcode, produitlibelle = local_produit.produitlibelle, produitlibellecourt = local_produit.produitlibellecourt, typeproduitid = local_produit.typeproduitid, familleid = local_produit.familleid, sousfamilleid = local_produit.sousfamilleid, reference = local_produit.reference, uniteid = local_produit.uniteid, ht_achat = local_produit.ht_achat, ttc_achat = local_produit.ttc_achat, ht_vente = local_produit.ht_vente, ht_vente2 = local_produit.ht_vente2, ttc_vente = local_produit.ttc_vente, ttc_vente2 = local_produit.ttc_vente2, fodecachat = local_produit.fodecachat, dcachat = local_produit.dcachat, fodecvente = local_produit.fodecvente, dcvente = local_produit.dcvente, tvaachat = local_produit.tvaachat, tvavente = local_produit.tvavente, taxefamilleid = local_produit.taxefamilleid, barcode2 = local_produit.barcode2 });
                                            new_context.SaveChanges();
                                        }
                                    }
                                    // detfblid is left unset here. The detffacture lines below
                                    // take detfblid from the rows as stored in new_context, not
                                    // from the source.
                                    new_context.detfbls.Add(new detfbl()
                                    {
                                        fblid = cc.id,
                                        siteid = dd.siteid,
                                        produitid = dd.produitid,
                                        description = dd.description,
                                        ht = dd.ht,
                                        ttc = dd.ttc,
                                        qte = dd.qte,
                                        remise = dd.remise,
                                        taxe1 = dd.taxe1,
                                        vtaxe1 = dd.vtaxe1,
                                        taxe2 = dd.taxe2,
                                        vtaxe2 = dd.vtaxe2,
                                        tva = dd.tva,
                                        vtva = dd.vtva,
                                        taxefamilleid = dd.taxefamilleid,
                                        totalht = dd.totalht,
                                        totalhtnet = dd.totalhtnet,
                                        totalttc = dd.totalttc,
                                        totalttcnet = dd.totalttcnet
                                    });
                                }
                                // A single save per fbl stores all of its detail lines together.
                                new_context.SaveChanges();
                            }

                            // The number comes from ffacture.Getnumber over an untracked query of
                            // the target's ffactures, with the current year and 0. The previous
                            // supplier's ffacture is already saved, so each call also sees the
                            // ones added earlier in this run.
                            var tt = ffacture.Getnumber(new_context.ffactures.AsNoTracking(), DateTime.Now.Year, 0);
                            // One invoice is made per supplier, covering all the notes ticked for
                            // that supplier. Its fblid records only the first ticked note.
                            // Suppliers with no ticked child are skipped by the loop.
                            var fblid = ff.DetData.Where(x => x.IsSelected).FirstOrDefault().id;
                            // ffacturedate is the parent's date, which Consulter took from the
                            // first document in that supplier's group. droittimbre comes from
                            // mydbinit.mysociete.
                            var nouvellefacture = new_context.ffactures.Add(new ffacture()
                            {
                                fblid = fblid,
                                fournisseurid = ff.fournisseurid,
                                ffacturenumero = tt,
                                ffacturedate = ff.date,
                                siteid = mydbinit.mysite.siteid,
                                droittimbre = mydbinit.mysociete.droittimbre
                            }
                            );
                            // Saved before the lines so that nouvellefacture.Entity.ffactureid
                            // holds the stored key when they are built.
                            new_context.SaveChanges();
                            foreach (var cc in ff.DetData.Where(x => x.IsSelected))
                            {
                                // Reads the lines back from the target, so they include the detfbl
                                // rows saved above in this transaction, filtered by the current
                                // site as in the copy step.
                                foreach (var dd in new_context.detfbls.Where(x => x.fblid == cc.id && x.siteid == mydbinit.mysite.siteid))
                                {
                                    // Each detffacture points at both its fbl and the target
                                    // detfbl row, and repeats the line's quantities, taxes and
                                    // totals unchanged.
                                    new_context.detffactures.Add(new detffacture()
                                    {
                                        fblid = cc.id,
                                        detfblid = dd.detfblid,
                                        ffactureid = nouvellefacture.Entity.ffactureid,
                                        siteid = dd.siteid,
                                        produitid = dd.produitid,
                                        description = dd.description,
                                        ht = dd.ht,
                                        ttc = dd.ttc,
                                        qte = dd.qte,
                                        remise = dd.remise,
                                        taxe1 = dd.taxe1,
                                        vtaxe1 = dd.vtaxe1,
                                        taxe2 = dd.taxe2,
                                        vtaxe2 = dd.vtaxe2,
                                        tva = dd.tva,
                                        vtva = dd.vtva,
                                        taxefamilleid = dd.taxefamilleid,
                                        totalht = dd.totalht,
                                        totalhtnet = dd.totalhtnet,
                                        totalttc = dd.totalttc,
                                        totalttcnet = dd.totalttcnet
                                    });
                                }
                                new_context.SaveChanges();
                            }
                            // Counts imported suppliers only, for the next progress update.
                            i++;
                        }
                        // Commits after every qualifying supplier has been written. Consulter then
                        // reloads both lists, which exclude the ids now present in the target.
                        new_context.Database.CommitTransaction();
                        DXMessageBox.Show("Information", "Import Terminé avec sussés");
                        Consulter(null);
                    }
                    catch (Exception ex)
                    {
                        // A failure rolls back and shows the error to the user. The outer finally
                        // still closes the progress dialog.
                        new_context.Database.RollbackTransaction();
                        DXMessageBox.Show(ex.Message);
                    }
                }
            }
            catch (Exception)
            {
            }
            finally
            {
                // Also runs when an exception is raised before or outside the inner try, so the
                // progress window is closed on those paths too.
                if (pb != null)
                    pb.Close();
            }
        }

        /// <summary>
        /// Same flow as Confirmer applied to Databr: fbr headers and detfbr lines are copied, then
        /// one favoir per supplier gets detfavoir lines. Only suppliers with a ticked parent and at
        /// least one ticked child are imported, all within one transaction on the target.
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
                // Answering No stops before any dialog or context is created.
                if (DXMessageBox.Show("Confirmation", "Voulez vous générer des avoirs ?", System.Windows.MessageBoxButton.YesNo) == System.Windows.MessageBoxResult.No)
                    return;
                pb = new ProgressDialog();
                pb.SetProgressProprity(1, Databr.Count, false);
                pb.Show();
                var i = 0;
                // Source reads come from this context, and all writes go to new_context, which
                // alone holds the transaction.
                var OLD_context = new departmentContext(true);
                using (var new_context = new departmentContext())
                {
                    try
                    {
                        // Each save below stays pending in this transaction until
                        // CommitTransaction.
                        new_context.Database.BeginTransaction();
                        foreach (var ff in Databr.Where(x => x.IsSelected && x.DetData.Any(d => d.IsSelected)))
                        {
                            pb.UpdateProgress(i);
                            // A missing supplier is copied from the source with its id. If the
                            // source has no such supplier either, the fbr is still added with that
                            // id.
                            if (new_context.fournisseurs.Where(x => x.fournisseurid == ff.fournisseurid).FirstOrDefault() == null)
                            {
                                var local_fournisseur = OLD_context.fournisseurs.Where(x => x.fournisseurid == ff.fournisseurid).FirstOrDefault();
                                if (local_fournisseur != null)
                                {
                                    new_context.fournisseurs.Add(new fournisseur()
                                    {
                                        fournisseurid = local_fournisseur.fournisseurid,
                                        fournisseurcode = local_fournisseur.fournisseurcode,
                                        nom = local_fournisseur.nom,
                                        mf = local_fournisseur.mf,
                                        rc = local_fournisseur.rc,
                                        tel = local_fournisseur.tel,
                                        adressefacturation = local_fournisseur.adressefacturation,
                                        adresselivraison = local_fournisseur.adresselivraison,
                                        fax = local_fournisseur.fax,
                                        modepieceid = local_fournisseur.modepieceid
                                    });
                                    // Saved before the fbr rows that refer to this supplier.
                                    new_context.SaveChanges();
                                }
                            }

                            foreach (var cc in ff.DetData.Where(x => x.IsSelected))
                            {
                                // fbrid keeps the source id, and the number, date and totalht come
                                // from the grid row. siteid is the current site.
                                new_context.fbrs.Add(new fbr()
                                {
                                    fbrid = cc.id,
                                    fournisseurid = cc.fournisseurid,
                                    fbrnumero = cc.numero,
                                    fbrdate = cc.date,
                                    totalbrutht = cc.totalht,
                                    siteid = mydbinit.mysite.siteid
                                });
                                // Saves the header before its detail lines are added.
                                new_context.SaveChanges();
                                // Only the current site's detfbr rows are copied, the same set
                                // that Consulterbr summed.
                                foreach (var dd in OLD_context.detfbrs.Where(x => x.fbrid == cc.id && x.siteid == mydbinit.mysite.siteid))
                                {
                                    // A product that is not yet in the target is copied once.
                                    // Later lines find it because it was saved in this
                                    // transaction.
                                    if (new_context.produits.Where(x => x.produitid == dd.produitid).FirstOrDefault() == null)
                                    {
                                        var local_produit = OLD_context.produits.Where(x => x.produitid == dd.produitid).FirstOrDefault();
                                        if (local_produit != null)
                                        {
                                            new_context.produits.Add(new produit()
                                            {
                                                produitid = local_produit.produitid,
                                                produitcode = local_produit.produitcode,
                                                produitlibelle = local_produit.produitlibelle,
                                                produitlibellecourt = local_produit.produitlibellecourt,
                                                typeproduitid = local_produit.typeproduitid,
                                                familleid = local_produit.familleid,
                                                sousfamilleid = local_produit.sousfamilleid,
                                                reference = local_produit.reference,
                                                uniteid = local_produit.uniteid,
                                                ht_achat = local_produit.ht_achat,
                                                ttc_achat = local_produit.ttc_achat,
                                                ht_vente = local_produit.ht_vente,
                                                ht_vente2 = local_produit.ht_vente2,
                                                ttc_vente = local_produit.ttc_vente,
                                                ttc_vente2 = local_produit.ttc_vente2,
                                                fodecachat = local_produit.fodecachat,
                                                dcachat = local_produit.dcachat,
                                                fodecvente = local_produit.fodecvente,
                                                dcvente = local_produit.dcvente,
                                                tvaachat = local_produit.tvaachat,
                                                tvavente = local_produit.tvavente,
                                                taxefamilleid = local_produit.taxefamilleid,
                                                barcode2 = local_produit.barcode2
                                            });
                                            new_context.SaveChanges();
                                        }
                                    }
                                    // detfbrid is left for the target to fill, and the detfavoir
                                    // lines below read it back from new_context.
                                    new_context.detfbrs.Add(new detfbr()
                                    {
                                        fbrid = cc.id,
                                        siteid = dd.siteid,
                                        produitid = dd.produitid,
                                        description = dd.description,
                                        ht = dd.ht,
                                        ttc = dd.ttc,
                                        qte = dd.qte,
                                        remise = dd.remise,
                                        taxe1 = dd.taxe1,
                                        vtaxe1 = dd.vtaxe1,
                                        taxe2 = dd.taxe2,
                                        vtaxe2 = dd.vtaxe2,
                                        tva = dd.tva,
                                        vtva = dd.vtva,
                                        taxefamilleid = dd.taxefamilleid,
                                        totalht = dd.totalht,
                                        totalhtnet = dd.totalhtnet,
                                        totalttc = dd.totalttc,
                                        totalttcnet = dd.totalttcnet
                                    });
                                }
                                // Stores all detail lines of this fbr in one save.
                                new_context.SaveChanges();
                            }

                            // favoir.Getnumber receives the target's favoirs untracked and the
                            // current year only, without the extra argument that
                            // ffacture.Getnumber takes.
                            var tt = favoir.Getnumber(new_context.favoirs.AsNoTracking(), DateTime.Now.Year);
                            // The credit note's fbrid is the first ticked return note. Suppliers
                            // with none ticked are skipped by the loop.
                            var fblid = ff.DetData.Where(x => x.IsSelected).FirstOrDefault().id;
                            // favoirdate is the supplier group's date from Consulterbr, and siteid
                            // and droittimbre come from mydbinit.
                            var nouvelavoir = new_context.favoirs.Add(new favoir()
                            {
                                fbrid = fblid,
                                fournisseurid = ff.fournisseurid,
                                favoirnumero = tt,
                                favoirdate = ff.date,
                                siteid = mydbinit.mysite.siteid,
                                droittimbre = mydbinit.mysociete.droittimbre
                            }
);
                            // Saved first so that nouvelavoir.Entity.favoirid is known when the
                            // lines are built.
                            new_context.SaveChanges();
                            foreach (var cc in ff.DetData.Where(x => x.IsSelected))
                            {
                                // Reads back the detfbr rows just stored for this fbr and the
                                // current site.
                                foreach (var dd in new_context.detfbrs.Where(x => x.fbrid == cc.id && x.siteid == mydbinit.mysite.siteid))
                                {
                                    // Unlike detffacture, a detfavoir carries no fbrid. It links
                                    // only through detfbrid and favoirid.
                                    new_context.detfavoirs.Add(new detfavoir()
                                    {
                                        detfbrid = dd.detfbrid,
                                        favoirid = nouvelavoir.Entity.favoirid,
                                        siteid = dd.siteid,
                                        produitid = dd.produitid,
                                        description = dd.description,
                                        ht = dd.ht,
                                        ttc = dd.ttc,
                                        qte = dd.qte,
                                        remise = dd.remise,
                                        taxe1 = dd.taxe1,
                                        vtaxe1 = dd.vtaxe1,
                                        taxe2 = dd.taxe2,
                                        vtaxe2 = dd.vtaxe2,
                                        tva = dd.tva,
                                        vtva = dd.vtva,
                                        taxefamilleid = dd.taxefamilleid,
                                        totalht = dd.totalht,
                                        totalhtnet = dd.totalhtnet,
                                        totalttc = dd.totalttc,
                                        totalttcnet = dd.totalttcnet
                                    });
                                }
                                new_context.SaveChanges();
                            }
                            // Advances once per imported supplier, for the next progress update.
                            i++;
                        }
                        // Commits only after all qualifying suppliers are written. Calling
                        // Consulter refreshes both the fbl and the fbr lists.
                        new_context.Database.CommitTransaction();
                        DXMessageBox.Show("Information", "Import avoir Terminé avec sussés");
                        Consulter(null);
                    }
                    catch (Exception ex)
                    {
                        // Undoes every fbr, detfbr, product, supplier and favoir written in this
                        // run, then shows the error text.
                        new_context.Database.RollbackTransaction();
                        DXMessageBox.Show(ex.Message);
                    }
                }
            }
            catch (Exception)
            {
            }
            finally
            {
                // Closes the dialog that the static field holds at this point.
                if (pb != null)
                    pb.Close();
            }
        }

        /// <summary>
        /// Removes the importachatView entry through DevAVDbViewModel.DefaultMenu, then disposes
        /// the source context. Any exception is swallowed, and if RemoveByid throws, the context is
        /// not disposed.
        /// </summary>
        [Command]
        public void MyClose(object obj)
        {
            try
            {
                DevAVDbViewModel.DefaultMenu.RemoveByid("importachatView");
                mycontext.Dispose();
            }
            catch
            {
            }
        }

        /// <summary>
        /// Stored and announced only. The confirm commands work from the IsSelected flags on the
        /// rows of Data and Databr.
        /// </summary>
        ObservableCollection<TestData> _SelectedItems;
        ObservableCollection<TestData> _SelectedbrItems;
        public ObservableCollection<TestData> SelectedItems
        {
            get { return _SelectedItems; }
            set
            {
                _SelectedItems = value;
                RaisePropertyChanged("SelectedItems");
            }
        }
        public ObservableCollection<TestData> SelectedbrItems
        {
            get { return _SelectedbrItems; }
            set
            {
                _SelectedbrItems = value;
                RaisePropertyChanged("SelectedbrItems");
            }
        }
        /// <summary>
        /// Backing values for the two select-all switches.
        /// </summary>
        bool selectAllItems = false;
        bool selectbrAllItems = false;
        /// <summary>
        /// Ticks or unticks each parent row of Data. Children in DetData are left unchanged, so a
        /// parent still needs a ticked child to be imported. Data must already exist, because the
        /// loop dereferences it.
        /// </summary>
        public bool SelectAllItems
        {
            get { return selectAllItems; }
            set
            {
                selectAllItems = value;
                RaisePropertyChanged("SelectAllItems");

                foreach (var row in Data)
                {
                    row.IsSelected = value;
                }
            }
        }

        /// <summary>
        /// Does the same for the parent rows of Databr, and likewise needs Databr to be built
        /// first.
        /// </summary>
        public bool SelectbrAllItems
        {
            get { return selectbrAllItems; }
            set
            {
                selectbrAllItems = value;
                RaisePropertyChanged("SelectbrAllItems");

                foreach (var row in Databr)
                {
                    row.IsSelected = value;
                }
            }
        }


        /// <summary>
        /// Builds the fbl list in stages: filtered source documents, per-document totals from
        /// detail lines, joins to document and supplier, and grouping per supplier. It ends by
        /// calling Consulterbr. If an exception occurs, its message is shown and Consulterbr is not
        /// reached.
        /// </summary>
        [Command]
        public void Consulter(object args)
        {
            try
            {
                // Keeps only the date part; for example, a datefin at 14:30 becomes midnight of
                // that day, and the comparison with x.fbldate.Date using <= still includes the
                // whole day.
                var datedepart = datedebut;
                if (datedebut != null)
                    datedepart = datedebut.Value.Date;
                var mydatefin = datefin;
                if (datefin != null)
                    mydatefin = datefin.Value.Date;

                // Loads id, nom and code once. These supply the name and code of every listed row.
                var lsfournisseurs = mycontext.fournisseurs.AsNoTracking().Select(x => new Model.fournisseur() { fournisseurid = x.fournisseurid, nom = x.nom, fournisseurcode = x.fournisseurcode }).ToList();
                // true only when a supplier is selected, and only then is Myfournisseurid applied.
                bool isfournisseur = false;
                if (Selectedfournisseur != null)
                    isfournisseur = true;
                // The context built with no argument is the target. Every fbl id already stored
                // there is loaded, so those documents are excluded from the source list.
                var contextecible = new departmentContext();
                var lsfbls2 = contextecible.fbls.AsNoTracking().Select(x => x.fblid).ToList();
                // Keeps documents that are absent from the target and have totalttc above zero,
                // then applies the optional date bounds and supplier. Each optional test collapses
                // to true when its value is absent; for example, with datedebut null and datefin
                // the 31st, every qualifying document up to and including the 31st is kept.
                var lsf = mycontext.fbls.AsNoTracking().Where(x => !lsfbls2.Contains(x.fblid) && x.totalttc > 0 && ((datedepart != null) ? x.fbldate.Date >= datedepart : true) && ((mydatefin != null) ? x.fbldate.Date <= mydatefin : true) && ((isfournisseur == true) ? x.fournisseurid == Myfournisseurid : true));
                // The ids are materialised into a list for the Contains filter on the detail
                // lines.
                var lsfbls = lsf.Select(x => x.fblid).ToList();


                // Line totals are taken only from detail rows of the current site. A note with no
                // such rows produces no group, so the inner join below removes it from the list.
                var lstblsp = mycontext.detfbls.AsNoTracking().Where(x => lsfbls.Contains(x.fblid) && x.siteid == mydbinit.mysite.siteid);
                // One row per fblid. totaldc, totalfodec and totaltva sum vtaxe1, vtaxe2 and vtva,
                // and totalttc sums totalttcnet rather than totalttc. The date comes through a
                // line's fbl navigation.
                var totauxdocs = lstblsp.GroupBy(v => new { v.fblid }).Select(x => new ParentTestData()
                {
                    id = x.Key.fblid,
                    totalht = x.Sum(j => j.totalht),
                    totalhtnet = x.Sum(j => j.totalhtnet),
                    date = x.FirstOrDefault(j => j.fbl != null).fbl.fbldate,
                    totaldc = x.Sum(j => j.vtaxe1),
                    totalfodec = x.Sum(j => j.vtaxe2),
                    totaltva = x.Sum(j => j.vtva),
                    totalttc = x.Sum(j => j.totalttcnet)
                });
                // Inner joins add fblnumero from the header and the name and code from the
                // supplier list, so a document whose supplier is missing from lsfournisseurs is
                // dropped. remise is gross minus net: totalht 1000 with totalhtnet 920 gives
                // remise 80.
                var lsdetail = lsf.Join(totauxdocs, l1 => l1.fblid, l2 => l2.id, (l1, l2) => new { l1, l2 }).Join(lsfournisseurs, h => h.l1.fournisseurid, l3 => l3.fournisseurid, (h, l3) => new ParentTestData()
                {
                    id = h.l2.id,
                    totalht = h.l2.totalht,
                    remise = h.l2.totalht - h.l2.totalhtnet,
                    totalhtnet = h.l2.totalhtnet,
                    totaltva = h.l2.totaltva,
                    totalfodec = h.l2.totalfodec,
                    totaldc = h.l2.totaldc,
                    totalttc = h.l2.totalttc,
                    date = h.l2.date,
                    raison = l3.nom,
                    fournisseurid = l3.fournisseurid,
                    fournisseurcode = l3.fournisseurcode,
                    numero = h.l1.fblnumero
                });
                // Each amount is summed over the supplier's documents, while the name, code and
                // date come from the first document in the group. For example, documents with
                // totalttc 500 and 300 give the group a totalttc of 800.
                var groupes = lsdetail.GroupBy(v => new { v.fournisseurid }).Select(x => new ParentTestData()
                {
                    fournisseurid = x.Key.fournisseurid,
                    raison = x.FirstOrDefault().raison,
                    fournisseurcode = x.FirstOrDefault().fournisseurcode,

                    totalht = x.Sum(j => j.totalht),
                    remise = x.Sum(j => j.remise),
                    totalhtnet = x.Sum(j => j.totalhtnet),
                    date = x.FirstOrDefault().date,
                    totaldc = x.Sum(j => j.totaldc),
                    totalfodec = x.Sum(j => j.totalfodec),
                    totaltva = x.Sum(j => j.totaltva),
                    totalttc = x.Sum(j => j.totalttc)
                });
                // A fresh collection, so each search clears every earlier tick.
                Data = new ObservableCollection<ParentTestData>();
                foreach (var groupe in groupes)
                {
                    // The child rows are those from lsdetail for the same supplier. They become
                    // DetData, which is what Confirmer walks through for the lines the user
                    // ticked.
                    var lignesgroupe = lsdetail.Where(x => x.fournisseurid == groupe.fournisseurid).Select(x => new TestData() { id = x.id, fournisseurid = x.fournisseurid, raison = x.raison, fournisseurcode = x.fournisseurcode, numero = x.numero, totalht = x.totalht, remise = x.remise, totalhtnet = x.totalhtnet, date = x.date, totaldc = x.totaldc, totalfodec = x.totalfodec, totaltva = x.totaltva, totalttc = x.totalttc });
                    // lsdetail is a deferred query, so it runs again for each supplier to fill
                    // that supplier's children.
                    groupe.DetData = new ObservableCollection<TestData>(lignesgroupe);
                    Data.Add(groupe);
                }
                // Raised here because the Data setter does not notify.
                RaisePropertyChanged("Data");
                if (Data != null && Data.Any())
                {
                    // The two amounts sum the group totals, so they equal the sums over all listed
                    // documents.
                    Mytotligne = mycalcul.Count<ParentTestData>(Data);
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
                // Refreshes the fbr list only after the fbl list has been built without error.
                Consulterbr(null);
            }
            catch (Exception ex)
            {
                DXMessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// The same staged search over fbr and detfbr, filling Databr and the fbr totals. Consulter
        /// calls it, and it has no Command attribute of its own.
        /// </summary>
        public void Consulterbr(object args)
        {
            try
            {
                // Date part only, as in Consulter, so the end bound includes its whole day.
                var datedepart = datedebut;
                if (datedebut != null)
                    datedepart = datedebut.Value.Date;
                var mydatefin = datefin;
                if (datefin != null)
                    mydatefin = datefin.Value.Date;

                // The supplier names and codes used by the join below.
                var lsfournisseurs = mycontext.fournisseurs.AsNoTracking().Select(x => new Model.fournisseur() { fournisseurid = x.fournisseurid, nom = x.nom, fournisseurcode = x.fournisseurcode }).ToList();
                bool isfournisseur = false;
                if (Selectedfournisseur != null)
                    isfournisseur = true;
                // Every fbr id already in the target is excluded, so imported return documents no
                // longer appear.
                var contextecible = new departmentContext();
                var lsfbrs2 = contextecible.fbrs.AsNoTracking().Select(x => x.fbrid).ToList();
                // The same conditions as for fbl: absent from the target, totalttc above zero, and
                // the optional dates and supplier.
                var lsf = mycontext.fbrs.AsNoTracking().Where(x => !lsfbrs2.Contains(x.fbrid) && x.totalttc > 0 && ((datedepart != null) ? x.fbrdate.Date >= datedepart : true) && ((mydatefin != null) ? x.fbrdate.Date <= mydatefin : true) && ((isfournisseur == true) ? x.fournisseurid == Myfournisseurid : true));
                var lsfbrs = lsf.Select(x => x.fbrid).ToList();


                // As for delivery notes, only the current site's detail rows count toward the
                // totals, and a return note without them is not listed.
                var lstblsp = mycontext.detfbrs.AsNoTracking().Where(x => lsfbrs.Contains(x.fbrid) && x.siteid == mydbinit.mysite.siteid);
                // One row per fbrid, with the tax amounts from vtaxe1, vtaxe2 and vtva, and
                // totalttc from totalttcnet.
                var totauxdocs = lstblsp.GroupBy(v => new { v.fbrid }).Select(x => new ParentTestData()
                {
                    id = x.Key.fbrid,
                    totalht = x.Sum(j => j.totalht),
                    totalhtnet = x.Sum(j => j.totalhtnet),
                    date = x.FirstOrDefault(j => j.fbr != null).fbr.fbrdate,
                    totaldc = x.Sum(j => j.vtaxe1),
                    totalfodec = x.Sum(j => j.vtaxe2),
                    totaltva = x.Sum(j => j.vtva),
                    totalttc = x.Sum(j => j.totalttcnet)
                });
                // Adds fbrnumero and the supplier's name and code. remise = totalht - totalhtnet,
                // so 600 and 570 give 30.
                var lsdetail = lsf.Join(totauxdocs, l1 => l1.fbrid, l2 => l2.id, (l1, l2) => new { l1, l2 }).Join(lsfournisseurs, h => h.l1.fournisseurid, l3 => l3.fournisseurid, (h, l3) => new ParentTestData()
                {
                    id = h.l2.id,
                    totalht = h.l2.totalht,
                    remise = h.l2.totalht - h.l2.totalhtnet,
                    totalhtnet = h.l2.totalhtnet,
                    totaltva = h.l2.totaltva,
                    totalfodec = h.l2.totalfodec,
                    totaldc = h.l2.totaldc,
                    totalttc = h.l2.totalttc,
                    date = h.l2.date,
                    raison = l3.nom,
                    fournisseurid = l3.fournisseurid,
                    fournisseurcode = l3.fournisseurcode,
                    numero = h.l1.fbrnumero
                });
                // Per-supplier sums, with the name, code and date taken from the group's first
                // document.
                var groupes = lsdetail.GroupBy(v => new { v.fournisseurid }).Select(x => new ParentTestData()
                {
                    fournisseurid = x.Key.fournisseurid,
                    raison = x.FirstOrDefault().raison,
                    fournisseurcode = x.FirstOrDefault().fournisseurcode,

                    totalht = x.Sum(j => j.totalht),
                    remise = x.Sum(j => j.remise),
                    totalhtnet = x.Sum(j => j.totalhtnet),
                    date = x.FirstOrDefault().date,
                    totaldc = x.Sum(j => j.totaldc),
                    totalfodec = x.Sum(j => j.totalfodec),
                    totaltva = x.Sum(j => j.totaltva),
                    totalttc = x.Sum(j => j.totalttc)
                });
                // Replaced on each search, which discards earlier ticks in the fbr list.
                Databr = new ObservableCollection<ParentTestData>();
                foreach (var groupe in groupes)
                {
                    // These children become DetData, which Confirmerbr filters for ticked rows.
                    var lignesgroupe = lsdetail.Where(x => x.fournisseurid == groupe.fournisseurid).Select(x => new TestData() { id = x.id, fournisseurid = x.fournisseurid, raison = x.raison, fournisseurcode = x.fournisseurcode, numero = x.numero, totalht = x.totalht, remise = x.remise, totalhtnet = x.totalhtnet, date = x.date, totaldc = x.totaldc, totalfodec = x.totalfodec, totaltva = x.totaltva, totalttc = x.totalttc });
                    groupe.DetData = new ObservableCollection<TestData>(lignesgroupe);
                    Databr.Add(groupe);
                }
                // Raised by hand because the Databr setter does not notify.
                RaisePropertyChanged("Databr");
                if (Databr != null && Databr.Any())
                {
                    // Mytotlignebr comes from mycalcul.Count, and the amounts are the sums of
                    // totalhtnet and totalttc over the groups.
                    Mytotlignebr = mycalcul.Count<ParentTestData>(Databr);
                    Mytothtbr = Databr.Sum(x => x.totalhtnet);
                    Mytotttfbr = Databr.Sum(x => x.totalttc);
                }
                else
                {
                    Mytotlignebr = 0;
                    Mytothtbr = 0;
                    Mytotttfbr = 0;
                }
                // The br totals are auto-properties, so the view learns of their new values only
                // through these calls.
                RaisePropertyChanged("Mytotlignebr");
                RaisePropertyChanged("Mytothtbr");
                RaisePropertyChanged("Mytotttfbr");
            }
            catch (Exception ex)
            {
                DXMessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Stored and announced only. Neither confirm command reads it.
        /// </summary>
        ObservableCollection<ParentTestData> _SelectedfactItems;
        public ObservableCollection<ParentTestData> SelectedfactItems
        {
            get { return _SelectedfactItems; }
            set
            {
                _SelectedfactItems = value;
                RaisePropertyChanged("SelectedfactItems");
            }
        }
    }
}
