/*
 * Handles the product editor's load and close, lookup lists and picker refreshes. ViewLoaded
 * copies the entity's foreign keys and tax family into the bound My* properties. It then applies
 * any one-shot initial values queued in mydbinit.InitNewProduit and clears that queue. The LookUp*
 * properties build filtered lists of entries whose bloque flag is false, and most return null
 * rather than throw when the query fails. MyPropertyChanged and Refreshfrs reload those lists
 * after an entry is created elsewhere, then select the new id. Looktypestks loads its list
 * directly from mycontext once and keeps it.
 */
namespace Galvalia.ViewModels {
    using System;
    using System.Collections.Generic;
    using System.ComponentModel.DataAnnotations;
    using System.Linq;
    using DevExpress.Mvvm;
    using DevExpress.Mvvm.POCO;
    using DevExpress.Mvvm.DataAnnotations;
    using DevExpress.Mvvm.ViewModel;
    using Galvalia.Model;
    using Galvalia.Common;
    using Galvalia.departmentContextDataModel;
    using DevExpress.Mvvm.DataModel;
    using System.Windows;
    using System.Windows.Input;

    public partial class ProduitViewModel : SingleObjectViewModel<produit,long,IdepartmentContextUnitOfWork> {

        [Command()]
        public void ViewLoaded(object obj) {
            // Any exception in this block lands in the catch. That clears the pending initial
            // values and leaves Loadedprix unchanged.
            try {
                // Runs first so the tax lookup is filled by Remplirtaxe for the entity's tax
                // family. loadedtaxe is set to true only after that call has returned.
                Mytaxefamilleid = Entity.taxefamilleid; RaisePropertyChanged(x => x.Mytaxefamilleid);
                Remplirtaxe(Entity.taxefamilleid);

                loadedtaxe = true;
                Myfamilleid = Entity.familleid; RaisePropertyChanged(x => x.Myfamilleid);
                Mysousfamilleid = Entity.sousfamilleid; RaisePropertyChanged(x => x.Mysousfamilleid);
                Mygroupeid = Entity.groupeid; RaisePropertyChanged(x => x.Mygroupeid);
                // Category and supplier keys are nullable on the entity. They are copied only when
                // present, so a product without a category keeps whatever Mycategoryid already
                // held rather than being reset.
                if (Entity.categoryid != null)
                {
                    Mycategoryid = (int)Entity.categoryid; RaisePropertyChanged(x => x.Mycategoryid);
                }
                if (Entity.category2id != null)
                {
                    Mycategory2id = (int)Entity.category2id; RaisePropertyChanged(x => x.Mycategory2id);
                }
                if (Entity.category3id != null)
                {
                    Mycategory3id = (int)Entity.category3id; RaisePropertyChanged(x => x.Mycategory3id);
                }
                if (Entity.category4id != null)
                {
                    Mycategory4id = (int)Entity.category4id; RaisePropertyChanged(x => x.Mycategory4id);
                }
                if (Entity.fournisseurid != null)
                {
                    Myfournisseurid = (int)Entity.fournisseurid; RaisePropertyChanged(x => x.Myfournisseurid);
                }
                Myuniteid = Entity.uniteid; RaisePropertyChanged(x => x.Myuniteid);
                Mytypeproduitid = Entity.typeproduitid; RaisePropertyChanged(x => x.Mytypeproduitid);
                // Notifies bindings on the whole entity once all key properties are in place,
                // before the queued initial values are applied.
                RaisePropertyChanged(x => x.Entity);
                // InitNewProduit is a key/value set supplied before the view opens. Its values
                // override the entity's own, because they are applied after the copy above.
                if (mydbinit.InitNewProduit != null) {
                    foreach (var item in mydbinit.InitNewProduit) {

                        // Null values are skipped, so a key present with null leaves the field as
                        // loaded from the entity.
                        if (item.Value != null) {
                            // Each cast unboxes the stored object, so it must hold exactly the
                            // boxed type named here: int for the ids, long for "fournisseur",
                            // decimal for prices and margins. A boxed long under "famille", for
                            // example, throws InvalidCastException and sends control to the catch.
                            // Keys that match no case are ignored.
                            switch (item.Key) {
                                case "famille":
                                    Myfamilleid = (int)item.Value; RaisePropertyChanged(x => Myfamilleid);
                                    break;
                                case "sousfamille":
                                    Mysousfamilleid = (int)item.Value; RaisePropertyChanged(x => Mysousfamilleid);
                                    break;
                                case "fournisseur":
                                    Myfournisseurid = (long)item.Value; RaisePropertyChanged(x => Myfournisseurid);
                                    break;
                                case "typeproduitid":
                                    Mytypeproduitid = (int)item.Value; RaisePropertyChanged(x => Mytypeproduitid);
                                    break;
                                case "htachat":
                                    Myht_achat = (decimal)item.Value; RaisePropertyChanged(x => Myht_achat);
                                    break;
                                case "remiseachat":
                                    Myremise_achat = (decimal)item.Value; RaisePropertyChanged(x => Myremise_achat);
                                    break;
                                case "prixrevient":
                                    Myprixrevient = (decimal)item.Value; RaisePropertyChanged(x => Myprixrevient);
                                    break;
                                case "ttcachat":
                                    Myttc_achat = (decimal)item.Value; RaisePropertyChanged(x => Myttc_achat);
                                    break;
                                case "pmarge":
                                    Mymarge = (decimal)item.Value; RaisePropertyChanged(x => Mymarge);
                                    break;
                                case "vmarge":
                                    Myvmarge = (decimal)item.Value; RaisePropertyChanged(x => Myvmarge);
                                    break;
                                case "htvente":
                                    Myht_vente = (decimal)item.Value; RaisePropertyChanged(x => Myht_vente);
                                    break;
                                case "ttcvente":
                                    Myttc_vente = (decimal)item.Value; RaisePropertyChanged(x => Myttc_vente);
                                    break;
                                case "pmarge2":
                                    Mymarge2 = (decimal)item.Value; RaisePropertyChanged(x => Mymarge2);
                                    break;
                                case "vmarge2":
                                    Myvmarge2 = (decimal)item.Value; RaisePropertyChanged(x => Myvmarge2);
                                    break;
                                case "htvente2":
                                    Myht_vente2 = (decimal)item.Value; RaisePropertyChanged(x => Myht_vente2);
                                    break;
                                case "ttcvente2":
                                    Myttc_vente2 = (decimal)item.Value; RaisePropertyChanged(x => Myttc_vente2);
                                    break;
                                // The label is the only value written straight onto the entity
                                // instead of through a My* property. ToString accepts any stored
                                // type.
                                case "libelle":
                                    Entity.produitlibelle = item.Value.ToString(); RaisePropertyChanged(x => Entity.produitlibelle);
                                    break;
                                default:
                                    break;
                            }
                            RaisePropertyChanged(x => Entity);
                        }

                    }
                    // Cleared after one pass so the same values are not applied again on a later
                    // load of this view model.
                    mydbinit.InitNewProduit = null;
                }

                // Set only after the keys and initial values above have all been applied without
                // an exception.
                Loadedprix = true;
            }
            catch (Exception) {
                // Clears the pending values even on failure, so a bad entry does not make every
                // later load fail the same way.
                mydbinit.InitNewProduit = null;
            }
        }
        /// <summary>
        /// The setter is private and nothing in this code assigns it, so its value depends on where
        /// it is set elsewhere.
        /// </summary>
        public ICommand RemplirafixerCommand { get; private set; }
        protected override void OnParameterChanged(object parameter) {

            base.OnParameterChanged(parameter);

        }

        /// <summary>
        /// Records which price field the user has chosen to hold fixed. A null argument falls back
        /// to the default label "Prix Vente HT"; any other argument is stored as its ToString text.
        /// </summary>
        public void Remplirafixer(object afixer) {
            if (afixer == null) {
                myafixer = "Prix Vente HT";
            }
            else myafixer = afixer.ToString();
        }


        //close
        [Command()]
        public void ViewClose(object obj) {
            // OnDestroy runs before Close, so cleanup happens while the view is still open.
            OnDestroy();
            Close();
        }

        protected override void OnClosing(CloseAllMessage message) {
            base.OnClosing(message);
        }
        //*************** Look Ups ****************
        public string Displaygroupe
        {
            get;
            set;
        }
        public string Displayfamille
        {
            get;
            set;
        }
        public string Displaysousfamille
        {
            get;
            set;
        }
        public string Displaycategory
        {
            get;
            set;
        }
        public string Displaycategory2
        {
            get;
            set;
        }
        public string Displaycategory3
        {
            get;
            set;
        }
        public string Displaycategory4
        {
            get;
            set;
        }
        public string Displayunite
        {
            get;
            set;
        }
        public string Displayfournisseur
        {
            get;
            set;
        }
        public string Displaytype
        {
            get;
            set;
        }
        public string Displaytaxefamille
        {
            get;
            set;
        }
        /// <summary>
        /// Most lookups below share one pattern: the first expression names the property and the
        /// second picks the collection from the unit of work. The projection keeps only rows whose
        /// bloque flag is false, so blocked entries drop out of the picker.
        /// </summary>
        public IEntitiesViewModel<groupe> LookUpgroupes
        {
            get
            {
                // Returns null before the entity is available, so the groups list stays empty
                // until then. The other lookups do not make this check.
                if (Entity == null) return null;
                IEntitiesViewModel<groupe> tritygh = null;
                try
                {


                    tritygh = GetLookUpEntitiesViewModel(x => x.LookUpgroupes, x => x.groupes, query => query.Where(x => x.bloque.Equals(false)));
                }
                catch (Exception)
                {

                }

                return tritygh;
            }
        }
        public IEntitiesViewModel<sousfamille> LookUpsousfamilles
        {
            get
            {

                IEntitiesViewModel<sousfamille> tritygh = null;
                try
                {


                    // The unblocked subfamily rows are passed through sousfamille.GetInfo. The
                    // query that method returns becomes the projection the lookup exposes.
                    tritygh = GetLookUpEntitiesViewModel(x => x.LookUpsousfamilles, x => x.sousfamilles, query => sousfamille.GetInfo( query.Where(x => x.bloque.Equals(false))));
                }
                catch (Exception)
                {

                }

                return tritygh;
            }
        }

        /// <summary>
        /// Virtual auto-properties like these two can have change notification generated by the
        /// DevExpress POCO proxy when the view model is created through it.
        /// </summary>
        public virtual int groupeselected { get; set; }
        public virtual int familleselected { get; set; }

        protected override void RefreshLookUpCollections(bool raisePropertyChanged)
        {
            base.RefreshLookUpCollections(raisePropertyChanged);
        }
        /// <summary>
        /// Called after a lookup entry is created or edited elsewhere, with obj naming the lookup
        /// and idlook the entry to select. A null obj does nothing, not even the refresh.
        /// </summary>
        public void MyPropertyChanged(string obj,int idlook=0)
        {
            try
            {


                if (obj != null)
                {
                    // Refreshes every lookup collection before selecting, so the new id is already
                    // in the list its picker binds to.
                    RefreshLookUpCollections(true);
                    switch (obj)
                    {
                        case "groupe":
                            // Only "groupe" clears its selection when no id is given. For example,
                            // MyPropertyChanged("groupe") with the default idlook of 0 sets
                            // Mygroupeid to null, while MyPropertyChanged("famille") with 0 leaves
                            // Myfamilleid unchanged.
                            if (idlook > 0)
                            {
                                Mygroupeid = idlook;
                                RaisePropertyChanged(x => x.Mygroupeid);
                            }
                            else
                            {
                                Mygroupeid = null;
                                RaisePropertyChanged(x => x.Mygroupeid);
                            }
                            break;
                        case "famille":
                            if (idlook > 0)
                            {
                                Myfamilleid = idlook;
                                RaisePropertyChanged(x => x.Myfamilleid);
                            }
                            break;
                        case "sousfamille":
                            if (idlook > 0)
                            {
                                Mysousfamilleid = idlook;
                                RaisePropertyChanged(x => x.Mysousfamilleid);
                            }
                            break;
                        case "category":
                            if (idlook > 0)
                            {
                                Mycategoryid = idlook;
                                RaisePropertyChanged(x => x.Mycategoryid);
                            }
                            break;
                        case "category2":
                            if (idlook > 0)
                            {
                                Mycategory2id = idlook;
                                RaisePropertyChanged(x => x.Mycategory2id);
                            }
                            break;
                        case "category3":
                            if (idlook > 0)
                            {
                                Mycategory3id = idlook;
                                RaisePropertyChanged(x => x.Mycategory3id);
                            }
                            break;
                        case "category4":
                            if (idlook > 0)
                            {
                                Mycategory4id = idlook;
                                RaisePropertyChanged(x => x.Mycategory4id);
                            }
                            break;
                        // Any other key, including "fournisseur", matches no case and only
                        // triggers the refresh. Suppliers go through Refreshfrs.
                        case "unite":
                            if (idlook > 0)
                            {
                                Myuniteid = idlook;
                                RaisePropertyChanged(x => x.Myuniteid);
                            }
                            break;
                          
                    }
                }
            }
            catch (Exception)
            {


            }
        }
        /// <summary>
        /// Supplier version of MyPropertyChanged, using a long id. The text of obj is never read;
        /// it only has to be non-null for the refresh to happen.
        /// </summary>
        public void Refreshfrs(string obj,long idlook=0)
        {
            try
            {


                if (obj != null)
                {

                    RefreshLookUpCollections(true);

                    // Zero or a negative id keeps the current supplier. A positive id such as 42
                    // becomes Myfournisseurid and is announced to the bindings.
                    if (idlook > 0)
                    {
                        Myfournisseurid = idlook;
                        RaisePropertyChanged(x => x.Myfournisseurid);
                    }
                }
            }
            catch (Exception)
            {


            }
        }

        public IEntitiesViewModel<famille> LookUpfamilles {
            get {
                IEntitiesViewModel<famille> tritygh = null;
                try
                {


                    tritygh = GetLookUpEntitiesViewModel(x => x.LookUpfamilles, x => x.familles, query => query.Where(x => x.bloque.Equals(false)));
                }
                catch (Exception)
                {

                }
               
                return tritygh;
            }
        }
        public IEntitiesViewModel<category> LookUpcategorys {
            get {
                IEntitiesViewModel<category> tritygh = null;
                try
                {


                    tritygh = GetLookUpEntitiesViewModel(x => x.LookUpcategorys, x => x.categories, query => query.Where(x => x.bloque.Equals(false)));
                }
                catch (Exception)
                {

                }
               
                return tritygh;
            }
        }

        /// <summary>
        /// Selected invoice-type id. It is kept in a backing field and mirrored onto
        /// Entity.typefactureid.
        /// </summary>
        public int? Mytypestkid
        {
            get
            {
                return _Mytypestkid;
            }

            set
            {
                // Assigning the current value returns early, so no notification is raised and the
                // entity is not written.
                if (_Mytypestkid == value)
                    return;
                _Mytypestkid = value;
                RaisePropertyChanged(x => x.Mytypestkid);
                // A changed value is written to the entity, so Entity must already be set by then.
                Entity.typefactureid = Mytypestkid;
            }
        }
        /// <summary>
        /// Invoice types are loaded in full from mycontext, with no bloque filter, unlike the
        /// lookups around it.
        /// </summary>
        public List<typefacture> Looktypestks
        {
            get
            {

                // Loads only once the entity exists, then keeps the list. Later reads return the
                // same list even if the table changes; assigning null through the setter makes the
                // next read load it again.
                if (Entity != null && _Looktypestks == null)
                {
                    _Looktypestks = mycontext.typefactures.ToList();
                }
                return _Looktypestks;
            }
            set
            {
                // The comparison is by reference, so assigning the same list instance raises no
                // notification.
                if (_Looktypestks == value)
                    return;
                _Looktypestks = value;
                RaisePropertyChanged(x => x.Looktypestks);
            }
        }
       
        /// <summary>
        /// Site lookup follows the same filter-and-swallow pattern as the groups lookup, but
        /// without the null-entity check.
        /// </summary>
        public IEntitiesViewModel<site> Looksites {
            get {
                IEntitiesViewModel<site> tritygh = null;


                try
                {

                    tritygh = GetLookUpEntitiesViewModel(x => x.Looksites, x => x.sites, query => query.Where(x => x.bloque.Equals(false)));
                }
                catch (Exception)
                {    
                }
                return tritygh;
            }
        }

        public IEntitiesViewModel<category2> LookUpcategory2s {
            get {
                IEntitiesViewModel<category2> tritygh = null;
                try
                {

                    tritygh = GetLookUpEntitiesViewModel(x => x.LookUpcategory2s, x => x.categories2, query => query.Where(x => x.bloque.Equals(false)));
                }
                catch (Exception)
                {
                    
                }
               
                return tritygh;
            }
        }
        public IEntitiesViewModel<category3> LookUpcategory3s {
            get {
                IEntitiesViewModel<category3> tritygh = null;

                try
                {
                    tritygh = GetLookUpEntitiesViewModel(x => x.LookUpcategory3s, x => x.categories3, query => query.Where(x => x.bloque.Equals(false)));
                }
                catch (Exception)
                {
                    
                }
             
                return tritygh;
            }
        }
        public IEntitiesViewModel<category4> LookUpcategory4s {
            get {

                IEntitiesViewModel<category4> tritygh = null;

                try
                {
                    tritygh = GetLookUpEntitiesViewModel(x => x.LookUpcategory4s, x => x.categories4, query => query.Where(x => x.bloque.Equals(false)));
                }
                catch (Exception)
                {
                    
                }
              
                return tritygh;
            }
        }
       
        /// <summary>
        /// Unlike the other LookUp properties, this one has no try/catch. A failure while building
        /// the tax-family lookup propagates to the binding's caller instead of yielding null.
        /// </summary>
        public IEntitiesViewModel<taxefamille> LookUptaxefamilles {
            get {
                return GetLookUpEntitiesViewModel(x => x.LookUptaxefamilles, x => x.taxefamilles, query => query.Where(x => x.bloque.Equals(false)));
            }
        }

        
    }
}
