/*
 * Fills the price, discount, lot and date fields of an invoice-detail editor, then refreshes
 * stock, journal, packaging and tax displays. When adding, values come from SelectedProduct, with
 * purchase or sale price chosen by Mytypeid. TTC is derived from HT through the product's fodec/dc
 * and TVA rates unless the exemption flags drop them. When editing, stored amounts are copied from
 * Selecteddet, and import lines derive HT from TTC divided by Mycoef. After remplir_taxe fills
 * itemsremise, Mycalcul_prix recomputes the dependent prices.
 */
using Galvalia.Common;
using DevExpress.Mvvm;
using FastReport;
using System;
using System.Linq;
using System.Net.Http;
using System.Windows;
using DevExpress.Mvvm.POCO;
using DevExpress.Mvvm.DataModel;

namespace Galvalia.ViewModels
{
    public partial class detailffactureViewModel : ViewModelBase
    {
        public void Remplirprix(object fam_taxe)
        {
            try
            {
                // IsLockedPrix is set while the fields are assigned one by one (the Mynetttc
                // setter releases it, so the later setters recompute with the rates then held),
                // and it is cleared on every exit path by the finally block.
                IsLockedPrix = true;
                // Starts from navigation tab 0 and the default detail width; a product with
                // variants (declinaison) switches these to tab 1 and maxdetailwidh2 further down.
                MyselectTabNavigation = 0;
                RaisePropertyChanged("MyselectTabNavigation");
                maxdetailwidh = mydbinit.maxdetailwidh;
                RaisePropertyChanged("maxdetailwidh");
                Showdeclinaison = false;
                // ISADD picks the source: true builds a new line from SelectedProduct, false
                // reloads the amounts stored on Selecteddet.
                if (ISADD)
                {
                    if (SelectedProduct == null)
                    {
                        // With no product chosen every amount is zeroed and quantity starts at 1,
                        // so the form shows an empty line.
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
                        Mymarge = 0;
                        dlc = null;
                        dateproduction = null;
                    }
                    else
                    {
                        Myqte = 1;
                        // Types 7 and 8 take a cost price: cout_revient for product type 3,
                        // otherwise ht_achat, falling back to dernachat when ht_achat is zero or
                        // negative.
                        if (Mytypeid == 7 || Mytypeid == 8)
                        {
                            if (SelectedProduct.typeproduitid == 3) Myht = SelectedProduct.cout_revient;
                            else Myht = SelectedProduct.ht_achat > 0 ? SelectedProduct.ht_achat : SelectedProduct.dernachat;
                            Mybrutht = Myht;
                            Mynetht = Myht;
                            // By default both rate groups apply multiplicatively, e.g. HT 100 with
                            // fodecachat 1, dcachat 0 and tvaachat 19 gives 100 × 1.01 × 1.19 =
                            // 120.19.
                            Myttc = Myht * (1 + ((SelectedProduct.fodecachat + SelectedProduct.dcachat) / 100)) * (1 + (SelectedProduct.tvaachat / 100));

                            // Exemptions override the default: both flags give TTC equal to HT,
                            // TVA exemption alone keeps only fodec plus dc (100 → 101 in the
                            // example above), tax exemption alone keeps only TVA (100 → 119).
                            if (isexoneretva && Isexoneretaxe)
                            {
                                Myttc = Myht;
                            }
                            else if (isexoneretva)
                            {
                                Myttc = Myht * (1 + ((SelectedProduct.fodecachat + SelectedProduct.dcachat) / 100));
                            }
                            else if (Isexoneretaxe)
                            {
                                Myttc = Myht * ((1 + SelectedProduct.tvaachat / 100));
                            }
                            Mynetttc = Myttc;
                            Myremise = SelectedProduct.remise_achat;
                        }
                        else if (Mytypeid == 9 && mydbinit.transfertprixvente)
                        {
                            Myht = SelectedProduct.ht_vente;
                            Mybrutht = Myht;
                            Mynetht = Myht;
                            Myttc = Myht * (1 + ((SelectedProduct.fodecvente + SelectedProduct.dcvente) / 100)) * (1 + (SelectedProduct.tvavente / 100));

                            if (isexoneretva && Isexoneretaxe)
                            {
                                Myttc = Myht;
                            }
                            else if (isexoneretva)
                            {
                                Myttc = Myht * (1 + ((SelectedProduct.fodecvente + SelectedProduct.dcvente) / 100));
                            }
                            else if (Isexoneretaxe)
                            {
                                Myttc = Myht * ((1 + SelectedProduct.tvavente / 100));
                            }
                            Mynetttc = Myttc;
                            Myremise = 0;
                        }
                        else
                        {
                            // Every other type uses ht_achat directly, without the dernachat
                            // fallback that types 7 and 8 have.
                            Myht = SelectedProduct.ht_achat;
                            Mybrutht = Myht;
                            Mynetht = Myht;
                            Myttc = Myht * (1 + ((SelectedProduct.fodecachat + SelectedProduct.dcachat) / 100)) * (1 + (SelectedProduct.tvaachat / 100));

                            if (isexoneretva && Isexoneretaxe)
                            {
                                Myttc = Myht;
                            }
                            else if (isexoneretva)
                            {
                                Myttc = Myht * (1 + ((SelectedProduct.fodecachat + SelectedProduct.dcachat) / 100));
                            }
                            else if (Isexoneretaxe)
                            {
                                Myttc = Myht * ((1 + SelectedProduct.tvaachat / 100));
                            }
                            Mynetttc = Myttc;
                            Myremise = SelectedProduct.remise_achat;
                        }
                        // The discount amount is a percentage of gross HT: Mybrutht 100 with
                        // Myremise 5 gives Myvremise 5.
                        Myvremise = Mybrutht * Myremise / 100;
                        Mylot = "";
                        dlc = null;
                        dateproduction = null;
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
                    // The editing branch reads Selecteddet without a null check, so it must be set
                    // whenever ISADD is false.
                    Myqte = Selecteddet.qte;
                    // For import lines HT is back-derived from unit TTC, e.g. ttc 130 and Mycoef
                    // 1.3 give Myht 100, and with qte 2 gross and net HT both become 200; the
                    // Mycoef > 0 test keeps the division away from zero.
                    if (isimport && Mycoef > 0)
                    {
                        Myttc = Selecteddet.ttc;
                        Mynetttc = Selecteddet.totalttcnet;
                        Myremise = Selecteddet.remise;
                        Myht =Selecteddet.ttc  / Mycoef;
                        Mybrutht = Myht * Myqte;
                        Mynetht = Myht * Myqte;
                        Myvremise = Mybrutht * Myremise / 100;
                        dlc = Selecteddet.dlc;
                        Mylot = Selecteddet.lot;
                    }
                    else
                    {
                        Myht = Selecteddet.ht;
                        Mybrutht = Selecteddet.totalht;
                        Mynetht = Selecteddet.totalhtnet;
                        Myttc = Selecteddet.ttc;
                        Mynetttc = Selecteddet.totalttcnet;
                        Myremise = Selecteddet.remise;
                        Myvremise = Mybrutht * Myremise / 100;
                        dynamic cout;

                        // dlc and lot are fetched by property name through getmyvaluedate and
                        // getmyvaluestring and passed through a dynamic local before assignment.
                        cout = getmyvaluedate(Selecteddet, "dlc");
                        dlc = cout;

                        cout = getmyvaluestring(Selecteddet, "lot");
                        Mylot = cout;
                        
                    }
                }
                // For import lines the margin compares the product's sale HT with the line TTC:
                // Myhtvente 150 over Myttc 120 gives (1.25 − 1) × 100 = 25; a TTC of zero or less
                // yields 0 instead of a division.
                if (isimport && SelectedProduct != null)
                {
                    Myhtvente = SelectedProduct.ht_vente;
                    Myttcvente = SelectedProduct.ttc_vente;
                    Mymarge = Myttc > 0 ? ((Myhtvente / Myttc) - 1) * 100 : 0;
                }

                if (Selecteddet != null)
                {
                    Mydescription = Selecteddet.description;
                    RaisePropertyChanged("Mydescription");
                }
                else
                {
                    Mydescription = "";
                    RaisePropertyChanged("Mydescription");
                }



                if (SelectedProduct != null)
                {
                    // Selecteddet.produit2id is dereferenced here, so Selecteddet must also be
                    // non-null whenever a product is selected, including when adding.
                    Mystock = getstock(SelectedProduct.produitid, Selecteddet.produit2id);
                    RaisePropertyChanged("Mystock");
                    //***********************   journal
                    showjournal(SelectedProduct.produitid);
                    Showqtecolisage = SelectedProduct.qtecolisage > 0;
                    RaisePropertyChanged("Showqtecolisage");

                    // The packaging conversion runs only when editing: qte 24 with qtecolisage 12
                    // gives Myqteachat 2, and unit HT 1.5 gives a package price of 18.
                    if (Selecteddet != null && Showqtecolisage && !ISADD)
                    {
                        Myqteachat = Myqte / SelectedProduct.qtecolisage;
                        Myprixuachat = Myht * SelectedProduct.qtecolisage;
                    }
                    // The variant panel shows only when the size/colour option is enabled in
                    // mydbinit and the product has variants.
                    Showdeclinaison = mydbinit.Istaillecouleur && SelectedProduct.declinaison;
                }
                else
                {
                    Mystock = 0;
                    RaisePropertyChanged("Mystock");
                    //***********************   journal
                    showjournal(0);
                    Showqtecolisage = false;
                    RaisePropertyChanged("Showqtecolisage");
                    Myqteachat = 0;
                    Myprixuachat = 0;
                }
                // itemsremise is cleared before the early return, so with no product the tax list
                // stays empty while ShowTaxePanel keeps its previous value.
                itemsremise.Clear();
                if (SelectedProduct == null) return;
                // Tax rows are built unless both exemptions apply, and import lines always get
                // them; the base is gross HT after the percentage discount, e.g. 200 with 5% gives
                // 190.
                if (!isexoneretva || !Isexoneretaxe || isimport)
                {
                    remplir_taxe(Mybrutht * (1 -(Myremise / 100)), ISADD);
                }
                // The tax panel is visible only when remplir_taxe produced at least one row.
                if (itemsremise.Any())
                {
                    ShowTaxePanel = true;
                }
                else
                {
                    ShowTaxePanel = false;
                }
                RaisePropertyChanged("ShowTaxePanel");
                // New lines recompute the derived prices starting from HT, after the tax rows
                // exist; an existing line (not an import line) is recomputed from its stored
                // amounts with its own rates, now that remplir_taxe has set them.
                if (ISADD) Mycalcul_prix("ht");
                else if (!isimport) Mycalcul_prix("remise");
                IsLockedPrix = false;
                return;
            }
            catch (Exception)
            {
                // Any exception is swallowed here: the lock is released and the fields keep
                // whatever values were assigned before the failure.
                IsLockedPrix = false;
            }
            finally
            {
                IsLockedPrix = false;
            }




        }

    }

}
