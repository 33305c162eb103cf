/*
 * Turns the scanned BarCode text into a produit through three lookup strategies. When
 * mydbinit.Istempsreel is set, products are queried live through mycontext without tracking;
 * otherwise they come from the in-memory LookUpProduits list. GetProduitA0 tries the numeric id,
 * then the barcode2 column, then a similar-product mapping. GetProduitA1 reads scale labels: codes
 * starting with "24" carry a scale product code and a quantity, and other codes point at a scale
 * ticket. GetProduitA3 goes through produit2 records first and falls back to GetProduitA4 when
 * none match.
 */
using System;
using DevExpress.Mvvm;
using DevExpress.Mvvm.POCO;
using System.Linq;
using System.Windows;
using DevExpress.Xpf.Core;
using Galvalia.Model;
using Microsoft.EntityFrameworkCore;
using Galvalia.Services;
using Galvalia.Localization;

namespace Galvalia.ViewModels
{
    public partial class caisseViewModel : ViewModelBase
    {
        /// <summary>
        /// Returns null when nothing matches or when an exception is shown to the user. A null
        /// BarCode throws at ToUpper, which lands in the catch and also yields null.
        /// </summary>
        produit GetProduitA0()
        {
            produit myprod = null;

            try
            {

                // This normalised copy is used for every barcode2 comparison, so that matching
                // ignores case and surrounding spaces on both sides.
                var mybarcode = BarCode.ToUpper().Trim();
                var id = default(decimal);
                // Parses the raw BarCode. If parsing fails, id stays 0 and the id queries are
                // skipped through mytry. Text such as "ABC12" can therefore only match through
                // barcode2 or the similar-product step.
                var mytry = decimal.TryParse(BarCode, out id);

                if (mydbinit.Istempsreel)
                {
                   

                    if(mydbinit.UseBarcode)
                    {
                        if (mytry)
                        {
                            // The id is tried before barcode2, so a code that parses as a number
                            // and also equals another product's barcode2 resolves to the product
                            // with that id.
                            myprod = mycontext.produits.AsNoTracking().Where(x => x.ismasque == false && x.produitid == id).FirstOrDefault();
                        }

                        if(myprod==null)
                        {
                            myprod = mycontext.produits.AsNoTracking().Where(x => x.ismasque == false && x.barcode2!= null && x.barcode2.ToUpper().Trim() == mybarcode).FirstOrDefault();
                        }
                    }
                    else
                    {
                        if (mytry)
                        {
                            myprod = mycontext.produits.AsNoTracking().Where(x => x.ismasque == false && x.produitid == id).FirstOrDefault();
                        }

                    }


                    // Runs only after the direct id and barcode2 lookups find nothing.
                    // Getproduitsimilaire filters the matching mapping rows, and the first
                    // result's produitid selects the product.
                    if (myprod == null && mydbinit.UseProduitSimilaire)
                    {
                        // In this live branch the mapping barcode is compared with BarCode trimmed
                        // but with its case kept. The in-memory branch below compares it with the
                        // upper-cased mybarcode.
                        var myprodsim = produitsimilaire.Getproduitsimilaire( mycontext.produitsimilaires.AsNoTracking().Where(x => x.barcode == BarCode.Trim())).FirstOrDefault();

                        if (myprodsim != null)
                        {
                            myprod = mycontext.produits.AsNoTracking().Where(x => x.ismasque == false && x.produitid == myprodsim.produitid).FirstOrDefault();
                        }

                    }


                }
                else
                {
                    if (mydbinit.UseBarcode)
                    {
                        if (mytry)
                        {
                            // The in-memory branch applies no ismasque filter here, so it relies
                            // on what LookUpProduits already holds.
                            myprod = LookUpProduits.Where(x => x.produitid == id).FirstOrDefault();
                        }

                        if (myprod == null)
                        {
                            myprod = LookUpProduits.Where(x => x.barcode2 != null && x.barcode2.ToUpper().Trim() == mybarcode).FirstOrDefault();
                        }
                    }
                    else
                    {
                        if (mytry)
                        {
                            myprod = LookUpProduits.Where(x => x.produitid == id).FirstOrDefault();
                        }


                    }


                    if (myprod == null && mydbinit.UseProduitSimilaire)
                    {
                        var myprodsim = produitsimilaire.Getproduitsimilaire(mycontext.produitsimilaires.AsNoTracking().Where(x => x.barcode == mybarcode)).FirstOrDefault();

                        if (myprodsim != null)
                        {
                            myprod = LookUpProduits.Where(x => x.produitid == myprodsim.produitid).FirstOrDefault();
                        }
                    }


                }


            }
            catch (Exception ex)
            {
                DXMessageBox.Show(ex.Message);
            }

            return myprod;
            
        }
        /// <summary>
        /// Returns the product only for "24" scale labels. Every ticket path returns null, even
        /// after creerticket succeeds, so callers cannot treat null as failure alone.
        /// </summary>
        produit GetProduitA1()
        {
            produit myprod = null;

            try
            {

                var id = default(decimal);
                var mytry = decimal.TryParse(BarCode, out id);
                var mybarcode = BarCode.ToUpper().Trim();


                if (mydbinit.Istempsreel)
                {
                    // The label layout is read by position from the trimmed text. For
                    // "2412345006505", characters 2–6 give the scale code "12345" and characters
                    // 7–11 give "00650".
                    if (BarCode.StartsWith("24"))
                    {
                        // A trimmed code shorter than 12 characters makes Substring throw. The
                        // catch then shows the error and returns null.
                        string mycodebalance = BarCode.Trim().Substring(2, 5);

                        // Only products with typeproduitid 5 are considered as scale items.
                        myprod = mycontext.produits.AsNoTracking().Where(x => x.ismasque == false && x.codebalance == mycodebalance && x.typeproduitid == 5).FirstOrDefault();

                        if (myprod != null)
                        {

                            SelectedProduct = myprod;

                            string prix = BarCode.Trim().Substring(7, 5);
                            // The five digits are first read as a whole quantity, so "00650" gives
                            // 650.
                            this.Myqte = Convert.ToDecimal(prix);

                            if (SelectedProduct.ispesable)
                            {
                                // For weighable products the last three digits become decimals:
                                // "00650" becomes "00.650", so Myqte is 0.650.
                                prix = prix.Insert(prix.Length - 3, ".");
                                this.Myqte = Convert.ToDecimal(prix);
                            }

                            // Notifications are raised explicitly after both assignments so that
                            // the bound view sees the final quantity rather than the intermediate
                            // whole number.
                            this.RaisePropertyChanged(nameof(SelectedProduct));
                            this.RaisePropertyChanged(nameof(Myqte));

                        }
                        else
                        {
                            // Clearing BarCode resets the scanned input before the not-found
                            // message appears.
                            BarCode = null;
                            DXMessageBox.Show("Information", "Article Inexistant", MessageBoxButton.OK);
                        }
                    }
                    else
                    {
                        // Ticket labels are read by position. For "251203004567", characters 2–3
                        // give codebalance "12" and characters 6–11 give ticket number "004567".
                        string codebalance = BarCode.Trim().Substring(2, 2);
                        string mycentrale = BarCode.Trim().Substring(4, 2);
                        string balancenumero = BarCode.Trim().Substring(6, 6);

                        // Only a ticket with no cticketid yet can be turned into a sale through
                        // creerticket.
                        var myticket = mycontext.cticketbalances.AsNoTracking().Where(x => x.cticketbalancenumero == balancenumero && x.codebalance == codebalance && x.cticketid == null).FirstOrDefault();

                        if (myticket != null)
                        {
                            creerticket(myticket);
                            return null;
                        }
                        else
                        {

                            // A second query tells an already-used ticket apart from an unknown
                            // one, and each case gets its own message.
                            if (mycontext.cticketbalances.AsNoTracking().Any(x => x.cticketbalancenumero == balancenumero && x.codebalance == codebalance))
                            {
                                DXMessageBox.Show(ViewResources.Confirmation_Caption, "Ce ticket est déjà utilisé", MessageBoxButton.OK, MessageBoxImage.Stop);
                                return null;
                            }
                            else
                            {
                                DXMessageBox.Show(ViewResources.Confirmation_Caption, "Ce ticket Inexistant", MessageBoxButton.OK, MessageBoxImage.Stop);
                                return null;
                            }

                        }

                    }

                }
                else
                {
                    if (BarCode.StartsWith("24"))
                    {
                        string mycodebalance = BarCode.Trim().Substring(2, 5);

                        // This in-memory branch repeats the live logic above, but it drops the
                        // ismasque filter on products. The ticket queries still go to the
                        // database.
                        myprod = LookUpProduits.Where(x =>  x.codebalance == mycodebalance && x.typeproduitid == 5).FirstOrDefault();
                       
                        if (myprod != null)
                        {

                            SelectedProduct = myprod;

                            // Quantity parsing works exactly as in the live branch: whole units by
                            // default, with three decimals when ispesable is set.
                            string prix = BarCode.Trim().Substring(7, 5);
                            this.Myqte = Convert.ToDecimal(prix);

                            if (SelectedProduct.ispesable)
                            {
                                prix = prix.Insert(prix.Length - 3, ".");
                                this.Myqte = Convert.ToDecimal(prix);
                            }

                            this.RaisePropertyChanged(nameof(SelectedProduct));
                            this.RaisePropertyChanged(nameof(Myqte));
                            
                        }
                        else
                        {
                            BarCode = null;
                            DXMessageBox.Show("Information", "Article Inexistant", MessageBoxButton.OK);
                        }
                    }
                    else
                    {
                        string codebalance = BarCode.Trim().Substring(2, 2);
                        string mycentrale = BarCode.Trim().Substring(4, 2);
                        string balancenumero = BarCode.Trim().Substring(6, 6);

                        // Ticket lookups always query mycontext, even when Istempsreel is off, so
                        // this path needs a database connection.
                        var myticket = mycontext.cticketbalances.AsNoTracking().Where(x => x.cticketbalancenumero == balancenumero && x.codebalance == codebalance && x.cticketid == null).FirstOrDefault();

                        if (myticket != null)
                        {
                            creerticket(myticket);
                            return null;
                        }
                        else
                        {

                            if (mycontext.cticketbalances.AsNoTracking().Any(x => x.cticketbalancenumero == balancenumero && x.codebalance == codebalance))
                            {
                                DXMessageBox.Show(ViewResources.Confirmation_Caption, "Ce ticket est déjà utilisé", MessageBoxButton.OK, MessageBoxImage.Stop);
                                return null;
                            }
                            else
                            {
                                DXMessageBox.Show(ViewResources.Confirmation_Caption, "Ce ticket Inexistant", MessageBoxButton.OK, MessageBoxImage.Stop);
                                return null;
                            }

                        }

                    }

                }


            }
            catch (Exception ex)
            {
                DXMessageBox.Show(ex.Message);
                // Makes sure a product found before the failure, for example before
                // Convert.ToDecimal threw, is not returned.
                myprod = null;
            }

            return myprod;
        }
        
        
        /// <summary>
        /// Always clears SelectedProduct2 first, so a failed scan does not leave the previous
        /// produit2 selected.
        /// </summary>
        produit GetProduitA3()
        {
            produit myprod = null;
            SelectedProduct2 = null;

            try
            {

                long id = 0;

                // If parsing fails, id stays 0 and the first query looks for produit2id 0.
                long.TryParse(BarCode, out id);

                // The produit2 queries are tracked, unlike the produit queries. The id match takes
                // precedence over a barcode2 match.
                SelectedProduct2 = mycontext.produit2s.Where(x => x.produit2id == id).FirstOrDefault();

                if (SelectedProduct2 == null)
                {
                    var mybarcode = BarCode.ToUpper().Trim();
                     // The barcode2 match is exact against the upper-cased, trimmed scan. Stored
                     // values must therefore be saved in that form to be found.
                     SelectedProduct2 = mycontext.produit2s.Where(x => x.barcode2 == mybarcode).FirstOrDefault();
                }

                if (mydbinit.Istempsreel)
                {
                    
                    if (SelectedProduct2 != null)
                    {
                        // The produit2 record links to its product through produitid, which is
                        // then looked up as a visible product.
                        long idproduit = (long)SelectedProduct2.produitid;

                        myprod = mycontext.produits.AsNoTracking().Where(x => x.ismasque == false && x.produitid == idproduit).FirstOrDefault();

                    }
                    else
                    {
                        // When no produit2 matches, resolution is handed entirely to GetProduitA4
                        // and its result is returned as is.
                        myprod = GetProduitA4();
                    }


                }
                else
                {

                    if (SelectedProduct2 != null)
                    {
                        // The offline path resolves the linked product from LookUpProduits, with
                        // no ismasque filter.
                        myprod = LookUpProduits.Where(x => x.produitid == SelectedProduct2.produitid).FirstOrDefault();
                    }
                    else
                    {
                        myprod = GetProduitA4();


                    }

                }


            }
            catch (Exception ex)
            {
                // Any exception, including one thrown from GetProduitA4, is shown to the user, and
                // null is returned.
                DXMessageBox.Show(ex.Message);
            }

            return myprod;
        }
    }
}
