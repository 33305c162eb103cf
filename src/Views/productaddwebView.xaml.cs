/*
 * A WPF window that finds one product from the text in the search box, shows the discount its
 * running sale promotion gives it, and sends the product to the online shop with a web label and a
 * discounted price through ProduitService. Typing and the display button run the same lookup,
 * which assigns SelectedProduct. That setter resets or recomputes Myremiseactuel through
 * getremiseactuel, and bindings follow through PropertyChanged because the window is its own
 * DataContext. The send button calls sendproductshopify, which rereads the product and promotion
 * in its own context, posts the payload, and clears the form on success. A separate stock path
 * sends per-variant stock quantities to the shop.
 */
namespace Galvalia.Views
{
    using DevExpress.Xpf.Core;
    using Galvalia.Model;
    using Galvalia.Services;
    using Galvalia.ViewModels;
    using System;

    using System.Collections.Generic;
    using System.Diagnostics;
    using System.Dynamic;
    using System.Linq;
    using System.Threading;
    using System.Threading.Tasks;
    using System.Windows;
    using Microsoft.EntityFrameworkCore;
   

    /// <summary>
    /// Logique d'interaction pour productaddwebView.xaml
    /// </summary>
    public partial class productaddwebView : Window, System.ComponentModel.INotifyPropertyChanged
    {
        /// <summary>
        /// Backing field for mycontext. One context is created lazily and then reused by every
        /// lookup and by getremiseactuel while the window is open.
        /// </summary>
        private Model.departmentContext _context;
        List<int> lssiteid;
        /// <summary>
        /// The getter builds a departmentContext on first read. Assigning a context replaces the
        /// shared one and notifies bindings.
        /// </summary>
        protected Model.departmentContext mycontext { get => _context ?? (_context = new Model.departmentContext()); set { _context = value; RaisePropertyChanged("mycontext"); } }
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Does nothing when no binding has subscribed yet, so setters can call it during
        /// construction.
        /// </summary>
        void RaisePropertyChanged(string propertyName)
        {

            if (PropertyChanged != null)
            {
                PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
            }
        }
        public int Mypromoid { get; set; }
        public int Mymodeprintid { get; set; }
        private nomenclatureessai Entity { get; set; }
        private fichesuiveuse Entityfichesuiveuse { get; set; }
        private List<fichesuiveusedet> Lsdet { get; set; }
        private List<Detailvente> Lsdatatransfert { get; set; }
        public productaddwebView()
        {
            try
            {
                InitializeComponent();
                // Pointing DataContext at the window makes XAML bindings to SelectedProduct and
                // Myremiseactuel resolve against these properties. Any exception from
                // InitializeComponent is caught here and not rethrown.
                DataContext = this;

            }
            catch (Exception)
            { }
        }
        /// <summary>
        /// Resets the shown discount to 0, then picks the active promotion that ends latest and has
        /// not yet expired. If that promotion has a row for prodid, the discount for its current
        /// tier is shown. Example: active promos ending on the 10th and the 20th, today the 5th:
        /// the one ending on the 20th is used, and if it has no row for the product the discount
        /// stays 0 even when the other promo has one.
        /// </summary>
        private void getremiseactuel(long prodid)
        {
            try

            {

                int Mycodepromoid;
                decimal outputremise;
                outputremise = default(decimal);
                Myremiseactuel = 0;

                // datefin is compared with today's midnight, so a promotion whose end date is
                // today still counts as running.
                var mycodepromo = mycontext.codesoldepromos.AsNoTracking().Where(x => x.isactif == true && x.datefin >= DateTime.Now.Date).OrderByDescending(x => x.datefin).FirstOrDefault();

                // The current time is read once and passed to remisepalier, which uses it to
                // choose the tier.
                var now = DateTime.Now;

                if (mycodepromo != null)
                {

                  

                    Mycodepromoid = mycodepromo.codesoldepromoid;

                    var mydetpromo = detcodesoldepromo.GetdetInfo(mycontext.detcodesoldepromos.AsNoTracking().Where(x => x.codesoldepromoid == Mycodepromoid && x.produitid == prodid)).FirstOrDefault();
                    if (mydetpromo != null)
                    {
                        outputremise = remisepalier(mycodepromo, mydetpromo, now);
                        Myremiseactuel = outputremise;

                    }

                }
            }
            catch (Exception)
            { }
        }
        /// <summary>
        /// The discount of the detail row for the tier of the promotion in force at d
        /// (codesoldepromo.Palieractif): remise5 to remise2, or the base remise for tier 1.
        /// </summary>
        private static decimal remisepalier(codesoldepromo promo, detcodesoldepromo det, DateTime d)
        {
            // Any tier value that is not 2 to 5, such as 0, falls through to the base remise.
            return promo.Palieractif(d) switch
            {
                5 => det.remise5,
                4 => det.remise4,
                3 => det.remise3,
                2 => det.remise2,
                _ => det.remise
            };
        }
        decimal _Myremiseactuel;
        /// <summary>
        /// A percentage: sendproductshopify divides the same kind of value by 100 when it applies
        /// the discount. The setter returns early on an equal value, so bindings are not notified
        /// again.
        /// </summary>
        public decimal Myremiseactuel
        {
            get
            {
                return _Myremiseactuel;
            }
            set
            {
                if (_Myremiseactuel == value) return;
                _Myremiseactuel = value;
                RaisePropertyChanged("Myremiseactuel");
            }

        }
        private async void btadd_Click(object sender, RoutedEventArgs e)
        {

         
       
        }

        private void btn_Cancel_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }
        private void view_PreviewKeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
           
        }



        produitsview _SelectedProduct;
        /// <summary>
        /// The setter returns early when the same reference is assigned again, so the discount is
        /// not recomputed in that case. Null clears the discount and the web label. Any other
        /// product reloads its discount from the database.
        /// </summary>
        public virtual produitsview SelectedProduct
        {
            get { return this._SelectedProduct; }
            set
            {
                if (this._SelectedProduct == value) return;
                this._SelectedProduct = value;
                RaisePropertyChanged("SelectedProduct");
                try
                {
                    if (value == null)
                    {
                       Myremiseactuel=0;
                        
                        // The label is cleared only when the selection becomes null, so a label
                        // typed for one product stays when another product is found directly.
                        txtlibelleweb.Text = "";
                    }

                    else
                    {
                        getremiseactuel(this.SelectedProduct.produitid);
                      
                    }



                }
                catch (Exception)
                {

                }
            }
        }

        /// <summary>
        /// Runs the lookup on every edit. It needs an exact, case-insensitive match on reference,
        /// barcode2 or produitcode, and the first matching row wins. Example: while "ab" is being
        /// typed toward "abc", a partial text with no match sets SelectedProduct to null, which
        /// also clears the web label.
        /// </summary>
        private void txtsearch_EditValueChanged(object sender, DevExpress.Xpf.Editors.EditValueChangedEventArgs e)
        {
            try
            {
                var rftxt = txtsearch.Text.ToLower();
                if (!string.IsNullOrEmpty(rftxt))
                {
                    // Both sides are lowered, so "ABC" in the box finds a product whose reference
                    // is stored as "abc".
                    var produit = mycontext.produitsviews.AsNoTracking().Where(x => x.reference.ToLower() == rftxt || x.barcode2.ToLower() == rftxt || x.produitcode.ToLower() == rftxt).FirstOrDefault();
                    if (produit != null)
                    {
                        SelectedProduct = produit;

                    }
                    else
                    {
                        SelectedProduct = null;
                    }

                }
                else
                {
                    SelectedProduct = null;
                }
            }
            catch (Exception)
            {

            }
        }

        /// <summary>
        /// Same lookup as the search handler, run on demand with the current text.
        /// </summary>
        private void bafficher_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                var rftxt = txtsearch.Text.ToLower();
                if (!string.IsNullOrEmpty(rftxt))
                {
                    var produit = mycontext.produitsviews.AsNoTracking().Where(x => x.reference.ToLower() == rftxt || x.barcode2.ToLower() == rftxt || x.produitcode.ToLower() == rftxt).FirstOrDefault();
                    if (produit != null)
                    {
                        SelectedProduct = produit;

                    }
                    else
                    {
                        SelectedProduct = null;
                    }

                }
                else
                {
                    SelectedProduct = null;
                }
            }
            catch (Exception)
            {

            }
        }




        /// <summary>
        /// Loads the stock rows of the product's variants and sends them under the parent's web id,
        /// together with the web stock threshold, through UpdateStockwebbyparentid. A progress
        /// window stays open during the request and is closed on success and in the catch.
        /// </summary>
        private async Task updatestockproductshopify(long produitid,produitsview pp)
        {
            productupdateIndicator myindicator = null;
            infoproduittoupdate infostate = new infoproduittoupdate();
            ProduitService myservice = new ProduitService();
            Stopwatch sw = new Stopwatch();
            try
            {
                var myresponse = new MainResponseModel();
                decimal seuilstock;

                seuilstock = mydbinit.seuilstockweb;
                // Each variant's stock is reduced by mydbinit.minstockweb and floored at zero.
                // Example: with minstockweb 2, a stock of 5 is sent as 3, and stocks of 2 or 1 are
                // sent as 0.
                var lsproduit2 = mycontext.vproduit2stockswebs.AsNoTracking().Where(x => x.produitid == produitid).Select(x => new vproduit2stocksweb()
                {
                    produitid = x.produitid,
                    produit2id = x.produit2id,
                    produitlibelle = x.produitlibelle,
                    taillelibelle = x.taillelibelle,
                    couleurlibelle = x.couleurlibelle,
                    produitcode = x.produitcode,
                    reference = x.reference,
                    categoryid = x.categoryid,
                    familleid = x.familleid,
                    sousfamilleid = x.sousfamilleid,
                    ttc_vente = x.ttc_vente,
                    fournisseurid = x.fournisseurid,
                    qtestock = x.qtestock > mydbinit.minstockweb ? x.qtestock - mydbinit.minstockweb : 0,
                    categorylibelle = x.categorylibelle,
                    famillelibelle = x.famillelibelle,

                    sousfamillelibelle = x.sousfamillelibelle,
                    fournisseur = x.fournisseur,

                    productwebid=x.productwebid,
                    variationwebid=x.variationwebid,
                    categoriewebid=x.categoriewebid,
                    categorieweblibelle=x.categorieweblibelle,
                    souscategorieweb=x.souscategorieweb,
                    isstock=x.isstock


                }).ToList();
                myindicator = new productupdateIndicator(100);
                myindicator.Title = "Mise à jour stock ";
                myindicator.Show();
                var myjk = 0;

                myjk = myjk + 1;

                var lsdetinv = lsproduit2.Where(x => x.produitid == produitid).ToList();

                // The parent's web id comes from pp.webid, while each variant carries its own
                // productwebid and variationwebid from the query above.
                var lstoupdate = new vproduitstockprix()
                {
                    produitid = pp.produitid,
                    reference = pp.reference,
                    produitcode = pp.produitcode,
                    productwebid=pp.webid,
                    lsvariations = lsdetinv,
                    seuilstock = seuilstock,

                };

                infostate.produittoupdate = lstoupdate;
                myresponse = await myservice.UpdateStockwebbyparentid(infostate);
                if (myjk % 50 == 0)
                {
                    Thread.Sleep(1000);
                    myjk = 0;
                }
                myindicator.UpdateProgress(50);

                myindicator.Close();

            }
            catch (Exception)
            {
                try
                {
                    if (myindicator != null)
                        myindicator.Close();
                }
                catch (Exception)
                { }
            }

        }


        /// <summary>
        /// Uses a fresh context in a using block, so nothing cached in the window's shared context
        /// affects the price or promotion that is sent. A produitid of zero or less returns before
        /// any window is shown.
        /// </summary>
        private async Task sendproductshopify(long produitid)
        {
            productupdateIndicator myindicator = null;
            infoproduittoupdate infostate = new infoproduittoupdate();
            ProduitService myservice = new ProduitService();
            Stopwatch sw = new Stopwatch();
            try
            {
                using (var mycontext = new departmentContext())
                {
                    var myresponse = new MainResponseModel();
                    if (produitid <= 0)
                        {
                            return;
                        }
                        myindicator = new productupdateIndicator(100);
                        myindicator.Show();

                        var distproddid = new List<long>() { produitid };


                    decimal outputremise;
                    outputremise = default(decimal);

                    // Same promotion query as getremiseactuel. When no promotion matches, lsdet
                    // stays null and Mycodepromoid stays 0, and the check below then never reads
                    // lsdet.
                    var mycodepromo = mycontext.codesoldepromos.AsNoTracking().Where(x => x.isactif == true && x.datefin >= DateTime.Now.Date).OrderByDescending(x => x.datefin).FirstOrDefault();

                    List<detcodesoldepromo> lsdet = null;
                    var now=DateTime.Now;
                    int Mycodepromoid =0;
                    if (mycodepromo != null)
                    {
                        Mycodepromoid = mycodepromo.codesoldepromoid;
                        // distproddid holds only produitid, so this fetches at most the promotion
                        // rows for this one product.
                        lsdet = detcodesoldepromo.GetdetInfo(mycontext.detcodesoldepromos.AsNoTracking().Where(x => x.codesoldepromoid == Mycodepromoid && distproddid.Any(vv => vv == x.produitid))).ToList();
                    }

                    // These product rows become the lsproduit2s variant list in the payload.
                    var lsdetinv = mycontext.produitctviews.AsNoTracking().Where(x => distproddid.Any(vv => vv == x.produitid)).ToList();
                    try
                    {

                        // The product is read again by id instead of using SelectedProduct, so the
                        // price sent is the one currently in the database. If no row is found,
                        // item is null, the price step throws, the inner catch closes the
                        // indicator, and no success message appears.
                        var item = mycontext.produitsviews.AsNoTracking().Where(x=>x.produitid==produitid).FirstOrDefault();
                            outputremise = default(decimal);
                            decimal remiseapply;
                            remiseapply = default(decimal);

                            if (Mycodepromoid > 0)
                            {
                                var detp = lsdet.Where(x => x.produitid == produitid).FirstOrDefault();

                                if (detp != null)
                                {
                                    // Same tier and discount as getremiseactuel, so the sent
                                    // discount matches the one displayed.
                                    outputremise = remisepalier(mycodepromo, detp, now);
                                }

                            }


                        int requestCounter = 0;

                        // Example: ttc_vente 80 with a 25 percent discount gives 80 × (1 − 0.25) =
                        // 60. With no promotion the discount is 0 and the price is sent unchanged.
                        remiseapply = item.ttc_vente * (1 - outputremise / 100);

                            // requestCounter is 50 when checked below, so 50 % 100 is not 0 and
                            // the second sleep never runs. The 2-second delay here is awaited, so
                            // the window stays responsive before the request.
                            requestCounter=requestCounter+50;
                            await Task.Delay(2000);

                        

                            var lsproduit2 = lsdetinv.Where(x => x.produitid == item.produitid).ToList();





                            // libelleweb is taken from the text box and not from the product
                            // record, so the user sets the shop label before sending.
                            var lstoupdate1 = new vproduitstockprix()
                            {
                                produitid = item.produitid,
                                produitcode = item.produitcode,
                                reference = item.reference,
                                produitlibelle = item.produitlibelle,
                                libelleweb=txtlibelleweb.Text,
                                categorylibelle=item.categorylibelle,
                                sousfamillelibelle=item.sousfamillelibelle,
                                prix_ttc = item.ttc_vente,
                                remise = outputremise,
                                prix_remise = remiseapply,
                                lsproduit2s = lsproduit2


                            };

                            infostate.produittoupdate = lstoupdate1;

                            myresponse = await myservice.UpdateProduitwebshopify(infostate);
                        if(requestCounter%100==0)
                        {
                            Thread.Sleep(2000);
                        }

                    }
                    catch (Exception)
                    {
                        myindicator.Close();
                    }




                    myindicator.Close();
                    // The form is cleared only when the service reports success and returns
                    // content. Otherwise the search text, label and selection stay, so the user
                    // can retry.
                    if (myresponse.IsSuccess && myresponse.Content != null)
                    {
                         DXMessageBox.Show("Produit Envoyé avec succés");
                        txtsearch.Text = "";
                        txtlibelleweb.Text = "";
                        // Going through the setter also resets Myremiseactuel to 0.
                        SelectedProduct = null;

                    }


                }

            }
            catch (Exception)
            {
                myindicator.Close();
            }


        }


        /// <summary>
        /// Does nothing without a selected product. Because the send is awaited, any exception that
        /// escapes it ends in this empty catch.
        /// </summary>
        private async void btupdateproduitimage_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (SelectedProduct != null)
                {
                    await sendproductshopify(SelectedProduct.produitid);
                }
            }
            catch (Exception)
            {

            }
        }

        /// <summary>
        /// Closes the window without sending, like btn_Cancel_Click.
        /// </summary>
        private void btclose_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
