/*
 * Fills the price, discount, tax, purchase-cost, lot/date and description fields of a sale-line
 * editor. In add mode (ISADD) prices come from the selected product and client discount, then may
 * be replaced by alternative-tariff or customer tariff-list values. In edit mode every value is
 * read back from Selecteddet through the getmyvalue helpers. Afterwards the method loads stock and
 * journal, may apply a last-sale-price override, and rebuilds taxes through remplir_taxe before a
 * final Mycalcul_prix("ht"). IsLockedPrix stays true during the fill and is released at each exit,
 * including the catch.
 */
using System;
using System.Linq;
using DevExpress.Mvvm;
using Microsoft.EntityFrameworkCore;
using Galvalia.Common;

namespace Galvalia.ViewModels;

public partial class detailventeViewModel: ViewModelBase
{
    public void Remplirprix(object fam_taxe)
    {
        try
        {
            iscurentpromo = false;
            // The lock is raised before any price field is written, and cleared at the early
            // return, the normal end and the catch.
            IsLockedPrix = true;
            MyselectTabNavigation = 0;
            RaisePropertyChanged("MyselectTabNavigation");
            maxdetailwidh = mydbinit.maxdetailwidh;
            RaisePropertyChanged("maxdetailwidh"); 
            _showdimention = false;
        
            // The unit is resolved from the cached mydbinit.myunites by uniteid. If no entry
            // matches, FirstOrDefault leaves unite null and the dimension inputs stay hidden.
            if (SelectedProduct != null && SelectedProduct.unite == null && mydbinit.myunites != null)
            {
                var myunites =
                    mydbinit.myunites.Where(x => x.uniteid == SelectedProduct.uniteid).FirstOrDefault();
                SelectedProduct.unite = myunites;
            }
            
            Mylargeur = 0;
            Mylongueur = 0;

            // Only an "M2" sale unit enables width and length. The backing field is set directly,
            // and a single Showdimention notification follows.
            if (SelectedProduct != null && SelectedProduct.unite != null && SelectedProduct.unite.unitevente == "M2")
            {
                _showdimention = true;
            }
        
            RaisePropertyChanged("Showdimention");
            Showdeclinaison = false;
        

            if (ISADD)
            {
                // With no product in add mode, the quantity is set to 1 and every amount, weight,
                // lot and date is cleared.
                if (SelectedProduct == null)
                {
                    Myqte = 1;
                    Myht = 0;
                    Mybrutht = 0;
                    Mynetht = 0;
                    Myttc = 0;
                    Mynetttc = 0;
                    Mynetuttc = 0;
                    Myremise = 0;
                    Myvremise = 0;
                    Mylot = "";
                    Mypoidbrut = 0;
                    Mypoidnet = 0;
                    dlc = null;
                    dateproduction = null;
                }
                else
                {
                    Myqte = 1;
                    Myht = SelectedProduct.ht_vente;
                    // Discounts are percentages that are added together. For example, a client
                    // discount of 5 and a product discount of 10 give Myremise 15.
                    Myremise = SelectedClient.remise + SelectedProduct.remise_vente;
                    if (mydbinit.remisebyinterval)
                    {
                        Verifremisebyinterval();
                    }
                    if (mydbinit.ispromotion)
                    {
                        VerifPromo();
                    }

                    // Myttc receives the discounted HT here, so Myht 100 and Myremise 15 give 85.
                    // Tariff values or the exemption branches below may overwrite it.
                    Myttc = Myht * (1 - Myremise / 100);
                    // A tariff id above 1 selects an alternative tariff. When modemultitarif is
                    // positive, the produittarifs row for this tariff and product replaces HT,
                    // discount and TTC, and without a row the earlier values stay. Mode 0 uses the
                    // product's second price columns instead.
                    if (mydbinit.ismultitarif && Mytarifid > 1)
                    {
                        if (mydbinit.modemultitarif > 0)
                        {
                            var myproduitarif = mycontext.produittarifs.AsNoTracking()
                                    .Where(a => a.tarifid == Mytarifid && a.produitid == SelectedProduct.produitid )
                                    .FirstOrDefault();
                            if (myproduitarif != null)
                            {
                                Myht = myproduitarif.ht;
                                Myremise = myproduitarif.remise;
                                Myttc = myproduitarif.ttc;
                            }
                        }
                        else
                        {
                            Myremise = SelectedProduct.remise_vente2 + SelectedClient.remise;
                            Myht = SelectedProduct.ht_vente2;
                            Myttc = (Myht * (1 - (Myremise / 100)));
                        }
                    }
                    else
                    {
                        // Without an alternative tariff, the first mytarif entry for this product
                        // replaces HT, TTC and discount.
                        if (mytarif.Any())
                        {
                            var mytarifproduit = mytarif.Where(x => x.produitid == SelectedProduct.produitid).FirstOrDefault();
                            if (mytarifproduit != null)
                            {
                                Myht =  mytarifproduit.ht;
                                Myttc = mytarifproduit.ttc;
                                Myremise = mytarifproduit.remise;
                            }
                        }
                    }

                    // These branches work from the undiscounted Myht. With both exemptions TTC
                    // equals HT. With isexoneretva only the fodec and dc rates are added, and with
                    // Isexoneretaxe only tvavente is added, so HT 100 with tvavente 19 gives 119.
                    if(isexoneretva && Isexoneretaxe)
                    {
                        Myttc = Myht;
                    }

                    else if (isexoneretva)

                    {
                        Myttc = Myht * (1 + ((SelectedProduct.fodecvente + SelectedProduct.dcvente) / 100));
                    }

                    else if (Isexoneretaxe)

                        {
                            Myttc = Myht * (1 + (SelectedProduct.tvavente / 100));
                        }

                    Mybrutht = Myht;
                    Mynetht = Myht;
                    Mynetttc = Myttc;
                    // Myvremise is the discount amount: brut 100 at 15% gives 15.
                    Myvremise = Mybrutht * Myremise / 100;
                    Mylot = "";
                    dlc = null;
                    dateproduction = null;
                    // Type 3 products are costed from cout_revient. Other products use dernachat
                    // when it is positive, or otherwise ht_achat less remise_achat, and the dc and
                    // fodec rates are then added. For example, ht_achat 50, remise_achat 10, dc 0
                    // and fodec 1 give 45 × 1.01 = 45.45.
                    Myhtachat = (SelectedProduct.typeproduitid == 3
                        ? SelectedProduct.cout_revient
                        : (SelectedProduct.dernachat > 0
                            ? SelectedProduct.dernachat
                            : SelectedProduct.ht_achat * (1 - SelectedProduct.remise_achat / 100))) *
                          (1 + (SelectedProduct.dcachat + SelectedProduct.fodecachat) / 100);
                    // Same base and surcharges as Myhtachat, also multiplied by the purchase VAT,
                    // so 45.45 with tvaachat 19 gives 54.0855.
                    Myttcachat = SelectedProduct.typeproduitid == 3
                        ? SelectedProduct.cout_revient * (1 + (SelectedProduct.dcachat + SelectedProduct.fodecachat) / 100) *
                          (1 + SelectedProduct.tvaachat / 100)
                        : (SelectedProduct.dernachat > 0
                            ? SelectedProduct.dernachat
                            : SelectedProduct.ht_achat * (1 - SelectedProduct.remise_achat / 100)) *
                          (1 + (SelectedProduct.dcachat + SelectedProduct.fodecachat) / 100) *
                          (1 + SelectedProduct.tvaachat / 100);
                    // Products with variants switch to tab 1 and use the wider maxdetailwidh2
                    // panel width.
                    if (SelectedProduct.declinaison)
                    {
                        MyselectTabNavigation = 1;
                        RaisePropertyChanged("MyselectTabNavigation");
                        maxdetailwidh = mydbinit.maxdetailwidh2;
                        RaisePropertyChanged("maxdetailwidh"); 
                    }
                }
            }
            else
            {
                // Dimensions are read back only for Mytypeid 2, 3 or 4, and only when the unit is
                // M2.
                if (Showdimention)
                {
                    if (Mytypeid == 2 || Mytypeid == 3 || Mytypeid == 4)
                    {
                        Mylargeur = getmyvalue(Selecteddet, "largeur");
                        Mylongueur = getmyvalue(Selecteddet, "longueur");
                    }
                }
                Myqte = getmyvalue(Selecteddet, "qte");
                Myht = getmyvalue(Selecteddet, "ht");
                Mybrutht = getmyvalue(Selecteddet, "totalht");
                Mynetht = getmyvalue(Selecteddet, "totalhtnet");
                Myttc = getmyvalue(Selecteddet, "ttc");
                Mynetttc = getmyvalue(Selecteddet, "totalttcnet");
                Myremise = getmyvalue(Selecteddet, "remise");
                // The discount amount is not read from the line but recomputed from the stored
                // brut total and the discount percentage.
                Myvremise = Mybrutht * (Myremise) / 100;
                Myhtachat = getmyvalue(Selecteddet, "htachat");
                Myttcachat = getmyvalue(Selecteddet, "ttcachat");
                dlc = getmyvaluedate(Selecteddet, "dlc");
                dateproduction = getmyvaluedate(Selecteddet, "dateproduction");
                Mylot = getmyvaluestring(Selecteddet, "lot");
                // Unit-of-sale fields are read only for Mytypeid 1 with useunitevente. When the
                // line has no uniteventeid, Myuniteventeid keeps its previous value.
                if (Mytypeid == 1 && mydbinit.useunitevente)
                {
                    if (Selecteddet.uniteventeid !=null)
                    {
                        Myuniteventeid = getmyvalueint(Selecteddet, "uniteventeid");
                    }

                    Mynbrunite = getmyvalue(Selecteddet, "nbrunite");
                    Myqtebyunite = getmyvalue(Selecteddet, "qtebyunite");
                }

                // Weights are read back only for Mytypeid 0 or 3 while weights are shown.
                if (ShowPoid)
                {
                    if ((Mytypeid == 0) || (Mytypeid == 3))
                    {
                        Mypoidbrut = getmyvalue(Selecteddet, "poidbrut");
                        Mypoidnet = getmyvalue(Selecteddet, "poidnet");
                    }
                }
            }


            if (Selecteddet != null)
            {
                Mydescription = getmyvaluestring(Selecteddet, "description");
                RaisePropertyChanged("Mydescription");
                
                // The technical description is copied only when it is displayed. With no selected
                // line, both descriptions are cleared below.
                if (Showdesctechnique)
                {
                    Mydescriptiontechnique = Selecteddet.descriptiontechnique;
                    RaisePropertyChanged("Mydescriptiontechnique");
                }

            }
            else
            {
                Mydescriptiontechnique = "";
                RaisePropertyChanged("Mydescriptiontechnique");
                Mydescription = "";
                RaisePropertyChanged("Mydescription");
                
            }
          
            if (SelectedProduct != null)
            {
                // Stock is looked up by the product id together with the line's produit2id.
                Mystock = getstock(SelectedProduct.produitid, Selecteddet.produit2id);
                RaisePropertyChanged("Mystock");
                showjournal(SelectedProduct.produitid);
                Showdeclinaison = mydbinit.Istaillecouleur && SelectedProduct.declinaison; 

                // In add mode, a positive last sale price can override the tariff computed above.
                // With isdernierprixclt, a unit tariff with a positive HT takes precedence;
                // otherwise the last price is used.
                if (ISADD && Mylastventeht > 0)
                {
                    if (mydbinit.isdernierprixclt)
                    {
                        if (mydbinit.usetarifunitevente && Myuniteventeid != null)
                        {
                            var tarifunite = mytarif.Where(x => (x.produitid == SelectedProduct.produitid)
                                                                           && (x.uniteventeid == Myuniteventeid))
                                    .FirstOrDefault();
                            if (tarifunite != null && tarifunite.ht > 0)
                            {
                                Myht =  tarifunite.ht ;
                                Myttc =  tarifunite.ttc ;
                                Myremise =  tarifunite.remise ;
                                // Mycalcul_prix("ht") recomputes the dependent amounts from the HT
                                // just assigned.
                                Mycalcul_prix("ht");
                            }
                            else
                            {
                                Myht = Mylastventeht;
                                Mycalcul_prix("ht");
                            }
                        }
                        else
                        {
                            Myht = Mylastventeht;
                            Mycalcul_prix("ht");
                        }
                    }
                    else
                    {
                        // Without isdernierprixclt, the override applies only when
                        // usetarifunitevente is on and a sale unit is set. Otherwise the price
                        // computed earlier is kept.
                        if (mydbinit.usetarifunitevente)
                        {
                            if (Myuniteventeid!= null)
                            {
                                var tarifunite = mytarif.Where(x => (x.produitid == SelectedProduct.produitid)
                                                                               && (x.uniteventeid == Myuniteventeid))
                                        .FirstOrDefault();
                                if (tarifunite != null && tarifunite.ht > 0)
                                {
                                    Myht =  tarifunite.ht ;
                                    Myttc =  tarifunite.ttc ;
                                    Myremise =  tarifunite.remise ;
                                    Mycalcul_prix("ht");
                                }
                                else
                                {
                                    Myht = Mylastventeht;
                                    Mycalcul_prix("ht");
                                }
                            }
                        }
                    }
                }

            }
            else
            {
                Mystock = 0;
                RaisePropertyChanged("Mystock");
                showjournal(0);
            }

            // Without a product, the method unlocks and returns before the tax step, so
            // itemsremise and ShowTaxePanel keep their earlier state.
            if (SelectedProduct == null)
            {
                IsLockedPrix = false;
                return;
            }

            // Tax entries are rebuilt from scratch on the net HT, Mybrutht × (1 − Myremise/100),
            // unless both exemptions apply. The tax panel is shown only when this leaves entries.
            itemsremise.Clear();
            if (!isexoneretva || !Isexoneretaxe)
            {
                remplir_taxe(Mybrutht * (1 - (Myremise / 100)), ISADD);
            }

            if (itemsremise.Any())
            {
                ShowTaxePanel = true;
            }
            else
            {
                ShowTaxePanel = false;
            }
            RaisePropertyChanged("ShowTaxePanel");
            // In add mode a final recompute runs after the taxes are filled.
            if (ISADD)
            {
                Mycalcul_prix("ht");
            }
            IsLockedPrix = false;
        }
        catch
        (Exception e2)
        {
            // Exceptions are swallowed; only the lock is released, so fields assigned before the
            // failure keep their new values.
            IsLockedPrix = false;
        }

    }
}
