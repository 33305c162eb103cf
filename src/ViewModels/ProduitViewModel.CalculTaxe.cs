/*
 * Product view-model commands that open the similar-product and component windows, manage
 * quantity-based discount tiers, and keep the price fields consistent. calcul_taxe takes the field
 * the user changed (itemcode) as the source. From it, it rebuilds the purchase HT/TTC, the cost
 * price, the percentage and value margins, and both sale prices. Each result goes into the
 * matching My* property and, for most of them, into the Entity field as well. The tier commands
 * write through a short-lived departmentContext and then call remplirtarifproduit to reload the
 * list. ResetPrix zeroes the sale or purchase side and reruns calcul_taxe so the dependent fields
 * follow.
 */
using DevExpress.Mvvm.DataAnnotations;
using DevExpress.Mvvm.POCO;
using DevExpress.Mvvm.ViewModel;
using DevExpress.Xpf.Core;
using Galvalia.departmentContextDataModel;
using Galvalia.Model;
using Microsoft.EntityFrameworkCore;
using System;
using System.Linq;

namespace Galvalia.ViewModels
{
    public partial class ProduitViewModel : Common.SingleObjectViewModel<produit, long, IdepartmentContextUnitOfWork>
    {
        /// <summary>
        /// Opens the similar-products window for a saved product only. An unsaved product has no
        /// key yet, so the command returns without showing anything. The window receives this view
        /// model, the product key and the current codesimilaire. Any exception is reported in an
        /// error box rather than propagated.
        /// </summary>
        [Command]
        public void Showsimilaire(object obj)
        {
            try
            {
                long produitid = 0;
                if (IsNew())
                {
                    return;
                }
                produitid = Entity.produitid;

                mydbinit.Showwindow(new Views.showsimilaireView(this,produitid,Entity.codesimilaire));

            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show(ex.Message, "", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Error);
            }
        }


        /// <summary>
        /// Opens the component editor as a modal dialog for a saved product; unsaved products are
        /// skipped for the same reason as in Showsimilaire.
        /// </summary>
        [Command]
        public void Showcomposant(object obj)
        {
            try
            {
                long produitid = 0;
                if (IsNew())
                {
                    return;
                }
                produitid = Entity.produitid;
                Views.produitcomposantView rr = new Views.produitcomposantView(this,produitid);
                // The handler is attached before ShowDialog because ShowDialog blocks until the
                // window closes; attaching it afterwards would miss the Closed event.
                rr.Closed += Rr_Closed;
                rr.ShowDialog();
            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show(ex.Message, "", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// Runs when the component dialog closes. It signals the entity as saved, reloads it by
        /// key, and then refills the tax data from the reloaded taxefamilleid. The order matters:
        /// Remplirtaxe must see the freshly loaded Entity. Errors are swallowed silently.
        /// </summary>
        private void Rr_Closed(object sender, EventArgs e)
        {
            try
            {
                OnEntitySaved(Entity.produitid, Entity, false);
                LoadEntityByKey(Entity.produitid);

                Remplirtaxe(Entity.taxefamilleid);

            }
            catch (Exception ex)
            {

            }
        }
        /// <summary>
        /// Copies the chosen similar product's codesimilaire into Mycodesimilaire and its
        /// nomchimique into the current entity. A null selection changes nothing, and exceptions
        /// are ignored.
        /// </summary>
        public void Affectsimilaire(produit obj)
        {
            try
            {
                if (obj == null)
                {
                    return;
                }
                Mycodesimilaire = obj.codesimilaire;
                Entity.nomchimique = obj.nomchimique;

            }
            catch (Exception ex)
            {

            }
        }



        /// <summary>
        /// Adds a discount tier [Myqte1, Myqte2] with rate Myremisetarif. Both bounds must be
        /// positive, the rate must be non-negative, and the lower bound must not exceed the upper
        /// one. Equal bounds are accepted as a single-quantity tier. Example: 10..5 is rejected
        /// with the same message as a zero bound.
        /// </summary>
        [Command]
        public void Addrowtarif(object obj)
        {
            try
            {

                if (Myqte1 <= 0 || Myqte2 <= 0 || Myremisetarif < 0)
                {
                    DXMessageBox.Show("intervalle non valide");
                    return;
                }
                if (Myqte1 > Myqte2)
                {
                    DXMessageBox.Show("intervalle non valide");
                    return;
                }
                // Rejects the new tier when an existing tier of this product has either bound
                // inside the new range, or holds the whole new range.
                var tarif = mycontext.tarifproduitdets.AsNoTracking().Where(x => x.produitid == Entity.produitid 
                && (Myqte1 <= x.qte1 && x.qte1 <= Myqte2 || Myqte1 <= x.qte2
                && x.qte2 <= Myqte2 || x.qte1 <= Myqte1 && Myqte2 <= x.qte2) ).FirstOrDefault();
                // Worked cases against an existing tier 1..10: a new tier 5..20 matches because
                // the old qte2 = 10 lies in [5, 20]. A new tier 10..20 also matches, so tiers
                // cannot share an endpoint. A new tier 11..20 passes all three tests and is saved.
                // As a consequence, tiers added here never share a qte1 for the same product.
                if (tarif != null)
                {
                    DXMessageBox.Show("intervalle existe déja");
                    return;
                }
                // The new row is written through its own context, which is disposed after
                // SaveChanges, and the list is then reloaded from the database. A save failure
                // falls into the outer catch, so no message is shown and the list is not
                // refreshed.
                using (var cnt = new departmentContext())
                {
                    cnt.tarifproduitdets.Add(
                    new tarifproduitdet { produitid = Entity.produitid, qte1 = Myqte1, qte2 = Myqte2, remise = Myremisetarif });

                    cnt.SaveChanges();
                }
                remplirtarifproduit();

            }
            catch (Exception ex)
            {

            }
        }
        /// <summary>
        /// Saves the discount rate edited on the selected tier. Only remise is written back; qte1
        /// and qte2 on the item are not saved. The row is located by product and qte1, which
        /// Addrowtarif keeps distinct per product.
        /// </summary>
        [Command]
        public void Validerrowtarif(object obj)
        {
            try
            {
                if (MyCurrenttarifItem == null)
                {
                    return;
                }
                if (MyCurrenttarifItem.remise < 0)
                {
                    DXMessageBox.Show("Remise non valide");
                    return;
                }
                using (var cnt = new departmentContext())
                {
                    try
                    {
                        // The update runs inside an explicit transaction on a fresh context, so a
                        // failing statement can be rolled back before the context is disposed.
                        cnt.Database.BeginTransaction();
                        // ExecuteSqlRaw turns the {0}, {1}, {2} placeholders into database
                        // parameters and binds the three trailing arguments to them in that order.
                        cnt.Database.ExecuteSqlRaw(
                            "update tarifproduitdets set remise={0}" +
                            " where produitid={1}"
                            + " and qte1={2}",
                            MyCurrenttarifItem.remise, Entity.produitid, MyCurrenttarifItem.qte1);
                        cnt.Database.CommitTransaction();
                    }
                    catch (Exception ex)
                    {
                        // On failure the change is rolled back without any message, and the list
                        // below is still reloaded, so the grid shows the stored rate again.
                        cnt.Database.RollbackTransaction();
                    }
                }
                remplirtarifproduit();

            }
            catch (Exception ex)
            {

            }
        }
        public System.Collections.ObjectModel.ObservableCollection<tarifproduitdet> Listetarifproduits { set; get; }
        bool Loadedtarif { set; get; }
        /// <summary>
        /// Recomputes the price fields from the field named by itemcode. It reads rates from Entity
        /// (tvavente, fodecvente, dcvente, tvaachat, fodecachat, dcachat) and switches its formulas
        /// on mydbinit.modemarge (1 uses TTC margins, 2 uses purchase-HT margins, any other value
        /// uses HT minus cost) and on the prixrevientttc and prixventefixe flags. The returned
        /// value is always zero; callers get the results only through the My* properties and Entity
        /// fields.
        /// </summary>
        decimal calcul_taxe(string itemcode)
        {
            decimal result = 0;
            decimal myvalue = 0;
            decimal prixrevient = 0;
            // Nothing is computed until prices are loaded. While a calculation runs, IsLocked
            // makes any nested call return zero at once. IsLocked is cleared after the catch, so
            // an exception cannot leave it set.
            if (!Loadedprix || IsLocked)
            {
                return decimal.Zero;
            }
            IsLocked = true;
            try
            {
                if (itemcode == "ht_vente")
                {
                    //la source des calculs

                    myvalue = Myht_vente;
                    // Sale HT is the source here. TTC = HT × (1 + (fodec + dc)/100), then × (1 +
                    // tva/100) when tva is positive. Example: HT 100 with fodec 1, dc 0 and tva 19
                    // gives 100 × 1.01 = 101, then 101 × 1.19 = 120.19.
                    Entity.ht_vente = myvalue;
                    var ht_capital = myvalue;
                    myvalue = myvalue * (1 + (Entity.fodecvente + Entity.dcvente) / 100);

                    if (Entity.tvavente > 0)
                    {
                        myvalue *= (1 + Entity.tvavente / 100);

                    }
                    //ce doit etre le resultat des operatiose précédantes
                    Myttc_vente = myvalue;
                    Entity.ttc_vente = Myttc_vente;


                    // Cost price: for typeproduitid 3 it is the stored cout_revient. Otherwise it
                    // is the purchase TTC when prixrevientttc is set, or else purchase HT less the
                    // discount, grossed up by dc and fodec, plus frais. The same rule is repeated
                    // in each branch below.
                    if (mydbinit.prixrevientttc)
                    {
                        prixrevient = Entity.typeproduitid == 3 ? Entity.cout_revient : Myttc_achat;

                    }
                    else
                    {
                        // Example: ht_achat 80, remise 10 %, dc 0, fodec 1, frais 2 gives 80 × 0.9
                        // = 72, then 72 × 1.01 = 72.72, plus 2 = 74.72.
                        prixrevient = Entity.typeproduitid == 3 ? Entity.cout_revient : Myht_achat
                         * (1 - (Myremise_achat / 100)) * (1 + (Mydc_achat + Myfodec_achat) / 100) + Myfrais;
                    }
                       
                    Myprixrevient = prixrevient;
                    //marge en valeur
                    var vmarge = ht_capital - Myprixrevient;
                    // By default the value margin is sale HT minus cost; mode 1 uses sale TTC
                    // minus cost instead. Example in the default mode: 100 − 74.72 = 25.28, and
                    // the percentage is 25.28 / 74.72 × 100 ≈ 33.83. A zero cost gives a 0 %
                    // margin instead of a division by zero.
                    if (mydbinit.modemarge == 1)//ttc
                    {
                        vmarge = Myttc_vente - Myprixrevient;
                    }
                    if (mydbinit.modemarge == 2)//prix achat
                    {
                        // In mode 2 the percentage is measured against purchase HT: HT 100 and
                        // ht_achat 80 give 25 %. Myvmarge still receives the vmarge computed
                        // against the cost price above.
                        Mymarge = Myht_achat != 0 ? (ht_capital - Myht_achat) / Myht_achat * 100 : 0;
                    }
                    else
                    {
                        Mymarge = Myprixrevient != 0 ? vmarge / Myprixrevient * 100 : 0;
                    }
                    Entity.pmarge = Mymarge;
                    Myvmarge = vmarge;
                }
                else if (itemcode == "ht_vente2")
                {
                    //la source des calculs
                    myvalue = Myht_vente2;
                    // The second sale price follows the same pattern as the first. Here, though,
                    // dc and fodec are applied as two separate factors, and each only when
                    // positive. With dc 1 and fodec 1 the factor is 1.01 × 1.01 = 1.0201 rather
                    // than 1.02.
                    Entity.ht_vente2 = myvalue;

                    var ht_capital = myvalue;
                    if (Entity.dcvente > 0)
                        myvalue *= (1 + (Entity.dcvente / 100));

                    if (Entity.fodecvente > 0)
                    {
                        myvalue *= (1 + (Entity.fodecvente / 100));
                    }
                    if (Entity.tvavente > 0)
                    {
                        myvalue *= (1 + Entity.tvavente / 100);

                    }
                    
                    Myttc_vente2 = myvalue;
                    Entity.ttc_vente2 = Myttc_vente2;


                    if (mydbinit.prixrevientttc)
                    {
                        prixrevient = Entity.typeproduitid == 3 ? Entity.cout_revient : Myttc_achat;

                    }
                    else
                    {
                        prixrevient = Entity.typeproduitid == 3 ? Entity.cout_revient : Myht_achat
                        * (1 - (Myremise_achat / 100)) * (1 + (Mydc_achat + Myfodec_achat) / 100) + Myfrais;
                    }

                    Myprixrevient = prixrevient;
                    //marge en valeur
                    var vmarge = ht_capital - Myprixrevient;
                    if (mydbinit.modemarge == 1)//ttc
                    {
                        vmarge = Myttc_vente2 - Myprixrevient;
                    }
                    if (mydbinit.modemarge == 2)//prix achat
                    {
                        Mymarge2 = Myht_achat != 0 ? (ht_capital - Myht_achat) / Myht_achat * 100 : 0;
                    }
                    else
                    {
                        Mymarge2 = Myprixrevient != 0 ? vmarge / Myprixrevient * 100 : 0;
                    }
                    Entity.pmarge2 = Mymarge2;
                    Myvmarge2 = vmarge;

                    // Mymarque is the value margin as a share of the selling price. Example:
                    // vmarge 25.28 on HT 100 gives 25.28 %. A zero price gives 0. Among the
                    // sale-price branches, only this one updates it.
                    if(ht_capital != 0)
                    {
                        Mymarque = vmarge / ht_capital * 100;
                    }
                    else
                    {
                        Mymarque = 0;
                    }
                }

                else if (itemcode == "ttc_vente")
                {
                    //la source des calculs

                    myvalue = Myttc_vente;
                    // Sale TTC is the source. Tva, fodec and dc are each divided out separately,
                    // and only when positive. Example: 120.19 / 1.19 = 101, then 101 / 1.01 = 100,
                    // while dc 0 is skipped. With both fodec and dc positive the divisor is (1 +
                    // f/100)(1 + d/100), not the single combined factor used by the ht_vente
                    // branch.
                    Entity.ttc_vente = myvalue;

                    if (Entity.tvavente > 0)
                    {
                        myvalue /= (1 + Entity.tvavente / 100);
                    }
                    if (Entity.fodecvente > 0)
                    {
                        myvalue /= (1 + Entity.fodecvente / 100);
                    }

                    if (Entity.dcvente > 0)
                        myvalue /= (1 + (Entity.dcvente / 100));

                    //ce doit etre le resultat des operatiose précédantes
                    Myht_vente = myvalue;
                    Entity.ht_vente = Myht_vente;

                    if (mydbinit.prixrevientttc)
                    {
                        prixrevient = Entity.typeproduitid == 3 ? Entity.cout_revient : Myttc_achat;

                    }
                    else
                    {
                        prixrevient = Entity.typeproduitid == 3 ? Entity.cout_revient : Myht_achat
                         * (1 - (Myremise_achat / 100)) * (1 + (Mydc_achat + Myfodec_achat) / 100) + Myfrais;
                    }

                    Myprixrevient = prixrevient;
                    var vmarge = Myht_vente - Myprixrevient;
                    if (mydbinit.modemarge == 1)//ttc
                    {
                        vmarge = Myttc_vente - Myprixrevient;

                    }
                    // In mode 2 this branch replaces vmarge with sale HT minus purchase HT, so
                    // Myvmarge and Mymarge both follow the purchase price here.
                    if (mydbinit.modemarge == 2)//prix achat
                    {
                        vmarge = Myht_vente - Myht_achat;
                        Mymarge = Myht_achat != 0 ? vmarge / Myht_achat * 100 : 0;
                    }
                    else
                    {
                        Mymarge = Myprixrevient != 0 ? vmarge / Myprixrevient * 100 : 0;
                    }
                    Entity.pmarge = Mymarge;
                    Myvmarge = vmarge;
                }
                else if (itemcode == "ttc_vente2")
                {
                    //la source des calculs

                    myvalue = Myttc_vente2;
                    // The second TTC price is handled the same way as ttc_vente. It writes only
                    // the second-price fields, Mymarge2 and Myvmarge2.
                    Entity.ttc_vente2 = myvalue;

                    if (Entity.tvavente > 0)
                    {
                        myvalue /= (1 + Entity.tvavente / 100);
                    }
                    if (Entity.fodecvente > 0)
                    {
                        myvalue /= (1 + Entity.fodecvente / 100);
                    }

                    if (Entity.dcvente > 0)
                        myvalue /= (1 + (Entity.dcvente / 100));

                    //ce doit etre le resultat des operatiose précédantes
                    Myht_vente2 = myvalue;
                    Entity.ht_vente2 = Myht_vente2;

                    if (mydbinit.prixrevientttc)
                    {
                        prixrevient = Entity.typeproduitid == 3 ? Entity.cout_revient : Myttc_achat;

                    }
                    else
                    {
                        prixrevient = Entity.typeproduitid == 3 ? Entity.cout_revient : Myht_achat
                        * (1 - (Myremise_achat / 100)) * (1 + (Mydc_achat + Myfodec_achat) / 100) + Myfrais;
                    }

                    Myprixrevient = prixrevient;
                    var vmarge = Myht_vente2 - Myprixrevient;
                    if (mydbinit.modemarge == 1)//ttc
                    {
                        vmarge = Myttc_vente2 - Myprixrevient;

                    }
                    if (mydbinit.modemarge == 2)//prix achat
                    {
                        vmarge = Myht_vente2 - Myht_achat;
                        Mymarge2 = Myht_achat != 0 ? vmarge / Myht_achat * 100 : 0;
                    }
                    else
                    {
                        Mymarge2 = Myprixrevient != 0 ? vmarge / Myprixrevient * 100 : 0;
                    }
                    Entity.pmarge2 = Mymarge2;
                    Myvmarge2 = vmarge;
                }
                else if (itemcode == "ttc_achat")
                {
                    //la source des calculs
                    myvalue = Myttc_achat;
                    // Purchase TTC is the source. The steps run from the outside in: frais is
                    // subtracted, tva is removed, the combined fodec + dc factor is removed, and
                    // the discount is undone. Example: TTC 90, frais 2, tva 19, fodec 1, remise 10
                    // gives 88, then 73.95, then 73.22, then 81.35. A 100 % remise makes the last
                    // divisor zero; decimal division then throws, and the catch ends the
                    // calculation with the fields set so far.
                    Entity.ttc_achat = myvalue;
                    var frais = Myfrais;
                    myvalue -= frais;
                    if ( Entity.tvaachat > 0)
                    {
                        myvalue /= (1 + Entity.tvaachat / 100);
                    }
                    var vremise = Myremise_achat;
                    myvalue /= (1 + (Entity.fodecachat + Entity.dcachat) / 100);

                    if (vremise != 0)
                    {
                        myvalue /= (1 - (vremise / 100));
                    }
                    Myht_achat = myvalue;
                    Entity.ht_achat = Myht_achat;
                    if (mydbinit.prixrevientttc)
                    {
                        prixrevient = Entity.typeproduitid == 3 ? Entity.cout_revient : Myttc_achat ;

                    }
                    else
                    {
                        prixrevient = Entity.typeproduitid == 3 ? Entity.cout_revient : Myht_achat
                         * (1 - (Myremise_achat / 100)) * (1 + (Mydc_achat + Myfodec_achat) / 100) + Myfrais;
                    }

                    Myprixrevient = prixrevient;
                    // The new cost is stored on the entity so that it is persisted with the
                    // product.
                    Entity.prix_revient = prixrevient;
                    //maj les marges en valeur
                    if (mydbinit.modemarge == 2)//prix achat
                    {
                        Myvmarge = Myht_achat * (Mymarge / 100);
                        Myvmarge2 = Myht_achat * (Mymarge2 / 100);
                    }
                    else
                    {
                        Myvmarge = Myprixrevient * (Mymarge / 100);
                        Myvmarge2 = Myprixrevient * (Mymarge2 / 100);
                    }

                    // With fixed sale prices, the stored ht_vente and ht_vente2 are kept and only
                    // the margins are recomputed against the new cost.
                    if (mydbinit.prixventefixe)
                    {
                        //on utilise le prix de vente htva comme reference pour conserver le prix
                        var vmarge = Entity.ht_vente - prixrevient;
                        if(mydbinit.modemarge==1)
                        {
                            vmarge = Myttc_vente - Myprixrevient;

                        }
                        if (mydbinit.modemarge == 2)//prix achat
                        {
                            Mymarge = Myht_achat != 0 ? (Myht_vente- Myht_achat) / Myht_achat * 100 : 0;
                        }
                        else
                        {
                            Mymarge = Myprixrevient != 0 ? vmarge / Myprixrevient * 100 : 0;
                        }
                        Entity.pmarge = Mymarge;
                        Myvmarge = vmarge;

                        var vmarge2 = Entity.ht_vente2 - prixrevient;
                        if (mydbinit.modemarge == 1)
                        {
                            vmarge2 = Myttc_vente2 - Myprixrevient;

                        }
                        if (mydbinit.modemarge == 2)//prix achat
                        {
                            Mymarge2 = Myht_achat != 0 ? (Myht_vente2 - Myht_achat) / Myht_achat * 100 : 0;
                        }
                        else
                        {
                            Mymarge2 = Myprixrevient != 0 ? vmarge2 / Myprixrevient * 100 : 0;
                        }
                        Entity.pmarge2 = Mymarge2;
                        Myvmarge2 = vmarge2;
                    }
                    else if (mydbinit.prixrevientttc)
                    {
                        //alors le prix de vente est en ttc
                        myvalue = Myprixrevient + Myvmarge;
                        // With a TTC cost, the new sale TTC is cost plus the kept value margin,
                        // and the sale HT is derived by removing tva and then the combined fodec +
                        // dc factor. Only the first sale price is rebuilt on this path.
                        Myttc_vente = myvalue;
                        Entity.ttc_vente = Myttc_vente;

                        if (Entity.tvavente > 0)
                        {
                            myvalue /= (1 + Entity.tvavente / 100);

                        }
                        myvalue /= (1 + (Entity.fodecvente + Entity.dcvente) / 100);

                        Myht_vente = myvalue;
                        Entity.ht_vente = Myht_vente;
                    }

                    else
                    {
                        //alors le prix de reviens est en ht
                        Myht_vente = Myprixrevient + Myvmarge;
                        // With an HT cost, both sale HT prices become cost plus their kept value
                        // margins and are then grossed up to TTC. Example: 74.72 + 25.28 = 100 HT,
                        // which becomes 120.19 TTC with fodec 1 and tva 19.
                        myvalue = Myht_vente;
                        Entity.ht_vente = Myht_vente;
                        myvalue *= (1 + (Entity.fodecvente + Entity.dcvente) / 100);
                        if (Entity.tvavente > 0)
                        {
                            myvalue *= (1 + Entity.tvavente / 100);

                        }
                        Myttc_vente = myvalue;
                        Entity.ttc_vente = Myttc_vente;

                        Myht_vente2 = Myprixrevient + Myvmarge2;
                        myvalue = Myht_vente2;
                        Entity.ht_vente2 = Myht_vente2;
                        myvalue *= (1 + (Entity.fodecvente + Entity.dcvente) / 100);
                        if (Entity.tvavente > 0)
                        {
                            myvalue *= (1 + Entity.tvavente / 100);

                        }
                        Myttc_vente2 = myvalue;
                        Entity.ttc_vente2 = Myttc_vente2;
                    }
                }
                else
                {
                    //la source des calculs
                    myvalue = Myht_achat;
                    // Any other itemcode lands here, including remise_achat, vremise_achat, marge,
                    // marge2, vmarge and vmarge2, and takes purchase HT as the source.
                    Entity.ht_achat = myvalue;
                    if (itemcode == "remise_achat")
                    {
                        // The percentage and value discount are kept in step. At HT 80, 10 % gives
                        // 8, and editing the value to 8 gives back 10 %. A zero HT sets the rate
                        // to 0 rather than dividing.
                        Myvremiseachat = myvalue * (Myremise_achat / 100);
                    }
                    else if (itemcode == "vremise_achat")
                    {
                        //pour garder une marge
                        if (myvalue != 0)
                        {
                            Myremise_achat = Myvremiseachat / myvalue * 100;
                        }
                        else
                        {
                            Myremise_achat = 0;
                        }
                    }
                    Entity.remise_achat = Myremise_achat;
                    // myvalue becomes the net purchase price after the discount, for example 80 →
                    // 72. The TTC computed further down builds on this value.
                    myvalue *= (1 - (Myremise_achat / 100));

                    Entity.frais = Myfrais;

                    //ce doit etre le resultat des operatiose précédantes
                    prixrevient = myvalue * (1 + (Entity.fodecachat + Entity.dcachat) / 100) + Entity.frais;

                    Myprixrevient = prixrevient;
                    Entity.prix_revient = prixrevient;

                    // Takes the product's most recent confirmed production sheet, the one with the
                    // highest id. The new cout_revient is the sum of detail costs per unit, plus
                    // the sum of packaging costs per unit, plus frais. Units are qtereel when it
                    // is positive, otherwise qte. Example: costs 500 and 50 over 100 units with
                    // frais 2 give 5 + 0.5 + 2 = 7.5. If qtereel is not positive and qte is zero,
                    // the division throws and the catch stops the calculation.
                    var myfichesuiveuse = mydbinit.mycontext.fichesuiveuses.Where(x => x.produitid == Entity.produitid
                    && x.confirme).OrderByDescending(x => x.fichesuiveuseid).FirstOrDefault();
                    if (myfichesuiveuse != null)
                    {
                      
                        var mydet = fichesuiveusedet.GetfichesuivedetInfo3(mydbinit.mycontext.fichesuiveusedets.AsNoTracking().Where(x => x.fichesuiveuseid == myfichesuiveuse.fichesuiveuseid));
                        var emb= emballage.GetfichesuivedetInfo(mydbinit.mycontext.emballages.Where(x => x.fichesuiveuseid == myfichesuiveuse.fichesuiveuseid));
                        decimal mtttotal = 0, mtttotalemb=0;
                        if (mydet.Any())
                        {
                            if (myfichesuiveuse.qtereel > 0)
                            {
                                mtttotal = mydet.Sum(x => x.cout) / myfichesuiveuse.qtereel;
                            }
                            else
                            {
                                mtttotal = mydet.Sum(x => x.cout) / myfichesuiveuse.qte;
                            }
                        }
                        if(emb.Any())
                        {
                            if (myfichesuiveuse.qtereel > 0)
                            {
                                mtttotalemb = emb.Sum(x => x.cout) / myfichesuiveuse.qtereel;
                            }
                            else
                            {
                                mtttotalemb = emb.Sum(x => x.cout) / myfichesuiveuse.qte;
                            }
                        }
                        var ncout = mtttotal + mtttotalemb + Myfrais;

                        Entity.cout_revient = ncout;
                        // cout_revient is changed directly on the entity, so the change
                        // notification is raised for Entity itself to refresh its bindings.
                        this.RaisePropertyChanged(x => x.Entity);
                    }
                    // Only products flagged as purchased get a purchase TTC. Frais is added after
                    // the taxes. Example: 72 × 1.01 × 1.19 + 2 ≈ 88.54.
                    if (Entity.isachat)
                    {
                        //myttc_achat
                        myvalue *= (1 + (Entity.fodecachat + Entity.dcachat) / 100);
                        if (Entity.tvaachat > 0)
                        {
                            myvalue *= (1 + Entity.tvaachat / 100);

                        }
                        Myttc_achat = myvalue + Entity.frais;
                        Entity.ttc_achat =Myttc_achat;
                    }
                    // The cost is recomputed after the production sheet update, so a typeproduitid
                    // 3 product now uses the refreshed cout_revient.
                    if (mydbinit.prixrevientttc)
                    {
                        prixrevient = Entity.typeproduitid == 3 ? Entity.cout_revient : Myttc_achat ;

                    }
                    else
                    {
                        prixrevient = Entity.typeproduitid == 3 ? Entity.cout_revient : Myht_achat
                         * (1 - (Myremise_achat / 100)) * (1 + (Mydc_achat + Myfodec_achat) / 100) + Myfrais;
                    }

                    Myprixrevient = prixrevient;
                    Entity.prix_revient = prixrevient;

                    // Editing a value margin derives its percentage, and editing a percentage
                    // derives its value. Every other code rescales both value margins from the
                    // kept percentages. In mode 2, editing vmarge or vmarge2 sets the percentage
                    // from sale HT minus purchase HT rather than from the edited value.
                    if (itemcode == "vmarge")
                    {
                        if (mydbinit.modemarge == 2)//prix achat
                        {
                            Mymarge = Myht_achat != 0 ? (Myht_vente- Myht_achat) / Myht_achat * 100 : 0;
                        }
                        else
                        {
                            Mymarge = Myprixrevient != 0 ? Myvmarge / Myprixrevient * 100 : 0;
                        }
                    }
                    else if (itemcode == "vmarge2")
                    {
                        if (mydbinit.modemarge == 2)//prix achat
                        {
                            Mymarge2 = Myht_achat != 0 ? (Myht_vente2 - Myht_achat) / Myht_achat * 100 : 0;
                        }
                        else
                        {
                            Mymarge2 = Myprixrevient != 0 ? Myvmarge2 / Myprixrevient * 100 : 0;
                        }
                    }
                    else if (itemcode == "marge" )
                    {
                        if (mydbinit.modemarge == 2)//prix achat
                        {
                            Myvmarge = Myht_achat * Mymarge / 100;
                        }
                        else
                        {
                            Myvmarge = Myprixrevient * Mymarge / 100;
                        }
                    }
                    else if (itemcode == "marge2")
                    {
                        if (mydbinit.modemarge == 2)//prix achat
                        {
                            Myvmarge2 = Myht_achat * Mymarge2 / 100;
                        }
                        else
                        {
                            Myvmarge2 = Myprixrevient * Mymarge2 / 100;
                        }
                    }
                    else
                    {
                        
                        if (mydbinit.modemarge == 2)//prix achat
                        {
                            Myvmarge = Myht_achat * Mymarge / 100;
                            Myvmarge2 = Myht_achat * Mymarge2 / 100;
                        }
                        else
                        {
                            Myvmarge = Myprixrevient * Mymarge / 100;
                            Myvmarge2 = Myprixrevient * Mymarge2 / 100;
                        }
                    }
                    // The StartsWith tests exclude marge, marge2, vmarge and vmarge2. In those
                    // cases the margins the user just edited drive the sale prices even when
                    // prices are fixed.
                    if (mydbinit.prixventefixe && Entity.isvente
                        && !itemcode.StartsWith("marge")
                        && !itemcode.StartsWith("vmarge")
                        )
                    {
                        //le prix de vente va determiner la marge en valeur et la marge en pourcentage
                        prixrevient = Entity.typeproduitid == 3 ? Entity.cout_revient : Myht_achat
                         * (1 - (Myremise_achat / 100)) * (1 + (Entity.fodecachat + Entity.dcachat) / 100) + Myfrais;
                        Myprixrevient = prixrevient;
                        var vmarge = Entity.ht_vente - prixrevient;//ht


                        // Example: sale HT 100 against cost 74.72 gives a margin of 25.28, which
                        // is 33.83 % of cost and, as Mymarque, 25.28 % of the price. A zero cost
                        // or a zero price yields 0 instead.
                        if (prixrevient != 0)
                        {
                            Mymarge = vmarge / prixrevient * 100;
                        }
                        else
                        {
                            Mymarge = 0;
                        }
                        Entity.pmarge = Mymarge;

                        Myvmarge = vmarge;

                        if (Entity.ht_vente != 0)
                        {
                            Mymarque = vmarge / Entity.ht_vente * 100;
                        }
                        else
                        {
                            Mymarque = 0; 
                        }
                        vmarge = Entity.ht_vente2 - prixrevient;//ht2


                        if (prixrevient != 0)
                        {
                            Mymarge2 = vmarge / prixrevient * 100;
                        }
                        else
                        {
                            Mymarge2 = 0;
                        }
                        Entity.pmarge2 = Mymarge2;

                        Myvmarge2 = vmarge;

                        // Mymarque is assigned again from the second price. After this block it
                        // holds the second price's share, not the first one's.
                        if (Entity.ht_vente2 != 0)
                        {
                            Mymarque = vmarge / Entity.ht_vente2 * 100;
                        }
                        else
                        {
                            Mymarque = 0;
                        }
                    }
                    else
                    {
                        //on recalcul les prix de vente
                        Entity.pmarge = Mymarge;
                        Entity.pmarge2 = Mymarge2;

                        //les marges et le prix de reviens restent inchangé
                        //calcul des prix de vent
                        if (Entity.isvente)
                        {
                            // Sale prices are rebuilt only for products flagged for sale. Mode 1
                            // builds the TTC as cost plus value margin and strips the taxes back
                            // to HT. The other modes build the HT and gross it up to TTC.
                            if (mydbinit.modemarge == 1)
                            {
                                //ttc
                                Myttc_vente = Myprixrevient + Myvmarge;
                                Entity.ttc_vente = Myttc_vente;

                                myvalue = Myttc_vente;
                                if (Entity.tvavente > 0)
                                {
                                    myvalue /= (1 + Entity.tvavente / 100);

                                }
                                myvalue /= (1 + (Entity.fodecvente + Entity.dcvente) / 100);
                                //ce doit etre le resultat des operatiose précédantes
                                Myht_vente = myvalue;
                                Entity.ht_vente = Myht_vente;


                                Myttc_vente2 = Myprixrevient + Myvmarge2;
                                Entity.ttc_vente2 = Myttc_vente2;

                                myvalue = Myttc_vente2;
                                if (Entity.tvavente > 0)
                                {
                                    myvalue /= (1 + Entity.tvavente / 100);

                                }
                                myvalue /= (1 + (Entity.fodecvente + Entity.dcvente) / 100);
                                //ce doit etre le resultat des operatiose précédantes
                                Myht_vente2 = myvalue;
                                Entity.ht_vente2 = Myht_vente2;
                            }
                            else
                            {

                                // Mode 2 adds the value margin to purchase HT rather than to the
                                // cost price. Example: 80 + 20 = 100 HT.
                                if (mydbinit.modemarge == 2)
                                {
                                    Myht_vente = Myht_achat + Myvmarge;
                                }
                                else
                                {
                                    Myht_vente = Myprixrevient + Myvmarge;
                                }
                                myvalue = Myht_vente;
                                Entity.ht_vente = Myht_vente;
                                myvalue *= (1 + (Entity.fodecvente + Entity.dcvente) / 100);
                                if (Entity.tvavente > 0)
                                {
                                    myvalue *= (1 + Entity.tvavente / 100);
                                }
                                Myttc_vente = myvalue;
                                Entity.ttc_vente = Myttc_vente;

                                if (mydbinit.modemarge == 2)
                                {
                                    Myht_vente2 = Myht_achat + Myvmarge2;
                                }
                                else
                                {
                                    Myht_vente2 = Myprixrevient + Myvmarge2;
                                }
                                myvalue = Myht_vente2;
                                Entity.ht_vente2 = Myht_vente2;
                                myvalue *= (1 + (Entity.fodecvente + Entity.dcvente) / 100);
                                if (Entity.tvavente > 0)
                                {
                                    myvalue *= (1 + Entity.tvavente / 100);

                                }
                                Myttc_vente2 = myvalue;
                                Entity.ttc_vente2 = Myttc_vente2;
                            }
                        }




                    }

                }
            }
            catch (Exception ex)
            {

            }
            // Runs after the try and catch, so the lock is released even when a step throws.
            IsLocked = false;
            return result;
        }


        /// <summary>
        /// Clears the sale side of a product not flagged for sale by zeroing sale HT and rerunning
        /// the ht_vente branch. It clears the purchase side of a product not flagged for purchase
        /// by zeroing frais and purchase TTC and rerunning the ttc_achat branch. If prices are not
        /// loaded yet, calcul_taxe returns at once and the zeroed properties are not copied to
        /// Entity.
        /// </summary>
        [Command]
        public void ResetPrix()
        {
            try
            {
                if (Entity == null)
                {
                    return;
                }
                if (!Entity.isvente)
                {
                    Myht_vente = 0;
                    calcul_taxe( "ht_vente");
                }
                if (!Entity.isachat)
                {
                    Myfrais = 0;
                    Myttc_achat = 0;
                    calcul_taxe("ttc_achat");
                }
            }
            catch (Exception ex)
            {
            }
        }

    }
}
