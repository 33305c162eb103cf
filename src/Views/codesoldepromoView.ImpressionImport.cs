/*
 * Builds shelf and window labels and imports discount prices for the current sale or promotion
 * code (Entity), and exposes lazily loaded lookup lists for the screen. Print and the two print
 * buttons take rows from mygrid, or from Myprodselects when several rows are selected, and keep
 * only rows with stock before opening the label windows. The import button reads rows from an
 * import dialog and writes detail lines for Entity inside one database transaction, then reloads
 * the grid through remplir_grid2. The category-style lists read their tables from mycontext once,
 * without tracking, and cache the result in backing fields.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using DevExpress.Xpf.Core;
using DevExpress.Xpf.Grid;
using DevExpress.Xpf.Grid.LookUp;
using MahApps.Metro.Controls;
using Microsoft.EntityFrameworkCore;
using Pretty;
using Galvalia.Model;
using Galvalia.ViewModels;

namespace Galvalia.Views
{
    public partial class codesoldepromoView : UserControl, INotifyPropertyChanged
    {
        /// <summary>
        /// Works from the grid's visible rows: in size/colour mode it first opens a modal label
        /// window with one row per stocked variant, then calls the report in every case. Exceptions
        /// are caught and ignored, so the user sees nothing if a step fails.
        /// </summary>
        private void Print()
        {
            try
            {
                MyMasterObjectSource obj = new MyMasterObjectSource();
                // Only rows with qtestock above zero go on, so products with zero or negative
                // stock never reach the joins or labels below.
                ObservableCollection<vdetcodesoldepromo> myproduits =
                    new ObservableCollection<vdetcodesoldepromo>(((mygrid.VisibleItems as ObservableCollection<object>).Select(x => x as vdetcodesoldepromo)).ToList().Where(x => x.qtestock > 0));

                ObservableCollection<codesoldepromo> mycodes = new ObservableCollection<codesoldepromo>();
                mycodes.Add(Entity);

                ObservableCollection<produit> myprods = new ObservableCollection<produit>();


                // The variant label list is built only when the database setting Istaillecouleur
                // is on; otherwise the method goes straight to the report call.
                if (mydbinit.Istaillecouleur)
                {
                    List<produitctview> listevariantes = new List<produitctview>();

                    // Distinct product ids are used in a Contains filter, so the products query
                    // below loads only the products present in the grid.
                    var disttprod = myproduits.Select(x => x.produitid).ToList().Distinct();
                    var geprods = mycontext.produits.AsNoTracking().Where(x => disttprod.Contains(x.produitid)).ToList();

                    // When Selectedsites is null this list stays empty, the site filter below then
                    // matches no stock rows, and no variant labels are produced.
                    var distsiteid = new List<int>();
                    if (Selectedsites != null)
                    {
                        foreach (var item in Selectedsites)
                        {
                            distsiteid.Add((int)item);
                        }
                    }

                    // Filters stock2s rows to positive quantities at the chosen sites, then sums
                    // them per (produit2id, produitid) pair. For example, a variant with 3 at site
                    // 1 and 2 at site 2 gives qtestock 5, which is later copied into qtebarcode.
                    var stockvariantes = mycontext.stock2s.AsNoTracking().Where(x => x.qtestock > 0 && distsiteid.Contains(x.siteid)).GroupBy(v => new {v.produit2id, v.produitid}).Select(x => new stock
                    {
                        produit2id = x.Key.produit2id,
                        produitid = x.Key.produitid,
                        qtestock = x.Sum(j => j.qtestock)
                    }).ToList();

                    var disttprod2 = stockvariantes.Select(x => x.produit2id).ToList().Distinct();


                    // Loads the variant view rows (barcode, size, colour, labels) only for
                    // variants that have stock after the grouping above.
                    var gepprod2 = mycontext.produitctviews.AsNoTracking().Where(x => disttprod2.Contains(x.produit2id))
                        .ToList();


                    // Three inner joins: stock totals to variant rows on produit2id, then to
                    // products on produitid, then to grid rows on produitid. A variant missing
                    // from any side is dropped, and a product that appears twice in the grid
                    // yields each of its variants twice. Selling prices come from the grid row
                    // (ancienprix, remise, prixttc), not from the product. When barcode2 is empty,
                    // the produit2id text is used in its place.
                    var reslt = stockvariantes.Join(gepprod2, l1 => l1.produit2id, l3 => l3.produit2id, (l1, l3) =>
                        new
                        {
                            l1,
                            l3
                        }).Join(geprods, a => a.l1.produitid, prod => prod.produitid, (a, prod) => new {a, prod}).Join(myproduits,
                            gnt => gnt.a.l1.produitid, ss => ss.produitid, (gnt, ss) => new produitctview
                            {
                                produitid = gnt.a.l1.produitid,
                                produit2id = gnt.a.l3.produit2id,
                                barcode2 = string.IsNullOrEmpty(gnt.a.l3.barcode2)
                                    ? gnt.a.l3.produit2id.ToString()
                                    : gnt.a.l3.barcode2,
                                sousfamilleid = gnt.prod.sousfamilleid,
                                sousfamillelibelle = gnt.a.l3.sousfamillelibelle,
                                familleid = gnt.prod.familleid,
                                famillelibelle = gnt.a.l3.famillelibelle,
                                categoryid = gnt.prod.categoryid,
                                categorylibelle = gnt.a.l3.categorylibelle,
                                category2id = gnt.prod.category2id,
                                category2libelle = gnt.a.l3.category2libelle,
                                category4id = gnt.prod.category4id,
                                category4libelle = gnt.a.l3.category4libelle,
                                fournisseurid = gnt.a.l3.fournisseurid,
                                fournisseur = gnt.a.l3.fournisseur,
                                ht_vente = gnt.prod.ht_vente,
                                ttc_vente = ss.ancienprix,
                                remiseduau = ss.remise,
                                ttcapresremise = ss.prixttc,
                                ht_achat = gnt.prod.ht_achat,
                                ttc_achat = gnt.prod.ht_achat,
                                tvaachat = gnt.prod.tvaachat,
                                tvavente = gnt.prod.tvavente,
                                reference = gnt.prod.reference,
                                produitcode = gnt.prod.produitcode,
                                produitlibelle = gnt.prod.produitlibelle,
                                qtebarcode = gnt.a.l1.qtestock,
                                ordree = gnt.a.l3.ordree,
                                taillelibelle = gnt.a.l3.taillelibelle,
                                couleurlibelle = gnt.a.l3.couleurlibelle,
                                produitlibellecourt = gnt.prod.produitlibellecourt
                            }).ToList();

                    if (reslt.Any())
                    {
                        listevariantes.AddRange(reslt.ToList());
                    }

                    // ShowDialog blocks, so the report call below runs only after this label
                    // window is closed.
                    var myview = new barcodeprintctView(listevariantes, "Impression Etiquette Solde " + Entity.libelle, 88) { Title = "Impression Etiquette Solde " + Entity.libelle };
                    myview.ShowDialog();
                }

                // Runs in both branches, with a freshly created MyMasterObjectSource and the
                // "barcodesoldepromo" report key.
                mycalcul.ShowReport(obj, "barcodesoldepromo");
            }
            catch (Exception ex)
            {
            }
        }

        /// <summary>
        /// Uses Myprodselects only when more than one grid row is selected and that list is not
        /// empty; otherwise it uses every visible row. Rows are kept only if they have stock and at
        /// least one of the five discount fields is positive. For example, qtestock 4 with remise 0
        /// and remise3 10 is kept, while qtestock 0 is dropped.
        /// </summary>
        private void btprint2_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                List<vdetcodesoldepromo> myproduits = new List<vdetcodesoldepromo>();
                if (mygrid.SelectedItems != null && mygrid.SelectedItems.Count > 1 && Myprodselects != null && Myprodselects.Any())
                {
                    myproduits = Myprodselects.ToList();
                }
                else
                {
                    myproduits = ((mygrid.VisibleItems as ObservableCollection<object>).Select(x => x as vdetcodesoldepromo)).ToList();
                }


                ObservableCollection<vdetcodesoldepromo> myproduits2 =
                    new ObservableCollection<vdetcodesoldepromo>(myproduits.Where(x => x.qtestock > 0 && (x.remise > 0 || x.remise2 > 0 || x.remise3 > 0 || x.remise4 > 0 || x.remise5 > 0)));
                if (myproduits2 is not null && myproduits2.Any())
                {
                    // The integer argument 1 picks this barcodesoldeView constructor, whereas
                    // btprint3 passes "vitrine". The window opens modeless with Show, so the grid
                    // stays usable.
                    var myviex = new barcodesoldeView(Entity, myproduits2, 1) { Title = "Impresion Etiquette Solde" };
                    try
                    {
                        // The first open MetroWindow becomes the owner so the label window stays
                        // above it. If there is none, or the lookup throws, the window still opens
                        // without an owner.
                        var myV = System.Windows.Application.Current.Windows.OfType<MahApps.Metro.Controls.MetroWindow>().FirstOrDefault();
                        if (myV != null)
                        {
                            myviex.Owner = myV;
                        }
                    }
                    catch (Exception e2)
                    {
                    }
                    myviex.Show();
                }
            }
            catch (Exception exception)
            {
            }
        }

        /// <summary>
        /// Holds the promo code chosen in promoshowView; only Promoshow_Closed sets it.
        /// </summary>
        codepromo Mycodepromo { get; set; }

        /// <summary>
        /// Stores the dialog's SelectedProduct only when DialogResult is true; a false or null
        /// result keeps the previous value. If the sender is not a promoshowView, pp is null, and
        /// the exception this raises is swallowed.
        /// </summary>
        void Promoshow_Closed(object sender, EventArgs e)
        {
            try
            {
                promoshowView pp = sender as promoshowView;
                if (pp.DialogResult.GetValueOrDefault())
                {
                    Mycodepromo = pp.SelectedProduct;
                }
            }
            catch (Exception mye)
            {
            }
        }

        /// <summary>
        /// Uses the same row selection and discount filter as btprint2 but opens the "vitrine"
        /// label layout. Unlike btprint2, an exception here is shown to the user in a DXMessageBox.
        /// </summary>
        private void btprint3_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                List<vdetcodesoldepromo> myproduits = new List<vdetcodesoldepromo>();
                if (mygrid.SelectedItems != null && mygrid.SelectedItems.Count > 1 && Myprodselects != null && Myprodselects.Any())
                {
                    myproduits = Myprodselects.ToList();
                }
                else
                {
                    myproduits = ((mygrid.VisibleItems as ObservableCollection<object>).Select(x => x as vdetcodesoldepromo)).ToList();
                }

                ObservableCollection<vdetcodesoldepromo> myproduits2 =
                    new ObservableCollection<vdetcodesoldepromo>(myproduits.Where(x => x.qtestock > 0 && (x.remise > 0 || x.remise2 > 0 || x.remise3 > 0 || x.remise4 > 0 || x.remise5 > 0)));
                if (myproduits2 is not null && myproduits2.Any())
                {
                    var myviex = new barcodesoldeView(Entity, myproduits2, "vitrine") { Title = "Impresion Etiquette Vitrine" };
                    try
                    {
                        var myV = System.Windows.Application.Current.Windows.OfType<MahApps.Metro.Controls.MetroWindow>().FirstOrDefault();
                        if (myV != null)
                        {
                            myviex.Owner = myV;
                        }
                    }
                    catch (Exception e2)
                    {
                    }
                    myviex.Show();
                }
            }
            catch (Exception exception)
            {
                DXMessageBox.Show(exception.Message);
            }
        }

        #region report

        /// <summary>
        /// Does nothing for a new entity. Otherwise it opens import dialog 33, and on OK writes one
        /// detail line per imported row under Entity.codesoldepromoid, treating each row's qte as a
        /// discount percent.
        /// </summary>
        private void btimport_Click(object sender, RoutedEventArgs e)
        {
            ProgressDialog progressDialog = new ProgressDialog();
            try
            {
                if (IsNew)
                {
                    return;
                }

                import myimport = null;

                myimport = new import(33);

                bool? result = myimport.ShowDialog();
                if (result != null && result.Value)
                {
                    using (departmentContext mycontext2 = new departmentContext())
                    {
                        try
                        {
                            progressDialog = new ProgressDialog();

                            // The progress range is 1 to row count plus 10, and it starts at 10.
                            progressDialog.SetProgressProprity(1, myimport.Mydataimport.Count() + 10, false);
                            progressDialog.Show();
                            progressDialog.UpdateProgress(10);
                            // The raw SQL updates and SaveChanges share this transaction, so a
                            // failure on any row rolls back both the updates and the inserts.
                            mycontext2.Database.BeginTransaction();
                            foreach (var pp in myimport.Mydataimport)
                            {
                                decimal pourcent = pp.qte;

                                var reff = pp.reference;
                                // The discounted price is ttc * (1 - percent/100). For example,
                                // ttc 50 with qte 20 gives 40, which is then rounded by
                                // ArrondirMillimes when valeurarrondisolde is positive.
                                var prixttc = pp.ttc * (1 - pourcent / 100);
                                if (mydbinit.valeurarrondisolde > 0)
                                {
                                    prixttc = mydbinit.ArrondirMillimes(prixttc, mydbinit.valeurarrondisolde);
                                }

                                // Whether a line exists is checked against the in-memory
                                // LookUpdetcodesoldepromos, not the database. Existing lines get
                                // only remise and prixttc updated, and their ancienprix is left
                                // unchanged. The {0} to {3} placeholders are sent as SQL
                                // parameters by EF Core.
                                var vd = LookUpdetcodesoldepromos.Where(x => x.produitid == pp.produitid)
                                    .FirstOrDefault();
                                if (vd != null)
                                {
                                    mycontext2.Database.ExecuteSqlRaw("update detcodesoldepromos set remise={0},prixttc={1} where produitid={2} and codesoldepromoid = {3}",
                                        pourcent, prixttc, pp.produitid, Entity.codesoldepromoid);
                                }
                                else
                                {
                                    // New lines are queued in the context and inserted at
                                    // SaveChanges, with ancienprix set to the imported ttc. A
                                    // product repeated in the file and absent from the lookup is
                                    // added once per occurrence.
                                    mycontext2.detcodesoldepromos.Add(new detcodesoldepromo()
                                    {
                                        codesoldepromoid = Entity.codesoldepromoid,
                                        produitid = pp.produitid,
                                        ancienprix = pp.ttc,
                                        remise = pourcent,
                                        prixttc = prixttc
                                    });
                                }
                            }
                        
                            progressDialog.UpdateProgress(1);
                            mycontext2.SaveChanges();
                          

                            mycontext2.Database.CommitTransaction();
                        }
                        catch (Exception exc)
                        {
                            // The exception is not rethrown, so after the message the grid is
                            // still reloaded by remplir_grid2 below.
                            mycontext2.Database.RollbackTransaction();
                            progressDialog?.Close();
                            PrettyMessageBox.Show("Problème d'import ", exc.Message, exc);
                        }
                    }
                }

                // Also runs when the import dialog is cancelled, so the grid is refreshed either
                // way.
                remplir_grid2();
            }
            catch (Exception exce)
            {
                progressDialog?.Close();
                PrettyMessageBox.Show("Problème d'import ", exce.Message, exce);
            }
            finally
            {
                // The progress dialog is closed on every path, including the early return for a
                // new entity.
                progressDialog?.Close();
            }


        }

        /// <summary>
        /// Opens a modal configuration editor: a detailMasterViewModel for the
        /// "EditMastercodesoldepromoView" key, with this view as its ParentViewModel, hosted in a
        /// plain Window. Exceptions are ignored.
        /// </summary>
        private void btconfig_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                {

                    var ei = "EditMastercodesoldepromoView";
                    var vm = Galvalia.ViewModels.detailMasterViewModel.Create(null, "codesoldepromoView", ei);

                    vm.ParentViewModel = this;
                    var v = new EditMasterView(null) { DataContext = vm };
                    var win = new Window
                    {
                        Content = v
                    };
                    try
                    {
                        var myV = System.Windows.Application.Current.Windows.OfType<MahApps.Metro.Controls.MetroWindow>().FirstOrDefault();
                        if (myV != null)
                        {
                            win.Owner = myV;
                        }
                    }
                    catch (Exception e2)
                    {
                    }
                    win.ShowDialog();
                }

            }
            catch (Exception exception)
            {

            }
        }

        #endregion

        /// <summary>
        /// Passes SelectedProduct to Affectprodsoldepromodet only when one is chosen. Focus returns
        /// to the product lookup afterwards, even if that call throws.
        /// </summary>
        private void btadd_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (SelectedProduct != null)
                {
                    Affectprodsoldepromodet(SelectedProduct);
                }
            }
            catch (Exception exception)
            {
            }

            lookproduct.Focus();
        }

        /// <summary>
        /// The first read loads every sousfamille untracked and caches it. If loading throws, null
        /// is returned and the field stays null, so the next read tries again. The setter replaces
        /// the cache and raises a change notification so bindings reload.
        /// </summary>
        public ObservableCollection<sousfamille> sousfamilles
        {
            get
            {
                try
                {
                    if (this._sousfamilles == null)
                    {

                        this._sousfamilles = new ObservableCollection<sousfamille>(this.mycontext.sousfamilles.AsNoTracking());
                    }
                    return this._sousfamilles;
                }
                catch (Exception e)
                {
                }
                return null;
            }
            set
            {
                this._sousfamilles = value;
                this.RaisePropertyChanged("sousfamilles");
            }
        }

        /// <summary>
        /// Same lazy, untracked, cached loading as sousfamilles, over the familles table.
        /// </summary>
        public ObservableCollection<famille> familles
        {
            get
            {
                try
                {
                    if (this._familles == null)
                    {

                        this._familles = new ObservableCollection<famille>(this.mycontext.familles.AsNoTracking());
                    }
                    return this._familles;
                }
                catch (Exception e)
                {
                }
                return null;
            }
            set
            {
                this._familles = value;
                this.RaisePropertyChanged("familles");
            }
        }

        /// <summary>
        /// Named saisons but loaded from the categories4 table as category4 items, using the same
        /// lazy caching and null-on-failure behaviour.
        /// </summary>
        public ObservableCollection<category4> saisons
        {
            get
            {
                try
                {
                    if (this._saisons == null)
                    {

                        this._saisons = new ObservableCollection<category4>(this.mycontext.categories4.AsNoTracking());
                    }
                    return this._saisons;
                }
                catch (Exception e)
                {
                }
                return null;
            }
            set
            {
                this._saisons = value;
                this.RaisePropertyChanged("saisons");
            }
        }

        /// <summary>
        /// Named rayons but loaded from the categories table, cached after the first successful
        /// read.
        /// </summary>
        public ObservableCollection<category> rayons
        {
            get
            {
                try
                {
                    if (this._rayons == null)
                    {

                        this._rayons = new ObservableCollection<category>(this.mycontext.categories.AsNoTracking());
                    }
                    return this._rayons;
                }
                catch (Exception e)
                {
                }
                return null;
            }
            set
            {
                this._rayons = value;
                this.RaisePropertyChanged("rayons");
            }
        }

    }
}
