/*
 * Computes the tax breakdown for one invoice detail line, starting from a pre-tax base. DC and
 * FODEC are applied first, then TVA on the increased amount, then an optional import coefficient
 * on the result. Each step is stored as an entry in itemsremise and in the matching Myv and Mytaux
 * properties. When ISADD is set, DC and FODEC rates come from the selected product, either its
 * sale or purchase fields; otherwise they come from the edited detail's taxe1 and taxe2. Setting
 * SelectedProduct raises change notification and then calls Remplirprix.
 */
using DevExpress.Mvvm;
using DevExpress.Mvvm.POCO;
using Galvalia.Common;
using Galvalia.Model;
using System;
using System.Transactions;
using System.Windows;

namespace Galvalia.ViewModels
{
    public partial class detailffactureViewModel:ViewModelBase
    {
        private void remplir_taxe(decimal base_ht, bool isadding)
            {
            try
                {
                decimal taux = 0;
                // prix starts at the pre-tax base and grows at each stage, so each later tax is
                // computed on the running total.
                decimal prix = base_ht;
                decimal vv = 0; 
                // All amounts, rates and itemsremise are reset before recomputing, so a tax that
                // no longer applies leaves zero rather than a previous value.
                Myvdc = 0;
                Myvfodec = 0;
                Myvtva = 0;
                Mytauxdc = 0;
                Mytauxfodec = 0;
                Mytauxtva = 0;
                itemsremise.Clear();
                if (Isexoneretaxe==false)
                    {
                    if (ISADD)
                        {
                        // Sale rates are used only when Mytypeid is 9 and transfertprixvente is
                        // on; every other case uses the purchase rates.
                        if (Mytypeid==9 && mydbinit.transfertprixvente==true)
                            {
                            if (SelectedProduct.dcvente > 0)
                                {
                                taux = SelectedProduct.dcvente;
                                // The amount is a plain percentage of the running price, for
                                // example a base of 100 at rate 1 gives 1.
                                vv = prix * taux / 100;
                                Myvdc = vv;
                                // priorite orders the entries: 0 for DC, 1 for FODEC, 2 for TVA
                                // and 3 for the coefficient.
                                itemsremise.Add(new Detailitemsremise() { code = "dc", libelle = "DC", taux = taux,valeur= vv, priorite = 0, isenabled = true });
                                Mytauxdc = taux;
                                }
                            if (SelectedProduct.fodecvente > 0)
                                {
                                taux = SelectedProduct.fodecvente;
                                vv = prix * taux / 100;
                                Myvfodec = vv;
                                itemsremise.Add(new Detailitemsremise() { code = "fodec", libelle = "FODEC", taux = taux, valeur = vv, priorite = 1, isenabled = true });
                                Mytauxfodec = taux;
                                }
                            // DC and FODEC are both taken on the same base and summed, not
                            // compounded: a base of 100 with 1 and 1 gives 102.
                            prix = prix * (1 + (SelectedProduct.dcvente + SelectedProduct.fodecvente) / 100);
                            }
                        else
                            {
                            if (SelectedProduct.dcachat > 0)
                                {
                                taux = SelectedProduct.dcachat;
                                vv = prix * taux / 100;
                                Myvdc = vv;
                                itemsremise.Add(new Detailitemsremise() { code = "dc", libelle = "DC", taux = taux, valeur = vv, priorite = 0, isenabled = true });
                                Mytauxdc = taux;
                                }
                            if (SelectedProduct.fodecachat > 0)
                                {
                                taux = SelectedProduct.fodecachat;
                                vv = prix * taux / 100; 
                                Myvfodec = vv;
                                itemsremise.Add(new Detailitemsremise() { code = "fodec", libelle = "FODEC", taux = taux, valeur = vv, priorite = 1, isenabled = true });
                                Mytauxfodec = taux;
                                }
                            prix = prix * (1 + (SelectedProduct.dcachat + SelectedProduct.fodecachat) / 100);
                            }
                        }
                    else
                        {
                        // When not adding, the stored rates of the selected detail line replace
                        // the product's DC and FODEC rates.
                        if (Selecteddet.taxe1>0)
                            {
                            taux = Selecteddet.taxe1;
                            vv = prix * taux / 100;
                            Myvdc = vv;
                            itemsremise.Add(new Detailitemsremise() { code = "dc", libelle = "DC", taux = taux, valeur = vv, priorite = 0, isenabled = true });
                            Mytauxdc = taux;
                            }
                        if (Selecteddet.taxe2 > 0)
                            {
                            taux = Selecteddet.taxe2;
                            vv = prix * taux / 100;
                            Myvfodec = vv;
                            itemsremise.Add(new Detailitemsremise() { code = "fodec", libelle = "FODEC", taux = taux, valeur = vv, priorite = 1, isenabled = true });
                            Mytauxfodec = taux;
                            }
                        prix = prix * (1 + (Selecteddet.taxe1 + Selecteddet.taxe2) / 100);
                        }
                    }
                if (isexoneretva == false)
                    {
                    // The TVA rate always comes from SelectedProduct, whether ISADD is set or not,
                    // using the same sale or purchase rule as above.
                    if (Mytypeid == 9 && mydbinit.transfertprixvente == true)
                        {
                        if (SelectedProduct.tvavente > 0)
                            {
                            taux = SelectedProduct.tvavente;
                            // TVA is charged on the price after DC and FODEC: 102 at 19 gives
                            // 19.38, and prix becomes 121.38.
                            vv = prix * taux / 100;
                            Myvtva = vv;
                            itemsremise.Add(new Detailitemsremise() { code = "tva", libelle = "TVA", taux = taux, valeur = vv, priorite = 2, isenabled = true });
                            prix = prix * (1 + taux / 100);
                            Mytauxtva = taux;
                            }
                        }
                    else
                        {
                        if (SelectedProduct.tvaachat > 0)
                            {
                            taux = SelectedProduct.tvaachat;
                            vv = prix * taux / 100;
                            Myvtva = vv;
                            itemsremise.Add(new Detailitemsremise() { code = "tva", libelle = "TVA", taux = taux, valeur = vv, priorite = 2, isenabled = true });
                            prix = prix * (1 + taux / 100);
                            Mytauxtva = taux;
                            }
                        }




                    }
                if(isimport == true)
                {
                    // The multiplicative coefficient is turned into a percentage: Mycoef 1.25
                    // gives taux 25. The entry is added even when Mycoef is 1, with taux and
                    // valeur 0.
                    taux = (Mycoef-1)*100;
                    vv= prix * taux / 100;
                    itemsremise.Add(new Detailitemsremise() { code = "coef", libelle = "Coef", taux = taux, valeur = vv, priorite = 3, isenabled = true });
                    prix = prix * (1 + taux / 100);
                }
                else
                {
                    // The visibility flags follow the same sale or purchase choice, so a tax
                    // column is shown only when the product carries a positive rate for it.
                    if (Mytypeid == 9 && mydbinit.transfertprixvente == true)
                    {
                        Showdc = SelectedProduct.dcvente > 0;
                        Showfodec = SelectedProduct.fodecvente > 0;
                    }
                    else
                    {
                        Showdc = SelectedProduct.dcachat > 0;
                        Showfodec = SelectedProduct.fodecachat > 0;
                    }
                    // These notifications are raised only outside the import branch, so after an
                    // import calculation bound controls are not told that these values changed.
                    RaisePropertyChanged("Showdc");
                    RaisePropertyChanged("Showfodec");
                    RaisePropertyChanged("Mytauxdc");
                    RaisePropertyChanged("Mytauxfodec");
                    RaisePropertyChanged("Mytauxtva");
                    RaisePropertyChanged("Myvdc");
                    RaisePropertyChanged("Myvfodec");
                    RaisePropertyChanged("Myvtva");

                    }

                }
            catch (Exception)
                {
                
                }
            }

        public bool Loadeddetcommande { get; set; } = false;


        /// <summary>
        /// The setter raises change notification even when the value is unchanged.
        /// </summary>
        public string Couleurtaille
        {
            get
            {
                return this.couleurtaille;
            }

            set
            {
                if (this.couleurtaille != value)
                {
                    this.couleurtaille = value;
                }
                RaisePropertyChanged("Couleurtaille");
            }
        }
        /// <summary>
        /// Every assignment raises change notification and calls Remplirprix(null), even when the
        /// same product is set again, so prices are recomputed on each selection.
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
                RaisePropertyChanged("SelectedProduct");
                Remplirprix(null);
            }
        }

        }

    }
