/*
 * Works out the discount and tax-inclusive price of the product being entered on a till ticket,
 * and reloads the ticket header and its line grid. VerifPromo and VerifSoldePromo choose a
 * percentage discount for SelectedProduct and store it in Myremise. remplir_taxe adds DC, FODEC
 * and TVA entries to itemsremise. Mycalcul_prix then reads quantity, unit price, Myremise and
 * itemsremise to fill the HT and TTC totals. All of these share SelectedProduct, the discount and
 * tax fields, IsLockedPrix and the mycontext database context.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using Galvalia.Common;
using Microsoft.EntityFrameworkCore;
using DevExpress.Mvvm;
using DevExpress.Xpf.Core;
namespace Galvalia.ViewModels
{
    public partial class caisseViewModel:ViewModelBase
    {
        /// <summary>
        /// Applies the first discount that qualifies and stops. A promotion on the product itself
        /// wins when it is flagged active, has a positive rate and today falls in its date range,
        /// where a null bound counts as open. After that, active promo codes are tried in query
        /// order. A public code applies to every product. Otherwise a code needs a detail row with
        /// modeid 0 that matches the product's group, family or sub-family, checked in that order.
        /// </summary>
        void VerifPromo()
        {
            try
            {
                if (SelectedProduct == null) { return; }
                
                if(SelectedProduct.promoactif&&
                    SelectedProduct.promoactif &&
                    SelectedProduct.remiseduau>0&&
                   ( SelectedProduct.datedebutremise == null || SelectedProduct.datedebutremise <= DateTime.Now)
                    && (SelectedProduct.datefinremise == null || SelectedProduct.datefinremise > DateTime.Now)
                    )
                {
                    Myremise = SelectedProduct.remiseduau;
                    Mycalcul_prix("remise");
                    return;
                }
                List<Model.codepromo> myc = mycontext.codepromos.AsNoTracking().Where(x => x.promoactif
                 &&
                 x.remiseduau>0
                 &&
                 (x.datedebut == null || x.datedebut <= DateTime.Now)
                 &&
                 (x.datefin == null || x.datefin > DateTime.Now))
                    .ToList();
                foreach (Model.codepromo pp in myc)
                {
                    if (pp.promopublic)
                    {
                        Myremise = pp.remiseduau;
                        Mycalcul_prix("remise");
                        break;
                    }

                    // The detail rows are only filtered here. Each following FirstOrDefault runs
                    // its own query.
                    var det = mycontext.detcodepromos.AsNoTracking().Where(x => x.codepromoid == pp.codepromoid && x.modeid == 0);

                    // A null groupeid on the product skips the group test. The family and
                    // sub-family tests have no such guard.
                    if (SelectedProduct.groupeid != null && det.Where(x => x.groupeid != null && x.groupeid == SelectedProduct.groupeid).FirstOrDefault() != null)
                    {
                        Myremise = pp.remiseduau;
                        Mycalcul_prix("remise");
                        break;
                    }
                    if (det.Where(x => x.familleid != null && x.familleid == SelectedProduct.familleid).FirstOrDefault() != null)
                    {
                        Myremise = pp.remiseduau;
                        Mycalcul_prix("remise");
                        break;
                    }
                    if (det.Where(x => x.sousfamilleid != null && x.sousfamilleid == SelectedProduct.sousfamilleid).FirstOrDefault() != null)
                    {
                        Myremise = pp.remiseduau;
                        Mycalcul_prix("remise");
                        break;
                    }

                }

            }
            catch (Exception ex)
            {
            }
        }
        /// <summary>
        /// Picks a sale discount from active sale codes, earliest start date first. Within each
        /// code, a detail row for this exact product wins and its remise is applied even when it is
        /// zero. Failing that, the code's own rate is used if it is positive. If neither applies,
        /// the next code is tried.
        /// </summary>
        void VerifSoldePromo()
        {
            try
            {
                if (SelectedProduct == null) { return; }
                List<Model.codesoldepromo> myc=null;
                // A named client (not a counter sale) may also use codes whose private start date
                // has already passed, so they see sales before the public start.
                if (Selectedclient != null && !Selectedclient.isventecomptoir)
                {
                      myc = mycontext.codesoldepromos.AsNoTracking().Where(x => x.isactif && (x.datedebut <= DateTime.Now||x.datedebutprive<= DateTime.Now) && x.datefin > DateTime.Now).OrderBy(x=>x.datedebut).ToList();

                }
                else
                {
                    myc = mycontext.codesoldepromos.AsNoTracking().Where(x => x.isactif && x.datedebut <= DateTime.Now && x.datefin > DateTime.Now).OrderBy(x => x.datedebut).ToList();

                }
            
                foreach (Model.codesoldepromo pp in myc)
                {
                    var det = mycontext.detcodesoldepromos.AsNoTracking().Where(x => x.codesoldepromoid == pp.codesoldepromoid && x.produitid == SelectedProduct.produitid).FirstOrDefault();
                    if(det !=null)
                     {
                        Myremise = det.remise;
                        Mycalcul_prix("remise");
                        break;
                    }
                    else
                    {
                        if(pp.remiseduau>0)
                        {
                            Myremise = pp.remiseduau;
                            Mycalcul_prix("remise");
                            break;
                        }
                    }
                }

            }
            catch (Exception ex)
            {
            }
        }
        /// <summary>
        /// Adds tax entries to itemsremise, compounding them on a running base. A new item (ISADD)
        /// takes its rates from the product; otherwise the rates stored on the selected ticket line
        /// are used. Entries are only appended, so any already in itemsremise stay. Example with
        /// base 100, DC 1 %, FODEC 1 %, TVA 19 %: DC is 1 and the base becomes 101. FODEC is 1.01
        /// and the base becomes 102.01. TVA is 19.3819 and the base ends at 121.3919.
        /// </summary>
        void remplir_taxe(decimal base_ht,bool isadding)
        {
            try
            {
                decimal taux = 0;
                decimal valeur = 0;
                decimal part = base_ht;
              
                int ii = 0;
                bool _switch = false;
                
                if (ii == 0)
                {
                    if (ISADD)
                    { 
                    if (SelectedProduct.dcvente >0)
                    {
                       taux = SelectedProduct.dcvente;
                            valeur = part * taux / 100;
                            // The priority (DC 0, FODEC 1, TVA 2) is what Mycalcul_prix groups and
                            // orders the compounding by.
                            itemsremise.Add(new Common.Detailitemsremise() { code = "dc", libelle = "DC", taux = taux, valeur = valeur ,priorite=0,isenabled=true});
                            part = part * (1 + taux / 100);
                    }
                    if (SelectedProduct.fodecvente >0)
                    {
                       taux = SelectedProduct.fodecvente;
                            valeur = part * taux / 100;
                            itemsremise.Add(new Common.Detailitemsremise() { code = "fodec", libelle = "FODEC", taux = taux, valeur = valeur, priorite = 1,isenabled=true });
                            part = part * (1 + taux / 100);
                    }
                    }
                    else
                    {
                        if (Selecteddetcticket.taxe1>0)
                        {
                            taux = Selecteddetcticket.taxe1;
                            valeur = part * taux / 100;
                            itemsremise.Add(new Common.Detailitemsremise() { code = "dc", libelle = "DC", taux = taux, valeur = valeur, priorite = 0, isenabled = true });
                            part = part * (1 + taux / 100);
                        }
                        if (Selecteddetcticket.taxe2 > 0)
                        {
                            taux = Selecteddetcticket.taxe2;
                            valeur = part * taux / 100;
                            itemsremise.Add(new Common.Detailitemsremise() { code = "fodec", libelle = "FODEC", taux = taux, valeur = valeur, priorite = 1, isenabled = true });
                            part = part * (1 + taux / 100);
                        }

                    }
                }
                if (_switch == false)
                {
                   
                  if (ISADD)
                    {
                    if (SelectedProduct.tvavente >0)
                    {
                       taux = SelectedProduct.tvavente;
                            valeur = part * taux / 100;
                            itemsremise.Add(new Common.Detailitemsremise() { code = "tva", libelle = "TVA", taux = taux, valeur = valeur, priorite = 2, isenabled = true });
                            part = part * (1 + taux / 100);
                    }
                    }
                    else if(Selecteddetcticket.tva >0)
                    {
                        taux = Selecteddetcticket.tva;
                        valeur = part * taux / 100;
                        itemsremise.Add(new Common.Detailitemsremise() { code = "tva", libelle = "TVA", taux = taux, valeur = valeur, priorite = 2, isenabled = true });
                        part = part * (1 + taux / 100);
                    }
                }
           }
            catch (Exception ex)
            {
            }
        }

        /// <summary>
        /// Computes the line totals from Myqte, Myht, Myremise and itemsremise. Rates that share a
        /// priority are added together, while each new priority compounds on the previous result.
        /// Example with quantity 2, unit HT 50, discount 10 %, DC 1 % and TVA 19 %: brut HT is 100,
        /// the discount is 10 and net HT is 90. DC gives 0.9 and a running base of 90.9. TVA gives
        /// 17.271, so net TTC is 108.171. The same rates applied to the undiscounted 100 give a
        /// total TTC of 120.19.
        /// </summary>
        void Mycalcul_prix(string itemcode)
        {
            decimal myttc = 0;
            decimal myttc1 = 0;
            decimal myttc2 = 0;
            decimal myht = 0;
            decimal myht1 = 0;
            decimal myht2 = 0;
            decimal myvremise = 0;
                try
                {
                    // IsLockedPrix is set here and not cleared, so MychangePrix ignores later
                    // calls until something resets it.
                    IsLockedPrix = true;
                decimal myqte =Myqte;
                    decimal myprix = Myht;
                    var mytotal = myqte * myprix;
                    Mybrutht = mytotal;
                    decimal remise = Myremise;
                    Myvremise = mytotal * remise / 100;
                    var brutremise = mytotal * (1 - remise / 100);
                    var brutremisettc = mytotal * (1 + 0 );
                    Mynetht = brutremise;
                    
                    myht = brutremise ;
                    myttc = brutremisettc;
                
                    // Priorities are visited in the order they first appear in itemsremise, so
                    // that list has to be filled in priority order for the compounding to come out
                    // right.
                    foreach (var ii in itemsremise.Select(p => p.priorite).Distinct())
                {
                    myttc1 =0;
                    foreach (var item in itemsremise.Where(item => item.priorite == ii))
                    {
                          // Each tax amount is recomputed on the base left after the lower
                          // priorities. This replaces the value remplir_taxe calculated.
                          item.valeur = myht* item.taux / 100;
                        
                         myttc1 += item.taux;
                       
                    }
                    myht = myht* (1 + myttc1 / 100);
                    myttc = myttc * (1 + myttc1 / 100);
                }
                Mynetttc = myht;
                   Mytotalttc = myttc;
                
                }
                catch (Exception ex)
                {
                    DXMessageBox.Show(ex.Message);
                }
        }
        /// <summary>
        /// Recalculates only when no calculation holds the lock. It then clears the lock that
        /// Mycalcul_prix set, so the next change can recalculate.
        /// </summary>
        void MychangePrix(string mm)
        {
            try
            {
                if (IsLockedPrix)
                    return;
                Mycalcul_prix(mm);
                IsLockedPrix = false;
                

            }
            catch (Exception ex)
            {

            }
        }
        /// <summary>
        /// Reloads the current ticket by id without tracking and republishes its client, total
        /// quantity and line count. It returns without changes when no ticket is open.
        /// </summary>
        public void myrefresh()
        {
            try
            {
                if (CurrentCtickt == null)
                    return;
                
                var mynum =CurrentCtickt.cticketid;
                var myrowticket = Model.cticket.GetblInfo(mycontext.ctickets.AsNoTracking().Where(x => x.cticketid == mynum)).FirstOrDefault(); ;
                CurrentCtickt = myrowticket ;
                 base.RaisePropertyChanged("CurrentCtickt");
                Selectedclient = CurrentCtickt.client;
                base.RaisePropertyChanged("Selectedclient");
                Mytotalqte = CurrentCtickt.totalqte;
                
                MyNbrligne = mycalcul.Count(LookUpdetctickets);
                base.RaisePropertyChanged("Mytotalqte");
                base.RaisePropertyChanged("MyNbrligne");
               
                if (SelectedProduct != null)
                {
                    // The perfume panel is shown only for product types 10 and 11, and it is
                    // hidden when no product is selected.
                    if (SelectedProduct.typeproduitid == 10 || SelectedProduct.typeproduitid == 11)
                    {
                        ShowParfum = true;
                        base.RaisePropertyChanged("ShowParfum");
                    }
                    else
                    {
                        ShowParfum = false;
                        base.RaisePropertyChanged("ShowParfum");
                    }
                }
                else
                {
                    ShowParfum = false;
                    base.RaisePropertyChanged("ShowParfum");
                }


            }
            catch (Exception ex)
            {
              
            }
           


        }
       

        /// <summary>
        /// Loads the current ticket's lines with product details, newest first by line id. It
        /// assigns the backing field and raises the change notification by hand. Errors are thrown
        /// on to the caller.
        /// </summary>
        void remplir_grid()
        {
            try
            {
                _LookUpdetctickets = Model.detcticket.GetProduitInfo(mycontext.detctickets.AsNoTracking().Where(x => x.cticketid == CurrentCtickt.cticketid)).OrderByDescending(x => x.detcticketid).ToList();
                RaisePropertyChanged("LookUpdetctickets");

            }
            catch(Exception ex)
            {
                throw;
            }
        }

    }
}
