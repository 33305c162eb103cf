/*
 * Edits one production tracking sheet (a fichesuiveuse row) and keeps its component lines, lot
 * allocations and packaging rows in step with it. The My* wrapper properties are filled from the
 * entity in OnEntityChanged, and their setters write each change straight back to Entity. SaveCore
 * validates the sheet and numbers it, assigns a lot number to a new sheet, and then calls the base
 * save. After that it creates packaging rows for a new sheet, or rescales lines and packaging when
 * an existing sheet's quantities change. Genererlot allocates stock lots to component lines.
 * ViewClose confirms the sheet and then closes the view. Bulk changes run as raw SQL on a separate
 * departmentContext inside a transaction. Detail frames load through EditOrder, which does nothing
 * until ViewLoaded has set Loadedcommande.
 */
using DevExpress.Data.Async.Helpers;
using DevExpress.Mvvm;
using DevExpress.Mvvm.DataAnnotations;
using DevExpress.Mvvm.POCO;
using DevExpress.Mvvm.DataModel;
using DevExpress.Mvvm.ViewModel;
using Galvalia.Common;
using Galvalia.departmentContextDataModel;
using Galvalia.Model;
using Galvalia.Views;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.ChangeTracking;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using EntityState = Microsoft.EntityFrameworkCore.EntityState;

namespace Galvalia.ViewModels
{
    /// <summary>
    /// Single-object view model over the fichesuiveuses repository with a long key. Entity is the
    /// tracked sheet and IdepartmentContextUnitOfWork supplies the lookups. Instances are expected
    /// to come from Create, so the POCO proxy generates commands for the [Command] methods.
    /// </summary>
    public class fichesuiveuseViewModel : SingleObjectViewModel<fichesuiveuse, long, IdepartmentContextUnitOfWork>
    {
        public WindowState WindowState { get; set; }

        [Command]
        public void Print()
        {
        }

        /// <summary>
        /// Builds the view model through ViewModelSource.Create, which wraps it in a DevExpress
        /// POCO proxy. The optional ids cltid, ccid and detplanningid are stored and applied only
        /// if the loaded entity turns out to be new.
        /// </summary>
        public static fichesuiveuseViewModel Create(IUnitOfWorkFactory<IdepartmentContextUnitOfWork> unitOfWorkFactory = null, ViewModelInitInfo parametre = null, string docid = null, long? cltid = null, long? ccid = null, long? detplanningid = null)
        {
            return ViewModelSource.Create(() => new fichesuiveuseViewModel(unitOfWorkFactory ,parametre,docid,cltid,ccid,detplanningid));
        }

        /// <summary>
        /// A null factory falls back to UnitOfWorkSource.GetUnitOfWorkFactory(). The base receives
        /// the fichesuiveuses repository and fichesuiveusenumero as the selector for the entity's
        /// display text.
        /// </summary>
        protected fichesuiveuseViewModel(IUnitOfWorkFactory<IdepartmentContextUnitOfWork> unitOfWorkFactory = null, ViewModelInitInfo parametre = null, string docid=null, long? cltid = null, long? ccid = null, long? detplanningid = null)
            : base(unitOfWorkFactory ?? UnitOfWorkSource.GetUnitOfWorkFactory(), x => x.fichesuiveuses, x => x.fichesuiveusenumero)
        {
            // The static property keeps only the most recently constructed instance, so each new
            // sheet view replaces the previous reference.
            Defaultfichesuiveuse = this;
            // Forwards the init info to the override, which only passes it on to the base class.
            OnParameterChanged(parametre);
            this.Docid = docid;
            // Kept in fields rather than written to Entity because the entity is not loaded yet.
            // OnEntityChanged copies them onto new sheets only.
            initcltid = cltid;
            initccid = ccid;
            initdetplanningid = detplanningid;
            // The shared setting is forced to true before it is copied, so ShowQtereel is always
            // true here, and the shared value stays true for later readers.
            mydbinit.ShowQtereel = true;
            ShowQtereel = mydbinit.ShowQtereel;
            ShowQteunitaire = mydbinit.ShowQteunitaire;
            Showunitevente = mydbinit.useunitevente;
            Showcoutttc = mydbinit.Showcoutttc;
            // Any order id above 0 locks the order link: Addcommande returns at once while this is
            // true. A null initccid compares as false, so the link stays editable.
            notchangeof = initccid > 0;
            // These flags are plain auto-properties, not virtual ones, so bindings only learn of
            // the copied values through these explicit notifications.
            this.RaisePropertyChanged<fichesuiveuseViewModel, bool>(x => x.Showcoutttc);
            this.RaisePropertyChanged<fichesuiveuseViewModel, bool>(x => x.ShowQtereel);
            this.RaisePropertyChanged<fichesuiveuseViewModel, bool>(x => x.ShowQteunitaire);


            // Fixed choice list for the product type. Mytypeprodid maps id 0 to product filter 3
            // and any id above 0 to filter 5.
            LStypeprods = new List<typeprod>()
            {
                new typeprod(){typeprodid=0,libelle="PF"},
                new typeprod(){typeprodid=1,libelle="SF"}
            };



        }

        public bool ShowQteunitaire { get; set; }



        public List<typeprod> LStypeprods { get; set; }
        public bool ShowQtereel { get; set; }

        public static fichesuiveuseViewModel Defaultfichesuiveuse { get; private set; }

        public bool Showunitevente { get; set; }
        public bool Showcoutttc { get; set; }
        public bool notchangeof { get; set; }

        /// <summary>
        /// Changing the product type rebuilds the product lookup with a new filter and stores the
        /// type on the entity. Setting the current value again does nothing, so the lookup refresh
        /// only happens on a real change.
        /// </summary>
        public int Mytypeprodid
        {
            get { return _Mytypeprodid; }
            set
            {
                if (_Mytypeprodid == value)
                    return;
                _Mytypeprodid = value;
                this.RaisePropertyChanged<fichesuiveuseViewModel, int>(vm => vm.Mytypeprodid);
                // Worked values: choosing id 1 sets typeproduitid to 5 and choosing id 0 sets it
                // to 3. LookUpproduits passes this field to produit.GetProduitInfo4.
                typeproduitid = _Mytypeprodid > 0? 5:3;
                // Asks the base class to rebuild its lookup collections so the product lookup is
                // queried again with the new typeproduitid. The notification that follows makes
                // the bound control fetch it.
                this.RefreshLookUpCollections(true);
                this.RaisePropertyChanged<fichesuiveuseViewModel, IEntitiesViewModel<produit>>(x => x.LookUpproduits);

                // Written last, after the lookup refresh. Entity must already be loaded or this
                // assignment throws.
                Entity.typeprodid = value;
            }
        }

        /// <summary>
        /// Set by OnEntityChanged to whether the sheet is new. The setter raises a change on every
        /// assignment, even when the value is the same.
        /// </summary>
        public bool Mystate
        {
            get
            {
                return _Mystate;
            }
            set
            {
                _Mystate = value;
                this.RaisePropertyChanged<fichesuiveuseViewModel, bool>(vm => vm.Mystate);
            }
        }

        /// <summary>
        /// Starts as true, matching a sheet that has not been loaded yet.
        /// </summary>
        private bool _Mystate=true;
        /// <summary>
        /// The initial 3 is the filter for type id 0, so the product lookup is consistent before
        /// Mytypeprodid is ever set.
        /// </summary>
        private int typeproduitid=3;

        /// <summary>
        /// Only delegates to the base class. The constructor calls it with the init info it was
        /// given.
        /// </summary>
        protected override void OnParameterChanged(object parameter)
        {
            base.OnParameterChanged(parameter);
        }

        /// <summary>
        /// The setter does not raise a change. Settabindex writes the backing field and raises the
        /// notification itself.
        /// </summary>
        public bool Detvisible
        {
            get { return _detvisible; }
            set
            {
                _detvisible = value;
            }
        }
        public bool ISADD { get; set; }
        /// <summary>
        /// Like Detvisible, a direct set does not notify. Settabindex is the path that updates
        /// bindings.
        /// </summary>
        public int TabIndex
        {
            get { return _TabIndex; }
            set
            {
                _TabIndex = value;
            }
        }
        /// <summary>
        /// Display copies of the entity's cost fields, filled by displaycout. Editing them does not
        /// write back to Entity.
        /// </summary>
        public decimal Mycoutump { get; set; }
        public decimal Mycoututtcmp { get; set; }
        public decimal Mycoutuemb { get; set; }
        public decimal Mycoututtcemb { get; set; }
        public decimal Mycoututotal { get; set; }
        public decimal Mycoututtctotal { get; set; }
        public decimal Myfrais { get; set; }

        /// <summary>
        /// Copies the seven stored cost figures from Entity into the display properties and raises
        /// a change for each. If Entity is null, the catch ends the method silently and the
        /// previous figures stay on screen.
        /// </summary>
        private void displaycout()
        {
            try
            {
                Mycoutump = Entity.coutump;
                Mycoutuemb = Entity.coutuemb;
                Myfrais = Entity.frais;
                Mycoututotal = Entity.coututotal;
                Mycoututtcmp = Entity.coututtcmp;
                Mycoututtcemb = Entity.coututtcemb;
                Mycoututtctotal = Entity.coututtctotal;
                this.RaisePropertyChanged<fichesuiveuseViewModel, decimal>(vm => vm.Mycoutump);
                this.RaisePropertyChanged<fichesuiveuseViewModel, decimal>(vm => vm.Mycoutuemb);
                this.RaisePropertyChanged<fichesuiveuseViewModel, decimal>(vm => vm.Myfrais);
                this.RaisePropertyChanged<fichesuiveuseViewModel, decimal>(vm => vm.Mycoututotal);
                this.RaisePropertyChanged<fichesuiveuseViewModel, decimal>(vm => vm.Mycoututtcmp);
                this.RaisePropertyChanged<fichesuiveuseViewModel, decimal>(vm => vm.Mycoututtcemb);
                this.RaisePropertyChanged<fichesuiveuseViewModel, decimal>(vm => vm.Mycoututtctotal);

            }
            catch (Exception ex)
            {
            }
        }


        /// <summary>
        /// Reloads the sheet by its current key so database-side changes, such as the raw SQL
        /// updates, become visible, and then refreshes the cost figures. Errors are caught and not
        /// reported.
        /// </summary>
        public void myrefresh()
        {
            try
            {
                LoadEntityByKey(Entity.fichesuiveuseid);
                displaycout();

            }
            catch (Exception ex)
            {
            }
        }
        /// <summary>
        /// Switches the detail tab. Only tab index 2 makes Detvisible true. Every other index,
        /// including negative ones, hides it.
        /// </summary>
        public void Settabindex(int id, fichesuiveuseversion ff)
        {
            try
            {
                
                // Writes the backing field rather than the property, and then raises TabIndex
                // explicitly, because the property setter does not notify.
                _TabIndex =id ;
                
                this.RaisePropertyChanged<fichesuiveuseViewModel, int>(x => x.TabIndex);


                if (_TabIndex==2)
                {
                    _detvisible = true;
                }
                else
                {
                    _detvisible = false;
                }
                this.RaisePropertyChanged<fichesuiveuseViewModel, bool>(x => x.Detvisible);
            }
            catch (Exception ex)
            {
            }
        }

        /// <summary>
        /// There is no equality check, so every set raises a change and writes Entity.qte. The
        /// previous entity value is recorded in ancienqte first. For an existing sheet, SaveCore
        /// replaces ancienqte with the stored value before comparing.
        /// </summary>
        public decimal Myqte
        {
            get
            {
                return myqte;
            }
            set
            {
                myqte = value;
                this.RaisePropertyChanged<fichesuiveuseViewModel, decimal>(x => x.Myqte);
                // Captures the entity value before overwriting it. Because OnEntityChanged also
                // goes through this setter, ancienqte equals the loaded quantity right after a
                // load.
                ancienqte = Entity.qte;
                Entity.qte = value;
            }
        }

        /// <summary>
        /// Same write-through pattern as Myqte for the real quantity. The previous Entity.qtereel
        /// goes into ancienqtereel on every set.
        /// </summary>
        public decimal Myqtereel
        {
            get
            {
                return myqtereel;
            }
            set
            {
                myqtereel = value;
                this.RaisePropertyChanged<fichesuiveuseViewModel, decimal>(x => x.Myqtereel);
                ancienqtereel = Entity.qtereel;
                Entity.qtereel = value;
            }
        }
        /// <summary>
        /// Writes Entity.uniteventeid only when the value actually changes, so reassigning the same
        /// unit leaves the entity untouched.
        /// </summary>
        public int? Myuniteventeid
        {
            get
            {
                return _Myuniteventeid;
            }
            set
            {
                if (_Myuniteventeid != value)
                {
                    _Myuniteventeid = value;
                    this.RaisePropertyChanged<fichesuiveuseViewModel, int?>(x => x.Myuniteventeid);
                    Entity.uniteventeid = value;
                }
            }
        }
        /// <summary>
        /// Planned sales quantity, written through to Entity.qtevente on change. showinfocommande
        /// and getcommande fill it from the order line's nbrunite.
        /// </summary>
        public decimal Myqtevente
        {
            get
            {
                return _Myqtevente;
            }
            set
            {
                if (_Myqtevente != value)
                {
                    _Myqtevente = value;
                    this.RaisePropertyChanged<fichesuiveuseViewModel, decimal>(x => x.Myqtevente);
                    Entity.qtevente = value;
                }
            }
        }

        /// <summary>
        /// Real sales quantity, written through to Entity.qteventereel on change. On load it falls
        /// back to the planned sales quantity when the stored value is zero or less.
        /// </summary>
        public decimal Myqteventereel
        {
            get
            {
                return _Myqteventereel;
            }
            set
            {
                if (_Myqteventereel != value)
                {
                    _Myqteventereel = value;
                    this.RaisePropertyChanged<fichesuiveuseViewModel, decimal>(x => x.Myqteventereel);
                    Entity.qteventereel = value;
                }
            }
        }

     
        /// <summary>
        /// Runs after the base class swaps the entity. It copies the entity into the wrapper
        /// properties, opens the detail frame, shows costs for saved sheets and applies the
        /// constructor's prefill ids to new sheets. It does nothing when Entity is null or the
        /// repository reports no primary key for it.
        /// </summary>
        protected override void OnEntityChanged()
        {
            base.OnEntityChanged();
            if (Entity != null && Repository.HasPrimaryKey(Entity))
            {
                Mystate = IsNew();
                this.RaisePropertyChanged<fichesuiveuseViewModel, bool>(vm => vm.Mystate);
                // Set before Mynomenclatureid, because the product setter rebuilds
                // LookUpnomenclatures2. The formula list for the product is then ready when the
                // formula id is applied.
                Myproduitid = Entity.produitid;
                this.RaisePropertyChanged<fichesuiveuseViewModel, long>(vm => vm.Myproduitid);
                Myclientid = Entity.clientid;
                Myccid = Entity.ccommandeid;
                Mydetccid = Entity.detccid;
                Mydetplanningid = Entity.detplanningprodid;
                // Passing through the setters writes each value back onto Entity. Loading a sheet
                // therefore already touches these entity fields.
                Myqte = Entity.qte;
                // A real quantity of zero or less falls back to the planned one. For example,
                // qtereel 0 with qte 120 gives 120, and the setter writes 120 into Entity.qtereel.
                Myqtereel = Entity.qtereel > 0 ? Entity.qtereel : Entity.qte;
                Myqtevente = Entity.qtevente;
                // Same fallback for sales units. For example, qteventereel 0 with qtevente 8 shows
                // 8, and the setter writes 8 into the entity.
                Myqteventereel = Entity.qteventereel > 0 ? Entity.qteventereel : Entity.qtevente;
                // Myqteunitaire has no write-back. SaveCore copies it to Entity.qteunitaire when
                // the sheet is saved.
                Myqteunitaire = Entity.qteunitaire;
                // Goes through the type setter, so a type different from the current one rebuilds
                // the product lookup and writes typeprodid back.
                Mytypeprodid = Entity.typeprodid;
                Myuniteventeid = Entity.uniteventeid;
                this.RaisePropertyChanged<fichesuiveuseViewModel, int>(x => x.Mytypeprodid);
                Myetatid = Entity.etatfichesuiveuseid;
                this.RaisePropertyChanged<fichesuiveuseViewModel, int>(x => x.Myetatid);
                // A missing formula id maps to 0. The Mynomenclatureid setter returns early on an
                // unchanged value, so Entity.nomenclatureid stays null unless the previous sheet
                // held a different id.
                if (Entity.nomenclatureid.HasValue)

                {
                    Mynomenclatureid = Entity.nomenclatureid.Value;
                }
                else
                {
                    Mynomenclatureid = 0;
                }
                this.RaisePropertyChanged<fichesuiveuseViewModel, int>(vm => vm.Mynomenclatureid);
                // Requests the component-line frame. EditOrder returns at once until ViewLoaded
                // has set Loadedcommande, and also once Loadeddetail is already true.
                EditOrder(0);
                this.RaisePropertyChanged<fichesuiveuseViewModel, fichesuiveuse>(x => x.Entity);

                // Costs are only meaningful once the sheet has been saved, so new sheets keep
                // whatever the cost properties already held.
                if (!IsNew())
                {
                    displaycout();
                }

                // Runs after the entity's own values were copied, so constructor ids override
                // them. Each setter also writes the id onto the new entity.
                if(IsNew())
                {
                    if (initcltid.HasValue)
                    {
                        Myclientid = initcltid;
                        this.RaisePropertyChanged<fichesuiveuseViewModel, long?>(x => x.Myclientid);
                    }
                    if (initccid.HasValue)
                    {
                        Myccid = initccid;
                        this.RaisePropertyChanged<fichesuiveuseViewModel, long?>(x => x.Myccid);
                    }
                    if (initdetplanningid.HasValue)
                    {
                        Mydetplanningid = initdetplanningid;
                        this.RaisePropertyChanged<fichesuiveuseViewModel, long?>(x => x.Mydetplanningid);
                    }


                }
            }

        }

        /// <summary>
        /// After the base save, an existing sheet copies its state onto all its component lines as
        /// the annulee flag. New sheets are skipped because they have no lines yet.
        /// </summary>
        protected override void OnEntitySaved(long primaryKey, fichesuiveuse entity, bool isNewEntity)
        {
            base.OnEntitySaved(primaryKey, entity, isNewEntity);
            if (!isNewEntity)
            {
                try
                {
                    // The flag is true only for state id 9. Any other state writes false, so
                    // moving a sheet away from 9 clears the flag on every line.
                    var myannulation=Entity.etatfichesuiveuseid==9;
                    using (departmentContext mydata = new departmentContext())
                    {

                        try
                        {
                            mydata.Database.BeginTransaction();
                            // EF Core turns the {0} and {1} placeholders of ExecuteSqlRaw into
                            // database parameters. On failure the transaction is rolled back and
                            // nothing is reported to the user.
                            mydata.Database.ExecuteSqlRaw("update  fichesuiveusedets set annulee={0} where  fichesuiveuseid={1}", myannulation, Entity.fichesuiveuseid);

                            mydata.Database.CommitTransaction();
                        }
                        catch (Exception ex)
                        {
                            mydata.Database.RollbackTransaction();
                        }
                    }

                }
                catch (Exception ex)
                {
                }
            }


        }

        /// <summary>
        /// Setting Entity to null and then back to the same object makes the second assignment a
        /// real change, so entity-change handling runs again. RaisePropertiesChanged then refreshes
        /// every binding.
        /// </summary>
        private void ChildViewModel_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            fichesuiveuse currententity = this.Entity;
            Entity = null;
            Entity = currententity;
            this.RaisePropertiesChanged();
        }

        /// <summary>
        /// Closing an unconfirmed sheet that has at least one component line marks the header, the
        /// lot allocations, the lines and the packaging rows as confirmed. After that, quantity
        /// edits and lot regeneration are refused. A sheet with no lines closes without being
        /// confirmed.
        /// </summary>
        [Command]
        public void ViewClose(object obj)
        {
            // Any exception in the confirmation path is caught, so Close below still runs.
            try
            {
                if (Entity != null && Entity.confirme!=true)
                {
                   
                    // Checks for any component line through mycontext. The first match is enough
                    // to decide that the sheet can be confirmed.
                    var det1 = mycontext.fichesuiveusedets.Where(x => x.fichesuiveuseid == Entity.fichesuiveuseid).FirstOrDefault();
                    if (det1 != null)
                    {
                        // A fresh context and one transaction make the four tables change
                        // together: either all rows become confirmed or none do.
                        using (departmentContext mydata = new departmentContext())
                        {

                            try
                            {
                                mydata.Database.BeginTransaction();
                                mydata.Database.ExecuteSqlRaw("update  fichesuiveuses set confirme=true where fichesuiveuseid={0}", Entity.fichesuiveuseid);
                                mydata.Database.ExecuteSqlRaw("update  detlotfichesuiveuses set confirme=true where fichesuiveuseid={0}", Entity.fichesuiveuseid);
                                mydata.Database.ExecuteSqlRaw("update  fichesuiveusedets set confirme=true where fichesuiveuseid={0}", Entity.fichesuiveuseid);
                                mydata.Database.ExecuteSqlRaw("update  emballages set confirme=true where fichesuiveuseid={0}", Entity.fichesuiveuseid);
                                mydata.SaveChanges();
                                mydata.Database.CommitTransaction();
                            }
                            catch (Exception ex)
                            {
                                // On failure the updates are undone. The error is not shown to the
                                // user.
                                mydata.Database.RollbackTransaction();
                            }
                        }

                        // Runs after the using block, whatever the transaction's outcome. It marks
                        // the in-memory entity so that SaveCore, Genererlot, Addcommande and
                        // MyPrint see the sheet as confirmed without a reload.
                        Entity.confirme = true;
                    }

                }
                
            }
            catch (Exception ex)
            {
            }
            // Runs in every case: with no entity, with an already confirmed sheet, with no lines,
            // or after an exception.
            Close();
        }

        /// <summary>
        /// Validation runs first and stops at the first failing rule. After the base save, a new
        /// sheet gets packaging rows, and an edited sheet whose quantity changed gets its
        /// components rescaled and its lots regenerated. An exception in the first block (validation
        /// and numbering) is shown and stops the save.
        /// </summary>
        protected override bool SaveCore()
        {
            try
            {
                // Checked before anything else, for new and existing sheets alike. A quantity of
                // zero or less stops the save before any database access.
                if (Myqte <= 0)
                {
                    DXMessageBox.Show("Quantité non Valide");
                    return false;
                }
                // Checks that apply only at creation: a product must be chosen, and its lot format
                // must exist when lots are mandatory.
                if (IsNew())
                {
                    if (Myproduitid <= 0)
                    {
                        MessageBox.Show("Produit Vide");
                        return false;
                    }
                    if (SelectedProduct == null)
                    {
                        // Loads the product without tracking, so the object used for lot numbering
                        // is not attached to mycontext.
                        var myselectproduit = mycontext.produits.AsNoTracking().Where(x => x.produitid == Myproduitid).FirstOrDefault();
                        if (myselectproduit != null)
                        {
                            SelectedProduct = myselectproduit;
                        }
                    }
                    // When the lotprodobligatoire setting is on, the product must carry a
                    // non-empty debutlot. The product is read again from the database first, so a
                    // stored value can replace an empty one on the selected object before the
                    // check rejects the save.
                    if(mydbinit.lotprodobligatoire)
                    {
                        if (SelectedProduct.debutlot == null || SelectedProduct.debutlot == "")
                        {
                           
                                var myselectproduit = mycontext.produits.AsNoTracking().Where(x => x.produitid == SelectedProduct.produitid).FirstOrDefault();
                                if (myselectproduit != null)
                                {
                                    SelectedProduct = myselectproduit;
                                }
                            
                        }
                        if (SelectedProduct.debutlot == null || SelectedProduct.debutlot == "")
                        {
                            DXMessageBox.Show("Veuiller remplir format de lot dans fiche produit");
                            return false;
                        }
                    }
                   
                }
                // A formula is required only for new sheets. Existing sheets with formula 0 can
                // still be saved.
                if (Mynomenclatureid <= 0&&IsNew())
                {
                    DXMessageBox.Show("Version Formule Vide");
                    return false;
                }

                // Each selection is copied only when it is non-null. Clearing a combo box
                // therefore does not clear the matching entity field.
                if (Selectedclient != null)
                {
                    Entity.clientid = Selectedclient.clientid;
                }
                if(Selectedetat!=null)
                {
                    Entity.etatfichesuiveuseid = Selectedetat.etatfichesuiveuseid;
                }
                if (SelectedProduct != null)
                {
                    Entity.produitid = SelectedProduct.produitid;
                }
               

                if (Selectednomenclature != null)
                {
                    Entity.nomenclatureid = Selectednomenclature.nomenclatureid;
                    // Description, ph and modeoperatoire are copied from the formula only at
                    // creation. Later formula edits do not overwrite text already stored on a
                    // saved sheet.
                    if (IsNew())
                    {
                        Entity.description = Selectednomenclature.description;
                        Entity.ph = Selectednomenclature.ph;
                        Entity.modeoperatoire = Selectednomenclature.modeoperatoire;

                    }


                }

                if (Selectedcc != null)
                {
                    Entity.ccommandeid = Selectedcc.ccommandeid;
                }

                // With cmdprodobligatoire set, both a client and an order line (detccid) are
                // required. The check runs after the selections above were copied, so a fresh
                // selection counts.
                if(mydbinit.cmdprodobligatoire)
                {
                    if (!Entity.clientid.HasValue)
                    {
                        DXMessageBox.Show("Client obligatoire");
                        return false;
                    }
                    if (!Entity.detccid.HasValue)
                    {
                        DXMessageBox.Show("Commande obligatoire");
                        return false;
                    }
                }
                // Numbering for new sheets. The site comes from mydbinit.mysite. mylastfiche is a
                // deferred, untracked query over sheets dated in the same year, handed to
                // fichesuiveuse.Getnumber together with the year.
                if (IsNew())
                {
                    Entity.siteid = mydbinit.mysite.siteid;
                    var mylastfiche = mycontext.fichesuiveuses.AsNoTracking().Where(x => x.fichesuiveusedate.Date.Year ==Entity.fichesuiveusedate.Year);

                    Entity.fichesuiveusenumero = fichesuiveuse.Getnumber(mylastfiche,Entity.fichesuiveusedate.Year);
                    // A new sheet's real quantity starts equal to the planned one. The setter also
                    // writes it to Entity.qtereel.
                    Myqtereel = Myqte;

                    // Lot format mode 1 builds produitcode-counter-MM-YY. For example, code P12,
                    // debutlot 001 and month 3 give P12-001-03- followed by the last two digits of
                    // the year.
                    if (mydbinit.modeformatlotprod == 1)
                    {
                        // Looks for another sheet of the same product in the same month and year.
                        // FirstOrDefault has no ordering, so the database decides which sheet is
                        // used when there are several.
                        var myfiche = mycontext.fichesuiveuses.AsNoTracking().Where(x => x.fichesuiveusedate.Date.Year == Entity.fichesuiveusedate.Year && x.produitid == Entity.produitid && x.fichesuiveusedate.Date.Month == Entity.fichesuiveusedate.Month).FirstOrDefault();

                        if (myfiche == null)
                        {
                            Entity.numerolot = SelectedProduct.produitcode + "-" + SelectedProduct.debutlot + "-" + Entity.fichesuiveusedate.Month.ToString("00") + "-" + Entity.fichesuiveusedate.Year.ToString().Substring(2, 2);
                        }
                        else
                        {
                            // Strips the product code and the dash, then reads as many characters
                            // as debutlot has and parses them. For example, P12-004-03-yy with
                            // code P12 and debutlot 001 reads 004, adds 1 and pads to 005.
                            // Non-digits throw, and the outer catch shows the error and stops the
                            // save.
                            int myiteration = Convert.ToInt32(myfiche.numerolot.Remove(0, SelectedProduct.produitcode.Length + 1).Substring(0, SelectedProduct.debutlot.Length));
                            myiteration++;
                            var newitiration = myiteration.ToString();
                            if (newitiration.Length < SelectedProduct.debutlot.Length)
                            {
                                newitiration = newitiration.PadLeft(SelectedProduct.debutlot.Length, '0');
                            }
                            Entity.numerolot = SelectedProduct.produitcode + "-" + newitiration + "-" + Entity.fichesuiveusedate.Month.ToString("00") + "-" + Entity.fichesuiveusedate.Year.ToString().Substring(2, 2);
                        }

                    }
                    else
                    {

                        // Tests the query object, which Where never returns as null. So this
                        // branch always runs for modes other than 1.
                        if (mylastfiche != null)
                        {
                            string mlot = "";
                            // A sheet tied to an order line reuses the lot number of an earlier
                            // sheet this year for the same product and the same line. All sheets
                            // of one order line then share a lot.
                            if (Entity.detccid.HasValue)
                            {
                                var myfiche = mycontext.fichesuiveuses.AsNoTracking().Where(x => x.fichesuiveusedate.Date.Year == Entity.fichesuiveusedate.Year && x.produitid == Entity.produitid && x.detccid == Entity.detccid).FirstOrDefault();
                                if (myfiche != null)
                                {

                                    mlot = myfiche.numerolot;
                                }
                            }
                            if (!string.IsNullOrEmpty(mlot))
                            {
                                Entity.numerolot = mlot;
                            }
                            else
                            {
                                int myiteration = 0;
                                // Takes the latest sheet this year for the product, by highest id.
                                // Its lot number is the base for the next counter.
                                var myprodlot = mylastfiche.Where(x => x.produitid == SelectedProduct.produitid).OrderByDescending(x => x.fichesuiveuseid).ThenByDescending(x => x.numerolot).FirstOrDefault();


                                if (myprodlot == null)

                                {
                                    // No earlier sheet this year: the lot starts at the template.
                                    // For example, prefix L, debutlot 0001 and suffix A give
                                    // L0001A.
                                    Entity.numerolot = SelectedProduct.prefixelot + SelectedProduct.debutlot + SelectedProduct.suffixelot;
                                }
                                else
                                {
                                    // A product start date later than the last sheet's date
                                    // restarts numbering at the template, even if earlier lots
                                    // exist this year.
                                    if (SelectedProduct.datedebutlot > myprodlot.fichesuiveusedate)
                                    {
                                        Entity.numerolot = SelectedProduct.prefixelot + SelectedProduct.debutlot + SelectedProduct.suffixelot;
                                    }
                                    else
                                    {

                                        try
                                        {
                                            var myPrefix = myprodlot.numerolot;
                                            if (string.IsNullOrEmpty(myPrefix))
                                            {
                                                Entity.numerolot = SelectedProduct.prefixelot + SelectedProduct.debutlot + SelectedProduct.suffixelot;
                                            }
                                            else
                                            if ((SelectedProduct.prefixelot + SelectedProduct.debutlot + SelectedProduct.suffixelot).Length != myPrefix.Length)
                                            {
                                                Entity.numerolot = SelectedProduct.prefixelot + SelectedProduct.debutlot + SelectedProduct.suffixelot;
                                            }
                                            else
                                            {
                                                // Removes the prefix and then the suffix to leave
                                                // the counter. For example, L0041A becomes 0041A and
                                                // then 0041. The suffix is only removed while the
                                                // remainder is longer than the suffix.
                                                if (!string.IsNullOrEmpty(SelectedProduct.prefixelot) && SelectedProduct.prefixelot.Length > 0)
                                                {
                                                    myPrefix = myPrefix.Remove(0, SelectedProduct.prefixelot.Length);
                                                }
                                                if (!string.IsNullOrEmpty(SelectedProduct.suffixelot) && SelectedProduct.suffixelot.Length > 0)
                                                {
                                                    if (myPrefix.Length > SelectedProduct.suffixelot.Length)
                                                    {

                                                        myPrefix = myPrefix.Remove(myPrefix.Length - SelectedProduct.suffixelot.Length, SelectedProduct.suffixelot.Length);
                                                    }
                                                }

                                                // Parses the counter, adds 1 and pads to the
                                                // debutlot width. For example, 0041 becomes 42 and
                                                // then 0042, giving L0042A. A non-numeric middle
                                                // throws; the inner catch ignores it, so the sheet
                                                // keeps whatever numerolot it already had and the
                                                // save continues.
                                                myiteration = Convert.ToInt32(myPrefix);
                                                myiteration++;
                                                var newitiration = myiteration.ToString();
                                                if (newitiration.Length < SelectedProduct.debutlot.Length)
                                                {
                                                    newitiration = newitiration.PadLeft(SelectedProduct.debutlot.Length, '0');
                                                }
                                                Entity.numerolot = SelectedProduct.prefixelot + newitiration + SelectedProduct.suffixelot;

                                            }
                                        }
                                        catch (Exception ex)
                                        {
                                        }
                                    }
                                }


                            }


                        }

                    }

                }

            }

            catch (Exception ex)
            {
                // Only failures in the validation and numbering block reach the user and cancel
                // the save. Failures after this point are handled separately.
                DXMessageBox.Show(ex.Message);
                return false;
            }

            // confirm records whether the sheet was new when the save started. It is not the
            // confirme column.
            bool confirm = true;
            bool myresult = false;
            bool myrecalqte = false;
            bool myrecalqtereel = false;
            try
            {
                // Read before base.SaveCore, because after the insert the sheet no longer counts
                // as new.
                confirm = IsNew();
                if (!confirm)
                {
                    // Reads the stored quantity without tracking, so the comparison uses the value
                    // in the database. If the row is missing, the current value is used, which
                    // makes the quantities compare equal and skips the rescaling.
                    var anciendocvente = mycontext.fichesuiveuses.AsNoTracking().Where(x => x.fichesuiveuseid == Entity.fichesuiveuseid).FirstOrDefault();
                    if (anciendocvente != null)
                    {

                        ancienqte = anciendocvente.qte;


                    }
                    else
                    {
                        ancienqte = Myqte;
                    }

                    // A second identical read fetches the stored real quantity, with the same
                    // fallback to the current value.
                    var anciendocvente2 = mycontext.fichesuiveuses.AsNoTracking().Where(x => x.fichesuiveuseid == Entity.fichesuiveuseid).FirstOrDefault();
                    if (anciendocvente2 != null)
                    {

                        ancienqtereel = anciendocvente2.qtereel;


                    }
                    else
                    {
                        ancienqtereel = Myqtereel;
                    }
                }
                // A changed planned quantity on an existing sheet is refused when the sheet is
                // confirmed, and otherwise needs a Yes answer. Any other answer cancels the whole
                // save before the base save runs.
                if(!confirm&&ancienqte != Myqte)
                {
                    if (Entity.confirme)
                    {
                        DXMessageBox.Show("Fiche confirme");
                        return false;
                    }
                    if (DXMessageBox.Show("Confirmation", "Vous souhaitez Modifier quantité", MessageBoxButton.YesNo) != MessageBoxResult.Yes)
                    {
                        return false;
                    }
                    myrecalqte = true;
                }

                // A real-quantity change is considered only when the planned quantity did not
                // change and the new real value is positive. For example, qte stays 100 while
                // qtereel goes from 100 to 95: the user is asked, and on Yes the lines are
                // rescaled.
                if (!confirm && !myrecalqte && Myqtereel> 0 && Myqtereel != ancienqtereel)
                {
                    if (DXMessageBox.Show("Confirmation", "Vous souhaitez Modifier quantité Réel", MessageBoxButton.YesNo) != MessageBoxResult.Yes)
                    {
                        return false;
                    }
                    myrecalqtereel = true;
                }

                // When the planned quantity changed, the real quantity is reset to it. For
                // example, qte 100→150 makes qtereel 150 as well.
                Entity.qte = Myqte;
                if(myrecalqte)
                {
                    Myqtereel = Myqte;
                }
                // A negative real quantity falls back to the planned one. Zero is kept as zero.
                if (Myqtereel >= 0)
                {
                    Entity.qtereel = Myqtereel;
                }
                else
                {
                    Entity.qtereel = Myqte;
                }
                Entity.qteunitaire = Myqteunitaire;

                // Processing costs (frais) are copied from the product only at creation. Later
                // product changes do not alter saved sheets.
                if (IsNew() && SelectedProduct != null)
                {
                    Entity.frais = SelectedProduct.frais;
                }


                // Persists the sheet through the view model's unit of work. Everything after this
                // works on the saved key and uses separate contexts.
                myresult = base.SaveCore();

                // Only a sheet that was just created gets packaging rows. They come from the
                // formula's packaging list. When GetfichesuivedetInfo returns null, they are
                // copied from the product's latest sheet instead.
                if (confirm)
                {
                    decimal couttotal = 0;

                    var mef = formuleemballage.GetfichesuivedetInfo(mycontext.formuleemballages.AsNoTracking().Where(x => x.nomenclatureid == Entity.nomenclatureid));
                    if (mef != null)
                    {
                        using (departmentContext mydata = new departmentContext())
                        {

                            mydata.Database.BeginTransaction();
                            foreach (var mem in mef)
                            {
                                decimal coutump = 0;
                                decimal coutumpdevise = 0;
                                // Unit cost rules. In Pamp mode the cost is pamp when above 0; in
                                // Dernpa mode it is dernachat when above 0. Otherwise it is the
                                // purchase price less its discount. For example, ht_achat 10 with
                                // remise_achat 20 gives 10 × 0.8 = 8.
                                if (mydbinit.modecout == (int)Modecout.Mc_Pamp)
                                    coutump = mem.produit.pamp > 0 ? mem.produit.pamp :(mem.produit.ht_achat * (1-mem.produit.remise_achat/100));
                                else
                                    if (mydbinit.modecout == (int)Modecout.Mc_Dernpa)
                                    coutump = mem.produit.dernachat > 0 ? mem.produit.dernachat : (mem.produit.ht_achat * (1 - mem.produit.remise_achat / 100));
                                else
                                {
                                        coutump = (mem.produit.ht_achat * (1 - mem.produit.remise_achat / 100));
                                }

                                // The tax-inclusive cost adds fodecachat and dcachat, then VAT.
                                // For example, 8 with 1, 0 and 19 percent gives 8 × 1.01 × 1.19 =
                                // 9.6152.
                                coutumpdevise = coutump * (1 + (mem.produit.fodecachat + mem.produit.dcachat) / 100) * (1 + mem.produit.tvaachat / 100);

                                // The pack count is the real quantity (or the planned one when the
                                // real is zero) divided by qteunitaire, with each floored to 1
                                // when not positive. For example, 1200 / 12 gives 100 packs, a
                                // cost of 8 × 100 = 800 and a tax-inclusive cost of 961.52.
                                decimal myselectedqte = (Entity.qtereel > 0 ? Entity.qtereel : Entity.qte);
                                if (myselectedqte <= 0)
                                {
                                    myselectedqte = 1;
                                }

                                decimal mycoefunite = Entity.qteunitaire;
                                if (mycoefunite <= 0)
                                {
                                    mycoefunite = 1;
                                }

                                decimal conv = myselectedqte / mycoefunite;

                                // Holds only this row's cost. Each iteration overwrites it, so it
                                // is not a running total.
                                couttotal = coutump * conv;



                                var mycouttotalttc = coutumpdevise * conv;

                                mydata.emballages.Add(new emballage
                                {
                                    fichesuiveuseid = Entity.fichesuiveuseid,
                                    produitid = mem.produitid,
                                    qte = conv,
                                    pourcentage = mem.pourcentage,
                                    cout = couttotal,
                                    coutttc = mycouttotalttc,
                                    coutureel = coutump,
                                    coututtcreel = coutumpdevise,
                                    priorite = mem.priorite,
                                    siteid = Entity.siteid,
                                });




                            }
                            // All packaging rows are saved and committed together. This block has
                            // no catch of its own; an exception goes to the outer handler, which
                            // returns the base save's result.
                            mydata.SaveChanges();
                            mydata.Database.CommitTransaction();
                        }
                    }
                    else
                    {
                        // Fallback source for packaging: the product's latest sheet by id. Its
                        // packaging product list is reused, with costs recomputed from current
                        // product prices.
                        var myLastFond = mycontext.fichesuiveuses.AsNoTracking().Where(x => x.produitid == Myproduitid).OrderByDescending(x => x.fichesuiveuseid).FirstOrDefault();

                        if (myLastFond != null)
                        {

                            // The rows of that sheet only supply product ids, percentages and
                            // priorities. Quantities and costs below are derived again for this
                            // sheet.
                            var memfond = emballage.GetfichesuivedetInfo(mycontext.emballages.AsNoTracking().Where(x => x.fichesuiveuseid == myLastFond.fichesuiveuseid));
                            using (departmentContext mydata = new departmentContext())
                            {

                                mydata.Database.BeginTransaction();
                                foreach (var mem in memfond)
                                {
                                    decimal m_coutump = 0;
                                    decimal m_coutumpdevise = 0;
                                    // Same three-mode unit cost rule as for the formula packaging,
                                    // so both paths price packaging the same way.
                                    if (mydbinit.modecout == (int)Modecout.Mc_Pamp)
                                        m_coutump = mem.produit.pamp > 0 ? mem.produit.pamp :(mem.produit.ht_achat * (1 - mem.produit.remise_achat / 100));
                                    else
                                        if (mydbinit.modecout == (int)Modecout.Mc_Dernpa)
                                        m_coutump = mem.produit.dernachat > 0 ? mem.produit.dernachat : (mem.produit.ht_achat * (1 - mem.produit.remise_achat / 100));
                                    else
                                    {
                                        m_coutump = (mem.produit.ht_achat * (1 - mem.produit.remise_achat / 100));
                                    }

                                    m_coutumpdevise = m_coutump * (1 + (mem.produit.fodecachat + mem.produit.dcachat) / 100) * (1 + mem.produit.tvaachat / 100);

                                    // Same pack-count rule as the formula path. Real quantity or
                                    // planned, floored to 1, divided by qteunitaire floored to 1.
                                    decimal myselectedqte = (Entity.qtereel > 0 ? Entity.qtereel : Entity.qte);
                                    if (myselectedqte <= 0)
                                    {
                                        myselectedqte = 1;
                                    }

                                    decimal mycoefunite = Entity.qteunitaire;
                                    if (mycoefunite <= 0)
                                    {
                                        mycoefunite = 1;
                                    }

                                    decimal conv = myselectedqte / mycoefunite;

                                    couttotal = m_coutump * conv;



                                    var mycouttotalttc = m_coutumpdevise * conv;
                                    mydata.emballages.Add(new emballage
                                    {
                                        fichesuiveuseid = Entity.fichesuiveuseid,
                                        produitid = mem.produitid,
                                        qte = conv,
                                        pourcentage = mem.pourcentage,
                                        cout = couttotal,
                                        coutttc = mycouttotalttc,
                                        coutureel = m_coutump,
                                        coututtcreel = m_coutumpdevise,
                                        priorite=mem.priorite,
                                        siteid = Entity.siteid,
                                    });




                                }
                                mydata.SaveChanges();
                                mydata.Database.CommitTransaction();
                            }

                        }
                    }

                }


                // Rescaling runs for an existing sheet whose planned quantity was changed and
                // confirmed, or whose real quantity was changed and confirmed. Lines and packaging
                // are updated in a separate context.
                if ((!confirm &&myrecalqte)||myrecalqtereel)
                {
                  Loadeddetail=false;
                    // Looks in the product's formula list first. If the formula is not there, the
                    // database is read below.
                    Selectednomenclature = LookUpnomenclatures2.Where(x => x.nomenclatureid == Mynomenclatureid).FirstOrDefault();
                    using (departmentContext mydata = new departmentContext())
                    {
                        try
                        {
                            // Lines and formula components are loaded by mydata and so tracked by
                            // it. The loop edits them in place.
                            var mymvts = mydata.fichesuiveusedets.Where(x => x.fichesuiveuseid == Entity.fichesuiveuseid).ToList();
                        var mynomen = mydata.nomenclaturedets.Where(x => x.nomenclatureid == Mynomenclatureid).ToList();

                            if(Selectednomenclature==null)
                            {
                                Selectednomenclature = mydata.nomenclatures.Where(x => x.nomenclatureid == Mynomenclatureid).FirstOrDefault();
                            }

                            mydata.Database.BeginTransaction();
                        foreach (var mymvt in mymvts)
                        {
                                // The scale factor is the sheet quantity over the formula's batch
                                // quantity, or 1 when either is zero or less. For example, a
                                // formula for 100 and a sheet of 250 give 2.5, so a 4 kg component
                                // becomes 10 kg.
                                decimal myP = 1;
                                if (Selectednomenclature.qte > 0 &&Entity.qte > 0)

                                {
                                     myP = Entity.qte / Selectednomenclature.qte;
                                }

                            var mynom = mynomen.FirstOrDefault(x => x.produitid == mymvt.produitid);
                            if (mynom != null)
                            {
                                    mymvt.qte = mynom.qte * myP;



                                }
                            else
                            {
                                // A line whose product is not in the formula but has a percentage
                                // gets that share of the sheet quantity. For example, 250 × 2 /
                                // 100 = 5. Lines with neither keep their quantity.
                                if (mymvt.pourcentage > 0)
                                {
                                    mymvt.qte = Entity.qte * mymvt.pourcentage / 100;

                                }
                            }

                            // Divisor for the per-pack cost: the real quantity, or the planned one
                            // when the real is zero, floored to 1.
                            var myselectedqte = (Entity.qtereel > 0 ? Entity.qtereel : Entity.qte);
                            if (myselectedqte <= 0)
                            {
                                myselectedqte = 1;
                            }

                                // The real quantity of each line is reset to the recomputed
                                // planned quantity.
                                mymvt.qtereel = mymvt.qte;

                                decimal coutttcreel = 0;
                                decimal couttotal = 0;

                                decimal r1 = 0;
                                decimal r1ttc = 0;
                                var mycoefunite2 = Entity.qteunitaire;
                                if (mycoefunite2 <= 0)
                                {
                                    mycoefunite2 = 1;
                                }

                                // Line costs come from the stored unit prices times the new
                                // quantity. The per-pack cost is that total over the sheet
                                // quantity times qteunitaire, rounded to 6 places. For example,
                                // prixu 3 and qte 10 give 30, and 30 / 250 × 5 = 0.6.
                                r1 = mymvt.prixu;
                                r1ttc = mymvt.prixuttc;
                                coutttcreel = r1ttc * mymvt.qte;
                                couttotal = r1 * mymvt.qte;

                                decimal coutureel=decimal.Round(couttotal /  myselectedqte  * mycoefunite2,6);
                                decimal coutttc = decimal.Round(coutttcreel / myselectedqte * mycoefunite2,6);


                                mymvt.cout = couttotal;
                                mymvt.coutttc = coutttcreel;
                                mymvt.coutureel = coutureel;
                                mymvt.coututtcreel = coutttc;

                            // Marking the entry Modified makes SaveChanges write every column of
                            // the line, not only the ones detected as changed.
                            mydata.fichesuiveusedets.Attach(mymvt);
                            mydata.Entry(mymvt).State = EntityState.Modified;
                        }
                            mydata.SaveChanges();
                        // Every packaging row is set to the sheet's quantity in packs, divided by
                        // qteunitaire as at creation, and its costs are scaled with it.
                        mydata.Database.ExecuteSqlRaw("update  emballages set qte={0}, cout=cout*{0}/qte, coutttc=coutttc*{0}/qte where fichesuiveuseid={1}", (Entity.qtereel > 0 ? Entity.qtereel : (Entity.qte > 0 ? Entity.qte : 1)) / (Entity.qteunitaire > 0 ? Entity.qteunitaire : 1), Entity.fichesuiveuseid);



                        mydata.SaveChanges();

                        mydata.Database.CommitTransaction();
                        }
                        catch (Exception ex)
                        {
                            // Any failure undoes the line and packaging updates. The sheet itself
                            // stays saved with its new quantity.
                            mydata.Database.RollbackTransaction();
                        }
                    }
                   // Clearing the loaded flags lets EditOrder navigate again, so the detail frames
                   // show the recomputed rows.
                   Loadeddetail=false;
                   EditOrder(0);
                    Loadeddetail4 = false;
                    EditOrder(3);
                }
                // Lots are regenerated only when the planned quantity changed on an unconfirmed
                // existing sheet and the isproductionmelange setting is on.
                if (!confirm&&!Entity.confirme&&myrecalqte && mydbinit.isproductionmelange)
                {
                    Loadeddetail = false;
                    Genererlot(Entity.qte,Mynomenclatureid);
                }

                // Existing sheets are reloaded from the database so the entity reflects the raw
                // SQL changes. Entity-change handling and the detail frame run again.
                if (!confirm)
                {
                    LoadEntityByKey(Entity.fichesuiveuseid);
                    EditOrder(0);

                }
                return myresult;
            }
            catch (Exception ex)
            {
            }
            return myresult;
        }




        /// <summary>
        /// Allocates stock lots to the sheet's component lines when the lotprodauto setting is on.
        /// All work runs in one transaction on a fresh context, which is rolled back silently on
        /// error. A confirmed sheet is refused with a message before anything runs.
        /// </summary>
        public void Genererlot(decimal qteglobal,int nomid)
        {
            // Created in every case but only shown when lotprodauto is set. The finally block
            // closes it either way.
            ProgressDialog mprogress = new ProgressDialog();
            try
            {
                if(Entity.confirme)
                {
                    DXMessageBox.Show("Fiche confirme");
                    return;
                }
                if (mydbinit.lotprodauto)
                {
                    mprogress.SetProgressProprity(1, 100, false);

                    mprogress.Show();
                    mprogress.UpdateProgress(50);
                }
                    using (departmentContext mydata = new departmentContext())
                    {
                        try
                        {
                            // Lines are read through fichesuiveusedet.GetfichesuivedetInfo and
                            // materialized before the transaction starts.
                            var mymvts = fichesuiveusedet.GetfichesuivedetInfo(mydata.fichesuiveusedets.Where(x => x.fichesuiveuseid == Entity.fichesuiveuseid)).ToList();
                            var mytiroire = mydata.nomenclatures.Where(x => x.nomenclatureid == nomid).FirstOrDefault();
                            mydata.Database.BeginTransaction();
                            foreach (var mymvt in mymvts)
                            {
                                if (mydbinit.lotprodauto)
                                {
                                    // A line is reallocated when it has no lot at all or its two
                                    // lot quantities fall short of its quantity. For example, qte
                                    // 50 with qtelot 30 and qtelot2 10 totals 40, which is short.
                                    // A fully covered line is skipped.
                                    if ((string.IsNullOrEmpty(mymvt.lot) && string.IsNullOrEmpty(mymvt.lot2)) || mymvt.qtelot + mymvt.qtelot2 < mymvt.qte)
                                    {
                                        decimal x = mymvt.qte;
                                        decimal mints2 = 0;
                                        decimal mints = 0;
                                        string slot = "";
                                        string slot2 = "";
                                        // Existing allocations and lot columns are wiped first, so
                                        // the new allocation does not add to the old one.
                                        mydata.Database.ExecuteSqlRaw("delete from  detlotfichesuiveuses  where fichesuiveusedetid={0} and fichesuiveuseid={1}", mymvt.fichesuiveusedetid, mymvt.fichesuiveuseid);
                                        mydata.Database.ExecuteSqlRaw("update fichesuiveusedets set lot={0},qtelot={1},lot2={2},qtelot2={3} where fichesuiveusedetid={4} and fichesuiveuseid={5}", slot, mints, slot2, mints2, mymvt.fichesuiveusedetid, mymvt.fichesuiveuseid);
                                        mydata.SaveChanges();

                                        // Candidate lots are the same product with positive net
                                        // stock and not expired.
                                        var lotsdisponibles = mydata.stockbylots.Where(x => x.produitid == mymvt.produitid && x.qtenet > 0 && !x.perime);



                                        // Earliest expiry first, and the smallest quantity first
                                        // among lots with the same expiry.
                                        var mysetdaet = lotsdisponibles.OrderBy(x => x.dlc).ThenBy(x => x.qtenet);
                                        foreach (var mysetdet in mysetdaet)
                                        {

                                            decimal min = 0;




                                            // Greedy fill. For example, a need of 50 with lots of
                                            // 20 and 40 takes 20, leaving 30, then takes 30 from
                                            // the second lot and stops.
                                            if (mysetdet.qtenet >=x)
                                            {
                                                min = mints = x;
                                            }
                                            else
                                            {
                                                min = mints = mysetdet.qtenet;




                                            }
                                            slot = mysetdet.lot;

                                            mydata.detlotfichesuiveuses.Add(new detlotfichesuiveuse() { fichesuiveuseid = Entity.fichesuiveuseid, fichesuiveusedetid = mymvt.fichesuiveusedetid, 
                                                produitid = mymvt.produitid, qte = min , lot = slot, siteid = mysetdet.siteid });
                                            x = x - min;
                                            if (x <= 0)
                                                break;
                                        }
                                        int pp = 0;
                                        // Whatever is still missing is taken from other products
                                        // that share the line's codesimilaire.
                                        if (x > 0)
                                        {
                                            // This reads all stock rows through GetstockInfo into
                                            // memory before filtering. The same expiry and
                                            // quantity ordering applies.
                                            var mysetdaet2 = stockbylot.GetstockInfo(mydata.stockbylots).ToList().Where(x => x.produitid != mymvt.produitid && x.codesimilaire == mymvt.codesimilaire && x.qtenet > 0 && !x.perime).OrderBy(x=>x.dlc).ThenBy(x=>x.qtenet).ToList();

                                            pp = 0;
                                            foreach (var mysetdet in mysetdaet2)
                                            {

                                                decimal min = 0;




                                                if (mysetdet.qtenet >= x)
                                                {
                                                    min = mints = x;
                                                }
                                                else
                                                {
                                                    min = mints = mysetdet.qtenet;




                                                }
                                                slot = mysetdet.lot;

                                                // The allocation records the substitute's product
                                                // id, not the line's product.
                                                mydata.detlotfichesuiveuses.Add(new detlotfichesuiveuse() { fichesuiveuseid = Entity.fichesuiveuseid, fichesuiveusedetid = mymvt.fichesuiveusedetid, produitid = mysetdet.produitid, qte = min, lot = slot, siteid = mysetdet.siteid });
                                                x = x - min;
                                                if (x <= 0)
                                                    break;
                                            }
                                        }
                                        // Saves the new allocations so that the query below can
                                        // read them back.
                                        mydata.SaveChanges();

                                        // Allocations are read back in id order. The first goes
                                        // into lot/qtelot and the second into lot2/qtelot2. For
                                        // example, with allocations of 20, 25 and 5, the line
                                        // shows 20 and 25, and the 5 exists only in
                                        // detlotfichesuiveuses.
                                        var mydetails = mydata.detlotfichesuiveuses.Where(x => x.fichesuiveuseid == Entity.fichesuiveuseid && x.fichesuiveusedetid == mymvt.fichesuiveusedetid).OrderBy(x => x.detlotfichesuiveuseid);
                                        pp = 0;
                                        slot = "";
                                        mints = 0;
                                        slot2 = "";
                                        mints2 = 0;
                                        foreach (var mydet in mydetails)
                                        {


                                            if (pp == 0)
                                            {
                                                mymvt.lot = mydet.lot;
                                                mymvt.qtelot = mydet.qte;
                                                slot = mydet.lot;
                                                mints = mydet.qte;
                                            }
                                            else
                                                if (pp == 1)
                                            {
                                                mymvt.lot2 = mydet.lot;
                                                mymvt.qtelot2 = mydet.qte;
                                                slot2 = mydet.lot;
                                                mints2 = mydet.qte;
                                            }

                                            pp++;
                                            
                                        }

                                        // Writes the two summary lots to the line. If nothing was
                                        // found, the empty strings and zeros reset above are
                                        // written.
                                        mydata.Database.ExecuteSqlRaw("update fichesuiveusedets set lot={0},qtelot={1},lot2={2},qtelot2={3} where fichesuiveusedetid={4}", slot, mints, slot2, mints2, mymvt.fichesuiveusedetid);
                                    }
                                }
                            }

                                mydata.SaveChanges();
                            mydata.Database.CommitTransaction();
                        }
                        catch (Exception ex)
                        {
                            mydata.Database.RollbackTransaction();
                        }
                    }
            }
            catch (Exception ex)
            {
                // Only errors outside the transaction reach the user. Errors inside it were
                // already rolled back without a message.
                MessageBox.Show(ex.Message, "", MessageBoxButton.OK, MessageBoxImage.Error);
            }
            finally
            {
                if (mprogress != null)
                {
                    mprogress.Close();
                }
            }
        }


       


        /// <summary>
        /// Called when the view has loaded. It opens the component-line frame for saved sheets.
        /// </summary>
        [Command]
        public void ViewLoaded()
        {
            try
            {
                if (!this.IsNew())
                {
                    // Must be set before the call, because EditOrder returns at once while it is
                    // false. The assignment after the catch covers new sheets.
                    Loadedcommande = true;
                    EditOrder(0);
                }
            }
            catch (Exception ex)
            {
            }
            Loadedcommande = true;
        }
        #region detail

        /// <summary>
        /// Each flag prevents a second navigation of its frame. Code that changes rows resets the
        /// flag so the next EditOrder reloads the frame.
        /// </summary>
        public bool Loadeddetail { get; set; }
        public bool Loadeddetail2 { get; set; }
        public bool Loadeddetail3 { get; set; }
        public bool Loadeddetail4 { get; set; }
        public bool Loadedcommande { get; set; }
        public ObservableCollection<configfichesuiveuse> LookupDirectives
        {
            get { return _LookupDirectives; }
            set
            {
                if (_LookupDirectives == value)
                    return;
                _LookupDirectives = value;
                this.RaisePropertyChanged<fichesuiveuseViewModel, ObservableCollection<configfichesuiveuse>>(x => x.LookupDirectives);
            }
        }
        public configfichesuiveuse Selecteddirectives
        {
            get { return selecteddirectives; }
            set
            {
                if (selecteddirectives == value)
                    return;
                selecteddirectives = value;
                this.RaisePropertyChanged<fichesuiveuseViewModel, configfichesuiveuse>(x => x.Selecteddirectives);
            }
        }


        /// <summary>
        /// Choosing a directive id above 0 copies its text into Entity.observation. The text comes
        /// from LookupDirectives when that list has entries, otherwise from the database entries
        /// named DIRECTIVES GENERALES.
        /// </summary>
        public int MyDirectivesid
        {
            get { return myDirectivesid; }
            set
            {
                if (myDirectivesid == value)
                    return;
                myDirectivesid = value;
                this.RaisePropertyChanged<fichesuiveuseViewModel, int>(x => x.MyDirectivesid);

                
                try
                {
                    if(MyDirectivesid>0)
                    {
                        if (LookupDirectives != null && LookupDirectives.Count > 0)
                        {
                            // A missing match throws on the null result. The catch then leaves
                            // observation unchanged.
                            Entity.observation = LookupDirectives.Where(x => x.configfichesuiveuseid == MyDirectivesid).FirstOrDefault().paramvalue;
                        }
                        else
                        {
                            Entity.observation = mycontext.configfichesuiveuses.Where(x => x.configfichesuiveuseid == MyDirectivesid && x.paramname == "DIRECTIVES GENERALES").FirstOrDefault().paramvalue;
                        }
                        this.RaisePropertyChanged<fichesuiveuseViewModel, fichesuiveuse>(x => x.Entity);
                    }
                }
                catch (Exception ex)
                {

                }

              
            }
        }



        
        /// <summary>
        /// Opens detail frames by an integer code: 0 shows component lines once, 2 shows
        /// participants once in myFrame, and 1 shows packaging on every call. Nothing opens for a
        /// new sheet.
        /// </summary>
        [Command]
        public virtual void EditOrder(object parameter)
        {
            try
            {
                if (!Loadedcommande)
                    return;
                if (parameter != null)
                {
                    // The unboxing cast needs a boxed int. A string parameter such as "0" throws
                    // here and the catch ignores it.
                    int myid = (int)parameter;
                    if (myid == 0)
                    {
                        if (!Loadeddetail)
                        {
                            if (this == null || Entity == null || IsNew())
                            {
                                return;
                            }
                            var mypro = LookUpproduits.Entities;
                            // Navigates the detail frame to the line view, passing the sheet key
                            // as the parameter and this view model as the parent.
                            this.GetService<INavigationService>("dxFrameNavigationServicedetail").Navigate("fichesuiveusedetView", Entity.fichesuiveuseid, this);

                            Loadeddetail = true;

                             }

                    }
                        else if (myid == 2)
                        {
                            if (!Loadeddetail2)
                            {
                            if (this == null || Entity == null || IsNew())

                            {
                                return;
                            }
                            // myFrame is only set by loadFrame. If it is still null, the call
                            // throws and the catch ignores it.
                            myFrame.Navigate(new personnesparticipantView());

                            Loadeddetail2 = true;
                        }
                        }


                    
                    
                    else if (myid == 1)
                    {
                        if (this == null || Entity == null || IsNew())

                        {
                            
                            return;
                        }
                        // No loaded flag is kept here, so the packaging view is navigated again on
                        // every request.
                        this.GetService<INavigationService>("dxFrameNavigationServicedetail4").Navigate("emballageView", Entity.fichesuiveuseid, this);

                    }



                    
                }
            }
            catch (Exception ex)
            {
            }
        }

        [Command]
        public void loadFrame(object obj)
        {
            try
            {
                if (obj != null)
                {
                    // Keeps the frame sent by the view for EditOrder code 2. A non-Frame argument
                    // sets myFrame to null through the as cast.
                    myFrame = obj as Frame;
                }
            }
            catch (Exception ex)
            {
                DXMessageBox.Show(ex.Message);

            }

        }

        #endregion
        #region impression




        public string Filed_name { get; set; }
        public string Sort_type { get; set; }

        /// <summary>
        /// Stores the sort field and direction that MyPrint passes to every report.
        /// </summary>
        public void MySortingToPrint(string filted_name, string sort_type)
        {
            try
            {
                Filed_name= filted_name;
                Sort_type = sort_type;
                this.RaisePropertyChanged< fichesuiveuseViewModel, string>(x => x.Filed_name);
                this.RaisePropertyChanged<fichesuiveuseViewModel, string>(x => x.Sort_type);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }
        [Command]
        public virtual void Transfert(object parameter)
        {
            
        }
        #endregion


        #region detail


        /// <summary>
        /// Writes the formula id to the entity and selects the matching formula from the lookup.
        /// For a new sheet, that selection also copies the formula's unit quantity and client.
        /// </summary>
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

                this.RaisePropertyChanged<fichesuiveuseViewModel, int>(x => x.Mynomenclatureid);
                Entity.nomenclatureid = Mynomenclatureid;
                try
                {
                    Selectednomenclature = LookUpnomenclatures.Entities.Where(x => x.nomenclatureid == Mynomenclatureid).FirstOrDefault();
                     
                }
                catch (Exception  ex)
                {
                    // The exception is rethrown, so lookup failures reach the caller.
                    throw;

                }
            }
        }

        /// <summary>
        /// DefaultValue does not initialize an auto-property, so this starts at 0. The cost code
        /// treats values of zero or less as 1.
        /// </summary>
        [DefaultValue(1)]
        public decimal Myqteunitaire
        {
            get;
            set;
        }

        /// <summary>
        /// Order-planning link, written through to Entity.detplanningprodid.
        /// </summary>
        public long? Mydetplanningid
        {
            get { return mydetplanningid; }
            set
            {
                if (mydetplanningid == value)
                {
                    return;
                }
                mydetplanningid = value;

                this.RaisePropertyChanged<fichesuiveuseViewModel, long?>(x => x.Mydetplanningid);
                Entity.detplanningprodid = Mydetplanningid;
            }
        }

        /// <summary>
        /// Writes the order line to the entity and, when one is set, loads its order number, sales
        /// unit and, for new sheets, sales quantities.
        /// </summary>
        public long? Mydetccid
        {
            get { return mydetccid; }
            set
            {
                if (mydetccid == value)
                {
                    return;
                }
                mydetccid = value;

                this.RaisePropertyChanged<fichesuiveuseViewModel, long?>(x => x.Mydetccid);
                Entity.detccid = Mydetccid;
                if (Mydetccid.HasValue)
                {
                    showinfocommande(Mydetccid.Value);
                }
            }
        }

        /// <summary>
        /// Writes Entity.pcommandeid and, when set, passes the value to showinfocommande, which
        /// looks it up among order lines.
        /// </summary>
        public long? Mypcommandeid
        {
            get { return _Mypcommandeid; }
            set
            {
                if (_Mypcommandeid == value)
                {
                    return;
                }
                _Mypcommandeid = value;

                this.RaisePropertyChanged<fichesuiveuseViewModel, long?>(x => x.Mypcommandeid);
                Entity.pcommandeid = Mypcommandeid;
                if (Mypcommandeid.HasValue)
                {
                    showinfocommande(Mypcommandeid.Value);
                }
            }
        }


        public long? Myccid
        {
            get { return myccid; }
            set
            {
                if (myccid == value)
                {
                    return;
                }
                myccid = value;

                this.RaisePropertyChanged<fichesuiveuseViewModel, long?>(x => x.Myccid);
                Entity.ccommandeid = Myccid;
            }
        }
        public int Myetatid
        {
            get { return _Myetatid; }
            set
            {
                if (_Myetatid == value)
                {
                    return;
                }
                _Myetatid = value;

                this.RaisePropertyChanged<fichesuiveuseViewModel, int>(x => x.Myetatid);
                Entity.etatfichesuiveuseid = Myetatid;
            }
        }
   

        public long? Myclientid
        {
            get { return myclientid; }
            set
            {
                if (myclientid == value)
                {
                    return;
                }
                myclientid = value;

                this.RaisePropertyChanged<fichesuiveuseViewModel, long?>(x => x.Myclientid);
                Entity.clientid = Myclientid;
            }
        }

        /// <summary>
        /// For display only. The order number is never written to the entity.
        /// </summary>
        public string Mycommandenumero
        {
            get { return _Mycommandenumero; }
            set
            {
                if (_Mycommandenumero == value)
                {
                    return;
                }
                _Mycommandenumero = value;

                this.RaisePropertyChanged<fichesuiveuseViewModel, string>(x => x.Mycommandenumero);
            }
        }
   
        /// <summary>
        /// A product change first rebuilds the formula list for it; a value of zero or less empties
        /// the list. Then it notifies and stores the product on the entity.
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
                if (_Myproduitid > 0)
                {
                    getnomenclature(_Myproduitid);
                }
                else
                {
                    getnomenclature(null);
                }
                this.RaisePropertyChanged<fichesuiveuseViewModel, long>(x => x.Myproduitid);
                Entity.produitid = Myproduitid;
            }
        }




        /// <summary>
        /// Receives the selection from an asynchronous lookup as a DevExpress thread-safe proxy.
        /// Its OriginalRow is the client row. A null value clears Selectedclient.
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
                this.RaisePropertyChanged<fichesuiveuseViewModel, object>(x => x.Selectedclient2);
                if (value != null)
                {
                    // The hard cast assumes the lookup only supplies proxies. Any other object
                    // type throws here.
                    ReadonlyThreadSafeProxyForObjectFromAnotherThread selectNetwork = (ReadonlyThreadSafeProxyForObjectFromAnotherThread)value;
                    if (selectNetwork.OriginalRow != null)
                    {
                        Selectedclient = (client)selectNetwork.OriginalRow;

                    }
                    else
                    {
                        Selectedclient = null;
                    }
                    return;
                }
                if (Selectedclient != value)

                {
                    Selectedclient = null;
                }
            }
        }


        /// <summary>
        /// Forwards a non-null product to SelectedProduct. A null value clears it.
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
                this.RaisePropertyChanged<fichesuiveuseViewModel, produit>(x => x.SelectedProduct2);
                if (value != null)
                {
                    SelectedProduct = value;
                    return;
                }
                if (SelectedProduct != value)
                {
                    SelectedProduct = null;
                }
            }
        }

        /// <summary>
        /// Raises a change on every set, even when the product is the same.
        /// </summary>
        public produit SelectedProduct
        {
            get { return selectedProduct; }
            set
            {
                if (selectedProduct != value)
                {
                    selectedProduct = value;

                }
                this.RaisePropertyChanged<fichesuiveuseViewModel, produit>(x => x.SelectedProduct);
            }
        }


        public client Selectedclient
        {
            get { return selectedclient; }
            set
            {
                if (selectedclient == value)
                {
                    return;
                }
                selectedclient = value;

                this.RaisePropertyChanged<fichesuiveuseViewModel, client>(x => x.Selectedclient);
            }
        }

        public ccommande Selectedcc
        {
            get { return selectedcc; }
            set
            {
                if (selectedcc == value)
                {
                    return;
                }
                selectedcc = value;

                this.RaisePropertyChanged<fichesuiveuseViewModel, ccommande>(x => x.Selectedcc);
            }
        }



        /// <summary>
        /// On a new sheet, choosing a formula sets the unit quantity from the formula and fills the
        /// client from it when none is set. Saved sheets keep their values.
        /// </summary>
        public nomenclature Selectednomenclature
        {
            get { return selectednomenclature; }
            set
            {
                if (selectednomenclature == value)
                {
                    return;
                }
                selectednomenclature = value;

                this.RaisePropertyChanged<fichesuiveuseViewModel, nomenclature>(x => x.Selectednomenclature);
                if (IsNew() && Selectednomenclature != null)
                {
                    Myqteunitaire = Selectednomenclature.qteunitaire;
                    this.RaisePropertyChanged<fichesuiveuseViewModel, decimal>(x => x.Myqteunitaire);
                    if(!Myclientid.HasValue)
                    {
                        Myclientid = Selectednomenclature.clientid;
                    }
                }
            }
        }

        public etatfichesuiveuse Selectedetat
        {
            get { return selectedetat; }
            set
            {
                if (selectedetat == value)
                {
                    return;
                }
                selectedetat = value;

                this.RaisePropertyChanged<fichesuiveuseViewModel, etatfichesuiveuse>(x => x.Selectedetat);
            }
        }


        /// <summary>
        /// The product query closes over typeproduitid, so the product type filter is the value
        /// current when the lookup is built or refreshed.
        /// </summary>
        public IEntitiesViewModel<produit> LookUpproduits
        {
            get { return GetLookUpEntitiesViewModel<fichesuiveuseViewModel, produit, long>(x => x.LookUpproduits, x => x.produits, query => produit.GetProduitInfo4(query, typeproduitid, null)); }
        }
        /// <summary>
        /// Loaded once from mycontext on first read and kept until it is replaced.
        /// </summary>
        public ObservableCollection<etatfichesuiveuse> LookUpetat
        {
            get
            {
                if (_LookUpetat == null)
                {
                    _LookUpetat = new ObservableCollection<etatfichesuiveuse>(mycontext.etatfichesuiveuses);
                }
                return _LookUpetat;
            }
            set
            {
                _LookUpetat = value;
                this.RaisePropertyChanged<fichesuiveuseViewModel, ObservableCollection<etatfichesuiveuse>>(x => x.LookUpetat);
            }
        }

        /// <summary>
        /// Lazy load like LookUpetat. A failure returns null rather than throwing into the binding.
        /// </summary>
        public ObservableCollection<unitevente> Lookupunitevente
        {
            get
            {
                try { 
                if (_Lookupunitevente == null)
                {
                    _Lookupunitevente = new ObservableCollection<unitevente>(mycontext.uniteventes);
                }
                return _Lookupunitevente;
                   }
                catch (Exception ex)
                {
                }

                return null;
            }
            set
            {
                _Lookupunitevente = value;
                this.RaisePropertyChanged<fichesuiveuseViewModel, ObservableCollection<unitevente>>(x => x.Lookupunitevente);
            }
        }



        /// <summary>
        /// Reads the order line without tracking to show its order number. For new sheets it also
        /// copies nbrunite into both sales quantities. The sales unit is copied for every sheet.
        /// </summary>
        private void showinfocommande(long detccid)
        {
            try
            {
                if (detccid <= 0)
                    return;
                var myformuleInfo = detcc.GetProduitInfo(mycontext.detccs.AsNoTracking().Where(x => x.detccid == detccid)).FirstOrDefault();
                Mycommandenumero=myformuleInfo.ccommande.ccommandenumero.ToString() ;
                this.RaisePropertyChanged< fichesuiveuseViewModel, string>(x => x.Mycommandenumero);
                if (IsNew())
                {                
                    Myqtevente = myformuleInfo.nbrunite;
                    Myqteventereel = myformuleInfo.nbrunite;

                }
                Myuniteventeid = myformuleInfo.uniteventeid;
            }
            catch (Exception ex)
            {
                DXMessageBox.Show(ex.Message);

            }

        }


        /// <summary>
        /// Fills a sheet from an order line: order, line, product, client, sales unit and the
        /// remaining quantity. A missing line throws on the null result, and the error is shown.
        /// </summary>
        private void getcommande(long detccid)
        {
            try
            {
                if (detccid <= 0)
                    return;
                var myformuleInfo = detcc.GetProduitInfo(mycontext.detccs.AsNoTracking().Where(x => x.detccid == detccid)).FirstOrDefault();
                Myccid=myformuleInfo.ccommandeid ;
                Mydetccid = myformuleInfo.detccid;

                Mycommandenumero = myformuleInfo.ccommande.ccommandenumero.ToString();
                this.RaisePropertyChanged<fichesuiveuseViewModel, string>(x => x.Mycommandenumero);
                // Remaining quantity is ordered minus produced. For example, 500 − 320 = 180. When
                // production exceeds the order, as in 500 − 620, the full 500 is used instead.
                var mylaqte = myformuleInfo.qte - myformuleInfo.qteprod;
                if (mylaqte < 0)
                    mylaqte = myformuleInfo.qte;
                Myqte = mylaqte;

                Myqtevente = myformuleInfo.nbrunite;
                Myqteventereel = myformuleInfo.nbrunite;
                Myuniteventeid = myformuleInfo.uniteventeid;
                // Goes through the product setter, so the formula list is rebuilt for the order's
                // product.
                Myproduitid = myformuleInfo.produitid;
                Myclientid = myformuleInfo.ccommande.clientid;
                this.RaisePropertyChanged<fichesuiveuseViewModel, decimal>(x => x.Myqtevente);
                this.RaisePropertyChanged<fichesuiveuseViewModel, decimal>(x => x.Myqteventereel);
            }
            catch (Exception ex)
            {
                DXMessageBox.Show(ex.Message);

            }

        }

        /// <summary>
        /// Builds LookUpnomenclatures2 in memory from the formula lookup, or from all database
        /// formulas when the lookup is empty. It keeps the formulas of the given product. New
        /// sheets also exclude blocked formulas.
        /// </summary>
        private void getnomenclature(object myprod)
        {
            try
            {
                if (LookUpnomenclatures == null)
                {
                    _LookUpnomenclatures2 = null;

                }
                else

                    if (myprod != null)
                {
                    var naedll = LookUpnomenclatures.Entities;
                    if (naedll.Count == 0)
                    {
                        naedll = new ObservableCollection<nomenclature>(mycontext.nomenclatures);
                    }
                    if (IsNew())
                    {
                        _LookUpnomenclatures2 = naedll.Where(x => x.produitid == (long)myprod&&!x.isbloque).AsQueryable();
                    }
                    else
                    {
                        _LookUpnomenclatures2 = naedll.Where(x => x.produitid == (long)myprod).AsQueryable();
                    }
                }
                else
                {
                    _LookUpnomenclatures2 = null;
                }
                this.RaisePropertyChanged<fichesuiveuseViewModel, IQueryable<nomenclature>>(x => x.LookUpnomenclatures2);

            }
            catch (Exception ex)
            {
            }
        }
        /// <summary>
        /// The formula choices for the current product. SaveCore also searches it when rescaling.
        /// </summary>
        public IQueryable<nomenclature> LookUpnomenclatures2
        {
            get { return _LookUpnomenclatures2; }
            set
            {
                _LookUpnomenclatures2 = value;
                this.RaisePropertyChanged<fichesuiveuseViewModel, IQueryable<nomenclature>>(x => x.LookUpnomenclatures2);
            }
        }

        public IEntitiesViewModel<nomenclature> LookUpnomenclatures
        {
            get { return GetLookUpEntitiesViewModel<fichesuiveuseViewModel, nomenclature, int>(vm => vm.LookUpnomenclatures, context => context.nomenclatures); }
        }


        public List<detcc> LookUpccommandes
        {
            get { return _LookUpccommandes; }
            set
            {
                _LookUpccommandes = value;
                this.RaisePropertyChanged<fichesuiveuseViewModel, List<detcc>>(x => x.LookUpccommandes);
            }
        }




        /// <summary>
        /// Opens the order-line picker, filtered by product and client (0 when no client is set).
        /// It is blocked for confirmed sheets and when an order id was passed at construction.
        /// </summary>
        [Command]
        public void Addcommande(object obj)
        {
            try
            {
                if(notchangeof)
                {
                    return;
                }
                if (this.Entity.confirme)
                {
                    return;
                }


                long cltid = 0;
                if(Myclientid.HasValue)
                {
                    cltid=Myclientid.Value;
                }


                affectccprodView vv = new affectccprodView(this, Myproduitid,cltid);
                vv.ShowDialog();
            }
            catch (Exception ex)
            {
            }
        }
   
        /// <summary>
        /// Takes a chosen order line id. The Mydetccid setter already loads the order info, so the
        /// same assignment inside getcommande finds the value unchanged and returns early.
        /// </summary>
        public void affectccommande(long ccid)
        {
            try
            {
                Mydetccid = ccid;
                getcommande(ccid);
            }
            catch (Exception ex)
            {
            }
        }

        public IEntitiesViewModel<client> LookUpclients
        {
            get { return GetLookUpEntitiesViewModel<fichesuiveuseViewModel, client, long>(vm => vm.LookUpclients, context => context.clients); }
        }




        /// <summary>
        /// Opens an existing product or client document from a FindCommandParameters argument. A
        /// zero id or another model name does nothing, and a wrong argument type throws into the
        /// catch.
        /// </summary>
        public void EditDocument(object arg)
        {
            try
            {
                if (arg == null)
                    return;
                var arg2 = arg as FindCommandParametersConverter.FindCommandParameters;
                if (arg2.Myid == 0)
                    return;
                switch (arg2.Mymodel)
                {
                    case "produit":
                        DocumentManagerService.ShowExistingEntityDocument<produit, long>(this, arg2.Myid);

                        break;
                    case "client":
                        DocumentManagerService.ShowExistingEntityDocument<client, long>(this, arg2.Myid);

                        break;
                }
            }
            catch (Exception ex)
            {

            }
        }
        /// <summary>
        /// Opens a tab for a new product, client, formula or sheet, each with a private unit of
        /// work and this view model as parent. For a new sheet this view is closed first, and the
        /// new sheet and formula inherit the current product type.
        /// </summary>
        public void CreateDocument(object arg)
        {
            try
            {
                string docid = "produitViewNew";

                DevExpress.Mvvm.ViewModel.ViewModelInitInfo info = new DevExpress.Mvvm.ViewModel.ViewModelInitInfo()
                { UnitOfWorkPolicy = DevExpress.Mvvm.ViewModel.UnitOfWorkPolicy.PrivateUnitOfWork, UnitOfWorkFactory = null, IsSharedTreeRoot = false };
                switch (arg as string)
                {
                    case "produit":
                        ProduitViewModel myvm = ProduitViewModel.Create(null, info, docid, null,1,false);
                        myvm.ParentViewModel = this;
                        DevAVDbViewModel.DefaultMenu.Adddetail(new TabItem(new produitView(0) { DataContext = myvm }, "Nouveau Produit", docid, null));
                        break;
                    case "client":
                        docid = "clientViewNew";
                        info = new DevExpress.Mvvm.ViewModel.ViewModelInitInfo()
                        { UnitOfWorkPolicy = DevExpress.Mvvm.ViewModel.UnitOfWorkPolicy.PrivateUnitOfWork, UnitOfWorkFactory = null, IsSharedTreeRoot = false };

                        clientViewModel myvmq = clientViewModel.Create(null, info, docid);
                        myvmq.ParentViewModel = this;
                        DevAVDbViewModel.DefaultMenu.Adddetail(new TabItem(new clientView(0, null) { DataContext = myvmq }, "Nouveau Client", docid, null));
                        break;
                    case "nomenclature":
                        docid = "nomenclatureNew";

                        info = new DevExpress.Mvvm.ViewModel.ViewModelInitInfo()
                        { UnitOfWorkPolicy = DevExpress.Mvvm.ViewModel.UnitOfWorkPolicy.PrivateUnitOfWork, UnitOfWorkFactory = null, IsSharedTreeRoot = false };
                        nomenclatureViewModel mynon = nomenclatureViewModel.Create(null, info, docid);
                        mynon.ParentViewModel = this;
                        mynon.Mytypeprodid = Mytypeprodid;
                        DevAVDbViewModel.DefaultMenu.Adddetail(new TabItem(new nomenclatureView () { DataContext = mynon }, "Nouveau Formule", docid, null));
                        break;
                    case "fichesuiveuse":
                         MyClose();
                        docid = "fichesuiveuseNew";

                        info = new DevExpress.Mvvm.ViewModel.ViewModelInitInfo()
                        { UnitOfWorkPolicy = DevExpress.Mvvm.ViewModel.UnitOfWorkPolicy.PrivateUnitOfWork, UnitOfWorkFactory = null, IsSharedTreeRoot = false };
                        fichesuiveuseViewModel mype = Create(null, info, docid);
                        mype.ParentViewModel = this;
                        mype.Mytypeprodid = Mytypeprodid;
                        var ttpe = new TabItem(new fichesuiveuseView () { DataContext = mype }, "Nouveau Fiche Suiveuse", docid, null);
                        DevAVDbViewModel.DefaultMenu.Adddetail(ttpe);
                        break;

                }


            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }


        /// <summary>
        /// Prints by code: 1, 3 and 4 are sheet layouts, 5 is costs, 6 is the production file and
        /// 77 opens a barcode window. Any other code does nothing.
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
                        case "1":
                            mycalcul.PrintMyFicheSuiveuse(Entity, "fichesuiveuse",Filed_name,Sort_type);
                            break;
                        case "2":
                            // Before printing code 2, lots are regenerated for unconfirmed sheets
                            // when lotprodauto is set. The line frame is then reloaded to show the
                            // new lots.
                            if (mydbinit.lotprodauto && !Entity.confirme)
                            {
                                Genererlot(0, Mynomenclatureid);
                            }
                            mycalcul.PrintMyFicheSuiveuse(Entity, "demande_de_sortie",Filed_name,Sort_type);
                            if (mydbinit.lotprodauto && !Entity.confirme)
                            {
                                Loadeddetail = false;
                                EditOrder(0);
                                }
                            break;
                        case "3":
                            mycalcul.PrintMyFicheSuiveuse(Entity, "fichesuiveuse2",Filed_name,Sort_type);
                            break;
                        case "4":
                            mycalcul.PrintMyFicheSuiveuse(Entity, "fichesuiveuse3",Filed_name,Sort_type);
                            break;

                        case "5":
                            mycalcul.PrintMyFicheSuiveuseCout(Entity);
                            break;
                        case "6":
                            mycalcul.PrintMydossierfabrication(Entity);
                            break;
                        case "77":
                            barcodeessaiView pv = new barcodeessaiView(Entity);
                            pv.Show();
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
        /// Constructor prefill ids. They are applied to new sheets only.
        /// </summary>
        private long? initcltid;
        private long? initccid;
        private long? initdetplanningid;
        private ObservableCollection<unitevente> _Lookupunitevente;
        private IQueryable<nomenclature> _LookUpnomenclatures2;

        private List<detcc> _LookUpccommandes;
        private bool _detvisible;
        private int _Mytypeprodid;
        private int _TabIndex;
        /// <summary>
        /// Previous quantities compared in SaveCore. For existing sheets they are reloaded from the
        /// database before the comparison.
        /// </summary>
        private decimal ancienqte;
        private decimal myqte;
        private decimal ancienqtereel;
        private decimal myqtereel;
        private int? _Myuniteventeid;
        private decimal _Myqtevente;
        private decimal _Myqteventereel;

        private ObservableCollection<configfichesuiveuse> _LookupDirectives;
        private configfichesuiveuse selecteddirectives;

        private int myDirectivesid;

        /// <summary>
        /// Set by loadFrame and used by EditOrder code 2.
        /// </summary>
        public Frame myFrame;

        private int mynomenclatureid;
        private long? mydetplanningid;
        private long? mydetccid;
        private long? _Mypcommandeid;
        private long? myccid;
        private int _Myetatid;

        private long? myclientid;
        private string _Mycommandenumero;
        private long _Myproduitid;
        private object selectedclient2;
        private produit selectedProduct2;
        private produit selectedProduct;
        private client selectedclient;
        private ccommande selectedcc;
        private nomenclature selectednomenclature;
        private etatfichesuiveuse selectedetat;
        private ObservableCollection<etatfichesuiveuse> _LookUpetat;

        #endregion
    }
}
