/*
 * The partial framedetvente control turns a picked product into a filled sale line (Detailvente)
 * with prices, discount, taxes, cost price and stock. getproduitbyid finds the product in
 * LookUpproduits and may open a lot picker, a size/colour multi-entry dialog or a square-metre
 * dialog. It takes the discount from a promotion, a tariff mode or the client's last price, then
 * adjusts the taxes using the selected document mode. VerifPromo leaves iscurentpromo set for
 * getproduitbyid to read right after the call, and setproduitbycode turns a typed code into
 * Myproduitid.
 */
using DevExpress.Mvvm.Native;
using DevExpress.Utils;
using Galvalia.Model;
using Galvalia.ViewModels;
using Microsoft.EntityFrameworkCore;
using Microsoft.Win32;
using Syncfusion.UI.Xaml.Grid;
using System;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;

namespace Galvalia.Views
{
    /// <summary>
    /// Logique d'interaction pour framedetvente.xaml
    /// </summary>
    public partial class framedetvente : UserControl, INotifyPropertyChanged
    {
        /// <summary>
        /// Document mode whose istva and istaxe flags decide which taxes getproduitbyid keeps on
        /// the line; it raises PropertyChanged only when the value changes.
        /// </summary>
        public Model.modepiece Selectedmode
        {
            get { return selectedmode; }
            set
            {
                if (selectedmode == value)
                    return;
                selectedmode = value;
                RaisePropertyChanged("Selectedmode");
            }
        }

        /// <summary>
        /// Only read by getproduitbyid when Selectedmode is null, so changing it after a mode is
        /// loaded does not reload Selectedmode.
        /// </summary>
        public int Mymodeid
        {
            get { return mymodeid; }
            set
            {
                if (mymodeid == value)
                    return;
                mymodeid = value;
                RaisePropertyChanged("Mymodeid");
            }
        }

        /// <summary>
        /// Client key used by the per-client tariff lookup (tarifclientdets) and by the last-price
        /// query.
        /// </summary>
        public long Myclientid
        {
            get { return myclientid; }
            set
            {
                if (myclientid == value)
                    return;
                myclientid = value;
                RaisePropertyChanged("Myclientid");
            }
        }

        /// <summary>
        /// getproduitbyid sets this to the found product before the tariff branches, so their reads
        /// of ht_vente2, ttc_vente2, remise_vente2 and remise_max come from that same product.
        /// </summary>
        public produitsview SelectedProduct
        {
            get { return _SelectedProduct; }
            set
            {
                if (_SelectedProduct == value)
                    return;
                _SelectedProduct = value;
                RaisePropertyChanged("SelectedProduct");
            }
        }

        /// <summary>
        /// vv is passed with in, so the reference cannot be replaced, but all its members are
        /// written here; any exception is shown to the user and can leave vv partly filled.
        /// </summary>
        public void getproduitbyid(long? id,in Detailvente vv)
        {
            try
            {
                if (vv == null)
                    return;
                // When id is null, this matches only products whose produitid compares equal to
                // null, and no match goes to the clearing branch at the end.
                var f = LookUpproduits.Where(x => x.produitid == id).FirstOrDefault();
                decimal ht = 0;
                decimal debase = 0;
                decimal ttc = 0;
                int? tarifid;
                if (f != null)
                {
                    // The lot picker runs only when lots are mandatory for sales and the product
                    // is serial-tracked; the chosen lot is written to Row0, not to vv.
                    if (mydbinit.lotventeobligatoire)
                    {
                        if (f.isserial)
                        {
                            EditlotventeView dd = new EditlotventeView(Row0, Mytypeid, Mydocumentid, 0);
                            // The first MetroWindow becomes the owner and the dialog is kept
                            // topmost; with no such window the dialog opens without an owner.
                            var win = System.Windows.Application.Current.Windows.OfType<MahApps.Metro.Controls.MetroWindow>().FirstOrDefault();
                            if (win != null)
                            {
                                dd.Owner = win;
                                dd.Topmost = true;
                            }
                            var result = dd.ShowDialog();
                            if (result != null && result.Value == true)
                            {
                                if (dd.SelectedLot != null)
                                {
                                    Row0.lot = dd.SelectedLot.lot;
                                }
                            }
                        }
                    }
                    // In size/colour mode the multi-entry dialog fills the line, so this method
                    // returns before any price is set; the client discount is passed through
                    // remiseduau while the dialog is open, and is put back once it closes.
                    if (mydbinit.Istaillecouleur)
                    {
                        var remiseorigine = f.remiseduau;
                        f.remiseduau = Selectedclient.remise;
                        editmultiple td = new editmultiple(Mydocumentdate, Mytypeid, f.produitid, Mydocumentid,false,false,Mysiteid, null,0,f);
                        // The handler is attached before ShowDialog so it runs when the dialog
                        // closes; ShowDialog blocks, so remiseduau is restored only after that.
                        td.Closed += Me_Closed;
                        td.ShowDialog();
                        f.remiseduau = remiseorigine;
                        return;
                    }
                    SelectedProduct = f;
                    ht = f.ht_vente;
                    ttc = f.ttc_vente;
                    // Default discount is the client discount plus the product's sale discount,
                    // e.g. 5 + 10 = 15 percent.
                    debase = Selectedclient.remise + f.remise_vente;
                    if (mydbinit.ispromotion)
                    {
                        // When promotions are on and one matches, the promotion result replaces
                        // the default discount.
                        var promoremise = VerifPromo(f);
                        if (promoremise > 0)
                        {
                            // A matching promotion replaces the whole default, so the client
                            // discount is dropped: a 20 percent promotion gives 20, not 25.
                            debase = promoremise;
                            vv.ispromo = true;
                        }
                    }
                    // Tariff rules run only when no promotion is active or the promotion gave no
                    // discount. iscurentpromo is a field reset and set by each VerifPromo call.
                    if (!iscurentpromo || debase <= 0)
                    {
                        // Mode 3: a client tariff id above 1 switches to the second price set, and
                        // the family discount replaces the default; a larger remise_max wins, e.g.
                        // family 5 and remise_max 8 give 8.
                        if (mydbinit.modemultitarif == 3)
                        {
                            tarifid = Selectedclient.tarifid;
                            if (tarifid != null && tarifid > 1)
                            {
                                ht = SelectedProduct.ht_vente2;
                                ttc = SelectedProduct.ttc_vente2;
                            }
                            debase = getremisebyfamille(f);
                            if (SelectedProduct.remise_max > 0 && SelectedProduct.remise_max > debase)
                            {
                                debase = SelectedProduct.remise_max;
                            }
                        }
                        else if (mydbinit.modemultitarif == 2)
                        {
                            // Mode 2 keeps the base prices and takes only the discount from the
                            // product family.
                            debase = getremisebyfamille(f);
                        }
                        else if (mydbinit.modemultitarif == 1)
                        {
                            // Mode 1: a client with a tariff id uses that tariff's row for the
                            // product, and one without uses its own client price row; if no row
                            // exists, base prices and default discount stay.
                            tarifid = Selectedclient.tarifid;
                            if (tarifid != null)
                            {
                                var tt = mycontext.produittarifs.AsNoTracking().Where(x => x.tarifid == tarifid && x.produitid == id).FirstOrDefault();
                                if (tt != null)
                                {
                                    ht = tt.ht;
                                    debase = tt.remise;
                                    ttc = tt.ttc;
                                }
                            }
                            else
                            {
                                var tt = mycontext.tarifclientdets.AsNoTracking().Where(x => x.clientid == Myclientid && x.produitid == id).FirstOrDefault();
                                if (tt != null)
                                {
                                    ht = tt.ht;
                                    debase = tt.remise;
                                    ttc = tt.ttc;
                                }
                            }
                        }
                        else if (mydbinit.ismultitarif)
                        {
                            // Reached only when modemultitarif is not 1, 2 or 3; tariff ids above
                            // 1 use the second price set and add the client discount to
                            // remise_vente2.
                            tarifid = Selectedclient.tarifid;
                            if (tarifid != null && tarifid > 1)
                            {
                                ht = SelectedProduct.ht_vente2;
                                ttc = SelectedProduct.ttc_vente2;
                                debase = Selectedclient.remise + SelectedProduct.remise_vente2;
                            }
                        }
                        else if (mydbinit.remisebyinterval)
                        {
                            // The discount from Verifremisebyinterval replaces the default; prices
                            // stay the base ones.
                            debase = Verifremisebyinterval(f, 1);
                        }
                        else if (mydbinit.isdernierprixclt)
                        {
                            // Newest earlier line for this product and client with doc mode 2 or 4
                            // and a discount under 100 percent, ordered by datedocument.
                            var vc = mycontext.vdetventeachats.Where(x=>x.produitid==id && x.cltid==Myclientid && x.remise<100 && (x.modedocid==2 || x.modedocid==4)).OrderByDescending(x=>x.datedocument).FirstOrDefault();
                            if (vc !=null)
                            {
                                decimal prc = 0;
                                decimal remc = 0;
                                if (vc.qte >0)
                                {
                                    // Unit price is total HT over quantity, e.g. 250 / 10 = 25; a
                                    // zero or negative quantity leaves prc at 0 and the base price
                                    // is kept.
                                    prc = vc.totalht / vc.qte;
                                }
                                remc = vc.remise;
                                if (prc>0)
                                {
                                    ht = prc;
                                    debase = remc;
                                    // TTC is rebuilt from the last price, e.g. 25 with fodec 1, dc
                                    // 0 and tva 19 gives 25 × 1.01 × 1.19 = 30.0475.
                                    ttc = ht * (1 + (f.fodecvente + f.dcvente) / 100) * (1 + (f.tvavente / 100));
                                } 
                            }
                        }
                    }
                    vv.dc = f.dcvente;
                    vv.fodec = f.fodecvente;
                    vv.tva = f.tvavente;
                    // The mode is loaded from the database only while none is selected; a missing
                    // row leaves it null, and then every tax is kept.
                    if (Selectedmode == null)
                    {
                        var mm = mycontext.modepieces.AsNoTracking().Where(x => x.modepieceid == Mymodeid).FirstOrDefault();
                        if (mm != null)
                        {
                            Selectedmode = mm;
                        }
                        else
                        {
                            Selectedmode = null;
                        }
                    }
                    bool istva = Selectedmode != null && Selectedmode.istva == true ? true : false;
                    bool istaxe = Selectedmode != null && Selectedmode.istaxe == true ? true : false;
                    // Both flags set: TTC equals HT and every tax is zeroed. istva alone drops
                    // only VAT, keeping fodec and dc. istaxe alone drops fodec and dc, keeping
                    // VAT.
                    if (istva && istaxe)
                    {
                        ttc = ht;
                        vv.tva = 0;
                        vv.dc = 0;
                        vv.fodec = 0;
                    }
                    else
                    {
                        if (istva)
                        {
                            ttc = ht * (1 + (f.fodecvente + f.dcvente) / 100);
                            vv.tva = 0;
                        }
                        else if (istaxe)
                        {
                            ttc = ht * (1 + (f.tvavente / 100));
                            vv.fodec = 0;
                            vv.dc = 0;
                        }
                    }
                    Myproduitid = f.produitid;
                    // Both ternary branches give the same value, so this is a plain copy of
                    // Myproduitid.
                    vv.produitid = Myproduitid == null ? null : Myproduitid;
                    vv.libelle = f.produitlibelle;
                    vv.code = f.produitcode;
                    vv.reference = f.reference;
                    vv.prixht = ht;
                    // The second discount is always reset when a product is chosen.
                    vv.remise = debase;
                    vv.remise2 = 0;
                    vv.prixttc = ttc;
                    vv.taxefamilleid = f.taxefamilleid;
                    // Quantity starts at 1, so the line totals equal the unit prices.
                    vv.qte = 1;
                    vv.totalht = ht;
                    vv.totalhtnet = ht * (1 - debase / 100);
                    vv.totalttc = ttc;
                    // Net TTC applies the discount to HT and then the taxes left after the mode
                    // step, e.g. HT 100, 10 percent off, dc 0, fodec 1, tva 19 gives 90 × 1.01 ×
                    // 1.19 = 108.171.
                    vv.totalttcnet = ht * (1 - debase / 100) * (1 + (vv.dc + vv.fodec) / 100) * (1 + (vv.tva / 100));
                    vv.prixttcnet = vv.totalttcnet;
                    // Cost is cout_revient for product type 3, else the last purchase price if
                    // positive, else purchase HT less its discount, e.g. 50 with 10 percent gives
                    // 45.
                    decimal prixreviens = f.typeproduitid == 3 ? f.cout_revient : f.dernachat > 0 ? f.dernachat : (f.ht_achat * (1 - (f.remise_achat / 100)));
                    // The same cost grossed up by the line's dc, fodec and tva, after the mode
                    // step has zeroed any of them.
                    decimal prixreviens2 = f.typeproduitid == 3 ? f.cout_revient * (1 + (vv.dc + vv.fodec) / 100) * (1 + (vv.tva / 100)) : (f.dernachat > 0 ? f.dernachat : (f.ht_achat * (1 - (f.remise_achat / 100)))) * (1 + (vv.dc + vv.fodec) / 100) * (1 + (vv.tva / 100));
                    vv.htachat = prixreviens;
                    vv.ttcachat = prixreviens2;
                    vv.qtestock = getstockbyid(f.produitid, null);
                    vv.qtestockmin = f.qtestockmin;
                    // Products sold by square metre, an exact match on "M2", open piecedetaille on
                    // the already filled line; Pdet_Closed runs when it closes.
                    if (f.unitevente == "M2")
                    {
                        piecedetaille dd = new piecedetaille(vv, true, null, this);
                        dd.Closed += Pdet_Closed;
                        dd.ShowDialog();
                    }


                }
                else
                {
                    // No product found: identity, prices, taxes, totals and stock are zeroed or
                    // emptied, but qte and lot are left as they were.
                    SelectedProduct = null;
                    Myproduitid = null;
                    vv.produitid = null;
                    vv.libelle = "";
                    vv.code = "";
                    vv.reference = "";
                    vv.dc = 0;
                    vv.fodec = 0;
                    vv.tva = 0;
                    vv.prixht = 0;
                    vv.remise = 0;
                    vv.remise2 = 0;
                    vv.prixttc = 0;
                    vv.taxefamilleid = 0;
                    vv.totalht = 0;
                    vv.totalhtnet = 0;
                    vv.totalttc = 0;
                    vv.totalttcnet = 0;
                    vv.qtestock = 0;
                    vv.qtestockmin = 0;
                    vv.prixttcnet = 0;
                }
            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show(ex.Message);
            }
        }
        /// <summary>
        /// Returns the first matching active promotion rate and sets iscurentpromo; returns 0 and
        /// clears it when none matches. Promotion dates are compared with the local time.
        /// </summary>
        decimal VerifPromo(produitsview SelectedProduct)
        {
            decimal remise = 0;
            iscurentpromo = false;
            try
            {
                if (SelectedProduct == null)
                    return remise;
                // The product's own promotion wins first; it needs a positive rate and today
                // between its optional start and end dates, and a null date leaves that side open.
                if (SelectedProduct.promoactif== true && SelectedProduct.promoactif == true && SelectedProduct.remiseduau > 0
                    && (SelectedProduct.datedebutremise == null || SelectedProduct.datedebutremise <= DateTime.Now) &&
                    (SelectedProduct.datefinremise == null || SelectedProduct.datefinremise >= DateTime.Now))
                {
                    remise = SelectedProduct.remiseduau;
                    iscurentpromo = true;
                    return remise;
                }
                // All active promo codes with a positive rate and a current date window are loaded
                // at once, then checked one by one.
                var p = mycontext.codepromos.AsNoTracking().Where(x => x.promoactif == true && x.remiseduau > 0 && (x.datedebut == null || x.datedebut <= DateTime.Now) && (x.datefin == null || x.datefin >= DateTime.Now)).ToList();
                foreach (var pp in p)
                {
                    // A public code applies to every product, so the first public code reached
                    // stops the search.
                    if (pp.promopublic == true)
                    {
                        remise = pp.remiseduau;
                        iscurentpromo = true;
                        break;
                    }
                    if (SelectedProduct.groupeid != null)
                    {
                        // Group rules are checked only when the product has a group; only detail
                        // rows with modeid 0 count.
                        var cd = mycontext.detcodepromos.AsNoTracking().Where(x => x.codepromoid == pp.codepromoid && x.modeid == 0).Where(x => x.groupeid != null && x.groupeid == SelectedProduct.groupeid).FirstOrDefault();
                        if (cd != null)
                        {
                            remise = pp.remiseduau;
                            iscurentpromo = true;
                            break;
                        }
                    }
                    // Family, then sub-family rules follow; a product with a null family or
                    // sub-family cannot match, since rows with null keys are filtered out.
                    var cd1 = mycontext.detcodepromos.AsNoTracking().Where(x => x.codepromoid == pp.codepromoid && x.modeid == 0).Where(x => x.familleid != null && x.familleid == SelectedProduct.familleid).FirstOrDefault();
                    if (cd1 != null)
                    {
                        remise = pp.remiseduau;
                        iscurentpromo = true;
                        break;
                    }
                    var cd2 = mycontext.detcodepromos.AsNoTracking().Where(x => x.codepromoid == pp.codepromoid && x.modeid == 0).Where(x => x.sousfamilleid != null && x.sousfamilleid == SelectedProduct.sousfamilleid).FirstOrDefault();
                    if (cd2 != null)
                    {
                        remise = pp.remiseduau;
                        iscurentpromo = true;
                        break;
                    }
                }
            }
            catch (Exception ex)
            {
            }
            // A rate is set only just before a return or break, so an exception in a query returns
            // 0 with iscurentpromo still false.
            return remise;
        }

        /// <summary>
        /// Empty input clears Myproduitid; a code that matches nothing leaves the previous
        /// Myproduitid unchanged, and exceptions are swallowed.
        /// </summary>
        public void setproduitbycode(string code)
        {
            try
            {
                if (string.IsNullOrEmpty(code))
                {
                    Myproduitid = null;
                }
                else
                {
                    // A numeric input also matches a product id, e.g. "1024" finds produitid 1024
                    // as well as codes; text like "ABC" matches only code, reference or second
                    // barcode.
                    bool conversionResult = Int64.TryParse(code, out Int64 result);
                    // Matching ignores case, and the first product in LookUpproduits order that
                    // matches any of the four keys wins.
                    var f = LookUpproduits.Where(x => x.produitcode.ToLower() == code.ToLower() || (x.reference != null && x.reference.ToLower() == code.ToLower())
                        || (x.barcode2 !=null && x.barcode2.ToLower() == code.ToLower()) || (conversionResult && x.produitid == result) ).FirstOrDefault();
                    if (f != null)
                    {
                        Myproduitid = f.produitid;
                    }
                }
            }
            catch (Exception ex)
            {

            }
        }
    }
}
