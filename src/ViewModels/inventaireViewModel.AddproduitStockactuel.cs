/*
 * Handles the scan of one product into an inventory: the scanned code is matched to a product, the
 * product's book stock at the site is computed, and the counted quantity is written to the
 * inventory's detail lines. Addproduit finds the product in LookUpproduits and asks getstockactuel
 * for the stock as of now. It then inserts or updates one detinventaire row in a transaction on a
 * new departmentContext and reloads the grid with remplirgrid. getstockactuel reads the stock from
 * a lot table, a database function or a sum of dated stock movements, depending on mydbinit
 * settings, and reads the shared fields Mylot and Mysiteid.
 */
using DevExpress.Mvvm;
using DevExpress.Mvvm.DataAnnotations;
using DevExpress.Mvvm.ModuleInjection;
using DevExpress.Mvvm.POCO;
using DevExpress.Mvvm.Native;
using System;
using System.Linq;
using System.Linq.Expressions;
using System.Windows;
using Galvalia.Model;
using Microsoft.EntityFrameworkCore;
using System.Printing;

namespace Galvalia.ViewModels
{
    public partial class inventaireViewModel : Galvalia.Common.SingleObjectViewModel<Galvalia.Model.inventaire, long, Galvalia.departmentContextDataModel.IdepartmentContextUnitOfWork>
    {
        /// <summary>
        /// Bound command that records the quantity in Myqte for the product whose barcode2 matches
        /// Mybarcodefilter, either as a new detail line or added to the existing line of this
        /// inventory.
        /// </summary>
        [Command]
        public void Addproduit()
        {
            // Stays true on every early return and on any exception outside the inner transaction,
            // so the finally block clears the barcode and selected product. It turns false only
            // after remplirgrid runs, and then both are kept.
            bool isprint = true;
            try
            {
                // Nothing is recorded while the inventory entity is new. The finally block still
                // empties the barcode field.
                if (base.IsNew())
                {
                    return;
                }
                if (String.IsNullOrEmpty(Mybarcodefilter))
                {
                    return;
                }
                bool goinsert = true;
                bool isok = false;
                // The match compares barcode2 only, ignores case and trims the typed code;
                // products with no barcode2 never match. With several matches the first one is
                // used.
                produit? article = LookUpproduits.Where(x => x.barcode2 != null && x.barcode2.ToUpper() == Mybarcodefilter.Trim().ToUpper()).FirstOrDefault();
                if (article != null)
                {
                    isok = true;
                }

                // When purchase lots are mandatory, serial products need both a lot and a DLC
                // before anything is written. If no product matched, this check is skipped and the
                // "not found" message below applies.
                if (mydbinit.lotachatobligatoire && article != null && article.isserial)
                {
                    if (String.IsNullOrEmpty(Mylot))
                    {
                        DXMessageBox.Show("Lot obligatoire ");
                        return;

                    }
                    else
                    {
                        if (!dlc.HasValue)
                        {
                            DXMessageBox.Show("DLC obligatoire ");
                            return;
                        }
                    }

            }
                if (!isok)
                {
                    // The field is set to null here, but the finally block then replaces it with
                    // an empty string.
                    DXMessageBox.Show("Information", "Article Inexistant", MessageBoxButton.OK);
                    Mybarcodefilter = null;
                    this.RaisePropertyChanged((Expression<Func<inventaireViewModel, string>>)(x => x.Mybarcodefilter));
                    return;
                }
                // A product already shown in the grid's detail lines is updated rather than
                // inserted again.
                if (LookUpdetinventaires != null)
                {
                    if (LookUpdetinventaires.Where(x => x.produitid == article.produitid).Count() > 0)
                    {
                        goinsert = false;

                    }
                }
                decimal stockactuel = 0;
                DateTime mybdate = System.DateTime.Now;

                // The book stock is taken at the current time, before the transaction opens.
                // Passing 0 as produit2id sums all variants of the product.
                stockactuel =getstockactuel(article.produitid,Mysiteid,mybdate, 0, article);


                using (departmentContext cont = new departmentContext())
                {
                    try
                    {
                        // The insert or update and SaveChanges run in one transaction. Rollback
                        // happens in the catch below.
                        cont.Database.BeginTransaction();
                        if (goinsert)
                        {
                            // For a new line the gap is the count minus the book stock. With Myqte
                            // 1 and stockactuel 4, ecart is -3.
                            cont.detinventaires.Add(new detinventaire()
                            {
                                produitid = article.produitid,
                                stockactuelle = stockactuel,
                                stockreel = Myqte,
                                lot = Mylot,
                                dlc=dlc, 
                                ecart = Myqte - stockactuel,
                                siteid = Entity.siteid,
                                pointer = true,
                                validee = false,
                                inventaireid = Entity.inventaireid,
                                dateaffectaion=mybdate,
                                qteav=0,
                                htachat=article.ht_achat,
                                htvente=article.ht_vente,
                                ttcachat=article.ttc_achat,
                                ttcvente=article.ttc_vente,
                                pamp=article.pamp,
                                dernachat=article.dernachat,
                                prixrevient=article.prix_revient

                            });
                        }
                        else
                        {
                            // The row is read again from the database because the grid list may
                            // not match it. If no row is found, a new line is inserted as in the
                            // first branch.
                            var objdet = cont.detinventaires.Where(x => x.inventaireid == Entity.inventaireid && x.produitid == article.produitid).FirstOrDefault();
                            if (objdet != null)
                            {
                                objdet.stockactuelle = stockactuel;
                                // Repeated scans accumulate: stockreel 5 plus Myqte 2 gives 7, and
                                // with stockactuel 10 ecart becomes -3. The lot and dlc of an
                                // existing line are not changed.
                                objdet.stockreel = objdet.stockreel+Myqte;
                                objdet.ecart = objdet.stockreel - stockactuel;
                                objdet.siteid = Entity.siteid;
                                objdet.dateaffectaion = mybdate;
                       
                                cont.detinventaires.Attach(objdet);
                                cont.Entry(objdet).State = EntityState.Modified;
                            }
                            else
                            {
                                cont.detinventaires.Add(new detinventaire()
                                {
                                    produitid = article.produitid,
                                    stockactuelle = stockactuel,
                                    stockreel = Myqte,
                                    lot = Mylot,
                                    dlc=dlc, 
                                    ecart = Myqte - stockactuel,
                                    siteid = Entity.siteid,
                                    pointer = true,
                                    validee = false,
                                    inventaireid = Entity.inventaireid,
                                    dateaffectaion=mybdate,
                                    qteav=0,
                                    htachat=article.ht_achat,
                                    htvente=article.ht_vente,
                                    ttcachat=article.ttc_achat,
                                    ttcvente=article.ttc_vente,
                                    pamp=article.pamp,
                                    dernachat=article.dernachat,
                                    prixrevient=article.prix_revient

                                });
                            }
                        }
                        cont.SaveChanges();
                        cont.Database.CommitTransaction();
                        // The quantity returns to 1 only after a successful commit. After a
                        // failure it keeps the value that was typed.
                        Myqte = 1;
                    }
                    catch (Exception ex)
                    {
                        // After a rollback the method still reloads the grid and sets isprint to
                        // false, so the barcode field keeps its text.
                        cont.Database.RollbackTransaction();
                        DXMessageBox.Show(ex.Message);
                    }
                }
                remplirgrid();
                isprint = false;
            }
            catch (Exception ex)
            {
                // Errors raised outside the transaction, including in the lookup and in
                // remplirgrid, are shown as a message.
                DXMessageBox.Show(ex.Message);
            }
            finally
            {
                if (isprint)
                {
                    Mybarcodefilter = "";
                    this.RaisePropertyChanged((Expression<Func<inventaireViewModel, string>>)(x => x.Mybarcodefilter));
                    Selectedproduit = null;
                    this.RaisePropertyChanged((Expression<Func<inventaireViewModel, produit>>)(x => x.Selectedproduit));
                }
            }
        }
        public bool ShowLot { get; set; }
        /// <summary>
        /// Returns the stock of a product before a given date, or 0 when nothing is found or any
        /// exception occurs. The result is built only at the end of each branch. A produit2id of 0
        /// means all variants are counted. The lot branch and the SQL function use the siteid
        /// argument. The movement sums filter on the Mysiteid field.
        /// </summary>
        decimal getstockactuel(long prodid,int siteid,DateTime dateaffectation,long produit2id=0,produit prodactuel=null)
        {
            decimal stockactuel = 0;
            try
            {
                using (departmentContext cont=new departmentContext())
                {
                    // Serial products under mandatory lots use the stock row of the current Mylot.
                    // If that row is missing, no other source is tried and the result is 0.
                    if (mydbinit.lotachatobligatoire && prodactuel!=null && prodactuel.isserial)
                    {
                        var objstockbylot=cont.stockbylots.Where(x=>x.produitid== prodid && x.siteid==siteid && x.lot==Mylot).FirstOrDefault();
                        if (objstockbylot != null)
                        {
                            return objstockbylot.qtestock;
                        }
                    }
                    else
                    {
                        if (mydbinit.usestockdepart)
                        {
                            if (mydbinit.Istaillecouleur)
                            {
                                // Through a FormattableString, SqlQuery passes the interpolated
                                // values as query parameters. The variant id is sent only when
                                // size and colour handling is on. An empty result gives 0.
                                FormattableString query = $"select getstockbydateid({prodid},{produit2id},{siteid},{dateaffectation})";
                                stockactuel = cont.Database.SqlQuery<decimal>(query).AsEnumerable().FirstOrDefault();
                            }
                            else { 
                            FormattableString query = $"select getstockbydateid({prodid},{siteid},{dateaffectation})";
                            stockactuel = cont.Database.SqlQuery<decimal>(query).AsEnumerable().FirstOrDefault();
                            }
                        }
                        else
                        {
                            // Each movement source is summed over rows dated strictly before
                            // dateaffectation. Outgoing documents are negated and incoming ones
                            // are kept positive, so their total is the running stock.
                            decimal Deliveryachat = (decimal)-cont.detcbls.Where(x => x.produitid == (prodid) && (produit2id > 0? x.produit2id == produit2id: true) && x.siteid == Mysiteid 
                            && x.cbl.cbldate < dateaffectation).Sum(x => (decimal?)x.qte);
                            decimal Deliveryvente = (decimal)-cont.detctickets.Where(x => x.produitid == (prodid) && (produit2id > 0 ? x.produit2id == produit2id : true) && x.siteid == Mysiteid && x.retour == false
                            && x.cticket.cticketdate < dateaffectation).Sum(x => (decimal?)x.qte);
                            decimal Deliveryventeretour = (decimal)cont.detctickets.Where(x => x.produitid == (prodid) && (produit2id > 0 ? x.produit2id == produit2id : true) && x.siteid == Mysiteid && x.retour == true
                            && x.cticket.cticketdate < dateaffectation).Sum(x => (decimal?)x.qte);
                            // Invoice lines tied to a delivery line through detcblid are skipped,
                            // because the delivery already moved the stock. The same rule applies
                            // to the other invoice and credit-note sums with a detfblid, detcbrid,
                            // detfbrid or detfavoirs link.
                            decimal Deliveryventecbl = (decimal)-cont.detcfactures.Where(x => x.produitid == (prodid) && (produit2id > 0 ? x.produit2id == produit2id : true) && x.detcblid == null && x.siteid == Mysiteid
                            && x.cfacture.cfacturedate < dateaffectation).Sum(x => (decimal?)x.qte);
                            decimal Deliveryventbon = (decimal)cont.detfbls.Where(x => x.produitid == (prodid) && (produit2id > 0 ? x.produit2id == produit2id : true) && x.siteid == Mysiteid
                            && x.fbl.fbldate < dateaffectation).Sum(x => (decimal?)x.qte);

                            decimal Deliveryventefact = (decimal)cont.detffactures.Where(x => x.produitid == (prodid) && (produit2id > 0 ? x.produit2id == produit2id : true) && x.detfblid == null && x.siteid == Mysiteid
                            && x.ffacture.ffacturedate < dateaffectation).Sum(x => (decimal?)x.qte);
                            decimal Deliveryachatbon = (decimal)cont.detcbrs.Where(x => x.produitid == (prodid) && (produit2id > 0 ? x.produit2id == produit2id : true) && x.siteid == Mysiteid
                           && x.cbr.cbrdate < dateaffectation).Sum(x => (decimal?)x.qte);
                            decimal Deliveryachatfact = (decimal)-cont.detfbrs.Where(x => x.produitid == (prodid) && (produit2id > 0 ? x.produit2id == produit2id : true) && x.siteid == Mysiteid
                            && x.fbr.fbrdate < dateaffectation).Sum(x => (decimal?)x.qte);
                            decimal Deliverycavoir = (decimal)cont.detcavoirs.Where(x => x.produitid == (prodid) && (produit2id > 0 ? x.produit2id == produit2id : true) && x.detcbrid == null && x.siteid == Mysiteid
                           && x.cavoir.cavoirdate < dateaffectation).Sum(x => (decimal?)x.qte);
                            decimal DeliveryAvoirachat = (decimal)-cont.detfavoirs.Where(x => x.produitid == (prodid) && (produit2id > 0 ? x.produit2id == produit2id : true) && x.detfbrid == null && x.siteid == Mysiteid
                            && x.favoir.favoirdate < dateaffectation).Sum(x => (decimal?)x.qte);
                            decimal Deliverysortie = (decimal)-cont.detbonsorties.Where(x => x.produitid == (prodid) && (produit2id > 0 ? x.produit2id == produit2id : true) && x.siteid == Mysiteid
                           && x.bonsortie.bonsortiedate < dateaffectation).Sum(x => (decimal?)x.qte);
                            decimal Deliveryentree = (decimal)cont.detbonentrees.Where(x => x.produitid == (prodid) && (produit2id > 0 ? x.produit2id == produit2id : true) && x.siteid == Mysiteid
                           && x.bonentree.bonentreedate < dateaffectation).Sum(x => (decimal?)x.qte);
                            // In transfer mode 0 every line moves stock; otherwise only lines with a
                            // state above 1. Each one is taken from the sending site and added to the
                            // receiving site.
                            decimal Deliverytranfertdep = (decimal)-cont.detbontransferts.Where(x => x.produitid == (prodid) && (produit2id > 0 ? x.produit2id == produit2id : true) && x.siteid == Mysiteid
                           && x.bontransfert.bontransfertdate < dateaffectation && (mydbinit.modebontransfert > 0 ? x.etatbontransfertid > 1 : true)).Sum(x => (decimal?)x.qte);
                            decimal Deliverytranfert = (decimal)cont.detbontransferts.Where(x => x.produitid == (prodid) && (produit2id > 0 ? x.produit2id == produit2id : true) && x.siterecepteurid == Mysiteid
                           && x.bontransfert.bontransfertdate < dateaffectation && (mydbinit.modebontransfert > 0 ? x.etatbontransfertid > 1 : true)).Sum(x => (decimal?)x.qte);

                            // Only validated inventory lines count, and each one adds its gap,
                            // ecart, not its counted quantity.
                            decimal Deliveryinventaire = (decimal)cont.detinventaires.Where(x => x.produitid == (prodid) && (produit2id > 0 ? x.produit2id == produit2id : true) && x.siteid == Mysiteid
                            && x.validee == true && x.dateaffectaion < dateaffectation).Sum(x => (decimal?)x.ecart);
                            // Confirmed shipping sheets add qtereel divided by qteunitaire, or by
                            // 1 when qteunitaire is not positive: 24 with qteunitaire 6 adds 4.
                            // This sum and the two below do not filter by variant.
                            decimal Deliveryficheexpedition = (decimal)cont.fichesuiveuses.Where(x => x.confirme && x.produitid == (prodid) && x.siteid == Mysiteid
                            && x.fichesuiveusedate < dateaffectation).Sum(x => (decimal?)(x.qtereel / (x.qteunitaire > 0 ? x.qteunitaire : 1)));
                            decimal Deliveryficheexpeditiondetpalette = (decimal)-cont.fichesuiveusedets.Where(x => x.confirme && x.produitid == (prodid) && x.siteid == Mysiteid
                            && x.fichesuiveuse.fichesuiveusedate < dateaffectation).Sum(x => (decimal?)x.qtereel);
                            decimal Deliveryemballage = (decimal)-cont.emballages.Where(x => x.confirme && x.produitid == (prodid) && x.siteid == Mysiteid
                            && x.fichesuiveuse.fichesuiveusedate < dateaffectation).Sum(x => (decimal?)x.qte);
                            // When costing is enabled, positive production quantities where this
                            // product is a component are subtracted. Otherwise this term is 0.
                            decimal DeliveryQfect = mydbinit.ischiffrage ? ((decimal)-cont.vdetficheprodchiffrages.Where(x => x.produitcmpid == (prodid) && x.siteid == Mysiteid 
                            && x.ficheproddate < dateaffectation && x.qteprod > 0).Sum(x => (decimal?)x.qteprod)) : 0;
                            // All terms are added in one sum. A transfer whose sending and
                            // receiving site are both Mysiteid appears once negative and once
                            // positive, so it adds nothing.
                            stockactuel=(DeliveryQfect+Deliveryachat+Deliveryvente+Deliveryventeretour+Deliveryventecbl+Deliveryventbon+Deliveryventefact+Deliveryachatbon+
                            Deliveryachatfact+Deliverycavoir+DeliveryAvoirachat+Deliverysortie+Deliveryentree+Deliverytranfertdep+Deliverytranfert+Deliveryinventaire
                            +Deliveryficheexpedition+Deliveryficheexpeditiondetpalette+Deliveryemballage);
                        
                        }
                    }
                return stockactuel;
                }
            }
            catch (Exception)
            {
            }
            // Reached only when an exception was caught. stockactuel is still 0 here because no
            // branch assigned it before failing.
            return stockactuel;
        }
    }
}
