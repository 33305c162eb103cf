/*
 * Loads a product entity into editable mirror properties, checks and completes it before saving,
 * and sends the saved product back to the view model that opened it. OnEntityChanged copies entity
 * fields into the My… properties and sets Mystate, which decides whether the product code is typed
 * by hand or built by a code scheme. SaveCore reads the same mirror and Selected… lookup
 * properties back into the entity, builds a code for new products from the company's
 * debutproduitcode scheme, rejects duplicates, then calls the base save. OnEntitySaved runs after
 * the base save to refresh the parent list or detail view model. All steps read settings from
 * mydbinit and query mycontext.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using DevExpress.Mvvm;
using DevExpress.Mvvm.DataAnnotations;
using DevExpress.Mvvm.POCO;
using DevExpress.Xpf.Core;
using Galvalia.Common;
using Galvalia.Model;
using Microsoft.EntityFrameworkCore;
using Syncfusion.Windows.Controls.Input;

namespace Galvalia.ViewModels;

public partial class ProduitViewModel : SingleObjectViewModel<produit, long, departmentContextDataModel.IdepartmentContextUnitOfWork>
{
    protected override void OnEntityChanged()
    {
        // An exception during the refresh is shown in a message box and not rethrown, so the
        // mirror properties may be left partly updated.
        try
        {
            base.OnEntityChanged();
            // SaveCore requires typefactureid under the same useproductbysite setting that shows
            // the field here.
            Showtypefacture = mydbinit.useproductbysite;
            this.RaisePropertyChanged(vm => vm.Showtypefacture);
            // Mystate is false only for a new product whose company scheme is "aleatoire" or
            // "aleatoire2". For example, a new product under "aleatoire2" gives false, so
            // LibelleCollection returns null and SaveCore takes the hand-typed-code branch. An
            // existing product always gives true.
            Mystate = !IsNew() || (mydbinit.mysociete.debutproduitcode != "aleatoire" && mydbinit.mysociete.debutproduitcode != "aleatoire2");
            this.RaisePropertyChanged(vm => vm.Mystate);
            // An entity without a primary key value leaves every mirror property as it was.
            if (Entity != null && Repository.HasPrimaryKey(Entity))
            {
                // loadedtaxe is cleared only while Mytaxefamilleid is assigned from the entity and
                // set again right after, so code reading the flag during that assignment sees it
                // cleared.
                loadedtaxe = false;
                Mytaxefamilleid = Entity.taxefamilleid;
                this.RaisePropertyChanged(vm => vm.Mytaxefamilleid);
                loadedtaxe = true;
                Mytypeproduitid = Entity.typeproduitid;
                this.RaisePropertyChanged(vm => vm.Mytypeproduitid);
                Mymodecommissionid = Entity.modecommissionid;
                this.RaisePropertyChanged(vm => vm.Mymodecommissionid);
                Mycodesimilaire = Entity.codesimilaire;
                Mysiteid = Entity.siteid;
                Mytypestkid = Entity.typefactureid;
                // A product type id of 3 is treated as a composition.
                Iscomposition = Entity.typeproduitid == 3;
                Myuniteid = Entity.uniteid;
                this.RaisePropertyChanged(vm => vm.Myuniteid);
                this.RaisePropertyChanged(vm => vm.Iscomposition);
                this.RaisePropertyChanged(vm => vm.Mysiteid);
                Myremise_vente = Entity.remise_vente;
                Myremise_vente2 = Entity.remise_vente2;
                // The current discount is reset before it may be reloaded, so a product without a
                // promotion does not keep the previous product's values.
                Myremiseactuel = 0;
                Myremiseactuelibelle = "";
                // The current discount is looked up only for saved products, and only when
                // issoldepromo is on.
                if (!IsNew() && mydbinit.issoldepromo)
                {
                    getremiseactuel(Entity.produitid);
                }
            }
        }
        catch (Exception e)
        {
            DXMessageBox.Show(e.Message);
        }
    }

    /// <summary>
    /// The base save runs first. Any error while notifying the parent is swallowed, because the
    /// entity is already saved by then.
    /// </summary>
    protected override void OnEntitySaved(long primaryKey, produit entity, bool isNewEntity = false)
    {
        base.OnEntitySaved(primaryKey, entity, isNewEntity);
        try
        {
            // A collection parent gets the saved entity updated in place, or added if no row has
            // the same produitid.
            if (ParentViewModel != null && ParentViewModel is produitCollectionViewModel)
            {
                (((ISupportParentViewModel)this).ParentViewModel as produitCollectionViewModel)?.UpdateOrAddEntity(entity, p => p.produitid == entity.produitid);
            }
            // Only the two detail view model types get RefreshProduct with the saved Entity. Any
            // other parent type gets nothing.
            if (ParentViewModel != null &&

                !(ParentViewModel is produitCollectionViewModel))
            {
                // The variable is dynamic, so the RefreshProduct calls are bound at run time.
                dynamic vm = null;
                if (ParentViewModel is detailventeViewModel)
                {
                    vm = ((ISupportParentViewModel)this).ParentViewModel as detailventeViewModel;
                    vm.RefreshProduct(Entity);
                }
                else if (ParentViewModel is detailffactureViewModel)
                {
                    vm = ((ISupportParentViewModel)this).ParentViewModel as detailffactureViewModel;
                    vm.RefreshProduct(Entity);
                }
                
            }
            // The current discount is recomputed after saving only when Istaillecouleur is on and
            // the sale price is positive.
            if (mydbinit.Istaillecouleur && Entity.ttc_vente > 0)
            {
                Updateremiseactuel(null);
            }
        }
        catch (Exception) { }
    }

    /// <summary>
    /// Bound to the autocomplete box's load event. It installs CustomFilter as the box's filter. A
    /// sender that is not an SfTextBoxExt is ignored.
    /// </summary>
    [Command]
    public void AutoCompleteLoaded(object obj)
    {
        SfTextBoxExt sf = obj as SfTextBoxExt;

        if (sf != null)
        {
            sf.Filter = CustomFilter;
        }
    }

    //it will be executed when we type something in "SfTextBoxExt"
    public bool CustomFilter(string search, object item)
    {
        // Matching is a case-insensitive substring test. For example, search "ver" against item
        // "Verre" compares "verre" with "ver" and returns true. A non-string item returns false,
        // and a null search throws inside the try and also returns false.
        try
        {
            var items = item as string;
            if (items != null && items.ToLower().Contains(search.ToLower()))
                return true;
        }
        catch (Exception)
        {
            return false;
        }

        return false;
    }

    //"produitlibelle" field collection
    public ObservableCollection<string> LibelleCollection
    {
        // Null whenever Mystate is false. Otherwise the list is built once and cached, so labels
        // saved later are not added until the setter replaces it.
        get
        {
            if (!Mystate)
            {
                return null;
            }
            else
            {
                if ((libelleCollection == null))
                {
                    // Under a produitCollectionViewModel parent, the list is never built here and
                    // stays null unless it is set from outside.
                    if (!(ParentViewModel is produitCollectionViewModel))
                    {
                        // Loads every product's label into memory, untracked, so the entities are
                        // not attached to the context.
                        libelleCollection = new ObservableCollection<string>(mycontext.produits.AsNoTracking().Select(x => x.produitlibelle).ToList());

                    }
                }
            }


            return libelleCollection;
        }
        set
        {
            this.libelleCollection = value;
            this.RaisePropertyChanged(vm => vm.LibelleCollection);
        }
    }

    public bool Showtypefacture
    {
        get { return _Showtypefacture; }
        set { _Showtypefacture = value; this.RaisePropertyChanged(vm => vm.Showtypefacture); }
    }

    /// <summary>
    /// The checks run in order. Each failure shows a message and returns false before
    /// base.SaveCore, so nothing is written. An exception anywhere also returns false.
    /// </summary>
    protected override bool SaveCore()
    {
        try
        {
            if (string.IsNullOrEmpty(Entity.produitlibelle))
            {
                DXMessageBox.Show("Attention", "Désignation obligatoire");
                return false;
            }
            if (mydbinit.useproductbysite && !Entity.typefactureid.HasValue)
            {
                DXMessageBox.Show("Attention", "TypeStk obligatoire");
                return false;
            }
            if (Myfamilleid <= 0)
            {
                DXMessageBox.Show("Attention", "Famille obligatoire");
                return false;
            }
            if (!Mysousfamilleid.HasValue)
            {
                DXMessageBox.Show("Attention", "Sous Famille obligatoire");
                return false;
            }
            // Selectedsousfamille is reloaded from Mysousfamilleid on every save, replacing any
            // earlier selection. Code building and the copy into Entity.sousfamilleid use it
            // later. It is null if no row matches.
            Selectedsousfamille = mycontext.sousfamilles.AsNoTracking().Where(x => (x.sousfamilleid == Mysousfamilleid)).FirstOrDefault();
            // The period is checked only for an active promotion with both dates set. Equal dates
            // pass.
            if (Entity.promoactif)
            {
                if (Entity.datedebutremise.HasValue && Entity.datefinremise.HasValue)
                {
                    if (Entity.datedebutremise.Value > Entity.datefinremise.Value)
                    {
                        DXMessageBox.Show("Attention", "Période non valide");
                        return false;
                    }
                }
            }


            // Chemical-name grouping applies only to products of type 1, which then need a
            // similarity code and a chemical name.
            if (mydbinit.mpgroupebynomchimique && Entity.typeproduitid == 1)
            {
                if (Isnotsimilaire && IsNew())
                {
                    // A new group number is the largest existing codesimilaire plus one, for
                    // example 41 gives 42. On an empty product table Max throws, and the outer
                    // catch reports it.
                    int max = mycontext.produits.Max(x => x.codesimilaire);
                    Mycodesimilaire = max + 1;
                }

                if (Entity.codesimilaire <= 0)
                {
                    DXMessageBox.Show("Attention", "Veuillez selectionner Article similaire");
                    return false;
                }
                if (string.IsNullOrEmpty(Entity.nomchimique))
                {
                    DXMessageBox.Show("Attention", "Nom chimique vide !!!");
                    return false;
                }
            }
            // Codes are built only for new products. Existing products keep their code and only
            // get the duplicate checks below.
            if (IsNew())
            {
                Entity.datecreation = DateTime.Now;


                // In the hand-typed-code mode, a typed code is kept. An empty code is generated
                // only under "aleatoire2" for a product that is not isachat; otherwise the save
                // fails.
                if (!Mystate)
                {
                    if (string.IsNullOrEmpty(Entity.produitcode))
                    {
                        if (mydbinit.mysociete.debutproduitcode == "aleatoire2" && !Entity.isachat)
                        {
                            Entity.produitcode = produit.Getcode(mydbinit.mycontext.produits.AsNoTracking(), debutproduitcode2: mydbinit.mysociete.debutproduitcode2);
                        }
                        else
                        {
                            DXMessageBox.Show("Erreur", "Code non valide"); return false;
                        }


                    }
                    if (mydbinit.mycontext.produits.AsNoTracking().Where(x => x.produitcode == Entity.produitcode).FirstOrDefault() != null)
                    {
                        DXMessageBox.Show("Attention", "Code existe déja"); return false;
                    }
                }
                else if (mydbinit.mysociete.debutproduitcode != null && mydbinit.mysociete.debutproduitcode.StartsWith("saisonfamille"))
                {
                    if (Entity.category4id == null)
                    {
                        DXMessageBox.Show("Attention", "Saison Obligatoire");
                        return false;
                    }
                    // If no season was selected, it is looked up from the loaded lookup list. A
                    // null result makes the next line throw, which the outer catch shows as a
                    // failed save.
                    if (Selectedcategory4 == null)
                    {
                        Selectedcategory4 = LookUpcategory4s.Entities.Where(x => x.category4id == Mycategory4id).FirstOrDefault();
                    }
                    Entity.produitcode = produit.Getcode(mydbinit.mycontext.produits.AsNoTracking(), saisonid: Convert.ToInt32(Entity.category4id), familleid: Entity.familleid, saisonlib: Selectedcategory4.libellecourt, famillelib: Selectedfamille.libellecourt);
                }
                else if (mydbinit.mysociete.debutproduitcode != null && mydbinit.mysociete.debutproduitcode.StartsWith("famillesousfamille"))
                {
                    int familleid2 = Entity.familleid;
                    // A missing season is passed as 0 in this scheme instead of being rejected.
                    int categ = Entity.category4id == null ? 0 : Entity.category4id.Value;
                    Entity.produitcode = produit.Getcode(mydbinit.mycontext.produits.AsNoTracking(),
                        saisonid:
                    categ, 
                        familleid:  familleid2,  famillelib: Selectedfamille.libellecourt,
                         sousfamillelib: Selectedsousfamille.libellecourt,
                        sousfamilleid: Entity.sousfamilleid
                        );
                }
                else if (mydbinit.mysociete.debutproduitcode != null && mydbinit.mysociete.debutproduitcode.StartsWith("saisonsousfamille"))
                {
                    if (Entity.category4id == null)
                    {
                        DXMessageBox.Show("Attention", "Saison Obligatoire");
                        return false;
                    }
                    if (Selectedcategory4 == null)
                    {
                        Selectedcategory4 = LookUpcategory4s.Entities.Where(x => x.category4id == Mycategory4id).FirstOrDefault();
                    }
                    // This scheme passes the sub-family id and abbreviation in the familleid and
                    // famillelib arguments.
                    Entity.produitcode = produit.Getcode(mydbinit.mycontext.produits.AsNoTracking(), saisonid: Convert.ToInt32(Entity.category4id), familleid: Entity.sousfamilleid, saisonlib: Selectedcategory4.libellecourt, famillelib: Selectedsousfamille.libellecourt);
                }
                else if (mydbinit.mysociete.debutproduitcode != null && mydbinit.mysociete.debutproduitcode.StartsWith("sousfamille"))
                {
                    if (Selectedsousfamille == null)
                    {
                        Selectedsousfamille = mycontext.sousfamilles.AsNoTracking().Where(x => (x.sousfamilleid == Mysousfamilleid)).FirstOrDefault();
                    }
                    // The sub-family's short label is part of the code, so an empty or missing one
                    // stops the save.
                    if (Selectedsousfamille == null || string.IsNullOrEmpty(Selectedsousfamille.libellecourt))
                    {
                        DXMessageBox.Show("Attention", "Abrege Sous famille  Obligatoire");
                        return false;
                    }
                    
                    Entity.produitcode = produit.Getcode(mydbinit.mycontext.produits.AsNoTracking(), familleid: Entity.familleid, sousfamillelib: Selectedsousfamille.libellecourt, sousfamilleid: Entity.sousfamilleid);
                }

                else if (mydbinit.mysociete.debutproduitcode != null && mydbinit.mysociete.debutproduitcode.StartsWith("marque"))
                {
                    if (Selectedcategory2 == null)
                    {
                        Selectedcategory2 = mycontext.categories2.AsNoTracking().Where(x => (x.category2id == Mycategory2id)).FirstOrDefault();
                    }
                    // The category2 short label is part of the code, so an empty or missing one
                    // stops the save.
                    if (Selectedcategory2 == null || string.IsNullOrEmpty(Selectedcategory2.libellecourt))
                    {
                        DXMessageBox.Show("Attention", "Abrege Marque  Obligatoire");
                        return false;
                    }

                    Entity.produitcode = produit.Getcode(mydbinit.mycontext.produits.AsNoTracking(), familleid: Entity.familleid,
                        marquelib: Selectedcategory2.libellecourt, marqueid: Selectedcategory2.category2id);
                }
                else
                {
                    Entity.produitcode = produit.Getcode(mydbinit.mycontext.produits.AsNoTracking());
                }
                // Every new-product branch, including the hand-typed one, passes through this code
                // uniqueness check.
                if (mycontext.produits.AsNoTracking().Select(x => x.produitcode).Where(x => x == Entity.produitcode).FirstOrDefault() != null)
                {
                    DXMessageBox.Show("Attention", "Code existe déja"); return false;
                }
                // Labels are compared lower-cased, so "Verre A" is rejected when "verre a" exists.
                if (mydbinit.controledupliquelibelle)
                {
                    if (mycontext.produits.AsNoTracking().Select(x => x.produitlibelle.ToLower()).Where(x => x == Entity.produitlibelle.ToLower()).FirstOrDefault() != null)
                    {
                        DXMessageBox.Show("Attention", "Désignation existe déja"); return false;
                    }
                }
                // Reference and barcode2 are checked only when filled, so any number of products
                // may leave them empty.
                if (!string.IsNullOrEmpty(Entity.reference))
                {
                    if (mycontext.produits.AsNoTracking().Select(x => x.reference).Where(x => x == Entity.reference).FirstOrDefault() != null)
                    {
                        DXMessageBox.Show("Attention", "Reference existe déja"); return false;
                    }
                }
                if (!string.IsNullOrEmpty(Entity.barcode2))
                {
                    if (mycontext.produits.AsNoTracking().Select(x => x.barcode2).Where(x => x == Entity.barcode2).FirstOrDefault() != null)
                    {
                        DXMessageBox.Show("Attention", "Barcode existe déja"); return false;
                    }
                }
                // New weighable products of type 5 get a scale code when Isbalance is on.
                if (mydbinit.Isbalance)
                {
                    if (Entity.ispesable && Entity.typeproduitid == 5)
                    {
                        Entity.codebalance = produit.GetCodeBalance(mycontext.produits.AsNoTracking());
                    }
                }
            }
            else
            {
                // For an existing product, the same checks exclude the product itself by
                // produitid.
                if (mydbinit.controledupliquelibelle)
                {
                    if (mycontext.produits.AsNoTracking().Where(x => (x.produitid != Entity.produitid) && (x.produitlibelle.ToLower() == Entity.produitlibelle.ToLower())).FirstOrDefault() != null)
                    {
                        DXMessageBox.Show("Attention", "Désignation existe déja");
                        return false;
                    }
                }
                if (!string.IsNullOrEmpty(Entity.reference))
                {
                    if (mycontext.produits.AsNoTracking().Where(x => (x.reference == Entity.reference) && (x.produitid != Entity.produitid)).FirstOrDefault() != null)
                    {
                        DXMessageBox.Show("Attention", "Reference existe déja"); return false;
                    }
                }
                if (!string.IsNullOrEmpty(Entity.barcode2))
                {
                    if (mycontext.produits.AsNoTracking().Where(x => (x.barcode2 == Entity.barcode2) && (x.produitid != Entity.produitid)).FirstOrDefault() != null)
                    {
                        DXMessageBox.Show("Attention", "Barcode existe déja"); return false;
                    }
                }
            }
            // datemodification is set on every save, including the first.
            Entity.datemodification = DateTime.Now;

            // Tax rates are copied from the selected tax family onto the entity. Any null
            // selection below leaves the entity's stored id unchanged.
            if (Selectedtaxefamille != null)
            {
                Entity.taxefamilleid = Selectedtaxefamille.taxefamilleid;
                Entity.dcachat = Selectedtaxefamille.dcachat;
                Entity.dcvente = Selectedtaxefamille.dcvente;
                Entity.fodecachat = Selectedtaxefamille.fodecachat;
                Entity.fodecvente = Selectedtaxefamille.fodecvente;
                Entity.tvaachat = Selectedtaxefamille.tvaachat;
                Entity.tvavente = Selectedtaxefamille.tvavente;
            }
            if (Selectedtypeproduit != null)
            {
                Entity.typeproduitid = Selectedtypeproduit.typeproduitid;
            }
            if (Selectedunite != null)
            {
                Entity.uniteid = Selectedunite.uniteid;
            }
            if (Selectedfamille != null)
            {
                Entity.familleid = Selectedfamille.familleid;
            }
            if (Selectedsousfamille != null)
            {
                Entity.sousfamilleid = Selectedsousfamille.sousfamilleid;
            }
            if (Selectedfournisseur != null)
            {
                Entity.fournisseurid = Selectedfournisseur.fournisseurid;
            }
            if (Selectedcategory != null)
            {
                Entity.categoryid = Selectedcategory.categoryid;
            }
            if (Selectedcategory2 != null)
            {
                Entity.category2id = Selectedcategory2.category2id;
            }
            if (Selectedcategory2 != null)
            {
                Entity.category2id = Selectedcategory2.category2id;
            }
            if (Selectedcategory3 != null)
            {
                Entity.category3id = Selectedcategory3.category3id;
            }
            if (Selectedcategory4 != null)
            {
                Entity.category4id = Selectedcategory4.category4id;
            }
            // Upper-casing happens after the label duplicate check. That check compares lower
            // case, so its outcome is the same.
            if (mydbinit.isupperlibelle)
            {
                Entity.produitlibelle = Entity.produitlibelle.ToUpper();
            }
            // Under Isbalance, type 5 weighable products keep or get a scale code, and any product
            // not of type 5 has its scale code cleared.
            if (mydbinit.Isbalance)
            {
                if (Entity.ispesable && Entity.typeproduitid == 5)
                {
                    if (String.IsNullOrEmpty(Entity.codebalance))
                    {
                        Entity.codebalance = produit.GetCodeBalance(mycontext.produits.AsNoTracking());
                    }
                }
                if (Entity.typeproduitid != 5)
                {
                    if (!String.IsNullOrEmpty(Entity.codebalance))
                    {
                        Entity.codebalance = null;
                    }
                }
            }
            // base.SaveCore does the actual write. Its false result is passed on unchanged.
            if (!base.SaveCore())
                return false;
        }
        catch (Exception err)
        {

            DXMessageBox.Show(err.Message);
            return false;
        }

        return true;

    }
}
