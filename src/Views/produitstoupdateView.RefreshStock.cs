/*
 * Sends stock levels of the products picked in the grid to a web shop, and declares small types
 * used by this screen. When the selected type id is 0, Refreshstock keeps the selected rows that
 * have a positive webid and loads their stock variations in one query. It cuts each quantity by a
 * minimum, then sends the products one by one through ProduitService while a progress window
 * counts up. sendproductexception picks the Shopify or WooCommerce sender from modewebApi.
 */
using DevExpress.Mvvm;
using DevExpress.Xpf.Core;
using Galvalia.Model;
using Galvalia.Services;
using Microsoft.EntityFrameworkCore;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using System.Windows;
using UserControl = System.Windows.Controls.UserControl;


namespace Galvalia.Views
{
    /// <summary>
    /// Logique d'interaction pour produitstoupdateView.xaml
    /// </summary>
    public partial class produitstoupdateView : UserControl,INotifyPropertyChanged
    {

        /// <summary>
        /// An async void event handler: every failure inside the try ends in the catch below, which
        /// shows a message box. Nothing is sent unless SelectedType.typeid is 0.
        /// </summary>
        private async void Refreshstock(object sender, RoutedEventArgs e)
        {
            productupdateIndicator productupdateIndicator = null;
            // One payload object is shared by every product sent. Its produittoupdate is replaced
            // before each call.
            infoproduittoupdate infoproduittoupdate = new infoproduittoupdate();
            ProduitService service = new ProduitService();
            Stopwatch watch = new Stopwatch();

            try
            {
                // Read once, then copied onto each product as seuilstock.
                decimal seuilstockweb = mydbinit.seuilstockweb;

                MainResponseModel mainResponseModel = new MainResponseModel();



                if (this.SelectedType.typeid == 0)
                {

                    var items = this.gridControl.SelectedItems as ObservableCollection<object>;

                    var focused = items.Select(x => x as vproduitsweb).ToList();

                    // webid is nullable, and the > 0 test drops both null and zero, so reading
                    // webid.Value below never meets null. An empty result stops here with a
                    // message.
                    focused = focused.Where(x => x.webid > 0).ToList();
                    if (focused == null || focused.Any() == false)
                    {
                        DXMessageBox.Show("Veuillez selectionnez des produits web ");
                        return;
                    }


                    // Distinct ids keep the variation query and the progress window size from
                    // counting a product twice.
                    var distproddid = focused.Select(x => x.produitid).Distinct().ToList();



                    // Runs in the database without change tracking. The sent quantity keeps
                    // minstockweb back: with a minimum of 2, a stock of 12 becomes 10, and a stock
                    // of 1 becomes 0.
                    var allvariations = this.mycontext.vproduit2stockswebs.AsNoTracking().Where(x => distproddid.Any(vv => vv == x.produitid)).Select(x =>
                    new vproduit2stocksweb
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
                            productwebid = x.productwebid,
                            variationwebid = x.variationwebid,
                            categoriewebid = x.categoriewebid,
                            categorieweblibelle = x.categorieweblibelle,
                            souscategorieweb = x.souscategorieweb,
                            isstock = x.isstock,



                        });


                    // Loaded into memory once, so the loop below filters without going back to the
                    // database.
                    var costall = allvariations.ToList();

                    productupdateIndicator = new productupdateIndicator(distproddid.Count);
                    productupdateIndicator.Show();

                    totalproductadded = 0;
                    int nbrsync = 0;
                    foreach (var pp in focused)
                    {
                        nbrsync++;

                        // Takes only this product's variations from the cached list.
                        List<vproduit2stocksweb> lsvwberp = costall.ToList().Where(x => x.produitid == pp.produitid).ToList();
                        var produitprix = new vproduitstockprix
                        {
                            produitid = pp.produitid,
                            reference = pp.reference,
                            produitcode = pp.produitcode

                            ,
                            productwebid = pp.webid.Value,
                            lsvariations = lsvwberp
                        };
                        produitprix.seuilstock = seuilstockweb;

                        infoproduittoupdate.produittoupdate = produitprix;
                        // Each call is awaited before the next starts. The first error message
                        // aborts the remaining products, and those already sent stay updated.
                        var ti = await service.UpdateStockwebbyparentid(infoproduittoupdate);
                        if (ti.ErrorMessage != null) throw new Exception(ti.ErrorMessage);
                        // After every 50 calls the loop pauses one second, blocking the thread it
                        // runs on. The counter is then reset.
                        if (nbrsync % 50 == 0)
                        {
                            Thread.Sleep(1000);
                            nbrsync = 0;

                        }
                        // Progress is reported before the increment, so it shows the number of
                        // products done before this one: 0 after the first.
                        RaisePropertyChanged("totalproductadded");
                        productupdateIndicator.UpdateProgress(totalproductadded);
                        totalproductadded++;
                    }


                    productupdateIndicator.Close();

                    costall = null;

                }
            }
            catch (Exception ex)
            {
                // Clears the busy flag and notifies bindings, so the screen is released after a
                // failure.
                IsBusy = false;
                RaisePropertyChanged("IsBusy");
                try
                {
                    // Errors from closing the window are ignored, so the original message is still
                    // shown.
                    if (productupdateIndicator != null) productupdateIndicator.Close();
                }
                catch (Exception)
                {

                }
                DXMessageBox.Show(ex.Message);


            }
        }


        /// <summary>
        /// Modes 3 and 4 go to the Shopify sender, and every other mode goes to WooCommerce.
        /// Exceptions thrown synchronously by either call are caught and dropped.
        /// </summary>
        private async void sendproductexception()
        {
            try
            {
                if (mydbinit.modewebApi == 3 || mydbinit.modewebApi == 4) //shopify
                {
                    sendproductshopify();
                }
                else
                { sendproductwoocommerce(); }

            }
            catch (Exception ex)
            {

            }


        }


    }

    /// <summary>
    /// Payload passed to ProduitService. The object-typed members let it carry any product or
    /// category shape.
    /// </summary>
    public class infoproduittoupdate
    {
        public object produittoupdate { get; set; }
        public int type { get; set; }
        public object category { get; set; }
    }

    public class ElementErreurs
    {
        public string element { get; set; }
    }

    public class ElementToAdded : BindableBase
    {
        private int _value;
        private string _name;

        /// <summary>
        /// Sets the id and label through the properties, so change notification applies from the
        /// start.
        /// </summary>
        public ElementToAdded(int valss, string type)
        {
            typeid = valss;
            libelle = type.ToString();
        }

        public int typeid
        {
            get { return _value; }
            set { SetProperty(ref _value, value, "typeid"); }
        }

        public string libelle
        {
            get { return _name; }
            set { SetProperty(ref _name, value, "libelle"); }
        }
    }

    /// <summary>
    /// Element types of the screen (ElementToAdded.typeid): 0 is "Produits".
    /// </summary>
    public enum typeadd
    {
        /// <summary>
        /// The value that Refreshstock checks against SelectedType.typeid.
        /// </summary>
        Product = 0
    }

}
