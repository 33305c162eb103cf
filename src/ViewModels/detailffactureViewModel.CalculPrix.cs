/*
 * Keeps a detail line's price fields consistent with each other and loads the detail lines of the
 * current document. Each price setter stores its value, raises PropertyChanged and calls
 * MychangePrix with a key naming the edited field. Mycalcul_prix takes such a key and recomputes,
 * from that field, the gross, discount, net, the Myvdc/Myvfodec/Myvtva amounts, the tax-inclusive
 * totals and, for imports, the sale prices. IsLockedPrix is set while Mycalcul_prix runs, so
 * calcqtecolisage stays idle during a recalculation; calcqtecolisage turns package quantity and
 * package price into Myqte and Myht. remplir_griddet fills _Listedets from the detail table chosen
 * by Mytypeid, and the two commands open the products panel for a new line or the current one.
 */
using DevExpress.Mvvm;
using DevExpress.Mvvm.DataAnnotations;
using DevExpress.Mvvm.POCO;
using Galvalia.Model;
using Microsoft.EntityFrameworkCore;
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Json;
using System.Windows;
using DevExpress.Xpf.Core;
using DevExpress.Xpf.Grid;



namespace Galvalia.ViewModels
{
    public partial class detailffactureViewModel : ViewModelBase
    {
        /// <summary>
        /// Recomputes the line from the field named by itemcode. Each case reads the edited value
        /// and writes the dependent properties, and those setters call MychangePrix again. Most
        /// cases share one chain. Gross = unit price × quantity. Discount value = gross × Myremise
        /// / 100. Net excl. tax = gross − discount. Myvdc and Myvfodec = net × their rate / 100.
        /// Myvtva = (net + both) × Mytauxtva / 100. Mynetttc = net × (1 + (Mytauxdc +
        /// Mytauxfodec)/100) × (1 + Mytauxtva/100). An itemcode matching no case runs only the
        /// import block after the switch.
        /// </summary>
        void Mycalcul_prix(string itemcode)
        {
            // Without a selected product, the calculation runs only for a new article. This return
            // comes before the try, so IsLockedPrix is left untouched.
            if (SelectedProduct == null && !ISNEWARTICLE)
            {
                return;
            }
            // Several locals share names with properties. Bare Myqte, Myremise and Myvremise below
            // mean these locals; this.Myqte, this.Myremise and this.Myvremise mean the properties.
            // Mybrutht, Mynetht, Myttc and Mynetttc have no local and always mean the properties.
            // Wherever the local Myvremise is set, it holds the gross amount, not a discount.
            decimal remiseunitaire = 0;
            decimal Myqte = 0;
            decimal Mypxht = 0;
            decimal Myprixht = 0;
            decimal Myvremise = 0;
            decimal Myremise = 0;
            decimal montanthtvente = 0;
            decimal montanttvaachat = 0;
            
            try
            {
                // The three tax amounts start at zero for every key. The htvente and ttcvente
                // cases never set them, so after those keys they read zero.
                Myvdc = 0;
                Myvfodec = 0;
                Myvtva = 0;
               
                // While IsLockedPrix is true, calcqtecolisage returns at once, so the Myqte and
                // Myht assignments made here are not re-derived from the package fields. The
                // finally block clears the flag on every exit from the try, including early
                // returns.
                IsLockedPrix = true;
                switch (itemcode)
                {
                    // Example: Myht 10, Myqte 5, Myremise 10 gives gross 50, this.Myvremise 5 and
                    // Mynetht 45. With Mytauxdc 0, Mytauxfodec 1 and Mytauxtva 19, Myvfodec is
                    // 0.45, the taxed base 45.45, Myvtva 8.6355 and Mynetttc 54.0855.
                    case "qte":
                        Myqte = this.Myqte;
                        Myprixht = this.Myht;
                        Myvremise =  Myprixht * Myqte;
                        this.Mybrutht = Myvremise;
                        Myremise = this.Myremise;
                        this.Myvremise = (Myvremise *  Myremise / 100);
                        Mypxht = (Myprixht * Myqte) * (1 - (Myremise / 100));
                        Mynetht = Mypxht;
                        remiseunitaire = Mypxht;
                        // montanthtvente starts as the unit price and becomes Myttc only in the
                        // import branch. For a non-import quantity change, Myttc keeps its
                        // previous value.
                        montanthtvente = Myprixht;
                        Myvdc = remiseunitaire * Mytauxdc / 100;
                        Myvfodec = remiseunitaire * Mytauxfodec / 100;
                        remiseunitaire = remiseunitaire * (1 + (Mytauxdc + Mytauxfodec) / 100);
                        Myvtva = remiseunitaire * Mytauxtva / 100;
                        // The tax-inclusive net is rebuilt from Mypxht rather than from the
                        // running value. With the example, 45 × 1.01 × 1.19 = 54.0855, the same as
                        // 45.45 × 1.19.
                        remiseunitaire = Mypxht *(1+ (Mytauxfodec + Mytauxdc) / 100) *(1+ ( Mytauxtva / 100));
                        montanttvaachat = remiseunitaire;
                        Mynetttc = montanttvaachat;
                        // For imports, both the tax-inclusive unit price and the net total are
                        // multiplied by a positive Mycoef. For example, Myht 10 with the rates
                        // above gives 12.019, and Mycoef 1.5 makes Myttc 18.0285.
                        if (isimport)
                        {
                            montanthtvente = montanthtvente * (1 + (Mytauxdc + Mytauxfodec) / 100) * (1 + (Mytauxtva / 100));
                            if (Mycoef > 0 && isimport)
                            {
                                montanthtvente = montanthtvente * Mycoef;
                            }
                            Myttc = montanthtvente;
                            remiseunitaire = Mypxht * (1 + (Mytauxfodec + Mytauxdc) / 100) * (1 + (Mytauxtva / 100));
                            if (Mycoef > 0 && isimport)
                            {
                                remiseunitaire = remiseunitaire * Mycoef;
                            }
                            montanttvaachat=remiseunitaire;
                            Mynetttc = montanttvaachat;
                        }
                        
                        break;
                    // Same chain as qte, except that a quantity of zero or less ends the
                    // calculation. Myttc is also always rewritten as Myht × (1 + (Mytauxdc +
                    // Mytauxfodec)/100) × (1 + Mytauxtva/100), multiplied by a positive Mycoef on
                    // an import.
                    case "ht":
                        Myqte = this.Myqte;
                        if (Myqte <= 0) return;
                        Myprixht = this.Myht;
                        Myvremise = Myprixht * Myqte;
                        this.Mybrutht = Myvremise;
                        Myremise = this.Myremise;
                        this.Myvremise = (Myvremise * Myremise / 100);
                        Mypxht = (Myprixht * Myqte) * (1 - (Myremise / 100));
                        Mynetht = Mypxht;
                        remiseunitaire = Mypxht;
                        montanthtvente = Myprixht;
                        Myvdc = 0;
                        Myvfodec = 0;
                        Myvtva = 0;
                        Myvdc = remiseunitaire * Mytauxdc / 100;
                        Myvfodec = remiseunitaire * Mytauxfodec / 100;
                        remiseunitaire = remiseunitaire * (1 + (Mytauxdc + Mytauxfodec) / 100);
                        Myvtva = remiseunitaire * Mytauxtva / 100;
                        montanthtvente = montanthtvente * (1 + (Mytauxdc + Mytauxfodec) / 100)*(1+ (Mytauxtva / 100));
                        if (Mycoef > 0 && isimport)
                        {
                            montanthtvente = montanthtvente * Mycoef;
                        }
                        Myttc = montanthtvente;
                        remiseunitaire = Mypxht * (1 + (Mytauxfodec + Mytauxdc) / 100) * (1 + (Mytauxtva / 100));
                        if (Mycoef > 0 && isimport)
                        {
                            remiseunitaire = remiseunitaire * Mycoef;
                        }
                        montanttvaachat = remiseunitaire;
                        Mynetttc = montanttvaachat;
                        break;
                    // Gross excl. tax entered: the unit price is derived as gross ÷ quantity, e.g.
                    // 50 ÷ 5 = 10. The quantity check comes first, so this division never sees
                    // zero.
                    case "brutht":
                        Myqte = this.Myqte;
                        if (Myqte <= 0) return;
                        Myvremise = this.Mybrutht;
                        Myprixht = Myvremise / Myqte;
                        // Assigning this.Myht runs its setter, which calls MychangePrix("ht").
                        this.Myht = Myprixht;
                        Myremise = this.Myremise;
                        this.Myvremise = (Myvremise * Myremise / 100);
                        // Net is taken straight from the gross (the local Myvremise) less the
                        // discount percentage. The taxes and Mycoef are then handled as in the ht
                        // case.
                        Mypxht = Myvremise * (1 - (Myremise / 100));
                        Mynetht = Mypxht;
                        remiseunitaire = Mypxht;
                        montanthtvente = Myprixht;
                        Myvdc = 0;
                        Myvfodec = 0;
                        Myvtva = 0;
                        Myvdc = remiseunitaire * Mytauxdc / 100;
                        Myvfodec = remiseunitaire * Mytauxfodec / 100;
                        remiseunitaire = remiseunitaire * (1 + (Mytauxdc + Mytauxfodec) / 100);
                        Myvtva = remiseunitaire * Mytauxtva / 100;
                        montanthtvente = montanthtvente * (1+((Mytauxdc + Mytauxfodec) / 100)) *(1+ (Mytauxtva / 100));
                        if (Mycoef > 0 && isimport)
                        {
                            montanthtvente = montanthtvente * Mycoef;
                        }
                        Myttc = montanthtvente;
                        remiseunitaire = Mypxht * (1+((Mytauxfodec + Mytauxdc) / 100)) *(1+ (Mytauxtva / 100));
                        if (Mycoef > 0 && isimport)
                        {
                            remiseunitaire = remiseunitaire * Mycoef;
                        }
                        montanttvaachat = remiseunitaire;
                        Mynetttc = montanttvaachat;
                        break;
                    // Net excl. tax entered. If the net exceeds the gross, the discount is zeroed,
                    // the gross is raised to the net, and the line is recomputed as a gross entry.
                    // Otherwise the difference becomes the discount value and the line is
                    // recomputed from it. For example, gross 50 and net 40 give Myvremise 10,
                    // which the vremise case turns into Myremise 20.
                    case "netht":
                        if (Mynetht > Mybrutht)
                        {
                            this.Myremise = 0;
                            this.Myvremise = 0;
                            Mybrutht = Mynetht;
                            // The nested call runs its own finally, which sets IsLockedPrix to
                            // false before this outer call returns.
                            Mycalcul_prix("brutht");
                        }
                        else
                        {
                            this.Myvremise = Mybrutht - Mynetht;
                            Mycalcul_prix("vremise");
                        }
                        break;
                    // Unit price incl. tax entered: it is multiplied by the quantity, and VAT and
                    // then duty plus fodec are taken off to give gross excl. tax. Example: 5.51565
                    // × 10 = 55.1565, ÷ 1.19 = 46.35, ÷ 1.03 = 45. Any import coefficient is also
                    // divided out here.
                    case "ttc":
                        montanttvaachat = Myttc;
                        remiseunitaire = montanttvaachat * this.Myqte;
                        Myvdc = 0;
                        Myvfodec = 0;
                        Myvtva = 0;
                        remiseunitaire = remiseunitaire / (1 + (Mytauxtva / 100));
                        remiseunitaire = remiseunitaire / (1 + (Mytauxfodec + Mytauxdc) / 100);
                        if (Mycoef > 0 && isimport)
                        {
                            remiseunitaire = remiseunitaire / Mycoef;
                        }
                        Myqte = this.Myqte;
                        // Quantity is checked only after the rates are divided out. At zero or
                        // less, gross, net and net incl. tax are zeroed and the method returns
                        // without setting Myht.
                        if (Myqte <= 0)
                        {
                            this.Mybrutht = 0;
                            this.Mynetht = 0;
                            this.Mynetttc = 0;
                            return;
                        }
                        else
                        {
                            // With the example above, the untaxed total 45 ÷ 10 gives a Myht of
                            // 4.5.
                            this.Myht = remiseunitaire / Myqte;
                        }
                        // The untaxed total becomes the gross before any discount. The discount
                        // percent already on the line is then reapplied, so with Myremise 10 the
                        // net becomes 40.5.
                        this.Mybrutht = remiseunitaire;
                        this.Myvremise = (remiseunitaire * this.Myremise / 100);
                        Mypxht = remiseunitaire * (1 - (this.Myremise / 100));
                        Mynetht = Mypxht;
                        remiseunitaire = Mypxht;
                        Myvdc = remiseunitaire * Mytauxdc / 100;
                        Myvfodec = remiseunitaire * Mytauxfodec / 100;
                        remiseunitaire = remiseunitaire * (1 + (Mytauxdc + Mytauxfodec) / 100);
                        Myvtva = remiseunitaire * Mytauxtva / 100;
                        remiseunitaire = Mypxht * (1 + (Mytauxfodec + Mytauxdc) / 100) * (1 + (Mytauxtva / 100));
                        if (Mycoef > 0 && isimport)
                        {
                            remiseunitaire = remiseunitaire * Mycoef;
                        }
                        montanttvaachat = remiseunitaire;
                        Mynetttc = montanttvaachat;
                           
                        break;
                    // Discount percent entered: gross comes from the property, discount value =
                    // gross × Myremise / 100, and the net is the rest. Gross and Myht stay as they
                    // are, and the tax-inclusive net gets no Mycoef factor. For example, gross 50
                    // and Myremise 20 give Myvremise 10 and Mynetht 40.
                    case "remise":
                        Myqte = this.Myqte;
                        if (Myqte <= 0) return;
                        Myvremise = this.Mybrutht;
                        Myprixht = this.Myht;
                        this.Myvremise = (Myvremise * this.Myremise / 100);
                        Mypxht = Myvremise * (1 - (this.Myremise / 100));
                        Mynetht = Mypxht;
                        remiseunitaire = Mypxht;
                        Myvdc = 0;
                        Myvfodec = 0;
                        Myvtva = 0;
                        Myvdc = remiseunitaire * Mytauxdc / 100;
                        Myvfodec = remiseunitaire * Mytauxfodec / 100;
                        remiseunitaire = remiseunitaire * (1 + (Mytauxdc + Mytauxfodec) / 100);
                        Myvtva = remiseunitaire * Mytauxtva / 100;
                        remiseunitaire = Mypxht * (1 + (Mytauxfodec + Mytauxdc) / 100) * (1 + (Mytauxtva / 100)); 
                          montanttvaachat = remiseunitaire;
                        Mynetttc = montanttvaachat;

                        break;
                    // Discount value entered: the percent is derived as value ÷ gross × 100, e.g.
                    // 5 ÷ 50 gives 10. A zero gross yields 0 instead of a division by zero. The
                    // rest matches the remise case, again without Mycoef.
                    case "vremise":
                        Myqte = this.Myqte;
                        if (Myqte <= 0) return;
                        Myvremise = this.Mybrutht;
                        Myprixht = this.Myht;
                        this.Myremise = (Myvremise != 0 ? (this.Myvremise / Myvremise) : 0) * 100;
                        Mypxht = Myvremise * (1 - (this.Myremise / 100));
                        Mynetht = Mypxht;
                        remiseunitaire = Mypxht;
                        Myvdc = 0;
                        Myvfodec = 0;
                        Myvtva = 0;
                        Myvdc = remiseunitaire * Mytauxdc / 100;
                        Myvfodec = remiseunitaire * Mytauxfodec / 100;
                        remiseunitaire = remiseunitaire * (1 + (Mytauxdc + Mytauxfodec) / 100);
                        Myvtva = remiseunitaire * Mytauxtva / 100;
                        remiseunitaire = Mypxht * (1 + (Mytauxfodec + Mytauxdc) / 100) * (1 + (Mytauxtva / 100));
                        montanttvaachat = remiseunitaire;
                        Mynetttc = montanttvaachat;
                        break;
                    // Net total incl. tax entered. Mytauxtva is divided out first and Myvtva is
                    // taken from what remains; then Mytauxdc plus Mytauxfodec are divided out. For
                    // example, 54.0855 ÷ 1.19 = 45.45 with Myvtva 8.6355, then ÷ 1.01 = 45 as
                    // Mynetht with Myvfodec 0.45. Mycoef is not divided out here.
                    case "netttc":
                       
                        Myqte = this.Myqte;
                        if (Myqte <= 0) return;
                        remiseunitaire = this.Mynetttc;
                        Myvdc = 0;
                        Myvfodec = 0;
                        Myvtva = 0;
                        remiseunitaire = remiseunitaire / (1 + (Mytauxtva / 100));
                        Myvtva = remiseunitaire * Mytauxtva / 100;
                        remiseunitaire = remiseunitaire / (1 + (Mytauxfodec + Mytauxdc) / 100);
                        Myvdc = remiseunitaire * Mytauxdc / 100;
                        Myvfodec = remiseunitaire * Mytauxfodec / 100;
                        Mypxht = remiseunitaire;
                        Mynetht = Mypxht;
                        // If the current gross is below the new net or not positive, the gross is
                        // rebuilt from the net. With Myremise 10, 45 ÷ 0.9 gives a gross of 50 and
                        // Myvremise 5. Myht = gross ÷ quantity, e.g. 10 for quantity 5, and Myttc
                        // is 10 × 1.01 × 1.19 = 12.019. A Myremise of 100 makes the divisor zero,
                        // so the decimal division throws and the catch ends the calculation.
                        if (Mybrutht < Mypxht || Mybrutht <= 0)
                        {
                            if ((this.Myremise > 0))
                            {
                                remiseunitaire = remiseunitaire / (1 - (this.Myremise / 100));
                                this.Myvremise = (remiseunitaire * this.Myremise / 100);
                            }
                            this.Mybrutht = remiseunitaire;
                            Myprixht = remiseunitaire / Myqte;
                            this.Myht = Myprixht;
                            montanthtvente = Myprixht * (1 + (Mytauxfodec + Mytauxdc) / 100) * (1 + (Mytauxtva / 100));
                            Myttc = montanthtvente;
                        }
                        else
                        {
                            // Otherwise the gross is kept and the discount percent is derived from
                            // it. For example, gross 60 and net 45 give (1 − 0.75) × 100 = 25.
                            this.Myremise = (1 - (Mypxht / this.Mybrutht)) * 100;
                            this.Myvremise = (this.Mybrutht * this.Myremise / 100);
                        }
                        break;
                    // Net unit price incl. tax entered: it is multiplied by the quantity into
                    // Mynetttc, e.g. 10.8171 × 5 = 54.0855. That setter also calls
                    // MychangePrix("netttc"). The rest follows the same back-calculation as
                    // netttc.
                    case "netuttc":
                        Myqte = this.Myqte;
                        if (Myqte <= 0) return;
                        remiseunitaire = this.Mynetuttc * Myqte;
                        Mynetttc = remiseunitaire;
                        IsLockedPrix = true;
                        Myvdc = 0;
                        Myvfodec = 0;
                        Myvtva = 0;
                        remiseunitaire = remiseunitaire / (1 + (Mytauxtva / 100));
                        Myvtva = remiseunitaire * Mytauxtva / 100;
                        remiseunitaire = remiseunitaire / (1 + (Mytauxfodec+Mytauxdc) / 100);
                        Myvdc = remiseunitaire * Mytauxdc / 100;
                        Myvfodec = remiseunitaire * Mytauxfodec / 100;
                        Mypxht = remiseunitaire;
                        Mynetht = Mypxht;
                        if (Mybrutht < Mypxht || Mybrutht <= 0)
                        {
                            if ((this.Myremise > 0))
                            {
                                remiseunitaire = remiseunitaire / (1 - (this.Myremise / 100));
                                this.Myvremise = (remiseunitaire * this.Myremise / 100);
                            }
                            this.Mybrutht = remiseunitaire;
                            Myprixht = remiseunitaire / Myqte;
                            this.Myht = Myprixht;
                            montanthtvente = Myprixht * (1 + (Mytauxfodec + Mytauxdc) / 100)* (1 + (Mytauxtva / 100));
                            Myttc = montanthtvente;
                        }
                        else
                        {
                            this.Myremise = (1 - (Mypxht / this.Mybrutht)) * 100;
                            this.Myvremise = (this.Mybrutht * this.Myremise / 100);
                        }
                        break;
                    case "htvente":
                        // Sale price excl. tax entered: Mymarge is its percentage over Myttc, e.g.
                        // Myttc 12 and Myhtvente 15 give 25. A Myttc of zero or less gives 0.
                        // Myttcvente then applies the sale rates: dcvente and fodecvente are added
                        // together and tvavente multiplies the result, e.g. 15 × 1.01 × 1.19 =
                        // 18.0285.
                        Mymarge = Myttc > 0 ? (Myhtvente / Myttc - 1) * 100 : 0;
                        // For a new article the sale rates come from Mytaxefamille; if it is
                        // missing, a message asks for it and the method returns. For an existing
                        // article SelectedProduct supplies the rates, and nothing is computed when
                        // it is null.
                        if (ISNEWARTICLE)
                        {
                            if (Mytaxefamille != null)
                            {
                                Myttcvente = Myhtvente * (1 + (Mytaxefamille.dcvente / 100) + (Mytaxefamille.fodecvente / 100)) * (1 + (Mytaxefamille.tvavente / 100));
                            }
                            else
                            {
                                DXMessageBox.Show("Veuilez Choisir Taxefamille");
                                return;
                            }
                        }

                        else
                        {
                            if (SelectedProduct != null)
                            {
                                Myttcvente = Myhtvente * (1 + (SelectedProduct.dcvente / 100) + (SelectedProduct.fodecvente / 100)) * (1 + (SelectedProduct.tvavente / 100));
                            }
                        }
                        break;
                    case "ttcvente":
                        // Sale price incl. tax entered: Mymarge is computed from the current
                        // Myhtvente first. Myhtvente is then the entered price divided by the
                        // combined sale factor, e.g. 18.0285 ÷ (1.01 × 1.19) = 15. Its setter
                        // calls MychangePrix("htvente").
                        Mymarge = Myttc > 0 ? (Myhtvente / Myttc - 1) * 100 : 0;

                        if (ISNEWARTICLE)
                        {
                            if (Mytaxefamille != null)
                            {
                                Myhtvente = Myttcvente / ((1 + (Mytaxefamille.dcvente / 100) + (Mytaxefamille.fodecvente / 100)) * (1 + (Mytaxefamille.tvavente / 100)));
                            }
                            else
                            {
                                DXMessageBox.Show("Veuilez Choisir Taxefamille");
                                return;
                            }
                        }
                        else
                        {
                            if (SelectedProduct != null)
                            {
                                Myhtvente = Myttcvente / ((1 + (SelectedProduct.dcvente / 100) + (SelectedProduct.fodecvente / 100)) * (1 + (SelectedProduct.tvavente / 100)));

                            }
                        }
                        break;
                        
                }
                // For imports, every key except the two sale keys re-derives the sale prices from
                // Myttc and the current margin, e.g. Myttc 12 and Mymarge 25 give Myhtvente 15.
                // Both assignments give the same value. Mytaxefamille and SelectedProduct are not
                // null-checked here, so a null one throws and the catch leaves Myttcvente
                // unchanged.
                if (isimport && itemcode != "htvente" && itemcode != "ttcvente")
                    {
                        Myhtvente = Myttc * (Mymarge / 100) + Myttc;
                        Myhtvente = Myttc * (1 + (Mymarge / 100));
                        if (ISNEWARTICLE)
                        {
                            Myttcvente = Myhtvente * (1 + (Mytaxefamille.dcvente / 100) + (Mytaxefamille.fodecvente / 100)) * (1 + (Mytaxefamille.tvavente / 100));

                        }
                        else
                        {
                            Myttcvente = Myhtvente * (1 + (SelectedProduct.dcvente / 100) + (SelectedProduct.fodecvente / 100)) * (1 + (SelectedProduct.tvavente / 100));

                        }
                    }
               
                 // These notifications are raised again even though the setters already raised
                 // them. Early returns skip these lines.
                 RaisePropertyChanged(nameof(Myvdc));
                RaisePropertyChanged(nameof(Myvfodec));
                RaisePropertyChanged(nameof(Myvtva));

                
                

            }
            catch (Exception ex)
            {
                
            }
            finally
            {
                // Runs on every exit from the try, including returns inside the switch and any
                // caught exception.
                IsLockedPrix = false;
            }
        }
        #region Mydet
        /// <summary>
        /// Reloads _Listedets with the detail rows of document Mydocumentid, choosing the table by
        /// Mytypeid. Each query filters on that document's key, orders by ordre descending, and
        /// passes the rows through that detail type's GetProduitInfo. An unlisted Mytypeid keeps
        /// the previous collection but still notifies Listedets. An exception keeps the collection
        /// and skips the notification.
        /// </summary>
        private void remplir_griddet( )
        {
            try
            {
                switch (this.Mytypeid)
                {
                    case 12:
                        {
                            _Listedets = new ObservableCollection<object>(detfdevis.GetProduitInfo(mycontext.detfdeviss.Where(x => x.fdevisid == this.Mydocumentid).OrderByDescending(x => x.ordre)));
                            break;
                        }
                    case 13:
                        {
                            _Listedets = new ObservableCollection<object>(detfc.GetProduitInfo(mycontext.detfcs.Where(x => x.fcommandeid == this.Mydocumentid).OrderByDescending(x => x.ordre)));
                            break;
                        }
                    case 15:
                        {

                            _Listedets = new ObservableCollection<object>(detfbl.GetProduitInfo(mycontext.detfbls.Where(x => x.fblid == this.Mydocumentid).OrderByDescending(x => x.ordre)));
                            break;

                        }
                    case 16:
                        {
                            // Only this query uses AsNoTracking, so these rows are read without
                            // mycontext tracking them.
                            _Listedets = new ObservableCollection<object>(detffacture.GetProduitInfo(mycontext.detffactures.AsNoTracking().Where(x => x.ffactureid == this.Mydocumentid).OrderByDescending(x => x.ordre)));
                            break;
                        }
                    case 17:
                        {
                            _Listedets = new ObservableCollection<object>(detfbr.GetProduitInfo(mycontext.detfbrs.Where(x => x.fbrid == this.Mydocumentid).OrderByDescending(x => x.ordre)));
                            break;
                        }
                    case 18:
                        {
                            _Listedets = new ObservableCollection<object>(detfavoir.GetProduitInfo(mycontext.detfavoirs.Where(x => x.favoirid == this.Mydocumentid).OrderByDescending(x => x.ordre)));
                            break;
                        }
                   
                    case 7:
                        {
                            _Listedets = new ObservableCollection<object>(detbonsortie.GetProduitInfo(mycontext.detbonsorties.Where(x => x.bonsortieid == this.Mydocumentid).OrderByDescending(x => x.ordre)));
                            break;
                        }
                    case 8:
                        {
                            _Listedets = new ObservableCollection<object>(detbonentree.GetProduitInfo(mycontext.detbonentrees.Where(x => x.bonentreeid == this.Mydocumentid).OrderByDescending(x => x.ordre)));
                            break;
                        }
                    case 9:
                        {
                            _Listedets = new ObservableCollection<object>(detbontransfert.GetProduitInfo(mycontext.detbontransferts.Where(x => x.bontransfertid == this.Mydocumentid).OrderByDescending(x => x.ordre)));
                            break;
                        }
                    default: break;
                }
                this.RaisePropertyChanged("Listedets");
            }
            catch(Exception)
            {

            }
        }
        #endregion





        /// <summary>
        /// Like every setter here, it raises PropertyChanged even when the value is unchanged.
        /// </summary>
        public decimal Mystock
        {
            get
            {

                return _Mystock;
            }
            set
            {
                if (this._Mystock != value)
                {
                    _Mystock = value;

                }
                this.RaisePropertyChanged("Mystock");
            }
        }

        /// <summary>
        /// Each assignment re-runs calcqtecolisage, so Myqte follows the package quantity unless
        /// IsLockedPrix is set.
        /// </summary>
        public decimal Myqteachat
        {
            get
            {

                return _Myqteachat;
            }
            set
            {
                if (this._Myqteachat != value)
                {
                    _Myqteachat = value;

                }
                this.RaisePropertyChanged("Myqteachat");
                calcqtecolisage();
            }
        }

        /// <summary>
        /// The package price is turned into Myht by calcqtecolisage, but only while a positive
        /// package quantity is set.
        /// </summary>
        public decimal Myprixuachat
        {
            get
            {

                return _Myprixuachat;
            }
            set
            {
                if (this._Myprixuachat != value)
                {
                    _Myprixuachat = value;

                }
                this.RaisePropertyChanged("Myprixuachat");
                calcqtecolisage();
            }
        }
        /// <summary>
        /// Converts package quantity and price into unit quantity and price using
        /// SelectedProduct.qtecolisage. For example, 3 packages of 12 give Myqte 36, and a package
        /// price of 24 gives Myht 2. Nothing changes when IsLockedPrix is true, when there is no
        /// product, or when either quantity is zero or less. Both assignments go through setters
        /// that call MychangePrix.
        /// </summary>
        void calcqtecolisage()
        {
            try
            {
                if (IsLockedPrix)
                    return;

                if (Myqteachat > 0 && SelectedProduct != null && SelectedProduct.qtecolisage > 0)
                {
                    Myqte = Myqteachat * SelectedProduct.qtecolisage;
                    RaisePropertyChanged("Myqte");
                    if (Myprixuachat > 0)
                    {
                        Myht = Myprixuachat / SelectedProduct.qtecolisage;
                        RaisePropertyChanged("Myht");
                    }
                }
            }
            catch (Exception ex)
            {
            }
        }

        public decimal Myqtedeclinaison
        {
            get
            {

                return _Myqtedeclinaison;
            }
            set
            {
                if (this._Myqtedeclinaison != value)
                {
                    _Myqtedeclinaison = value;

                }
                this.RaisePropertyChanged("Myqtedeclinaison");
            }
        }


        /// <summary>
        /// Calls MychangePrix with "coef". If that key reaches Mycalcul_prix, no case matches and
        /// only the import block after the switch runs.
        /// </summary>
        public decimal Mycoef
        {
            get
            {
                return _Mycoef;
            }
            set
            {
                if (this._Mycoef != value)
                {
                    _Mycoef = value;

                }
                this.RaisePropertyChanged("Mycoef");
                MychangePrix("coef");
            }
        }
        /// <summary>
        /// The same holds for "marge": no case of Mycalcul_prix handles it, so only the import
        /// block would apply the new margin.
        /// </summary>
        public decimal Mymarge
        {
            get
            {
                return _Mymarge;
            }
            set
            {
                if (this._Mymarge != value)
                {
                    _Mymarge = value;

                }
                this.RaisePropertyChanged("Mymarge");
                MychangePrix("marge");
               
            }
        }
        /// <summary>
        /// Every price setter follows this pattern: store, notify, then call MychangePrix with the
        /// field's key. This happens even for an unchanged value, so reassigning a value still
        /// recalculates the line.
        /// </summary>
        public decimal Myqte
        {
            get
            {
                return _Myqte;
            }
            set
            {
                if (this._Myqte != value)
                {
                    _Myqte = value;

                }
                this.RaisePropertyChanged("Myqte");
                MychangePrix("qte");
            }
        }

        public decimal Myht
        {
            get
            {
                return _Myht;
            }
            set
            {
                if (this._Myht != value)
                {
                    _Myht = value;

                }
                this.RaisePropertyChanged("Myht");
                MychangePrix("ht");
            }
        }
        public decimal Myhtvente
        {
            get
            {
                return _Myhtvente;
            }
            set
            {
                if (this._Myhtvente != value)
                {
                    _Myhtvente = value;

                }
                this.RaisePropertyChanged("Myhtvente");
                MychangePrix("htvente");
            }
        }

        public decimal Mybrutht
        {
            get
            {
                return _Mybrutht;
            }
            set
            {
                if (this._Mybrutht != value)
                {
                    _Mybrutht = value;

                }
                this.RaisePropertyChanged("Mybrutht");
                MychangePrix("brutht");

            }
        }
        public decimal Mynetht
        {
            get
            {
                return _Mynetht;
            }
            set
            {
                if (this._Mynetht != value)
                {
                    _Mynetht = value;
                }
                this.RaisePropertyChanged("Mynetht");
                MychangePrix("netht");
            }
        }
        public decimal Mynetuttc
        {
            get
            {
                return _Mynetuttc;
            }
            set
            {
                if (this._Mynetuttc != value)
                {
                    _Mynetuttc = value;
                }
                this.RaisePropertyChanged("Mynetuttc");
                MychangePrix("netuttc");
            }
        }
        public decimal Myttc
        {
            get
            {
                return _Myttc;
            }
            set
            {
                if (this._Myttc != value)
                {
                    _Myttc = value;

                }
                this.RaisePropertyChanged("Myttc");
                MychangePrix("ttc");
            }
        }

        public decimal Myttcvente
        {
            get
            {
                return _Myttcvente;
            }
            set
            {
                if (this._Myttcvente != value)
                {
                    _Myttcvente = value;

                }
                this.RaisePropertyChanged("Myttcvente");
                MychangePrix("ttcvente");
            }
        }

        public decimal Mynetttc
        {
            get
            {

                return _Mynetttc;
            }
            set
            {
                if (this._Mynetttc != value)
                {
                    _Mynetttc = value;

                }
                this.RaisePropertyChanged("Mynetttc");
                // After the recalculation, Mynetuttc becomes the total ÷ quantity, e.g. 54.0855 ÷
                // 5 = 10.8171, or the total itself when quantity is zero or less. IsLockedPrix is
                // held true around the assignment, whose setter calls MychangePrix("netuttc").
                MychangePrix("netttc");
                try { IsLockedPrix = true;
                    Mynetuttc = Myqte > 0 ? Mynetttc / Myqte : Mynetttc;
                    RaisePropertyChanged("Mynetuttc");
                    IsLockedPrix = false;
                }
                catch(Exception ex)
                {

                }
            }
        }

        public decimal Myremise
        {
            get
            {
                return _Myremise;
            }
            set
            {
                if (this._Myremise != value)
                {
                    _Myremise = value;

                }
                this.RaisePropertyChanged("Myremise");
                MychangePrix("remise");

            }
        }
        public decimal Myvremise
        {
            get
            {
                return _Myvremise;
            }
            set
            {
                if (this._Myvremise != value)
                {
                    _Myvremise = value;

                }
                this.RaisePropertyChanged("Myvremise");
                MychangePrix("vremise");

            }
        }

        /// <summary>
        /// Unlike the other setters, this one returns at once on an unchanged value. A positive id
        /// sets SelectedProduct to the matching entry of LookUpproduits, or to null if none
        /// matches. A null id fails the &gt; 0 test and leaves SelectedProduct as it was.
        /// </summary>
        public long? Myproduitid
        {
            get
            {
                return _Myproduitid;
            }
            set
            {
                if (_Myproduitid == value) return;
                if (this._Myproduitid != value)
                {
                    _Myproduitid = value;

                }
                this.RaisePropertyChanged("Myproduitid");
                if (Myproduitid > 0)
                {
                    SelectedProduct = LookUpproduits.Where(x => x.produitid == Myproduitid).FirstOrDefault();
                    this.RaisePropertyChanged("SelectedProduct");
                }

            }
        }

        public string Myreference
        {
            get
            {
                return _Myreference;
            }
            set
            {
                if (this._Myreference != value)
                {
                    _Myreference = value;

                }
                this.RaisePropertyChanged("Myreference");
            }
        }
        public string Mycode
        {
            get
            {
                return _Mycode;
            }
            set
            {
                if (this._Mycode != value)
                {
                    _Mycode = value;

                }
                this.RaisePropertyChanged("Mycode");
            }
        }

        public string Mylibelleimport
        {
            get
            {
                return _Mylibelleimport;
            }
            set
            {
                if (this._Mylibelleimport != value)
                {
                    _Mylibelleimport = value;

                }
                this.RaisePropertyChanged("Mylibelleimport");
            }
        }
        public int Mytaxefamilleid
        {
            get
            {
                return _Mytaxefamilleid;
            }
            set
            {
                if (this._Mytaxefamilleid != value)
                {
                    _Mytaxefamilleid = value;

                }
                this.RaisePropertyChanged("Mytaxefamilleid");

            }
        }
        /// <summary>
        /// Supplies the sale tax rates for a new article in Mycalcul_prix; setting it does not
        /// trigger a recalculation.
        /// </summary>
        public taxefamille Mytaxefamille
        {
            get
            {
                return _Mytaxefamille;
            }
            set
            {
                if (this._Mytaxefamille != value)
                {
                    _Mytaxefamille = value;

                }
                this.RaisePropertyChanged("Mytaxefamille");
            }
        }
        /// <summary>
        /// The three rates are plain auto-properties with no notification. Changing one has no
        /// effect until a price field is set again.
        /// </summary>
        public decimal Mytauxfodec { get; set; }
        public decimal Mytauxdc { get; set; }
        public decimal Mytauxtva { get; set; }
        /// <summary>
        /// Myvtva, Myvdc and Myvfodec are outputs written by Mycalcul_prix, and none of their
        /// setters calls MychangePrix.
        /// </summary>
        public decimal Myvtva
        {
            get
            {
                return _Myvtva;
            }
            set
            {
                if (this._Myvtva != value)
                {
                    _Myvtva = value;

                }
                this.RaisePropertyChanged("Myvtva");
            }
        }
        public decimal Myvdc
        {
            get
            {
                return _Myvdc;
            }
            set
            {
                if (this._Myvdc != value)
                {
                    _Myvdc = value;

                }
                this.RaisePropertyChanged("Myvdc");
            }
        }
        public decimal Myvfodec
        {
            get
            {
                return _Myvfodec;
            }
            set
            {
                if (this._Myvfodec != value)
                {
                    _Myvfodec = value;

                }
                this.RaisePropertyChanged("Myvfodec");
            }
        }
        public string Mydescription
        {
            get
            {
                return mydescription;
            }
            set
            {
                if (this.mydescription != value)
                {
                    mydescription = value;

                }
                this.RaisePropertyChanged("Mydescription");
            }
        }

        #region Commands

        public System.Windows.Input.ICommand GetLookUpEditCommand { get; private set; }
        
        #region Adddetail
        /// <summary>
        /// Prepares a new detail line: clears MyCurrentItem and the description, and opens the
        /// products panel if it is hidden. Exceptions are shown in a message box.
        /// </summary>
        [Command]
        public void Adddetail()
        {
            try
            {
                
                MyCurrentItem = null;
                Mydescription = "";
                RaisePropertyChanged("Mydescription");
                if (!ShowProductsPanel)
                { 
                    
                    ShowProductsPanel = true;
                    RaisePropertyChanged("ShowProductsPanel");
                }
            }

            catch (Exception ex)
            {
                DXMessageBox.Show(ex.Message);
            }
        }
        #endregion
        /// <summary>
        /// Opens the products panel without clearing MyCurrentItem, so the current line stays
        /// selected for editing.
        /// </summary>
        [Command]
        public void Editdetail()
        {
            try 
            { 
                if (ShowProductsPanel == false)
                {
                    ShowProductsPanel = true;
                    RaisePropertyChanged("ShowProductsPanel");
                }
            }
            catch (Exception ex)
            {
                DXMessageBox.Show(ex.Message);
            }
        }
        #endregion
    }
}
