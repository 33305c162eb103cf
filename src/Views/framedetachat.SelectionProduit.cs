/*
 * Turns a product chosen by code, id or object into a filled document line and finds discounts for
 * it. setproduct passes the choice to setproduitbycode, which sets Myproduitid from
 * LookUpproduits. getproduitbyid fills a Detailvente with prices, taxes, totals and stock for an
 * id, using Selectedmode to decide which taxes apply. VerifPromo works out a discount percentage
 * from the product's own promotion or from active promo codes in mycontext. The bindable
 * properties raise PropertyChanged only when the value really changes.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Linq.Expressions;
using System.Windows.Controls;
using Microsoft.EntityFrameworkCore;
using Galvalia.Model;
using Galvalia.ViewModels;

namespace Galvalia.Views
{
    public partial class framedetachat : UserControl, INotifyPropertyChanged
    {
        /// <summary>
        /// Returns a discount percentage, or 0 when the product is null, nothing matches or a query
        /// throws. The product's own promotion wins. After that, codes are checked in query order
        /// and the first hit stops the search. A public code matches any product; otherwise one of
        /// its mode-0 detail rows must match the group, then the family, then the sub-family.
        /// iscurentpromo is only ever set to true here, never reset.
        /// </summary>
        private decimal VerifPromo(produitsview SelectedProduct)
        {
            decimal remise = 0;
            try
            {


                if (SelectedProduct == null)
                    return remise;

                // A null start or end date leaves that side of the window open, so a promotion
                // with neither date runs until it is switched off.
                if (SelectedProduct.promoactif && SelectedProduct.promoactif && SelectedProduct.remiseduau > 0 && (SelectedProduct.datedebutremise == null || SelectedProduct.datedebutremise <= DateTime.Now) && (SelectedProduct.datefinremise == null || SelectedProduct.datefinremise >= DateTime.Now))
                {
                    remise = SelectedProduct.remiseduau;
                    iscurentpromo = true;

                    return remise;
                }

                // Only codes that are active, positive and inside their date window are loaded;
                // AsNoTracking keeps them out of the context's change tracker.
                var listcode = mycontext.codepromos.AsNoTracking()
                .Where(x => x.promoactif && x.remiseduau > 0 && (x.datedebut == null || x.datedebut <= DateTime.Now) && (x.datefin == null || x.datefin >= DateTime.Now))
              .ToList();

                foreach (var item in listcode)
                {

                    if (item.promopublic)
                    {
                        remise = item.remiseduau;
                        iscurentpromo = true;
                        break;
                    }

                    // listde is a deferred query, so each FirstOrDefault below sends its own
                    // database query filtered to this code and mode 0.
                    var listde = mycontext.detcodepromos.AsNoTracking().Where(x => x.codepromoid == item.codepromoid && x.modeid == 0);

                    // Detail rows with a null group are skipped, so a product with no group cannot
                    // match a row that has none.
                    var resg = listde.Where(x => x.groupeid != null && x.groupeid == SelectedProduct.groupeid).FirstOrDefault();

                    if (resg != null)
                    {
                        remise = item.remiseduau;
                        iscurentpromo = true;
                        break;
                    }

                    var resfa = listde.Where(x => x.familleid != null && x.familleid == SelectedProduct.familleid).FirstOrDefault();

                    if (resfa != null)
                    {
                        remise = item.remiseduau;
                        iscurentpromo = true;
                        break;
                    }


                    var ressf = listde.Where(x => x.sousfamilleid != null && x.sousfamilleid == SelectedProduct.sousfamilleid).FirstOrDefault();

                    if (ressf != null)
                    {
                        remise = item.remiseduau;
                        iscurentpromo = true;
                        break;
                    }
                }
            }
            catch
            {
                // Errors are swallowed; since remise is set only just before a break, the value
                // returned here is the one found so far, normally 0.
                return remise;
            }
            return remise;
        }


        public modepiece Selectedmode
        {
            get { return selectedmode; }
            set
            {
                if (selectedmode != value)
                {
                    selectedmode = value;
                    RaisePropertyChanged("Selectedmode");
                }

            }
        }

        public int Mymodeid
        {
            get { return mymodeid; }
            set
            {

                if (mymodeid != value)
                {
                    mymodeid = value;
                    RaisePropertyChanged("Mymodeid");
                }
            }
        }


        public long Myclientid
        {
            get { return myclientid; }
            set
            {

                if (myclientid != value)
                {
                    myclientid = value;
                    RaisePropertyChanged("Myclientid");
                }
            }
        }


        public long Myfournisseurid
        {
            get { return myfournisseurid; }
            set
            {

                if (myfournisseurid != value)
                {
                    myfournisseurid = value;
                    RaisePropertyChanged("Myfournisseurid");
                }
            }
        }

        public produitsview SelectedProduct
        {
            get { return _SelectedProduct; }
            set
            {
                if (_SelectedProduct != value)
                {
                    _SelectedProduct = value;
                    RaisePropertyChanged("SelectedProduct");
                }
            }
        }

        #region ProcCalculator

        /// <summary>
        /// Fills the given line for product id. The in modifier only stops the reference being
        /// reassigned; the line's fields are still written. An id with no match clears every field
        /// instead.
        /// </summary>
        public void getproduitbyid(long? id, in Detailvente vv)
        {


            try
            {

                if (vv == null)
                    return;

                var prod = LookUpproduits.Where(x => x.produitid == id).FirstOrDefault();

                decimal puht = 0, puttc = 0, remise = 0;

                if (prod != null)
                {

                    // With size and colour enabled, entry moves to the multi-edit dialog and the
                    // line is not filled here. The client's discount overwrites the product's
                    // promotion discount while the dialog is open, and is put back once it closes.
                    if (mydbinit.Istaillecouleur)
                    {
                        var remiseorigine = prod.remiseduau;
                        if (Selectedclient != null)
                            prod.remiseduau = Selectedclient.remise;

                        // With size and colour enabled, the multi-edit dialog handles the line and
                        // this method returns without filling vv.
                        editmultiple pdet = new editmultiple(Mydocumentdate, Mytypeid, prod.produitid, Mydocumentid, Mytypeid != 7 ? true : false, false, Mysiteid, null, 0, prod);
                        pdet.Closed += Me_Closed;

                        pdet.ShowDialog();
                        // ShowDialog blocks, so the product's discount is restored only after the
                        // dialog has closed.
                        prod.remiseduau = remiseorigine;

                        return;
                    }


                    SelectedProduct = prod;

                    // Type 7 takes the _vente prices and rates with no discount; any other type
                    // takes the _achat fields and the purchase discount.
                    if (Mytypeid == 7)
                    {
                        puht = prod.ht_vente;
                        puttc = prod.ttc_vente;
                        vv.dc = prod.dcvente;
                        vv.fodec = prod.fodecvente;
                        vv.tva = prod.tvavente;

                    }
                    else
                    {
                        puht = prod.ht_achat;
                        puttc = prod.ttc_achat;
                        remise = prod.remise_achat;
                        vv.dc = prod.dcachat;
                        vv.fodec = prod.fodecachat;
                        vv.tva = prod.tvaachat;
                    }



                    // The mode is loaded from Mymodeid only when none is selected yet, and it
                    // stays cached for later lines.
                    if (Selectedmode == null)
                    {
                        var m = mycontext.modepieces.AsNoTracking().Where(x => x.modepieceid == Mymodeid).FirstOrDefault();

                        if(m!=null)
                        {
                            Selectedmode = m;

                        }else
                        {
                            Selectedmode = null;
                        }





                    }

                    // istva feeds ntaxe and istaxe feeds tva, and the pair picks one of four tax
                    // cases. When both are false, the stored TTC price and all three rates are
                    // kept.
                    bool ntaxe = Selectedmode != null ? Selectedmode.istva : false;

                    bool tva = Selectedmode != null ? Selectedmode.istaxe : false;


                    // Both flags set: TTC equals HT and all three rates are zeroed, so the net
                    // total below also equals the net HT.
                    if (ntaxe && tva)
                    {
                        puttc = puht;
                        vv.tva = 0;
                        vv.dc = 0;
                        vv.fodec = 0;

                    }
                    else if (ntaxe)
                    {
                        // Only FODEC and DC are added, e.g. HT 100 with FODEC 1 and DC 0 gives TTC
                        // 101; TVA is zeroed.
                        if (Mytypeid != 7)
                            puttc = puht * (1 + (prod.fodecachat + prod.dcachat) / 100);
                        else
                            puttc = puht * (1 + (prod.fodecvente + prod.dcvente) / 100);
                        vv.tva = 0;
                    }
                    else if (tva)
                    {
                        // Only TVA is added, e.g. HT 100 at 19 gives 119; FODEC and DC are zeroed.
                        if (Mytypeid != 7)
                            puttc = puht * (1 + prod.tvaachat / 100);
                        else
                            puttc = puht * (1 + prod.tvavente / 100);


                        vv.fodec = 0;
                        vv.dc = 0;
                    }
                    


                    Myproduitid = prod.produitid;
                    vv.produitid = Myproduitid;
                    vv.libelle = prod.produitlibelle;
                    vv.code = prod.produitcode;
                    vv.reference = prod.reference;
                    vv.prixht = puht;
                    vv.remise = remise;
                    vv.remise2 = 0;
                    vv.prixttc = puttc;
                    vv.taxefamilleid = prod.taxefamilleid;
                    vv.qte = 1;
                    vv.totalht = puht;
                    // Quantity is 1, so the totals equal the unit values. For example, HT 100 with
                    // a 10 discount gives a net of 90.
                    vv.totalhtnet = puht * (1 - (remise / 100));
                    vv.totalttc = puttc;
                    // The net TTC is rebuilt from the rates now on vv, which the mode may have
                    // zeroed; e.g. 90 × 1.01 × 1.19 = 108.171. totalttc keeps the undiscounted
                    // puttc.
                    vv.totalttcnet = (puht * (1 - (remise / 100)) * (1 + (vv.dc+vv.fodec) / 100) * (1 + (vv.tva) / 100));

                    vv.prixttcnet = vv.totalttcnet;
                    vv.qtestock = getstockbyid(prod.produitid);

                    vv.qtestockmin = prod.qtestockmin;

                    // Products sold in M2 open a dimension dialog on the already filled line;
                    // Pdet_Closed runs when it closes.
                    if (prod.unitevente == "M2")
                    {
                        piecedetaille pdet = new piecedetaille(vv, true, this);
                        pdet.Closed += Pdet_Closed;

                        pdet.ShowDialog();

                    }


                }

                else
                {
                    // No match: the selection and every line field are reset, so no figures from
                    // the previous product remain.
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
            catch(Exception ex)
            {
                // Errors are shown to the user and not rethrown, so the line may be left partly
                // filled.
                DXMessageBox.Show(ex.Message);

            }
        }

        /// <summary>
        /// An empty code clears Myproduitid. Otherwise the first product whose code, reference or
        /// second barcode equals the text, ignoring case, is used, or whose id equals the text when
        /// it parses as a number. No match leaves Myproduitid unchanged, and errors are swallowed.
        /// </summary>
        public void setproduitbycode(string code)
        {
            try
            {

                if (string.IsNullOrEmpty(code))
                    Myproduitid = null;
                else
                {
                    // For example, "00123" parses to 123, so it can match product id 123 as well
                    // as the code "00123".
                    bool result = Int64.TryParse(code, out long result2);

                    var prod = LookUpproduits.Where(x => (x.produitcode.ToLower() == code.ToLower()) || x.reference != null && x.reference.ToLower() == code.ToLower() || (x.barcode2 != null &&  x.barcode2.ToLower() == code.ToLower())  || (result && x.produitid == result2)).FirstOrDefault();

                    if (prod != null)
                        Myproduitid = prod.produitid;
                   
                }



            }
            catch (Exception ex)
            { }
        }

        #endregion

        /// <summary>
        /// Accepts a long id or any object with a produitid member, resolved at run time through
        /// dynamic. Either way the value is passed as text, so an id can also match a product code.
        /// A null choice changes nothing.
        /// </summary>
        public void setproduct(dynamic prodselected)
        {

            try
            {
                focucednewrow();
                if (prodselected is long)
                {
                    setproduitbycode(prodselected.ToString());
                }
                else if (prodselected != null)
                {
                    setproduitbycode(prodselected.produitid.ToString());
                }

                // Myproduitid may still hold the earlier product when the new choice matched
                // nothing, so focus can move even then.
                if (Myproduitid != null)
                {
                    // Focus goes to the first SpinEdit found under dynamicInputPanel, if there is
                    // one.
                    var edtrefencecontrol = MahApps.Metro.Controls.TreeHelper.FindChild<DevExpress.Xpf.Editors.SpinEdit>(dynamicInputPanel, null);
                    edtrefencecontrol?.Focus();

                }

            }
            catch { }
        }
    }
}
