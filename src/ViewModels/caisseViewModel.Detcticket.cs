/*
 * Adds, merges, updates and deletes the lines (detcticket) of the current cash-register ticket,
 * with the checks and derived values around them. ExecuteDetail starts an add by setting ISADD,
 * resetting Selecteddetcticket and itemsremise and filling prices, then passes control to
 * ExecuteSavedetctickettc or ExecuteSavedetcticket. ExecuteSavedetctickettc calls VerifFidelite
 * for loyalty points and TicketToEncoure to clear the ticket's held state. Every write here goes
 * through its own short-lived departmentContext, while the checks read through the shared
 * mycontext. After each change the grid and totals are rebuilt with remplir_grid and myrefresh.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using DevExpress.Mvvm;
using Galvalia.Model;
using Microsoft.EntityFrameworkCore;
using Galvalia.Common;
using EntityState = Microsoft.EntityFrameworkCore.EntityState;

namespace Galvalia.ViewModels
{
    public partial class caisseViewModel : ViewModelBase
    {
        /// <summary>
        /// Saves the line for a product that has a second variant (SelectedProduct2). With ISADD
        /// true it inserts a new row, or merges into an existing matching line and switches to
        /// update. With ISADD false it overwrites Selecteddetcticket from the My* working values.
        /// </summary>
        private void ExecuteSavedetctickettc(object obj)
        {
            try
            {
                object p;
                // When the argument is a vproduit2stock it becomes SelectedProduct2. A produit2
                // argument or null leaves SelectedProduct2 as it was.
                if (obj is produit2)
                    p = obj as produit2;
                else if (obj is vproduit2stock)
                {
                    p = obj as vproduit2stock;
                    SelectedProduct2 = p;
                }
                // && binds tighter than ||, so this stops when net to pay rounds to zero at 3
                // decimals and the ticket either has quantity or is a return. For example,
                // totalqte 2 with netapayer 0.0004 rounds to 0.000 and nothing is added.
                if (CurrentCtickt.totalqte > 0 && decimal.Round(CurrentCtickt.netapayer, 3) == 0 || (CurrentCtickt.retour && decimal.Round(CurrentCtickt.netapayer, 3) == 0))
                    return;
                if (SelectedVendeur == null)
                {
                    DXMessageBox.Show("Information", "Le vendeur est obligatoire !!");
                    return;
                }
                if (Selectedclient == null)
                {
                    DXMessageBox.Show("Information", "Le client est obligatoire !!");
                    return;
                }

                if (this.ISADD == true)
                {
                    if (this.IsRetour)
                    {
                        // Start of the return window: today minus periode_retour days.
                        DateTime mydate = DateTime.Now.AddDays(-mydbinit.periode_retour);
                       

                        // The return is accepted only if this client bought the product on a
                        // ticket dated inside the window. The match is on produitid only, not on
                        // the produit2 variant.
                        if (detcticket.GetProduitInfo(mycontext.detctickets.Where(x=>x.produitid ==SelectedProduct.produitid).Where(x=>x.cticket.cticketdate>=mydate && x.cticket.clientid==Selectedclient.clientid)).FirstOrDefault() == null)
                        {
                            DXMessageBox.Show("Information", "Cet article n'est pas vendu au même client!!");
                            return;
                        }
                    }
                    if (mydbinit.Istaillecouleur)
                    {
                        // The key includes retour, so a return line and a sale line of the same
                        // variant stay separate.
                        detcticket Existdetcticket = LookUpdetctickets.Where(x => x.produitid == SelectedProduct.produitid && x.produit2id == SelectedProduct2.produit2id && x.retour == this.IsRetour).FirstOrDefault();
                        if (Existdetcticket != null)
                        {
                            Selecteddetcticket = Existdetcticket;
                            decimal oldremise = Selecteddetcticket.remise;
                            // Merging adds the scanned quantity to the existing line, for example
                            // 2 + 1 = 3. Myqte then takes the total so that Mycalcul_prix
                            // recomputes the amounts for the whole line. ISADD false sends the
                            // rest of the method down the update path.
                            Selecteddetcticket.qte += this.Myqte;
                            this.Myqte = Selecteddetcticket.qte;
                            RaisePropertyChanged("Myqte");
                            this.Mycalcul_prix("qte");
                            this.ISADD = false;
                        }

                    }

                }

                VerifFidelite();
                decimal myttc = Selecteddetcticket.totalttc;
                decimal puttc = SelectedProduct.ht_vente;
                // Copies the tax rate and amount for each recognised label into the line. Entries
                // with any other label are ignored, and the taxe3/taxe4 fields keep their values.
                foreach (var x in itemsremise)
                {
                    if (x.libelle == "TVA")
                    {
                        Selecteddetcticket.tva = x.taux;
                        Selecteddetcticket.vtva = x.valeur;
                    }
                    else if (x.libelle == "DC")
                    {
                        Selecteddetcticket.taxe1 = x.taux;
                        Selecteddetcticket.vtaxe1 = x.valeur;
                    }
                    else if (x.libelle == "FODEC")
                    {
                        Selecteddetcticket.taxe2 = x.taux;
                        Selecteddetcticket.vtaxe2 = x.valeur;
                    }

                }

                if (ISADD)
                {
                    using (var src = new departmentContext())
                    {
                        // A new row is created only for a product with declinaison. Otherwise
                        // SaveChanges commits nothing new, but the refresh and the IsRetour reset
                        // still happen.
                        if (SelectedProduct.declinaison)
                        {
                            src.detctickets.Add(new detcticket()
                            {
                                cticketid = CurrentCtickt.cticketid,
                                produitid = SelectedProduct.produitid,
                                taxefamilleid = SelectedProduct.taxefamilleid,

                                qte = Myqte,
                                ht = Myht,
                                ttc = Myttc,
                                totalht = this.Mybrutht,
                                totalhtnet = this.Mynetht,
                                totalttc = this.Mytotalttc,
                                totalttcnet = this.Mynetttc,
                                remise = Myremise,
                                remise2 = Selecteddetcticket.remise2,

                                tva = Selecteddetcticket.tva,
                                vtva = Selecteddetcticket.vtva,
                                taxe1 = Selecteddetcticket.taxe1,
                                vtaxe1 = Selecteddetcticket.vtaxe1,
                                taxe2 = Selecteddetcticket.taxe2,
                                vtaxe2 = Selecteddetcticket.vtaxe2,
                                taxe3 = Selecteddetcticket.taxe3,
                                vtaxe3 = Selecteddetcticket.vtaxe3,
                                taxe4 = Selecteddetcticket.taxe4,
                                vtaxe4 = Selecteddetcticket.vtaxe4,
                                siteid = CurrentCtickt.siteid,
                                date = CurrentCtickt.cticketdate,
                                description = this.Mydescription,
                                surface = 0,
                                produit2id = SelectedProduct2.produit2id,
                                retour=this.IsRetour,
                                totalfidelite = Mytotalfidelite,
                                puttcnet = Mynetttc / Myqte,
                                htachat=(SelectedProduct.dernachat>0 ?SelectedProduct.dernachat : (SelectedProduct.ht_achat*(1-(SelectedProduct.remise_achat/100)))),
                                ttcachat=((SelectedProduct.dernachat>0? SelectedProduct.dernachat : (SelectedProduct.ht_achat*(1-(SelectedProduct.remise_achat/100))))*(1+(SelectedProduct.dcachat/100))*(1+(SelectedProduct.fodecachat/100))*(1+(SelectedProduct.tvaachat/100))),
                            });
                        }

                        src.SaveChanges();
                        myrefresh();

                        // Return mode lasts for one added line; the next scan is a sale again.
                        IsRetour = false;
                        RaisePropertyChanged("IsRetour");
                    }
                }
                else
                {
                    using (var src = new departmentContext())
                    {

                        // The update path keeps the same tax fields set above and rewrites
                        // quantities, totals, discount and purchase cost.
                        Selecteddetcticket.totalfidelite = Mytotalfidelite;

                        if (SelectedProduct2 != null)
                            Selecteddetcticket.produit2id = SelectedProduct2.produit2id;
                        Selecteddetcticket.produit = SelectedProduct;
                        Selecteddetcticket.produitid = SelectedProduct.produitid;
                        Selecteddetcticket.description = this.Mydescription;
                        Selecteddetcticket.qte = Myqte;
                        Selecteddetcticket.totalht = Mybrutht;
                        Selecteddetcticket.totalhtnet = Mynetht;
                        Selecteddetcticket.totalttc = Mytotalttc;
                        Selecteddetcticket.totalttcnet = Mynetttc;
                        Selecteddetcticket.remise = Myremise;
                        Selecteddetcticket.description = this.Mydescription;
                        // Purchase cost before tax: dernachat when it is positive, else ht_achat
                        // less remise_achat percent. For example, 100 with 10% gives 90. The next
                        // line applies DC, FODEC and TVA in turn: 90 × 1.01 × 1.01 × 1.19 ≈
                        // 109.25.
                        Selecteddetcticket.htachat = (SelectedProduct.dernachat > 0 ? SelectedProduct.dernachat : (SelectedProduct.ht_achat * (1 - (SelectedProduct.remise_achat / 100))));
                        Selecteddetcticket.ttcachat = ((SelectedProduct.dernachat > 0 ? SelectedProduct.dernachat : (SelectedProduct.ht_achat * (1 - (SelectedProduct.remise_achat / 100)))) * (1 + (SelectedProduct.dcachat / 100)) * (1 + (SelectedProduct.fodecachat / 100)) * (1 + (SelectedProduct.tvaachat / 100)));
                        // Attach followed by Modified marks every column for update, so the whole
                        // in-memory line is written back, not just the fields set above.
                        src.detctickets.Attach(this.Selecteddetcticket);
                        src.Entry(this.Selecteddetcticket).State = EntityState.Modified;
                        src.SaveChanges();
                    }
                }

                remplir_grid();
                myrefresh();

                // Focus returns to the barcode field for the next scan, and the held ticket is
                // released because it has just changed.
                Vbarcode.Focus();
                TicketToEncoure();

            }
            catch (Exception ex)
            {
                // Shows the inner exception's message when there is one, such as the database
                // error wrapped by a failed save.
                MessageBox.Show((ex.InnerException ?? ex).Message, "", MessageBoxButton.OK, MessageBoxImage.Error);
            }

        }

        /// <summary>
        /// Chooses the site to take stock from. By default that is the ticket's site. When site1id
        /// or site2id is configured, a site holding at least Myqte units is used, preferring site2
        /// over site1. For example, with Myqte 3, site1 at 5 and site2 at 2, site1 is chosen. If
        /// neither site has enough, stocknegatif is set and the product's own site, or site3id, is
        /// used.
        /// </summary>
        private void Verifsite()
        {
            try
            {
                stocknegatif = false;
                if (this.SelectedProduct == null) return;
                Mysiteid = CurrentCtickt.siteid;
                if (mydbinit.site1id > 0 || mydbinit.site2id > 0)
                {
                    // AsNoTracking keeps these reads out of the shared mycontext's tracker. The
                    // query is deferred, so Any and each FirstOrDefault below run their own
                    // database query.
                    var myqery = mycontext.stocks.AsNoTracking().Where(x => x.produitid == this.SelectedProduct.produitid && x.qtestock >= Myqte && (x.siteid == mydbinit.site1id || x.siteid == mydbinit.site2id));
                    if (myqery != null && myqery.Any())
                    {
                        if (myqery.Where(x => x.siteid == mydbinit.site2id).FirstOrDefault() != null) Mysiteid = mydbinit.site2id;
                        else if (myqery.Where(x => x.siteid == mydbinit.site1id).FirstOrDefault() != null) Mysiteid = mydbinit.site1id;
                    }
                    else
                    {
                        stocknegatif = true;
                        if (SelectedProduct.siteid.HasValue)
                        {
                            Mysiteid = SelectedProduct.siteid.Value;
                        }
                        else
                        {
                            Mysiteid = mydbinit.site3id;
                        }
                    }
                }
            }
            catch (Exception ee)
            {
                DXMessageBox.Show(ee.Message);
            }
        }


        /// <summary>
        /// Sets Mytotalfidelite, the loyalty points earned by the line, from its net TTC amount.
        /// </summary>
        private void VerifFidelite()
        {
            try
            {
                if (mydbinit.myconfigfidelite == null || mydbinit.myconfigfidelite.nbrpoints == 0 || !SelectedProduct.isfidelite)
                {
                    Mytotalfidelite = 0;
                    return;
                }
                // Points per unit spent. With decimal values, 1 point per 10 gives 0.1, so a net
                // TTC of 250 earns 25. A montant_achat of zero throws into the catch below, and
                // Mytotalfidelite keeps its previous value.
                decimal msts = mydbinit.myconfigfidelite.nbrpoints / mydbinit.myconfigfidelite.montant_achat;
                // When client tariffs are excluded, a product with a tariff row for this client
                // earns nothing. In that branch the client-discount rule below is never checked.
                if (!mydbinit.myconfigfidelite.inclue_tarifclient)
                {
                    if (mycontext.tarifclientdets.Where(x => x.clientid == CurrentCtickt.clientid && x.produitid == SelectedProduct.produitid).FirstOrDefault() != null)
                        Mytotalfidelite = 0;
                    else
                        Mytotalfidelite = Mynetttc * msts;
                }
                else if (!mydbinit.myconfigfidelite.inclue_remiseclient && Selectedclient.remise > 0)
                {
                    Mytotalfidelite = 0;
                }
                else
                    Mytotalfidelite = Mynetttc * msts;
            }
            catch (Exception ee)
            {
                DXMessageBox.Show(ee.Message);
            }
        }

        /// <summary>
        /// Clears the held flag of the current ticket (enattente, and etatblid back to 1 as a new
        /// ticket has it) in its own transaction; a failing save is rolled back silently and the
        /// in-memory flag stays false.
        /// </summary>
        public void TicketToEncoure()
        {
            try
            {
                if (this.CurrentCtickt.enattente)
                    using (var src = new departmentContext())
                    {
                        try
                        {
                            src.Database.BeginTransaction();
                            this.CurrentCtickt.enattente = false;
                            this.CurrentCtickt.etatblid = 1;
                            // Attach with Modified writes the whole in-memory ticket, not only the
                            // two flags set above.
                            src.ctickets.Attach(this.CurrentCtickt);
                            src.Entry(this.CurrentCtickt).State = EntityState.Modified;
                            src.SaveChanges();
                            src.Database.CommitTransaction();
                        }
                        catch (Exception)
                        {
                            src.Database.RollbackTransaction();
                        }
                    }
            }
            catch (Exception ex)
            {
                // Reached when creating the context or the rollback itself fails.
                Is_tk_en_attente = false;
                MessageBox.Show(ex.Message);
            }
        }

        private void ExecuteDetail()
        {
            try
            {
                // ISADD routes the save methods to the insert path. Clearing itemsremise keeps the
                // previous line's tax entries out of the copy loop in the save method.
                this.ISADD = true;
                Selecteddetcticket = new detcticket();
                itemsremise.Clear();
                // Only activity 1 passes the quantity to Remplirprix.
                if (Activiteid == 1) Remplirprix(Myqte);
                else Remplirprix(null);
                // Size/colour mode, or activity 3 with a declinaison product, uses the
                // variant-aware save.
                if (mydbinit.Istaillecouleur || (Activiteid == 3 && SelectedProduct.declinaison))
                    this.ExecuteSavedetctickettc(null);
                else
                    this.ExecuteSavedetcticket(null);
                // ISADD is reset here even when the save already switched it to false by merging.
                this.ISADD = false;


                myrefresh();

                griddet.SelectedIndex = 0;
                SelectedProduct2 = null;
            }
            catch (Exception ex)
            {
                DXMessageBox.Show(ex.Message);
            }
        }

        public void Deletedetcticket(object code)
        {
            try
            {
                // Deletion is allowed only on a ticket of the current cash journal with no
                // deposit, and not when net to pay is zero while the total is positive. Otherwise
                // it returns silently.
                if (!((CurrentCtickt.netapayer != 0 || CurrentCtickt.totalttc <= 0) && CurrentCtickt.acompte <= 0 && CurrentCtickt.journalcaisseid == mydbinit.CurrentJournalCaisse.journalcaisseid))
                    return;
                if (myCurrentItem == null)
                    return;
                // The rights check takes code as a string, so a null code ends in the catch below.
                if (!mydbinit.verifdroitcaisse(code.ToString()))
                    return;
                using (var src = new departmentContext())
                {

                    // The row is reloaded by id in a fresh context. If it no longer exists,
                    // nothing is deleted and the screen is still refreshed.
                    var deletedetcticket = src.detctickets.Where(x => x.detcticketid == myCurrentItem.detcticketid).FirstOrDefault();
                    if (deletedetcticket != null)
                    {
                        src.detctickets.Remove(deletedetcticket);
                        src.SaveChanges();
                    }
                }

                myrefresh();
                MyCurrentItem = null;
                // Clears the current selection so that no later action works on the deleted line.
                SelectedProduct = null;
                QuantiteArticle = 0;
                TicketToEncoure();
                remplir_grid();
                if (griddet != null && griddet.Items.Count > 0)
                    griddet.SelectedIndex = 0;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }
    }
}
