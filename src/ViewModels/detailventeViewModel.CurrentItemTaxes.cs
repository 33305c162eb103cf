/*
 * Builds the sales tax lines for a product and switches which detail line is being edited.
 * remplir_taxe2 reads the sales taxeconfigs of a tax family and groups them by priorite. It
 * appends one Detailitemsremise per tax to itemsremise, and each later tier is taxed on a base
 * grown by the earlier tiers. The MyCurrentItem setter works in one of two ways. Given null, it
 * resets to a blank detail row whose type depends on Mytypeid; given a row, it loads that row into
 * Selecteddet, SelectedProduct and Myproduitid. Every assignment to SelectedProduct also calls
 * Remplirprix(null).
 */
using DevExpress.Mvvm;
using Galvalia.Common;
using Galvalia.Model;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Galvalia.ViewModels
{
    public partial class detailventeViewModel : ViewModelBase
    {
        bool _Loadeddetcommande;
        /// <summary>
        /// Plain flag: the setter only stores the value and raises no change notification.
        /// </summary>
        public bool Loadeddetcommande
        {
            get { return _Loadeddetcommande; }
            set {
                _Loadeddetcommande = value;
            }
        }

        /// <summary>
        /// Appends one Detailitemsremise per sales tax of the product's tax family to itemsremise,
        /// computing each tier on the base compounded by the earlier tiers; any exception is
        /// passed on to the caller.
        /// </summary>
        private void remplir_taxe2(decimal base_ht,bool isadding)
        {
            try
            {

                List<int> taxelist = new List<int>();               
                List<taxeconfig> taxemylistconfig = new List<taxeconfig>();
                int idtaxefamille = getmyvalueint(Selecteddet, "taxefamilleid");
                if (isadding)
                {
                    // Gets the distinct tier numbers of the family's sales taxes, requested in
                    // priorite order; if there are none, the loop below adds nothing.
                    taxelist = (from item in mycontext.taxeconfigs where item.isvente == true && item.taxefamilleid == SelectedProduct.taxefamilleid
                                orderby item.priorite select item).Select(p => p.priorite).Distinct().ToList();
                    // Gets every sales tax of the family, so each tier can be picked out of this
                    // list without another query.
                    taxemylistconfig = (from item in mycontext.taxeconfigs where item.taxefamilleid == SelectedProduct.taxefamilleid && item.isvente == true select item).ToList();
                }
                else
                {
                    idtaxefamille = SelectedProduct.taxefamilleid;

                    taxelist = (from item in mycontext.taxeconfigs where item.isvente == true && item.taxefamilleid == idtaxefamille
                                orderby item.priorite select item).Select(p => p.priorite).Distinct().ToList();
                    taxemylistconfig = (from item in mycontext.taxeconfigs where item.taxefamilleid == idtaxefamille && item.isvente == true select item).ToList();
                }
                decimal myvaleur = 0;
                // MHT is the running base: it starts at base_ht and grows after each tier by that
                // tier's combined rate.
                decimal MHT = base_ht;
                decimal valeurmytaxeprior = 0;

                foreach (var item in taxelist)
                {
                    // Reset for each tier so that myvaleur sums only the rates sharing this
                    // priorite.
                    myvaleur = 0;
                    foreach (var items in taxemylistconfig.Where(x => x.priorite == item))
                    {
                        // All taxes of one tier use the same base. Example: base 100, tier 1 at 7%
                        // gives 7, tier 2 at 10% then gives 10.7 on 107.
                        valeurmytaxeprior = (MHT * items.taux) / 100;
                        myvaleur = myvaleur + items.taux;
                        itemsremise.Add(new Detailitemsremise() { code = items.taxeid.ToString(), libelle = items.taxeconfiglibelle, taux = items.taux, valeur = valeurmytaxeprior, priorite = items.priorite, isenabled = true });
                    }
                    // Compounds the base for the next tier; two 5% taxes in one tier raise it by
                    // 10%, not 10.25%.
                    MHT = MHT * (1 + (myvaleur / 100));
                }
            }
            catch (Exception)
            {
                // A bare throw rethrows the exception with its original stack trace.
                throw;
            }
        }
        #region properties

        public Model.produit SelectedProduct { 
            get
            {
                return selectedProduct;
            }
            set
            {                
                if (selectedProduct != value)
                {
                    selectedProduct = value;
                }
                // Raised even when the value is unchanged, and Remplirprix(null) runs on every
                // assignment, including null.
                RaisePropertyChanged("SelectedProduct");                
                Remplirprix(null);
            } }

        public dynamic MyCurrentItem
        {
            get
            {
                return myCurrentItem;
            }
            set
            {                   

                // A null value starts a new line: Selecteddet gets an empty detail entity matching
                // Mytypeid, and a Mytypeid not listed below leaves it unchanged.
                if (value == null)
                {




                    if (Mytypeid == 0)
                    {
                        Selecteddet = new detcdevis();

                    }
                    if (Mytypeid == 1)
                    {
                        Selecteddet = new Galvalia.Model.detcc();

                    }
                    if (Mytypeid == 2)
                    {
                        Selecteddet = new Galvalia.Model.detcbl();

                    }
                    if (Mytypeid == 20)
                    {
                        Selecteddet = new Galvalia.Model.detcblt();
                    }
                    if (Mytypeid == 3)
                    {
                        Selecteddet = new detcfacture();

                    }
                    if (Mytypeid == 5)
                    {
                        Selecteddet = new detcbr();

                    }
                    if (Mytypeid == 6)
                    {
                        Selecteddet = new detcavoir();

                    }
                    if (Mytypeid == 4)
                    {
                        Selecteddet = new detcticket();

                    }
                    ISADD = true;
                    RaisePropertyChanged("ISADD");

                    Myproduitid = null;
                    RaisePropertyChanged("Myproduitid");

                    // Goes through the SelectedProduct setter, so Remplirprix(null) also runs
                    // during the reset.
                    SelectedProduct = null;
                    RaisePropertyChanged("SelectedProduct");
                    



                    TileEdit = "Nouveau Ligne";
                    RaisePropertyChanged("TileEdit");
                    Couleurtaille = "";
                    RaisePropertyChanged("Couleurtaille");

                }


                // The reset above has already happened even if the method returns here, for
                // example when null is set while myCurrentItem is already null.
                if (myCurrentItem == value)
                {
                    return;
                }
                myCurrentItem = value;
                RaisePropertyChanged("MyCurrentItem");
                
 



                if (myCurrentItem != null)
                {

                    Selecteddet = myCurrentItem;
                    ISADD = false;
                    RaisePropertyChanged("ISADD");
                    var produitligne = Selecteddet.produit as produit;
                    // In this stock mode, a line's product missing from _LookUpproduits is added
                    // to it with qtestock forced to 0 on that same product object.
                    if (mydbinit.modestockdn == 1)
                    {
                        if (_LookUpproduits.Where(x => x.produitid == produitligne.produitid).FirstOrDefault() == null)
                        {
                            produitligne.qtestock = 0;
                            _LookUpproduits.Add(produitligne);
                        }

                    }

                    // Goes through the SelectedProduct setter, so prices are refilled for the
                    // loaded line.
                    SelectedProduct = produitligne;

                    Myproduitid = Selecteddet.produitid;
                    TileEdit = "Ligne N°: " + Selecteddet.ordre;
                    RaisePropertyChanged("TileEdit");
                    Couleurtaille = "";
                    // For products with declinaison, shows the colour, then four spaces and the
                    // size; the size is added only when the colour is not empty, for example
                    // "Rouge    XL".
                    if (SelectedProduct != null && SelectedProduct.declinaison)
                    {
                        Couleurtaille = Selecteddet.couleurlibelle;
                        if (Couleurtaille != "")
                        {
                            Couleurtaille += "    " + Selecteddet.taillelibelle;
                        }
                    }
                    RaisePropertyChanged("Couleurtaille");                       
                }

            }
        }
        

        #endregion
    }
}
