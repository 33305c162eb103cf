/*
 * Shows the detail lines of one chiffrage in a grid, lets the user reprice them through a margin,
 * an HT figure or a TTC figure, and then copies the chiffrage into a new cdevis with its lines and
 * components. The constructor loads the lines into Detailbls through the lazily created mycontext,
 * and calcultotal sums them into the four summary editors and derives the overall margin. Cell
 * validation reprices a single row, while the three summary editors and the margin button reprice
 * every row from its htachat; the currentcalc flag stops those handlers from re-entering each
 * other when one writes another editor's value. All on-screen conversions use the fixed 19 percent
 * in tvavente, whereas createcdevis writes the header, each line and its components inside one
 * transaction on a separate context, with tax rates read from each product according to the flags
 * of the mode piece, then opens the new document in a tab and closes the window.
 */
using DevExpress.Xpf.Core;
using DevExpress.Xpf.Grid;
using Galvalia.Model;
using Microsoft.EntityFrameworkCore;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;

namespace Galvalia.Views
{
    /// <summary>
    /// Logique d'interaction pour mastertransfertchiffrage.xaml
    /// </summary>
    public partial class mastertransfertchiffrage : Window, INotifyPropertyChanged
    {

        /// <summary>
        /// Backing field for mycontext; it stays null until the getter first runs.
        /// </summary>
        departmentContext _context;
        protected departmentContext mycontext
        {
            // Creates the context on first read and reuses it afterwards, so the loading in
            // Afficher and the lookups at the start of createcdevis go through the same instance.
            get { return _context ?? (_context = new departmentContext()); }
            set
            {
                // Replacing the context notifies bindings; the previous instance is simply dropped
                // by this setter.
                _context = value;
                RaisePropertyChanged("mycontext");
            }
        }
        public event PropertyChangedEventHandler PropertyChanged;
        private void RaisePropertyChanged(string propertyName)
        {
            // The event is null while nothing has subscribed, so the check avoids a
            // NullReferenceException when raising.
            if (this.PropertyChanged != null)
                this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }


        public long Myclientid { get; set; }
        /// <summary>
        /// Mydocid selects the chiffrage whose lines Afficher loads and whose header createcdevis
        /// reloads and copies.
        /// </summary>
        public long Mydocid { get; set; }
        /// <summary>
        /// Chiffrage passed in by the caller; this window reads only its chiffragenumero for the
        /// title and its modepieceid for the tax branch, while createcdevis reloads the full record
        /// by Mydocid.
        /// </summary>
        public chiffrage Entity { get; set; }

        /// <summary>
        /// Fixed VAT percentage used by every HT/TTC conversion on this window: ttc = ht * (1 + 19
        /// / 100), so an HT of 100 shows 119 TTC. It is not used when lines are written by
        /// createcdevis, which reads the rate from each product.
        /// </summary>
        private decimal tvavente { get; set; } = 19;

        /// <summary>
        /// Rows shown in griddet; the same instances are edited by the grid and by the margin
        /// handlers and then copied by createcdevis, so the prices edited here are the ones that
        /// reach the new lines.
        /// </summary>
        ObservableCollection<detchiffrage> _detailbls = new ObservableCollection<detchiffrage>();
        public mastertransfertchiffrage(long docid, long cltid, chiffrage _Entity)
        {
            try
            {
                // The controls must exist before Afficher sets the grid source and before mydate
                // and the summary editors are written.
                InitializeComponent();
                this.DataContext = this;
                // Mydocid has to be set before Afficher, whose query filters the detail lines by
                // it.
                Mydocid = docid;
                Myclientid = cltid;
                Entity = _Entity;
                Afficher(null);
                mydate.EditValue = DateTime.Now;
                // Runs after Afficher so the summary editors start from the loaded rows.
                calcultotal();
                this.Title = "Transfert Chiffrage N° : " + Entity.chiffragenumero.ToString() + " ---> Devis";
            }
            catch (Exception ex)
            {
                return;
            }

        }
        public ObservableCollection<Galvalia.Model.detchiffrage> Detailbls
        {
            get
            {
                return _detailbls;
            }
            set
            {
                // The assignment is skipped for the same instance, but the change notification is
                // raised either way.
                if (_detailbls != value)
                {
                    _detailbls = value;
                }
                RaisePropertyChanged(nameof(Detailbls));
            }
        }
        int mymodeid = 0;
        public int Mymodeid
        {
            get { return mymodeid; }
            set
            {
                // Returns early on an equal value so no notification is raised for an assignment
                // that changes nothing.
                if (this.mymodeid == value)
                    return;
                this.mymodeid = value;
                RaisePropertyChanged(nameof(Mymodeid));
            }
        }
        /// <summary>
        /// Builds the devis in a fixed order: the header first so its generated cdevisid exists,
        /// then each line saved one by one so its detcdevisid exists for the components copied
        /// under it. All writes share one transaction on a fresh context and any failure rolls them
        /// back. Header totals come from the stored chiffrage, while line prices come from the rows
        /// in Detailbls as edited on this window.
        /// </summary>
        private void createcdevis()
        {
            try
            {
                // Same checks as btmarge: the HT sale total must exceed the cost total and the
                // margin must be above zero, otherwise nothing is written and the window stays
                // open.
                if (txtventeht.Value <= txtcout.Value)
                {
                    DXMessageBox.Show("Prix non valide");
                    return;
                }
                if (txtmarge.Value <= 0)
                {
                    DXMessageBox.Show("Marge non valide");
                    return;
                }

                // The istaxe and istva flags of this mode piece select one of the four pricing
                // branches in the line loop below.
                Mymodeid = Entity.modepieceid;
                modepiece mymodep = mycontext.modepieces.Where(x => x.modepieceid == Mymodeid).FirstOrDefault();

                long reference = 0;
                long mycdevisId = 0;
                // Document number for the new devis, obtained from cdevis.Getnumber for the
                // current year; it is read through mydbinit.mycontext, outside the transaction
                // opened below.
                reference = cdevis.Getnumber(mydbinit.mycontext.cdeviss.AsNoTracking(), System.DateTime.Now.Year, 0);
                // Reloads the chiffrage by Mydocid through chiffrage.GetInfo; its header fields
                // and totals are copied as stored, not the values shown in the summary editors.
                chiffrage mymaster = chiffrage.GetInfo(mycontext.chiffrages.Where(x => x.chiffrageid == Mydocid)).FirstOrDefault();
                // Lines are written in ordre sequence; an empty list returns before any context or
                // transaction is opened, leaving the window open.
                List<detchiffrage> sourceBLs = Detailbls.OrderBy(x => x.ordre).ToList();
                if (sourceBLs == null || !sourceBLs.Any()) return;
                // Captured once before the transaction so every line that uses it gets the same
                // date.
                DateTime mydocdate = mydate.DateTime;

                // A context separate from mycontext holds all the writes; it and its transaction
                // end with this using block.
                using (departmentContext ctx = new departmentContext() { })
                {
                    try
                    {
                        // Every SaveChanges below runs inside this transaction, so rows saved
                        // early only to obtain their ids are undone too if a later step fails.
                        ctx.Database.BeginTransaction();
                        // cdevisdate and datecreation take today's date rather than the date
                        // editor's value; the state starts at etatdevisid 1.
                        cdevis newdocument = new()
                        {
                            cdevisnumero = reference,
                            cdevisdate = System.DateTime.Now.Date,
                            datecreation = System.DateTime.Now.Date,
                            clientid = mymaster.clientid,
                            etatdevisid = 1,
                            modepieceid = mymaster.modepieceid,
                            chiffrageid = mymaster.chiffrageid,
                            siteid = mymaster.siteid,
                            totalbrutht = mymaster.totalbrutht,
                            totalnetht = mymaster.totalnetht,
                            remise = mymaster.remise,
                            totalqte = mymaster.totalqte,
                            vremise = mymaster.vremise,
                            totalttc = mymaster.totalttc,
                            totaltva = mymaster.totaltva,
                            droittimbre = mymaster.droittimbre,
                            raison = mymaster.raison,
                            employeeid = mymaster.employeeid,
                            modalitereglementid = mymaster.modalitereglementid,
                            affaireid = mymaster.affaireid,
                            nomaffaire = mymaster.nomaffaire,
                            description = mymaster.description,
                        };
                        // Saved at once so the database assigns cdevisid, which every line and
                        // component below references.
                        ctx.cdeviss.Add(newdocument); ctx.SaveChanges();
                        mycdevisId = newdocument.cdevisid;
                        long detid = 0;
                        // Per-line working values: mdcvente and mdfvente hold the two product tax
                        // percentages, mtaxe1 and mtaxe2 their amounts, mtvat the VAT percentage,
                        // mtvaarticle its amount, and mvprixuht the running net price as each tax
                        // is stacked on.
                        decimal mdcvente = 0, mdfvente = 0, mvprixuht = 0, mvprixuttc = 0, mtaxe1 = 0, mtaxe2 = 0, mhttotalht = 0, mhttotalttc = 0, mtvatotal = 0, mtvat = 0, mtvaarticle = 0;
                        foreach (detchiffrage item in sourceBLs)
                        {
                            // Reset for each line so a branch that skips a tax stores zero rather
                            // than the previous line's value; mvprixuht is reassigned from the row
                            // in every branch, and the branches that store mvprixuttc assign it
                            // first.
                            mdcvente = 0; mdfvente = 0; mtaxe1 = 0; mtaxe2 = 0; mtvat = 0; mhttotalht = 0; mhttotalttc = 0; mtvatotal = 0; mtvaarticle = 0;
                            // With both flags set no tax is added: totalttcnet equals the
                            // discounted HT, e.g. ht 100, qte 2 and remise 10 give 100 * 2 * 0.9 =
                            // 180, while totalttc holds the undiscounted 200.
                            if (mymodep.istaxe && mymodep.istva)
                            {
                                mdcvente = 0;
                                mdfvente = 0;
                                mtaxe1 = 0;
                                mvprixuht = item.ht * item.qte * (1 - (item.remise / 100));
                                mtaxe2 = 0;

                                mtvat = 0;
                                mtvaarticle = 0;
                                mvprixuttc = mvprixuht;
                                mhttotalht = item.ht * item.qte;
                                // Add returns the tracking entry; once SaveChanges has run, its
                                // Entity carries the generated detcdevisid.
                                var detcdevi = ctx.detcdeviss.Add(new detcdevis()
                                {
                                    cdevisid = mycdevisId,
                                    produitid = item.produitid,
                                    produit2id = item.produit2id,
                                    taxefamilleid = item.taxefamilleid,
                                    qte = item.qte,
                                    ht = item.ht,
                                    ttc = item.ttc,
                                    totalht = item.ht * item.qte,
                                    totalhtnet = item.ht * item.qte * (1 - (item.remise / 100)),
                                    totalttc = mhttotalht,
                                    totalttcnet = mvprixuttc,
                                    remise = item.remise,
                                    remise2 = item.remise2,
                                    tva = mtvat,
                                    vtva = mtvaarticle,
                                    taxe1 = mdcvente,
                                    vtaxe1 = mtaxe1,
                                    taxe2 = mdfvente,
                                    vtaxe2 = mtaxe2,
                                    detchiffrageid = item.detchiffrageid,
                                    date = mydate.DateTime,
                                    ordre = item.ordre,
                                    description = item.description,
                                    htachat = item.htachat,
                                    ttcachat = item.ttcachat,
                                    descriptiontechnique = item.descriptiontechnique,
                                    uniteventeid = item.uniteventeid
                                });
                                // Saves this line alone so its detcdevisid is known before its
                                // components are added.
                                ctx.SaveChanges();
                                detid = detcdevi.Entity.detcdevisid;
                                // Copies the chiffrage components attached to this source line,
                                // re-parented onto the new devis and line; they are saved by the
                                // next line's SaveChanges or by the final one.
                                foreach (var mycompo in ctx.composantchiffrages.Where(x => x.chiffrageid == item.chiffrageid && x.detchiffrageid == item.detchiffrageid))
                                {
                                    ctx.composantcdevis.Add(new composantcdevis()
                                    {
                                        cdevisid = mycdevisId,
                                        detcdevisid = detid,
                                        produitid = mycompo.produitid,
                                        produitcmpid = mycompo.produitcmpid,
                                        qte = mycompo.qte,
                                        priorite = mycompo.priorite,
                                        prixuht = mycompo.prixuht,
                                        prixuvht = mycompo.prixuvht,
                                        prixuvttc = mycompo.prixuvttc,
                                        coutht = mycompo.coutht
                                    });
                                }

                            }
                            else if (mymodep.istva)
                            {
                                // istva alone: the product's dcvente and fodecvente percentages
                                // are stacked on the discounted HT and no VAT is added. Example:
                                // net 180 with dcvente 1 gives taxe1 1.8 and base 181.8;
                                // fodecvente 1 then gives taxe2 1.818 and totalttcnet 183.618, and
                                // totalttc is 200 + 1.8 + 1.818 = 203.618.
                                var myproduct = ctx.produits.AsNoTracking().Where(x => x.produitid == item.produitid).FirstOrDefault();
                                mdcvente = myproduct.dcvente; mdfvente = myproduct.fodecvente;
                                mvprixuht = item.ht * item.qte * (1 - (item.remise / 100));
                                mtaxe1 = mvprixuht * mdcvente / 100;
                                mvprixuht = mvprixuht * (1 + mdcvente / 100);
                                // fodecvente applies to the base that already includes taxe1, so
                                // the second tax compounds on the first.
                                mtaxe2 = mvprixuht * mdfvente / 100;
                                mvprixuht = mvprixuht * (1 + mdfvente / 100);
                                mtvat = 0;
                                mtvaarticle = 0;
                                mvprixuttc = mvprixuht;
                                // totalttc adds the tax amounts to the undiscounted ht * qte,
                                // while totalttcnet keeps the discounted, taxed price.
                                mhttotalht = item.ht * item.qte + mtaxe1 + mtaxe2;
                                var detcdevi = ctx.detcdeviss.Add(new detcdevis()
                                {
                                    cdevisid = mycdevisId,
                                    produitid = item.produitid,
                                    produit2id = item.produit2id,
                                    taxefamilleid = item.taxefamilleid,
                                    qte = item.qte,
                                    ht = item.ht,
                                    ttc = item.ttc,
                                    totalht = item.ht * item.qte,
                                    totalhtnet = item.ht * item.qte * (1 - (item.remise / 100)),
                                    totalttc = mhttotalht,
                                    totalttcnet = mvprixuttc,
                                    remise = item.remise,
                                    remise2 = item.remise2,
                                    tva = mtvat,
                                    vtva = mtvaarticle,
                                    taxe1 = mdcvente,
                                    vtaxe1 = mtaxe1,
                                    taxe2 = mdfvente,
                                    vtaxe2 = mtaxe2,
                                    detchiffrageid = item.detchiffrageid,
                                    date = mydocdate,
                                    ordre = item.ordre,
                                    description = item.description,
                                    htachat = item.htachat,
                                    ttcachat = item.ttcachat,
                                    descriptiontechnique = item.descriptiontechnique,
                                    uniteventeid = item.uniteventeid
                                });
                                ctx.SaveChanges();
                                detid = detcdevi.Entity.detcdevisid;
                                foreach (var mycompo in ctx.composantchiffrages.Where(x => x.chiffrageid == item.chiffrageid && x.detchiffrageid == item.detchiffrageid))
                                {
                                    ctx.composantcdevis.Add(new composantcdevis()
                                    {
                                        cdevisid = mycdevisId,
                                        detcdevisid = detid,
                                        produitid = mycompo.produitid,
                                        produitcmpid = mycompo.produitcmpid,
                                        qte = mycompo.qte,
                                        priorite = mycompo.priorite,
                                        prixuht = mycompo.prixuht,
                                        prixuvht = mycompo.prixuvht,
                                        prixuvttc = mycompo.prixuvttc,
                                        coutht = mycompo.coutht
                                    });
                                }
                            }
                            else if (mymodep.istaxe)
                            {
                                // istaxe alone: only VAT at the product's tvavente is added to the
                                // discounted HT. Example: net 180 at 19 percent gives vtva 34.2
                                // and totalttcnet 214.2, and totalttc is 200 + 34.2 = 234.2.
                                var myproduct = ctx.produits.AsNoTracking().Where(x => x.produitid == item.produitid).FirstOrDefault();
                                mdcvente = 0;
                                mdfvente = 0;
                                mtaxe1 = 0;
                                mvprixuht = item.ht * item.qte * (1 - (item.remise / 100));
                                mtaxe2 = 0;
                                mtvat = myproduct.tvavente;
                                mtvaarticle = mvprixuht * mtvat / 100;
                                mvprixuht = mvprixuht * (1 + mtvat / 100);

                                mhttotalht = item.ht * item.qte + mtvaarticle;
                                var detcdevi = ctx.detcdeviss.Add(new detcdevis()
                                {
                                    cdevisid = mycdevisId,
                                    produitid = item.produitid,
                                    produit2id = item.produit2id,
                                    taxefamilleid = item.taxefamilleid,
                                    qte = item.qte,
                                    ht = item.ht,
                                    ttc = item.ttc,
                                    totalht = item.ht * item.qte,
                                    totalhtnet = item.ht * item.qte * (1 - (item.remise / 100)),
                                    totalttc = mhttotalht,
                                    totalttcnet = mvprixuht,
                                    remise = item.remise,
                                    remise2 = item.remise2,
                                    tva = mtvat,
                                    vtva = mtvaarticle,
                                    taxe1 = mdcvente,
                                    vtaxe1 = mtaxe1,
                                    taxe2 = mdfvente,
                                    vtaxe2 = mtaxe2,
                                    detchiffrageid = item.detchiffrageid,
                                    date = mymaster.chiffragedate,
                                    ordre = item.ordre,
                                    description = item.description,
                                    htachat = item.htachat,
                                    ttcachat = item.ttcachat,
                                    descriptiontechnique = item.descriptiontechnique,
                                    uniteventeid = item.uniteventeid
                                });
                                ctx.SaveChanges();
                                detid = detcdevi.Entity.detcdevisid;
                                foreach (var mycompo in ctx.composantchiffrages.Where(x => x.chiffrageid == item.chiffrageid && x.detchiffrageid == item.detchiffrageid))
                                {
                                    ctx.composantcdevis.Add(new composantcdevis()
                                    {
                                        cdevisid = mycdevisId,
                                        detcdevisid = detid,
                                        produitid = mycompo.produitid,
                                        produitcmpid = mycompo.produitcmpid,
                                        qte = mycompo.qte,
                                        priorite = mycompo.priorite,
                                        prixuht = mycompo.prixuht,
                                        prixuvht = mycompo.prixuvht,
                                        prixuvttc = mycompo.prixuvttc,
                                        coutht = mycompo.coutht
                                    });
                                }
                            }
                            else
                            {
                                // Neither flag set: both product taxes and then VAT. Continuing
                                // the istva example, 183.618 at 19 percent gives vtva 34.88742 and
                                // totalttcnet 218.50542, and totalttc is 200 + 1.8 + 1.818 +
                                // 34.88742 = 238.50542.
                                var myproduct = ctx.produits.AsNoTracking().Where(x => x.produitid == item.produitid).FirstOrDefault();
                                mdcvente = myproduct.dcvente; mdfvente = myproduct.fodecvente;
                                mvprixuht = item.ht * item.qte * (1 - (item.remise / 100));
                                mtaxe1 = mvprixuht * mdcvente / 100;
                                mvprixuht = mvprixuht * (1 + mdcvente / 100);
                                mtaxe2 = mvprixuht * mdfvente / 100;
                                mvprixuht = mvprixuht * (1 + mdfvente / 100);
                                mtvat = myproduct.tvavente;
                                // VAT is computed on the price after both taxes, so it also
                                // applies to taxe1 and taxe2.
                                mtvaarticle = mvprixuht * mtvat / 100;
                                mvprixuht = mvprixuht * (1 + mtvat / 100);

                                mhttotalht = item.ht * item.qte + mtaxe1 + mtaxe2 + mtvaarticle;
                                var detcdevi = ctx.detcdeviss.Add(new detcdevis()
                                {
                                    cdevisid = mycdevisId,
                                    produitid = item.produitid,
                                    produit2id = item.produit2id,
                                    taxefamilleid = item.taxefamilleid,
                                    qte = item.qte,
                                    ht = item.ht,
                                    ttc = item.ttc,
                                    totalht = item.ht * item.qte,
                                    totalhtnet = item.ht * item.qte * (1 - (item.remise / 100)),
                                    totalttc = mhttotalht,
                                    totalttcnet = mvprixuht,
                                    remise = item.remise,
                                    remise2 = item.remise2,
                                    tva = mtvat,
                                    vtva = mtvaarticle,
                                    taxe1 = mdcvente,
                                    vtaxe1 = mtaxe1,
                                    taxe2 = mdfvente,
                                    vtaxe2 = mtaxe2,
                                    detchiffrageid = item.detchiffrageid,
                                    date = mydocdate,
                                    ordre = item.ordre,
                                    description = item.description,
                                    htachat = item.htachat,
                                    ttcachat = item.ttcachat,
                                    descriptiontechnique = item.descriptiontechnique,
                                    uniteventeid = item.uniteventeid
                                });
                                ctx.SaveChanges();
                                detid = detcdevi.Entity.detcdevisid;
                                foreach (var mycompo in ctx.composantchiffrages.Where(x => x.chiffrageid == item.chiffrageid && x.detchiffrageid == item.detchiffrageid))
                                {
                                    ctx.composantcdevis.Add(new composantcdevis()
                                    {
                                        cdevisid = mycdevisId,
                                        detcdevisid = detid,
                                        produitid = mycompo.produitid,
                                        produitcmpid = mycompo.produitcmpid,
                                        qte = mycompo.qte,
                                        priorite = mycompo.priorite,
                                        prixuht = mycompo.prixuht,
                                        prixuvht = mycompo.prixuvht,
                                        prixuvttc = mycompo.prixuvttc,
                                        coutht = mycompo.coutht
                                    });
                                }
                            }
                        }
                        // Flushes the components added after the last line's save before the
                        // transaction is committed.
                        ctx.SaveChanges();
                        ctx.Database.CommitTransaction();
                    }
                    catch (Exception ex)
                    {
                        // Undoes the header, lines and components already saved; resetting
                        // mycdevisId keeps the devis tab from opening.
                        ctx.Database.RollbackTransaction();
                        mycdevisId = 0;
                        MessageBox.Show(ex.Message);
                    }
                }
                if (mycdevisId > 0)
                {
                    // Key identifies the devis tab and its view model; the tab caption shows the
                    // document number rather than the id.
                    string Key = string.Format("Devis {0}", mycdevisId);
                    // Only the primary key of the new devis is given to the view model; the other
                    // members are null or default.
                    DevExpress.Mvvm.ViewModel.ViewModelInitInfo initInfo = new DevExpress.Mvvm.ViewModel.ViewModelInitInfo()
                    {
                        PrimaryKey = mycdevisId,
                        UnitOfWorkFactory = null,
                        IsSharedTreeRoot = false,
                        UnitOfWorkPolicy = default(DevExpress.Mvvm.ViewModel.UnitOfWorkPolicy)
                    };
                    var myviewmodel = ViewModels.cdevisViewModel.Create(null, initInfo, Key);
                    // Opens the new devis in the main menu's detail tabs before this window
                    // closes.
                    ViewModels.DevAVDbViewModel.DefaultMenu.Showdetail(new TabItem(new cdeviswindowView(myviewmodel) { DataContext = myviewmodel }, string.Format("Devis CLient {0}", reference), Key));
                }
                // Also reached after a rollback, so a failed transfer closes the window once the
                // error message is dismissed.
                this.Close();
            }
            catch (Exception ex)
            {
                DXMessageBox.Show(ex.Message);
            }
        }
        /// <summary>
        /// Reloads the rows of chiffrage Mydocid untracked, passed through
        /// detchiffrage.GetProduitInfo and sorted by ordre, replacing the current rows and any
        /// edits made to them.
        /// </summary>
        public void Afficher(object obj)
        {
            try
            {
                // Assigns the field directly, bypassing the setter, so the notification is raised
                // on the next line instead.
                _detailbls = new ObservableCollection<detchiffrage>
                        (detchiffrage.GetProduitInfo(mycontext.detchiffrages.AsNoTracking().Where(x => x.chiffrageid == Mydocid))
                          .OrderBy(x => x.ordre).ToList());
                RaisePropertyChanged(nameof(Detailbls));
                // Points the grid at the new collection directly as well as through the
                // notification.
                griddet.ItemsSource = Detailbls;

            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }
        /// <summary>
        /// Closes without creating anything; no row is written to the database before createcdevis
        /// runs.
        /// </summary>
        private void Button_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        /// <summary>
        /// DragMove only works while the left button is held down, so other buttons are ignored.
        /// </summary>
        private void Window_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (e.ChangedButton == MouseButton.Left)
                this.DragMove();
        }

        /// <summary>
        /// Reprices the edited row from whichever of the five price columns changed, keeping ht,
        /// ttc and the HT and TTC totals consistent through the fixed tvavente and setting remise
        /// to 0; other columns return at once. Each branch except pmargeht also recomputes pmargeht
        /// against the row's cost totalhtnet, and calcultotal refreshes the summary only when the
        /// value was accepted.
        /// </summary>
        private void TableView_ValidateCell(object sender, GridCellValidationEventArgs e)
        {
            try
            {
                if (e.Column.FieldName != "pmargeht" && e.Column.FieldName != "ht" && e.Column.FieldName != "ttc" && e.Column.FieldName != "vtotalhtnet" && e.Column.FieldName != "vtotalttcnet") return;
                bool IsNumeric = false;
                try
                {
                    var myrow = (detchiffrage)e.Row;
                    // Margin column: the price is the cost htachat raised by the margin. Example:
                    // htachat 50 at 20 percent gives ht 60 and ttc 71.4, and with qte 3 vtotalht
                    // 180 and vtotalttc 214.2. Zero is accepted here, while the other columns need
                    // a value above zero.
                    if (e.Column.FieldName == "pmargeht")
                    {
                        if (e.CellValue != null)
                        {
                            decimal valuenum = 0;
                            IsNumeric = decimal.TryParse(e.Value.ToString(), out valuenum);
                            e.IsValid = IsNumeric ? valuenum >= 0 : false;
                            // Convert.ToDecimal throws on text that TryParse rejected; the inner
                            // catch then leaves the handler with IsValid already false.
                            decimal mymarge = Convert.ToDecimal(e.Value);
                            myrow.ht = myrow.htachat * (1 + (mymarge / 100));
                            myrow.ttc = myrow.ht * (1 + (tvavente / 100));
                            myrow.vtotalht = (myrow.ht) * myrow.qte;
                            myrow.vtotalhtnet = myrow.vtotalht;
                            myrow.vtotalttc = myrow.vtotalht * (1 + (tvavente / 100));
                            myrow.vtotalttcnet = myrow.vtotalttc;
                            myrow.remise = 0;
                        }
                        else
                        {
                            e.IsValid = false;
                            return;
                        }

                    }
                    else if (e.Column.FieldName == "ht")
                    {
                        // HT column: the totals follow from ht * qte and the margin is measured
                        // against the row's cost totalhtnet. Example: totalhtnet 150 and a new
                        // vtotalht of 180 give (180 - 150) / 150 * 100 = 20; a cost of zero or
                        // below gives a margin of 0.
                        if (e.CellValue != null)
                        {
                            decimal valuenum = 0;
                            IsNumeric = decimal.TryParse(e.Value.ToString(), out valuenum);
                            e.IsValid = IsNumeric ? valuenum > 0 : false;
                            decimal myht = Convert.ToDecimal(e.Value);
                            myrow.ht = myht;
                            myrow.vtotalht = (myrow.ht) * myrow.qte;
                            myrow.vtotalhtnet = myrow.vtotalht;
                            myrow.ttc = myrow.ht * (1 + (tvavente / 100));
                            myrow.vtotalttc = (myrow.ttc) * myrow.qte;
                            myrow.vtotalttcnet = myrow.vtotalttc;
                            myrow.remise = 0;
                            decimal marge = myrow.totalhtnet > 0 ? ((myrow.vtotalht - (myrow.totalhtnet)) / myrow.totalhtnet) * 100 : 0;
                            myrow.pmargeht = marge;
                        }
                        else
                        {
                            e.IsValid = false;
                            return;
                        }

                    }

                    else if (e.Column.FieldName == "vtotalhtnet")
                    {
                        // Net HT total column: unit ht is found by dividing by qte; a qte of 0
                        // throws DivideByZeroException, which the inner catch absorbs without
                        // refreshing the summary.
                        if (e.CellValue != null)
                        {
                            decimal valuenum = 0;
                            IsNumeric = decimal.TryParse(e.Value.ToString(), out valuenum);
                            e.IsValid = IsNumeric ? valuenum > 0 : false;
                            decimal _vtotalhtnet = Convert.ToDecimal(e.Value);
                            myrow.ht = _vtotalhtnet / myrow.qte;
                            myrow.vtotalht = _vtotalhtnet;
                            myrow.vtotalhtnet = myrow.vtotalht;
                            myrow.ttc = myrow.ht * (1 + tvavente / 100);
                            myrow.vtotalttc = myrow.ttc * myrow.qte;
                            myrow.vtotalttcnet = myrow.vtotalttc;
                            myrow.remise = 0;
                            decimal vmarge = myrow.totalhtnet > 0 ? ((myrow.vtotalht - (myrow.totalhtnet)) / myrow.totalhtnet) * 100 : 0;
                            myrow.pmargeht = vmarge;
                        }
                        else
                        {
                            e.IsValid = false;
                            return;
                        }

                    }
                    else if (e.Column.FieldName == "ttc")
                    {
                        // TTC column: HT is recovered by removing the fixed VAT, e.g. ttc 119
                        // gives ht 100, and both totals multiply by qte.
                        if (e.CellValue != null)
                        {
                            decimal valuenum = 0;
                            IsNumeric = decimal.TryParse(e.Value.ToString(), out valuenum);
                            e.IsValid = IsNumeric ? valuenum > 0 : false;
                            decimal myttc = Convert.ToDecimal(e.Value);
                            decimal vttc = myttc * myrow.qte;
                            myrow.vtotalttc = vttc;
                            myrow.vtotalttcnet = vttc;
                            myrow.remise = 0;
                            myrow.ht = myttc / (1 + (tvavente / 100));
                            myrow.vtotalht = myrow.ht * myrow.qte;
                            myrow.vtotalhtnet = myrow.vtotalht;
                            decimal vmarge = myrow.totalhtnet > 0 ? ((myrow.vtotalht - (myrow.totalhtnet)) / myrow.totalhtnet) * 100 : 0;
                            myrow.pmargeht = vmarge;
                        }
                        else
                        {
                            e.IsValid = false;
                            return;
                        }
                    }
                    else if (e.Column.FieldName == "vtotalttcnet")
                    {
                        // Net TTC total column: ttc per unit is the total divided by qte, then HT
                        // as for the TTC column; as with vtotalhtnet, a qte of 0 ends the handler
                        // in the catch.
                        if (e.CellValue != null)
                        {
                            decimal valuenum = 0;
                            IsNumeric = decimal.TryParse(e.Value.ToString(), out valuenum);
                            e.IsValid = IsNumeric ? valuenum > 0 : false;
                            decimal _vtotalttcnet = Convert.ToDecimal(e.Value);
                            myrow.ttc = _vtotalttcnet / myrow.qte;
                            myrow.remise = 0;
                            myrow.ht = myrow.ttc / (1 + (tvavente / 100));
                            myrow.vtotalht = myrow.ht * myrow.qte;
                            myrow.vtotalhtnet = myrow.vtotalht;
                            decimal vmarge = myrow.totalhtnet > 0 ? ((myrow.vtotalht - (myrow.totalhtnet)) / myrow.totalhtnet) * 100 : 0;
                            myrow.pmargeht = vmarge;
                        }
                        else
                        {
                            e.IsValid = false;
                            return;
                        }
                    }
                    // Only accepted values refresh the summary editors through calcultotal.
                    if (e.IsValid)
                    {
                        calcultotal();
                    }
                }
                catch (Exception ex)
                {
                    return;
                }
            }
            catch (Exception ex)
            {
                return;
            }
        }
        /// <summary>
        /// Re-entrancy guard shared by calcultotal and the three summary editor handlers: while it
        /// is true, writes to txtmarge, txtventeht or txtventettc do not trigger a repricing of the
        /// rows.
        /// </summary>
        bool currentcalc = false;
        /// <summary>
        /// Sums the cost columns (totalhtnet, totalttcnet) and sale columns (vtotalhtnet,
        /// vtotalttcnet) of all rows into the four summary editors and derives the overall margin
        /// from the HT pair. Example: cost 1000 and sale 1250 give (1250 - 1000) / 1000 * 100 = 25;
        /// a cost of 0 gives 0.
        /// </summary>
        private void calcultotal()
        {
            try
            {
                // Set first so the editor writes below do not reprice every row from a
                // half-updated summary.
                currentcalc = true;
                var mytotalht = Detailbls.Sum(x => x.totalhtnet);
                var mytotalttc = Detailbls.Sum(x => x.totalttcnet);
                var myvmtotalht = Detailbls.Sum(x => x.vtotalhtnet);
                var myvtotalttc = Detailbls.Sum(x => x.vtotalttcnet);

                txtcout.Value = mytotalht;
                txtcoutttc.Value = mytotalttc;
                txtventeht.Value = myvmtotalht;
                txtventettc.Value = myvtotalttc;

                decimal vmarge = txtcout.Value > 0 ? ((txtventeht.Value - (txtcout.Value)) / txtcout.Value) * 100 : 0;
                txtmarge.Value = vmarge;

            }
            catch (Exception ex)
            {
                return;
            }
            finally
            {
                // Cleared in finally so an exception while summing cannot leave the editor
                // handlers blocked.
                currentcalc = false;
            }
        }



        private void TableView_CustomCellAppearance(object sender, CustomCellAppearanceEventArgs e)
        {

        }

        private void gridControl_Unloaded(object sender, RoutedEventArgs e)
        {

        }

        /// <summary>
        /// Applies a margin typed in the summary: sale HT becomes cost times (1 + margin / 100),
        /// e.g. cost 1000 at 25 percent gives 1250 HT and 1487.5 TTC, and every row is repriced
        /// from its own htachat with the same margin.
        /// </summary>
        private void txtmarge_EditValueChanged(object sender, DevExpress.Xpf.Editors.EditValueChangedEventArgs e)
        {
            try
            {
                if (currentcalc) return;
                // Raised before writing txtventeht and txtventettc so their handlers return at
                // once instead of recomputing the margin.
                currentcalc = true;
                txtventeht.Value = txtcout.Value * (1 + (txtmarge.Value / 100));
                txtventettc.Value = txtventeht.Value * (1 + (tvavente / 100));
                decimal mymarge = txtmarge.Value;
                foreach (var item in Detailbls)
                {
                    item.pmargeht = txtmarge.Value;
                    item.ht = item.htachat * (1 + (mymarge / 100));
                    item.vtotalht = item.ht * item.qte;
                    item.vtotalhtnet = item.vtotalht;
                    item.ttc = item.ht * (1 + (tvavente / 100));
                    item.vtotalttc = item.ttc * item.qte;
                    item.vtotalttcnet = item.vtotalttc;
                    item.remise = 0;
                }
                // Row properties were changed in place, so the grid is refreshed to show them.
                griddet.RefreshData();
                currentcalc = false;
            }
            catch (Exception ex)
            {
                // Cleared here as well because this handler has no finally block.
                currentcalc = false;
                return;
            }
        }

        /// <summary>
        /// Sale HT typed directly: TTC adds the fixed VAT and the margin is recomputed against
        /// cost, e.g. cost 800 and sale 1000 give 25 percent, which is then pushed to every row as
        /// in txtmarge_EditValueChanged.
        /// </summary>
        private void txtventeht_EditValueChanged(object sender, DevExpress.Xpf.Editors.EditValueChangedEventArgs e)
        {
            try
            {
                if (currentcalc) return;
                currentcalc = true;
                txtventettc.Value = txtventeht.Value * (1 + (tvavente / 100));
                decimal vmarge = txtcout.Value > 0 ? ((txtventeht.Value - (txtcout.Value)) / txtcout.Value) * 100 : 0;
                // Written while currentcalc is set, so txtmarge_EditValueChanged does not run a
                // second repricing.
                txtmarge.Value = vmarge;
                decimal mymarge = vmarge;
                foreach (var item in Detailbls)
                {
                    item.pmargeht = txtmarge.Value;
                    item.ht = item.htachat * (1 + (mymarge / 100));
                    item.vtotalht = item.ht * item.qte;
                    item.vtotalhtnet = item.vtotalht;
                    item.ttc = item.ht * (1 + (tvavente / 100));
                    item.vtotalttc = item.ttc * item.qte;
                    item.vtotalttcnet = item.vtotalttc;
                    item.remise = 0;
                }
                griddet.RefreshData();
                currentcalc = false;
            }
            catch (Exception ex)
            {
                currentcalc = false;
                return;
            }
        }

        /// <summary>
        /// Sale TTC typed directly: HT is TTC divided by 1.19, e.g. 1190 gives 1000, then the
        /// margin and the rows follow as for a typed HT.
        /// </summary>
        private void txtventettc_EditValueChanged(object sender, DevExpress.Xpf.Editors.EditValueChangedEventArgs e)
        {
            try
            {
                if (currentcalc) return;
                currentcalc = true;
                txtventeht.Value = txtventettc.Value / (1 + (tvavente / 100));
                decimal vmarge = txtcout.Value > 0 ? ((txtventeht.Value - (txtcout.Value)) / txtcout.Value) * 100 : 0;
                txtmarge.Value = vmarge;
                decimal mymarge = vmarge;
                foreach (var item in Detailbls)
                {
                    item.pmargeht = txtmarge.Value;
                    item.ht = item.htachat * (1 + (mymarge / 100));
                    item.vtotalht = item.ht * item.qte;
                    item.vtotalhtnet = item.vtotalht;
                    item.ttc = item.ht * (1 + (tvavente / 100));
                    item.vtotalttc = item.ttc * item.qte;
                    item.vtotalttcnet = item.vtotalttc;
                    item.remise = 0;
                }
                griddet.RefreshData();
                currentcalc = false;
            }
            catch (Exception ex)
            {
                currentcalc = false;
                return;
            }
        }

        /// <summary>
        /// Starts the transfer; createcdevis catches its own errors and closes the window itself
        /// unless one of its checks stops it first.
        /// </summary>
        private void btadd_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                createcdevis();

            }
            catch (Exception ex)
            {

                return;
            }
        }

        /// <summary>
        /// Pushes the summary margin to every row under the same checks as createcdevis; the
        /// summary editors are not recalculated here.
        /// </summary>
        private void btmarge_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (txtventeht.Value <= txtcout.Value)
                {
                    DXMessageBox.Show("Prix non valide");
                    return;
                }
                if (txtmarge.Value <= 0)
                {
                    DXMessageBox.Show("Marge non valide");
                    return;
                }
                decimal mymarge = txtmarge.Value;
                foreach (var item in Detailbls)
                {
                    item.pmargeht = txtmarge.Value;
                    item.ht = item.htachat * (1 + (mymarge / 100));
                    item.vtotalht = item.ht * item.qte;
                    item.vtotalhtnet = item.vtotalht;
                    item.ttc = item.ht * (1 + (tvavente / 100));
                    item.vtotalttc = item.ttc * item.qte;
                    item.vtotalttcnet = item.vtotalttc;
                    item.remise = 0;
                }
                griddet.RefreshData();

            }
            catch (Exception ex)
            {
                return;
            }
        }

        /// <summary>
        /// Closes without creating the devis; the edited prices exist only in the loaded rows and
        /// are lost.
        /// </summary>
        private void btclose_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }
    }
}
