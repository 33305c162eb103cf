/*
 * Edits one client sales document (titled "BL Client") and its detail lines through the DevExpress
 * SingleObjectViewModel base. Header fields are mirrored into My* properties whose setters write
 * back to Entity, so the UI edits Entity indirectly. Line inserts, edits, deletes and price
 * recalculations bypass the base unit of work: each opens its own departmentContext, usually
 * inside a transaction with raw SQL, then reloads the grid (remplirgriddet) and the entity
 * (myrefresh). OnEntityChanged compares mode, client and site against the values recorded at the
 * last load and runs recalculdet, recalcultarif or recalculsite when one differs. Detail,
 * linked-order, attachment, note and transfer tabs load lazily through EditOrder.
 */
using Microsoft.EntityFrameworkCore;

using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Controls;
using DevExpress.Mvvm;
using DevExpress.Mvvm.POCO;
using DevExpress.Mvvm.ViewModel;
using DevExpress.Mvvm.DataModel;
using Galvalia.Model;
using Galvalia.Common;
using System.Windows;
using DevExpress.Xpf.Core;

using System.Collections.ObjectModel;
using System.ComponentModel;

using Galvalia.Views;
using EntityState = Microsoft.EntityFrameworkCore.EntityState;
using departmentContext = Galvalia.Model.departmentContext;


namespace Galvalia.ViewModels
{
    /// <summary>
    /// The key is cblid (long) and the repository is the cbls set of the unit of work; cblnumero is
    /// handed to the base as the entity's display name.
    /// </summary>
    public class cblViewModel : SingleObjectViewModel<cbl, long, departmentContextDataModel.IdepartmentContextUnitOfWork>
    {
        /// <summary>
        /// Backing store for Listedets; addrowdet reads it directly to find an existing line for
        /// the same product.
        /// </summary>
        private ObservableCollection<Detailvente> _Listedets;
        public WindowState WindowState { get; set; }
        private long cltid;
        /// <summary>
        /// ancienmodeid, ancienclientid and anciensiteid hold the mode, client and site recorded at
        /// the last load or refresh. OnEntityChanged compares the freshly loaded values against
        /// them, and a zero snapshot means there is nothing to compare yet. Updateprix stores 99 in
        /// ancienmodeid to push recalculdet past its change test.
        /// </summary>
        private int ancienmodeid;
        private long ancienclientid;
        private int anciensiteid;
        /// <summary>
        /// Instances must come from here: the constructor is protected and ViewModelSource.Create
        /// builds the DevExpress runtime subclass, which is what makes the [Command] methods and
        /// virtual properties such as TileEdit bindable. A null factory falls back to the shared
        /// departmentContextDataModel source in the constructor.
        /// </summary>
        public static cblViewModel Create(DevExpress.Mvvm.DataModel.IUnitOfWorkFactory<departmentContextDataModel.IdepartmentContextUnitOfWork> unitOfWorkFactory = null, ViewModelInitInfo parametre =null,string docid=null,long cltid=0)
        {
            return ViewModelSource.Create(() => new cblViewModel(unitOfWorkFactory,parametre,docid,cltid));
        }
        /// <summary>
        /// docid names the hosting tab, and cltid is the client preselected for a new document (0
        /// means none).
        /// </summary>
        protected cblViewModel(IUnitOfWorkFactory<departmentContextDataModel.IdepartmentContextUnitOfWork> unitOfWorkFactory = null, ViewModelInitInfo parametre = null,string docid=null,long cltid=0)
            : base(unitOfWorkFactory ?? departmentContextDataModel.UnitOfWorkSource.GetUnitOfWorkFactory(), x => x.cbls, x => x.cblnumero)
        {
            // Runs before the other settings so the base view model has its init parameter, such
            // as a primary key, before IsNew() is checked below.
            OnParameterChanged(parametre);
            Docid = docid;



            // Mywidhrow2 turns on only when a positive second-row height is configured.
            Mywidhrow2 = mydbinit.heightrow2 > 0;
            this.cltid = cltid;
            // Only a new document takes the passed client. Existing documents get Myclientid from
            // the loaded entity in OnEntityChanged, so the cltid argument is ignored for them.
            if(IsNew())
            {
                // The Myclientid setter also loads that client, fills Selectedclient, MySolde and
                // MyEcheance, and may default the employee and mode.
                Myclientid = cltid;
            }
            // The HT margin shows only when margins are enabled globally and the user is either
            // logged in as "Admin" or holds the showmargeht right. These are plain
            // auto-properties, so each change is announced by hand.
            Showmargeht = mydbinit.showmarge && (mydbinit.CurrentUser.login=="Admin" || mydbinit.CurrentUserdroit.showmargeht);
            this.RaisePropertyChanged(vm => vm.Showmargeht);
            // Unlike the HT margin, the TTC margin has no Admin bypass: the user's showmargettc
            // right is required.
            Showmargettc = mydbinit.showmarge && mydbinit.CurrentUserdroit.showmargettc;
            this.RaisePropertyChanged(vm => vm.Showmargettc);


        }
        /// <summary>
        /// Reloads the current record by key after notifying the base through OnEntitySaved. Unlike
        /// myrefresh, it does not record the mode, client and site first, so OnEntityChanged may
        /// run the recalculations if those differ. Any failure is swallowed.
        /// </summary>
        public void reload()
        {
            try
            {
               
                OnEntitySaved(Entity.cblid, Entity, false);
                LoadEntityByKey(Entity.cblid);
                    
               
            }
            catch (Exception)
            {

              
            }
        }

        /// <summary>
        /// Opens the modal sales-history dialog for one product of this document and client. It
        /// returns without a dialog when prid is null or the product is not in LookUpproduits,
        /// which holds only sale products.
        /// </summary>
        [DevExpress.Mvvm.DataAnnotations.Command]
        public void ShowMyJournal(long? prid=null)
        {
            try
            {

                if(prid==null)
                {
                    return;
                }
                var myprod = LookUpproduits.Where(x => x.produitid == prid).FirstOrDefault();
                if (myprod == null)
                {
                    return;
                }
               
                // The view is built with a null argument and receives everything it needs through
                // getparams before ShowDialog.
                var rr = new Views.historiqueproduitView(null);
                Dictionary<string, Object> mapars6 = new Dictionary<string, Object>();
                mapars6.Add("documentid", Entity.cblid);
                // Type 2 is the value this class passes everywhere for its own document kind;
                // Rorder maps 2 to the detcbls table.
                mapars6.Add("typeid", 2);
                mapars6.Add("Mytitle", "Historique Vente : " + myprod.produitlibelle);
                mapars6.Add("prodid", prid);
                mapars6.Add("clientid", Myclientid);
                rr.getparams(mapars6);
                rr.ShowDialog();




            }
            catch (Exception)
            {


            }
        }
        /// <summary>
        /// Rebuilds the detail grid from the detcblviews view for this document. Lines come
        /// newest-first by ordre, so Listedets[0] holds the highest ordre, which addrowdet relies
        /// on.
        /// </summary>
        public void remplirgriddet()
        {
           

            try
            {
                // The grid is emptied first, so a new, unsaved document and any failed query both
                // leave an empty list rather than the previous document's lines.
                Listedets = new ObservableCollection<Detailvente>();
                if (IsNew())
                    return;
               
                // AsNoTracking keeps these read-only rows out of the shared context's change
                // tracker. The configured display mode is passed through to
                // Detailvente.GetInfocbl.
                Listedets = new ObservableCollection<Detailvente>(Detailvente.GetInfocbl(mycontext.detcblviews.AsNoTracking().Where(x => x.documentid == Entity.cblid).OrderByDescending(x=>x.ordre),mydbinit.modeaffichedetdocument));
               
            }
            catch (Exception w)
            {
                
                
            }
        }






        /// <summary>
        /// Deletes detail lines of this document in one of three ways. A positive prodidparent
        /// removes the row id plus every row of this document with that product. A deletealldoc
        /// request on a row that came from an order line removes every row of this document linked
        /// to any line of that same order. Otherwise it removes only the row id. Afterwards the
        /// grid and entity are reloaded even if the delete rolled back.
        /// </summary>
        public void deleterowdet(long id,long prodidparent=0,bool deletealldoc=false)
        {
            try
            {
                List<long> lsls=new List<long>();

                using (var dc = new departmentContext())
                {
                    try
                    {

                        // The lookups run before the transaction. lsls stays empty when the row is
                        // missing, has no detccid, or its order line no longer exists, and the
                        // code then falls through to the single-row delete.
                        if (deletealldoc)
                        {




                            var detcbl = dc.detcbls.FirstOrDefault(x => x.cblid==Entity.cblid && x.detcblid==id);
                            if (detcbl != null)
                            {
                                if (detcbl.detccid != null)
                                {
                                    var detcc = dc.detccs.FirstOrDefault(x => x.detccid == detcbl.detccid);
                                    if(detcc!=null)
                                    {
                                        lsls = dc.detccs.Where(x => x.ccommandeid == detcc.ccommandeid).Select(x=>x.detccid).ToList();

                                    }

                                }
                            }


                        }
                        // The deletes and the commit share one transaction, so a failure in any
                        // statement rolls back all of them.
                        dc.Database.BeginTransaction();
                        if (prodidparent > 0)
                        {
                            // Values are passed as positional parameters {0}..{2}, which
                            // ExecuteSqlRaw sends as DbParameters rather than splicing them into
                            // the text.
                            dc.Database.ExecuteSqlRaw(@"delete from detcbls where cblid={0} and ( detcblid={1} or produitid={2})",
                                Entity.cblid, id, prodidparent
                                );

                        }
                        else if (lsls != null && lsls.Count > 0)
                        {
                            // Limited to this document's rows, so lines generated from the same
                            // order on other documents are kept.
                            var ls = dc.detcbls.Where(x => x.cblid== Entity.cblid && x.detccid != null && lsls.Any(vv=>vv==x.detccid)).ToList();
                            if (ls != null && ls.Count > 0)
                            {
                                dc.detcbls.RemoveRange(ls);
                                dc.SaveChanges();
                            }
                        }
                        else
                        {
                            dc.Database.ExecuteSqlRaw(@"delete from detcbls where cblid={0} and detcblid={1}", Entity.cblid, id);

                        }
                        // The raw SQL statements already executed, and the RemoveRange path saved
                        // above, so this call only flushes tracked changes if any remain.
                        dc.SaveChanges();
                        dc.Database.CommitTransaction();
                    }
                    catch (Exception)
                    {
                        // Exceptions inside the transaction are rolled back and not reported; the
                        // reload below then shows whatever the database still holds.
                        dc.Database.RollbackTransaction();
                    }

                }
                remplirgriddet();
                myrefresh();
            }
            catch (Exception)
            {

                
                
            }
        }

         /// <summary>
         /// Inserts a new detail line built by getproduitbyid and the grid editor. It checks the
         /// stock minimum and the discount ceilings first, and may merge the quantity into an
         /// existing line of the same product instead of inserting.
         /// </summary>
         public void addrowdet(Detailvente rr)
        {

            try
            {
                // Mode 1 asks for confirmation when the sale would leave stock below the minimum.
                // Example: qtestock 5, qte 4, qtestockmin 2 gives 5 - 4 = 1 < 2, so the dialog
                // appears; answering No cancels the add.
                if (mydbinit.modestockmin == 1)
                {
                    if (((rr.qtestock) - rr.qte) < rr.qtestockmin)
                    {
                        var returnValue = DXMessageBox.Show("Confirmation", "Vous avez atteint le stock min de cet article, Voulez vous continuer ?", System.Windows.MessageBoxButton.YesNo);
                        if (returnValue != System.Windows.MessageBoxResult.Yes)
                        {
                          return;

                        }

                    }
                }
                else if (mydbinit.modestockmin == 2)
                {
                    // Mode 2 refuses the same situation outright. Any other mode value skips the
                    // stock check.
                    if (((rr.qtestock) - rr.qte) < rr.qtestockmin)
                    {
                        DXMessageBox.Show(string.Format("Stock non Disponible"));
                        return;


                    }
                }


               
               
                // The ceilings apply only to non-promo lines with a discount strictly between 0
                // and 100. Product, client and user ceilings are checked in that order; the first
                // positive ceiling lower than the discount blocks the add. Example: remise_max 15
                // and remise 20 shows the product ceiling even if the client allows 25.
                if (!rr.ispromo && rr.remise > 0 && rr.remise < 100)
                {
                    var myprod2 = LookUpproduits.Where(x => x.produitid == rr.produitid).FirstOrDefault();
                    if (myprod2.remise_max > 0 && myprod2.remise_max < rr.remise)
                    {
                        DXMessageBox.Show("Attention ,Plafon Remise = " + myprod2.remise_max.ToString("0.###"));
                        return;
                    }
                    else if (Selectedclient.plafonremise > 0 && Selectedclient.plafonremise < rr.remise)
                    {
                        DXMessageBox.Show("Attention ,Plafon Remise = " + Selectedclient.plafonremise.ToString("0.###"));
                        return;
                    }
                    else if (mydbinit.CurrentUser.plafonremise > 0 && mydbinit.CurrentUser.plafonremise < rr.remise)
                    {
                        DXMessageBox.Show("Attention ,Plafon Remise = " + mydbinit.CurrentUser.plafonremise.ToString("0.###"));
                        return;
                    }
                }
                // Quantity grouping is on unless moderegroupeqte is 2.
                if(mydbinit.isregroupeqte && mydbinit.moderegroupeqte != 2)
                {

                    // The match uses SelectedProduct, set by getproduitbyid, rather than
                    // rr.produitid. A non-null id means the line is already stored, so merging can
                    // reuse editrowdet.
                    var mydetcblex = _Listedets.Where(x => x.produitid != null && x.produitid == SelectedProduct.produitid && x.id != null).FirstOrDefault();
                    if (mydetcblex != null)
                    {
                        var returnValue = DXMessageBox.Show("Confirmation", "Article existe déja Voulez vous Continuer ?", System.Windows.MessageBoxButton.YesNo);
                        if (returnValue != System.Windows.MessageBoxResult.Yes)
                        {
                            // Declining reloads the grid, which discards the unsaved row being
                            // entered.
                            remplirgriddet();
                            return;
                        }
                        else
                        {
                            // Merging recomputes every total from the stored unit prices and both
                            // discounts. Example: existing qte 2, prixht 10, remise 10, remise2 0,
                            // adding 3 gives qte 5, totalht 50 and totalhtnet 50 × 0.9 = 45.
                            mydetcblex.qte = mydetcblex.qte + rr.qte;
                            mydetcblex.totalht = mydetcblex.qte * mydetcblex.prixht;
                            mydetcblex.totalhtnet = mydetcblex.totalht * (1 - mydetcblex.remise / 100) * (1 - mydetcblex.remise2 / 100);
                            mydetcblex.totalttc = mydetcblex.prixttc * mydetcblex.qte;
                            mydetcblex.totalttcnet = mydetcblex.totalttc * (1 - mydetcblex.remise / 100) * (1 - mydetcblex.remise2 / 100);
                            mydetcblex.prixttcnet = mydetcblex.prixttc * (1 - mydetcblex.remise / 100) * (1 - mydetcblex.remise2 / 100);
                            editrowdet(mydetcblex);
                            remplirgriddet();
                            return;
                        }
                    }
                  
                }

                using (var dc = new departmentContext())
                {
                    try
                    {

                        // The tva amount is charged on the net HT plus the dc and fodec
                        // percentages. Example: totalhtnet 100, dc 1, fodec 1, tva 19 gives vtva =
                        // 100 × 1.02 × 0.19 = 19.38, vdc = 1 and vfodec = 1.
                        decimal vtva = rr.totalhtnet * (1 + (rr.dc + rr.fodec) / 100) * (rr.tva / 100);
                        decimal vdc = rr.totalhtnet * (rr.dc / 100);
                        decimal vfodec = rr.totalhtnet * (rr.fodec / 100);
                        var mydet = Listedets.FirstOrDefault();
                        int ordre = 1;
                        if (mydet != null)
                            ordre = mydet.ordre + 1;
                        // Site, date and stock mode come from the header, so the line follows the
                        // document; recalculsite later rewrites siteid when the header site
                        // changes.
                        dc.detcbls.Add(new Galvalia.Model.detcbl()
                        {
                            cblid = Entity.cblid,
                            produitid = rr.produitid.Value,
                            produit2id=rr.produit2id,
                            taxefamilleid = rr.taxefamilleid,
                            qte = rr.qte,
                            ht = rr.prixht,
                            ttc = rr.prixttc,
                            totalht = rr.totalht,
                            totalhtnet = rr.totalhtnet,
                            totalttc = rr.totalttc,
                            totalttcnet = rr.totalttcnet,
                            remise = rr.remise,
                            remise2 = rr.remise2,
                            tva = rr.tva,
                            vtva = vtva,
                            taxe1 = rr.dc,
                            vtaxe1 = vdc,
                            taxe2 = rr.fodec,
                            vtaxe2 = vfodec,
                            siteid=Mysiteid,
                            date=Entity.cbldate,
                            description=rr.description,
                            ordre=ordre,
                            prodid=rr.prodid,
                            ttcachat=rr.ttcachat,
                            htachat=rr.htachat,
                            modestock=Entity.modestock


                        });

                        // A failure here is swallowed, but the grid and entity are still reloaded
                        // below, so the missing line simply does not appear.
                        dc.SaveChanges();
                    }
                    catch (Exception)
                    {
                    }

                }
                remplirgriddet();
                myrefresh();
                   
            }
            catch (Exception)
            {

                
               
            }
        }
        /// <summary>
        /// Updates one stored detail line from the grid row. It applies the same discount ceilings
        /// as addrowdet, then rewrites quantities, prices, totals and the derived tax amounts. The
        /// tax rates themselves are not rewritten.
        /// </summary>
        public void editrowdet(Detailvente rr)
        {
           
            try
            {



                // Same ceiling order as addrowdet: product, then client, then user. The first
                // ceiling exceeded stops the save.
                if (!rr.ispromo && rr.remise > 0 && rr.remise < 100)
                {
                    var myprod2 = LookUpproduits.Where(x => x.produitid == rr.produitid).FirstOrDefault();



                    if (myprod2.remise_max > 0 && myprod2.remise_max < rr.remise)
                    {
                        DXMessageBox.Show("Attention ,Plafon Remise = " + myprod2.remise_max.ToString("0.###"));
                        return;
                    }
                    else if (Selectedclient.plafonremise > 0 && Selectedclient.plafonremise < rr.remise)
                    {
                        DXMessageBox.Show("Attention ,Plafon Remise = " + Selectedclient.plafonremise.ToString("0.###"));
                        return;
                    }
                    else if (mydbinit.CurrentUser.plafonremise > 0 && mydbinit.CurrentUser.plafonremise < rr.remise)
                    {
                        DXMessageBox.Show("Attention ,Plafon Remise = " + mydbinit.CurrentUser.plafonremise.ToString("0.###"));
                        return;
                    }
                }

                using (var dc = new departmentContext())
                {
                    try
                    {

                        // Same tax derivation as addrowdet, recomputed because quantity, price or
                        // discount may have changed the net HT.
                        decimal vtva = rr.totalhtnet * (1 + (rr.dc + rr.fodec) / 100) * (rr.tva / 100);
                        decimal vdc = rr.totalhtnet * (rr.dc / 100);
                        decimal vfodec = rr.totalhtnet * (rr.fodec / 100);

                        // Filtering on cblid as well as the line id keeps the edit inside this
                        // document; an unknown id simply saves nothing.
                        var art = dc.detcbls.Where(x => x.detcblid == rr.id && x.cblid==Entity.cblid).FirstOrDefault();
                        if (art != null)
                        {

                            art.vtva = vtva;
                            art.vtaxe1 = vdc;
                            art.vtaxe2 = vfodec;

                            art.qte = rr.qte;
                            art.ht = rr.prixht;
                            art.ttc = rr.prixttc;
                            art.totalht = rr.totalht;
                            art.totalhtnet = rr.totalhtnet;
                            art.totalttc = rr.totalttc;
                            art.totalttcnet = rr.totalttcnet;
                            art.ttcnet = rr.prixttcnet;
                            art.remise = rr.remise;
                            art.remise2 = rr.remise2;
                            art.description=rr.description;
                            // The row is already tracked by this context; setting the state to
                            // Modified marks every column for the update.
                            dc.detcbls.Attach(art);
                            dc.Entry(art).State = EntityState.Modified;

                            dc.SaveChanges();
                        }
                    }
                    catch (Exception)
                    {
                    }

                }

                // Only the header is reloaded here. Callers that need fresh grid rows, such as the
                // merge path of addrowdet, call remplirgriddet themselves.
                myrefresh();

            }
            catch (Exception)
            {

               
               
            }
        }


        
        /// <summary>
        /// Grid source for the detail lines. Replacing the whole collection raises the change
        /// notification; edits to items inside it do not pass through this setter.
        /// </summary>
        public ObservableCollection<Detailvente> Listedets
        {
            get { return _Listedets; }
            set
            {
                if (_Listedets == value)
                    return;
                _Listedets = value;
                this.RaisePropertyChanged(x => x.Listedets);
            }
        }
        public bool Showmargettc { get; set; }
        public bool Showmargeht { get; set; }
        /// <summary>
        /// True when the site may not be edited: the document is already saved, or the user lacks
        /// the updatesitevente right.
        /// </summary>
        public bool Nochangesite { get; set; }

        public bool Showsite { get; set; }
        /// <summary>
        /// Re-prices every line from the current product sheet at the sale HT price, then reapplies
        /// the document mode's tax rules through recalculdet. It does nothing when the client is
        /// locked, and it asks for confirmation first.
        /// </summary>
        [DevExpress.Mvvm.DataAnnotations.Command]
        public void Updateprix()
        {
            try
            {
                if (Nochangeclient)
                {
                    return;
                }
                
                var returnValue = DXMessageBox.Show("Confirmation", "Voulez vous mettre à jour les prixs selon les fiches des produits", MessageBoxButton.YesNo);
                if (returnValue == MessageBoxResult.No)
                {
                    return;

                }
                // Running values reused for each line. tot_tva actually holds the fodec amount and
                // origine_total the tva amount, matching the columns they are written to.
                Decimal original_amount=0, tot_dcf=0, totalnet=0,vf=0,dcf=0,tot_tva=0,tva=0, origine_total= 0;

                using (var dc= new departmentContext())
                {
                    try
                    {
                        // Lines are read before the transaction starts. Their in-memory changes
                        // below are used only for the arithmetic; the database is changed solely
                        // by the raw UPDATE.
                        var listdetcbl = dc.detcbls.Where(x => x.cblid == Entity.cblid).ToList();
                        dc.Database.BeginTransaction();


                        foreach (var col in listdetcbl)
                        {
                            var prod = dc.produits.AsNoTracking().Where(x => x.produitid == col.produitid).FirstOrDefault();
                            // Only products with a positive sale HT price are re-priced, so lines
                            // of zero-priced products keep their old values.
                            if (prod.ht_vente > 0)
                            {
                                dcf = prod.dcvente;
                                vf = prod.fodecvente;
                                original_amount = prod.ht_vente;
                                col.totalht = original_amount * col.qte;


                                // Both discounts are applied, as in the line totals, for example
                                // 10 × 5 = 50 at 10 % and 5 % gives 42.75.
                                col.totalhtnet = col.totalht * (1 - col.remise / 100) * (1 - col.remise2 / 100);
                                // Example with ht_vente 10, qte 5, no discounts, dcvente 1,
                                // fodecvente 1, tvavente 19: totalht = 50, tot_dcf = 0.5, tot_tva
                                // (fodec) = 0.5, totalnet = 51, origine_total = 51 × 0.19 = 9.69,
                                // and the final totalnet = 60.69.
                                tot_dcf = col.totalhtnet * dcf / 100;
                                totalnet = col.totalhtnet;
                                tot_tva = totalnet * vf / 100;
                                totalnet = totalnet * (1 + vf / 100 + dcf / 100);
                                tva = prod.tvavente;
                                origine_total = totalnet * tva / 100;
                                totalnet = totalnet * (1 + tva / 100);

                                // The gross TTC adds the taxes to the undiscounted totalht, while
                                // totalttcnet comes from the discounted base. With no discount
                                // both equal 60.69 in the example above.
                                var tattc = col.totalht + tot_dcf + tot_tva + origine_total;
                                // Unit TTC applies dc and fodec first and tva on top: 10 × 1.02 ×
                                // 1.19 = 12.138.
                                var ttcu = original_amount * (1 + dcf / 100 + vf / 100) * (1 + tva / 100);


                                // The discounts (remise, remise2) are not in the UPDATE, so each
                                // line keeps its own discounts.
                                dc.Database.ExecuteSqlRaw(@"update detcbls set ht={0},totalht={1},totalhtnet={2}"
                                    + ", taxe1={3},taxe2={4},tva={5}"
                                    + ",vtaxe1={6},vtaxe2={7},vtva={8}"
                                    + ",ttc={9},totalttc={10},totalttcnet={11} where detcblid={12}",
                                    original_amount, col.totalht, col.totalhtnet,
                                    dcf, vf, tva,
                                    tot_dcf, tot_tva, origine_total,
                                    ttcu, tattc, totalnet, col.detcblid);




                            }

                        }
                        // Commits every line's update together; a failure anywhere rolls all of
                        // them back.
                        dc.Database.CommitTransaction();
                    }
                    catch (Exception)
                    {
                        dc.Database.RollbackTransaction();
                    }



                   
                }
                // recalculdet only runs when ancienmodeid is positive and differs from Mymodeid.
                // Storing 99 forces that unless the mode id itself is 99. recalculdet then
                // reapplies the mode's tax exemptions and refreshes the tabs.
                ancienmodeid = 99;
                recalculdet();
                

            }
            catch (Exception ex)
            {
                DXMessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Opens the modal e-mail window preset with this document's number, type 2 and client.
        /// Closing it reloads the header through Rr_Closed.
        /// </summary>
        [DevExpress.Mvvm.DataAnnotations.Command]
        public void SendEmail()
        {
            try
            {
               
                    Views.masteremail r = new Views.masteremail();
                    Views.masteremailViewModel rr = new Views.masteremailViewModel(r);

                Dictionary<string, Object> mapars6 = new Dictionary<string, Object>();
                mapars6.Add("documentid", Entity.cblid);
                mapars6.Add("Mytitle", "Envoi Email BL Client N° : "+Entity.cblnumero.ToString());
                mapars6.Add("typeid",2);
                mapars6.Add("Myobjet", "BL N° : " + Entity.cblnumero.ToString());
                mapars6.Add("clientid", Entity.clientid);
                rr.getparams(mapars6);
                r.DataContext = rr;
                // The handler is attached before ShowDialog so it is in place when the modal
                // window closes.
                r.Closed += Rr_Closed;

                r.ShowDialog();





            }
            catch (Exception ex)
            {
                DXMessageBox.Show(ex.Message);
            }
        }






        /// <summary>
        /// Opens the cloning view for this document, maximised. When it closes, myrefreshTab
        /// reloads the header and rebuilds the detail tab, since cloning may have changed the
        /// lines.
        /// </summary>
        [DevExpress.Mvvm.DataAnnotations.Command]
        public void Cloner(object obj)
        {
            try
            {


                Views.clonageView c = new Views.clonageView(new Dictionary<string, object> { { "cbl", Entity.cblid } });
                c.WindowState = WindowState.Maximized;
                c.Closed += delegate
                {

                    myrefreshTab();
                };

                c.ShowDialog();
            }
            catch (Exception ex)
            {
                DXMessageBox.Show("Erreur", ex.Message);
            }
        }

        public bool Mywidhrow2 { get; set; }

        /// <summary>
        /// Reopens the detail editor in the "dxFrameNavigationServicedetail" frame focused on a
        /// product just saved elsewhere. Nothing happens for a null product, and any exception is
        /// swallowed.
        /// </summary>
        public void RefreshProduct(produit produitenregistre)
        {
            try
            {
                if (produitenregistre == null)
                {
                    return ;
                }

               var frame = this.GetService<INavigationService>("dxFrameNavigationServicedetail");
                Dictionary<string, Object> mapars = new Dictionary<string, Object>();
                mapars.Add("typeid",2);
                mapars.Add("documentid", Entity.cblid );
                mapars.Add("clientid", Entity.clientid);
                mapars.Add("date", Entity.cbldate);
                mapars.Add("siteid", Entity.siteid);
                // Selectedclient must be set here; a null client throws and the navigation is
                // abandoned.
                mapars.Add("tarifid", Selectedclient.tarifid);
                // Selectedmode is reused only when it matches the entity's mode; otherwise the
                // mode is read by id from the shared context so the detail view sees the mode
                // actually stored.
                var myodepieced = Selectedmode;
                if (myodepieced == null || myodepieced.modepieceid != Entity.modepieceid)
                {
                    myodepieced = mydbinit.mycontext.modepieces.Where(x => x.modepieceid == Entity.modepieceid).FirstOrDefault();
                }
                mapars.Add("Mymode", myodepieced);
                mapars.Add("istransfere", Entity.transfere);
                mapars.Add("produitd", produitenregistre.produitid);
                frame.Navigate("detailventeView", mapars, this);




            }
            catch (Exception)
            {


            }
        }



        /// <summary>
        /// The base runs first. The _isloaded flag is set on the first call only.
        /// </summary>
        public override void OnLoaded()
        {
            
            
            base.OnLoaded();
            try
            {
                if (!_isloaded)
                {

                    _isloaded = true;
                }
            }
            catch (Exception w)
            {


            }
            
        }
        bool _isloaded;
        /// <summary>
        /// Only delegates to the base; the constructor calls it explicitly before anything else.
        /// </summary>
        protected override void OnParameterChanged(object parameter)
        {
            base.OnParameterChanged(parameter);
        }
        private decimal _MySolde;
        /// <summary>
        /// Client balance shown in the header, filled by myrefresh and by the Myclientid setter.
        /// </summary>
        public decimal MySolde
        {
            get
            {
                return _MySolde;
            }
            set
            {
                if (_MySolde == value)
                {
                    return;
                }
                _MySolde = value;
                this.RaisePropertyChanged(x => x.MySolde);
            }
        }
        private decimal _MyEcheance;
        /// <summary>
        /// Client amount due, filled alongside MySolde.
        /// </summary>
        public decimal MyEcheance
        {
            get
            {
                return _MyEcheance;
            }
            set
            {
                if (_MyEcheance == value)
                {
                    return;
                }
                _MyEcheance = value;
                this.RaisePropertyChanged(x => x.MyEcheance);
            }
        }
        /// <summary>
        /// Reloads the saved document and the client's balance and amount due. The mode, client and
        /// site are recorded first, so the OnEntityChanged that the reload triggers sees no change
        /// and does not start recalculdet, recalcultarif or recalculsite again. A new document is
        /// left untouched.
        /// </summary>
        public void myrefresh()
        {
            try
            {
                if (IsNew())
                {
                    return;
                }
                ancienmodeid = Mymodeid;
                ancienclientid = Myclientid;
                anciensiteid = Mysiteid;

                // OnEntitySaved with false, followed by LoadEntityByKey, reloads the entity from
                // storage so totals computed by the raw SQL updates appear in the header.
                OnEntitySaved(Entity.cblid, Entity, false);
                LoadEntityByKey(Entity.cblid);

               // Read without tracking so the balances come from storage rather than from a cached
               // client instance.
               client myclient= mycontext.clients.AsNoTracking().Where(x => x.clientid == Myclientid).FirstOrDefault();

                if (myclient != null)
                {  
                    MySolde = myclient.solde;

                    this.RaisePropertyChanged(x => x.MySolde);
                    MyEcheance = myclient.echeance;

                    this.RaisePropertyChanged(x => x.MyEcheance);
                }


            }
            catch (Exception ex)
            {


            }
        }



        /// <summary>
        /// Index of the selected tab; myrefreshTab puts it back on the first tab.
        /// </summary>
        public int SelectedIndex
        {
            get;
            set;
        }
        /// <summary>
        /// Returns to the first tab, reloads the header, and clears Loadeddetail so that
        /// EditOrder(0) rebuilds the detail view instead of keeping the stale one.
        /// </summary>
        public void myrefreshTab()
        {
            SelectedIndex = 0;
            this.RaisePropertyChanged(x => x.SelectedIndex);
            myrefresh();
            Loadeddetail = false;

            EditOrder(0);

            

        }

        /// <summary>
        /// Virtual, so the DevExpress proxy can notify; OnEntityChanged still raises the change
        /// explicitly.
        /// </summary>
        public virtual string TileEdit { get; set; }
       
        /// <summary>
        /// Re-prices every line when the client has changed to one with another tariff. A client
        /// with no tariff counts as tariff 1. If the old and new tariffs are equal it returns at
        /// once, which also skips the final myrefresh.
        /// </summary>
        void recalcultarif()
        {
            try
            {


                using (var dc = new departmentContext())
                {
                    try
                    {
                        // Example: the old client has tariff 1 (or none) and the new one has
                        // tariff 2, so 1 ≠ 2 and the lines are re-priced.
                        int tarif = 1;
                        if (Selectedclient.tarifid != null)
                            tarif = Selectedclient.tarifid.Value;


                        int tarifancien = 1;
                        // ancienclientid still holds the previous client here, because
                        // OnEntityChanged calls this before recording the new values.
                        var ancienclient = dc.clients.FirstOrDefault(x => x.clientid == ancienclientid);
                        if(ancienclient!=null)
                        {
                            if (ancienclient.tarifid != null)
                                tarifancien = ancienclient.tarifid.Value;
                        }

                        if (tarifancien == tarif)
                            return;




                        var mydetss = dc.detcbls.Where(x => x.cblid == Entity.cblid).ToList();
                        decimal mytarif = 0, mydc = 0, myfodec = 0, mytaxe1 = 0, mytaxe2 = 0, mytva = 0, mytatt = 0, mymttc = 0;
                        dc.Database.BeginTransaction();

                        foreach (var rr in mydetss)
                        {
                            var mypr = dc.produits.FirstOrDefault(x => x.produitid == rr.produitid);
                            // In multi-tariff mode the price starts from the product's base HT and
                            // TTC. For a tariff above 1, a produittarifs row overrides price, TTC
                            // and discount; without one, the base price stays.
                            if (mydbinit.ismultitarif && mydbinit.modemultitarif > 0)
                            {
                                mytarif = mypr.ht_vente;
                                mymttc = mypr.ttc_vente;


                                if (tarif > 1)
                                {
                                    var pt = dc.produittarifs.Where(x=>x.tarifid==tarif && x.produitid==rr.produitid).FirstOrDefault();
                                    if (pt != null)
                                    {
                                        mytarif = pt.ht;
                                        rr.remise = pt.remise;
                                        mymttc = pt.ttc;

                                    }
                                }
                            }
                            else
                            {
                                // Without multi-tariff mode, any tariff above 1 uses the product's
                                // second price (ht_vente2), and tariff 1 uses the base price.
                                if (tarif > 1)
                                {
                                    mytarif = mypr.ht_vente2;
                                    mymttc = mypr.ttc_vente2;

                                }
                                else
                                {
                                    mytarif = mypr.ht_vente;
                                    mymttc = mypr.ttc_vente;
                                }
                            }

                            // Only the first discount is applied here. Example: tariff price 20,
                            // qte 3, remise 10 gives totalht 60 and totalhtnet 54.
                            rr.totalht = mytarif * rr.qte;
                            rr.totalhtnet = mytarif * rr.qte * (1 - rr.remise / 100);

                            mytaxe1 = rr.totalhtnet * rr.taxe1 / 100;
                            decimal mnettaxe = rr.totalhtnet;
                            mydc = rr.taxe1;
                            myfodec = rr.taxe2;
                            mytaxe2 = mnettaxe * myfodec / 100;
                            // Same tva base as the other recalculations: net HT plus the taxe1 and
                            // taxe2 percentages. Example: 54 with taxe1 1, taxe2 1, tva 19 gives
                            // 54 × 1.02 × 0.19 = 10.4652.
                            mytva = mnettaxe * (1 + myfodec / 100 + mydc / 100) * (rr.tva / 100);

                            mytatt = rr.totalht + mytaxe1 + mytaxe2 + mytva;
                            rr.totalttcnet = rr.totalhtnet + mytaxe1 + mytaxe2 + mytva;

                            rr.ht = mytarif;
                            // Unit TTC is recomputed from the chosen HT and the line's stored
                            // rates, replacing the TTC taken from the tariff row.
                            mymttc = rr.ht * (1 + mydc / 100 + myfodec / 100) * (1 + rr.tva / 100);
                            rr.ttc = mymttc;
                            // Taxe rates and tva are left unchanged; only prices, amounts and
                            // totals are rewritten for each line.
                            dc.Database.ExecuteSqlRaw(@"update detcbls set ht={0}"
                                 + ",ttc={1}"
                                 + ",vtaxe1={2}"
                                  + ",vtaxe2={3}"
                                 + ",vtva={4}"
                                 + ",totalttc={5}"
                                 + ",totalttcnet={6}"
                                 + ",totalhtnet={7}"
                                 + ",totalht={8}"
                                 + " where detcblid={9}",
                                 mytarif, mymttc, mytaxe1, mytaxe2, mytva, mytatt,
                                 rr.totalttcnet, rr.totalhtnet, rr.totalht, rr.detcblid);




                        }

                        dc.Database.CommitTransaction();
                    }
                    catch (Exception)
                    {
                        dc.Database.RollbackTransaction();
                    }

                }


                // The reload records the new client as the reference client, so the next
                // OnEntityChanged does not re-price again.
                myrefresh();

               


             }
            catch (Exception)
            {
                
            }
        }

        /// <summary>
        /// Reapplies the tax rules of the document's current mode to every line after the mode has
        /// changed. Set istva drops tva, set istaxe drops taxe1 and taxe2 (the mapping
        /// getproduitbyid also uses), and with both set, TTC equals HT. It always ends with
        /// myrefreshTab, which records the new mode.
        /// </summary>
        public void recalculdet()
        {
            try
            {
                // ancienmodeid 0 means no earlier mode to compare against, so nothing is
                // recalculated.
                if (ancienmodeid > 0 && ancienmodeid != Mymodeid)
                {

                    // The mode is read from the entity, which holds the saved value.
                    var mymodee = mycontext.modepieces.Where(x => x.modepieceid == Entity.modepieceid).FirstOrDefault();
                    if (mymodee != null)
                    {


                        // Both exemptions: every tax rate and amount is zeroed in one statement,
                        // and each TTC column takes its HT counterpart.
                        if (mymodee.istaxe && mymodee.istva)
                        {
                            using (var dc = new departmentContext())
                            {
                                try
                                {
                                    dc.Database.BeginTransaction();



                                    dc.Database.ExecuteSqlRaw(@"update detcbls set taxe1=0,taxe2=0,tva=0,vtaxe1=0,vtaxe2=0,vtva=0,ttc=ht,totalttc=totalht,totalttcnet=totalhtnet where cblid={0}", Entity.cblid);

                                    dc.Database.CommitTransaction();
                                }
                                catch (Exception)
                                {
                                    dc.Database.RollbackTransaction();
                                }

                            }
                        }
                        else
                        {


                            // Only tva is exempt: taxe1 and taxe2 are reloaded from the product's
                            // dcvente and fodecvente, and tva is forced to 0.
                            if (mymodee.istva)
                            {
                                decimal dcf = 0, vf = 0, mmdc, mvf, mnett, mt_ttc, mt_att;
                                using (var dc = new departmentContext())
                                {
                                    try
                                    {
                                        var listdetcbll = dc.detcbls.Where(x => x.cblid == Entity.cblid).ToList();
                                        dc.Database.BeginTransaction();



                                        foreach (var col in listdetcbll)
                                        {
                                            var prod = dc.produits.Where(x => x.produitid == col.produitid).FirstOrDefault();

                                            dcf = prod.dcvente; vf = prod.fodecvente;

                                            // Example: totalhtnet 100, dcvente 1, fodecvente 1
                                            // gives vtaxe1 = 1, vtaxe2 = 1, totalttcnet = 102;
                                            // totalttc adds the same amounts to totalht, and unit
                                            // ttc = ht × 1.02.
                                            mmdc = col.totalhtnet * dcf / 100;
                                            mnett = col.totalhtnet;
                                            mvf = mnett * vf / 100;
                                            mnett = mnett * (1 + vf / 100 + dcf / 100);
                                            mt_att = col.totalht + mmdc + mvf;

                                            mt_ttc = col.ht * (1 + dcf / 100 + vf / 100);

                                            dc.Database.ExecuteSqlRaw(@"update detcbls set taxe1={0}"
                                                + ",taxe2={1}"
                                                + ",tva=0,vtaxe1={2}"
                                                + ",vtaxe2={3}"
                                                + ",vtva=0,ttc={4}"
                                                + ",totalttc={5}"
                                                + ",totalttcnet={6}"
                                                + " where detcblid={7}",
                                                dcf, vf, mmdc, mvf, mt_ttc, mt_att, mnett, col.detcblid);
                                        }



                                        dc.Database.CommitTransaction();
                                    }
                                    catch (Exception)
                                    {
                                        dc.Database.RollbackTransaction();
                                    }

                                }
                            }
                            else if (mymodee.istaxe)
                            {
                                // Only taxe1 and taxe2 are exempt: both rates and amounts are
                                // zeroed and tva comes back from the product's tvavente.
                                decimal tva = 0, mmdc, mvf, mnett, morign, mt_ttc, mt_att;
                                using (var dc = new departmentContext())
                                {
                                    try
                                    {
                                        var listdetcbll = dc.detcbls.Where(x => x.cblid == Entity.cblid).ToList();
                                        dc.Database.BeginTransaction();




                                        foreach (var col in listdetcbll)
                                        {

                                            var prod = dc.produits.Where(x => x.produitid == col.produitid).FirstOrDefault();

                                            // Example: totalhtnet 100 and tvavente 19 gives vtva =
                                            // 19, totalttcnet = 119, and unit ttc = ht × 1.19.
                                            mmdc = 0; mvf = 0;
                                            mnett = col.totalhtnet;
                                            tva = prod.tvavente;
                                            morign = mnett * tva / 100;
                                            mnett = mnett * (1 + tva / 100);
                                            mt_att = col.totalht + morign;
                                            mt_ttc = col.ht * (1 + tva / 100);
                                            dc.Database.ExecuteSqlRaw(@"update detcbls set taxe1={0}"
                                            + ",taxe2={1}"
                                            + ",tva={2}"
                                            + ",vtaxe1={3}"
                                            + ",vtaxe2={4}"
                                            + ",vtva={5}"
                                            + ",ttc={6}"
                                            + ",totalttc={7}"
                                            + ",totalttcnet={8}"
                                            + " where detcblid={9}",
                                            mmdc, mvf, tva, mmdc, mvf, morign, mt_ttc, mt_att, mnett, col.detcblid);
                                        }


                                        dc.Database.CommitTransaction();
                                    }
                                    catch (Exception)
                                    {
                                        dc.Database.RollbackTransaction();
                                    }

                                }
                            }
                            else
                            {
                                // No exemption: all three rates come from the product, and tva is
                                // charged on the net HT plus taxe1 and taxe2.
                                decimal dcf = 0, vf = 0, tva = 0, mmdc, mvf, mnett, morign, mt_ttc, mt_att;
                                using (var dc = new departmentContext())
                                {
                                    try
                                    {
                                        var listdetcbll = dc.detcbls.Where(x => x.cblid == Entity.cblid).ToList();
                                        dc.Database.BeginTransaction();

                                        foreach (var col in listdetcbll)
                                        {
                                            var prod = dc.produits.Where(x => x.produitid == col.produitid).FirstOrDefault();

                                            dcf = prod.dcvente; vf = prod.fodecvente;

                                            // Example: totalhtnet 100, dcvente 1, fodecvente 1,
                                            // tvavente 19 gives vtaxe1 1, vtaxe2 1, a base of 102,
                                            // vtva 19.38 and totalttcnet 121.38.
                                            mmdc = col.totalhtnet * dcf / 100;
                                            mnett = col.totalhtnet;
                                            mvf = mnett * vf / 100;
                                            mnett = mnett * (1 + vf / 100 + dcf / 100);
                                            tva = prod.tvavente;
                                            morign = mnett * tva / 100;
                                            mnett = mnett * (1 + tva / 100);
                                            mt_att = col.totalht + mmdc + mvf + morign;
                                            mt_ttc = col.ht * (1 + dcf / 100 + vf / 100) * (1 + tva / 100);

                                            dc.Database.ExecuteSqlRaw(@"update detcbls set taxe1={0}"
                                            + ",taxe2={1}"
                                            + ",tva={2}"
                                            + ",vtaxe1={3}"
                                            + ",vtaxe2={4}"
                                            + ",vtva={5}"
                                            + ",ttc={6}"
                                            + ",totalttc={7}"
                                            + ",totalttcnet={8}"
                                            + " where detcblid={9}",
                                            dcf, vf, tva, mmdc, mvf, morign, mt_ttc, mt_att, mnett, col.detcblid);
                                        }

                                        dc.Database.CommitTransaction();
                                    }
                                    catch (Exception)
                                    {
                                        dc.Database.RollbackTransaction();
                                    }
                                }
                            }
                        }



                    }
                     
                    
                }
               

                // Runs even when the mode did not change, so every call reloads the header and the
                // detail tab.
                myrefreshTab();
            }
            catch (Exception ex)
            {

                DXMessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// True when the client may not be changed; set in OnEntityChanged. Updateprix also refuses
        /// to run when it is set.
        /// </summary>
        public bool Nochangeclient { get; set; }
        /// <summary>
        /// Locks the stock mode once a saved document carries quantities.
        /// </summary>
        public bool Nochangemodestock { get; set; }
        /// <summary>
        /// True while the document is new, as set in OnEntityChanged; the setter always notifies,
        /// even for the same value.
        /// </summary>
        private bool _Mystate = true;
        public bool Mystate
        {
            get { return _Mystate; }
            set
            {
                _Mystate = value;


                this.RaisePropertyChanged(vm => vm.Mystate);
            }
        }
        /// <summary>
        /// Evaluated once, when the instance is created: users without the updateclient right
        /// cannot change the client of a saved document that already has quantities.
        /// </summary>
        bool notupdateclient = !mydbinit.verifdroitbyname("updateclient");
        /// <summary>
        /// Persists the current order of Listedets as descending ordre values in the detail table
        /// chosen by Mytypeid. An empty grid does nothing.
        /// </summary>
        public void Rorder(int Mytypeid)
        {
            try
            {
                if (!Listedets.Any())
                    return;
                string a = "", mychamp = "";
                // Mytypeid selects both the table and its key column. A value outside 0–6 leaves
                // both names empty, the statement cannot run, and the transaction is rolled back.
                switch (Mytypeid)
                {
                    case 0:
                        a = "detcdeviss";
                        mychamp = "detcdevisid";
                        break;
                    case 1:
                        a = "detccs";
                        mychamp = "detccid";
                        break;
                    case 2:
                        a = "detcbls";
                        mychamp = "detcblid";
                        break;
                    case 3:
                        a = "detcfactures";
                        mychamp = "detcfactureid";
                        break;
                    case 5:
                        a = "detcbrs";
                        mychamp = "detcbrid";
                        break;
                    case 6:
                        a = "detcavoirs";
                        mychamp = "detcavoirid";
                        break;
                    case 4:
                        a = "detctickets";
                        mychamp = "detcticketid";
                        break;
                }

                using (var dc = new Galvalia.Model.departmentContext())
                {
                    try
                    {

                        // The first row gets the row count and each later row one less. Example:
                        // three rows become 3, 2, 1. remplirgriddet sorts by ordre descending, so
                        // the reloaded grid keeps this order.
                        var m = Listedets.Count();



                        dc.Database.BeginTransaction();

                        foreach (var n in Listedets)
                        {

                            // Only the table and column names are concatenated, and they come from
                            // the fixed switch; the values are positional parameters.
                            dc.Database.ExecuteSqlRaw(@"update " + a + " set ordre={0} where " + mychamp + "={1} ", m, n.id);
                            m--;
                        }


                        dc.Database.CommitTransaction();
                    }
                    catch (Exception)
                    {
                        dc.Database.RollbackTransaction();
                    }

                }

                remplirgriddet();

            }


            catch (Exception s)
            {
                MessageBox.Show(s.Message, "", MessageBoxButton.OK, MessageBoxImage.Error);

            }

        }
        public bool Showmodestock { get; set; }
        /// <summary>
        /// Runs whenever the base loads or replaces Entity. It sets the edit flags and locks,
        /// copies the entity's fields into the My* properties, runs the mode, tariff and site
        /// recalculations when a value differs from the recorded one, rebuilds the detail tab, and
        /// finally records the current values.
        /// </summary>
        protected override void OnEntityChanged()
        {
            try
            {
            
            base.OnEntityChanged();
                Isedit = !IsNew();
            this.RaisePropertyChanged(vm => vm.Isedit);
            Mystate = IsNew();
            this.RaisePropertyChanged(vm => vm.Mystate);
            // Entity with a key means a loaded document. Otherwise only the title is set, because
            // the My* setters would write into Entity.
            if (Entity != null && Repository.HasPrimaryKey(Entity))
            {

                    // The site is locked on saved documents and for users without the
                    // updatesitevente right.
                    Nochangesite = (!IsNew() || !mydbinit.verifdroitbyname("updatesitevente"));
                    this.RaisePropertyChanged(vm => vm.Nochangesite);
                    Nochangemodestock = !IsNew() && Entity.totalqte > 0;
                    this.RaisePropertyChanged(vm => vm.Nochangemodestock);
                    // The client is locked on a saved document that has a down payment, or that
                    // has quantities and either the user lacks the updateclient right or the
                    // document has been transferred.
                    Nochangeclient = (!IsNew() && (Entity.acompte>0 || (Entity.totalqte>0 && (notupdateclient || Entity.transfere))));
                    this.RaisePropertyChanged(vm => vm.Nochangeclient);

                    if (IsNew())
                        TileEdit = "Nouveau BL Client";
                    else
                        TileEdit = "BL Client N° " + Entity.cblnumero.ToString();
                    this.RaisePropertyChanged(vm => vm.TileEdit);

                    Showsite = mydbinit.showsitevente;
                    this.RaisePropertyChanged(vm => vm.Showsite);
                    Showmodestock = mydbinit.modestock > 0;
                    this.RaisePropertyChanged(vm => vm.Showmodestock);
                    // Each My* setter writes its value back into Entity. Because the values come
                    // from Entity, the write-back stores the same value.
                    Mymodestock = Entity.modestock;
                        this.RaisePropertyChanged(x => x.Mymodestock);
                        Myclientid = Entity.clientid;
                        this.RaisePropertyChanged(x => x.Myclientid);
                        Mymodeid = Entity.modepieceid;
                        this.RaisePropertyChanged(x => x.Mymodeid);
                        Myetatid = Entity.etatblid;
                        this.RaisePropertyChanged(x => x.Myetatid);
                        Mysiteid = Entity.siteid;
                        this.RaisePropertyChanged(x => x.Mysiteid);
                        // Mymodeid already holds the new value here, while ancienmodeid still
                        // holds the one from the last load, so a mode saved from the UI triggers
                        // recalculdet.
                        if (ancienmodeid > 0)
                        {
                            if (ancienmodeid != Mymodeid)
                            {
                                recalculdet();
                                Loadeddetail = false;
                            }
                        }
                        // A client change re-prices only in multi-tariff installations; otherwise
                        // the existing line prices stay.
                        if(mydbinit.ismultitarif)
                        {
                            if(ancienclientid>0)
                            {
                                if (ancienclientid != Myclientid)
                                {
                                    recalcultarif();
                                    Loadeddetail = false;
                                }
                            }

                        }
                        // A site change moves every line to the new site through recalculsite.
                        if (anciensiteid > 0)
                        {
                            if (anciensiteid != Mysiteid)
                            {
                                recalculsite();
                                Loadeddetail = false;
                            }
                        }






                        // Rebuilds the detail tab before the new values are recorded. Any
                        // recalculation above also cleared Loadeddetail, so the tab reloads.
                        EditOrder(0);
                        // Recording the values here makes the next entity change compare against
                        // this load.
                        ancienmodeid = Mymodeid;
                        ancienclientid = Myclientid;
                        anciensiteid = Mysiteid;
                        Mydescription = Entity.description;
                        this.RaisePropertyChanged(vm => vm.Mydescription);
                        Mychauffeurid = Entity.chauffeurid;
                        this.RaisePropertyChanged(vm => vm.Mychauffeurid);
                        Myvehiculeid = Entity.vehiculeid;
                        this.RaisePropertyChanged(vm => vm.Myvehiculeid);
                        Mymodalitereglementid = Entity.modalitereglementid;
                        this.RaisePropertyChanged(vm => vm.Mymodalitereglementid);
                        
                        // An entity without an employee clears the selection rather than keeping
                        // the previous document's employee.
                        if(Entity.employeeid!=null)
                        {
                            Myemployeeid = Entity.employeeid;
                            this.RaisePropertyChanged(vm => vm.Myemployeeid);

                        }
                        else
                        {
                            Myemployeeid = null;
                            this.RaisePropertyChanged(vm => vm.Myemployeeid);
                        }


                        




            }
            else
            {
                TileEdit = "Nouveau BL Client";
                this.RaisePropertyChanged(vm => vm.TileEdit);
            }

                
               

            
            }


            catch (Exception w)
            {
                MessageBox.Show(w.Message);
            }
          
        }
        # region Variables / Propriétés Internes 
        private int? mymodalitereglementid;
        /// <summary>
        /// Payment-terms selection, written straight through to Entity; Entity must already be set.
        /// </summary>
        public int? Mymodalitereglementid
        {
            get { return mymodalitereglementid; }
            set
            {
                if (mymodalitereglementid == value)
                    return;
                mymodalitereglementid = value;
                this.RaisePropertyChanged(x => x.Mymodalitereglementid);
                Entity.modalitereglementid = Mymodalitereglementid;
            }
        }
        private List<modalitereglement> _Lookupmodalitereglements;
        /// <summary>
        /// Loaded once, without tracking, on first read, and cached for the lifetime of the view
        /// model.
        /// </summary>
        public List<modalitereglement> Lookupmodalitereglements
        {
            get
            {
                if (_Lookupmodalitereglements == null)
                {
                    _Lookupmodalitereglements = mycontext.modalitereglements.AsNoTracking().ToList();
                }
                return _Lookupmodalitereglements;

            }
            set
            {
                if (_Lookupmodalitereglements == value)
                    return;
                _Lookupmodalitereglements = value;
                this.RaisePropertyChanged(x => x.Lookupmodalitereglements);
            }
        }
        private int? myvehiculeid=0;
        /// <summary>
        /// Vehicle selection written through to Entity. The backing field starts at 0, not null.
        /// </summary>
        public int? Myvehiculeid
        {
            get { return myvehiculeid; }
            set
            {
                if (myvehiculeid == value)
                    return;
                myvehiculeid = value;
                this.RaisePropertyChanged(x => x.Myvehiculeid);
                Entity.vehiculeid = Myvehiculeid;
            }
        }
        private int? mychauffeurid = 0;
        /// <summary>
        /// Driver selection written through to Entity, starting at 0 like the vehicle.
        /// </summary>
        public int? Mychauffeurid
        {
            get { return mychauffeurid; }
            set
            {
                if (mychauffeurid == value)
                    return;
                mychauffeurid = value;
                this.RaisePropertyChanged(x => x.Mychauffeurid);
                Entity.chauffeurid = Mychauffeurid;
            }
        }
        private List<vehicule> _Lookupvehicules;
        /// <summary>
        /// Vehicle list, read once without tracking and cached.
        /// </summary>
        public List<vehicule> Lookupvehicules
        {
            get
            {
                if(_Lookupvehicules==null)
                {
                    _Lookupvehicules = mycontext.vehicules.AsNoTracking().ToList();
                }
                return _Lookupvehicules;
                
            }
            set
            {
                if (_Lookupvehicules == value)
                    return;
                _Lookupvehicules = value;
                this.RaisePropertyChanged(x => x.Lookupvehicules);
            }
        }


        /// <summary>
        /// Moves every line of this document to the header's site in one statement, then reloads.
        /// The reload records the new site, so OnEntityChanged does not call this again.
        /// </summary>
        public void recalculsite()
        {
            try
            {


                using (var dc = new departmentContext())
                {
                    try
                    {

                        dc.Database.BeginTransaction();
                        dc.Database.ExecuteSqlRaw(@"update detcbls set siteid={0} where cblid={1}", Mysiteid, Entity.cblid);

                        dc.Database.CommitTransaction();
                    }
                    catch (Exception)
                    {
                        dc.Database.RollbackTransaction();
                    }


                }


                myrefresh();

            }
            catch (Exception ex)
            {
                DXMessageBox.Show(ex.Message);
            }
        }

        #endregion
        /// <summary>
        /// Setting Entity to null and back makes the base re-raise its entity notifications;
        /// RaisePropertiesChanged then refreshes every binding.
        /// </summary>
        void ChildViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            cbl me = Entity;
            Entity = null;
            Entity = me;
            this.RaisePropertiesChanged();
        }
        /// <summary>
        /// Currency lookup supplied by the base class's lookup factory from the devises set.
        /// </summary>
        public IEntitiesViewModel<devise> Lookupdevises
        {
            get
            {
                return GetLookUpEntitiesViewModel<cblViewModel,devise, int>(x => x.Lookupdevises, x => x.devises);
            }
        }
        private devise selecteddevise;
        public devise Selecteddevise
        {
            get
            {
                return selecteddevise;
            }
            set
            {
                if (selecteddevise == value)
                {
                    return;
                }
                selecteddevise = value;
                this.RaisePropertyChanged(x => x.Selecteddevise);
            }
        }
        /// <summary>
        /// Validates and completes the entity before the base save. New documents are refused when
        /// the client is over its balance or due-amount ceiling. Saved documents are refused once
        /// transferred, or once they have quantities and a payment. Client, state, mode, currency,
        /// site, user and number are then filled in. Returning false cancels the save.
        /// </summary>
        protected override bool SaveCore()
        {
            try
            {
                if (IsNew())
                {
                    if(Selectedclient!=null)
                    {
                        // The picker can lag behind Myclientid, so the client is re-resolved from
                        // LookUpclients before its limits are checked.
                        if(Selectedclient.clientid!=Myclientid)
                        {
                            Selectedclient=LookUpclients.Entities.Where(x=>x.clientid==Myclientid).FirstOrDefault();
                        }
                        // A ceiling applies only when positive. Example: plafonsolde 1000 and
                        // solde 1000 refuses the new document, since reaching the ceiling counts;
                        // solde 999.999 is accepted.
                        if(Selectedclient.plafonsolde>0 && Selectedclient.solde>=Selectedclient.plafonsolde)
                        {
                            DXMessageBox.Show(string.Format("Operation Réfusé, Plafon Solde = {0}", Selectedclient.plafonsolde.ToString("### ##0.000")));
                            return false;
                        }
                        if (Selectedclient.plafonecheance > 0 && Selectedclient.echeance >= Selectedclient.plafonecheance)
                        {
                            DXMessageBox.Show(string.Format("Operation Réfusé, Plafon Echéance = {0}", Selectedclient.plafonecheance.ToString("### ##0.000")));
                            return false;
                        }

                    }


                }
                else
                {
                    // These refusals match the locks in OnEntityChanged and the nochange flag that
                    // EditOrder passes to the detail view.
                    if (Entity.transfere)
                    {
                        DXMessageBox.Show("Operation Réfusé,BL Transferé ! ");
                        return false;
                    }
                    else if (Entity.totalqte > 0 && Entity.acompte > 0)
                    {
                        DXMessageBox.Show("Operation Réfusé,Reglement affecté ! ");
                        return false;
                    }
                }


                if (Selectedclient != null)
                    Entity.clientid = Selectedclient.clientid;
                if (Selectedetat != null)
                    Entity.etatblid = Selectedetat.etatblid;
                if (Selectedmode != null)
                    Entity.modepieceid = Selectedmode.modepieceid;
                // The client's default currency applies only when no currency was picked; an
                // explicit choice wins.
                if(Selecteddevise==null)
                {
                    if (Selectedclient != null)
                    {
                        if (Selectedclient.deviseid != null)
                        {
                            Entity.deviseid = Selectedclient.deviseid;
                        }
                    }
                }
                if(IsNew())
                {
                    // A site of 0 or less falls back to the logged-in site.
                    if (Mysiteid <= 0)
                        Entity.siteid = mydbinit.mysite.siteid;
                    Entity.userid = mydbinit.userid;
                    // The number is computed by cbl.Getnumber from the stored documents, the
                    // document year and the site, so numbering runs per site and per year. The
                    // next/previous navigation relies on this.
                    Entity.cblnumero = Galvalia.Model.cbl.Getnumber(mycontext.cbls.AsNoTracking(), Entity.cbldate.Year, Mysiteid);
                }
                else
                {
                    if(Entity.transfere)
                    {
                        if(anciensiteid>0)
                        {
                            if (anciensiteid != Mysiteid)
                            {
                                DXMessageBox.Show("Modification site Impossible");
                                myrefresh();
                                return false;
                            }
                        }
                    }

                }
               
                // The base save runs only after every check has passed.
                return base.SaveCore();
            }
            catch (Exception ex)
            {
                DXMessageBox.Show(ex.Message);
                return false;

            }

        }

        /// <summary>
        /// Bound to the view's load event. For a saved document it marks the order tab as loaded,
        /// which is what lets EditOrder pass its guard, and opens the detail tab.
        /// </summary>
        [DevExpress.Mvvm.DataAnnotations.Command]
        public void ViewLoaded()
        {


            try
            {
                if (!IsNew())
                {

                    Loadedcommande = true;
                    EditOrder(0);


                }
                
            }
            catch (Exception)
            {


            }
            // Set again outside the try, so even a new document or a failed load leaves EditOrder
            // usable.
            Loadedcommande = true;


        }
        /// <summary>
        /// Each Loaded* flag makes its tab load once. myrefreshTab and the recalculations clear
        /// Loadeddetail to force a rebuild.
        /// </summary>
        public bool Loadeddetail { get; set; }
        public bool Loadedcommande { get; set; }


        bool Loadedreglement { get; set; }
        bool Loadednote { get; set; }
        public bool Loadedpiece { get; set; }
        public bool Loadedcc { get; set; }

       
        /// <summary>
        /// Called by the view with the Frame that hosts the detail page. The frame is stored for
        /// EditOrder, which then loads the detail tab into it.
        /// </summary>
        [DevExpress.Mvvm.DataAnnotations.Command]
        public void LoadFram(object obj)
        {
            try
            {
                if (obj != null)
                {
                    myfram = (obj as Frame);
                    
                    EditOrder(0);

                }
            }
            catch (Exception w)
            {
                DXMessageBox.Show(w.Message);

            }

        }

        /// <summary>
        /// Host frame for the detail page when row-by-row grid entry is off; EditOrder does nothing
        /// for that tab until it is set.
        /// </summary>
        Frame myfram;



        /// <summary>
        /// Loads the content of a tab given its index: 0 is the detail lines, 2 the linked orders,
        /// 3 attachments, 4 notes, 5 transfers. Tabs 0, 2, 3 and 4 load once per flag; tab 5
        /// reloads each time. A parameter that is not an int throws and is swallowed.
        /// </summary>
        [DevExpress.Mvvm.DataAnnotations.Command]
        public virtual void EditOrder(object parameter)
        {
            // Before ViewLoaded has run, only grid-entry mode may load tabs.
            if (!Loadedcommande && !mydbinit.saisiegridrow)
            {
                return;

            }
            try
            {
                if (parameter != null)
                {
                    int mytabparam = (int)parameter;
                    
                    if (mytabparam == 0)
                    {
                        if(!Loadeddetail)
                        {
                             
                            if (this == null || Entity == null || IsNew())
                                return;
                            // In grid-entry mode the detail lines go into Listedets; otherwise a
                            // detailView page is built and navigated into myfram.
                            if (mydbinit.saisiegridrow)
                            {
                                
                                remplirgriddet();
                                Loadeddetail = true;
                            }
                            else
                            {
                                // Without the stored frame the tab stays unloaded and Loadeddetail
                                // stays false, so a later call can retry.
                                if (myfram == null)
                                    return;
                              var frame = this.GetService<INavigationService>("dxFrameNavigationServicedetail");
                                Dictionary<string, Object> mapars = new Dictionary<string, Object>();
                                mapars.Add("typeid",2);
                                mapars.Add("documentid", Entity.cblid);
                                mapars.Add("clientid", Entity.clientid);
                                mapars.Add("date", Entity.cbldate);
                                mapars.Add("siteid", Entity.siteid);
                                var myodepieced = Selectedmode;
                                if (myodepieced == null || myodepieced.modepieceid != Entity.modepieceid)
                                {
                                    myodepieced = mydbinit.mycontext.modepieces.Where(x => x.modepieceid == Entity.modepieceid).FirstOrDefault();
                                }
                                mapars.Add("Mymode", myodepieced);
                                mapars.Add("istransfere", Entity.transfere);
                                // The detail page is read-only under the same rule that SaveCore
                                // uses to refuse saving: quantities together with a down payment.
                                mapars.Add("nochange", Entity.totalqte>0 && Entity.acompte>0);

                                detailventeViewModel rr = new detailventeViewModel();
                                rr.setparams(mapars);
                                rr.SetParentViewModel(this);



                                Views.detailView vuedetail = new Views.detailView() { DataContext = rr };
                                if (myfram != null)
                                {
                                    myfram.Navigate(vuedetail);
                                    Loadeddetail = true;
                                }
                            }
                        }
                    }
                    else if (mytabparam == 2)
                    {
                        // The linked-orders page receives only the document id as its navigation
                        // parameter.
                        if(!Loadedcc)
                        {
                            if (this == null || Entity == null || IsNew())
                                return;
                            var frame = this.GetService<INavigationService>("dxFrameNavigationServicedetail0");
                           

                            frame.Navigate("cblcommandeView",Entity.cblid, this);
                            Loadedcc = true;
                        }
                    }
                    else if (mytabparam == 3)
                    {
                        if(!Loadedpiece)
                        {
                            if (this == null || Entity == null || IsNew())
                                return;
                            
                            var frame = this.GetService<INavigationService>("dxFrameNavigationpiece");

                            Dictionary<string, Object> mapars = new Dictionary<string, Object>();
                            mapars.Add("typeid", 2);
                            mapars.Add("documentid", Entity.cblid);
                            mapars.Add("clientid", Entity.clientid);

                            frame.Navigate("piecejointeView", mapars, this);

                            Loadedpiece = true;
                        }
                    }
                    else if (mytabparam == 4)
                    {
                        if(!Loadednote)
                        {
                            if (this == null || Entity == null || IsNew())
                                return;
                            
                            
                            var frame = this.GetService<INavigationService>("dxFrameNavigationnote");

                            Dictionary<string, Object> mapars = new Dictionary<string, Object>();
                            mapars.Add("typeid", 2);
                            mapars.Add("documentid", Entity.cblid);
                            mapars.Add("clientid", Entity.clientid);

                            frame.Navigate("noteView", mapars, this);
                            Loadednote = true;
                        }
                    }
                    else if (mytabparam == 5)
                    {
                        // No flag here, so the transfer history is fetched each time the tab is
                        // selected.
                        if (this == null || Entity == null || IsNew())
                            return;



                        var frame = this.GetService<INavigationService>("dxFrameNavigationtransfert");

                        Dictionary<string, Object> mapars = new Dictionary<string, Object>();
                        mapars.Add("typeid", 2);
                        mapars.Add("documentid", Entity.cblid);
                       
                        frame.Navigate("detailtransfert", mapars, this);

                       
                    }


                }
            }
            catch (Exception q)
            {
                
            }
        }

        /// <summary>
        /// Shared close handler for the e-mail and invoice-transfer windows; it reloads the header
        /// so totals and status reflect what those windows did.
        /// </summary>
        private void Rr_Closed(object sender, EventArgs e)
        {

            try
            {

                myrefresh();




            }
            catch (Exception rr)
            {

               

            }



        }
        /// <summary>
        /// Opens the window that turns this document into an invoice (transfer type 3), passing its
        /// mode and site. New or already transferred documents are skipped without a message.
        /// </summary>
        void createfacture()
        {
            try
            {
                if (IsNew())
                {
                    return;
                }
                if (Entity.transfere)
                {
                    return;
                }
                Views.mastertransfert r = new Views.mastertransfert();
                Views.masterfactViewModel rr = new Views.masterfactViewModel(r);

                Dictionary<string, Object> mapars6 = new Dictionary<string, Object>();
                mapars6.Add("typeid", 2);
                mapars6.Add("typetransfertid", 3);
                mapars6.Add("documentid", Entity.cblid);
                mapars6.Add("modeid", Entity.modepieceid);
                mapars6.Add("siteid", Entity.siteid);
                
                mapars6.Add("Mytitle", "Transfert BL de Vente N° : " + Entity.cblnumero.ToString()+" ---> Facture");
                rr.getparams(mapars6);
                r.DataContext = rr;
                r.Closed += Rr_Closed;
                // Shown through mydbinit.Showwindow rather than ShowDialog; the Closed handler
                // still reloads afterwards.
                mydbinit.Showwindow(r);
            }
            catch (Exception ex)
            {
                DXMessageBox.Show(ex.Message,
                                 "Erreur: " + ex.HResult,
                                 MessageBoxButton.OK,
                                 MessageBoxImage.Error);
            }
        }




        /// <summary>
        /// Starts the invoice transfer after rechecking the transfer flag. The stored copy is read
        /// without tracking, so a transfer made in another window since this one loaded is still
        /// detected.
        /// </summary>
        [DevExpress.Mvvm.DataAnnotations.Command]
        public virtual void Transfert(object parameter)
        {
            try
            {
                if (IsNew() || Entity.transfere)
                {
                    DXMessageBox.Show("Document transferé déja ");
                    return;
                }
                var cblstocke = mycontext.cbls.AsNoTracking().Where(x => x.cblid == Entity.cblid).FirstOrDefault();
                if (cblstocke != null)
                {
                    if (cblstocke.transfere)
                    {
                        DXMessageBox.Show("Document transferé déja ");
                        return;
                    }
                    else if(mydbinit.modestock>0 && cblstocke.modestock>0)
                    {
                        // When stock modes are active both globally and on the document, the
                        // transfer is abandoned without a message.
                        return;
                    }

                    createfacture();
                }

            }
            catch (Exception ex)
            {
                DXMessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Starts at the logged-in site, so a new document defaults there before OnEntityChanged
        /// copies the entity's site.
        /// </summary>
        private int _Mysiteid = mydbinit.mysite.siteid;
        public int Mysiteid
        {
            get
            {
                return _Mysiteid;
            }
            set
            {
                if (_Mysiteid == value)
                {
                    return;
                }
                _Mysiteid = value;

                this.RaisePropertyChanged(x => x.Mysiteid);
                // Only positive sites are written back, so 0 never overwrites the entity's site;
                // SaveCore then falls back to the logged-in site.
                if(_Mysiteid>0)
                    Entity.siteid = Mysiteid;
            }
        }
         private site selectedsite;
        /// <summary>
        /// Site picker value, kept separately from Mysiteid; setting it does not change the entity.
        /// </summary>
        public site Selectedsite
        {
            get
            {
                return selectedsite;
            }
            set
            {
                if (selectedsite == value)
                {
                    return;
                }
                selectedsite = value;

                this.RaisePropertyChanged(x => x.Selectedsite);
            }
        }
        private List<site> _Lookupsite;
        /// <summary>
        /// Filled on first read once Entity exists. Reads before that return null without caching,
        /// and the query is tracked, unlike the other lookups.
        /// </summary>
        public List<site> Lookupsite
        {
            get
            {

                if (Entity != null)
                    if (_Lookupsite == null)
                    {
                        _Lookupsite = mycontext.sites.ToList();
                    }
                return _Lookupsite;

            }
            set
            {
                if (_Lookupsite == value)
                    return;
                _Lookupsite = value;
                this.RaisePropertyChanged(x => x.Lookupsite);
            }
        }
        private int myetatid;
        /// <summary>
        /// State selection written through to Entity; SaveCore overrides it when Selectedetat is
        /// set.
        /// </summary>
        public int Myetatid
        {
            get { return myetatid; }
            set
            {
                if (myetatid == value)
                    return;
                myetatid = value;
                this.RaisePropertyChanged(x => x.Myetatid);
                Entity.etatblid = Myetatid;
            }
        }
        private string mydescription;
        /// <summary>
        /// Unlike the other setters, this always notifies and writes back, even when the text is
        /// unchanged.
        /// </summary>
        public string Mydescription
        {
            get { return mydescription; }
            set
            {
                if (mydescription != value)
                    mydescription = value;
                
                this.RaisePropertyChanged(x => x.Mydescription);

                Entity.description = Mydescription;
            }
        }
        private int _Mymodestock=0;
        /// <summary>
        /// Stock mode written through to Entity; OnEntityChanged locks it once the document has
        /// quantities.
        /// </summary>
        public int Mymodestock
        {
            get { return _Mymodestock; }
            set
            {
                if (_Mymodestock == value)
                    return;
                _Mymodestock = value;
              
                this.RaisePropertyChanged(x => x.Mymodestock);

                Entity.modestock = Mymodestock;
            }
        }
        private int mymodeid;
        /// <summary>
        /// Mode written through to Entity. The change is only acted on after a save and reload,
        /// when OnEntityChanged compares it with ancienmodeid.
        /// </summary>
        public int Mymodeid
        {
            get { return mymodeid; }
            set
            {
                if (mymodeid == value)
                    return;
                mymodeid = value;
                this.RaisePropertyChanged(x => x.Mymodeid);
                Entity.modepieceid = Mymodeid;
            }
        }
        private int? myemployeeid = 0;
        /// <summary>
        /// Starts at 0 rather than null, so a new document inherits the client's employee through
        /// the Selectedclient setter rather than the null check in Myclientid.
        /// </summary>
        public int? Myemployeeid
        {
            get { return myemployeeid; }
            set
            {
                if (myemployeeid == value)
                    return;
                myemployeeid = value;
                this.RaisePropertyChanged(x => x.Myemployeeid);
                Entity.employeeid = Myemployeeid;
            }
        }
        private long myclientid;
        /// <summary>
        /// Changing the client writes it to Entity and loads that client without tracking, to fill
        /// Selectedclient and the two balances. A value of 0 clears Selectedclient. Lookup failures
        /// are swallowed, leaving the previous selection.
        /// </summary>
        public long Myclientid
        {
            get { return myclientid; }
            set
            {
                if (myclientid == value)
                    return;
                myclientid = value;
                this.RaisePropertyChanged(x => x.Myclientid);
                Entity.clientid = Myclientid;
                try
                {

                    if (Myclientid > 0)
                    {
                        var rr = mycontext.clients.AsNoTracking().Where(x => x.clientid == Myclientid).FirstOrDefault();
                        
                        if (rr != null)
                        {
                            Selectedclient = rr;
                            MySolde = rr.solde;

                            this.RaisePropertyChanged(x => x.MySolde);
                            MyEcheance = rr.echeance;

                            this.RaisePropertyChanged(x => x.MyEcheance);
                            // Only reached while Myemployeeid is null, which happens when a loaded
                            // document had no employee.
                            if (IsNew())
                            {
                                if (Myemployeeid == null)
                                {
                                    if (rr.employeeid != null)
                                    {
                                        Myemployeeid = rr.employeeid;

                                        this.RaisePropertyChanged(vm => vm.Myemployeeid);

                                    }


                                }
                            }
                            
                        }
                    }
                    else
                        Selectedclient = null;
                  
                }
                catch (Exception ex)
                {

                  
                }
               

            }
        }
        private object selectedclient2=null;
        /// <summary>
        /// Receives the row from the DevExpress asynchronous lookup, which wraps the client in a
        /// thread-safe proxy. The real client is unwrapped from OriginalRow. A value that is not
        /// that proxy type throws an InvalidCastException to the caller.
        /// </summary>
        public object Selectedclient2
        {
            get
            {
                return selectedclient2;
            }
            set
            {
                if (selectedclient2 != value)
                {
                    selectedclient2 = value;
                    
                }
                this.RaisePropertyChanged(x => x.Selectedclient2);
                if (value != null)
                {
                    var mc = (DevExpress.Data.Async.Helpers.ReadonlyThreadSafeProxyForObjectFromAnotherThread)value;

                    if (mc.OriginalRow != null)
                    {
                        Selectedclient = (Galvalia.Model.client)mc.OriginalRow;
                    }
                    else
                    {
                        Selectedclient = null;
                    }
                }
                else
                {
                    // A null selection clears Selectedclient only when one is set, so repeated
                    // nulls do not raise extra notifications.
                    if (Selectedclient != value)
                    {
                        Selectedclient = null;
                        

                    }
                }

            }
        }

         private client selectedclient;
        /// <summary>
        /// For a new document, picking a client copies its employee and its default mode when they
        /// are set. Saved documents keep their own.
        /// </summary>
        public client Selectedclient
        {
            get
            {
                return selectedclient;
            }
            set
            {
                if (selectedclient == value)
                {
                    return;
                }
                selectedclient = value;

                this.RaisePropertyChanged(x => x.Selectedclient);
                if(Selectedclient!=null && IsNew())
                {
                    if(Selectedclient.employeeid!=null)
                    {
                        Myemployeeid = Selectedclient.employeeid;
                        this.RaisePropertyChanged(x => x.Myemployeeid);
                    }
                }
                if(IsNew() && Selectedclient!=null)
                {
                    if(Selectedclient.modepieceid!=null)
                    {
                        Mymodeid = Selectedclient.modepieceid.Value;
                        this.RaisePropertyChanged(x => x.Mymodeid);
                    }
                }
                
            }
        }
        private modepiece selectedmode;
        /// <summary>
        /// The mode object the pricing uses for tax exemptions. getproduitbyid fills it from
        /// Mymodeid when it is null; SaveCore copies its id to Entity.
        /// </summary>
        public modepiece Selectedmode
        {
            get
            {
                return selectedmode;
            }
            set
            {
                if (selectedmode == value)
                {
                    return;
                }
                selectedmode = value;
                this.RaisePropertyChanged(x => x.Selectedmode);
            }
        }
        private defaultconfig selectedcondition;
        public defaultconfig Selectedcondition
        {
            get
            {
                return selectedcondition;
            }
            set
            {
                if (selectedcondition == value)
                {
                    return;
                }
                selectedcondition = value;
                this.RaisePropertyChanged(x => x.Selectedcondition);
            }
        }
        private etatbl selectedetat;
        public etatbl Selectedetat
        {
            get
            {
                return selectedetat;
            }
            set
            {
                if (selectedetat == value)
                {
                    return;
                }
                selectedetat = value;
                this.RaisePropertyChanged(x => x.Selectedetat);
            }
        }
        public IEntitiesViewModel<employee> Lookupemployees
        {
            get
            {
                return GetLookUpEntitiesViewModel<cblViewModel,employee, int>(x => x.Lookupemployees, x => x.employees);
            }
        }
        private employee selectedemployee;
        public employee Selectedemployee
        {
            get
            {
                return selectedemployee;
            }
            set
            {
                if (selectedemployee == value)
                {
                    return;
                }
                selectedemployee = value;
               
                this.RaisePropertyChanged(x => x.Selectedemployee);
            }
        }
        public IEntitiesViewModel<defaultconfig> Lookupcondition
        {
            get
            {
                return GetLookUpEntitiesViewModel<cblViewModel, defaultconfig, int>(x => x.Lookupcondition, x => x.defaultconfigs,query => defaultconfig.GetInfo(query));
            }
        }
        public IEntitiesViewModel<modepiece> Lookupmode
        {
            get
            {
                return GetLookUpEntitiesViewModel<cblViewModel, modepiece, int>(x => x.Lookupmode, x => x.modepieces);
            }
        }
        public IEntitiesViewModel<etatbl> Lookupetat
        {
            // Lookups supplied by the base factory; each call returns the view model cached for
            // that property.
            get
            {
                return GetLookUpEntitiesViewModel<cblViewModel, etatbl, int>(x => x.Lookupetat, x => x.etatbls);
            }
        }
        private long? _Myproduitid = default;
        public long? Myproduitid
        {
            get
            {
                return _Myproduitid;
            }
            set
            {
                if (_Myproduitid == value)
                {
                    return;
                }
                _Myproduitid = value;
                this.RaisePropertyChanged(x => x.Myproduitid);
            }
        }


       
        bool _Isedit = false;
        /// <summary>
        /// The getter recomputes the value from IsNew() each time, so the stored value only guards
        /// the setter's notification.
        /// </summary>
        public bool Isedit
        {
            get { _Isedit = !IsNew(); return _Isedit; }
            set
            {
                if (_Isedit == value)
                    return;
                _Isedit = value;
                this.RaisePropertyChanged(x => x.Isedit);

            }
        }

        /// <summary>
        /// Returns the combined qtestock + qtestock2 of the first stock row for the product at the
        /// current site, optionally for one variant. Example: 8 and 2 give 10. It returns 0 when no
        /// row exists or the query fails.
        /// </summary>
        decimal getstockbyid(long id,long? id2=null)
        {
            try
            {
                var stock = mycontext.stocks.AsNoTracking().Where(x => x.produitid == id && x.siteid==Mysiteid && (id2 == null || x.produit2id == id2)).FirstOrDefault();
               
                if (stock != null)
                {
                    
                    return stock.qtestock + stock.qtestock2;
                }
            }
            catch (Exception)
            {


            }



            return 0;
        }
        /// <summary>
        /// Client discount for a product's sub-family, then for its family when no sub-family row
        /// exists, else 0. A sub-family rate wins even when a family rate is higher.
        /// </summary>
        decimal getremisebyfamille(produitsview prr)
        {
            try
            {
               
               
                    tarifclientdet m1 = null;
                    
                    m1 = mycontext.tarifclientdets.AsNoTracking().Where(x => x.sousfamilleid == prr.sousfamilleid  && x.clientid == Myclientid).FirstOrDefault();
                if (m1 != null)
                {
                    return m1.remise;
                }
                

                    m1 = mycontext.tarifclientdets.AsNoTracking().Where(x => x.familleid == prr.familleid && x.clientid == Myclientid).FirstOrDefault();
                if (m1 != null)
                {
                    return m1.remise;
                }
                    
            }
            catch (Exception)
            {
            }
            

           

            return 0;
        }
        /// <summary>
        /// Quantity-break discount. It first looks for a band with qte1 ≤ quantity ≤ qte2; failing
        /// that, it uses the band with the highest qte1. Example with bands 1–9 at 5 % and 10–49 at
        /// 10 %: quantity 1 gives 5, quantity 60 gives 10. getproduitbyid passes quantity 1.
        /// </summary>
        decimal Verifremisebyinterval(produitsview SelectedProduct,decimal Myqte)
        {
            try
            {
                if(SelectedProduct==null)
                {
                    return 0;
                }
                
                tarifproduitdet m1 = null;

                m1 = mycontext.tarifproduitdets.AsNoTracking().Where(x => x.produitid == SelectedProduct.produitid && x.qte1<= Myqte && x.qte2>= Myqte).FirstOrDefault();
                if (m1 != null)
                {
                    return m1.remise;
                }


                 m1 = mycontext.tarifproduitdets.AsNoTracking().Where(x => x.produitid == SelectedProduct.produitid).OrderByDescending(x => x.qte1).FirstOrDefault();
                if (m1 != null)
                {
                    return m1.remise;
                }

            }
            catch (Exception)
            {
            }

            return 0;
        }


        /// <summary>
        /// Returns the promotional discount that applies to a product, or 0. The product's own
        /// dated promotion is tried first, then active promo codes in the order the query returns
        /// them.
        /// </summary>
        decimal VerifPromo(produitsview SelectedProduct)
        {
            try
            {
                iscurentpromo = false;
                if (SelectedProduct == null)
                {
                    return 0;
                }

                // The product promotion needs both dates present and today between them; a missing
                // date disables it.
                if (SelectedProduct.promoactif && SelectedProduct.promoactif && SelectedProduct.remiseduau > 0)
                {
                    if ((SelectedProduct.datedebutremise != null && SelectedProduct.datedebutremise <= DateTime.Now) && (SelectedProduct.datefinremise != null && SelectedProduct.datefinremise >= DateTime.Now))
                    {
                        var r = SelectedProduct.remiseduau;

                        // iscurentpromo is reset on every call. getproduitbyid reads it to skip
                        // tariff discounts.
                        iscurentpromo = true;
                        return r;
                    }
                }
                
                // Promo codes with a missing start or end date are open-ended on that side, unlike
                // the product promotion above.
                var lspr = mycontext.codepromos.AsNoTracking().Where(x => x.promoactif && x.remiseduau > 0 && (x.datedebut == null || x.datedebut <= DateTime.Now) && (x.datefin == null || x.datefin >= DateTime.Now)).ToList();
                foreach(var promo in lspr)
                {
                    // A public code applies to every product, so the first active public code in
                    // the list wins.
                    if (promo.promopublic)
                    {
                        iscurentpromo = true;
                        return promo.remiseduau;
                    }


                    // Only mode-0 entries of the code are matched, first by product group, then by
                    // family, then by sub-family.
                    var promoart = mycontext.detcodepromos.AsNoTracking().Where(x => x.codepromoid == promo.codepromoid && x.modeid == 0);

                    if (SelectedProduct.groupeid != null)
                    {
                        if(promoart.FirstOrDefault(x=>x.groupeid!=null && x.groupeid==SelectedProduct.groupeid)!=null)
                        {
                            iscurentpromo = true;
                            return promo.remiseduau;

                        }


                    }
                    if(promoart.FirstOrDefault(x=>x.familleid!=null && x.familleid==SelectedProduct.familleid)!=null)
                    {
                        iscurentpromo = true;
                        return promo.remiseduau;
                    }
                    else if(promoart.FirstOrDefault(x => x.sousfamilleid != null && x.sousfamilleid == SelectedProduct.sousfamilleid) != null)
                    {
                        iscurentpromo = true;
                        return promo.remiseduau;
                    }




                }
                
                



            }
            catch (Exception)
            {
            }

            return 0;
        }

        /// <summary>
        /// Opens the modal line-detail dialog for an existing row in edit mode; closing it reloads
        /// the grid and header through Pdet_Closed.
        /// </summary>
        public void editBuPipup(Detailvente vv)
        {
            try
            {
                if (vv == null)
                {
                    return ;
                }

                Views.piecedetaille mydet = new Views.piecedetaille(vv, false, null, this);

                mydet.Closed += Pdet_Closed;
                mydet.ShowDialog();
            }
            catch (Exception)
            {


            }
        }

        /// <summary>
        /// Grid first, then header, so totals match the lines just saved by the dialog.
        /// </summary>
        private void Pdet_Closed(object sender, EventArgs e)
        {
            try
            {

              remplirgriddet();
                myrefresh();



            }
            catch (Exception rr)
            {



            }
        }

        /// <summary>
        /// Close handler for the multiple-variant editor: header first, then grid.
        /// </summary>
        void Me_Closed(object sender, EventArgs e)
        {
            try
            {

                myrefresh();
                remplirgriddet();



            }
            catch (Exception rr)
            {



            }
        }




        /// <summary>
        /// Product last chosen through getproduitbyid; addrowdet uses it to find a line to merge
        /// into.
        /// </summary>
        public produitsview SelectedProduct { get; set; }
        /// <summary>
        /// Fills a new grid row with product data, price, discount, tax rates, costs and stock for
        /// a quantity of 1. The price and discount come from the first applicable source:
        /// promotion, family discount, client tariff, second price, quantity break or last sale
        /// price. An unknown product clears the row. In variant (size and colour) mode it opens the
        /// multiple-entry editor instead.
        /// </summary>
        public void getproduitbyid(long? id,in Detailvente vv)
        {
            
            try
            {
                
                if (vv ==null)
                {
                    return;
                }
                
                var mgv = LookUpproduits.Where(x => x.produitid == id).FirstOrDefault();
               
                
                if (mgv != null)
                {

                    if (mydbinit.Istaillecouleur)
                    {
                        // The client discount is written into the cached lookup entry before it is
                        // handed to the editor, so it stays on that product for later reads.
                        mgv.remiseduau = Selectedclient.remise;
                        Views.editmultiple rr = new Views.editmultiple(Entity.cbldate, 2, mgv.produitid,Entity.cblid,false,false , Mysiteid, null, 0, mgv);
                        rr.Closed += Me_Closed;
                        rr.ShowDialog();
                        return;
                    }
                    SelectedProduct = mgv;
                    decimal prix, ttc, remise, rfiche;
                    prix = mgv.ht_vente;
                    ttc = mgv.ttc_vente;
                    // The base discount is the client discount plus the product sale discount.
                    // When promotions are on and one matches, the promo result replaces it.
                    remise = Selectedclient.remise + mgv.remise_vente;
                    // A found promotion also flags the row as promo, which exempts it from the
                    // discount ceilings in addrowdet and editrowdet.
                    if (mydbinit.ispromotion)
                    {
                        var promoremise = VerifPromo(mgv);
                        if (promoremise > 0)
                        {
                            remise = promoremise;
                            vv.ispromo = true;
                        }
                    }

                    // Tariff sources are consulted only when no promotion is active or the
                    // discount is not positive, so a promotion is never overridden.
                    if ((!iscurentpromo || remise <= 0))
                    {
                        // Mode 2 replaces the combined discount with the client's family or
                        // sub-family discount, possibly 0.
                        if (mydbinit.modemultitarif == 2)
                        {
                            remise = getremisebyfamille(mgv);
                        }
                        else if (mydbinit.modemultitarif == 1)
                        {
                            // Mode 1 takes price, TTC and discount from the row for the client's
                            // tariff if it has one, else from the client's own price list for the
                            // product. Without a row, the product prices stay.
                            var mytarifcl = Selectedclient.tarifid;
                            if (mytarifcl != null)
                            {
                                produittarif t = null;
                                t = mycontext.produittarifs.AsNoTracking().Where(x => x.tarifid == mytarifcl && x.produitid == id).FirstOrDefault();
                                if(t!=null)
                                {
                                    prix = t.ht;
                                    remise = t.remise;
                                    ttc = t.ttc;

                                }

                            }
                            else
                            {
                                // A Myclientid of 0 finds no row here, so the sheet price stays.
                                tarifclientdet t = null;
                                t = mycontext.tarifclientdets.AsNoTracking().Where(x => x.clientid == Myclientid && x.produitid == id).FirstOrDefault();
                                if (t != null)
                                {
                                    prix = t.ht;
                                    remise = t.remise;
                                    ttc = t.ttc;

                                }


                            }


                        }
                        else if (mydbinit.ismultitarif)
                        {
                            // Only clients on a tariff above 1 switch to the second price set. The
                            // discount then becomes client discount plus the second sale discount.
                            rfiche = 0;
                            if (Selectedclient.tarifid != null)
                            {
                                var myclt = Selectedclient.tarifid;
                                if (myclt > 1)
                                {
                                    prix = SelectedProduct.ht_vente2;
                                    ttc = SelectedProduct.ttc_vente2;
                                    remise = Selectedclient.remise + SelectedProduct.remise_vente2;
                                }

                            }
                        }
                        else if (mydbinit.remisebyinterval)
                        {
                            // Quantity-break discounts are computed for the initial quantity of 1,
                            // which suits the lowest band.
                            remise = Verifremisebyinterval(mgv,1);
                        }
                        else if(mydbinit.isdernierprixclt)
                        {
                            // Takes the client's most recent line for this product from documents
                            // of kinds 2 or 4, ignoring fully discounted ones.
                            var derniervente = mycontext.vdetventeachats.Where(x => x.produitid == mgv.produitid && x.cltid == Myclientid && x.remise < 100 && (x.modedocid == 2 || x.modedocid == 4)).OrderByDescending(x => x.datedocument).FirstOrDefault();
                            if (derniervente != null)
                            {
                                // The unit price is total HT over quantity. Example: totalht 120
                                // for qte 4 gives 30, which is used with that line's discount; a
                                // zero quantity gives 0 and keeps the sheet price.
                                decimal prixdernier = derniervente.qte > 0 ? derniervente.totalht / derniervente.qte : 0;
                                decimal remisedernier = derniervente.remise;
                                if (prixdernier > 0)
                                {
                                    prix = prixdernier;
                                    remise = remisedernier;
                                    ttc = prix * (1 + (mgv.fodecvente + mgv.dcvente) / 100) * (1 + mgv.tvavente / 100);
                                }
                            }
                        }
                    }

                    // Product rates are set first, then zeroed below by the mode's exemptions.
                    vv.dc = mgv.dcvente;
                    vv.fodec = mgv.fodecvente;
                    vv.tva = mgv.tvavente;
                    // Selectedmode may still be unset when the first product is keyed, so it is
                    // read by Mymodeid.
                    if (Selectedmode == null)
                    {
                        var myode = mycontext.modepieces.AsNoTracking().Where(x => x.modepieceid == Mymodeid).FirstOrDefault();
                        if (myode != null)
                        {
                            Selectedmode = myode;
                        }
                        else
                            Selectedmode = null;

                        
                    }
                    bool m_isva = Selectedmode != null ? Selectedmode.istva : false;
                    bool m_istaxe = Selectedmode != null ? Selectedmode.istaxe : false;

                    // Same mapping as recalculdet: istva drops tva, istaxe drops dc and fodec, and
                    // with both set, TTC equals HT.
                    if (m_isva && m_istaxe)
                    {
                        ttc = prix;
                        vv.tva = 0;
                        vv.dc = 0;
                        vv.fodec = 0;
                    }
                    else if (m_isva)
                    {
                        ttc = prix * (1 + (mgv.fodecvente + mgv.dcvente) / 100);
                        vv.tva = 0;


                    }
                    else if (m_istaxe)
                    {
                        ttc = prix * (1 + (mgv.tvavente) / 100);
                        vv.fodec = 0;
                        vv.dc = 0;
                    }








                    Myproduitid = mgv.produitid;
                    vv.produitid = Myproduitid;


                    vv.libelle = mgv.produitlibelle;
                    vv.code = mgv.produitcode;
                    vv.reference = mgv.reference;
                                                 
                                                    
                    
                    vv.prixht = prix ;

                    vv.remise = remise;
                    vv.remise2 = 0 ;
                   
                    vv.prixttc = ttc ;
                    vv.taxefamilleid = mgv.taxefamilleid;
                    vv.qte = 1;
                    vv.totalht = prix;
                    
                    // Totals for quantity 1. Example: prix 100, remise 10, dc 1, fodec 1, tva 19
                    // gives totalhtnet 90 and totalttcnet = 90 × 1.02 × 1.19 = 109.242, which also
                    // becomes the net unit TTC.
                    vv.totalhtnet = prix * (1 - remise / 100);
                    vv.totalttc = ttc;
                    vv.totalttcnet = prix * (1 - remise / 100) * (1 + (vv.dc + vv.fodec)/ 100) * (1 + vv.tva / 100);
                    
                    vv.prixttcnet = vv.totalttcnet;
                    // Cost is the cost price for product type 3. Otherwise it is the last purchase
                    // price when positive, else the purchase HT less its discount. Example:
                    // ht_achat 50, remise 10, no last purchase: 45 × 1.02 = 45.9 with dc and fodec
                    // of 1.
                    decimal hret= (mgv.typeproduitid==3?mgv.cout_revient : (mgv.dernachat>0 ? mgv.dernachat :mgv.ht_achat * (1 - mgv.remise_achat / 100))) * (1 + (vv.dc + vv.fodec)/100);
                    decimal ttcret = mgv.typeproduitid == 3 ?mgv.cout_revient * (1 + (vv.dc + vv.fodec) / 100) * (1 + vv.tva / 100) : (mgv.dernachat > 0 ? mgv.dernachat : mgv.ht_achat * (1 - mgv.remise_achat / 100))*(1 + (vv.dc + vv.fodec) / 100) * (1 + vv.tva / 100);
                    vv.htachat = hret;

                    vv.ttcachat = ttcret;
                    // Stock is read without a variant filter, so the first stock row at this site
                    // is used.
                    vv.qtestock = getstockbyid(mgv.produitid);
                    vv.qtestockmin = mgv.qtestockmin;


                    // Products sold by M2 open the line-detail dialog in entry mode to capture
                    // their dimensions.
                    if(mgv.unitevente=="M2")
                    {
                        Views.piecedetaille mydet = new Views.piecedetaille(vv, true, null, this);

                        mydet.Closed += Pdet_Closed;
                        mydet.ShowDialog();
                    }


                }
                else
                {
                    // An unknown id resets every field, so a stale product cannot stay on the row.
                    SelectedProduct = null;
                    Myproduitid  =null;
                    vv.produitid = null;
                    vv.libelle = "";
                    vv.code = "";
                    vv.reference = "";
                    vv.dc = 0;
                    vv.fodec = 0;
                    vv.tva = 0;
                    vv.prixht = 0;

                    vv.remise = 0;
                    vv.remise2 = 0;

                    vv.prixttc = 0;
                    vv.taxefamilleid = 0;
                                      
                    vv.totalht = 0;
                    vv.totalhtnet = 0;

                    vv.totalttc = 0;
                    vv.totalttcnet = 0;
                    vv.qtestock = 0;
                    vv.qtestockmin =0;
                    vv.prixttcnet = 0;

                }



              




            }


        
           catch (Exception)
            {
               
                
            }
        }

        /// <summary>
        /// Resolves a typed code to Myproduitid. An empty code clears it, and an unmatched code
        /// leaves the previous value.
        /// </summary>
        public void setproduitbycode(string code)
        {
            try
            {

             
            if (string.IsNullOrEmpty(code))
            {
                Myproduitid = null;
            }
            else
            {




                // A numeric entry may also be matched against the product id.
                var conversionResult = long.TryParse(code, out var cc);
                // The comparison ignores case on code, reference and second barcode. The first
                // match in code order wins when several products share a value.
                var mgv = LookUpproduits.Where(x=>x.produitcode.ToLower() == code.ToLower() || 
                (x.reference!=null && x.reference.ToLower()== code.ToLower() )
                || (x.barcode2!=null && x.barcode2.ToLower()==code.ToLower())
                || (conversionResult && x.produitid==cc)
                ).FirstOrDefault();
               
                if (mgv != null)
                {


                    Myproduitid = mgv.produitid;
                }



            }
            }
        
        catch (Exception)
            {


            }
        }

        private ObservableCollection<produitsview> _LookUpproduits ;

        /// <summary>
        /// Sale products only, sorted by code, loaded once on first read. remplirproduit reloads
        /// them.
        /// </summary>
        public ObservableCollection<produitsview> LookUpproduits
        {
            get
            {

                if (_LookUpproduits == null)
                {
                    _LookUpproduits = new ObservableCollection<produitsview>(mycontext.produitsviews.AsNoTracking().Where(x=>x.isvente).OrderBy(v => v.produitcode));
                }
                return _LookUpproduits;

            }
            set
            {
                if (_LookUpproduits == value)
                    return;
                _LookUpproduits = value;
                this.RaisePropertyChanged(x => x.LookUpproduits);
            }
        }
        /// <summary>
        /// Replaces the cached product list with a fresh read, for example after a product was
        /// created in another tab.
        /// </summary>
        public void remplirproduit()
        {

            try
            {

                LookUpproduits = new ObservableCollection<produitsview>(mycontext.produitsviews.AsNoTracking().Where(x => x.isvente).OrderBy(v => v.produitcode));
                this.RaisePropertyChanged(x => x.LookUpproduits);


            }
            catch (Exception)
            {


            }
        }

        /// <summary>
        /// Client lookup, with the query shaped by client.GetclientInfo and sorted by name.
        /// </summary>
        public IEntitiesViewModel<client> LookUpclients
        {
            get
            {
                return GetLookUpEntitiesViewModel<cblViewModel,client, long>(x => x.LookUpclients, x => x.clients,x=>Galvalia.Model.client.GetclientInfo(x,false).OrderBy(v=>v.nom));
            }
        }

        /// <summary>
        /// Set by VerifPromo and read by getproduitbyid to decide whether tariff discounts may
        /// replace the promo discount.
        /// </summary>
        bool iscurentpromo;

        /// <summary>
        /// Runs when the payment window closes: prints the document when that option is set, then
        /// reloads the header to show the new balance.
        /// </summary>
        private void closereglement()
        {
            try
            {
                if(mydbinit.isprintblafterreglement)
                {
                    MyPrint("etat_bl");
                }
                
                myrefresh();

            }
            catch (Exception ex)
            {

                // Rethrown to the caller of the window's Closed event instead of being handled
                // here.
                throw;
            }
        }



        /// <summary>
        /// Opens related documents in new tabs. A key/value pair opens a new document for the
        /// client in its value. The strings "creglement", "produit", "client", "cbl", "next" and
        /// "previous" open a payment, a new product, a new client, a new document, or the
        /// neighbouring document. Opening another document of this kind first closes this one with
        /// MyClose.
        /// </summary>
        public void CreateDocument(object arg)
        {
            try
            {
                if (arg is KeyValuePair<string, long> mykv)
                {
                    MyClose();
                    ViewModelInitInfo parametrekv = new ViewModelInitInfo
                    {
                        UnitOfWorkPolicy = UnitOfWorkPolicy.Individual,
                        UnitOfWorkFactory = null,
                        IsSharedTreeRoot = false
                    };
                    // The tab id uses only the long date, so two documents opened on the same day
                    // share it.
                    string Docidkv = "cblViewNew" + DateTime.Now.ToLongDateString();
                    cblViewModel cvmkv = Create(null, parametrekv, Docidkv, mykv.Value);
                    cvmkv.ParentViewModel = this;
                    DevAVDbViewModel.DefaultMenu.Adddetail(new TabItem(new Views.cblView() { DataContext = cvmkv }, "Nouveau BL Vente", Docidkv));
                    return;
                }

                switch (arg as string ?? "")
                {

                   

                    case "creglement":

                        // The payment window receives the entity itself; closing it runs
                        // closereglement.
                        Views.reglementbl mydev = new Views.reglementbl(Entity);
                        
                        mydev.Closed += (object sender, EventArgs e)=> closereglement();
                        mydev.ShowDialog();
                        break;
                    // Product and client creation open in new tabs, and this view model is their
                    // parent.
                    case "produit":
                        {
                            ViewModelInitInfo parametrep = new ViewModelInitInfo
                            {
                                UnitOfWorkPolicy = UnitOfWorkPolicy.Individual,
                                UnitOfWorkFactory = null,
                                IsSharedTreeRoot = false

                            };
                            string Docidp = "produitViewNew";
                            
                            Docidp = "produitViewNew" + DateTime.Now.ToLongDateString();
                            ProduitViewModel cvmp = ProduitViewModel.Create(null, parametrep, Docidp, null,1);

                            cvmp.ParentViewModel = this;
                            DevAVDbViewModel.DefaultMenu.Adddetail(new TabItem(new Views.produitView(0) { DataContext = cvmp }, "Nouveau Produit", Docidp));


                        }
                        break;
                    case "client":
                        {
                            ViewModelInitInfo parametrep = new ViewModelInitInfo
                            {
                                UnitOfWorkPolicy = UnitOfWorkPolicy.Individual,
                                UnitOfWorkFactory = null,
                                IsSharedTreeRoot = false
                            };
                            string Docidp = "clientViewNew";
                            Docidp = "clientViewNew" + DateTime.Now.ToLongDateString();
                            clientViewModel cvmp = clientViewModel.Create(null, parametrep, Docidp);

                            cvmp.ParentViewModel = this;

                            DevAVDbViewModel.DefaultMenu.Adddetail(new TabItem(new Views.clientView(0, null) { DataContext = cvmp }, "Nouveau Client", Docidp));

                        }
                        break;

                        

                    // Uses the grid-entry window when row-by-row entry is configured, otherwise
                    // the standard view.
                    case "cbl":
                        MyClose();


                        ViewModelInitInfo parametreml = new ViewModelInitInfo
                        {
                            UnitOfWorkPolicy = UnitOfWorkPolicy.Individual,
                            UnitOfWorkFactory = null,
                            IsSharedTreeRoot = false

                        };

                        string Docidml = "cblViewNew";
                        // Ticks make the tab id unique for each creation.
                        Docidml = "cblViewNew" + DateTime.Now.Ticks;
                        var myclt = mydbinit.CurrentUser.clientid;

                        cblViewModel cvml = Create(null, parametreml,Docidml,0);
                        cvml.ParentViewModel = this;
                        var w = cvml;

                        // The new document starts with the client linked to the logged-in user, or
                        // none.
                        w.Myclientid = myclt != null ? myclt.Value : 0;
                        if(mydbinit.saisiegridrow)
                        DevAVDbViewModel.DefaultMenu.Adddetail(new TabItem(new Views.cblwindowView(cvml){ DataContext = cvml }, "Nouveau BL Vente", Docidml));
                        else
                            DevAVDbViewModel.DefaultMenu.Adddetail(new TabItem(new Views.cblView() { DataContext = cvml }, "Nouveau BL Vente", Docidml));
                        break;

                   case "next":
                     
                            
                            if (IsNew())
                            {
                                return;
                            }
                            // The neighbour is the document numbered one higher in the same year
                            // and site, following the per-year, per-site numbering set in
                            // SaveCore. When it does not exist, nothing happens and this tab stays
                            // open.
                            var cblnext = mycontext.cbls.AsNoTracking().Where(x => x.cbldate.Date.Year == Entity.cbldate.Date.Year 
                            && x.siteid == Entity.siteid &&  x.cblnumero == Entity.cblnumero + 1).FirstOrDefault();
                            if (cblnext == null)
                            {
                                return;
                            }
                            string Docidnext = "cbl " +  cblnext.cblid;
                            MyClose();
                            ViewModelInitInfo parametrenext = new ViewModelInitInfo
                            {
                                UnitOfWorkPolicy = UnitOfWorkPolicy.Individual,
                                UnitOfWorkFactory = null,
                                PrimaryKey = cblnext.cblid,
                                IsSharedTreeRoot = false

                            };

                            cblViewModel cvmlnnext = Create(null, parametrenext,Docidnext,0);
                            // The new tab inherits this tab's parent rather than this view model,
                            // since this one is being closed.
                            cvmlnnext.ParentViewModel = ParentViewModel;
                            if (mydbinit.saisiegridrow)
                                DevAVDbViewModel.DefaultMenu.Showdetail(new TabItem(new Views.cblwindowView(cvmlnnext) { DataContext = cvmlnnext }, $"BL CLient {cblnext.cblnumero}", Docidnext));
                            else
                                DevAVDbViewModel.DefaultMenu.Showdetail(new TabItem(new Views.cblView() { DataContext = cvmlnnext }, $"BL CLient {cblnext.cblnumero}", Docidnext));


                        break;
                    case "previous":
                        
                            if (IsNew())
                            {
                                return;
                            }
                            // Mirror of "next": number minus one, same year and same site.
                            var cblprew= mycontext.cbls.AsNoTracking().Where(x => x.cbldate.Year == Entity.cbldate.Year
                            && x.siteid== Entity.siteid && x.cblnumero == Entity.cblnumero - 1).FirstOrDefault();
                            if (cblprew == null)
                            {
                                return;
                            }
                            string Docidprev = "cbl " + cblprew.cblid;
                            MyClose();
                            ViewModelInitInfo parametreprev = new ViewModelInitInfo
                            {
                                UnitOfWorkPolicy = UnitOfWorkPolicy.Individual,
                                UnitOfWorkFactory = null,
                                PrimaryKey = cblprew.cblid,
                                IsSharedTreeRoot = false

                            };

                            cblViewModel cvmlprew = Create(null, parametreprev, Docidprev,0);
                            cvmlprew.ParentViewModel = ParentViewModel;
                            if (mydbinit.saisiegridrow)
                                DevAVDbViewModel.DefaultMenu.Showdetail(new TabItem(new Views.cblwindowView(cvmlprew) { DataContext = cvmlprew }, $"BL CLient {cblprew.cblnumero}", Docidprev));
                            else
                                DevAVDbViewModel.DefaultMenu.Showdetail(new TabItem(new Views.cblView() { DataContext = cvmlprew }, $"BL CLient {cblprew.cblnumero}", Docidprev));


                        break;

                }
            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show(ex.Message);
            }




        }



        #region print




        /// <summary>
        /// Prints in the layout named by obj. Unknown names print nothing; a null obj throws and is
        /// reported in a message box.
        /// </summary>
        [DevExpress.Mvvm.DataAnnotations.Command]
        public void MyPrint(object obj)
        {
            try
            {
                if (Entity == null)
                {
                    return;
                }

                switch (obj.ToString())
                {
                    case "etat_bl":
                        // The flag patterns passed to PrintMycbl select the variants: the delivery
                        // layout sets the last flag, and the no-price layout sets the first.
                        mycalcul.PrintMycbl(Entity,false,false,false,false);
                        break;

                    case "etat_blsortie":
                        mycalcul.PrintMycbl(Entity, false, false, false, true);

                        break;
                    case "etat_ticket":
                            // The ticket layout goes through its own printer routine.
                            mycalcul.PrintMycblticket(Entity,false);
                        
                    break;

                    case "etat_blsansprix":
                        mycalcul.PrintMycbl(Entity,true,false, false, false);
                        break;


                }




            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show(ex.Message);




            }
        }

        #endregion












    }
}
