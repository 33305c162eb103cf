/*
 * Copies sales and purchase documents from the database reached through departmentContext(true)
 * into the one reached through a default departmentContext, and builds invoices and credit notes
 * for them. Consulter and Consulterbr list the delivery notes and return notes that the default
 * context does not yet hold, grouped by client into Data and Databr, with totals. Confirmer and
 * Confirmerbr copy the selected notes, plus any missing clients and products, and create one
 * cfacture or cavoir per client row, each inside one transaction. Consulterffacture copies new
 * supplier invoices and credit notes the same way. All three import methods share the static
 * ProgressDialog pb.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using DevExpress.Mvvm;
using DevExpress.Mvvm.DataAnnotations;
using Galvalia.Model;
using Galvalia.ViewModels;
using Microsoft.EntityFrameworkCore;

namespace Galvalia.Views
{

    /// <summary>
    /// Bound view model. The IsSelected flags on the ParentTestData and TestData rows decide which
    /// notes the commands import. The date, client and amount fields decide what the listings show.
    /// </summary>
    public class importfactureViewModel : ViewModelBase
    {
        /// <summary>
        /// Created on first read with the true flag, the same kind of context the import methods
        /// read from. Every listing query and the client lookup go through it.
        /// </summary>
        private departmentContext _context;
        protected departmentContext mycontext
        {
            get
            {
                return _context ??= new departmentContext(true);
            }
            set { _context = value; RaisePropertyChanged(nameof(mycontext)); }
        }
        /// <summary>
        /// Inclusive date bounds for the listings, compared on the date part only. A null value
        /// removes that bound. Both start as today.
        /// </summary>
        public virtual DateTime? datedebut { get; set; }
        public virtual DateTime? datefin { get; set; }
        /// <summary>
        /// Compared with each note's clientid whenever SelectedClient is non-null. SelectedClient
        /// itself only switches that filter on.
        /// </summary>
        public virtual long Myclientid { get; set; }
        private client _SelectedClient;
        public client SelectedClient
        {
            get
            {
                return _SelectedClient;
            }
            set
            {
                // An equal reference leaves the field as it is and raises no change notification.
                if (_SelectedClient == value)
                    return;


                _SelectedClient = value;
                RaisePropertyChanged(nameof(SelectedClient));
            }
        }
        /// <summary>
        /// Static, so every instance shares it. Each import method assigns a new dialog and closes
        /// whatever pb holds in its finally block. After Confirmer has called Consulterffacture,
        /// that is the dialog the call created.
        /// </summary>
        static ProgressDialog pb;
        private ObservableCollection<client> _LookUpclients = new ObservableCollection<client>();

        /// <summary>
        /// Myvalmin filters the delivery-note listing. Myvalmax is only a warning threshold in
        /// Confirmer, never a filter.
        /// </summary>
        public decimal Myvalmin { get; set; }
        public decimal Myvalmax { get; set; }
        /// <summary>
        /// Listing totals: the br set belongs to Databr and the others to Data. Each listing
        /// recomputes its own set and announces it.
        /// </summary>
        public decimal Mytotligne { get; set; }
        public decimal Mytotht { get; set; }
        public decimal Mytotttc { get; set; }
        public decimal Mytotlignebr { get; set; }
        public decimal Mytothtbr { get; set; }
        public decimal Mytotttcbr { get; set; }
        public importfactureViewModel()
        {

            datedebut = DateTime.Now.Date;
            datefin = DateTime.Now.Date;
            // Settings from mydbinit are used when positive. Otherwise the fixed fallbacks apply,
            // so a setting of 0 gives 4990 and 100.
            Myvalmax = mydbinit.maxcfacture > 0 ? mydbinit.maxcfacture : 4990;
            Myvalmin = mydbinit.mincfacture > 0 ? mydbinit.mincfacture : 100;
        }
        /// <summary>
        /// When set, this overrides the date of every invoice and credit note created, and the year
        /// used to number it. When null, the client row's date is used, which the listings set to
        /// the day they ran.
        /// </summary>
        public virtual DateTime? Mydatelivraison { get; set; }
        [Command]
        public void Confirmer(object args)
        {
            try
            {
                // Collects the invoices created in this run so they can be printed together after
                // the commit.
                ObservableCollection<cfacture> lsf = new ObservableCollection<Galvalia.Model.cfacture>();

                // With nothing listed or no client row selected, the command runs the purchase
                // import instead and stops.
                if (Data == null || !Data.Any() || !Data.Where(x => x.IsSelected).Any() )
                {
                    Consulterffacture(null);
                    return;
                }

               

                if ((DXMessageBox.Show("Confirmation", "Voulez vous générer des factures ?", System.Windows.MessageBoxButton.YesNo)) == System.Windows.MessageBoxResult.No)
                    return;
               
                // Checks each selected client row against Myvalmax, counting only its selected
                // notes. Example: notes of 3000 and 2500 with Myvalmax 4990 sum to 5500, so the
                // user is asked. Yes ends the check without asking about later rows; No ends the
                // command.
                if (Myvalmax > 0)
                {

                    foreach (var item in Data.Where(x => x.IsSelected))
                    {
                        if (item.DetData.Where(x => x.IsSelected).Sum(x => x.totalttc) > Myvalmax)
                        {
                            if ((DXMessageBox.Show("Attention", "Vous aves des factures qui dépassent le seuil maximal, Voulez vous continuer ?", System.Windows.MessageBoxButton.YesNo)) != System.Windows.MessageBoxResult.No)
                                break;
                            else
                                return;
                        }
                    }
                }



                pb = new ProgressDialog();
                // The range counts every client row in Data, selected or not, while nbr only
                // advances for rows that are imported.
                pb.SetProgressProprity(1, Data.Count, false);
                pb.Show();

                int nbr = 0;
                // Source for client, product, famille, sousfamille and line lookups. qlu is the
                // destination, so each record is read from one context and written to the other.
                var contextsourcebous = new departmentContext(true);
                using (var qlu = new departmentContext())
                {

                    try
                    {

                        // All customers, products, notes and invoices for the run share one
                        // transaction. Any failure rolls everything back and shows the error.
                        qlu.Database.BeginTransaction();


                        // Client rows with no selected note are skipped even when the row itself
                        // is selected, so no invoice without notes is created.
                        foreach (var ff in Data.Where(x => x.IsSelected && x.DetData.Any(d => d.IsSelected)))
                        {
                            pb.UpdateProgress(nbr);
                            // Copies a missing client and saves at once, so the rows inserted
                            // below can refer to it. If the source lacks the client too, nothing
                            // is copied and the import goes on.
                            if (qlu.clients.Where(x => x.clientid == ff.clientid).FirstOrDefault() is null)
                            {
                                var clientorigine = contextsourcebous.clients.Where(x => x.clientid == ff.clientid).FirstOrDefault();
                                if (clientorigine != null)
                                {

                                    qlu.clients.Add(new client() { clientid = clientorigine.clientid, clientcode = clientorigine.clientcode, nom = clientorigine.nom, mf = clientorigine.mf, rc = clientorigine.rc, tel = clientorigine.tel, adressefacturation = clientorigine.adressefacturation, adresselivraison = clientorigine.adresselivraison, fax = clientorigine.fax, modepieceid = clientorigine.modepieceid, tarifid = clientorigine.tarifid });
                                    qlu.SaveChanges();
                                }

                            }



                            foreach (var cc in ff.DetData.Where(x => x.IsSelected))
                            {
                                // The copied note keeps its source id as cblid, so the lines below
                                // and the invoice lines later match on that id. Its gross amount
                                // comes from the listed row's totalht, which Consulter summed from
                                // the lines.
                                qlu.cbls.Add(new Galvalia.Model.cbl() { cblid = cc.id, clientid = cc.clientid, cblnumero = cc.numero, cbldate = cc.date, totalbrutht = (cc.totalht), siteid = mydbinit.mysite.siteid });

                                qlu.SaveChanges();

                                // Only lines stored under the current site are read from the
                                // source and copied.
                                foreach (var dd in contextsourcebous.detcbls.Where(x => x.cblid == cc.id && x.siteid == mydbinit.mysite.siteid))
                                {
                                    // A product missing in the destination is copied from the
                                    // source, together with its famille and sousfamille when those
                                    // are missing too. The two group rows are attached to qlu and
                                    // written by the same SaveChanges as the product. If the
                                    // source has no such product, the line is still added.
                                    if (qlu.produits.Where(x => x.produitid == dd.produitid).FirstOrDefault() is null)
                                    {
                                        var produitorigine = contextsourcebous.produits.Where(x => x.produitid == dd.produitid).FirstOrDefault();
                                        if (produitorigine != null)
                                        {
                                            if (qlu.familles.Where(x => x.familleid == produitorigine.familleid).FirstOrDefault() is null)
                                            {
                                                var fc = contextsourcebous.familles.Where(x => x.familleid == produitorigine.familleid).FirstOrDefault();
                                                if (fc != null)
                                                {

                                                    qlu.familles.Add(fc);
                                                }

                                            }
                                            if (qlu.sousfamilles.Where(x => x.sousfamilleid == produitorigine.sousfamilleid).FirstOrDefault() is null)
                                            {
                                                var fsc = contextsourcebous.sousfamilles.Where(x => x.sousfamilleid == produitorigine.sousfamilleid).FirstOrDefault();
                                                if (fsc != null)
                                                {

                                                    qlu.sousfamilles.Add(fsc);
                                                }

                                            }



                                            qlu.produits.Add(new produit() { produitid = produitorigine.produitid, produitcode = produitorigine.produitcode, produitlibelle = produitorigine.produitlibelle, produitlibellecourt = produitorigine.produitlibellecourt, typeproduitid = produitorigine.typeproduitid, familleid = produitorigine.familleid, sousfamilleid = produitorigine.sousfamilleid, reference = produitorigine.reference, uniteid = produitorigine.uniteid, ht_achat = produitorigine.ht_achat, ttc_achat = produitorigine.ttc_achat, ht_vente = produitorigine.ht_vente, ht_vente2 = produitorigine.ht_vente2, ttc_vente = produitorigine.ttc_vente, ttc_vente2 = produitorigine.ttc_vente2, fodecachat = produitorigine.fodecachat, dcachat = produitorigine.dcachat, fodecvente = produitorigine.fodecvente, dcvente = produitorigine.dcvente, tvaachat = produitorigine.tvaachat, tvavente = produitorigine.tvavente, taxefamilleid = produitorigine.taxefamilleid, barcode2 = produitorigine.barcode2 });
                                            qlu.SaveChanges();
                                        }
                                    }

                                    // Each copied line takes the note's date rather than its own.
                                    qlu.detcbls.Add(new detcbl() { cblid = cc.id, siteid = dd.siteid, produitid = dd.produitid, description = dd.description, ht = dd.ht, ttc = dd.ttc, qte = dd.qte, remise = dd.remise, taxe1 = dd.taxe1, vtaxe1 = dd.vtaxe1, taxe2 = dd.taxe2, vtaxe2 = dd.vtaxe2, tva = dd.tva, vtva = dd.vtva, taxefamilleid = dd.taxefamilleid, totalht = dd.totalht, totalhtnet = dd.totalhtnet, totalttc = dd.totalttc, totalttcnet = dd.totalttcnet, date = cc.date });


                                }
                                // Saving here puts the lines in the destination before the invoice
                                // lines below are built from them.
                                qlu.SaveChanges();


                            }

                            // Without Mydatelivraison this is the client row's date, which
                            // Consulter sets to the day of the listing.
                            var datetoordeer = (Mydatelivraison.HasValue ? Mydatelivraison.Value : ff.date);

                            // One invoice per client row, pointing at its first selected note. Its
                            // number comes from cfacture.Getnumber, given the destination's
                            // invoices and the year of the invoice date.
                            var cfresult = qlu.cfactures.Add(new cfacture() { cblid = ff.DetData.Where(x => x.IsSelected).FirstOrDefault().id, clientid = ff.clientid, cfacturenumero = cfacture.Getnumber(qlu.cfactures.AsNoTracking(), datetoordeer.Year, 0, 0), cfacturedate = datetoordeer, siteid = mydbinit.mysite.siteid, droittimbre = mydbinit.mysociete.droittimbre });
                            // This save runs inside the open transaction, so the invoice is
                            // written before the next row's Getnumber call. It also fills in the
                            // cfactureid that every invoice line below refers to.
                            qlu.SaveChanges();



                            lsf.Add(cfresult.Entity);
                            foreach (var cc in ff.DetData.Where(x => x.IsSelected))
                            {
                                // Invoice lines are built from the lines just saved in the
                                // destination, not from the source. The tax amounts are recomputed
                                // from totalhtnet. Example: totalhtnet 100, taxe1 1, taxe2 0 and
                                // tva 19 give vtaxe1 1, vtaxe2 0 and vtva 100 × 1.01 × 0.19 =
                                // 19.19. Every other amount is copied as stored.
                                foreach (var dd in qlu.detcbls.Where(x => x.cblid == cc.id && x.siteid == mydbinit.mysite.siteid))
                                {
                                    qlu.detcfactures.Add(new detcfacture()
                                    {
                                        cblid = cc.id,
                                        detcblid = dd.detcblid,
                                        cfactureid = cfresult.Entity.cfactureid,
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
                                        totalttcnet = dd.totalttcnet,
                                        date = dd.date
                                    });
                                }


                                qlu.SaveChanges();

                            }

                            nbr++;



                        }



                        // Commits only after every selected client row has been handled.
                        qlu.Database.CommitTransaction();

                        // The dialog is closed before the purchase import opens its own and before
                        // the print prompt.
                        if (pb != null)
                            pb.Close();
                        // The purchase import runs after this commit, in its own transaction, and
                        // it catches its own errors, so it cannot undo these invoices.
                        Consulterffacture(null);
                        if ((DXMessageBox.Show("Information", "Import Terminé avec sussés,voulez vous lancer l'impression des factures générées ?", System.Windows.MessageBoxButton.YesNo)) != System.Windows.MessageBoxResult.No)
                        {
                            // Prints only the invoices created in this run, in the order they were
                            // created.
                            mycalcul.PrintMycfacturemultiple(lsf);
                        }
                        // Rebuilding the listing drops the notes just imported, because the
                        // default context now holds them. Consulter also refreshes Databr.
                        Consulter(null);

                    }
                    catch (Exception exp)
                    {
                        qlu.Database.RollbackTransaction();
                        DXMessageBox.Show(exp.Message);
                        
                    }
                }
            }
            catch (Exception)
            {
            }
            finally
            {
                // Closes whatever dialog pb refers to at this point, which may be one that another
                // method created.
                if (pb != null)
                    pb.Close();
            }
        }
        /// <summary>
        /// Imports supplier invoices and credit notes found in the source context but not in the
        /// default one. Invoices come first, then credit notes; both share one transaction and one
        /// progress count.
        /// </summary>
        public void Consulterffacture(object args)
        {
            try
            {
               // Does nothing unless the importachatauto setting is on, even when Confirmer calls
               // it.
               if(!mydbinit.importachatauto)
                    return;


                var contexteceur = new departmentContext(true);
                var context = new departmentContext();
                // Destination ids are loaded into memory and used as a Contains list, so an
                // invoice counts as new when its ffactureid is absent. Source rows must also have
                // a positive totalttc and belong to the current site.
                var lsfbls2 = context.ffactures.AsNoTracking().Select(x => x.ffactureid).ToList();
                var dist = contexteceur.ffactures.AsNoTracking().Where(x => !lsfbls2.Contains(x.ffactureid) && x.totalttc > 0 && x.siteid==mydbinit.mysite.siteid).ToList();
                var distid = dist.Select(x => x.ffactureid).ToList();
                // Lines for all new invoices are loaded in one query and matched to each invoice
                // in memory below.
                var distdet = contexteceur.detffactures.Where(x => distid.Contains(x.ffactureid) && x.siteid == mydbinit.mysite.siteid).ToList();


                var lsfbls3 = context.favoirs.AsNoTracking().Select(x => x.favoirid).ToList();
                var dist2 = contexteceur.favoirs.AsNoTracking().Where(x => !lsfbls3.Contains(x.favoirid) && x.totalttc > 0 && x.siteid == mydbinit.mysite.siteid).ToList();
                var distid2 = dist2.Select(x => x.favoirid).ToList();
                var distdet2 = contexteceur.detfavoirs.Where(x => distid2.Contains(x.favoirid) && x.siteid == mydbinit.mysite.siteid ).ToList();
                // With nothing new on either side, the method returns before any dialog or
                // destination context is created.
                if (!dist.Any() && !dist2.Any())
                    return;
                pb = new ProgressDialog();
                pb.Title = "Import Achat";
                // The range is invoices plus credit notes, and nbr keeps counting across both
                // loops. Example: 3 invoices and 2 credit notes give a range of 5.
                pb.SetProgressProprity(1, dist.Count()+ dist2.Count(), false);
                pb.Show();

                int nbr = 0;
                using (var qlu = new departmentContext())
                {

                    try
                    {

                        qlu.Database.BeginTransaction();
             



                        foreach (var ff in dist)
                        {
                            pb.UpdateProgress(nbr);
                            // A missing supplier is copied and saved first so the invoice can
                            // refer to it. If the source lacks it too, the invoice is still added.
                            if ( qlu.fournisseurs.FirstOrDefault(x => x.fournisseurid == ff.fournisseurid) is null)
                            {
                                var fournisseurorigine = contexteceur.fournisseurs.FirstOrDefault(x => x.fournisseurid == ff.fournisseurid);
                                if (fournisseurorigine != null)
                                {

                                    qlu.fournisseurs.Add(new fournisseur() { fournisseurid = fournisseurorigine.fournisseurid, fournisseurcode = fournisseurorigine.fournisseurcode, nom = fournisseurorigine.nom, mf = fournisseurorigine.mf, rc = fournisseurorigine.rc, tel = fournisseurorigine.tel, adressefacturation = fournisseurorigine.adressefacturation, adresselivraison = fournisseurorigine.adresselivraison, fax = fournisseurorigine.fax, modepieceid = fournisseurorigine.modepieceid });
                                    qlu.SaveChanges();
                                }

                            }

                            // Keeps the source id, number and internal number, and copies
                            // droittimbre from the source. The site is set to the current one.
                            var ffresult = qlu.ffactures.Add(new ffacture() { ffactureid = ff.ffactureid, fournisseurid = ff.fournisseurid, ffacturenumero = ff.ffacturenumero, numerointerne = ff.numerointerne, tauxrs = ff.tauxrs, modepieceid = ff.modepieceid, ffacturedate = ff.ffacturedate, siteid = mydbinit.mysite.siteid, droittimbre = ff.droittimbre,correction=ff.correction });
                            qlu.SaveChanges();

                            foreach (var dd in distdet.Where(x => x.ffactureid == ff.ffactureid))
                            {
                                // Products are copied without their famille or sousfamille, unlike
                                // in Confirmer.
                                if ( qlu.produits.FirstOrDefault(x => x.produitid == dd.produitid) is null)
                                {
                                    var produitorigine = contexteceur.produits.FirstOrDefault(x => x.produitid == dd.produitid);
                                    if (produitorigine != null)
                                    {
                                        qlu.produits.Add(new produit() { produitid = produitorigine.produitid, produitcode = produitorigine.produitcode, produitlibelle = produitorigine.produitlibelle, produitlibellecourt = produitorigine.produitlibellecourt, typeproduitid = produitorigine.typeproduitid, familleid = produitorigine.familleid, sousfamilleid = produitorigine.sousfamilleid, reference = produitorigine.reference, uniteid = produitorigine.uniteid, ht_achat = produitorigine.ht_achat, ttc_achat = produitorigine.ttc_achat, ht_vente = produitorigine.ht_vente, ht_vente2 = produitorigine.ht_vente2, ttc_vente = produitorigine.ttc_vente, ttc_vente2 = produitorigine.ttc_vente2, fodecachat = produitorigine.fodecachat, dcachat = produitorigine.dcachat, fodecvente = produitorigine.fodecvente, dcvente = produitorigine.dcvente, tvaachat = produitorigine.tvaachat, tvavente = produitorigine.tvavente, taxefamilleid = produitorigine.taxefamilleid, barcode2 = produitorigine.barcode2 });
                                        qlu.SaveChanges();
                                    }
                                }
                                // Line amounts, taxes included, are copied as stored, with nothing
                                // recomputed.
                                qlu.detffactures.Add(new detffacture() { ffactureid = ffresult.Entity.ffactureid, siteid = dd.siteid, produitid = dd.produitid, description = dd.description, ht = dd.ht, ttc = dd.ttc, qte = dd.qte, remise = dd.remise, taxe1 = dd.taxe1, vtaxe1 = dd.vtaxe1, taxe2 = dd.taxe2, vtaxe2 = dd.vtaxe2, tva = dd.tva, vtva = dd.vtva, taxefamilleid = dd.taxefamilleid, totalht = dd.totalht, totalhtnet = dd.totalhtnet, totalttc = dd.totalttc, totalttcnet = dd.totalttcnet });

                            }
                            // One save per invoice writes its lines before the next invoice is
                            // handled.
                            qlu.SaveChanges();


                            nbr++;



                        }

                        // Credit notes go through the same steps using the favoir tables.
                        foreach (var ff in dist2)
                        {
                            pb.UpdateProgress(nbr);
                            if (qlu.fournisseurs.FirstOrDefault(x => x.fournisseurid == ff.fournisseurid) is null)
                            {
                                var fournisseurorigine = contexteceur.fournisseurs.FirstOrDefault(x => x.fournisseurid == ff.fournisseurid);
                                if (fournisseurorigine != null)
                                {

                                    qlu.fournisseurs.Add(new fournisseur() { fournisseurid = fournisseurorigine.fournisseurid, fournisseurcode = fournisseurorigine.fournisseurcode, nom = fournisseurorigine.nom, mf = fournisseurorigine.mf, rc = fournisseurorigine.rc, tel = fournisseurorigine.tel, adressefacturation = fournisseurorigine.adressefacturation, adresselivraison = fournisseurorigine.adresselivraison, fax = fournisseurorigine.fax, modepieceid = fournisseurorigine.modepieceid });
                                    qlu.SaveChanges();
                                }

                            }

                            // droittimbre is set to 0 whatever the source holds.
                            var ffresult = qlu.favoirs.Add(new favoir() { favoirid = ff.favoirid, fournisseurid = ff.fournisseurid, favoirnumero = ff.favoirnumero, numerointerne = ff.numerointerne, tauxrs = ff.tauxrs, modepieceid = ff.modepieceid, favoirdate = ff.favoirdate, siteid = mydbinit.mysite.siteid, droittimbre = 0, correction = ff.correction });
                            qlu.SaveChanges();

                            foreach (var dd in distdet2.Where(x => x.favoirid == ff.favoirid))
                            {
                                if (qlu.produits.FirstOrDefault(x => x.produitid == dd.produitid) is null)
                                {
                                    var produitorigine = contexteceur.produits.FirstOrDefault(x => x.produitid == dd.produitid);
                                    if (produitorigine != null)
                                    {
                                        qlu.produits.Add(new produit() { produitid = produitorigine.produitid, produitcode = produitorigine.produitcode, produitlibelle = produitorigine.produitlibelle, produitlibellecourt = produitorigine.produitlibellecourt, typeproduitid = produitorigine.typeproduitid, familleid = produitorigine.familleid, sousfamilleid = produitorigine.sousfamilleid, reference = produitorigine.reference, uniteid = produitorigine.uniteid, ht_achat = produitorigine.ht_achat, ttc_achat = produitorigine.ttc_achat, ht_vente = produitorigine.ht_vente, ht_vente2 = produitorigine.ht_vente2, ttc_vente = produitorigine.ttc_vente, ttc_vente2 = produitorigine.ttc_vente2, fodecachat = produitorigine.fodecachat, dcachat = produitorigine.dcachat, fodecvente = produitorigine.fodecvente, dcvente = produitorigine.dcvente, tvaachat = produitorigine.tvaachat, tvavente = produitorigine.tvavente, taxefamilleid = produitorigine.taxefamilleid, barcode2 = produitorigine.barcode2 });
                                        qlu.SaveChanges();
                                    }
                                }
                                qlu.detfavoirs.Add(new detfavoir() { favoirid = ffresult.Entity.favoirid, siteid = dd.siteid, produitid = dd.produitid, description = dd.description, ht = dd.ht, ttc = dd.ttc, qte = dd.qte, remise = dd.remise, taxe1 = dd.taxe1, vtaxe1 = dd.vtaxe1, taxe2 = dd.taxe2, vtaxe2 = dd.vtaxe2, tva = dd.tva, vtva = dd.vtva, taxefamilleid = dd.taxefamilleid, totalht = dd.totalht, totalhtnet = dd.totalhtnet, totalttc = dd.totalttc, totalttcnet = dd.totalttcnet });

                            }
                            qlu.SaveChanges();


                            nbr++;



                        }
                        // On failure the rollback discards both invoices and credit notes from
                        // this run, and the error is shown.
                        qlu.Database.CommitTransaction();
                    }
                    catch (Exception exp)
                    {
                        qlu.Database.RollbackTransaction();
                        DXMessageBox.Show(exp.Message);
                    }
                }
            }
            catch (Exception r)
            {
                // Errors raised outside the inner block, such as while reading the source lists,
                // are shown here.
                DXMessageBox.Show(r.Message);

                
            }
            finally
            {
           

                if (pb != null)
                    pb.Close();
            }
        }
       



        /// <summary>
        /// The return-note version of Confirmer: copies the selected return notes and creates one
        /// cavoir per client row. It has no Myvalmax check and does not run the purchase import.
        /// </summary>
        [Command]
        public void Confirmerbr(object args)
        {
            try
            {

                ObservableCollection<cavoir> lsf = new ObservableCollection<Galvalia.Model.cavoir>();

                // An empty listing, or one with no selected client row, ends the command before
                // the prompt.
                if (Databr == null || !Databr.Any() )
                {
                    return;
                }

                if (!Databr.Where(x => x.IsSelected).Any() )
                {
                    return;
                }
                if ((DXMessageBox.Show("Confirmation", "Voulez vous générer des avoirs ?", System.Windows.MessageBoxButton.YesNo)) == System.Windows.MessageBoxResult.No)
                    return;

                pb = new ProgressDialog();
                // The range counts every row in Databr, selected or not.
                pb.SetProgressProprity(1, Databr.Count, false);
                pb.Show();

                int nbr = 0;
                var contextsourcebous = new departmentContext(true);
                using (var qlu = new departmentContext())
                {

                    try
                    {
                        qlu.Database.BeginTransaction();

                        // Rows without a selected note are skipped.
                        foreach (var ff in Databr.Where(x => x.IsSelected && x.DetData.Any(d => d.IsSelected)))
                        {
                            pb.UpdateProgress(nbr);
                            if (qlu.clients.Where(x => x.clientid == ff.clientid).FirstOrDefault() is null)
                            {
                                var clientorigine = contextsourcebous.clients.Where(x => x.clientid == ff.clientid).FirstOrDefault();
                                if (clientorigine != null)
                                {

                                    qlu.clients.Add(new client() { clientid = clientorigine.clientid, clientcode = clientorigine.clientcode, nom = clientorigine.nom, mf = clientorigine.mf, rc = clientorigine.rc, tel = clientorigine.tel, adressefacturation = clientorigine.adressefacturation, adresselivraison = clientorigine.adresselivraison, fax = clientorigine.fax, modepieceid = clientorigine.modepieceid, tarifid = clientorigine.tarifid });
                                    qlu.SaveChanges();
                                }

                            }



                            foreach (var cc in ff.DetData.Where(x => x.IsSelected))
                            {
                                // The copied note keeps its source id as cbrid, which the lines
                                // and credit-note lines below match on.
                                qlu.cbrs.Add(new Galvalia.Model.cbr() { cbrid = cc.id, clientid = cc.clientid, cbrnumero = cc.numero, cbrdate = cc.date, totalbrutht = (cc.totalht), siteid = mydbinit.mysite.siteid });

                                qlu.SaveChanges();

                                // Only lines stored under the current site are copied. Missing
                                // products are copied without their famille or sousfamille.
                                foreach (var dd in contextsourcebous.detcbrs.Where(x => x.cbrid == cc.id && x.siteid == mydbinit.mysite.siteid))
                                {
                                    if (qlu.produits.Where(x => x.produitid == dd.produitid).FirstOrDefault() is null)
                                    {
                                        var produitorigine = contextsourcebous.produits.Where(x => x.produitid == dd.produitid).FirstOrDefault();
                                        if (produitorigine != null)
                                        {
                                            qlu.produits.Add(new produit() { produitid = produitorigine.produitid, produitcode = produitorigine.produitcode, produitlibelle = produitorigine.produitlibelle, produitlibellecourt = produitorigine.produitlibellecourt, typeproduitid = produitorigine.typeproduitid, familleid = produitorigine.familleid, sousfamilleid = produitorigine.sousfamilleid, reference = produitorigine.reference, uniteid = produitorigine.uniteid, ht_achat = produitorigine.ht_achat, ttc_achat = produitorigine.ttc_achat, ht_vente = produitorigine.ht_vente, ht_vente2 = produitorigine.ht_vente2, ttc_vente = produitorigine.ttc_vente, ttc_vente2 = produitorigine.ttc_vente2, fodecachat = produitorigine.fodecachat, dcachat = produitorigine.dcachat, fodecvente = produitorigine.fodecvente, dcvente = produitorigine.dcvente, tvaachat = produitorigine.tvaachat, tvavente = produitorigine.tvavente, taxefamilleid = produitorigine.taxefamilleid, barcode2 = produitorigine.barcode2 });
                                            qlu.SaveChanges();
                                        }
                                    }

                                    // Unlike in Confirmer, each line keeps its own date.
                                    qlu.detcbrs.Add(new detcbr() { cbrid = cc.id, siteid = dd.siteid, produitid = dd.produitid, description = dd.description, ht = dd.ht, ttc = dd.ttc, qte = dd.qte, remise = dd.remise, taxe1 = dd.taxe1, vtaxe1 = dd.vtaxe1, taxe2 = dd.taxe2, vtaxe2 = dd.vtaxe2, tva = dd.tva, vtva = dd.vtva, taxefamilleid = dd.taxefamilleid, totalht = dd.totalht, totalhtnet = dd.totalhtnet, totalttc = dd.totalttc, totalttcnet = dd.totalttcnet, date = dd.date });


                                }
                                qlu.SaveChanges();


                            }



                            // Same date rule as Confirmer: Mydatelivraison when set, otherwise the
                            // listing day.
                            var datetoordeer = (Mydatelivraison.HasValue ? Mydatelivraison.Value : ff.date);
                            // Credit notes are numbered on the year of cavoirdate. Credit notes
                            // carry no droittimbre, unlike invoices.
                            var cfresult = qlu.cavoirs.Add(new cavoir() { cbrid = ff.DetData.Where(x => x.IsSelected).FirstOrDefault().id, clientid = ff.clientid, cavoirnumero = cavoir.Getnumber(qlu.cavoirs.AsNoTracking(), datetoordeer.Year, 0, 0), cavoirdate = datetoordeer, siteid = mydbinit.mysite.siteid });
                            qlu.SaveChanges();



                            // Collected for the print prompt after the commit.
                            lsf.Add(cfresult.Entity);
                            foreach (var cc in ff.DetData.Where(x => x.IsSelected))
                            {
                                // Credit-note lines are projected from the return-note lines just
                                // saved in the destination. Amounts and taxes are copied as
                                // stored, and detcbrid links each line to its return-note line.
                                qlu.detcavoirs.AddRange(
                                        qlu.detcbrs.Where(x => x.cbrid == cc.id && x.siteid == mydbinit.mysite.siteid).Select(x => new detcavoir()
                                        {

                                            detcbrid = x.detcbrid,
                                            cavoirid = cfresult.Entity.cavoirid,
                                            siteid = x.siteid,
                                            produitid = x.produitid,
                                            description = x.description,
                                            ht = x.ht,
                                            ttc = x.ttc,
                                            qte = x.qte,
                                            remise = x.remise,
                                            taxe1 = x.taxe1,
                                            vtaxe1 = x.vtaxe1,
                                            taxe2 = x.taxe2,
                                            vtaxe2 = x.vtaxe2,
                                            tva = x.tva,
                                            vtva = x.vtva,
                                            taxefamilleid = x.taxefamilleid,
                                            totalht = x.totalht,
                                            totalhtnet = x.totalhtnet,
                                            totalttc = x.totalttc,
                                            totalttcnet = x.totalttcnet,
                                           date = x.date
                                        }));


                                qlu.SaveChanges();

                            }

                            nbr++;



                        }



                        // Commits once after every row. The progress dialog stays open through the
                        // print prompt until the finally block closes it.
                        qlu.Database.CommitTransaction();
                        if ((DXMessageBox.Show("Information", "Import Terminé avec sussés ,voulez vous lancer l'impression des avoirs générés ?", System.Windows.MessageBoxButton.YesNo)) != System.Windows.MessageBoxResult.No)
                        {
                            mycalcul.PrintMycavoirmultiple(lsf);
                        }
                        // Refreshes only the return-note listing.
                        Consulterbr(null);

                    }
                    catch (Exception exp)
                    {
                        qlu.Database.RollbackTransaction();
                        DXMessageBox.Show(exp.Message);

                    }
                }
            }
            catch (Exception)
            {
            }
            finally
            {


                if (pb != null)
                    pb.Close();
            }
        }
        /// <summary>
        /// Removes this view's entry from the shared menu and disposes the listing context. Any
        /// exception is discarded.
        /// </summary>
        [Command]
        public void MyClose(object obj)
        {
            try
            {
                DevAVDbViewModel.DefaultMenu.RemoveByid("importfactureView");

                mycontext.Dispose();
            }
            catch (Exception)
            {

              
            }
        }
     
        /// <summary>
        /// Builds Data: one ParentTestData per client, with its delivery notes not yet imported as
        /// TestData children, plus the totals. It then refreshes the return-note listing.
        /// </summary>
        [Command]
        public void Consulter(object args)
        {
            try
            {

                // Time parts are dropped so the bounds compare whole days, inclusive at both ends.
                var datedepart = datedebut;
                if (datedebut.HasValue)
                    datedepart = datedebut.Value.Date;

                var mydatefin = datefin;
                if (datefin.HasValue)
                    mydatefin = datefin.Value.Date;
              
                // Every client's id, name and code is loaded into memory for the join below. A
                // note whose client is missing from this list drops out of the listing.
                var lscientnull = mycontext.clients.AsNoTracking().Select(x => new client { clientid = x.clientid, nom = x.nom,clientcode=x.clientcode }).ToList();

                bool isclient = false;

                // Only switches the client filter on; the id actually compared is Myclientid.
                if (SelectedClient != null)
                {

                    isclient = true;
                }


                // Default context, used only to find which notes it already holds.
                var departmentcont = new departmentContext();



                var lscbls2 = departmentcont.cbls.AsNoTracking().Select(x => x.cblid).ToList();
                // Still a query at this point; the joins below reuse it. It needs both a positive
                // header total and one at least Myvalmin, so with Myvalmin 100 a note with
                // totalttc 80 is left out.
                var querycbls = mycontext.cbls.AsNoTracking().Where(x => !lscbls2.Contains(x.cblid) && x.totalttc > 0 && x.totalttc >= Myvalmin && (datedepart != null ? x.cbldate.Date >= datedepart : true) && (mydatefin != null ? x.cbldate.Date <= mydatefin : true) && (isclient ? x.clientid == this.Myclientid : true));
                // Materialized once so the line query can use the ids as a Contains list.
                var lscbls = querycbls.Select(x => x.cblid).ToList();
                // Reads line totals from the central context for the current site. It keeps
                // notes whose summed net TTC is strictly above Myvalmin,
                // while the header filter above used >= on the header total. A note can pass one
                // test and fail the other.
                var lsdcbl = mycontext.detcbls.AsNoTracking().Where(x => lscbls.Contains(x.cblid) && x.siteid == mydbinit.mysite.siteid).GroupBy(v => new { v.cblid }).Select(x => new ParentTestData() { id = x.Key.cblid, totalht = x.Sum(j => j.totalht), totalhtnet = x.Sum(j => j.totalhtnet), totaldc = x.Sum(j => j.vtaxe1), totalfodec = x.Sum(j => j.vtaxe2), totaltva = x.Sum(j => j.vtva), totalttc = x.Sum(j => j.totalttcnet), date = DateTime.Now.Date }).Where(x => x.totalttc > Myvalmin);

                // Matches each line total with its note header and client. remise is totalht minus
                // totalhtnet, so 1000 and 950 give 50. The row date is the note's date.
                var lsdetail = lsdcbl.Join(querycbls, l1 => l1.id, l2 => l2.cblid, (l1, l2) => new { l1, l2 }).Join(lscientnull, h => h.l2.clientid, l3 => l3.clientid, (h, l3) => new ParentTestData() { id = h.l1.id, totalht = h.l1.totalht, totalhtnet = h.l1.totalhtnet, remise = h.l1.totalht - h.l1.totalhtnet, totaltva = h.l1.totaltva, totalfodec = h.l1.totalfodec, totaldc = h.l1.totaldc, totalttc = h.l1.totalttc, date = h.l2.cbldate, raison = l3.nom, clientid = l3.clientid, clientcode = l3.clientcode, numero = h.l2.cblnumero });
                // Per-client sums of the note rows. Name and code come from the client's first
                // row. The date is today, which Confirmer uses as the invoice date when
                // Mydatelivraison is null.
                var lsf = lsdetail.GroupBy(v => new { v.clientid }).Select(x => new ParentTestData() { clientid = x.Key.clientid, raison = x.FirstOrDefault().raison, clientcode = x.FirstOrDefault().clientcode, totalht = x.Sum(j => j.totalht), remise = x.Sum(j => j.remise), totalhtnet = x.Sum(j => j.totalhtnet), date = DateTime.Now.Date, totaldc = x.Sum(j => j.totaldc), totalfodec = x.Sum(j => j.totalfodec), totaltva = x.Sum(j => j.totaltva), totalttc = x.Sum(j => j.totalttc) });
                // A new collection replaces Data, so the previous rows and their selection flags
                // are discarded.
                Data = new ObservableCollection<ParentTestData>();

                foreach (var item in lsf)
                {
                   
                    // lsdetail is a deferred query, so it runs again for each client here to
                    // collect that client's notes.
                    var result = lsdetail.Where(x => x.clientid == item.clientid).Select(x => new TestData() { id = x.id,clientid=x.clientid,raison=x.raison,clientcode=x.clientcode,numero=x.numero, totalht = x.totalht, remise = x.remise, totalhtnet = x.totalhtnet,date=x.date, totaldc = x.totaldc, totalfodec = x.totalfodec, totaltva = x.totaltva, totalttc = x.totalttc }).ToList();

                    item.DetData = new ObservableCollection<TestData>(result);
                    Data.Add(item);
                }
                // Data has a plain auto-property with no notification, so the change is announced
                // here.
                RaisePropertyChanged(nameof(Data));
                if (Data != null && Data.Any())
                {
                    // Totals come from the client rows: Mytotht sums totalhtnet and Mytotttc sums
                    // totalttc. With no rows, all three are zero.
                    Mytotligne = mycalcul.Count(Data);
                    Mytotht = Data.Sum(x => x.totalhtnet);
                    Mytotttc = Data.Sum(x => x.totalttc);
                }
                else
                {
                    Mytotligne = 0;
                    Mytotht = 0;
                    Mytotttc = 0;
                }
                RaisePropertyChanged(nameof(Mytotligne));
                RaisePropertyChanged(nameof(Mytotht));
                RaisePropertyChanged(nameof(Mytotttc));



                // Keeps the return-note listing in step with the same dates and client.
                Consulterbr(null);

            }
            catch (Exception r)
            {
               DXMessageBox.Show(r.Message);
            }
        }
        /// <summary>
        /// The same as Consulter for return notes, but with no Myvalmin filter. Lines are read
        /// for the current site.
        /// </summary>
        public void Consulterbr(object args)
        {
            try
            {


                var datedepart = datedebut;
                if (datedebut.HasValue)
                    datedepart = datedebut.Value.Date;

                var mydatefin = datefin;
                if (datefin.HasValue)
                    mydatefin = datefin.Value.Date;
                
                var lscientnull = mycontext.clients.AsNoTracking().Select(x => new client { clientid = x.clientid, nom = x.nom, clientcode = x.clientcode }).ToList();

                bool isclient = false;

                if (SelectedClient != null)
                {

                    isclient = true;
                }


                var departmentcont = new departmentContext();



                var lscbrs2 = departmentcont.cbrs.AsNoTracking().Select(x => x.cbrid).ToList();
                // Same filter as Consulter but without the Myvalmin bound, so any return note with
                // a positive totalttc in range is listed.
                var querycbrs = mycontext.cbrs.AsNoTracking().Where(x => !lscbrs2.Contains(x.cbrid) && x.totalttc > 0 && (datedepart != null ? x.cbrdate.Date >= datedepart : true) && (mydatefin != null ? x.cbrdate.Date <= mydatefin : true) && (isclient ? x.clientid == this.Myclientid : true));
                var lscbrs = querycbrs.Select(x => x.cbrid).ToList();
                // Line totals are kept with no minimum, unlike in Consulter.
                var lsdcbl = mycontext.detcbrs.AsNoTracking().Where(x => lscbrs.Contains(x.cbrid) && x.siteid == mydbinit.mysite.siteid).GroupBy(v => new { v.cbrid }).Select(x => new ParentTestData() { id = x.Key.cbrid, totalht = x.Sum(j => j.totalht), totalhtnet = x.Sum(j => j.totalhtnet), totaldc = x.Sum(j => j.vtaxe1), totalfodec = x.Sum(j => j.vtaxe2), totaltva = x.Sum(j => j.vtva), totalttc = x.Sum(j => j.totalttcnet), date = DateTime.Now.Date });

                var lsdetail = lsdcbl.Join(querycbrs, l1 => l1.id, l2 => l2.cbrid, (l1, l2) => new { l1, l2 }).Join(lscientnull, h => h.l2.clientid, l3 => l3.clientid, (h, l3) => new ParentTestData() { id = h.l1.id, totalht = h.l1.totalht, totalhtnet = h.l1.totalhtnet, remise = h.l1.totalht - h.l1.totalhtnet, totaltva = h.l1.totaltva, totalfodec = h.l1.totalfodec, totaldc = h.l1.totaldc, totalttc = h.l1.totalttc, date = h.l2.cbrdate, raison = l3.nom, clientid = l3.clientid, clientcode = l3.clientcode, numero = h.l2.cbrnumero });
                var lsf = lsdetail.GroupBy(v => new { v.clientid }).Select(x => new ParentTestData() { clientid = x.Key.clientid, raison = x.FirstOrDefault().raison, clientcode = x.FirstOrDefault().clientcode, totalht = x.Sum(j => j.totalht), remise = x.Sum(j => j.remise), totalhtnet = x.Sum(j => j.totalhtnet), date = DateTime.Now.Date, totaldc = x.Sum(j => j.totaldc), totalfodec = x.Sum(j => j.totalfodec), totaltva = x.Sum(j => j.totaltva), totalttc = x.Sum(j => j.totalttc) });
                // Rebuilt from scratch, discarding earlier rows and their selection flags, as with
                // Data.
                Databr = new ObservableCollection<ParentTestData>();

                foreach (var item in lsf)
                {

                    var result = lsdetail.Where(x => x.clientid == item.clientid).Select(x => new TestData() { id = x.id, clientid = x.clientid, raison = x.raison, clientcode = x.clientcode, numero = x.numero, totalht = x.totalht, remise = x.remise, totalhtnet = x.totalhtnet, date = x.date, totaldc = x.totaldc, totalfodec = x.totalfodec, totaltva = x.totaltva, totalttc = x.totalttc }).ToList();

                    item.DetData = new ObservableCollection<TestData>(result);
                    Databr.Add(item);
                }

                RaisePropertyChanged(nameof(Databr));

                if (Databr != null && Databr.Any())
                {
                    // The br totals are worked out from Databr the same way Consulter works them
                    // out from Data.
                    Mytotlignebr = mycalcul.Count(Databr);
                    Mytothtbr = Databr.Sum(x => x.totalhtnet);
                    Mytotttcbr = Databr.Sum(x => x.totalttc);
                }
                else
                {
                    Mytotlignebr = 0;
                    Mytothtbr = 0;
                    Mytotttcbr = 0;
                }
                RaisePropertyChanged(nameof(Mytotlignebr));
                RaisePropertyChanged(nameof(Mytothtbr));
                RaisePropertyChanged(nameof(Mytotttcbr));
            }
            catch (Exception r)
            {
                DXMessageBox.Show(r.Message);
            }
        }


        /// <summary>
        /// Each read queries clients again through client.GetclientInfo and returns a new
        /// collection. On an exception the getter returns null.
        /// </summary>
        public ObservableCollection<client> LookUpclients
        {
            get
            {

                try
                {

                    return new ObservableCollection<client>(client.GetclientInfo(mycontext.clients, false));
                }
                catch (Exception)
                {


                }
                return null;

            }
            set { _LookUpclients = value; RaisePropertyChanged(nameof(LookUpclients)); }
        }

        /// <summary>
        /// Both stay null until the first listing, which is why Confirmer and Confirmerbr check for
        /// null. Only Consulter and Consulterbr replace them.
        /// </summary>
        public ObservableCollection<ParentTestData> Data { get; set; }
        public ObservableCollection<ParentTestData> Databr { get; set; }

        private ObservableCollection<TestData> _SelectedItems;
        public ObservableCollection<TestData> SelectedItems
        {
            get => _SelectedItems;
            set
            {
                _SelectedItems = value;
                RaisePropertyChanged(nameof(SelectedItems));
            }
        }
        private ObservableCollection<TestData> _SelectedbrItems;
        public ObservableCollection<TestData> SelectedbrItems
        {
            get => _SelectedbrItems;
            set
            {
                _SelectedbrItems = value;
                RaisePropertyChanged(nameof(SelectedbrItems));
            }
        }

        bool selectAllItems;
        /// <summary>
        /// Writes IsSelected on each client row in Data. This setter does not write the notes' own
        /// flags, and Confirmer still needs at least one selected note in a row.
        /// </summary>
        public bool SelectAllItems
        {
            get
            {
                return selectAllItems;
            }
            set
            {
                selectAllItems = value;
                RaisePropertyChanged(nameof(SelectAllItems));
                // Before the first Consulter assigns Data, there are no rows to update.
                foreach (ParentTestData i in Data ?? Enumerable.Empty<ParentTestData>())
                {
                    i.IsSelected = value;
                }
            }
        }
        bool selectbrAllItems;
        /// <summary>
        /// Writes IsSelected on each client row in Databr, in the same way as SelectAllItems does
        /// for Data.
        /// </summary>
        public bool SelectbrAllItems
        {
            get
            {
                return selectbrAllItems;
            }
            set
            {
                selectbrAllItems = value;
                RaisePropertyChanged(nameof(SelectbrAllItems));
                // Before the first Consulterbr assigns Databr, there are no rows to update.
                foreach (ParentTestData i in Databr ?? Enumerable.Empty<ParentTestData>())
                {
                    i.IsSelected = value;
                }
            }
        }
        private ObservableCollection<ParentTestData> _SelectedfactItems;
        public ObservableCollection<ParentTestData> SelectedfactItems
        {
            get => _SelectedfactItems;
            set
            {
                _SelectedfactItems = value;
                RaisePropertyChanged(nameof(SelectedfactItems));
            }
        }

    }

}
