/*
 * Computes the DC, FODEC and TVA amounts for a sale detail line from a pre-tax base, and adds one
 * Detailitemsremise entry per positive rate to itemsremise. The rates come from SelectedProduct
 * when ISADD is true, and from Selecteddet otherwise. The taxes cascade: DC and FODEC are taken on
 * the base, then TVA is taken on that base grown by both of them. The rate and amount properties
 * are refreshed and announced to the view.
 */
using System;
using System.Collections.ObjectModel;
using System.Windows;
using Galvalia.Model;
using Microsoft.Win32;
using DevExpress.Xpf.Grid;
using System.Net.Http.Headers;
using DevExpress.Mvvm;
using Galvalia.Common;
using System.Windows.Controls;
using DevExpress.Data;

namespace Galvalia.ViewModels
{
    public partial class detailventeViewModel : ViewModelBase
    {




        #region Propriete

        /// <summary>
        /// Held as dynamic, so taxe1, taxe2 and tva are resolved at run time; a missing member
        /// throws, and the catch below reports it.
        /// </summary>
        public virtual dynamic Selecteddet { get; set; }



        /// <summary>
        /// Chooses the rate source: true reads the SelectedProduct sale rates, false reads the
        /// rates stored on Selecteddet.
        /// </summary>
        public virtual Boolean ISADD { get; set; }
              #endregion

        /// <summary>
        /// Example: base 100 with DC 1, FODEC 1 and TVA 19 gives DC 1, FODEC 1, a base of 102, then
        /// TVA 19.38.
        /// </summary>
        private void remplir_taxe(decimal base_ht, Boolean isadding)
        {
            try
            {
                decimal taux = 0, base_local = base_ht, val = 0;
                // The amounts and rates are zeroed first so that an exemption or a zero rate
                // leaves 0 rather than the result of an earlier call.
                Myvdc = 0;
                Myvfodec = 0;
                Myvtva = 0;
                Mytauxdc = 0;
                Mytauxfodec = 0;
                Mytauxtva = 0;
                if (!Isexoneretaxe)
                {
                    if (ISADD)
                    {
                        if (SelectedProduct.dcvente > 0)
                        {
                            taux = SelectedProduct.dcvente;
                            val = (base_local * taux) / 100;
                            Myvdc = val;
                            // The priorite values 0, 1 and 2 match the cascade order DC, FODEC,
                            // TVA.
                            itemsremise.Add(new Detailitemsremise { code = "dc", libelle = "DC", taux = taux, valeur = val, priorite = 0, isenabled = true });
                            Mytauxdc = taux;
                        }
                        if (SelectedProduct.fodecvente > 0)
                        {
                            taux = SelectedProduct.fodecvente;
                            val = (base_local * taux) / 100;
                            Myvfodec = val;
                            itemsremise.Add(new Detailitemsremise { code = "fodec", libelle = "FODEC", taux = taux, valeur = val, priorite = 1, isenabled = true });
                            Mytauxfodec = taux;
                        }
                        // This runs even when both rates are zero, and then the factor is 1, so
                        // TVA is always taken on the DC and FODEC inclusive base.
                        base_local = base_local * (1 + (SelectedProduct.dcvente + SelectedProduct.fodecvente) / 100);


                    }
                    else
                    {

                        if (Selecteddet.taxe1 > 0)
                        {
                            taux = Selecteddet.taxe1;
                            val = (base_local * taux) / 100;
                            Myvdc = val;
                            itemsremise.Add(new Detailitemsremise { code = "dc", libelle = "DC", taux = taux, valeur = val, priorite = 0, isenabled = true });
                            Mytauxdc = taux;
                        }


                        if (Selecteddet.taxe2 > 0)
                        {
                            taux = Selecteddet.taxe2;
                            val = (base_local * taux) / 100;
                            Myvfodec = val;
                            itemsremise.Add(new Detailitemsremise { code = "fodec", libelle = "FODEC", taux = taux, valeur = val, priorite = 1, isenabled = true });
                            Mytauxfodec = taux;
                        }
                        base_local = base_local * (1 + (Selecteddet.taxe1 + Selecteddet.taxe2) / 100);
                    }
                }
                // When Isexoneretaxe is set, base_local is still base_ht here, so TVA is taken on
                // the bare pre-tax amount.
                if (!isexoneretva)
                {
                    if (ISADD)
                    {
                        if (SelectedProduct.tvavente > 0)
                        {
                            taux = SelectedProduct.tvavente;
                            val = (base_local * taux) / 100;
                            Myvtva = val;
                            Mytauxtva = taux;
                            itemsremise.Add(new Detailitemsremise { code = "tva", libelle = "TVA", taux = taux, valeur = val, priorite = 2, isenabled = true });
                            // base_local grows by the TVA rate so that it ends as the
                            // all-taxes-included amount.
                            base_local = base_local * (1 + taux / 100);

                        }

                    }
                    else
                    {

                        if (Selecteddet.tva > 0)
                        {
                            taux = Selecteddet.tva;
                            val = (base_local * taux) / 100;
                            Myvtva = val;
                            Mytauxtva = taux;
                            itemsremise.Add(new Detailitemsremise { code = "tva", libelle = "TVA", taux = taux, valeur = val, priorite = 2, isenabled = true });
                            base_local = base_local * (1 + taux / 100);
                        }

                    }
                }

                Showdc = SelectedProduct.dcvente > 0;
                Showfodec = SelectedProduct.fodecvente > 0;
                // Each recomputed property is announced by name so that bound controls refresh.
                RaisePropertyChanged("Showdc");
                RaisePropertyChanged("Showfodec");
                RaisePropertyChanged("Mytauxdc");
                RaisePropertyChanged("Mytauxfodec");
                RaisePropertyChanged("Mytauxtva");
                RaisePropertyChanged("Myvdc");
                RaisePropertyChanged("Myvfodec");
                RaisePropertyChanged("Myvtva");
            }
            catch (Exception e)
            {
                MessageBox.Show(e.Message);
                // An empty property name signals that every property changed, so the view rereads
                // all its bindings after a failure.
                RaisePropertyChanged(string.Empty);
            }
        }

    }
}
