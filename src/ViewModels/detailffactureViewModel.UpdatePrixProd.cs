/*
 * Pushes the cost, margins and sometimes the sale prices of a supplier-order line back into the
 * product's row in the produits table, using raw SQL updates. updateprixprod first derives a cost
 * price (myCUMP) from the line's HT amount, purchase discount, product duties and frais. It then
 * picks an update mode from modeupdateproduit, or from mydbinit.modeupdateimport for imported
 * lines, and follows one of modes 1, 2, 3, 33 or 4; modes 2 and 4 ask the user first. Modes 1 and
 * 2 recompute margins from the stored sale prices, while modes 3, 33 and 4 rebuild the sale prices
 * from the stored margins. Each write opens its own departmentContext and transaction, and
 * exceptions are caught without being rethrown, so the caller never sees an error.
 * Editmultiple_Closed refreshes the parent view when an edit window closes.
 */
using System;
using System.Linq;
using DevExpress.Mvvm;
using DevExpress.Mvvm.POCO;
using Galvalia.Model;
using Microsoft.EntityFrameworkCore;

namespace Galvalia.ViewModels
{
    public partial class detailffactureViewModel : ViewModelBase
    {
        /// <summary>
        /// Close handler for an edit window: calls Refreshparent and discards any exception it
        /// throws, so a failed refresh leaves the window closed with no message.
        /// </summary>
        private void Editmultiple_Closed(object sender, EventArgs e)
        {
            try
            {
                Refreshparent();
            }
            catch (Exception ex)
            {
            }
        }

        /// <summary>
        /// Writes the current line's purchase data to a product row. Modes 1 and 2 and every import
        /// branch read rates from SelectedProduct and target SelectedProduct.produitid. Modes 3, 33
        /// and 4 read rates and margins from myproduit and target myproduit.produitid. Nothing is
        /// written when myproduit is null, Showupdateficheproduit is false, the type id is not 15
        /// or 16, or the mode matches none of the branches. All exceptions end in the empty outer
        /// catch.
        /// </summary>
        private void updateprixprod(produit myproduit)
        {
            try
            {
                // SelectedProduct supplies the duty rates and frais for the cost formula below, so
                // without it nothing is computed.
                if (SelectedProduct == null)
                    return;
                // At a 100% discount the net purchase price is zero, and above 100% it turns
                // negative, so the method stops before any cost or margin is derived.
                if (this.Myremise >= 100)
                {
                    return;
                }

                // myCUMP is the cost price that ends up in cout_revient and prix_revient. Import
                // branches and the prixrevientttc option replace it later.
                decimal myCUMP = 0;
                // With modemarge 2 the cost is the raw HT amount. Otherwise it is HT net of the
                // discount, raised by dcachat plus fodecachat (the two rates are added, not
                // compounded), plus the flat frais. Example: Myht 100, Myremise 10, dcachat 5,
                // fodecachat 1, frais 2 gives 100 × 0.9 × 1.06 + 2 = 97.4.
                if (mydbinit.modemarge == 2)
                {
                    myCUMP = this.Myht;
                }
                else
                {
                    myCUMP = this.Myht * (1 - this.Myremise / 100) * (1 + (this.SelectedProduct.dcachat + this.SelectedProduct.fodecachat) / 100) +
                                    this.SelectedProduct.frais;
                }


                // Imported lines follow their own configured mode, so the same product can be
                // updated differently depending on where the line came from.
                int modemiseajour = modeupdateproduit;
                if (isimport)
                {
                    modemiseajour = mydbinit.modeupdateimport;
                }
                // Only these two document types ever reach a database write. Every other type
                // falls through to the end of the method.
                if (this.Mytypeid == 15 || this.Mytypeid == 16) //commande fournisseur
                {
                    // Showupdateficheproduit switches all product-row updates on or off. The cost
                    // computed above is discarded when it is false.
                    if (Showupdateficheproduit)
                    {
                        if (myproduit != null)
                        {
                            // Mode 1 writes without asking and keeps the stored sale prices,
                            // recomputing only the margin percentages from them.
                            if (modemiseajour == 1)
                            {
                                // Each mode opens its own context, which is disposed at the end of
                                // the using block together with any transaction still open.
                                using (var context = new departmentContext())
                                {
                                    try
                                    {
                                        // TTC purchase price: the same net-plus-duties figure as
                                        // the cost but without frais, then raised by tvaachat.
                                        // Example from above with tvaachat 19: 95.4 × 1.19 =
                                        // 113.526.
                                        decimal myttcachat = this.Myht * (1 - this.Myremise / 100) * (1 + (this.SelectedProduct.dcachat + this.SelectedProduct.fodecachat) / 100) *
                                                      (1 + this.SelectedProduct.tvaachat / 100);

                                        // For an imported line the cost becomes the line's Myttc,
                                        // and the line's own sale prices are pushed to
                                        // SelectedProduct in memory so the view reflects them
                                        // before the database is reread.
                                        if (isimport)
                                        {
                                            myCUMP = this.Myttc;
                                            this.SelectedProduct.ht_vente = this.Myhtvente;
                                            this.SelectedProduct.ttc_vente = this.Myttcvente;
                                            // The lookup list entry is matched by Myproduitid.
                                            // When no entry has that id, only SelectedProduct and
                                            // the database change.
                                            if (this.LookUpproduits
                                                    .Where(x => x.produitid == this.Myproduitid).FirstOrDefault() != null)
                                            {
                                                this.LookUpproduits
                                                    .Where(x => x.produitid == this.Myproduitid).FirstOrDefault().ht_vente = this.Myhtvente;

                                                this.LookUpproduits
                                                    .Where(x => x.produitid == this.Myproduitid).FirstOrDefault().ttc_vente = this.Myttcvente;
                                            }
                                            // The SQL update runs between BeginTransaction and
                                            // CommitTransaction. The catch below rolls back if the
                                            // statement throws.
                                            context.Database.BeginTransaction();
                                            // A supplier id above zero is also written to the row.
                                            // With no supplier the stored supplier is kept and
                                            // dernachat is set instead. In both forms ht_achat and
                                            // ttc_achat both receive Myttc, and the line's Mymarge
                                            // and sale prices are copied as they are.
                                            if (this.Myfournisseurid > 0)
                                                context.Database.ExecuteSqlRaw("update produits set fournisseurid=" + Myfournisseurid + " ," +
                                                                               "cout_revient=" + myCUMP + ","
                                                                               + "ht_achat=" + this.Myttc + "," +
                                                                               "pmarge=" + this.Mymarge + ","
                                                                               + "remise_achat=" + this.Myremise + ","
                                                                               + "ttc_achat=" + this.Myttc + ","
                                                                               + "ht_vente=" + this.Myhtvente + ","
                                                                               + "ttc_vente=" + this.Myttcvente +
                                                                               " where produitid=" + this.SelectedProduct.produitid);
                                            else
                                                context.Database.ExecuteSqlRaw("update produits set " + "cout_revient=" + myCUMP + ","
                                                                               + "ht_achat=" + this.Myttc + ",dernachat=" + this.Myttc +"," +
                                                                               "pmarge=" + this.Mymarge + ","
                                                                               + "remise_achat=" + this.Myremise + ","
                                                                               + "ttc_achat=" + this.Myttc + ","
                                                                               + "ht_vente=" + this.Myhtvente + ","
                                                                               + "ttc_vente=" + this.Myttcvente +
                                                                               " where produitid=" + this.SelectedProduct.produitid);

                                            // Commit makes the update visible. Without it,
                                            // disposal of the context would drop the change.
                                            context.Database.CommitTransaction();
                                        }
                                        else
                                        {
                                            // With prixrevientttc set, the cost used for margins
                                            // and written as cout_revient is the TTC purchase
                                            // price, which includes VAT but not frais.
                                            if (mydbinit.prixrevientttc)
                                            {
                                                myCUMP = myttcachat;
                                            }

                                            // The margin is expressed as a percentage of cost: the
                                            // sale HT after remise_vente, minus cost, divided by
                                            // cost. Example: ht_vente 150, remise_vente 0, cost
                                            // 97.4 gives 52.6 / 97.4 × 100 ≈ 54.0. The result is
                                            // also stored in Mymarge, so the bound view shows it.
                                            var marge1 = this.SelectedProduct.ht_vente * (1 - this.SelectedProduct.remise_vente / 100) - myCUMP;
                                            // A zero cost would make the decimal division throw,
                                            // so the margin is forced to 0 instead.
                                            if (myCUMP != 0)
                                            {
                                                this.Mymarge = marge1 / myCUMP * 100;
                                            }
                                            else
                                            {
                                                this.Mymarge = 0;

                                            }





                                            // Margin 2 from the second sale price, net of
                                            // remise_vente2, in the same way as margin 1.
                                            var marge2 = this.SelectedProduct.ht_vente2 * (1 - this.SelectedProduct.remise_vente2 / 100) - myCUMP;
                                            // prixvente2CUMP holds the second margin percentage,
                                            // written as pmarge2.
                                            decimal prixvente2CUMP = 0;
                                            if (myCUMP != 0)
                                            {
                                                prixvente2CUMP = marge2 / myCUMP * 100;
                                            }
                                            else
                                            {
                                                prixvente2CUMP = 0;
                                            }


                                            // The mode 1 write changes the supplier, both cost
                                            // columns, the purchase prices, the discount and both
                                            // margins. The sale price columns are left untouched.
                                            context.Database.BeginTransaction();
                                            context.Database.ExecuteSqlRaw("update produits set fournisseurid=" + Myfournisseurid + "," +
                                                                           "cout_revient=" + myCUMP + ","
                                                                           + "prix_revient=" + myCUMP + ","
                                                                           + "ht_achat=" + this.Myht + "," +
                                                                           "pmarge=" + this.Mymarge + ","
                                                                           + "pmarge2=" + prixvente2CUMP + ","
                                                                           + "remise_achat=" + this.Myremise + ","
                                                                           + "ttc_achat=" + myttcachat + ""
                                                                           + " where produitid=" + this.SelectedProduct.produitid);
                                            // Commits both the cost and the margin changes as one
                                            // unit.
                                            context.Database.CommitTransaction();
                                        }

                                    }
                                    catch (Exception ex)
                                    {
                                        // Any failure inside the try ends here. The transaction is
                                        // rolled back and the exception is swallowed, so the row
                                        // keeps its previous values and the user gets no notice.
                                        context.Database.RollbackTransaction();
                                    }
                                }
                            }
                            else if (modemiseajour == 3)
                            {
                                // Mode 3 keeps the stored margin percentages and rebuilds both
                                // sale prices from the new cost, without asking the user.
                                using (var context = new departmentContext())
                                {
                                    try
                                    {
                                        // Purchase TTC with myproduit's duty and VAT rates, built
                                        // the same way as myttcachat in mode 1.
                                        decimal ttcachat = this.Myht * (1 - this.Myremise / 100) * (1 + (myproduit.dcachat + myproduit.fodecachat) / 100) *
                                                      (1 + myproduit.tvaachat / 100);
                                        // The import branch here matches mode 1's import write,
                                        // except that the supplier id is always set and the lookup
                                        // list is not touched.
                                        if (isimport)
                                        {
                                            myCUMP = this.Myttc;
                                            context.Database.BeginTransaction();
                                            context.Database.ExecuteSqlRaw("update produits set fournisseurid=" + Myfournisseurid + "," +
                                                                           "cout_revient=" + myCUMP + ","
                                                                           + "ht_achat=" + this.Myttc + "," +

                                                                           "pmarge=" + this.Mymarge + ","
                                                                           + "remise_achat=" + this.Myremise + ","
                                                                           + "ttc_achat=" + this.Myttc + ""

                                                                           + ",ht_vente=" + this.Myhtvente + ",ttc_vente=" + this.Myttcvente + " where produitid=" + this.SelectedProduct.produitid);
                                            context.Database.CommitTransaction();
                                        }
                                        else
                                        {
                                            // Same option as in mode 1: prixrevientttc makes the
                                            // TTC purchase price the cost basis for the new sale
                                            // prices.
                                            if (mydbinit.prixrevientttc)
                                            {
                                                myCUMP = ttcachat;
                                            }
                                            // Stored margins at or below zero are clamped to 0, so
                                            // the rebuilt HT sale price is never below cost.
                                            decimal margeht1 = myproduit.pmarge;
                                            if (margeht1 <= 0)
                                            {
                                                margeht1 = 0;
                                            }
                                            decimal margeht2 = myproduit.pmarge2;
                                            if (margeht2 <= 0)
                                            {
                                                margeht2 = 0;
                                            }
                                            // The new HT sale price is cost × (1 + margin / 100).
                                            // Example: cost 97.4 and pmarge 25 give 97.4 + 24.35 =
                                            // 121.75.
                                            decimal mymargeht = myCUMP * margeht1 / 100;
                                            decimal mymargeht2 = myCUMP * margeht2 / 100;
                                            decimal mymargeht_ = myCUMP + mymargeht;

                                            // The TTC sale price applies remise_vente, the added
                                            // dcvente and fodecvente rates, then tvavente.
                                            // Example: 121.75 with no discount or duty and
                                            // tvavente 19 gives 144.8825, which is written as
                                            // ttc_vente.
                                            decimal myhtvente = mymargeht_ * (1 - myproduit.remise_vente / 100) * (1 + (myproduit.dcvente + myproduit.fodecvente) / 100) *
                                                              (1 + myproduit.tvavente / 100);

                                            // The second price follows the same steps with pmarge2
                                            // and remise_vente2, but shares the first price's duty
                                            // and VAT rates.
                                            decimal mymargeht_2 = myCUMP + mymargeht2;
                                            decimal myhtvente2 = mymargeht_2 * (1 - myproduit.remise_vente2 / 100) * (1 + (myproduit.dcvente + myproduit.fodecvente) / 100) *
                                                               (1 + myproduit.tvavente / 100);

                                            // All twelve columns change in one transaction, so a
                                            // failure leaves none of the new prices applied.
                                            context.Database.BeginTransaction();
                                            // The row is chosen by myproduit.produitid. The
                                            // clamped margins are written back, so a stored
                                            // negative margin becomes 0.
                                            context.Database.ExecuteSqlRaw("update produits set fournisseurid=" + Myfournisseurid + "," +
                                                                           "cout_revient=" + myCUMP + ","
                                                                           + "prix_revient=" + myCUMP + ","
                                                                           + "ht_achat=" + this.Myht + "," +
                                                                           "pmarge=" + margeht1 + ","
                                                                           + "pmarge2=" + margeht2 + ","
                                                                           + "remise_achat=" + this.Myremise + ","
                                                                           + "ttc_achat=" + ttcachat + ","
                                                                           + "ht_vente=" + mymargeht_ + ","
                                                                           + "ttc_vente=" + myhtvente + ","
                                                                           + "ht_vente2=" + mymargeht_2 + ","
                                                                           + "ttc_vente2=" + myhtvente2 + ""
                                                                           + " where produitid=" + myproduit.produitid);
                                            context.Database.CommitTransaction();
                                        }

                                    }
                                    catch (Exception ex)
                                    {
                                        context.Database.RollbackTransaction();
                                    }
                                }
                            }
                            else if(modemiseajour == 33)
                            {
                                // Mode 33 works like mode 3 with three differences: sale-side
                                // duties are compounded rather than added, TTC prices may be
                                // rounded through mycalcul.arrondi005, and prixrevientttc is not
                                // consulted.
                                using (var context = new departmentContext())
                                {
                                    try
                                    {
                                        // This TTC purchase price is written as ttc_achat. It does
                                        // not feed the sale prices, which use myCUMP.
                                        decimal ttcachat = this.Myht * (1 - this.Myremise / 100) * (1 + (myproduit.dcachat + myproduit.fodecachat) / 100) *
                                                      (1 + myproduit.tvaachat / 100);
                                        if (isimport)
                                        {
                                            // The import write here always stores remise_achat as
                                            // 0, whatever discount the line carries.
                                            myCUMP = this.Myttc;
                                            context.Database.BeginTransaction();
                                            context.Database.ExecuteSqlRaw("update produits set fournisseurid=" + Myfournisseurid + "," +
                                                                           "cout_revient=" + myCUMP + ","
                                                                           + "ht_achat=" + this.Myttc + "," +

                                                                           "pmarge=" + this.Mymarge + ","
                                                                           + "remise_achat=0,"
                                                                           + "ttc_achat=" + this.Myttc + ""

                                                                           + ",ht_vente=" + this.Myhtvente + ",ttc_vente=" + this.Myttcvente + " where produitid=" + this.SelectedProduct.produitid);
                                            context.Database.CommitTransaction();
                                        }
                                        else
                                        {
                                            // Margins at or below zero are clamped to 0, as in
                                            // mode 3.
                                            decimal margeht1 = myproduit.pmarge;
                                            if (margeht1 <= 0)
                                            {
                                                margeht1 = 0;
                                            }
                                            decimal margeht2 = myproduit.pmarge2;
                                            if (margeht2 <= 0)
                                            {
                                                margeht2 = 0;
                                            }
                                            // HT sale prices are the cost raised by each clamped
                                            // margin.
                                            decimal mymargeht = myCUMP * margeht1 / 100;
                                            decimal mymargeht2 = myCUMP * margeht2 / 100;
                                            decimal mymargeht_ = myCUMP + mymargeht;

                                            // dcvente and fodecvente are applied as separate
                                            // factors. Example: 5% and 1% give 1.05 × 1.01 =
                                            // 1.0605, where mode 3 uses 1.06.
                                            decimal myhtvente = mymargeht_ * (1 - myproduit.remise_vente / 100) * (1 + myproduit.dcvente / 100) * (1 + myproduit.fodecvente / 100) *
                                                              (1 + myproduit.tvavente / 100);

                                            // For products with prixarrondi, the TTC price goes
                                            // through arrondi005 and is then rounded to three
                                            // decimals. When that changes the price, the HT price
                                            // is derived back by dividing by the same factor
                                            // chain, and the margin is recomputed from that HT.
                                            if (myproduit.prixarrondi)
                                            {
                                                var htarrondi = mycalcul.arrondi005(myhtvente);
                                                // An unchanged TTC keeps the HT price and margin
                                                // built from the stored margin.
                                                if (htarrondi != myhtvente)
                                                {
                                                 myhtvente = Math.Round(htarrondi,3);
                                                    mymargeht_ = myhtvente / ((1 - myproduit.remise_vente / 100) * (1 + myproduit.dcvente / 100) * (1 + myproduit.fodecvente / 100) *
                                                              (1 + myproduit.tvavente / 100));

                                                    // The margin recomputation multiplies by (1 -
                                                    // remise_vente / 100) and reads SelectedProduct,
                                                    // while the division above used myproduit's
                                                    // discount.
                                                    var marge1 = mymargeht_ * (1 - SelectedProduct.remise_vente / 100) - myCUMP;
                                                    // Here a cost of zero or below gives a 0 margin. The
                                                    // other modes only test for zero.
                                                    if (myCUMP > 0)
                                                    {
                                                        margeht1 = marge1 / myCUMP * 100;
                                                    }
                                                    else
                                                    {
                                                        margeht1 = 0;

                                                    }

                                                }



                                            }

                                            // The second price is built like the first, with
                                            // pmarge2 and remise_vente2 and the same compounded
                                            // duties.
                                            decimal mymargeht_2 = myCUMP + mymargeht2;
                                            decimal myhtvente2 = mymargeht_2 * (1 - myproduit.remise_vente2 / 100) * (1 + myproduit.dcvente / 100) * (1 + myproduit.fodecvente / 100) *
                                                               (1 + myproduit.tvavente / 100);

                                            if (myproduit.prixarrondi)
                                            {
                                                // Rounding for price 2 follows the same path as
                                                // price 1, but reads remise_vente2 when computing
                                                // the margin.
                                                var htarrondi = mycalcul.arrondi005(myhtvente2);
                                                if (htarrondi != myhtvente2)
                                                {
                                                 myhtvente2 = Math.Round(htarrondi,3);
                                                    // The reverse computation for price 2 divides by the
                                                    // second sale discount (remise_vente2), as the
                                                    // forward formula used.
                                                    mymargeht_2 = myhtvente2 / ((1 - myproduit.remise_vente2 / 100) * (1 + myproduit.dcvente / 100) * (1 + myproduit.fodecvente / 100) *
                                                              (1 + myproduit.tvavente / 100));

                                                    // margeht2 becomes the percentage of cost left after
                                                    // the second discount, taken from the rounded HT
                                                    // price.
                                                    var marge1 = mymargeht_2 * (1 - SelectedProduct.remise_vente2 / 100) - myCUMP;
                                                    if (myCUMP > 0)
                                                    {
                                                        margeht2 = marge1 / myCUMP * 100;
                                                    }
                                                    else
                                                    {
                                                        margeht2 = 0;

                                                    }

                                                }



                                            }

                                            // The cost written below is recomputed with the
                                            // net-plus-duties-plus-frais formula whatever
                                            // modemarge is. With modemarge 2, the sale prices
                                            // above rest on the raw Myht while cout_revient gets
                                            // this other figure.
                                            myCUMP = (this.Myht * (1 - this.Myremise / 100) * (1 + (this.SelectedProduct.dcachat + this.SelectedProduct.fodecachat) / 100)
                                                             + SelectedProduct.frais);

                                            // Writes the cost, the purchase prices, both margins
                                            // and all four sale prices in one transaction.
                                            context.Database.BeginTransaction();
                                            // The row is selected by myproduit.produitid, and the
                                            // recomputed or clamped margins replace the stored
                                            // ones.
                                            context.Database.ExecuteSqlRaw("update produits set fournisseurid=" + Myfournisseurid + "," +
                                                                           "cout_revient=" + myCUMP + ","
                                                                           + "prix_revient=" + myCUMP + ","
                                                                           + "ht_achat=" + this.Myht + "," +
                                                                           "pmarge=" + margeht1 + ","
                                                                           + "pmarge2=" + margeht2 + ","
                                                                           + "remise_achat=" + this.Myremise + ","
                                                                           + "ttc_achat=" + ttcachat + ","
                                                                           + "ht_vente=" + mymargeht_ + ","
                                                                           + "ttc_vente=" + myhtvente + ","
                                                                           + "ht_vente2=" + mymargeht_2 + ","
                                                                           + "ttc_vente2=" + myhtvente2 + ""
                                                                           + " where produitid=" + myproduit.produitid);
                                            context.Database.CommitTransaction();
                                        }

                                    }
                                    catch (Exception ex)
                                    {
                                        // Rolls back and swallows the exception, leaving the row
                                        // as it was before the update was tried.
                                        context.Database.RollbackTransaction();
                                    }
                                }
                            }else  if (modemiseajour == 4)
                            {
                                // Mode 4 asks for confirmation first. Answering No skips every
                                // write, including the import branch.
                                if (DevExpress.Xpf.Core.DXMessageBox.Show("Confirmation", "Voulez vous mettre à jour les Prix dans Fiche article ?", System.Windows.MessageBoxButton.YesNo)
                                       == System.Windows.MessageBoxResult.Yes)
                                {
                                    using (var context = new departmentContext())
                                    {
                                        try
                                        {
                                            // TTC purchase price from myproduit's rates, written
                                            // as ttc_achat.
                                            decimal ttcachat = this.Myht * (1 - this.Myremise / 100) * (1 + (myproduit.dcachat + myproduit.fodecachat) / 100) *
                                                          (1 + myproduit.tvaachat / 100);
                                            // The import write is identical to mode 3's.
                                            if (isimport)
                                            {
                                                myCUMP = this.Myttc;
                                                context.Database.BeginTransaction();
                                                context.Database.ExecuteSqlRaw("update produits set fournisseurid=" + Myfournisseurid + "," +
                                                                               "cout_revient=" + myCUMP + ","
                                                                               + "ht_achat=" + this.Myttc + "," +

                                                                               "pmarge=" + this.Mymarge + ","
                                                                               + "remise_achat=" + this.Myremise + ","
                                                                               + "ttc_achat=" + this.Myttc + ""

                                                                               + ",ht_vente=" + this.Myhtvente + ",ttc_vente=" + this.Myttcvente + " where produitid=" + this.SelectedProduct.produitid);
                                                context.Database.CommitTransaction();
                                            }
                                            else
                                            {
                                                // Clamps stored margins at zero, as in modes 3 and
                                                // 33.
                                                decimal margeht1 = myproduit.pmarge;
                                                if (margeht1 <= 0)
                                                {
                                                    margeht1 = 0;
                                                }
                                                decimal margeht2 = myproduit.pmarge2;
                                                if (margeht2 <= 0)
                                                {
                                                    margeht2 = 0;
                                                }
                                                // Unlike mode 3, mode 4 ignores prixrevientttc, so
                                                // the sale prices always build on the cost computed
                                                // at the top.
                                                decimal mymargeht = myCUMP * margeht1 / 100;
                                                decimal mymargeht2 = myCUMP * margeht2 / 100;
                                                decimal mymargeht_ = myCUMP + mymargeht;

                                                // Sale-side duties are added, as in mode 3, and no
                                                // price rounding is applied.
                                                decimal myhtvente = mymargeht_ * (1 - myproduit.remise_vente / 100) * (1 + (myproduit.dcvente + myproduit.fodecvente) / 100) *
                                                                  (1 + myproduit.tvavente / 100);

                                                decimal mymargeht_2 = myCUMP + mymargeht2;
                                                decimal myhtvente2 = mymargeht_2 * (1 - myproduit.remise_vente2 / 100) * (1 + (myproduit.dcvente + myproduit.fodecvente) / 100) *
                                                                   (1 + myproduit.tvavente / 100);

                                                // Same twelve-column write as mode 3, keyed on
                                                // myproduit.produitid.
                                                context.Database.BeginTransaction();
                                                context.Database.ExecuteSqlRaw("update produits set fournisseurid=" + Myfournisseurid + "," +
                                                                               "cout_revient=" + myCUMP + ","
                                                                               + "prix_revient=" + myCUMP + ","
                                                                               + "ht_achat=" + this.Myht + "," +
                                                                               "pmarge=" + margeht1 + ","
                                                                               + "pmarge2=" + margeht2 + ","
                                                                               + "remise_achat=" + this.Myremise + ","
                                                                               + "ttc_achat=" + ttcachat + ","
                                                                               + "ht_vente=" + mymargeht_ + ","
                                                                               + "ttc_vente=" + myhtvente + ","
                                                                               + "ht_vente2=" + mymargeht_2 + ","
                                                                               + "ttc_vente2=" + myhtvente2 + ""
                                                                               + " where produitid=" + myproduit.produitid);
                                                context.Database.CommitTransaction();
                                            }

                                        }
                                        catch (Exception ex)
                                        {
                                            // Rolls back and discards the exception.
                                            context.Database.RollbackTransaction();
                                        }
                                    }
                                }
                            }
                            else if (modemiseajour == 2)
                            {
                                // Mode 2 recomputes margins like mode 1, but only after the user
                                // confirms.
                                if (DevExpress.Xpf.Core.DXMessageBox.Show("Confirmation", "Voulez vous mettre à jour les Prix dans Fiche article ?", System.Windows.MessageBoxButton.YesNo)
                                         == System.Windows.MessageBoxResult.Yes)
                                {

                                    using (var context = new departmentContext())
                                    {
                                        try
                                        {
                                            // TTC purchase price from SelectedProduct's rates,
                                            // written as ttc_achat.
                                            decimal myttcachat = this.Myht * (1 - this.Myremise / 100) * (1 + (this.SelectedProduct.dcachat + this.SelectedProduct.fodecachat) / 100) *
                                                          (1 + this.SelectedProduct.tvaachat / 100);

                                            // The import write here always sets the supplier id
                                            // and does not touch SelectedProduct or the lookup
                                            // list in memory, unlike mode 1.
                                            if (isimport)
                                            {
                                                myCUMP = this.Myttc;
                                                context.Database.BeginTransaction();
                                                context.Database.ExecuteSqlRaw("update produits set fournisseurid=" + Myfournisseurid + "," +
                                                                               "cout_revient=" + myCUMP + ","
                                                                               + "ht_achat=" + this.Myttc + "," +
                                                                               "pmarge=" + this.Mymarge + ","
                                                                               + "remise_achat=" + this.Myremise + ","
                                                                               + "ttc_achat=" + this.Myttc + ""
                                                                               + ",ht_vente=" + this.Myhtvente + ",ttc_vente=" + this.Myttcvente + " where produitid=" + this.SelectedProduct.produitid);
                                                context.Database.CommitTransaction();
                                            }
                                            else
                                            {
                                                // Both margins subtract their discount as in
                                                // mode 1.
                                                var marge1 = this.SelectedProduct.ht_vente * (1 - this.SelectedProduct.remise_vente / 100) - myCUMP;
                                                // A zero cost would make the division throw, so the
                                                // margin becomes 0 instead. Mode 2 never applies
                                                // prixrevientttc, so the cost is always the one
                                                // computed at the top.
                                                if (myCUMP != 0)
                                                {
                                                    this.Mymarge = marge1 / myCUMP * 100;
                                                }
                                                else
                                                {
                                                    this.Mymarge = 0;

                                                }


                                                // Second margin from ht_vente2 after remise_vente2,
                                                // over the same cost.
                                                var marge2 = this.SelectedProduct.ht_vente2 * (1 - this.SelectedProduct.remise_vente2 / 100) - myCUMP;

                                                decimal prixvente2CUMP = 0;
                                                if (myCUMP != 0)
                                                {
                                                    prixvente2CUMP = marge2 / myCUMP * 100;
                                                }
                                                else
                                                {
                                                    prixvente2CUMP = 0;
                                                }

                                                // Only the cost, purchase and margin columns are
                                                // written; the sale prices stay as stored.
                                                context.Database.BeginTransaction();
                                                context.Database.ExecuteSqlRaw("update produits set fournisseurid=" + Myfournisseurid + "," +
                                                                               "cout_revient=" + myCUMP + ","
                                                                               + "prix_revient=" + myCUMP + ","
                                                                               + "ht_achat=" + this.Myht + "," +
                                                                               "pmarge=" + this.Mymarge + ","
                                                                               + "pmarge2=" + prixvente2CUMP + ","
                                                                               + "remise_achat=" + this.Myremise + ","
                                                                               + "ttc_achat=" + myttcachat + ""
                                                                               + " where produitid=" + this.SelectedProduct.produitid);
                                                context.Database.CommitTransaction();
                                            }
                                        }
                                        catch (Exception ex)
                                        {
                                            // Rolls back and swallows the exception, as in the
                                            // other modes.
                                            context.Database.RollbackTransaction();
                                        }
                                    }
                                }
                            }

                        }

                    }

                }
            }
            catch (Exception ex)
            {

            }
        }


    }
}
