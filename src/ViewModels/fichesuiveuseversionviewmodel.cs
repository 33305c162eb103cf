/*
 * Edits a single fichesuiveuseversion record and its detail rows through the inherited
 * SingleObjectViewModel, using a long key and the IdepartmentContextUnitOfWork. When the entity
 * changes, its quantity, client, product and nomenclatureessai id are copied into view-model
 * properties, and SaveCore writes the selections back before it saves. Copier replaces this
 * record's detail rows with those of MyCurrentEssai. Confirme turns the record into a new produit
 * with a nomenclature and nomenclaturedet rows. A quantity change on a saved record rescales the
 * detail quantities through Genererlot. Those three commands read through mycontext but write
 * through a fresh departmentContext inside an explicit transaction. EditOrder opens the detail
 * frame only after ViewLoaded has set Loadedcommande.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using DevExpress.Mvvm;
using DevExpress.Mvvm.DataAnnotations;
using DevExpress.Mvvm.DataModel;
using DevExpress.Mvvm.POCO;
using DevExpress.Mvvm.ViewModel;
using System.Windows;
using Galvalia.Model;
using System.IO;
using Microsoft.EntityFrameworkCore;
using Galvalia.departmentContextDataModel;
using Microsoft.EntityFrameworkCore.Storage;
using System.Collections.ObjectModel;
using System.IO.Compression;
using System.Data;
using System.Windows.Controls;
using Galvalia.Common;
using Galvalia.Views;

namespace Galvalia.ViewModels
{
    /// <summary>
    /// The generic arguments fix the entity type, its long key and the unit-of-work type. The base
    /// constructor receives the fichesuiveuseversions collection selector and the numero selector.
    /// </summary>
    public class fichesuiveuseversionViewModel : Galvalia.Common.SingleObjectViewModel<Galvalia.Model.fichesuiveuseversion, long, departmentContextDataModel.IdepartmentContextUnitOfWork>
    {
        /// <summary>
        /// Set on the first OnLoaded call, so the guarded block runs once for each instance even if
        /// the view is loaded again.
        /// </summary>
        bool _isloaded;


        public WindowState WindowState { get; set; }

       [Command]
        public void Print()
        {
       
        }
        private bool _detvisible;
         /// <summary>
         /// This is the id passed to Create, where 0 means none. Only Gettab reads it, to preselect
         /// a formula. It is separate from mynomenclatureessaiid, which mirrors the loaded entity.
         /// </summary>
         int nomenclatureessaiid;

        int _TabIndex;

        /// <summary>
        /// ViewModelSource.Create builds the DevExpress POCO runtime descendant. That descendant
        /// turns the [Command] methods into commands and can call the protected constructor.
        /// </summary>
        public static fichesuiveuseversionViewModel Create(IUnitOfWorkFactory<IdepartmentContextUnitOfWork> unitOfWorkFactory = null, ViewModelInitInfo parametre = null, string docid = null,int nomenclatureessaiid=0)
        {
            return ViewModelSource.Create(() => new fichesuiveuseversionViewModel(unitOfWorkFactory, parametre, docid, nomenclatureessaiid));
        }
        /// <summary>
        /// Starts as true before any entity is loaded. OnEntityChanged then replaces it with
        /// IsNew() for each loaded record.
        /// </summary>
        bool _Mystate=true;
        /// <summary>
        /// A null factory falls back to UnitOfWorkSource.GetUnitOfWorkFactory(). OnParameterChanged
        /// runs before Docid and nomenclatureessaiid are assigned, so an override that reads them
        /// here sees their defaults.
        /// </summary>
        protected fichesuiveuseversionViewModel(IUnitOfWorkFactory<IdepartmentContextUnitOfWork> unitOfWorkFactory = null, ViewModelInitInfo parametre = null, string docid = null, int nomenclatureessaiid=0) : base(unitOfWorkFactory ?? UnitOfWorkSource.GetUnitOfWorkFactory(), x => x.fichesuiveuseversions, x => x.numero)
        {
        

            OnParameterChanged(parametre);
            this.Docid = docid;
            this.nomenclatureessaiid = nomenclatureessaiid;


        }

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
            catch (Exception)
            {

            }

        }

        /// <summary>
        /// Raises PropertyChanged on every assignment, even when the value is unchanged.
        /// </summary>
        public bool Mystate
        {
            get { return _Mystate; }
            set
            {
                _Mystate = value;
                this.RaisePropertyChanged(vm => vm.Mystate);
            }
        }

      

        protected override void OnParameterChanged(object parameter)
        {
            base.OnParameterChanged(parameter);


        }
        /// <summary>
        /// This setter and the TabIndex setter raise no PropertyChanged, so bindings do not see
        /// values assigned from code.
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
        public int TabIndex
        {
            get { return _TabIndex; }
            set { _TabIndex = value; }
        }

        /// <summary>
        /// Reloads the current record by its id through the base LoadEntityByKey. Any failure is
        /// swallowed, including a null Entity, and the old state is kept.
        /// </summary>
        public void myrefresh()
        {
            try
            {
                LoadEntityByKey(Entity.fichesuiveuseversionid);
            }
            catch (Exception)
            {

            }
        }

       
        /// <summary>
        /// The quantity as edited in the view. It is kept apart from Entity.qte so that SaveCore
        /// can detect a change.
        /// </summary>
        decimal myqte;
        /// <summary>
        /// Holds Entity.qte as it was before the latest Myqte edit. SaveCore compares it with Myqte
        /// to decide whether a saved record's quantity changed.
        /// </summary>
        decimal ancienqte;
        public decimal Myqte
        {
            get { return myqte; }
            set
            {
                // Only a real change does anything. With Entity.qte at 100 and the user typing
                // 120, ancienqte becomes 100 and Entity.qte becomes 120. A second edit to 130
                // before saving makes ancienqte 120, because Entity.qte was already overwritten.
                if (myqte != value)
                {
                    myqte = value;
                    this.RaisePropertyChanged(x => x.Myqte);
                    ancienqte = Entity.qte;
                    Entity.qte = value;
                   
                }
            }
        }

        protected override void OnEntityChanged()
        {
            base.OnEntityChanged();
            // Only records that already have a primary key are mirrored into the view-model
            // properties. A blank new entity skips this whole block.
            if (Entity != null && Repository.HasPrimaryKey(Entity))
            {
                Mystate = IsNew();
                this.RaisePropertyChanged(vm => vm.Mystate);
                // On the first load this returns without navigating, because Loadedcommande is
                // still false until ViewLoaded runs.
                EditOrder(0);



                // Nullable ids are mapped to 0 when empty, since Myclientid and Myproductid are
                // non-nullable longs.
                if (Entity.clientid!=null)
                { Myclientid = (long)Entity.clientid; }
                else
                { Myclientid=0;}

                // Setting Myqte to the loaded quantity also sets ancienqte to it, so SaveCore sees
                // no change until the user edits the quantity.
                Myqte = Entity.qte;
                // The Myproductid setter also rebuilds LookUpnomenclatures2 for this product.
                if (Entity.produitid != null)
                {Myproductid = (long)Entity.produitid;
                   
                }
                else
                    Myproductid = 0;

                // LookUpEssais filters on this value the first time it is read.
                Mynomenclatureessaiid = Entity.nomenclatureessaiid;
               

                this.RaisePropertyChanged(x => x.Entity);
            }

        }

        /// <summary>
        /// Assigning null and then the same object makes the Entity setter see two real changes.
        /// Bindings to Entity refresh even though the object is unchanged, and
        /// RaisePropertiesChanged then refreshes every other property.
        /// </summary>
        void ChildViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            var e_copy = Entity;
            Entity = null;
            Entity = e_copy;
            this.RaisePropertiesChanged();
        }


        [Command]
        public void Gettab(object obj)
        {
            try
            {

                // Uses the id given to Create, not the entity's own value, to preselect a formula
                // when the sheet is opened from one.
                if (nomenclatureessaiid > 0)
                {
                    // If Entity is still null, LookUpnomenclatureessais returns null and this
                    // query throws. The exception is swallowed and nothing is preselected.
                    var myessai = LookUpnomenclatureessais.Where(x => x.nomenclatureessaiid == nomenclatureessaiid).FirstOrDefault();
                    if (myessai != null)
                    {
                        Mynomenclatureessaiid = nomenclatureessaiid;
                        this.RaisePropertyChanged(x => x.Mynomenclatureessaiid);
                        // The Selectednomenclatureessai setter also reloads LookUpEssais for this
                        // formula.
                        Selectednomenclatureessai = myessai;
                        this.RaisePropertyChanged(x => x.Selectednomenclatureessai);
                        // The Myqte setter copies the formula's quantity into Entity.qte as well.
                        Myqte = myessai.qte;
                        this.RaisePropertyChanged(x => x.Myqte);
                    }
                }


               




            }
            catch (Exception)
            {

            }

        }

        [Command]
        public void ViewClose(object obj)
        {

            // Close is inherited from the base view model.
            Close();
          
        
        }


        /// <summary>
        /// Copies the detail rows of the record held in MyCurrentEssai into this record, replacing
        /// this record's own rows. A new record is saved first so that it has an id to attach the
        /// copies to. The quantity is then aligned with the source.
        /// </summary>
        [Command]
        public void Copier()
        {
            try
            {
                if (MyCurrentEssai == null)
                    return;

                if (DXMessageBox.Show("Confirmation", "Vous souhaitez Copier l'essai?", MessageBoxButton.YesNo) == MessageBoxResult.Yes)
                {
                    // A new record has no id yet. Saving it with the source's quantity gives
                    // Entity.fichesuiveuseversionid a value for the delete and the inserts below.
                    if (IsNew())
                    {
                        Myqte = MyCurrentEssai.qte;
                        SaveCore();

                    }

                    // This query is deferred. It runs when the loop enumerates it, on mycontext's
                    // connection rather than the transaction's context.
                    var my = mycontext.fichesuiveuseversiondets.Where(x => x.fichesuiveuseversionid == MyCurrentEssai.fichesuiveuseversionid);


                    using (var context = new departmentContext())

                    {
                        try
                        {
                            var transaction = context.Database.BeginTransaction();
                            // EF Core sends the {0} placeholder as a parameter. Deleting first
                            // makes the copy replace the existing rows instead of adding to them.
                            context.Database.ExecuteSqlRaw("delete from fichesuiveuseversiondets where fichesuiveuseversionid={0}", Entity.fichesuiveuseversionid);
                            foreach (var detail in my)
                            {

                                // Only the listed columns are copied. Any other detail column,
                                // such as qtereel, keeps its default on the new rows.
                                context.fichesuiveuseversiondets.Add(new fichesuiveuseversiondet
                                {
                                    fichesuiveuseversionid = Entity.fichesuiveuseversionid,
                                    produitid=detail.produitid,
                                    echantillonid = detail.echantillonid,
                                    qte = detail.qte,
                                    pourcentage = detail.pourcentage,
                                    cout=detail.cout,
                                    phaseproductionid = detail.phaseproductionid,
                                    priorite=detail.priorite
                                   
                                });
                            }


                            // The inserts are flushed inside the transaction, and
                            // CommitTransaction then commits the transaction begun on this
                            // context's Database.
                            context.SaveChanges();
                            context.Database.CommitTransaction();
                            // Clearing the flag lets the next EditOrder(0) navigate again, so the
                            // detail frame shows the copied rows.
                            Loadeddetail = false;
                            // Example: the source has qte 50 and this record has 40. Myqte becomes
                            // 50 and SaveCore asks for confirmation. On Yes, Genererlot rescales
                            // the copied rows by their percentages and SaveCore reopens the
                            // details itself.
                            if (MyCurrentEssai.qte != Myqte)
                            {
                                Myqte = MyCurrentEssai.qte;
                                SaveCore();
                            }
                            else
                                EditOrder(0);

                        }
                        catch (Exception)
                        {

                            // Any failure undoes both the delete and the inserts. The exception is
                            // not reported.
                            context.Database.RollbackTransaction();
                        }
                    }

                }




            }
            catch (Exception)
            {

            }

        }

        /// <summary>
        /// Creates a sale produit with a nomenclature named version1 from this record. Each detail
        /// row becomes a nomenclaturedet line; sample rows first become new produit rows and are
        /// marked confirmed. The formula and the sheet are then flagged as confirmed. Every
        /// database write happens in one transaction on a fresh context.
        /// </summary>
        [Command]
        public void Confirme()
        {
            // Created before the try, so the finally block disposes it on every path, including
            // the early returns.
            MySplashScreen splash = new MySplashScreen();

            try
            {

                // An already confirmed sheet returns at once, so confirming twice creates nothing.
                if (Entity.confirme)
                    return;

                // At most one sheet per nomenclatureessaiid may be confirmed. Any other confirmed
                // sheet for the same formula blocks this one.
                if (mycontext.fichesuiveuseversions.Where(x => x.nomenclatureessaiid == Entity.nomenclatureessaiid && x.fichesuiveuseversionid != Entity.fichesuiveuseversionid && x.confirme == true).FirstOrDefault() != null)
                {
                    DXMessageBox.Show("Erreur", "Un autre essai est déja confirmé");
                    return;
                }


                    if (DXMessageBox.Show("Confirmation", "Vous souhaitez Confirmer l'essai?", MessageBoxButton.YesNo) == MessageBoxResult.Yes)
                {
                    // The splash is shown only after the user answers Yes.
                    splash.Show();
                    // Deferred: read through mycontext when the loop below enumerates it.
                    var my = mycontext.fichesuiveuseversiondets.Where(x => x.fichesuiveuseversionid == Entity.fichesuiveuseversionid);
                    var listechantillon = new List<echantillon>();
                    // All samples are loaded into memory once, so each detail row is matched
                    // without a query per row.
                    listechantillon=mycontext.echantillons.ToList();


                    using (var context = new departmentContext())

                    {
                        try
                        {
                           
                                var transaction = context.Database.BeginTransaction();

                           // A product code is generated for each product created. A sample's code
                           // is read through this transaction, so it follows the products already
                           // inserted here. Each new product is read back as the newest row with its
                           // code to get its generated id.
                           var NewCode = produit.Getcode(mycontext.produits, "", 0, 0, "", "", 0, "", 0, "");

                                // The typeproduitid value 3 matches the filter on LookUpproduits,
                                // so the created product appears in that lookup.
                                context.produits.Add(new produit
                                {
                                    produitlibelle = Entity.libelle,
                                    produitcode = NewCode,
                                    typeproduitid = 3,
                                    isvente=true

                                });
                                context.SaveChanges();
                                // The read goes through the same context and transaction, so it
                                // finds the row just inserted. If nothing is found, the
                                // transaction is rolled back and the method returns without a
                                // message.
                                produit produitcree = context.produits.Where(x => x.produitcode == NewCode).FirstOrDefault();
                            if (produitcree == null)
                            {
                                context.Database.RollbackTransaction();
                                return;

                            }
                            // The label is a fixed literal, so every confirmed sheet produces a
                            // nomenclature with this same libelle.
                            var mynomenext = "version1";
                            context.nomenclatures.Add(new nomenclature
                                {
                                    produitid = produitcree.produitid,
                                    qte = Entity.qte,
                                    libelle= mynomenext,
                                    ph= Entity.ph,
                                    modeoperatoire=Entity.modeoperatoire,
                                    description=Entity.description,
                                
                                });

                            context.SaveChanges();
                            // The product was created in this transaction, so the only
                            // nomenclature with its id is the one just added.
                            nomenclature mynom = context.nomenclatures.Where(x => x.produitid == produitcree.produitid).FirstOrDefault();
                            if (mynom == null)
                            {
                                context.Database.RollbackTransaction();
                                return;

                            }

                            foreach (fichesuiveuseversiondet cc in my)
                            {
                                // A row with a sample id is handled as a sample even when it also
                                // carries a produitid. A row with neither id adds no line.
                                if (cc.echantillonid != null)
                                {

                                    // If the sample is missing from the list, mfg is null and the
                                    // next uses of it throw. The catch then rolls back the whole
                                    // confirmation.
                                    echantillon mfg = listechantillon.Where(x=>x.echantillonid==cc.echantillonid).FirstOrDefault();
                                    var NewCodeprod = produit.Getcode(context.produits, "", 0, 0, "", "", 0, "", 0, "");
                                    context.produits.Add(new produit
                                    {
                                        produitlibelle = mfg.libelle,
                                        produitcode = NewCodeprod,
                                        typeproduitid = 1,
                                        fournisseurid= mfg.fournisseurid,
                                        reference= mfg.reference,
                                        isvente=false

                                    });
                                    context.SaveChanges();
                                    produit mypp = context.produits.Where(x => x.produitcode == NewCodeprod).OrderByDescending(x => x.produitid).FirstOrDefault();
                                    if (mypp == null)
                                    {
                                        context.Database.RollbackTransaction();
                                        return;

                                    }



                                    // Raw SQL runs at once on this context's connection inside the
                                    // open transaction. It marks the sample confirmed and links it
                                    // to the product just made from it.
                                    context.Database.ExecuteSqlRaw("update  echantillons set confirme='True',produitid={0} where echantillonid={1}", mypp.produitid, mfg.echantillonid);



                                    // Quantity, percentage, cost, phase and priority are carried
                                    // over from the detail row onto the new line.
                                    context.nomenclaturedets.Add(new nomenclaturedet
                                    {
                                        nomenclatureid = mynom.nomenclatureid,
                                        produitid = mypp.produitid,
                                        qte = cc.qte,
                                        pourcentage = cc.pourcentage,
                                        cout = cc.cout,
                                        phaseproductionid = cc.phaseproductionid,
                                        priorite = cc.priorite

                                    });


                                }
                                else if (cc.produitid != null)
                                {
                                    // A row that names an existing product reuses that product
                                    // directly, and no new product is created.
                                    context.nomenclaturedets.Add(new nomenclaturedet
                                    {
                                        nomenclatureid = mynom.nomenclatureid,
                                        produitid = (long)cc.produitid,
                                        qte = cc.qte,
                                        pourcentage = cc.pourcentage,
                                        cout = cc.cout,
                                        phaseproductionid = cc.phaseproductionid,
                                        priorite = cc.priorite

                                    });
                                }

                            }

                          
                            
                            // A single SaveChanges flushes every nomenclaturedet added in the
                            // loop.
                            context.SaveChanges();

                            // Together with the check at the top, this flag marks the formula as
                            // having its one confirmed sheet.
                            context.Database.ExecuteSqlRaw("update  nomenclatureessais set confirme='True' where nomenclatureessaiid={0}", Entity.nomenclatureessaiid);


                          

                            // The sheet's own confirmed flag is saved in the same transaction. A
                            // failed transaction therefore leaves the sheet unconfirmed.
                            var mysheet = context.fichesuiveuseversions.Where(x => x.fichesuiveuseversionid == Entity.fichesuiveuseversionid).FirstOrDefault();
                            if (mysheet != null)
                            {
                                mysheet.confirme = true;
                                context.SaveChanges();
                            }
                            // Only after the commit is the in-memory entity flagged. SaveCore then
                            // saves it through the view model's own unit of work. Because confirme
                            // is already true, SaveCore refuses to save if the quantity was edited
                            // but not yet saved.
                            context.Database.CommitTransaction();
                            Entity.confirme = true;
                            SaveCore();
                            splash.Close();
                            // Shown only when every step committed. The failure paths above show
                            // no message.
                            DXMessageBox.Show("Confirmation Effectuée avec succès");

                        }
                        catch (Exception)
                        {

                            // Undoes every product, nomenclature, sample update and flag written
                            // in this transaction. The exception is not reported.
                            context.Database.RollbackTransaction();
                        }
                    }

                }




            }
            catch (Exception)
            {


                return;
            }
            finally
            {
                // Runs on every exit, including the early returns and the swallowed exceptions.
                splash.Dispose();
                splash.Close();
            }

        }

      
        /// <summary>
        /// The source record for Copier. Copier returns at once while this is null.
        /// </summary>
        Galvalia.Model.fichesuiveuseversion myCurrentEssai;

        public Galvalia.Model.fichesuiveuseversion MyCurrentEssai
        {
            get { return myCurrentEssai; }
            set
            {
                // Reference comparison: assigning the same object raises no notification.
                if (myCurrentEssai == value) return;
                myCurrentEssai = value;
                this.RaisePropertyChanged(x => x.MyCurrentEssai);
            }
        }
     
        /// <summary>
        /// A cache of the sheets that share mynomenclatureessaiid. It stays null until Entity is
        /// loaded and the id is above 0. Otherwise it is built on the first read or replaced by the
        /// Selectednomenclatureessai setter.
        /// </summary>
        List<fichesuiveuseversion> _LookUpEssais = null;
        public List<fichesuiveuseversion> LookUpEssais
        {
            get
            {
                if (_LookUpEssais == null && Entity != null && mynomenclatureessaiid> 0)
                    _LookUpEssais = (from n in mycontext.fichesuiveuseversions
                                     where
                                     n.nomenclatureessaiid == mynomenclatureessaiid
                                     select n).ToList();
                return _LookUpEssais;
            }
            set
            {
                _LookUpEssais = value;
                this.RaisePropertyChanged(x => x.LookUpEssais);
            }

        }

      

        /// <summary>
        /// Runs in two phases. The first validates input, copies the client and formula selections
        /// into the entity, and numbers a new record; a failure there is swallowed and saving
        /// continues. The second checks a quantity change on a saved record, saves through the base
        /// class, and rescales the details when the quantity changed.
        /// </summary>
        protected override bool SaveCore()
        {
            try
            {
               
                // A zero or negative quantity blocks saving. This includes a new record whose
                // quantity was never set.
                if (Myqte <= 0)
                {
                    DXMessageBox.Show("Quantité non Valide");
                    return false;
                }

        
                // A new record needs a selected formula, because its libelle, description, ph and
                // modeoperatoire are copied from that formula.
                if (IsNew() && Selectednomenclatureessai == null)
                {
                    MessageBox.Show("Formule Essai Vide");
                    return false;
                }

               

                // Only a selected client is written. Clearing the selection leaves the stored
                // clientid unchanged.
                if (Selectedclient != null)
                {
                    Entity.clientid= Selectedclient.clientid;
                
                }
                        if (Selectednomenclatureessai != null)
                {
                    Entity.nomenclatureessaiid = Selectednomenclatureessai.nomenclatureessaiid;
                    // Descriptive fields are taken from the formula only when the record is new.
                    // Re-selecting a formula later does not overwrite edits on a saved sheet.
                    if (IsNew())
                    { 
                        Entity.libelle= Selectednomenclatureessai.libelle; 
                        Entity.description = Selectednomenclatureessai.description;
                        Entity.ph = Selectednomenclatureessai.ph;
                        Entity.modeoperatoire = Selectednomenclatureessai.modeoperatoire;
                    }
                }

                if (IsNew())
                {
                    // AsNoTracking reads the same-year sheets without attaching them to mycontext.
                    // The query is deferred until Getnumber and Getordre enumerate it.
                    var all = mycontext.fichesuiveuseversions.AsNoTracking().Where(x => x.date.Date.Year == Entity.date.Year);
                    Entity.numero = fichesuiveuseversion.Getnumber(all, Entity.date.Year);


                    if (all != null)
                    {
                        // Getordre receives only the same-year sheets that share this record's
                        // nomenclatureessaiid.
                        Entity.ordre = fichesuiveuseversion.Getordre(all.Where(x => x.nomenclatureessaiid == Entity.nomenclatureessaiid));

                    }

                }
            }
            catch (Exception)
            {

            }

            // val holds whether the record is new, msg holds the base save result, and chge
            // records that the user agreed to a quantity change.
            bool val = true;
            bool msg = false;
            bool chge = false;
            try
            {
              

                val = IsNew();
                // Example: a saved sheet had qte 100 and the user typed 80, so 100 differs from
                // 80. A confirmed sheet refuses the change. Otherwise the user is asked, and
                // answering No returns without saving anything.
                if (!val && ancienqte != Myqte)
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
                    chge = true;
                }

                // Writes the edited quantity into the entity just before the base save.
                Entity.qte = Myqte;
               
                msg = base.SaveCore();

                // Rescaling runs only for a saved, unconfirmed sheet whose quantity change was
                // accepted. Clearing Loadeddetail makes EditOrder(0) reopen the details with the
                // new values.
                if (!val && !Entity.confirme)
                {
                    if (chge)
                    {
                        Loadeddetail = false;
                        // Example: a detail with pourcentage 25 and a new quantity of 80 gets qte
                        // 20.
                        Genererlot(Entity.qte);
                        EditOrder(0);

                    }
                }
            }
            catch (Exception)
            {

            }

            // Resets the baseline after a save attempt, so the next save sees no change until
            // Myqte is edited again. The early returns above skip this.
            ancienqte = Entity.qte;
         
            return msg;
        }


        /// <summary>
        /// Recomputes every detail row's quantity as a share of qteglobal and clears qtereel,
        /// inside a transaction on a fresh context. A confirmed sheet is left untouched.
        /// </summary>
        public void Genererlot(decimal qteglobal )
        {
            try
            {
                if (Entity.confirme)
                {
                    DXMessageBox.Show("Fiche confirme");
                    return ;
                }
                // The rows come from mycontext, so the new qte and qtereel are also set on those
                // in-memory objects. The database write goes through the raw update below.
                var myquery = mycontext.fichesuiveuseversiondets.Where(x => x.fichesuiveuseversionid == Entity.fichesuiveuseversionid);
               
                using (var context = new departmentContext())

                {
                    try
                    {
                        var mytran = context.Database.BeginTransaction();


                        decimal myqtereel = 0;

                        foreach (fichesuiveuseversiondet cc in myquery)
                        {
                          

                          // Example: qteglobal 80 with pourcentage 12.5 gives 80 * 12.5 / 100 =
                          // 10. Decimal arithmetic applies no rounding.
                          cc.qte = qteglobal * cc.pourcentage / 100;
                            cc.qtereel = 0;
                         
                           
                            myqtereel =0;
                            

                            // Each row is updated by id with parameterised raw SQL in the open
                            // transaction.
                            context.Database.ExecuteSqlRaw("update fichesuiveuseversiondets set qtereel={0},qte={1} where fichesuiveuseversiondetid={2}", myqtereel, cc.qte, cc.fichesuiveuseversiondetid);
                            cc.qtereel = myqtereel;

                        }

                        context.SaveChanges();
                        mytran.Commit();

                    }
                    catch (Exception)
                    {

                        // A failure inside the transaction undoes every row update and is not
                        // reported. Failures outside it reach the error box below.
                        context.Database.RollbackTransaction();
                    }
                }

            }
            catch (Exception ex)
            {


                MessageBox.Show(ex.Message, "", MessageBoxButton.OK, MessageBoxImage.Error);
            }




        }
        /// <summary>
        /// Opens the navigation gate and, for a saved record, shows its details at once. The flag
        /// must be set before EditOrder, which returns while it is false.
        /// </summary>
        [Command]
        public void ViewLoaded()
        {

            try
            {
                if (!this.IsNew())
                {
                    Loadedcommande = true;


                    EditOrder(0);

                   
                }
            }
            catch (Exception)
            {

            }
            // Set again so that the gate opens even when the block above threw, and also for new
            // records.
            Loadedcommande = true;

        }
        /// <summary>
        /// True once the detail frame has navigated. Copier and SaveCore clear it to force a fresh
        /// navigation.
        /// </summary>
        public  bool Loadeddetail { get; set; }
        public bool Loadeddetail2 { get; set; }
        public bool Loadeddetail3 { get; set; }

      

        /// <summary>
        /// Gate opened by ViewLoaded. Until then, EditOrder does nothing, including the call made
        /// from OnEntityChanged.
        /// </summary>
        public bool Loadedcommande { get; set; }

        /// <summary>
        /// Only a boxed int 0 is handled. Any other value, such as a string from XAML, makes the
        /// cast throw, and the exception is swallowed.
        /// </summary>
        [Command]
        public virtual void EditOrder(object parameter)
        {
            try
            {
                if (!Loadedcommande)
                    return;

                if (parameter != null && (int)parameter == 0 && !Loadeddetail)
                {


                    if (this == null || Entity == null || this.IsNew())
                        return;
                    // Navigates the named detail frame to fichesuiveuseversiondetView, passing the
                    // record id as the parameter and this view model as the parent.
                    this.GetService<INavigationService>("dxFrameNavigationServicedetail").Navigate("fichesuiveuseversiondetView", Entity.fichesuiveuseversionid, this);
                    Loadeddetail = true;
                }

            

            }
            catch (Exception)
            {

            }



        }


        public string Filed_name { get; set; }
        public string Sort_type { get; set; }

        /// <summary>
        /// Stores the field name and the sort direction and notifies bindings of both.
        /// </summary>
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

        [Command]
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
                    return;
                mynomenclatureid = value;
                this.RaisePropertyChanged(x => x.Mynomenclatureid);

            }
        }

        /// <summary>
        /// Backs Mynomenclatureessaiid, which mirrors the loaded entity. The nomenclatureessaiid
        /// field keeps the value given to Create.
        /// </summary>
        int mynomenclatureessaiid;
        public int Mynomenclatureessaiid
        {
            get { return mynomenclatureessaiid; }
            set
            {


                if (mynomenclatureessaiid == value)
                    return;
                mynomenclatureessaiid = value;
                this.RaisePropertyChanged(x => x.Mynomenclatureessaiid);

            }
        }
        long myclientid;
        public long Myclientid
        {
            get { return myclientid; }
            set
            {


                if (myclientid == value)
                    return;
                myclientid = value;
                this.RaisePropertyChanged(x => x.Myclientid);

            }
        }

        long myproductid;
        public long Myproductid
        {
            get { return myproductid; }
            set
            {


                if (myproductid == value)
                    return;
                myproductid = value;
                // A positive id filters the nomenclatures to that product. Zero or less clears the
                // filtered list. The setter does nothing when the value is unchanged.
                if (myproductid>0)
                    GetNomenclature(myproductid);
                else
                    GetNomenclature(null);

                this.RaisePropertyChanged(x => x.Myproductid);

            }
        }

        object selectedclient2;
        /// <summary>
        /// Accepts the row proxy that DevExpress asynchronous server-mode grids hand out. It
        /// unwraps OriginalRow into Selectedclient, so that SaveCore can write the client id.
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
                // Raised on every assignment, even when the value is unchanged.
                this.RaisePropertyChanged(x => x.Selectedclient2);

                if (value != null)
                {
                    var m = (DevExpress.Data.Async.Helpers.ReadonlyThreadSafeProxyForObjectFromAnotherThread)value;

                    if (m.OriginalRow != null)
                    {

                        Selectedclient = (Galvalia.Model.client)m.OriginalRow;




                    }
                    else
                        Selectedclient = null;


                }
                else
                {
                    // value is null here, so this clears Selectedclient whenever it is set.
                    if (Selectedclient != value)
                    { Selectedclient = null; }
                }



            }
        }

        Galvalia.Model.produit selectedProduct2;

        /// <summary>
        /// Forwards a non-null product to SelectedProduct. A null value clears SelectedProduct.
        /// </summary>
        public Galvalia.Model.produit SelectedProduct2
        {
            get { return selectedProduct2; }
            set
            {
                if (selectedProduct2 != value)
                { selectedProduct2 = value; }
                this.RaisePropertyChanged(x => x.SelectedProduct2);

                if (value != null)
                {

                    SelectedProduct = value;

                }
                else
                {
                    if (SelectedProduct != value)
                    { SelectedProduct = null; }
                }
            }
        }

        Galvalia.Model.produit selectedProduct;

        public Galvalia.Model.produit SelectedProduct
        {
            get { return selectedProduct; }
            set
            {
                if (selectedProduct != value)
                { selectedProduct = value; }
                this.RaisePropertyChanged(x => x.SelectedProduct);
            }
        }
        Galvalia.Model.client selectedclient;

        /// <summary>
        /// SaveCore copies clientid from this selection when it is not null.
        /// </summary>
        public Galvalia.Model.client Selectedclient
        {
            get { return selectedclient; }
            set
            {
                if (selectedclient == value) return;
                selectedclient = value;
                this.RaisePropertyChanged(x => x.Selectedclient);
            }
        }


        Galvalia.Model.nomenclature selectednomenclature;
        public Galvalia.Model.nomenclature Selectednomenclature
        {
            get { return selectednomenclature; }
            set
            {
                if (selectednomenclature == value) return;
                selectednomenclature = value;
                this.RaisePropertyChanged(x => x.Selectednomenclature);
            }
        }
        Galvalia.Model.nomenclatureessai selectednomenclatureessai;
        /// <summary>
        /// Choosing a formula reloads the cached LookUpEssais for it. Setting null keeps the
        /// previous list but still raises the notification.
        /// </summary>
        public Galvalia.Model.nomenclatureessai Selectednomenclatureessai
        {
            get { return selectednomenclatureessai; }
            set
            {
                if (selectednomenclatureessai == value) return;
                
                selectednomenclatureessai = value;
                if (selectednomenclatureessai != null)
                {
                    _LookUpEssais = (from n in mycontext.fichesuiveuseversions
                                     where
                                     n.nomenclatureessaiid == selectednomenclatureessai.nomenclatureessaiid
                                     select n).ToList();
                }

                this.RaisePropertyChanged(x => x.LookUpEssais);

                this.RaisePropertyChanged(x => x.Selectednomenclatureessai);
            }
        }

        IQueryable<nomenclature> _LookUpnomenclatures2 = null;

        /// <summary>
        /// Limited to products with typeproduitid 3, the same type that Confirme creates.
        /// </summary>
        public DevExpress.Mvvm.ViewModel.IEntitiesViewModel<Galvalia.Model.produit> LookUpproduits { get { return GetLookUpEntitiesViewModel(x => x.LookUpproduits, x => x.produits, (DevExpress.Mvvm.DataModel.IRepositoryQuery<Galvalia.Model.produit> query) => query.Where(x => x.typeproduitid == 3)); } }
        /// <summary>
        /// Builds LookUpnomenclatures2 for a product id passed as a boxed long. If the lookup view
        /// model has not loaded its entities yet, it falls back to all nomenclatures from
        /// mycontext. The filter then runs in memory and is wrapped with AsQueryable.
        /// </summary>
        private void GetNomenclature(object myprod)
        {
            try
            {
                if (LookUpnomenclatures == null)
                {
                    _LookUpnomenclatures2 = null;
                }
                else if (myprod != null)
                {
                    ObservableCollection<nomenclature> myset1 = LookUpnomenclatures.Entities;
                    if (myset1.Count == 0)
                        myset1 = new ObservableCollection<nomenclature>(mycontext.nomenclatures);

                    _LookUpnomenclatures2 = myset1.Where(x => x.produitid == (long)myprod).AsQueryable();
                }
                else
                {
                    _LookUpnomenclatures2 = null;
                }
                this.RaisePropertyChanged(x => x.LookUpnomenclatures2);
            }
            catch (Exception)
            {

            }

        }
        public IQueryable<nomenclature> LookUpnomenclatures2
        {
            get
            {
                return _LookUpnomenclatures2;
            }
            set
            {
                _LookUpnomenclatures2 = value;
                this.RaisePropertyChanged(x => x.LookUpnomenclatures2);
            }
        }

        public IEntitiesViewModel<Galvalia.Model.nomenclature> LookUpnomenclatures
        {
            get
            {
                // Unfiltered lookup over every nomenclature. GetNomenclature filters its loaded
                // entities.
                return GetLookUpEntitiesViewModel(x => x.LookUpnomenclatures, x => x.nomenclatures, null);
            }
        }

        

        List<nomenclatureessai> _LookUpnomenclatureessais;
        public List<nomenclatureessai> LookUpnomenclatureessais
        {
            get
            {
                // Every nomenclatureessai is loaded once, after Entity is set. Gettab searches
                // this list.
                if (_LookUpnomenclatureessais == null && Entity != null)
                    _LookUpnomenclatureessais = (from n in mycontext.nomenclatureessais select n).ToList();
                return _LookUpnomenclatureessais;
            }
            set
            {
                _LookUpnomenclatureessais = value;
                this.RaisePropertyChanged(x => x.LookUpnomenclatureessais);
            }
        }
        public IEntitiesViewModel<Galvalia.Model.client> LookUpclients { get { return GetLookUpEntitiesViewModel(x => x.LookUpclients, x => x.clients); } }



        /// <summary>
        /// Opens an existing produit or client document for the id in the parameter. An id of 0 or
        /// an unknown model name does nothing. An argument of another type leaves myarg null, and
        /// the resulting exception is swallowed.
        /// </summary>
        public void EditDocument(object arg)
        {

            try
            {
                if (arg == null)
                    return;

                var myarg = arg as FindCommandParametersConverter.FindCommandParameters;
                if (myarg.Myid == 0)
                    return;

                switch (myarg.Mymodel)
                {

                    case "produit": DocumentManagerService.ShowExistingEntityDocument<Galvalia.Model.produit, long>(this, myarg.Myid); break;
                    case "client": DocumentManagerService.ShowExistingEntityDocument<Galvalia.Model.client, long>(this, myarg.Myid); break;





                }



            }
            catch (Exception)
            {

            }

        }


        /// <summary>
        /// Opens a blank editor in a new tab, each with an isolated unit of work, keyed by a tab
        /// name. An unknown argument does nothing.
        /// </summary>
        public void CreateDocument(object arg)
        {

            try
            {
                string myname = "produitViewNew";
                ViewModelInitInfo info = new ViewModelInitInfo
                {
                    UnitOfWorkPolicy = UnitOfWorkPolicy.Isolated,
                    UnitOfWorkFactory = null,
                    IsSharedTreeRoot = false
                };
                var s = arg as string;
                switch (s)
                {

                    case "produit":
                        {
                            var vm3 = ProduitViewModel.Create(null, info, myname, null, 1, false);
                            vm3.ParentViewModel = this;
                            DevAVDbViewModel.DefaultMenu.Adddetail(new TabItem(new produitView(0) { DataContext = vm3 }, "Nouveau Produit", myname, null));

                        }

                        break;


                    case "client":
                        {
                            myname = "clientViewNew";

                            info = new ViewModelInitInfo
                            {
                                UnitOfWorkPolicy = UnitOfWorkPolicy.Isolated,
                                UnitOfWorkFactory = null,
                                IsSharedTreeRoot = false
                            };

                            var vm3 = clientViewModel.Create(null, info, myname);
                            vm3.ParentViewModel = this;
                            DevAVDbViewModel.DefaultMenu.Adddetail(new TabItem(new clientView(0, null) { DataContext = vm3 }, "Nouveau Client", myname, null));
                        }

                        break;


                    case "nomenclatureessai":
                        {
                            myname = "nomenclatureessaiNew";

                            info = new ViewModelInitInfo
                            {
                                UnitOfWorkPolicy = UnitOfWorkPolicy.Isolated,
                                UnitOfWorkFactory = null,
                                IsSharedTreeRoot = false
                            };

                            var vm3 = nomenclatureessaiViewModel.Create(null, info, myname);
                            vm3.ParentViewModel = this;
                            DevAVDbViewModel.DefaultMenu.Adddetail(new TabItem(new nomenclatureessaiView() { DataContext = vm3 }, "Nouveau FormuleEssai", myname, null));
                        }

                        break;

                    case "fichesuiveuseversion":
                        {
                            // For a new sheet this editor closes itself first, then opens an empty
                            // one with nomenclatureessaiid 0, so no formula is preselected.
                            MyClose();
                            myname = "fichesuiveuseversionNew";

                            info = new ViewModelInitInfo
                            {
                                UnitOfWorkPolicy = UnitOfWorkPolicy.Isolated,
                                UnitOfWorkFactory = null,
                                IsSharedTreeRoot = false
                            };

                            var vm3 = fichesuiveuseversionViewModel.Create(null, info, myname,0);
                            vm3.ParentViewModel = this;
                            DevAVDbViewModel.DefaultMenu.Adddetail(new TabItem(new fichesuiveuseversionView() { DataContext = vm3 }, "Nouveau FicheSuiveuseEssai", myname, null));
                        }

                        break;


                }


            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }

        }

        /// <summary>
        /// Builds the report source from this record and its details, which are read AsNoTracking
        /// and passed through GetfichesuiveversiondetInfo, plus the company info. The argument "0"
        /// or "1" picks the report. Any other value shows nothing, and a null argument throws into
        /// the error box.
        /// </summary>
        [Command]
        public void MyPrint(object obj)
        {
            try
            {
                if (Entity == null)
                    return;
                MyMasterObjectSource myobj = new MyMasterObjectSource();
                ObservableCollection<fichesuiveuseversion> myents = new ObservableCollection<fichesuiveuseversion>();

                myents.Add(Entity);
               
                myobj.fichesuiveuseversions = myents;
               
                myobj.fichesuiveuseversiondets=new ObservableCollection<fichesuiveuseversiondet>(fichesuiveuseversiondet.GetfichesuiveversiondetInfo(mycontext.fichesuiveuseversiondets.AsNoTracking().Where(x => x.fichesuiveuseversionid == Entity.fichesuiveuseversionid)));
                myobj.mysociete = mydbinit.mysociete;
                switch (obj.ToString())
                {
                    case "0":
                        mycalcul.ShowReport(myobj, "sortieessai");
                        break;
                    case "1":
                        mycalcul.ShowReport(myobj, "fichesuiveuseessai");
                        break;
                        
                    
                   
                }

               
               
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }

        }
    }













}
