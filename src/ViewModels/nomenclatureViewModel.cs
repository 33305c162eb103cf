/*
 * Edits one nomenclature record (a formula) through the department unit of work, built on the
 * DevExpress single-object view model. Each change of Entity runs OnEntityChanged, which copies
 * entity fields into the My* properties, opens the detail frame through EditOrder(0) and
 * recomputes the cost totals in displaycout. Saving checks the label and quantity, copies the
 * chosen product and nomenclature, and calls the base save. After a successful save of an existing
 * record, every detail quantity is rescaled from its percentage in a separate context. EditOrder
 * navigates only after ViewLoaded sets Loadedcommande, and the Loadeddetail flag keeps the detail
 * frame from being loaded twice until something resets it.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using Microsoft.EntityFrameworkCore;
using Galvalia.Model;
using Galvalia.departmentContextDataModel;
using DevExpress.Mvvm;
using DevExpress.Mvvm.DataAnnotations;
using DevExpress.Mvvm.DataModel;
using DevExpress.Mvvm.ViewModel;
using DevExpress.Mvvm.POCO;
using System.ComponentModel;
using Galvalia.Common;
using System.Linq;
using System.Collections.ObjectModel;
using EntityState = Microsoft.EntityFrameworkCore.EntityState;

namespace Galvalia.ViewModels
{
    /// <summary>
    /// Keyed by nomenclatureid (int) over the nomenclatures set. Other tabs create and open it
    /// through the static Create so that DevExpress POCO services are available.
    /// </summary>
    public class nomenclatureViewModel : SingleObjectViewModel<nomenclature, int, IdepartmentContextUnitOfWork>
    {
        /// <summary>
        /// Backing field that the LookUpnomenclaturedets getter rebuilds on every read. A value
        /// stored through the setter lasts only until the next get.
        /// </summary>
        ObservableCollection<nomenclaturedet> _LookUpnomenclaturedets = null;
        /// <summary>
        /// Normally kept as the inverse of _Mystate by the Mystate setter.
        /// </summary>
        bool _MyRead = false;
        public WindowState WindowState { get; set; }
        [CommandAttribute]
        public void Print()
        {

        }
        /// <summary>
        /// ViewModelSource.Create builds the runtime POCO subclass, which supplies GetService, the
        /// commands for the [Command] methods and change notification. The arguments pass unchanged
        /// to the protected constructor.
        /// </summary>
        public static nomenclatureViewModel Create(IUnitOfWorkFactory<IdepartmentContextUnitOfWork> unitOfWorkFactory = null, ViewModelInitInfo parametre = null, string docid = null)
        {
            return ViewModelSource.Create(() => new nomenclatureViewModel(unitOfWorkFactory, parametre, docid));
        }
        bool _Mystate = true;
        /// <summary>
        /// Product-type filter passed to GetProduitInfo4 by LookUpproduits and produitsdutype. The
        /// Mytypeprodid setter sets it to 3 when the type id is 0 and to 5 when the type id is
        /// above 0.
        /// </summary>
        int typeproduitid = 3;
        /// <summary>
        /// When no factory is given, the shared factory from UnitOfWorkSource is used. The base
        /// class gets the nomenclatures set and the key selector it uses to load and save Entity.
        /// </summary>
        protected nomenclatureViewModel(IUnitOfWorkFactory<IdepartmentContextUnitOfWork> unitOfWorkFactory = null,
              ViewModelInitInfo parametre = null, string docid = null)
            : base(unitOfWorkFactory ?? UnitOfWorkSource.GetUnitOfWorkFactory(), x => x.nomenclatures, x => x.nomenclatureid)
        {
            OnParameterChanged(parametre);

            Docid = docid;
            // The only two choices for Mytypeprodid are id 0 labelled PF and id 1 labelled SF.
            // Mytypeprodid maps them to typeproduitid 3 and 5.
            LStypeprods = new List<typeprod> { new typeprod() { typeprodid = 0, libelle = "PF" }, new typeprod() { typeprodid = 1, libelle = "SF" } };
            // Copied once at construction, so later changes to mydbinit.ShowQteunitaire do not
            // reach this instance.
            ShowQteunitaire = mydbinit.ShowQteunitaire;
            this.RaisePropertyChanged(x => x.ShowQteunitaire);
        }

        /// <summary>
        /// Each read runs a fresh no-tracking query for the details of the current Entity, ordered
        /// by descending pourcentage, and passes it through GetfichesuivedetInfo2 with 0. If the
        /// query throws, for example while Entity is null, the collection from the previous read is
        /// returned, or null on the first read.
        /// </summary>
        public ObservableCollection<nomenclaturedet> LookUpnomenclaturedets
        {
            get
            {
                try
                {
                    _LookUpnomenclaturedets = new ObservableCollection<nomenclaturedet>(nomenclaturedet.GetfichesuivedetInfo2(
                 mycontext.nomenclaturedets.AsNoTracking().Where(x => x.nomenclatureid == Entity.nomenclatureid).OrderByDescending(x=>x.pourcentage),0));
                }
                catch (Exception)
                {
                }
              
                return _LookUpnomenclaturedets;
            }
            set
            {
                _LookUpnomenclaturedets = value;
                this.RaisePropertyChanged(x => x.LookUpnomenclaturedets);
            }
        }
        public bool ShowQteunitaire { get; set; }
        protected override string GetTitle()
        {
            return "Formule";
        }

        public bool MyRead
        {
            get { return _MyRead; }
            set
            {
                _MyRead = value;
                this.RaisePropertyChanged(vm => vm.MyRead);
            }
        }
        /// <summary>
        /// True while the entity is new. Setting it also sets MyRead to the opposite value, so new
        /// records are editable and saved ones read-only. Example: Mystate = false gives MyRead =
        /// true, and both notifications are raised.
        /// </summary>
        public bool Mystate
        {
            get { return _Mystate; }
            set
            {
                _Mystate = value;
                this.RaisePropertyChanged(vm => vm.Mystate);
                // Writes the field directly rather than through MyRead, so the notification for
                // MyRead is raised by hand on the next line.
                _MyRead = !Mystate;
                this.RaisePropertyChanged(vm => vm.MyRead);
            }
        }
        protected override void OnParameterChanged(object parameter)
        {
            base.OnParameterChanged(parameter);
        }
        bool _detvisible = false;
        /// <summary>
        /// Setting this raises no change notification, so bindings see only the value present when
        /// they first read it.
        /// </summary>
        public bool Detvisible
        {
            get { return _detvisible; }
            set
            {
                _detvisible = value;
            }
        }
        public bool ISADD { get; set; } = false;
        int _TabIndex = 0;
        public int TabIndex
        {
            get { return _TabIndex; }
            set
            {
                _TabIndex = value;
                this.RaisePropertyChanged(vm => vm.TabIndex);
            }
        }

        /// <summary>
        /// Clearing Loadeddetail lets the next EditOrder(0) navigate the detail frame again, and
        /// TabIndex 0 brings the first tab back.
        /// </summary>
        public void initindex()
        {
            Loadeddetail = false;
            TabIndex = 0;
        }
        public List<typeprod> LStypeprods { get; set; }
        int _Mytypeprodid = 0;
        /// <summary>
        /// Assigning the current value returns at once, with no lookup refresh. A different value
        /// recomputes typeproduitid, for example 1 gives 5 and 0 gives 3. It then refreshes the
        /// lookups so the product list follows the new filter, and finally writes the id into
        /// Entity.typeprodid. Entity must therefore be set before a different value is assigned.
        /// </summary>
        public int Mytypeprodid
        {
            get { return _Mytypeprodid; }
            set
            {
                if (_Mytypeprodid == value)
                {
                    return;
                }
                _Mytypeprodid = value;
                this.RaisePropertyChanged(vm => vm.Mytypeprodid);
                typeproduitid = _Mytypeprodid > 0 ? 5 : 3;
                // Asks the base class to refresh its lookup collections, so that the next read of
                // LookUpproduits is built with the updated typeproduitid.
                RefreshLookUpCollections(true);
                this.RaisePropertyChanged(x => x.LookUpproduits);
                Entity.typeprodid = value;
            }
        }
        /// <summary>
        /// The four cost properties raise no notification when set. displaycout raises their
        /// notifications once all values are computed.
        /// </summary>
        public decimal Mycoutump { get; set; }
        public decimal Mycoutuemb { get; set; }
        public decimal Mycoututotal { get; set; }
        public decimal Myfrais { get; set; }
        /// <summary>
        /// Sums coutunitaire over the formula's detail rows and over its packaging rows, then adds
        /// the product's frais. Example: details 2.50 and 1.25 give Mycoutump 3.75, packaging 0.40
        /// gives Mycoutuemb 0.40, and frais 0.10 gives Mycoututotal 4.25. Any exception is caught.
        /// Values already assigned stay in the properties, but no notifications are raised because
        /// those come last.
        /// </summary>
        private void displaycout()
        {
            try
            {
                Mycoutump =nomenclaturedet.GetfichesuivedetInfo(
                      mycontext.nomenclaturedets.AsNoTracking().Where(v => v.nomenclatureid == Entity.nomenclatureid))
                      .ToList()
                      .Sum(v => v.coutunitaire);
                Mycoutuemb = formuleemballage.GetfichesuivedetInfo(
                     mycontext.formuleemballages.AsNoTracking().Where(v => v.nomenclatureid == Entity.nomenclatureid))
                     .ToList()
                      .Sum(v => v.coutunitaire);
                // FirstOrDefault yields null when Entity.produitid matches no product. Reading
                // frais then throws and ends the method inside the catch.
                Myfrais = mycontext.produits.AsNoTracking().Where(x => 
                x.produitid == Entity.produitid).FirstOrDefault().frais;
                Mycoututotal = Mycoutump + Mycoutuemb+ Myfrais;
                this.RaisePropertyChanged(vm => vm.Mycoutump);
                this.RaisePropertyChanged(vm => vm.Mycoutuemb);
                this.RaisePropertyChanged(vm => vm.Myfrais);
                this.RaisePropertyChanged(vm => vm.Mycoututotal);
            }
            catch (Exception) { }
        }
       
        /// <summary>
        /// Reloads the entity by its current key, then recomputes the costs. Any exception,
        /// including one from a null Entity, is caught and ignored.
        /// </summary>
        public void myrefresh()
        {
            try
            {
                
                LoadEntityByKey(Entity.nomenclatureid);
                displaycout();
            }
            catch (Exception)
            { }
        }

        protected override void OnEntityChanged()
        {

            base.OnEntityChanged();// cette ligne doit être avant les traitements spéciaux
            // Sets MyRead through the Mystate setter as well: new records are editable and saved
            // ones read-only.
            Mystate = IsNew();
            this.RaisePropertyChanged(vm => vm.Mystate);
            if (Entity != null)
            {
                // Only an entity that already has a key has its fields copied into the My*
                // properties and gets the detail frame and cost refresh.
                if (Repository.HasPrimaryKey(Entity))
                {
                    // Navigates only when ViewLoaded has already set Loadedcommande and the detail
                    // frame is not marked loaded. Otherwise the call does nothing.
                    EditOrder(0);
                    // Goes through the Mytypeprodid setter. If the stored type differs from the
                    // current value, this refreshes the product lookup and writes the same value
                    // back into Entity.
                    Mytypeprodid = Entity.typeprodid;
                    this.RaisePropertyChanged(x => x.Mytypeprodid);

                    Myproduitid = Entity.produitid;
                    this.RaisePropertyChanged(x => x.Myproduitid);
                    // A null clientid maps to 0. The Myclientid setter writes back to Entity only
                    // for values above 0, so this assignment leaves Entity.clientid null.
                    if (Entity.clientid != null)
                    {
                        Myclientid = (long)Entity.clientid;
                    }
                    else
                    {
                        Myclientid = 0;
                    }
                    this.RaisePropertyChanged(x => x.Mytypeprodid);
                    if (!IsNew())
                    {
                        displaycout();
                    }
                }
            }
        }
        /// <summary>
        /// Assigning null and then the same object makes Entity change twice, so OnEntityChanged
        /// and every binding on Entity rerun for the current record. RaisePropertiesChanged then
        /// refreshes all other bindings.
        /// </summary>
        private void ChildViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {

            var temp = Entity;
            Entity = null;
            Entity = temp;
            this.RaisePropertiesChanged();
        }
        /// <summary>
        /// Command that reprices every component of a saved formula after a Yes/No confirmation.
        /// The finally block also runs on the early returns, so Loadeddetail is true when the
        /// method ends in every path.
        /// </summary>
        [CommandAttribute]
        public void updateprix(object obj)
        {
            try
            {
                if (IsNew())
                {
                    return;
                }
                if (DXMessageBox.Show("Confirmation", $"Voulez vous mettre à jour tous les prix de cette formule ?",
                MessageBoxButton.YesNo) == MessageBoxResult.No)
                {
                    return;
                }
                // Cleared so that EditOrder(0) at the end navigates the detail frame again and
                // shows the new prices.
                Loadeddetail = false;
                // The component list is read through the view model's own context. The updates go
                // through a separate departmentContext, so one transaction can cover all of them.
                var comps = nomenclaturedet.GetfichesuivedetInfo(mycontext.nomenclaturedets.Where(x => x.nomenclatureid == Entity.nomenclatureid)).ToList();
                using (var context = new departmentContext())
                {
                    try
                    {
                        context.Database.BeginTransaction();

                        foreach (var item in comps)
                        {

                            var t1 = vstockfbllot.GetInfo(context.vstockfbllots.Where(x => x.produitid == item.produitid)).ToList();
                            var t2 = vstockffacturelot.GetInfo(context.vstockffacturelots.Where(x => x.produitid == item.produitid)).ToList();
                            List<Detailvente> t3 = new List<Detailvente>();
                            t3.AddRange(t1);
                            t3.AddRange(t2);
                            // Takes the newest stock line by datedocument across both sources. The
                            // sort is stable, so on equal dates the first line from vstockfbllots
                            // wins. If neither source has a line, the product's ht_achat price is
                            // used instead.
                            var r = t3.OrderByDescending(x => x.datedocument).FirstOrDefault();
                            decimal pu = 0;
                            if (r != null)
                            {
                                pu = r.prixht;
                            }
                            else
                            {
                                var t = context.produits.Where(x => x.produitid == item.produitid).FirstOrDefault();
                                if (t != null)
                                {
                                    pu = t.ht_achat;
                                }
                            }
                            // A price of 0 from either source leaves the component row unchanged.
                            if (pu > 0)
                            {
                                var det = context.nomenclaturedets.Where(x => x.nomenclatureid == item.nomenclatureid && x.nomenclaturedetid == item.nomenclaturedetid).FirstOrDefault();
                                if (det != null)
                                {
                                    det.prixu = pu;
                                    // Example: pu 12 and component qte 0.5 give coutreel 6. With a
                                    // formula qte of 100, coutureel is 0.06. A formula qte of 0 or
                                    // less leaves coutureel as it was.
                                    det.coutreel = pu * item.qte;
                                    if (item.nomenclature != null)
                                    {
                                        var qte = item.nomenclature.qte;
                                        if (qte > 0)
                                        {
                                            det.coutureel = det.coutreel / qte;

                                        }
                                    }
                                    context.nomenclaturedets.Attach(det);
                                    // Marking the whole entry Modified makes SaveChanges write
                                    // every mapped column of the row, not only the three changed
                                    // ones.
                                    context.Entry(det).State = EntityState.Modified;
                                    // Saving each row inside the open transaction means the rows
                                    // become final together at the commit. Any exception rolls
                                    // back the rows already saved and shows the message.
                                    context.SaveChanges();
                                }
                            }
                        }
                        context.Database.CommitTransaction();
                    }
                    catch (Exception ex)
                    {
                        context.Database.RollbackTransaction();
                        MessageBox.Show(ex.Message);
                    }
                }

                EditOrder(0);
                return;
            }
            catch (Exception) { }
            finally
            {
                Loadeddetail = true;
            }
        }

        /// <summary>
        /// Returning false here leaves the entity unsaved, with a message for an empty libelle or a
        /// qte of 0 or less. An exception inside this first block is caught, and the save still
        /// goes on to the base class.
        /// </summary>
        protected override bool SaveCore()
        {
            try
            {
                if (Entity.libelle == null || Entity.libelle == "")
                {
                    DXMessageBox.Show("libelle vide");
                    return false;
                }
                if (Entity.qte <= 0)
                {
                    DXMessageBox.Show("Quantite zero");
                    return false;
                }
                // The chosen product and nomenclature replace the entity's own values only when
                // one is selected. Selecting a nomenclature overwrites Entity.nomenclatureid, the
                // key used to load and save this entity.
                if (SelectedProduct != null)
                {
                    Entity.produitid = SelectedProduct.produitid;
                }
                if (Selectednomenclature != null)
                {
                    Entity.nomenclatureid = Selectednomenclature.nomenclatureid;
                }
            }
            catch (Exception)
            { }
            var k = false;
            try
            {
                // Captured before the base save, because saving gives the entity a key and IsNew
                // would then return false.
                var isnew = IsNew();
                k = base.SaveCore();
                // Detail quantities are rescaled only for a record that existed before and saved
                // successfully. A newly created formula has no rows to rescale.
                if (!isnew && k)
                {
                    Loadeddetail = false;
                    using (var context = new departmentContext())
                    {
                        try
                        {
                            context.Database.BeginTransaction();
                            // The two arguments are sent as database parameters by ExecuteSqlRaw.
                            // Each detail qte becomes the formula qte times its pourcentage over
                            // 100. Example: formula qte 200 and pourcentage 12.5 give 25.
                            context.Database.ExecuteSqlRaw("update nomenclaturedets set qte={0}*pourcentage / 100  where nomenclatureid = {1}",
                                Entity.qte, Entity.nomenclatureid);
                            context.Database.CommitTransaction();
                        }
                        catch (Exception)
                        {
                            // A failed rescale is rolled back and not reported, and the method
                            // still returns true from the base save.
                            context.Database.RollbackTransaction();
                        }
                    }
                    // Loadeddetail was cleared above, so this call reloads the detail frame with
                    // the rescaled quantities.
                    EditOrder(0);
                }
            }
            catch (Exception)
            { }
            return k;
        }
        /// <summary>
        /// Command run when the view has loaded. For a saved record, Loadedcommande is set before
        /// EditOrder(0) so that the detail frame opens at once.
        /// </summary>
        [CommandAttribute]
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
            { }
            // Set in every path, including for new records and after an exception, so later
            // EditOrder calls are no longer skipped.
            Loadedcommande = true;

        }
        /// <summary>
        /// True while the detail frame holds the current data. EditOrder(0) navigates only while it
        /// is false.
        /// </summary>
        public bool Loadeddetail { get; set; } = false;
        public bool Loadeddetail2 { get; set; } = false;
        public bool Loadeddetail3 { get; set; } = false;
        /// <summary>
        /// Stays false until ViewLoaded runs. Until then EditOrder does nothing.
        /// </summary>
        public bool Loadedcommande { get; set; } = false;
        /// <summary>
        /// The parameter picks the target: 0 opens the detail frame once, 1 opens the packaging
        /// frame, 3 opens the clone view and 4 opens the trial clone view. Any other int does
        /// nothing. Codes other than 0 navigate on every call. A value that is not a boxed int,
        /// such as the string "0", fails the cast, and the call ends in the catch.
        /// </summary>
        [CommandAttribute]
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
                    int a = (int)parameter;
                    if (a == 0)
                    {
                        if (!Loadeddetail)
                        {
                            if (this == null || Entity == null || IsNew())
                            {
                                return;
                            }
                            // Sends the formula id as the navigation parameter and this view model
                            // as the parent to the view in the frame named
                            // dxFrameNavigationServicedetail.
                            this.GetService<INavigationService>("dxFrameNavigationServicedetail").Navigate("nomenclaturedetView",
                                 Entity.nomenclatureid, this);
                            Loadeddetail = true;
                        }
                    }
                    else if (a == 1)
                    {
                        if (this == null || Entity == null || IsNew())
                        {
                            return;
                        }
                        var nav = this.GetService<INavigationService>("dxFrameNavigationServiceemballage");
                        // mydbinit.modeemballage chooses between the two packaging views. Only the
                        // value 1 selects the client variant.
                        if (mydbinit.modeemballage == 1)
                        {
                            nav.Navigate("formuleemballagecltView",
                                Entity.nomenclatureid, this);
                        }
                        else
                        {
                            nav.Navigate("formuleemballageView",
                                                         Entity.nomenclatureid, this);
                        }
                    }

                    else if (a == 3)
                    {
                        if (this == null || Entity == null || IsNew())
                        {
                            return;
                        }
                        var nav = this.GetService<INavigationService>("dxFrameNavigationServiceclone");
                        // The clone views receive the id inside a dictionary under the key
                        // nomenclatureid, unlike the detail and packaging views, which get the
                        // bare id.
                        Dictionary<string, object> Params = new Dictionary<string, object>();
                        Params.Add("nomenclatureid", Entity.nomenclatureid);
                        nav.Navigate("nomenclaturecloneView",
                           Params, this);
                    }
                    else if (a == 4)
                    {
                        if (this == null || Entity == null || IsNew())
                        {
                            return;
                        }
                        var nav = this.GetService<INavigationService>("dxFrameNavigationServiceessaiclone");
                        Dictionary<string, object> Params = new Dictionary<string, object>();
                        Params.Add("nomenclatureid", Entity.nomenclatureid);
                        nav.Navigate("nomenclatureessaicloneView",
                           Params, this);
                    }

                }

            }
            catch (Exception)
            { }
        }
        [CommandAttribute]
        public virtual void Transfert(object parameter)
        {
        }

        int mynomenclatureid;
        public int Mynomenclatureid
        {
            get { return mynomenclatureid; }
            set
            {
                if (mynomenclatureid == value)
                {
                    return;
                }
                mynomenclatureid = value;
                this.RaisePropertyChanged(x => x.Mynomenclatureid);
            }
        }
        long myccid;
        public long Myccid
        {
            get { return myccid; }
            set
            {
                if (myccid == value)
                {
                    return;
                }
                myccid = value;
                this.RaisePropertyChanged(x => x.Myccid);
            }
        }
        //Client
        long myclientid;
        /// <summary>
        /// Only values above 0 are copied into Entity.clientid. Assigning 0 changes the displayed
        /// id but leaves the entity's client as it was.
        /// </summary>
        public long Myclientid
        {
            get { return myclientid; }
            set
            {
                if (myclientid == value)
                {
                    return;
                }
                myclientid = value;
                this.RaisePropertyChanged(x => x.Myclientid);
                if (value > 0)
                {
                    Entity.clientid = Myclientid;
                }
            }
        }

        //Produit
        long _Myproduitid;
        /// <summary>
        /// Display only: the product saved with the formula comes from SelectedProduct in SaveCore,
        /// not from this value.
        /// </summary>
        public long Myproduitid
        {
            get { return _Myproduitid; }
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

        object selectedclient2;
        /// <summary>
        /// Unlike the other setters, this one raises its notification even when the value is
        /// unchanged.
        /// </summary>
        public object Selectedclient2
        {
            get { return selectedclient2; }
            set
            {
                if (selectedclient2 != value)
                {
                    selectedclient2 = value;
                }

                this.RaisePropertyChanged(x => x.Selectedclient2);
                if (value == null)
                {
                    if (Selectedclient != value)
                    {
                        Selectedclient = null;
                    }
                }
                else
                {
                    // A non-null value must be this DevExpress thread-safe proxy. Its OriginalRow
                    // is taken as the client, and a null OriginalRow clears Selectedclient.
                    var obj = (DevExpress.Data.Async.Helpers.ReadonlyThreadSafeProxyForObjectFromAnotherThread)value;
                    if (obj.OriginalRow != null)
                    {
                        Selectedclient = (client)obj.OriginalRow;
                    }
                    else
                    {
                        Selectedclient = null;
                    }
                }
            }
        }
        produit selectedProduct2 = null;
        /// <summary>
        /// Passes every value on to SelectedProduct, which in turn refilters the nomenclature list.
        /// </summary>
        public produit SelectedProduct2
        {
            get { return selectedProduct2; }
            set
            {
                if (selectedProduct2 != value)
                {
                    selectedProduct2 = value;
                }

                this.RaisePropertyChanged(x => x.SelectedProduct2);
                if (value == null)
                {
                    SelectedProduct = null;
                }
                else
                {
                    SelectedProduct = value;
                }
            }
        }
        produit selectedProduct = null;
        /// <summary>
        /// Assigning the current value returns at once. Any other value rebuilds
        /// LookUpnomenclatures2 through getnomenclature, with a null product giving a null list.
        /// </summary>
        public produit SelectedProduct
        {
            get { return selectedProduct; }
            set
            {
                if (selectedProduct == value)
                    return;
                if (selectedProduct != value)
                {
                    selectedProduct = value;
                }

                this.RaisePropertyChanged(x => x.SelectedProduct);
                if (SelectedProduct != null)
                {
                    getnomenclature(SelectedProduct.produitid);
                    
                }
                else
                {
                    getnomenclature(null);
                }
            }
        }
        client selectedclient;
        public client Selectedclient
        {
            get { return selectedclient; }
            set
            {
                if (selectedclient == value)
                    return;

                selectedclient = value;
                this.RaisePropertyChanged(x => x.Selectedclient);
            }
        }
        ccommande selectedcc;
        public ccommande Selectedcc
        {
            get { return selectedcc; }
            set
            {
                if (selectedcc == value)
                    return;

                selectedcc = value;
                this.RaisePropertyChanged(x => x.Selectedcc);
            }
        }
        /// <summary>
        /// Read by SaveCore, which copies its nomenclatureid into Entity when it is set.
        /// </summary>
        nomenclature selectednomenclature;
        public nomenclature Selectednomenclature
        {
            get { return selectednomenclature; }
            set
            {
                if (selectednomenclature == value)
                    return;
                selectednomenclature = value;

                this.RaisePropertyChanged(x => x.Selectednomenclature);
            }
        }
        /// <summary>
        /// Products are projected through GetProduitInfo4 with the current typeproduitid.
        /// Mytypeprodid refreshes the lookups after changing that filter so the list is rebuilt.
        /// </summary>
        public IEntitiesViewModel<produit> LookUpproduits
        {
            get      {
                return GetLookUpEntitiesViewModel(x => x.LookUpproduits,
                    x => x.produits, query => Galvalia.Model.produit.GetProduitInfo4(query,typeproduitid,null));
            }
        }
        /// <summary>
        /// Fills LookUpnomenclatures2 with the nomenclatures of one product. myprod must be a boxed
        /// long, as produitid is. If the lookup holds no entities yet, all nomenclatures are loaded
        /// from mycontext first. The filter then runs in memory, and AsQueryable only wraps the
        /// result. A null product or a null lookup gives a null list.
        /// </summary>
        private void getnomenclature(object myprod)
        {
            try
            {
                if (LookUpnomenclatures == null)
                {
                    _LookUpnomenclatures2 = null;
                }
                else if (myprod != null)
                {
                    var t = LookUpnomenclatures.Entities;
                    if (t.Count == 0)
                    {
                        t = new ObservableCollection<nomenclature>(mycontext.nomenclatures);

                    }
                    _LookUpnomenclatures2 = t.Where(x => x.produitid == (long)myprod).AsQueryable();
                }
                else
                {
                    _LookUpnomenclatures2 = null;
                }
                this.RaisePropertyChanged(x => x.LookUpnomenclatures2);

            }
            catch (Exception)
            { }
        }
        IQueryable<nomenclature> _LookUpnomenclatures2 = null;
        public IQueryable<nomenclature> LookUpnomenclatures2
        {
            get { return _LookUpnomenclatures2; }
            set
            {
                _LookUpnomenclatures2 = value;
                this.RaisePropertyChanged(x => x.LookUpnomenclatures2);
            }
        }
        public IEntitiesViewModel<nomenclature> LookUpnomenclatures
        {
            get
            {

                return GetLookUpEntitiesViewModel(x => x.LookUpnomenclatures,
                    x => x.nomenclatures);
            }
        }
        public IEntitiesViewModel<ccommande> LookUpccommandes
        {
            get
            {
                return GetLookUpEntitiesViewModel(x => x.LookUpccommandes,
                    x => x.ccommandes);
            }
        }
        public IEntitiesViewModel<client> LookUpclients
        {
            get
            {
                return GetLookUpEntitiesViewModel(x => x.LookUpclients,
                    x => x.clients);
            }
        }
        /// <summary>
        /// Opens an existing product or client document from a FindCommandParameters argument. A
        /// null argument, an Myid of 0 or any other Mymodel does nothing. An argument of another
        /// type gives a null p, and the call ends in the catch.
        /// </summary>
        public void EditDocument(object arg)
        {
            try
            {

                if (arg == null)
                {
                    return;
                }
                var p = arg as FindCommandParametersConverter.FindCommandParameters;
                if (p.Myid == 0)
                {
                    return;
                }
                switch (p.Mymodel)
                {
                    case "produit":
                        DocumentManagerService.ShowExistingEntityDocument<produit, long>(this, p.Myid, null);
                        break;
                    case "client":
                        DocumentManagerService.ShowExistingEntityDocument<client, long>(this, p.Myid, null);
                        break;
                }
            }
            catch (Exception)
            { }
        }
        /// <summary>
        /// Opens a tab for a new product, client or formula. Each uses a dedicated unit of work and
        /// has this view model as its parent. Any other string, or a non-string argument, does
        /// nothing.
        /// </summary>
        public void CreateDocument(object arg)
        {
            try
            {
                string docid2 = "produitViewNew";
                ViewModelInitInfo parametre2 = new ViewModelInitInfo
                {
                    UnitOfWorkPolicy = UnitOfWorkPolicy.DedicatedUnitOfWork,
                    UnitOfWorkFactory = null,
                    IsSharedTreeRoot = false,
                };
                if (arg is string model)
                {
                    switch (model)
                    {
                        case "produit":
                            ProduitViewModel task2 = ProduitViewModel.Create(null, parametre2, docid2, null, 1);
                            task2.ParentViewModel = this;
                            DevAVDbViewModel.DefaultMenu.Adddetail(new TabItem(
                                new Views.produitView()
                                {
                                    
                                    DataContext = task2
                                }, "Nouveau Produit",
                                docid2, null));
                            break;
                        case "client":
                            docid2 = "clientViewNew";
                            parametre2 = new ViewModelInitInfo
                            {
                                UnitOfWorkPolicy = UnitOfWorkPolicy.DedicatedUnitOfWork,
                                UnitOfWorkFactory = null,
                                IsSharedTreeRoot = false,
                            };
                            clientViewModel task3 = clientViewModel.Create(null, parametre2, docid2);
                            task3.ParentViewModel = this;
                            DevAVDbViewModel.DefaultMenu.Adddetail(new TabItem(
                                new Views.clientView() { 
                                    DataContext = task3
                                }, "Nouveau Client",
                                docid2, null));
                            break;
                        case "nomenclature":
                            // The current formula view closes before the new one opens. The new
                            // view model gets the same product type, so its product lookup uses
                            // the same typeproduitid.
                            MyClose();
                            docid2 = "nomenclatureNew";
                            parametre2 = new ViewModelInitInfo
                            {
                                UnitOfWorkPolicy = UnitOfWorkPolicy.DedicatedUnitOfWork,
                                UnitOfWorkFactory = null,
                                IsSharedTreeRoot = false,
                            };
                            nomenclatureViewModel task4 = nomenclatureViewModel.Create(null, parametre2, docid2);
                            task4.ParentViewModel = this;
                            task4.Mytypeprodid = Mytypeprodid;
                            DevAVDbViewModel.DefaultMenu.Adddetail(
                                new TabItem(
                                new Views.nomenclatureView()
                                {

                                    DataContext = task4
                                }, "Nouveau Formule",
                                docid2, null));
                            break;
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }
        /// <summary>
        /// Sort column and direction stored by MySortingToPrint and passed to every
        /// PrintMyNomenclature call.
        /// </summary>
        public string Filed_name { get; set; }
        public string Sort_type { get; set; }
        public void MySortingToPrint(string filted_name, string sort_type)
        {
            try
            {
                Filed_name = filted_name;
                Sort_type = sort_type;
                this.RaisePropertyChanged(x => x.Filed_name);
                this.RaisePropertyChanged(x => x.Sort_type);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }
        /// <summary>
        /// The argument's string form picks the report: 0 to 3 print a named nomenclature report
        /// with the stored sort settings. 4 builds a data source from this entity alone, its detail
        /// rows and the company record. With a null Entity nothing prints. A null argument throws
        /// inside the try, and the message is shown.
        /// </summary>
        [CommandAttribute]
        public void MyPrint(object obj)
        {
            try
            {
                if (Entity != null)
                {
                    switch (obj.ToString())
                    {
                        case "0":
                            mycalcul.PrintMyNomenclature(Entity, "nomenclaturevalorise", Filed_name, Sort_type);
                            break;
                        case "1":
                            mycalcul.PrintMyNomenclature(Entity, "nomenclaturevalorise2", Filed_name, Sort_type);
                            break;

                        case "2":
                            mycalcul.PrintMyNomenclature(Entity, "etat_nomenclature", Filed_name, Sort_type);
                            break;
                        case "3":
                            mycalcul.PrintMyNomenclature(Entity, "etat_nomenclature2", Filed_name, Sort_type);
                            break;
                        case "4":
                            MyMasterObjectSource Mysource = new MyMasterObjectSource();
                            var mm = new ObservableCollection<nomenclature>
                        {
                            Entity
                        };
                            Mysource.nomenclatures = mm;
                            // Reading LookUpnomenclaturedets runs a new query, so the report gets
                            // the detail rows as currently stored in the database.
                            Mysource.nomenclaturedets = LookUpnomenclaturedets;
                            Mysource.mysociete = mydbinit.mysociete;
                            mycalcul.ShowReport(Mysource, "etat_nomenclature4");
                            break;


                    }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }
        /// <summary>
        /// Applies the same projection and typeproduitid filter as LookUpproduits, so both follow a
        /// change of Mytypeprodid.
        /// </summary>
        IQueryable<produit> produitsdutype(IRepositoryQuery<produit> query) => Galvalia.Model.produit.GetProduitInfo4(query, typeproduitid, null);
    }
}
