/*
 * Edits one client BL document (a cbl entity) and its detail lines (detcbl) on top of the base
 * SingleObjectViewModel, which loads and saves the header. Product picking runs from family to
 * subfamily to product lists. Adding or deleting a line writes to the database at once through a
 * short-lived departmentContext. After those changes, and after the price editor closes,
 * remplir_det reloads the lines and myrefresh reloads the header and client balances. The My*
 * properties mirror header fields and write straight back into Entity, while ancienmodeid and
 * ancienclientid snapshot the previous mode and client so OnEntityChanged can reprice every line
 * through recalculdet or recalcultarif when either changes. Side tabs are navigated lazily by
 * EditOrder once ViewLoaded has run, and CreateDocument opens related screens in new tabs.
 */
using System;
using DevExpress.Mvvm.POCO;
using Galvalia.ViewModels;
using System.Windows;
using DevExpress.Mvvm.ViewModel;
using DevExpress.Mvvm.DataModel;
using DevExpress.Mvvm.DataAnnotations;
using Galvalia.departmentContextDataModel;
using Galvalia.Model;
using DevExpress.Mvvm;
using System.Collections.ObjectModel;
using System.Collections.Generic;
using Microsoft.EntityFrameworkCore; 
using System.Linq;
using Galvalia.Common;
using System.Windows.Controls;

namespace Galvalia.Views
{
    public class cblcardViewModel : SingleObjectViewModel<cbl,  long, IdepartmentContextUnitOfWork>
    {
        public WindowState WindowState { get; set; }
        /// <summary>
        /// Client id passed to Create; the constructor copies it into Myclientid only when the
        /// document is new.
        /// </summary>
        long cltid;
        /// <summary>
        /// Instances must come from here, since the constructor is protected.
        /// ViewModelSource.Create builds the DevExpress POCO proxy, which adds change notification
        /// for virtual members such as TileEdit. A cltid of 0 leaves a new document without a
        /// preset client.
        /// </summary>
        public static cblcardViewModel Create(IUnitOfWorkFactory<IdepartmentContextUnitOfWork> unitOfWorkFactory= null, DevExpress.Mvvm.ViewModel.ViewModelInitInfo parametre= null, string docid = null, long cltid = 0)
        {

            return ViewModelSource.Create(() => new cblcardViewModel(unitOfWorkFactory ,parametre , docid , cltid));
        }
        /// <summary>
        /// Without a factory argument, the shared UnitOfWorkSource factory is used. Every setup
        /// step sits in one catch-all, so a failure part way through silently skips the remaining
        /// steps instead of throwing out of Create.
        /// </summary>
        protected cblcardViewModel(IUnitOfWorkFactory<IdepartmentContextUnitOfWork> unitOfWorkFactory = null, DevExpress.Mvvm.ViewModel.ViewModelInitInfo parametre = null, string docid = null, long cltid = 0) : base(unitOfWorkFactory ?? UnitOfWorkSource.GetUnitOfWorkFactory(), x => x.cbls, x => x.cblnumero)
        {
            try
            {
                OnParameterChanged(parametre);
                Docid = docid;
                // Mywidhrow2 only records whether the configured heightrow2 is positive.
                Mywidhrow2 = mydbinit.heightrow2 > 0;
                this.cltid = cltid;
                if (this.IsNew())
                {
                    // Preselects the client given to Create. The Myclientid setter also writes it
                    // into Entity and loads that client's balances.
                    Myclientid = cltid;
                }
                // The HT margin shows for the login "Admin" or when the user's rights allow it,
                // and the TTC margin only by rights. Both are plain auto-properties, so the
                // explicit notifications are what push the values to the bindings.
                Showmargeht = (mydbinit.CurrentUser.login == "Admin" || mydbinit.CurrentUserdroit.showmargeht);
                this.RaisePropertyChanged(vm => vm.Showmargeht);
                Showmargettc = mydbinit.CurrentUserdroit.showmargettc;
                this.RaisePropertyChanged(vm => vm.Showmargettc);
                // Fills the pickers in order: the families, the subfamilies of mydbinit.myfamille,
                // then this document's lines, which stay empty while Entity is null.
                remplir_fam();
                remplir_sfam(mydbinit.myfamille.familleid);
                remplir_det();
            }
            catch (Exception )
            {
            }
        }
        /// <summary>
        /// Lazy cache of all families, read untracked on first access and kept afterwards.
        /// </summary>
        ObservableCollection<famille> _LookUpfamilles;
        public ObservableCollection<famille> LookUpfamilles
        {
            get
            {
                if (_LookUpfamilles == null)
                {
                    _LookUpfamilles = new ObservableCollection<famille>(mycontext.familles.AsNoTracking());
                }
                return _LookUpfamilles;
            }
            set
            {
                _LookUpfamilles = value;
                this.RaisePropertyChanged( x => x.LookUpfamilles);
            }
        }
        ObservableCollection<Galvalia.Model.sousfamille> _LookUpsousfamilles;
        /// <summary>
        /// Filled by remplir_sfam through the backing field, or by bindings through the setter; it
        /// is null until the constructor's first remplir_sfam runs.
        /// </summary>
        public ObservableCollection<Galvalia.Model.sousfamille> LookUpsousfamilles
        {
            get
            {
                return _LookUpsousfamilles;
            }
            set
            {
                _LookUpsousfamilles = value;
                this.RaisePropertyChanged(x => x.LookUpsousfamilles);
            }           
        }
        public bool Showmargeht { get; set; }
        public bool Showmargettc { get; set; }
        /// <summary>
        /// Set from mydbinit.showsitevente in OnEntityChanged.
        /// </summary>
        public bool Showsite { get; set; }

        /// <summary>
        /// The command parameter is expected to be a boxed int subfamily id. Null becomes 0, which
        /// remplir_prod treats as every visible sale product. A value of any other type fails the
        /// cast, and the swallowed exception leaves the list unchanged.
        /// </summary>
        [Command]
        public void ValiderMysousfamille(object obj)
        {
            try
            {
                int famid = 0;
                if (obj != null)
                {
                    famid = (int)obj;
                }
              

                remplir_prod(famid);
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Same conversion for a family id: reloads the subfamilies and empties the product list. A
        /// null parameter looks up subfamilies whose familleid is 0.
        /// </summary>
        [Command]
        public void ValiderMyfamille(object obj)
        {
            try
            {
                int famid = 0;
                if (obj != null)
                {
                    famid = (int)obj;
                }
                remplir_sfam(famid);
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Deletes one detail line after a Yes/No confirmation. Arguments that are null or are not
        /// a detcbl are ignored, and errors are swallowed.
        /// </summary>
        [Command]
        public void DeleteRow(object arg)
        {
            try
            {
                if (arg == null)
                {
                    return;
                }
                detcbl myordred = arg as detcbl;
                if (myordred == null)
                {
                    return;
                }
                var messageBoxResult = DXMessageBox.Show("Confirmation", Galvalia.Localization.ViewResources.Confirmation_Delete_row, System.Windows.MessageBoxButton.YesNo);
                if (messageBoxResult == System.Windows.MessageBoxResult.No)
                {
                    return;
                }
                // A fresh departmentContext, separate from mycontext, deletes by id and saves at
                // once. If the row is already gone, nothing is written, but the lists are still
                // reloaded.
                using (var db = new departmentContext())
                {
                    var dd = db.detcbls.Where(x => x.detcblid == myordred.detcblid).FirstOrDefault();

                    if (dd != null)
                    {
                        db.detcbls.Remove(dd);
                        db.SaveChanges();
                    }
                }
                // Lines are reloaded first, then the header, so totals and client balances reflect
                // the deletion.
                remplir_det();
                myrefresh();
            }
            catch (Exception )
            {
            }
        }

        /// <summary>
        /// Opens MyPrixEditor2 modally for the chosen line, passing the header entity and the
        /// current line list.
        /// </summary>
        [Command]
        public void EditRow(object arg)
        {
            try
            {
                if (arg == null)
                {
                    return;
                }
                detcbl myordred = arg as detcbl;
                if (myordred == null)
                {
                    return;
                }

                 
                MyPrixEditor2 pp = new MyPrixEditor2(myordred , Entity,Listedets);
                // Closed is hooked before ShowDialog, which blocks until the dialog closes, so the
                // reload in Pp_Closed runs once after editing.
                pp.Closed += Pp_Closed;
                pp.ShowDialog();

              
            }
            catch (Exception ex)
            {
            }
        }

        /// <summary>
        /// Reloads lines and header after the price editor closes; errors are swallowed.
        /// </summary>
        private void Pp_Closed(object sender, EventArgs e)
        {
            try
            {
                remplir_det();
                myrefresh();
            }
            catch (Exception ex)
            {
                
            }
           
        }

        /// <summary>
        /// Row currently selected in the lines grid; the setter ignores the same reference.
        /// </summary>
        detcbl myCurrentdetcbl;
        public detcbl MyCurrentdetcbl
        {
            get { return myCurrentdetcbl; }
            set
            {
                if (myCurrentdetcbl == value)
                    return;
                myCurrentdetcbl = value;
                this.RaisePropertyChanged(x => x.MyCurrentdetcbl);
            }
        }

        /// <summary>
        /// Product currently selected in the product list; Addrow adds this one.
        /// </summary>
        produit myCurrentItem;
        public produit MyCurrentItem
        {
            get { return myCurrentItem; }
            set
            {
                if (myCurrentItem == value)
                    return;
                myCurrentItem = value;
                this.RaisePropertyChanged(x => x.MyCurrentItem);

               
            }
        }

        /// <summary>
        /// Adds MyCurrentItem to the document; obj only has to be non-null. Nothing happens without
        /// an Entity or a current product. All writes go through a short-lived departmentContext in
        /// one SaveChanges, and any error is shown to the user.
        /// </summary>
        [Command]
        public void Addrow(object obj)
        {
            try
            {
                

                if (Entity == null)
                    return;
                if (obj == null)
                    return;
                if (MyCurrentItem == null)
                {
                    return;
                }
                var prod = MyCurrentItem;


                using (var db = new departmentContext())
                {
                    // Keeps one line per product: an existing line for the same product in this
                    // document gets one more unit instead of a second line being added.
                    var dd = db.detcbls.Where(x => x.cblid == this.Entity.cblid && x.produitid == prod.produitid).FirstOrDefault();
                    if (dd != null)
                    {
                        // Example: qte 2 becomes 3, and with ht 10 and ttc 11.9 the gross totals
                        // become 30 HT and 35.7 TTC.
                        dd.qte = dd.qte +  1;
                        // Both TTC totals are set to qte times ttc; the HT totals use ht, with
                        // the line discounts applied to the net HT.
                        dd.totalttc = dd.qte * dd.ttc;
                        dd.totalttcnet = dd.qte * dd.ttc;
                        dd.totalht = dd.qte * dd.ht;
                        dd.totalhtnet = dd.totalht * (1 - dd.remise / 100) * (1 - dd.remise2 / 100);


                        db.detcbls.Attach(dd);
                    }
                    else
                    {
                        // A new line takes the product's sale prices and VAT rate with quantity 1,
                        // so each total equals the unit price. Example: ht_vente 10 with tvavente
                        // 19 gives vtva 1.9. The date and site come from the header.
                        var pp = new detcbl()
                        {
                            produitid = prod.produitid,
                            qte = 1,
                            ht = prod.ht_vente ,
                            ttc = prod.ttc_vente ,
                            tva = prod.tvavente ,
                            vtva = prod.ht_vente * (prod.tvavente / 100),
                            totalht = prod.ht_vente,
                            totalhtnet = prod.ht_vente ,
                            totalttc = prod.ttc_vente ,
                            totalttcnet = prod.ttc_vente ,
                            cblid = Entity.cblid,                           
                            date= Entity.cbldate,
                            
                        };
                        pp.siteid = Entity.siteid;
                        db.detcbls.Add(pp);
                        
                    }
                    db.SaveChanges();
                }





                // The lines are reloaded, then the header, so the grid and the document totals
                // show the saved change.
                remplir_det();
                myrefresh();

            }
            catch (Exception ex)
            {
                DXMessageBox.Show("Erreur", ex.Message);
            }


        }

        /// <summary>
        /// Opens clonageView maximized and modal, passing this document's cblid under the key
        /// "cbl". When it closes, myrefreshTab returns to the first tab and reloads. Errors,
        /// including a null Entity, are shown in a message box.
        /// </summary>
        [Command]
        public void Cloner(object obj)
        {
            try
            {





                var view = new clonageView(new Dictionary<string, object> { { "cbl", Entity.cblid } });
                view.WindowState = System.Windows.WindowState.Maximized;

                view.Closed += (object sender, EventArgs e) =>
                {
                    myrefreshTab();

                };
                view.ShowDialog();

            }
            catch (Exception ex)
            {
                DXMessageBox.Show("Erreur", ex.Message);
            }
        }

       
        public bool Mywidhrow2 { get; set; }
        

        /// <summary>
        /// Shows a product's sales detail in the detail frame. The dictionary carries the
        /// document's ids, date and site, the selected client's price list, the payment mode, the
        /// transfer flag and the product id. A null product does nothing, and a missing service or
        /// client is swallowed by the catch.
        /// </summary>
        public void RefreshProduct(produit produitcourant)
        {
            try
            {
                if (produitcourant == null)
                {
                    return;
                }
                var navigationService = this.GetService<INavigationService>("dxFrameNavigationServicedetail");


                var dd = new Dictionary<string, object>();
                dd.Add("typeid", 2);
                dd.Add("documentid", Entity.cblid);
                dd.Add("clientid", Entity.clientid);
                dd.Add("date", Entity.cbldate);
                dd.Add("siteid", Entity.siteid);
                dd.Add("tarifid", Selectedclient.tarifid);
                // Selectedmode is reused only when it matches the entity's modepieceid. Otherwise
                // the mode is read from mydbinit.mycontext, which can yield null.
                var m = Selectedmode;
                if (m == null || m.modepieceid != Entity.modepieceid)
                {
                    m = mydbinit.mycontext.modepieces.Where(x => x.modepieceid == Entity.modepieceid).FirstOrDefault();
                }
                dd.Add("Mymode", m);
                dd.Add("istransfere", Entity.transfere);
                dd.Add("produitd", produitcourant.produitid);

                navigationService.Navigate("detailventeView", dd, this);
            }
            catch (Exception ex)
            {

            }

        }

        /// <summary>
        /// After the base handling, only records in _isloaded that the view has loaded.
        /// </summary>
        public override void OnLoaded() {
            base.OnLoaded();
            try
            {
                if (!_isloaded)
                {
                    _isloaded = true;
                }
            }
            catch (Exception ex)
            {
            }
        }
        bool _isloaded;
        /// <summary>
        /// Adds nothing to the base handling; the constructor calls it first with the init info.
        /// </summary>
        protected override void OnParameterChanged(object parameter)
        {
            base.OnParameterChanged(parameter);
          
          

        }
        /// <summary>
        /// Client balance shown on the card, refreshed from the clients table by myrefresh and by
        /// the Myclientid setter.
        /// </summary>
        decimal _MySolde;
        public decimal MySolde
        {
            get { return _MySolde; }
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
       
        /// <summary>
        /// Client due amount, loaded together with MySolde.
        /// </summary>
        decimal _MyEcheance;
        public decimal MyEcheance
        {
            get { return _MyEcheance; }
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
        /// Reloads the saved header from the store and the client's balances; a new document is
        /// left as it is. Errors are swallowed.
        /// </summary>
        public void myrefresh()
        {
            try
            {
                if (IsNew())
                {
                    return;
                }
                // Snapshots the mode and client before reloading, so OnEntityChanged can compare
                // them with the reloaded values. Because the snapshot equals the current values, a
                // reload started from recalculdet or recalcultarif does not start a second
                // recalculation unless the stored values differ.
                ancienmodeid = Mymodeid;
                ancienclientid = Myclientid;
                // OnEntitySaved and LoadEntityByKey come from the base class; both receive cblid.
                OnEntitySaved(Entity.cblid, Entity);
                LoadEntityByKey(Entity.cblid);

                // Read untracked. The MySolde and MyEcheance setters skip equal values, so the
                // explicit notifications after them make bindings refresh anyway.
                var dd = mycontext.clients.AsNoTracking().Where(x => x.clientid == Myclientid).FirstOrDefault();
                if (dd != null)
                {
                    MySolde = dd.solde;
                    this.RaisePropertyChanged(x => x.MySolde);
                    MyEcheance = dd.echeance;
                    this.RaisePropertyChanged(x => x.MyEcheance);
                }




            }
            catch (Exception ex)
            {

            }



        }

        /// <summary>
        /// Tab index bound to the view; myrefreshTab resets it to 0.
        /// </summary>
        public int SelectedIndex { get; set; }
        /// <summary>
        /// Used after cloning: switches to the first tab, reloads, and clears Loadeddetail so that
        /// EditOrder(0) checks the detail frame again.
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
        /// Virtual, so the POCO proxy raises change notification; OnEntityChanged also raises it
        /// explicitly.
        /// </summary>
        public virtual string TileEdit { get; set; } 
        /// <summary>
        /// Mode and client from the last refresh, compared in OnEntityChanged. A value of 0 means
        /// there is no earlier value, which suppresses recalculation on the first load.
        /// </summary>
        int ancienmodeid;
        long ancienclientid;
        /// <summary>
        /// Reprices every line after a client change when the price list differs between the old
        /// and new client. The new list is Selectedclient.tarifid, or 1 when that is null. The old
        /// list is 2 only when the old client has tarifid 2, and 1 otherwise. Equal lists return at
        /// once, which also skips the refresh at the end.
        /// </summary>
        void recalcultarif()
        {
            try
            {
                using (var db = new departmentContext())
                {
                    try
                    {
                         
                        int tarifid = 1;
                        if(Selectedclient.tarifid != null)
                        {
                            tarifid =(int) Selectedclient.tarifid ;
                        }


                        // Example: an old client on list 2 and a new client with a null tarifid
                        // give 2 against 1, so the lines are repriced from ht_vente.
                        int targifancien = 1;
                        if (db.clients.Where(x => x.clientid == ancienclientid && x.tarifid == 2).FirstOrDefault() != null)
                        {
                            targifancien = 2;

                        }


                        if( targifancien == tarifid)
                        {
                            return;
                        }




                        // Lines are read with tracking in this context, but only the raw UPDATE
                        // below writes them; no SaveChanges is called.
                        var listes = db.detcbls.Where(x => x.cblid == Entity.cblid);

                        decimal R = 0;
                        decimal Tc = 0;
                        decimal vt = 0;
                        decimal vf = 0;
                        decimal vtva = 0;
                        decimal ttcnet = 0;
                        decimal prix = 0;

                        // One transaction covers all lines. Any error rolls back every update,
                        // including a line whose product is missing and so leaves prod null.
                        db.Database.BeginTransaction();

                        foreach (var dd in listes)
                        {
                            var prod = db.produits.Where(x => x.produitid == dd.produitid).AsNoTracking().FirstOrDefault();
                            // Price lists above 1 use the second sale-price columns.
                            if(tarifid > 1)
                            {
                                prix = prod.ht_vente2;
                                ttcnet = prod.ttc_vente2;
                            }
                            else
                            {
                                prix = prod.ht_vente;
                                ttcnet = prod.ttc_vente;
                            }

                            
                            // Example: prix 10 and qte 3 give totalht 30; without a discount,
                            // totalhtnet is also 30.
                            dd.totalht = prix * dd.qte ;
                            dd.totalhtnet = prix * dd.qte  * (1 - (dd.remise / 100));
                            // vt is the taxe1 amount and gg the taxe2 amount, both taken on the
                            // net HT.
                            R = dd.taxe1;
                            Tc = dd.taxe2;
                            vt = dd.totalhtnet * (dd.taxe1 / 100);
                            decimal bttc = dd.totalhtnet;
                            var gg = bttc * (Tc / 100);
                            // Tc and R are the line's fodec and dc rates; the TVA base is the net HT
                            // raised by both. Example: bttc = 100, Tc = 1, R = 1 and tva = 19 give
                            // mfodec2 = 102 and mfodec3 = 19.38.
                            var mfodec2 = bttc * (1 + (Tc / 100) + (R / 100));
                            var mfodec3 = mfodec2 * (dd.tva / 100);
                            // The gross TTC adds the same tax and VAT amounts to the undiscounted
                            // HT, while the net TTC adds them to the discounted HT.
                            var totalttc = dd.totalht + vt + gg + mfodec3;
                            dd.totalttcnet = dd.totalhtnet + vt + gg + mfodec3;
                            dd.ht = prix;
                            // Example: ht = 10, Tc = 0, R = 0 and tva = 19 give ttc = 11.9.
                            ttcnet = dd.ht * (1 + (Tc / 100) + (R / 100)) * (1 + (dd.tva / 100));
                            dd.ttc = ttcnet;
                            // Values are passed through ExecuteSqlRaw's placeholders as
                            // parameters. vtaxe1, vtaxe2 and vtva receive vt, gg and mfodec3.
                            db.Database.ExecuteSqlRaw("update detcbls set ht={0},ttc={1},vtaxe1={2},vtaxe2={3},vtva={4},totalttc={5},totalttcnet={6},totalhtnet={7},totalht={8} where detcblid={9}", prix, ttcnet, vt, gg, mfodec3, totalttc, dd.totalttcnet, dd.totalhtnet, dd.totalht, dd.detcblid);
                        }

                        db.Database.CommitTransaction();
                    }

                    catch (Exception ex)
                    {
                        db.Database.RollbackTransaction();
                    }

                }
                // Reloads the header so the document totals follow the new line values.
                myrefresh();
            }
            catch (Exception ex)
            {

            }
        }
        /// <summary>
        /// Recomputes the tax columns on every line after the payment mode changes. The updates run
        /// only when ancienmodeid is set and differs from Mymodeid. The mode read through
        /// Entity.modepieceid selects one of four formulas. Both istaxe and istva clear all taxes.
        /// istva alone keeps the two product taxes and drops VAT. istaxe alone keeps VAT and drops
        /// the two taxes. Neither applies all three.
        /// </summary>
        public void recalculdet()
        {
            try
            {
                if (ancienmodeid > 0 && ancienmodeid != Mymodeid)
                {
                    // Read through mycontext; a missing mode skips every update but still
                    // refreshes.
                    var mm = mycontext.modepieces.Where(x => x.modepieceid == Entity.modepieceid).FirstOrDefault();
                    if (mm != null)
                    {
                        if (mm.istaxe && mm.istva)
                        {
                            using (var db = new departmentContext())
                            {
                                try
                                {
                                    db.Database.BeginTransaction();
                                    // One set-based update for the whole document, in which the
                                    // TTC columns copy the HT ones. Example: ht 10 and totalhtnet
                                    // 27 become ttc 10 and totalttcnet 27.
                                    db.Database.ExecuteSqlRaw("update detcbls set taxe1=0,taxe2=0,tva=0,vtaxe1=0,vtaxe2=0,vtva=0,ttc=ht,totalttc=totalht,totalttcnet=totalhtnet where cblid={0}", Entity.cblid);
                                    db.Database.CommitTransaction();
                                }

                                catch (Exception ex)
                                {
                                    db.Database.RollbackTransaction();
                                }
                            }


                        }
                        else
                        {

                            {
                                if (mm.istva)
                                {
                                    decimal R = 0;
                                    decimal T = 0;
                                    decimal Tc = 0;
                                    decimal vt = 0;
                                    decimal vtc = 0;
                                    decimal vtva = 0;
                                    decimal ttcnet = 0;
                                    decimal prix = 0;
                                    using (var db = new departmentContext())
                                    {
                                        try
                                        {
                                            var listes = db.detcbls.Where(x => x.cblid == Entity.cblid);

                                            db.Database.BeginTransaction();
                                            foreach (var dd in listes)
                                            {
                                                var prod = db.produits.Where(x => x.produitid == dd.produitid).AsNoTracking().FirstOrDefault();
                                                // Rates come from the product, dcvente as taxe1 and
                                                // fodecvente as taxe2, not from the line. Example:
                                                // totalhtnet 100 with both rates at 1 gives vtaxe1
                                                // 1, vtaxe2 1 and totalttcnet 102. vtva is written
                                                // as 0, and the local vtva only carries the taxe1
                                                // amount.
                                                R = prod.dcvente;
                                                Tc = prod.fodecvente;
                                                vtva = dd.totalhtnet * (R / 100);
                                                decimal hff = dd.totalhtnet;
                                                vtc = hff  * (Tc / 100);
                                                
                                                hff = hff* (1 + Tc / 100 + R/100);
                                                // totalttc is built on the undiscounted totalht,
                                                // while totalttcnet (hff) is built on the discounted
                                                // net.
                                                ttcnet = dd.totalht + vtva + vtc;
                                                // Unit TTC without VAT: ht 10 with both rates at 1
                                                // gives 10.2.
                                                prix = dd.ht * (1 + ((R / 100) + (Tc / 100)));
                                                var dG = prix;


                                                db.Database.ExecuteSqlRaw("update detcbls set taxe1={0},taxe2={1},tva=0,vtaxe1={2},vtaxe2={3},vtva=0,ttc={4},totalttc={5},totalttcnet={6} where detcblid={7}", R, Tc, vtva, vtc, dG, ttcnet, hff, dd.detcblid);
                                            }
                                            db.Database.CommitTransaction();
                                        }

                                        catch (Exception ex)
                                        {
                                            db.Database.RollbackTransaction();
                                        }

                                    }

                                }
                                else
                                {
                                    if (mm.istaxe)
                                    {
                                        decimal R = 0;
                                        decimal T = 0;
                                        decimal Tc = 0;
                                        decimal vt = 0;
                                        decimal vtc = 0;
                                        decimal vtva = 0;
                                        decimal ttcnet = 0;
                                        decimal prix = 0;

                                        using (var db = new departmentContext())
                                        {
                                            try
                                            {
                                                var listes = db.detcbls.Where(x => x.cblid == Entity.cblid);
                                                db.Database.BeginTransaction();
                                                foreach (var dd in listes)
                                                {
                                                    var prod = db.produits.Where(x => x.produitid == dd.produitid).AsNoTracking().FirstOrDefault();
                                                    // Both taxe rates are zeroed, and VAT comes from the
                                                    // product's tvavente. Example: totalhtnet 100 and
                                                    // tvavente 19 give vtva 19 and totalttcnet 119, and
                                                    // ht 10 gives ttc 11.9.
                                                    R = 0;
                                                    T = 0;
                                                    Tc = 0;
                                                    decimal h = dd.totalhtnet;
                                                    vt = 0;
                                                 
                                                    decimal tva2 = prod.tvavente;
                                                    vtva = h * (tva2 / 100);
                                                    h= h*(1 + (tva2/100));
                                                    ttcnet = dd.totalht + vt + vtva;
                                                    prix = dd.ht  * (1 + (tva2 / 100));
                                                    var dG = prix;
                                                  

                                                    // vtc keeps its initial 0 in this branch, so vtaxe2
                                                    // is written as 0.
                                                    db.Database.ExecuteSqlRaw("update detcbls set taxe1={0},taxe2={1},tva={2},vtaxe1={3},vtaxe2={4},vtva={5},ttc={6},totalttc={7},totalttcnet={8} where detcblid={9}", R, Tc, tva2, vt, vtc, vtva, dG, ttcnet, h, dd.detcblid);
                                                }
                                                db.Database.CommitTransaction();
                                            }

                                            catch (Exception ex)
                                            {
                                                db.Database.RollbackTransaction();
                                            }
                                        }
                                    }

                                    else
                                    {
                                        {
                                            decimal R = 0;
                                            decimal Tc = 0;
                                            decimal vt = 0;
                                            decimal vtva = 0;
                                            decimal ttcnet = 0;
                                            decimal prix = 0;

                                            using (var db = new departmentContext())
                                            {
                                                try
                                                {
                                                    var listes = db.detcbls.Where(x => x.cblid == Entity.cblid);
                                                    db.Database.BeginTransaction();
                                                    foreach (var dd in listes)
                                                    {
                                                        var prod = db.produits.Where(x => x.produitid == dd.produitid).AsNoTracking().FirstOrDefault();
                                                        R = prod.dcvente;
                                                        Tc = prod.fodecvente;
                                                        vt = dd.totalhtnet * (R / 100);
                                                        decimal h = dd.totalhtnet;
                                                        decimal vtc = h * (Tc / 100);
                                                        // Example: net 100 with R 1 and Tc 2 gives vt 1, vtc
                                                        // 2 and h 103; with VAT 19, montanttva is 19.57 and h
                                                        // becomes 122.57.
                                                        h = h * (1 + Tc / 100 + R / 100);
                                                        var tva2 = prod.tvavente;
                                                        decimal montanttva = h * (tva2 / 100);
                                                        h = h * (1 + (tva2 / 100));
                                                        ttcnet = dd.totalht + vt + vtc + montanttva;
                                                        // Unit TTC applies VAT on top of both taxes: ht 10,
                                                        // R 1, Tc 2 and VAT 19 give 10 × 1.03 × 1.19 =
                                                        // 12.257.
                                                        prix = dd.ht  * (1 + (R / 100) + (Tc / 100)) * (1 + (tva2 / 100));
                                                        var dG = prix;
                                                       
                                                        db.Database.ExecuteSqlRaw("update detcbls set taxe1={0},taxe2={1},tva={2},vtaxe1={3},vtaxe2={4},vtva={5},ttc={6},totalttc={7},totalttcnet={8} where detcblid={9}", R, Tc, tva2, vt, vtc, montanttva, dG, ttcnet, h, dd.detcblid);
                                                    }
                                                    db.Database.CommitTransaction();
                                                }

                                                catch (Exception ex)
                                                {
                                                    db.Database.RollbackTransaction();
                                                }
                                            }

                                        }
                                    }
                                }
                            }


                        }


                    }

                }




                // Runs whether or not a recalculation happened; the snapshot it takes stops
                // OnEntityChanged from recalculating again for the same mode.
                this.myrefresh();


            }
            catch (Exception ex)
            {
                DXMessageBox.Show(ex.Message);
            }
        }
        /// <summary>
        /// Set in OnEntityChanged for saved documents and bound by the view.
        /// </summary>
        public bool Nochangeclient { get; set; }
        /// <summary>
        /// True while the document is new; the setter notifies even when the value is unchanged.
        /// </summary>
        bool _Mystate = true;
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
        /// Runs after the base handling whenever Entity is replaced, including the reloads done by
        /// myrefresh. For an entity with a key, it copies header fields into the My* properties,
        /// reprices the lines when the mode or client changed since the last snapshot, then records
        /// the new snapshot. Otherwise it only sets the new-document title. Errors are shown in a
        /// message box.
        /// </summary>
        protected override void OnEntityChanged()
        {

            try
            {
                base.OnEntityChanged();
                Mystate = IsNew();
                this.RaisePropertyChanged(vm => vm.Mystate);
                if (Entity != null && Repository.HasPrimaryKey(Entity))
                {

                    // Example: a saved BL with totalqte 5, not transferred, netapayer 80 and
                    // totalttc 100 gives true. With netapayer equal to totalttc, it gives false.
                    Nochangeclient = !IsNew() && Entity.totalqte> 0 && (Entity.transfere || Entity.netapayer != Entity.totalttc);
                    this.RaisePropertyChanged(vm => vm.Nochangeclient);

                    if (IsNew())
                    {
                        TileEdit = "Nouveau BL Client";
                    }
                    else
                    {
                        TileEdit = "BL Client N° " + Entity.cblnumero.ToString();
                    }
                    this.RaisePropertyChanged(vm => vm.TileEdit);
                    Showsite = mydbinit.showsitevente;
                    this.RaisePropertyChanged(vm => vm.Showsite);

                    // These setters write the same values back into Entity. Myclientid also
                    // reloads balances and, for a new document, may take the client's employee.
                    Myclientid = Entity.clientid;
                    this.RaisePropertyChanged(vm => vm.Myclientid);
                    Mymodeid = Entity.modepieceid;
                    this.RaisePropertyChanged(vm => vm.Mymodeid);
                    Myetatid = Entity.etatblid;
                    this.RaisePropertyChanged(vm => vm.Myetatid);
                    Mysiteid = Entity.siteid;
                    this.RaisePropertyChanged(vm => vm.Mysiteid);
                    // These comparisons must run before ancienmodeid and ancienclientid are
                    // overwritten below. Clearing Loadeddetail lets the following EditOrder(0)
                    // mark the detail tab again.
                    if (ancienmodeid > 0 && ancienmodeid != Mymodeid)
                    {
                        recalculdet();
                        Loadeddetail = false;

                    }
                    if( ancienclientid>0 &&  ancienclientid != Myclientid)
                    {
                        recalcultarif();
                        Loadeddetail = false;
                    }

                    EditOrder(0);
                    ancienmodeid = Mymodeid;
                    ancienclientid = Myclientid;

                    Mydescription = Entity.description;
                    this.RaisePropertyChanged(vm => vm.Mydescription);


                    // For a new document, the first default config with typeid 100 and
                    // paramboolvalue true becomes the condition. The condition's setter also
                    // copies its text into Mydescription.
                    if (IsNew())
                    {
                        var mydefa = mydbinit.mydefaultconfigs.Where(x => x.typeid == 100 && x.paramboolvalue == true).FirstOrDefault();
                        if (mydefa != null)
                        {
                            Myconditionid = mydefa.defaultconfigid;
                            this.RaisePropertyChanged(vm => vm.Myconditionid);

                        }

                    }
                    {
                        // This block runs for new and saved documents alike; a null employeeid
                        // clears Myemployeeid.
                        if (Entity.employeeid != null)
                        {
                            Myemployeeid = (int)Entity.employeeid;
                            this.RaisePropertyChanged(vm => vm.Myemployeeid);
                        }
                        else
                        {
                            Myemployeeid = null;
                            this.RaisePropertyChanged(vm => vm.Myemployeeid);
                        }

                    }
                }
                else
                {
                    // With a null Entity or one without a key, only the title is set.
                    TileEdit = "Nouveau BL Client";
                    this.RaisePropertyChanged(vm => vm.TileEdit);

                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }
        /// <summary>
        /// Makes bindings re-read the document by setting Entity to null and back, then raises
        /// change notification for all properties.
        /// </summary>
        private void ChildViewModel_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            var entity = Entity;
            Entity = null;
            Entity = entity;
            this.RaisePropertiesChanged();
        }

        /// <summary>
        /// Lookup lists are built by the base GetLookUpEntitiesViewModel over the unit of work's
        /// sets. The clients lookup is projected through client.GetclientInfo and sorted by nom,
        /// and the conditions lookup through defaultconfig.GetInfo.
        /// </summary>
        public IEntitiesViewModel<devise> Lookupdevises
        {
            get { return GetLookUpEntitiesViewModel<cblcardViewModel ,devise, int>(x => x.Lookupdevises, x => x.devises, null); }
        }
        devise selecteddevise;
        public Galvalia.Model.devise Selecteddevise
        {
            get { return selecteddevise; }
            set
            {
                if (selecteddevise == value)
                    return;
                selecteddevise = value;

                this.RaisePropertyChanged(x => x.Selecteddevise);
            }
        }
      
       
        /// <summary>
        /// Validates and fills the header before the base save. A new document is refused when the
        /// selected client's balance or due amount has reached a positive limit, and a saved one is
        /// refused once transferred. Returning false stops the save; any exception is shown and
        /// also returns false.
        /// </summary>
        protected override bool SaveCore()
        {
            try
            {
                if (IsNew())
                {                 
                    if (Selectedclient != null)
                    {
                        // Realigns Selectedclient with Myclientid from the loaded client list. If
                        // the id is not in that list, Selectedclient becomes null, and the limit
                        // check below throws into the catch.
                        if(Selectedclient.clientid != Myclientid)
                        {
                            Selectedclient =    LookUpclients.Entities.Where(x => x.clientid == Myclientid).FirstOrDefault();
                        }
                        // A limit of 0 or less disables the check. Example: plafonsolde 1000 with
                        // solde 1000 refuses the save, while solde 999.5 passes. Amounts are shown
                        // with three decimals.
                        if (Selectedclient.plafonsolde > 0)
                        {
                            if (Selectedclient.solde >= Selectedclient.plafonsolde)
                            {
                                DXMessageBox.Show( string.Format("Operation Réfusé, Plafon Solde = {0}", Selectedclient.plafonsolde.ToString("### ##0.000")));
                                return false;
                            }
                        }
                        if (Selectedclient.plafonecheance > 0)
                        {
                            if (Selectedclient.echeance >= Selectedclient.plafonecheance)
                            {
                                DXMessageBox.Show(string.Format( "Operation Réfusé, Plafon Echéance = {0}", Selectedclient.plafonecheance.ToString("### ##0.000")));
                                return false;
                            }
                        }
                    }
                }
                else
                {
                    if (Entity.transfere == true)
                    {
                        DXMessageBox.Show("Operation Réfusé, BL Facturé");                        
                        return false;
                    }
                }


                // Selections overwrite the header fields; unset selections leave them as they are.
                if (Selectedclient != null)
                {
                    Entity.clientid = Selectedclient.clientid;
                }
                if (Selectedetat != null)
                {
                    Entity.etatblid = Selectedetat.etatblid;
                }
                if (Selectedmode != null)
                {
                    Entity.modepieceid = Selectedmode.modepieceid;
                }
                // The client's currency is used only when no currency is selected and the client
                // has one.
                if(Selecteddevise == null)
                {
                    if(Selectedclient!= null)
                    {
                        if (Selectedclient.deviseid != null)
                        {
                            Entity.deviseid = Selectedclient.deviseid;
                        }
                    }
                   
                }


                // A new document gets a site (the current site when Mysiteid is not positive), the
                // current user, and a number from cbl.Getnumber over the stored cbls for the
                // document's year. Numbering happens just before the base save.
                if (IsNew())
                {
                    if(Mysiteid <= 0)
                    {
                        Entity.siteid = mydbinit.mysite.siteid;
                    }
                    Entity.userid = mydbinit.userid;
                    Entity.cblnumero = cbl.Getnumber(mycontext.cbls.AsNoTracking(), Entity.cbldate.Year, 0);
                }

                return base.SaveCore();

            }
            catch (Exception ex)
            {
                DXMessageBox.Show(ex.Message);
                return false;
            }
        }
        /// <summary>
        /// Replaces Listedets with this document's lines, read untracked and projected by
        /// detcbl.GetProduitInfo; a null Entity leaves the list unchanged.
        /// </summary>
        void remplir_det()
        {
            try
            {
                if (Entity == null)
                {
                    return;
                }
               
                Listedets = detcbl.GetProduitInfo(mycontext.detcbls.AsNoTracking().Where(x => x.cblid == Entity.cblid)).ToList();
                this.RaisePropertyChanged(x => x.Listedets);





            }
            catch (Exception )
            {
            }
        }
        /// <summary>
        /// Only notifies; the LookUpfamilles getter loads the families on first read.
        /// </summary>
        void remplir_fam()
        {
            try
            {
                this.RaisePropertyChanged(x => x.LookUpfamilles);
            }
            catch (Exception )
            {
            }

        }
        /// <summary>
        /// Loads the subfamilies of famid untracked and empties the product list, so products
        /// appear only once a subfamily is chosen. Listeproduits starts as an empty list, so the
        /// emptying runs unless it has been set to null.
        /// </summary>
        void remplir_sfam(int famid)
        {
            try
            {
                _LookUpsousfamilles = new ObservableCollection<sousfamille>(mycontext.sousfamilles.AsNoTracking().Where(x => x.familleid == famid).ToList());
                this.RaisePropertyChanged(x => x.LookUpsousfamilles);
                if (Listeproduits != null)
                {
                    Listeproduits = new List<produit>();
                    this.RaisePropertyChanged(x => x.Listeproduits);
                }



            }
            catch (Exception )
            {
            }
        }
        /// <summary>
        /// An sfamid of 0 means every product that is not hidden and is sold; otherwise only that
        /// subfamily's products. The field is written directly, followed by one notification.
        /// </summary>
        void remplir_prod( int sfamid)
        {
            try
            {
                
                if(sfamid == 0)
                {
                    _Listeproduits = produit.GetProduitInfo(mycontext .produits.AsNoTracking().Where(x=>x.ismasque == false && x.isvente == true)).ToList();
                }
                else
                {
                    _Listeproduits = produit.GetProduitInfo(mycontext.produits.AsNoTracking().Where(x => x.sousfamilleid == sfamid && x.ismasque == false && x.isvente == true)).ToList();
                }
             
                this.RaisePropertyChanged(x => x.Listeproduits);
            }
            catch (Exception )
            {
            }
        }
       
        /// <summary>
        /// Product list bound to the picker; it starts empty.
        /// </summary>
        List<produit> _Listeproduits = new List<produit>();
        public List<produit> Listeproduits
        {
            get
            {
                try
                {
                    return _Listeproduits;
                }
                catch (Exception )
                {
                }
                return null;
            }
            set
            {
                if (_Listeproduits == value)
                {
                    return;
                }
                _Listeproduits = value;
                this.RaisePropertyChanged(x =>x.Listeproduits);
            }
        }
        /// <summary>
        /// Detail lines of the document, shown in the grid and passed to MyPrixEditor2.
        /// </summary>
        List<detcbl> _Listedets = new List<detcbl>();
        public List<detcbl> Listedets
        {
            get
            {
                try
                {
                    return _Listedets;
                }
                catch (Exception )
                {
                }
                return null;
            }
            set
            {
                if (_Listedets == value)
                {
                    return;
                }
                _Listedets = value;
                this.RaisePropertyChanged(x => x.Listedets);
            }
        }
        
       
        /// <summary>
        /// Opens the gate for EditOrder. Loadedcommande ends up true even when the saved-document
        /// branch throws. Until this command runs, every EditOrder call returns at once, including
        /// the calls from OnEntityChanged.
        /// </summary>
        [Command]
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
            catch (Exception )
            {
            }
            Loadedcommande = true;
        }
      
        /// <summary>
        /// Per-tab flags, so each side frame is navigated only once; myrefreshTab and
        /// OnEntityChanged clear Loadeddetail.
        /// </summary>
        public bool Loadeddetail { get; set; }
        public bool Loadedcommande { get; set; }
        bool Loadedreglement { get; set; }
        bool Loadednote { get; set; }
        public bool Loadedpiece { get; set; }
        public bool Loadedcc { get; set; }


        /// <summary>
        /// Stores the Frame passed by the view and runs EditOrder(0) again, since that mode needs
        /// myfram before it marks the detail tab as loaded.
        /// </summary>
        [Command]
        public void LoadFram(object obj)
        {
            try
            {
                if (obj != null)
                {
                    myfram = obj as System.Windows.Controls.Frame;
                    EditOrder(0);
                }
            }
            catch (Exception ex)
            {
                DXMessageBox.Show(ex.Message);
            }
        }
        Frame myfram;
        /// <summary>
        /// Tab dispatcher; the parameter is a boxed int tab number. Modes 2, 4, 5 and 6 navigate
        /// their frame service once and then set their flag, mode 7 navigates on every call, and
        /// mode 0 only sets Loadeddetail. Nothing runs for a new document or before ViewLoaded, and
        /// unknown modes or casting errors do nothing.
        /// </summary>
        [Command]
        public virtual void EditOrder(object parameter)
        {
            try
            {
                if (!Loadedcommande)
                {
                    return;
                }
                if (parameter != null)
                {
                    // Example: EditOrder(4) on a saved document navigates to reglementcbldetView
                    // with the cblid, and a second call does nothing because Loadedreglement is
                    // already set.
                    int mode = (int)parameter;
                    if (mode == 0)
                    {
                        if (!Loadeddetail)
                        {
                            if (this == null || myfram == null || Entity == null || IsNew())
                            {
                                return;
                            }
                            Loadeddetail = true;

                        }

                    }

                    if (mode == 2)
                    {

                        if (!Loadedcc)
                        {
                            if (this == null || Entity == null || IsNew())
                            {
                                return;
                            }                           
                            
                            var frame = this.GetService<INavigationService>("dxFrameNavigationServicedetail0");
                            frame.Navigate("cblcommandeView", Entity.cblid, this);
                            Loadedcc = true;


                        }

                    }
                    if (mode == 4)
                    {

                        if (!Loadedreglement)
                        {
                            if (this == null || Entity == null || IsNew())
                            {
                                return;
                            }
                            var frame = this.GetService<INavigationService>("dxFrameNavigationServicedetail4");
                            frame.Navigate("reglementcbldetView", Entity.cblid, this);
                            Loadedreglement = true;

                        }

                    }


                    if (mode == 6)
                    {

                        if (!Loadednote)
                        {
                            if (this == null || Entity == null || IsNew())
                            {
                                return;
                            }
                            var frame = this.GetService<INavigationService>("dxFrameNavigationnote");
                            // The notes and attachments frames receive the document id, its client
                            // and typeid 2, the same typeid that RefreshProduct sends.
                            Dictionary<string, object> dd = new Dictionary<string, object>();
                            dd.Add("typeid", 2);
                            dd.Add("documentid", Entity.cblid);
                            dd.Add("clientid", Entity.clientid);
                            frame.Navigate("noteView", dd, this);
                            Loadednote = true;


                        }

                    }
                    if (mode == 7)
                    {

                        if (this == null || Entity == null || IsNew())
                        {
                            return;
                        }
                        var frame = this.GetService<INavigationService>("dxFrameNavigationtransfert");
                        Dictionary<string, object> dd = new Dictionary<string, object>();
                        dd.Add("typeid", 2);
                        dd.Add("documentid", Entity.cblid);
                         
                        frame.Navigate("detailtransfert", dd, this);

                    }

                    if (mode == 5)
                    {

                        if (!Loadedpiece)
                        {
                            if (this == null || Entity == null || IsNew())
                            {
                                return;
                            }
                            var frame = this.GetService<INavigationService>("dxFrameNavigationpiece");
                            Dictionary<string, object> dd = new Dictionary<string, object>();
                            dd.Add("typeid", 2);
                            dd.Add("documentid", Entity.cblid);
                            dd.Add("clientid", Entity.clientid);
                            frame.Navigate("piecejointeView", dd, this);
                            Loadedpiece = true;


                        }

                    }

                }

            }
            catch (Exception )
            {


            }

        }
        /// <summary>
        /// Reloads the header after the transfer window closes, so the card shows what that window
        /// changed.
        /// </summary>
        private void Rr_Closed(object sender, EventArgs e)
        {
            try
            {
                myrefresh();
            }
            catch (Exception )
            {


            }

        }
        /// <summary>
        /// Opens the transfer-to-invoice window for a saved, untransferred document.
        /// masterfactViewModel receives the document id, typeid 2, the mode and a title with the BL
        /// number, then becomes the window's DataContext. The dialog is modal, and Rr_Closed
        /// reloads afterwards.
        /// </summary>
        void createfacture()
        {
            try
            {

                if (IsNew() || Entity.transfere == true)
                {
                    return;
                }

                var dd3 = new mastertransfert();
                var new2 = new masterfactViewModel(dd3);
                var newdic = new Dictionary<string, object>();
                newdic.Add("typeid", 2);
                newdic.Add("documentid", Entity.cblid);
                newdic.Add("modeid", Entity.modepieceid);
                newdic.Add("Mytitle", "Transfert BL de Vente N° : "+ Entity.cblnumero.ToString()+" ---> Facture"); ;
                new2.getparams(newdic);
                dd3.DataContext = new2;
                dd3.Closed += Rr_Closed;
                dd3.ShowDialog();


            }
            catch (Exception ex)
            {

                DXMessageBox.Show(ex.Message, "Erreur: " + ex.HResult.ToString(), MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// Command entry for createfacture, which repeats the same guard.
        /// </summary>
        [Command]
        public virtual void Transfert(object parameter)
        {
            try
            {
                if( IsNew() || Entity.transfere == true)
                {
                    return;
                }

                createfacture();






            }
            catch (Exception ex)
            {
                DXMessageBox.Show(ex.Message);
            }

        }

        /// <summary>
        /// Defaults to the current site; as a field initializer, it is set before the base
        /// constructor runs.
        /// </summary>
        int _Mysiteid = mydbinit.mysite.siteid;
        public int Mysiteid
        {
            get { return _Mysiteid; }
            set
            {
                if (_Mysiteid == value)
                {
                    return;
                }
                _Mysiteid = value;
                this.RaisePropertyChanged(x => x.Mysiteid);

                // Only positive ids are copied into the entity; 0 or less leaves siteid for
                // SaveCore to fill.
                if (_Mysiteid > 0)
                {
                    Entity.siteid = Mysiteid;
                }

            }

        }
        site selectedsite;
        public site Selectedsite
        {
            get { return selectedsite; }
            set
            {
                if (selectedsite == value)
                    return;
                selectedsite = value;

                this.RaisePropertyChanged(x => x.Selectedsite);
            }
        }
        /// <summary>
        /// Loads all sites from mycontext once an Entity exists. Before that it returns null and
        /// checks again on later reads.
        /// </summary>
        List<site> _Lookupsite;
        public List<site> Lookupsite
        {
            get
            {
                if (Entity != null)
                {
                    if (_Lookupsite == null)
                    {
                        _Lookupsite = mycontext.sites.ToList();

                    }
                }

                return _Lookupsite;
            }
            set
            {
                if (_Lookupsite == value)
                {
                    return;
                }
                _Lookupsite = value;
                this.RaisePropertyChanged(x => x.Lookupsite);
            }
        }

        int myetatid;
        /// <summary>
        /// State id bound by the view; the setter writes it into Entity.etatblid, so Entity must
        /// already exist.
        /// </summary>
        public int Myetatid
        {
            get
            {
                return myetatid;
            }
            set
            {
                if (myetatid == value)
                    return;
                myetatid = value;
                this.RaisePropertyChanged(x => x.Myetatid);
                Entity.etatblid = Myetatid;

            }

        }

        string mydescription;
        /// <summary>
        /// Notifies and writes into Entity.description on every set, even for the same text.
        /// </summary>
        public string Mydescription
        {
            get
            {
                return mydescription;
            }
            set
            {
                if (mydescription != value)
                {
                    mydescription = value;
                  
                }
                this.RaisePropertyChanged(x => x.Mydescription);
                Entity.description = Mydescription;

            }

        }

        int myconditionid;
        /// <summary>
        /// Choosing a condition replaces the description with its text. The loaded lookup entities
        /// are used when available; otherwise defaultconfigs are queried with typeid 100. No match
        /// throws on paramstringvalue, and the catch leaves the description unchanged.
        /// </summary>
        public int Myconditionid
        {
            get
            {
                return myconditionid;
            }
            set
            {
                if (myconditionid == value)
                    return;
                myconditionid = value;
                this.RaisePropertyChanged(x => x.Myconditionid);
                try
                {
                    if(Myconditionid > 0)
                    {
                        if(Lookupcondition !=null && Lookupcondition.Entities.Count > 0)
                        {
                            Mydescription = Lookupcondition.Entities.Where(x => x.defaultconfigid == Myconditionid).FirstOrDefault().paramstringvalue ;
                        }
                        else
                        {
                            Mydescription = mycontext.defaultconfigs.Where(x=>x.defaultconfigid == Myconditionid && x.typeid ==100).FirstOrDefault().paramstringvalue;
                        }
                       
                        this.RaisePropertyChanged(x => x.Mydescription);
                    }
                }

                catch (Exception )
                {
                }

            }

        }         

        int mymodeid;
        /// <summary>
        /// Writes Entity.modepieceid. The lines' taxes follow a mode change only when
        /// OnEntityChanged later finds Mymodeid different from ancienmodeid.
        /// </summary>
        public int Mymodeid
        {
            get
            {
                return mymodeid;
            }
            set
            {
                if (mymodeid == value)
                    return;
                mymodeid = value;
                this.RaisePropertyChanged(x => x.Mymodeid);
                Entity.modepieceid = Mymodeid;

            }

        }

        /// <summary>
        /// Starts at 0, not null, so the Myclientid setter copies the client's employee only after
        /// this value has been cleared.
        /// </summary>
        int? myemployeeid = 0;
        public int? Myemployeeid
        {
            get
            {
                return myemployeeid;
            }
            set
            {
                if (myemployeeid == value)
                    return;
                myemployeeid = value;
                this.RaisePropertyChanged(x => x.Myemployeeid);
                Entity.employeeid = Myemployeeid;

            }

        }
        long myclientid;
        /// <summary>
        /// Writes Entity.clientid and loads the client's balances untracked. For a new document
        /// with no employee yet, it also takes the client's employee. Lookup errors are swallowed.
        /// </summary>
        public long Myclientid
        {
            get
            {
                return myclientid;
            }
            set
            {
                if (myclientid == value)
                    return;
                myclientid = value;
                this.RaisePropertyChanged(x => x.Myclientid);
                Entity.clientid = Myclientid;
                try
                {
                    if(Myclientid > 0)
                    {
                        var dd = mycontext.clients.AsNoTracking().Where(x => x.clientid == Myclientid).FirstOrDefault();
                        if (dd != null)
                        {
                            MySolde = dd.solde;
                            this.RaisePropertyChanged(x => x.MySolde);
                            MyEcheance = dd.echeance;
                            this.RaisePropertyChanged(x => x.MyEcheance);

                            if (IsNew())
                            {
                                if (!Myemployeeid.HasValue)
                                {
                                    if (dd.employeeid.HasValue)
                                    {
                                        Myemployeeid = dd.employeeid;
                                        this.RaisePropertyChanged(x => x.Myemployeeid);
                                    }

                                }

                            }
                        }

                       

                    }
                }

                catch (Exception )
                {
                }

            }

        }
        object selectedclient2;
        /// <summary>
        /// Receives the row from the asynchronous client lookup as a thread-safe proxy and unwraps
        /// its OriginalRow into Selectedclient. A non-null value of any other type fails the cast,
        /// and with no catch here, the exception reaches the binding.
        /// </summary>
        public object Selectedclient2
        {
            get
            {
                
                return selectedclient2;
            }
            set
            {
                if (selectedclient2!= value)
                {
                    selectedclient2 = value;
                              
                }
                this.RaisePropertyChanged(x => x.Selectedclient2);





                if (value != null)
                {
                    var dp = (DevExpress.Data.Async.Helpers.ReadonlyThreadSafeProxyForObjectFromAnotherThread)value;
                    if (dp.OriginalRow != null)
                    {


                        this.Selectedclient = (Galvalia.Model.client)dp.OriginalRow;



                    }

                    else
                    {
                        this.Selectedclient = null;

                    }



                }
                else
                {
                    if (this.Selectedclient != value)
                    {
                        this.Selectedclient = null;
                    }
                }



            }
        }
        client selectedclient;
      
        /// <summary>
        /// Copies the client's employee, possibly null, into Myemployeeid. For a new document, it
        /// also takes the client's default mode when the client has one.
        /// </summary>
        public Galvalia.Model.client Selectedclient
        {
            get { return selectedclient; }
            set
            {
                if (selectedclient == value)
                    return;
                selectedclient = value;
             
                this.RaisePropertyChanged(x => x.Selectedclient);
                if(Selectedclient != null)
                {
                   
                        Myemployeeid = Selectedclient.employeeid = Selectedclient.employeeid;
                        this.RaisePropertyChanged(x => x.Myemployeeid);
                  

                    
                }
                if (IsNew())
                {
                    if(Selectedclient != null)
                    {
                        if(Selectedclient.modepieceid != null)
                        {
                            Mymodeid = (int)Selectedclient.modepieceid;
                            this.RaisePropertyChanged(x => x.Mymodeid);
                        }
                    }

                }


            }
        }

        famille _Selectedfamille;
        /// <summary>
        /// Keeps a single highlighted family: the new one gets Isselected, and every other selected
        /// family in LookUpfamilles is cleared. A null selection only notifies.
        /// </summary>
        public famille Selectedfamille
        {
            get { return _Selectedfamille; }
            set
            {

                if (_Selectedfamille == value)
                    return;
                _Selectedfamille = value;
                this.RaisePropertyChanged(x => x.Selectedfamille);
                if (value == null)
                {
                    return;
                }
                Selectedfamille.Isselected = true;
                var autresfamilles = LookUpfamilles.Where(x => x.Isselected == true && x.familleid != Selectedfamille.familleid).ToList();

                foreach (var dd in autresfamilles)
                {
                    dd.Isselected = false;
                }

            }
        }
        sousfamille _Selectedsousfamille;
        /// <summary>
        /// Same single-highlight rule for subfamilies, applied over LookUpsousfamilles.
        /// </summary>
        public sousfamille Selectedsousfamille
        {
            get { return _Selectedsousfamille; }
            set
            {

                if (_Selectedsousfamille == value)
                    return;
                _Selectedsousfamille = value;
                this.RaisePropertyChanged(x => x.Selectedsousfamille);
                if (value == null)
                {
                    return;
                }
                Selectedsousfamille.Isselected = true;
                var ff = LookUpsousfamilles.Where(x => x.Isselected == true && x.sousfamilleid != Selectedsousfamille.sousfamilleid).ToList();

                foreach (var dd in ff)
                {
                    dd.Isselected = false;
                }

            }
        }
        /// <summary>
        /// The mode, condition, state and employee selections only store and notify. SaveCore reads
        /// Selectedmode and Selectedetat, and RefreshProduct reads Selectedmode.
        /// </summary>
        Galvalia.Model.modepiece selectedmode;
        public Galvalia.Model.modepiece Selectedmode
        {
            get { return selectedmode; }
            set
            {
                if (selectedmode == value)
                    return;
                selectedmode = value;

                this.RaisePropertyChanged(x => x.Selectedmode);
            }
        }
        defaultconfig selectedcondition;
        public defaultconfig Selectedcondition
        {
            get { return selectedcondition; }
            set
            {
                if (selectedcondition == value)
                    return;
                selectedcondition = value;

                this.RaisePropertyChanged(x => x.Selectedcondition);
            }
        }
        etatbl selectedetat;
        public etatbl Selectedetat
        {
            get { return selectedetat; }
            set
            {
                if (selectedetat == value)
                    return;
                selectedetat = value;

                this.RaisePropertyChanged(x => x.Selectedetat);
            }
        }

        employee selectedemployee;
        public employee Selectedemployee
        {
            get { return selectedemployee; }
            set
            {
                if (selectedemployee == value)
                    return;
                selectedemployee = value;

                this.RaisePropertyChanged(x => x.Selectedemployee);
            }
        }


        public IEntitiesViewModel<employee> Lookupemployees
        {
            get { return GetLookUpEntitiesViewModel<cblcardViewModel , employee, int>(x => x.Lookupemployees, x => x.employees, null); }
        }

        public IEntitiesViewModel<defaultconfig> Lookupcondition
        {
            get { return GetLookUpEntitiesViewModel<cblcardViewModel, defaultconfig, int>(x => x.Lookupcondition, x => x.defaultconfigs, query => defaultconfig.GetInfo(query)); }
        }

        public IEntitiesViewModel<modepiece> Lookupmode
        {
            get { return GetLookUpEntitiesViewModel<cblcardViewModel, modepiece, int>(x => x.Lookupmode, x => x.modepieces, null); }
        }
       
        public IEntitiesViewModel<etatbl> Lookupetat
        {
            get { return GetLookUpEntitiesViewModel<cblcardViewModel, etatbl, int>(x => x.Lookupetat, x => x.etatbls, null); }
        }

        public IEntitiesViewModel<client> LookUpclients
        {
            get { return GetLookUpEntitiesViewModel<cblcardViewModel, client, long>(x => x.LookUpclients, x => x.clients, x => client.GetclientInfo(x, false).OrderBy(v => v.nom)); }
        }
      
        /// <summary>
        /// After the payment window closes, prints the BL when mydbinit.isprintblafterreglement is
        /// set, then reloads. Errors are rethrown to the caller of the Closed handler.
        /// </summary>
        void closereglement()
        {
            try
            {
                if (mydbinit.isprintblafterreglement)
                {
                    MyPrint("etat_bl");
                }
                myrefresh();
            }
            catch (Exception )
            {

                throw;
            }
        }

        /// <summary>
        /// Opens related screens from one argument. A KeyValuePair&lt;string, long&gt; closes this
        /// card and opens a new BL for the client id in its Value. Strings pick a payment window, a
        /// new product, client or BL tab, or the next or previous BL. Tabs for new records are
        /// named with today's long date string.
        /// </summary>
        public void CreateDocument(object arg)
        {
            try
            {
                var type = arg;
                var viewName = "produitViewNew";
                var info = new ViewModelInitInfo { UnitOfWorkPolicy = UnitOfWorkPolicy.UseViewModelUow, UnitOfWorkFactory = null, IsSharedTreeRoot = false };

                if (arg is KeyValuePair<string, long>)
                {
                    var clientid = (KeyValuePair<string, long>)arg;
                    
                    MyClose();
                    info = new ViewModelInitInfo { UnitOfWorkPolicy = UnitOfWorkPolicy.UseViewModelUow, UnitOfWorkFactory = null, IsSharedTreeRoot = false };
                    var viewName2 = "cblViewNew";
                    viewName = viewName2 + DateTime.Now.ToLongDateString();
                    var ss2 = cblViewModel.Create(null, info, viewName, clientid.Value);
                    ss2.ParentViewModel = this;
                    DevAVDbViewModel.DefaultMenu.Adddetail(new TabItem(new cblView() { DataContext = ss2 }, "Nouveau BL Vente", viewName));


                    return;
                }

                switch (type as string)
                {

                    case "creglement":
                        // The payment window receives the entity; closing it runs closereglement
                        // for the optional print and the reload.
                        var mm = new reglementbl(Entity);
                        mm.Closed += (sender, e) =>
                        {
                            closereglement();
                        };
                        mm.ShowDialog();

                        break;
                    case "produit":


                        info = new ViewModelInitInfo { UnitOfWorkPolicy = UnitOfWorkPolicy.UseViewModelUow, UnitOfWorkFactory = null, IsSharedTreeRoot = false };
                        var viewName3 = "produitViewNew";
                        viewName = viewName3 + DateTime.Now.ToLongDateString();
                        var form = ProduitViewModel.Create(null, info, viewName, null, 1 ,false);
                        form.ParentViewModel = this;
                        DevAVDbViewModel.DefaultMenu.Adddetail(new TabItem(new Galvalia.Views.produitView(0) { DataContext = form }, "Nouveau Produit", viewName));



                        break;
                    case "client":


                        info = new ViewModelInitInfo { UnitOfWorkPolicy = UnitOfWorkPolicy.UseViewModelUow, UnitOfWorkFactory = null, IsSharedTreeRoot = false };
                        var viewName4 = "clientViewNew";
                        viewName = viewName4 + DateTime.Now.ToLongDateString();
                        var ss = clientViewModel.Create(null, info, viewName);
                        ss.ParentViewModel = this;
                        DevAVDbViewModel.DefaultMenu.Adddetail(new TabItem(new Galvalia.Views.clientView(0) { DataContext = ss }, "Nouveau Client", viewName));



                        break;

                    case "cbl":
                        MyClose();
                        info = new ViewModelInitInfo { UnitOfWorkPolicy = UnitOfWorkPolicy.UseViewModelUow, UnitOfWorkFactory = null, IsSharedTreeRoot = false };
                        var viewName5 = "cblViewNew";
                        viewName = viewName5 + DateTime.Now.ToLongDateString();
                        // The new BL is preset with the current user's client id, or 0 when the
                        // user has none.
                        var ss2 = cblViewModel.Create(null, info, viewName, mydbinit.CurrentUser.clientid ?? 0);
                        ss2.ParentViewModel = this;
                        DevAVDbViewModel.DefaultMenu.Adddetail(new TabItem(new cblView() { DataContext = ss2 }, "Nouveau BL Vente", viewName));


                        break;



                    case "next":

                        if (IsNew())
                        {
                            return;
                        }
                        // Finds the neighbour by number within the same year and site. Example: BL
                        // 41 looks for BL 42. When there is no neighbour, nothing happens and this
                        // card stays open, because the card is closed only after the neighbour is
                        // found.
                        var nextfact = mycontext.cbls.AsNoTracking().Where(x => x.cbldate.Date.Year == Entity.cbldate.Date.Year && x.siteid == Entity.siteid && x.cblnumero == Entity.cblnumero + 1).FirstOrDefault();
                        if (nextfact == null)
                        {
                            return;
                        }
                        viewName = string.Format("cbl {0}", nextfact.cblid);
                        MyClose();
                        // The neighbour opens with its cblid as the primary key and keeps this
                        // card's parent view model.
                        info = new ViewModelInitInfo { UnitOfWorkPolicy = UnitOfWorkPolicy.UseViewModelUow, UnitOfWorkFactory = null, PrimaryKey = nextfact.cblid, IsSharedTreeRoot = false };
                        var created = cblcardViewModel.Create(null, info, viewName);
                        created.ParentViewModel = ParentViewModel;
                        DevAVDbViewModel.DefaultMenu.Showdetail(new TabItem(new cblView() { DataContext = created }, string.Format("BL CLient {0}", nextfact.cblnumero), viewName));

                        break;



                    case "previous":
                        if (IsNew())
                        {
                            return;
                        }
                        var previousfact = mycontext.cbls.AsNoTracking().Where(x => x.cbldate.Year == Entity.cbldate.Year && x.siteid == Entity.siteid && x.cblnumero == Entity.cblnumero - 1).FirstOrDefault();
                        if (previousfact == null)
                        {
                            return;
                        }
                        viewName = string.Format("cbl {0}", previousfact.cblid);
                        MyClose();
                        info = new ViewModelInitInfo { UnitOfWorkPolicy = UnitOfWorkPolicy.UseViewModelUow, UnitOfWorkFactory = null, PrimaryKey = previousfact.cblid, IsSharedTreeRoot = false };
                        var created2 = cblcardViewModel.Create(null, info, viewName);
                        created2.ParentViewModel = ParentViewModel;
                        DevAVDbViewModel.DefaultMenu.Showdetail(new TabItem(new Galvalia.Views.cblView() { DataContext = created2 }, string.Format("BL CLient {0}", previousfact.cblnumero), viewName));

                        break;
                }

            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }


        /// <summary>
        /// Prints the entity through mycalcul according to the report name. Unknown names do
        /// nothing, and a null argument throws into the catch. etat_blsansprix differs from etat_bl
        /// only in its first flag.
        /// </summary>
        [Command]
        public void MyPrint(object obj)
        {
            try
            {

                if (Entity != null)
                {
                    switch (obj.ToString())
                    {



                        case "etat_bl":

                            mycalcul.PrintMycbl(Entity,false,false,false,false);

                            break;

                        case "etat_ticket":

                            mycalcul.PrintMycblticket(Entity, false);

                            break;

                        case "etat_blsansprix":

                            mycalcul.PrintMycbl(Entity, true, false, false, false );

                            break;

                    }
                }


            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }


    }



}
