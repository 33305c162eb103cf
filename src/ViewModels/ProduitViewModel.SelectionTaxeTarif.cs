/*
 * Keeps the product form's lookup choices, tax rates and price tiers in step with the edited
 * produit record. Each My…id setter writes its id straight into Entity, and a tax family change
 * while loadedtaxe is set calls Remplirtaxe. Remplirtaxe copies the family's rates into Entity and
 * the mirrored properties, then derives cost price and margins from the mydbinit settings.
 * EditOrder fills each tab's navigation frame once, tracked by Loaded… flags. The three tier
 * fields recompute one another through calcultarif under the calctarif guard, while grid rows are
 * loaded by remplirtarifproduit, edited by CellValueChanged and deleted by Deleterowtarif.
 */
using Dapper;
using DevExpress.Mvvm;
using DevExpress.Mvvm.DataAnnotations;
using DevExpress.Mvvm.POCO;
using DevExpress.Xpf.Grid;
using Galvalia.Common;
using Galvalia.departmentContextDataModel;
using Galvalia.Model;
using Microsoft.EntityFrameworkCore;
using Microsoft.Win32;
using Syncfusion.Windows.Tools.Controls;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Collections.ObjectModel;
using System.Data;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;

namespace Galvalia.ViewModels
{
    public partial class ProduitViewModel : SingleObjectViewModel<Galvalia.Model.produit, long, IdepartmentContextUnitOfWork>
    {
        /// <summary>
        /// The Selected… properties only hold the picked lookup object and never touch Entity. Each
        /// one has a matching My…id property below, and only that property writes to the record.
        /// </summary>
        public Galvalia.Model.category2 Selectedcategory2
        {
            get { return selectedcategory2; }
            set
            {
                if (selectedcategory2 == value) return;
                selectedcategory2 = value;
                RaisePropertyChanged(x => x.Selectedcategory2);
            }
        }

        /// <summary>
        /// Because the setter returns early on an equal value, assigning the id it already holds
        /// neither raises a notification nor writes Entity.category2id again.
        /// </summary>
        public int Mycategory2id
        {
            get
            {
                return mycategory2id;
            }
            set
            {
                if (mycategory2id == value) return;
                mycategory2id = value;
                RaisePropertyChanged(x => x.Mycategory2id);
                // The setter pushes the id into Entity right away, so the record changes as soon
                // as the user picks a value, before any save.
                Entity.category2id = Mycategory2id;
            }
        }
        /// <summary>
        /// Holds the chosen object for the third category level. Like the second level, it leaves
        /// Entity alone.
        /// </summary>
        public Galvalia.Model.category3 Selectedcategory3
        {
            get { return selectedcategory3; }
            set
            {
                if (selectedcategory3 == value) return;
                selectedcategory3 = value;
                RaisePropertyChanged(x => x.Selectedcategory3);
            }
        }

        /// <summary>
        /// Same pattern as Mycategory2id: a changed id is announced and then copied into
        /// Entity.category3id at once.
        /// </summary>
        public int Mycategory3id
        {
            get
            {
                return mycategory3id;
            }
            set
            {
                if (mycategory3id == value) return;
                mycategory3id = value;
                RaisePropertyChanged(x => x.Mycategory3id);
                Entity.category3id = Mycategory3id;
            }
        }
        /// <summary>
        /// Holds the chosen object for the fourth category level. It is not written to the record.
        /// </summary>
        public Galvalia.Model.category4 Selectedcategory4
        {
            get { return selectedcategory4; }
            set
            {
                if (selectedcategory4 == value) return;
                selectedcategory4 = value;
                RaisePropertyChanged(x => x.Selectedcategory4);
            }
        }

        /// <summary>
        /// A changed id is copied into Entity.category4id right after the notification.
        /// </summary>
        public int Mycategory4id
        {
            get
            {
                return mycategory4id;
            }
            set
            {
                if (mycategory4id == value) return;
                mycategory4id = value;
                RaisePropertyChanged(x => x.Mycategory4id);
                Entity.category4id = Mycategory4id;
            }
        }
        /// <summary>
        /// Holds the chosen group object. Only Mygroupeid carries the choice into the record.
        /// </summary>
        public Galvalia.Model.groupe Selectedgroupe
        {
            get { return selectedgroupe; }
            set
            {
                if (selectedgroupe == value) return;
                selectedgroupe = value;
                RaisePropertyChanged(x => x.Selectedgroupe);
            }
        }

        /// <summary>
        /// Nullable, so assigning null clears Entity.groupeid instead of being ignored.
        /// </summary>
        public int? Mygroupeid
        {
            get
            {
                return mygroupeid;
            }
            set
            {
                if (mygroupeid == value) return;
                mygroupeid = value;
                RaisePropertyChanged(x => x.Mygroupeid);
                Entity.groupeid = Mygroupeid;
            }
        }
        /// <summary>
        /// This field, not Mytaxefamilleid, is what the tax family setter passes to Remplirtaxe, so
        /// the rates loaded there come from whichever object is selected at that moment.
        /// </summary>
        public Galvalia.Model.taxefamille Selectedtaxefamille
        {
            get { return selectedtaxefamille; }
            set
            {
                if (selectedtaxefamille == value) return;
                selectedtaxefamille = value;
                RaisePropertyChanged(x => x.Selectedtaxefamille);
            }
        }

        /// <summary>
        /// Remplirtaxe reads the typeproduitid written here. A value of 3 makes it take cost price
        /// from cout_revient, but changing the type does not itself rerun that calculation.
        /// </summary>
        public int Mytypeproduitid
        {
            get
            {
                return mytypeproduitid;
            }
            set
            {
                if (mytypeproduitid == value) return;
                mytypeproduitid = value;
                RaisePropertyChanged(x => x.Mytypeproduitid);
                Entity.typeproduitid = Mytypeproduitid;
            }
        }

        /// <summary>
        /// Nullable, so null is written through to Entity.modecommissionid and clears the
        /// commission mode on the record.
        /// </summary>
        public int? Mymodecommissionid
        {
            get
            {
                return mymodecommissionid;
            }
            set
            {
                if (mymodecommissionid == value) return;
                mymodecommissionid = value;
                RaisePropertyChanged(x => x.Mymodecommissionid);
                Entity.modecommissionid = Mymodecommissionid;
            }
        }

        public int Mytaxefamilleid
        {
            get
            {
                return mytaxefamilleid;
            }
            set
            {
                if (mytaxefamilleid == value) return;
                mytaxefamilleid = value;
                RaisePropertyChanged(x => x.Mytaxefamilleid);
                // The tax rates are only reloaded once loadedtaxe is set, so the first id assigned
                // while the record loads does not overwrite the rates already stored on the
                // record.
                Entity.taxefamilleid = Mytaxefamilleid;
                // While loadedtaxe is false, only the id is stored. The rates and prices already
                // on the record are left as they are.
                if (loadedtaxe == true)
                {
                    // IsLocked stays set while the rates are copied in, so the price setters it
                    // touches are flagged as locked during the recompute.
                    IsLocked = true;
                    // Remplirtaxe sets IsLocked itself and clears it in its own finally block
                    // before it returns. If selectedtaxefamille is null, it returns early and
                    // leaves the rates unchanged, but the recompute below still runs.
                    Remplirtaxe(selectedtaxefamille);
                    // Prices are worked out again from the purchase net price ("ht_achat"), so a
                    // change of tax family keeps the purchase price and moves the others.
                    calcul_taxe("ht_achat");
                    IsLocked = false;
                }
            }
        }
        /// <summary>
        /// Holds the chosen unit object. The record gets the unit only through Myuniteid.
        /// </summary>
        public Galvalia.Model.unite Selectedunite
        {
            get { return selectedunite; }
            set
            {
                if (selectedunite == value) return;
                selectedunite = value;

                RaisePropertyChanged(x => x.Selectedunite);
            }
        }
        /// <summary>
        /// A changed id is copied into Entity.uniteid at once.
        /// </summary>
        public int Myuniteid
        {
            get
            {
                return myuniteid;
            }
            set
            {
                if (myuniteid == value) return;
                myuniteid = value;
                RaisePropertyChanged(x => x.Myuniteid);
                Entity.uniteid = Myuniteid;
            }
        }

        /// <summary>
        /// Holds the chosen supplier object. Only Myfournisseurid writes the supplier to the
        /// record.
        /// </summary>
        public Galvalia.Model.fournisseur Selectedfournisseur
        {
            get { return selectedfournisseur; }
            set
            {
                if (selectedfournisseur == value) return;
                selectedfournisseur = value;
                RaisePropertyChanged(x => x.Selectedfournisseur);
            }
        }

        /// <summary>
        /// Nullable long, so null clears Entity.fournisseurid and any other value is stored as
        /// given.
        /// </summary>
        public long? Myfournisseurid
        {
            get
            {
                return myfournisseurid;
            }
            set
            {
                if (myfournisseurid == value) return;
                myfournisseurid = value;
                RaisePropertyChanged(x => x.Myfournisseurid);
                Entity.fournisseurid = Myfournisseurid;
            }
        }
        /// <summary>
        /// Copies every public property of fromExpando into the dynamic destination by name. Add
        /// throws if destination already holds a key with the same name.
        /// </summary>
        public static void copyToExpando(dynamic destination, object fromExpando, string[] fieldnames)
        {
            // The dynamic destination must implement IDictionary<string, object>, as ExpandoObject
            // does. Any other type throws InvalidCastException here.
            var funcField = (IDictionary<string, object>)destination;
            foreach (var field in fromExpando.GetType().GetProperties())
            {
                funcField.Add(field.Name, field.GetValue(fromExpando));
            }
            // Overwrites the first slot of the caller's array. An empty array throws
            // IndexOutOfRangeException, and a null one throws NullReferenceException.
            fieldnames[0] = "modf";
        }
        /// <summary>
        /// The setter raises no change notification, so a value set from code is not pushed to the
        /// view.
        /// </summary>
        public int SelectedIndexTab
        {
            get { return selectedIndex; }
            set
            {
                selectedIndex = value;
            }
        }
        /// <summary>
        /// The four Show… flags are plain properties. Remplirtaxe raises their notifications by
        /// hand after setting them.
        /// </summary>
        public bool Showdcachat { get; set; }
        public bool Showdcvente { get; set; }
        public bool Showfodecachat { get; set; }
        public bool Showfodecvente { get; set; }
        /// <summary>
        /// Takes either a taxefamille object or a boxed int id; myrefresh passes the int form. Any
        /// other argument type fails the int cast, and the catch swallows it with nothing changed.
        /// </summary>
        [Command()]
        public void Remplirtaxe(object fam_taxe)
        {
            try
            {
                if (fam_taxe == null)
                {
                    return;
                }
                if (fam_taxe == null)
                    return;
                // Set before any field changes so that all assignments below happen with IsLocked
                // true. The finally block clears it.
                IsLocked = true;
                int _id = 0;
                if (fam_taxe is Galvalia.Model.taxefamille)
                {
                    _id = (fam_taxe as Galvalia.Model.taxefamille).taxefamilleid;
                }
                else
                {
                    // An int argument is used directly as the taxefamilleid to look up.
                    _id = (int)fam_taxe;
                }
                // FirstOrDefault gives null for an unknown id; the next line then throws, and the
                // catch leaves the fields partly updated.
                Galvalia.Model.taxefamille taxefamille = UnitOfWork.taxefamilles.Where(item => item.taxefamilleid == _id).FirstOrDefault();
                // A rate of zero hides its field in the view; only rates above zero are shown.
                Showdcachat = taxefamille.dcachat > 0;
                Showdcvente = taxefamille.dcvente > 0;
                Showfodecachat = taxefamille.fodecachat > 0;
                Showfodecvente = taxefamille.fodecvente > 0;
                RaisePropertyChanged(x => x.Showdcachat);
                RaisePropertyChanged(x => x.Showdcvente);
                RaisePropertyChanged(x => x.Showfodecachat);
                RaisePropertyChanged(x => x.Showfodecvente);
                // The purchase and sale rates are written to Entity first. The My… properties
                // below are then copied from Entity, so both always end up holding the same rates.
                Entity.dcachat = taxefamille.dcachat; Entity.fodecachat = taxefamille.fodecachat; Entity.tvaachat = taxefamille.tvaachat;
                Entity.dcvente = taxefamille.dcvente; Entity.fodecvente = taxefamille.fodecvente; Entity.tvavente = taxefamille.tvavente;
                Mydc_achat = Entity.dcachat;
                Myfodec_achat = Entity.fodecachat;
                Mytva_achat = Entity.tvaachat;
                RaisePropertyChanged(x => x.Mydc_achat);
                RaisePropertyChanged(x => x.Myfodec_achat);
                RaisePropertyChanged(x => x.Mytva_achat);
                Mydc_vente = Entity.dcvente;
                Myfodec_vente = Entity.fodecvente;
                Mytva_vente = Entity.tvavente;

                RaisePropertyChanged(x => x.Mydc_vente);
                RaisePropertyChanged(x => x.Myfodec_vente);
                RaisePropertyChanged(x => x.Mytva_vente);

                // The price fields are refreshed from the record and not recomputed here. The cost
                // price and margins below are derived from these copies.
                Myht_achat = Entity.ht_achat;
                Myttc_achat = Entity.ttc_achat;
                Myht_vente = Entity.ht_vente;
                Myttc_vente = Entity.ttc_vente;
                Myremise_achat = Entity.remise_achat;
                Myremise_vente = Entity.remise_vente;
                Myfrais = Entity.frais;
                Myht_vente2 = Entity.ht_vente2;
                Myttc_vente2 = Entity.ttc_vente2;
                Myremise_vente2 = Entity.remise_vente2;
                // Value of the purchase discount, for example 100 × 10 / 100 = 10.
                Myvremiseachat = Entity.ht_achat * Entity.remise_achat / 100;
                RaisePropertyChanged(x => x.Myvremiseachat);
                // Type 3 products always take their stored cout_revient as cost price. Other
                // products take the gross purchase price when prixrevientttc is set.
                if (mydbinit.prixrevientttc == true)
                {
                    Myprixrevient = (Entity.typeproduitid == 3) ? Entity.cout_revient : Myttc_achat;
                }

                else
                {
                    // Net purchase price less discount, plus dc and fodec, plus fees. For example,
                    // ht 100, discount 10, dc 2, fodec 1, fees 5 gives 100 × 0.9 × 1.03 + 5 =
                    // 97.7.
                    Myprixrevient = (Entity.typeproduitid == 3) ? Entity.cout_revient : (Myht_achat * (1 - Myremise_achat / 100) * (1 + (Mydc_achat + Myfodec_achat) / 100) + Myfrais);
                }

                // The margin value is taken on the net sale price by default. In mode 1 it is
                // taken on the gross sale price.
                decimal vmarge = Myht_vente - Myprixrevient;
                // Mode 1 switches the margin value to the gross sale price. For example, gross
                // sale 119 and cost 97.7 give 21.3.
                if (mydbinit.modemarge == 1)
                {
                    vmarge = Myttc_vente - Myprixrevient;
                }
                // Mode 2 gives a markup on the raw purchase price and ignores cost price. For
                // example, buy 100, sell 120 gives 20 %. Other modes divide by cost price: 22.3 /
                // 97.7 ≈ 22.8 %. A zero divisor gives 0 instead of throwing.
                if (mydbinit.modemarge == 2)
                {
                    // A purchase price of zero gives a margin of 0 instead of a division error.
                    Mymarge = Myht_achat != 0 ? (Myht_vente - Myht_achat) / Myht_achat * 100 : 0;
                }
                else
                {
                    Mymarge = Myprixrevient > 0 ? (vmarge / Myprixrevient) * 100 : 0;
                }

                // Myvmarge keeps the cost-based value worked out above even in mode 2, where
                // Mymarge is computed from the purchase price instead.
                Myvmarge = vmarge;

                // The same rules are applied again for the second sale price tier.
                vmarge = Myht_vente2 - Myprixrevient;

                if (mydbinit.modemarge == 1)
                {
                    vmarge = Myttc_vente2 - Myprixrevient;
                }
                if (mydbinit.modemarge == 2)
                {
                    Mymarge2 = Myht_achat != 0 ? (Myht_vente2 - Myht_achat) / Myht_achat * 100 : 0;
                }
                else
                {
                    Mymarge2 = Myprixrevient > 0 ? (vmarge / Myprixrevient) * 100 : 0;
                }
                // Myvmarge2 follows the same rule as Myvmarge, using the second-tier sale prices.
                Myvmarge2 = vmarge;
            }
            catch (Exception ex)
            {
            }
            finally
            {
                // IsLocked is always cleared on exit, including when the rates fail to load.
                IsLocked = false;
            }
        }

        /// <summary>
        /// The parameter is the tab index as a boxed int; any other type fails the cast and is
        /// swallowed. Each tab's frame is navigated only the first time it is opened, and its
        /// Loaded… flag then stops repeat navigation until something clears it.
        /// </summary>
        [Command()]
        public virtual void EditOrder(object parameter)
        {
            try
            {
                if (this != null)
                {
                    if (parameter != null)
                    {
                        int ind = (int)parameter;
                        if (ind == 0)
                        {
                            // On a new record, returning here also skips clearing Loadedtarif.
                            if (this == null || IsNew())
                            {
                                return;
                            }
                            // Going back to the first tab clears Loadedtarif, so the price list
                            // page is loaded again with fresh data the next time it is opened.
                            Loadedtarif = false;
                        }
                        if (ind == 2)
                        {
                            // Loadedpiece is set only after a successful navigation. A new record
                            // that returns early can therefore load this tab once it has been
                            // saved.
                            if (!Loadedpiece)
                            {
                                if (this == null || Entity == null || IsNew())
                                {
                                    return;
                                }

                                // The attachments page is filtered by a document type id and this
                                // product's id.
                                GetService<INavigationService>("dxFrameNavigationServicet").Navigate("piecejointeView", new System.Collections.Generic.Dictionary<string, object>
                            {
                                {
                                    "typeid",
                                    24
                                },
                                {
                                    "documentid",
                                    Entity.produitid
                                }
                    }, this);
                                // From here on, reopening this tab leaves the frame as it is.
                                Loadedpiece = true;
                            }


                        }
                        else if (ind == 5)
                        {
                            if (!Loadedproduit2)
                            {
                                if (this == null || IsNew())
                                {
                                    return;
                                }
                                // The frame for tab 5 receives only the product id.
                                GetService<INavigationService>("dxFrameNavigationService").Navigate("produit2View", Entity.produitid);
                                Loadedproduit2 = true;
                            }


                        }
                        else if (ind == 4)
                        {
                            if (!Loadedformule)
                            {
                                if (this == null || IsNew())
                                {
                                    return;
                                }
                                // Tab 4 navigates its own frame service with the product id.
                                GetService<INavigationService>("dxFrameNavigationServiceformule").Navigate("formuleView", Entity.produitid);
                                Loadedformule = true;
                            }
                        }
                        else if (ind == 3)
                        {
                            if (!Loadedequivalent)
                            {
                                if (this == null || IsNew())
                                {
                                    return;
                                }
                                // Tab 3 navigates its own frame service with the product id.
                                GetService<INavigationService>("dxFrameNavigationServiceequivalent").Navigate("produitequivalentView", Entity.produitid);
                                Loadedequivalent = true;
                            }
                        }
                        else if (ind == 5)
                        {
                            if (!Loadedlot)
                            {
                                if (this == null || IsNew())
                                {
                                    return;
                                }
                                GetService<INavigationService>("dxFrameNavigationServicelot").Navigate("produitlotView", Entity.produitid);
                                Loadedlot = true;
                            }
                        }
                        else if (ind == 2)
                        {
                            if (!Loadednomenclature)
                            {
                                if (this == null || IsNew())
                                {
                                    return;
                                }
                                GetService<INavigationService>("dxFrameNavigationServicenomenclature").Navigate("nomenclatureView", Entity.produitid);
                                Loadednomenclature = true;
                            }
                        }
                        else if (ind == 7)
                        {
                            if (!Loadedtarif)
                            {
                                if (this == null || IsNew())
                                {
                                    return;
                                }
                                // The price list page receives the entity itself and this view
                                // model, not just the id, so it works on the same record being
                                // edited.
                                GetService<INavigationService>("dxFrameNavigationServicetarif").Navigate("produittarifView", Entity, this);
                                // Loadedtarif stays set until the user returns to tab 0, which
                                // clears it.
                                Loadedtarif = true;
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
            }
        }
        public bool Isproduction { get; set; }
        public bool Istaillecouleur { get; set; }
        public bool Iscomposition { get; set; }
        /// <summary>
        /// Plain property; myrefresh raises its notification by hand after resetting it to 0.
        /// </summary>
        public int SelectedIndex { get; set; }

        /// <summary>
        /// Saves the entity's state through OnEntitySaved, reloads it from the store, and then
        /// copies in the tax family rates again. This order makes sure the rates are applied to the
        /// freshly loaded record and not to the old one. The view is then sent back to the first
        /// tab.
        /// </summary>
        public void myrefresh()
        {
            try
            {
                // Runs while Entity is still the old instance.
                OnEntitySaved(Entity.produitid, Entity);
                // LoadEntityByKey replaces Entity, so the next line reads taxefamilleid from the
                // reloaded record.
                LoadEntityByKey(Entity.produitid);
                // Passes an int, so Remplirtaxe takes its id branch and looks the family up again.
                Remplirtaxe(Entity.taxefamilleid);
                SelectedIndex = 0;
                RaisePropertyChanged(x => x.SelectedIndex);

            }
            catch (Exception ex)
            {
            }
        }
        /// <summary>
        /// Loads the price tiers for this product in ascending order of qte1. They are read without
        /// tracking, so grid edits are not picked up by mycontext.
        /// </summary>
        void remplirtarifproduit()
        {
            try {
                // For a new or missing record, Listetarifproduits is left as it was.
                if (IsNew() || Entity==null)
                {
                    return;
                }
                // Only rows with this product's id are loaded, in ascending qte1 order, and the
                // query result is passed through GetProduitInfo before it fills a new collection.
                Listetarifproduits =new ObservableCollection<tarifproduitdet>( tarifproduitdet.GetProduitInfo(mycontext.tarifproduitdets.AsNoTracking().Where(x=>x.produitid==Entity.produitid).OrderBy(x=>x.qte1)));
                RaisePropertyChanged(x => x.Listetarifproduits);
            }
            catch (Exception ex) {
            }
        }
        /// <summary>
        /// The tier row that Deleterowtarif removes and CellValueChanged edits. If it is null,
        /// CellValueChanged throws and the exception is swallowed.
        /// </summary>
        public Galvalia.Model.tarifproduitdet MyCurrenttarifItem { get; set; }
        [Command()]
        public void Deleterowtarif(object obj)
        {
            try
            {
                if (MyCurrenttarifItem == null)
                {
                    return;
                }
               // Only a No answer cancels the delete.
               if(DXMessageBox.Show("Confirmation", Galvalia.Localization.ViewResources.Confirmation_Delete_row, MessageBoxButton.YesNo)== MessageBoxResult.No)
                {
                    return;
                }
                // A separate short-lived context is used for the delete. Remove attaches the
                // untracked row and marks it deleted, and the list is then loaded again from the
                // store.
                using (var db = new departmentContext()) {
                    // The row came from an untracked query, so this separate context must attach
                    // it before SaveChanges can delete it.
                    db.tarifproduitdets.Remove(MyCurrenttarifItem);
                    db.SaveChanges();
                }
                // Reloading from the store drops the removed row from the grid.
                remplirtarifproduit();
            }
            catch (Exception ex)
            { }
        }
        /// <summary>
        /// The three tier setters always raise change notifications, even when the value is the
        /// same. The calctarif flag stops the recalculation they start from setting off the other
        /// two setters in turn.
        /// </summary>
        public decimal Myremisetarif
        {
            get
            {
                return _Myremisetarif;
            }
            set
            {
                // The value is stored only when it differs, but the notification and recalculation
                // below always run.
                if (_Myremisetarif != value) _Myremisetarif = value;
                
                RaisePropertyChanged(x => x.Myremisetarif);
                // Setters called from inside calcultarif see calctarif already true and skip this
                // block. One user edit therefore triggers exactly one calculation.
                if (!calctarif)
                {
                    try
                    {
                        calctarif = true;
                        calcultarif("remise");
                    }
                    catch (Exception ex)
                    {
                        // Both the catch and the finally block clear the flag, so it never stays
                        // set after this setter returns.
                        calctarif = false;
                    }
                    finally
                    {
                        calctarif = false;
                    }
                }
            }
        }
      
        public decimal Myhttarif
        {
            get
            {
                return _Myhttarif;
            }
            set
            {
                // Same pattern as Myremisetarif, but a change starts the calculation from the net
                // price.
                if (_Myhttarif != value) _Myhttarif = value;
                
                RaisePropertyChanged(x => x.Myhttarif);
                if (!calctarif)
                {
                    try
                    {
                        calctarif = true;
                        calcultarif("htnet");
                    }
                    catch (Exception ex)
                    {
                        calctarif = false;
                    }
                    finally
                    {
                        calctarif = false;
                    }
                }
            }
        }
      
        public decimal Myttctarif
        {
            get
            {
                return _Myttctarif;
            }
            set
            {
                // Same pattern as Myremisetarif, but a change starts the calculation from the
                // gross price.
                if (_Myttctarif != value) _Myttctarif = value;
              
                RaisePropertyChanged(x => x.Myttctarif);
                if (!calctarif)
                {
                    try
                    {
                        calctarif = true;
                        calcultarif("ttcnet");
                    }
                    catch (Exception ex)
                    {
                        calctarif = false;
                    }
                    finally
                    {
                        calctarif = false;
                    }
                }
            }
        }
        /// <summary>
        /// Keeps the first non-null argument as mygrid and loads the tiers only then. Later calls
        /// do nothing. If the argument is not a GridControl, mygrid stays null and the next call
        /// tries again.
        /// </summary>
        [Command()]
        public void Getgridprint(object obj)
        {
            try
            {
                if (obj != null)
                {
                    if (mygrid == null)
                    {
                        mygrid = obj as DevExpress.Xpf.Grid.GridControl;
                        remplirtarifproduit();
                    }
                }
            }
            catch (Exception ex)
            {

            }
        }
        /// <summary>
        /// Recomputes the other two fields of MyCurrenttarifItem from the edited column, using the
        /// record's sale price and rates. Nothing happens while Entity.ht_vente is zero or less,
        /// and a parameter that is not a CellValue throws and is swallowed.
        /// </summary>
        [Command()]
        public void CellValueChanged(object obj)
        {
            try
            {
                if (obj != null)
                {
                    if (Entity.ht_vente > 0)
                    {
                        var parameter = obj as DevExpress.Mvvm.CellValue;
                        if (parameter.Property == "remise")
                        {
                            var newvalue = parameter.Value;
                            // Reads the discount already stored on the row, not the new value from
                            // the parameter. For example, a sale price of 50 and a discount of 20
                            // give a net price of 40.
                            MyCurrenttarifItem.htnet = Entity.ht_vente * (1 - MyCurrenttarifItem.remise / 100);
                            decimal ttcnet = MyCurrenttarifItem.htnet * (1 + (Entity.dcvente + Entity.fodecvente) / 100) * (1 + Entity.tvavente / 100);
                            MyCurrenttarifItem.ttcnet = ttcnet;

                        }
                        else if (parameter.Property == "htnet")
                        {
                            // Works backwards from the net price. With a sale price of 50 and a
                            // net price of 40, the discount is (1 − 0.8) × 100 = 20.
                            MyCurrenttarifItem.remise = (1 - MyCurrenttarifItem.htnet / Entity.ht_vente) * 100;
                            decimal ttcnet = MyCurrenttarifItem.htnet * (1 + (Entity.dcvente + Entity.fodecvente) / 100) * (1 + Entity.tvavente / 100);
                            MyCurrenttarifItem.ttcnet = ttcnet;
                        }
                        else if (parameter.Property == "ttcnet")
                        {
                            // Strips dc, fodec and VAT from the gross price before the discount is
                            // derived. The rows were loaded untracked, so these edits are not
                            // saved by this method.
                            MyCurrenttarifItem.htnet = (MyCurrenttarifItem.ttcnet) / ((1 + (Entity.dcvente + Entity.fodecvente) / 100) * (1 + Entity.tvavente / 100));
                            MyCurrenttarifItem.remise = (1 - MyCurrenttarifItem.htnet / Entity.ht_vente) * 100;
                        }
                    }
                }
            }
            catch (Exception ex)
            {

            }
        }
        private void Mygrid_ItemsSourceChanged(object sender, ItemsSourceChangedEventArgs e)
        {

        }

        private void Mygrid_CurrentItemChanged(object sender, CurrentItemChangedEventArgs e)
        {

        }

        /// <summary>
        /// Works out the other two tier fields from the one named by itemname. For example, sale
        /// price 200, discount 10 → net 180; with dc + fodec 3 and VAT 19 → gross 180 × 1.03 × 1.19
        /// = 220.626. "ttcnet" runs this backwards: net = gross / (1.03 × 1.19), and discount = (1
        /// − net / 200) × 100.
        /// </summary>
        void calcultarif(string itemname)
        {
            try
            {
                // When the sale price is zero or less, the fields keep what was typed. This also
                // avoids dividing by zero in the htnet and ttcnet cases.
                if (Entity.ht_vente > 0)
                {
                    switch (itemname)
                    {
                        case "remise":
                            Myhttarif = Entity.ht_vente * (1 - Myremisetarif / 100);
                            // Uses the net price just set on the line above, so the two
                            // assignments must stay in this order.
                            Myttctarif = Myhttarif * (1 + (Entity.dcvente + Entity.fodecvente) / 100) * (1 + Entity.tvavente / 100);
                            break;
                        case "htnet":
                            // For example, a sale price of 200 and a net price of 150 give (1 −
                            // 0.75) × 100 = 25.
                            Myremisetarif = (1 - Myhttarif / Entity.ht_vente) * 100;
                            Myttctarif = Myhttarif * (1 + (Entity.dcvente + Entity.fodecvente) / 100) * (1 + Entity.tvavente / 100);
                            break;
                        case "ttcnet":
                            Myhttarif = (Myttctarif) / ((1 + (Entity.dcvente + Entity.fodecvente) / 100) * (1 + Entity.tvavente / 100));
                            // Relies on the net price set on the line above, so these two
                            // assignments must stay in this order as well.
                            Myremisetarif = (1 - Myhttarif / Entity.ht_vente) * 100;
                            break;
                        default:
                            break;
                    }

                }
            }
            catch(Exception ex)
            {

            }
            finally
            {
                // calctarif is cleared here as well as in the caller, so one failed calculation
                // cannot block all later ones.
                calctarif = false;
            }
        }
        public decimal Myqte1 { get; set; }
        public decimal Myqte2 { get; set; }
        [Command()]
        public void Addsimilaire(object obj)
        {
            try {
                long _produitid = 0;
                // For a new record the dialog is opened with id 0.
                if (!IsNew())
                {
                    _produitid=Entity.produitid;
                }
                // The dialog receives this view model and the product id. ShowDialog blocks until
                // it closes.
                Galvalia.Views.affectsimilaireView er = new Galvalia.Views.affectsimilaireView(this, _produitid);
                er.ShowDialog();

            }catch(Exception ex)
            {
                // Unlike most handlers here, a failure is shown to the user instead of being
                // swallowed.
                MessageBox.Show(ex.Message, "",  MessageBoxButton.OK , MessageBoxImage.Error);
            
            }
        }
         [Command()]
        public void Updatetarifqte(object obj)
        {
            try
            {
                long _produitid = 0;
                // The tier dialogs need a saved product, so a new record returns without opening
                // them. Rr_Closed runs when the dialog closes.
                if (!IsNew())
                {
                    _produitid = Entity.produitid;
                }
                else
                {
                    return;
                }
                Galvalia.Views.produittarifbyqteView er = new Galvalia.Views.produittarifbyqteView(this, _produitid);
                // The handler is attached before ShowDialog because ShowDialog does not return
                // until the window has already closed.
                er.Closed += Rr_Closed;
                er.ShowDialog();

            }
            catch (Exception ex)
            {
                {
                    MessageBox.Show(ex.Message, "", MessageBoxButton.OK, MessageBoxImage.Error);
                  
                }
            }
        }
        [Command()]
        public void  Updatetarif(object obj)
        {
                try
                {
                    long _produitid = 0;
                    if (!IsNew())
                    {
                        _produitid = Entity.produitid;
                    }
                    else
                    {
                        return;
                    }
                    // Opens the tier price dialog for a saved product only. A new record has
                    // already returned above.
                    Galvalia.Views.produittarifView er = new Galvalia.Views.produittarifView(this, _produitid);
                    // The same Rr_Closed handler serves both tier dialogs, so it runs after either
                    // one closes.
                    er.Closed += Rr_Closed;
                    er.ShowDialog();
                }catch(Exception ex)
                {
                MessageBox.Show(ex.Message, "", MessageBoxButton.OK, MessageBoxImage.Error);
            }
            
        }
    }
}
