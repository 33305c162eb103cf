/*
 * Handles the buttons and grid events of a product screen: it sends selected products, or their
 * stock and prices, through ProduitService, checks sizes and colours against the service, and
 * opens an export window for four result grids. The send handlers share one pattern. They collect
 * the grid's selected rows, show a productupdateIndicator sized to the selection, then await one
 * service call per row while raising change notifications for totalproductadded and advancing the
 * indicator. A failing row stops the whole batch: the handler sets IsBusy, clears gridControl's
 * selection, calls Afficher(null) and shows the exception message. The validation handlers reject
 * negative stock in both stock grids.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using DevExpress.Xpf.Core;
using DevExpress.Xpf.Grid;
using Galvalia.ViewModels;
using Microsoft.EntityFrameworkCore;
using Newtonsoft.Json;
using Galvalia.Model;
using Galvalia.Services;

namespace Galvalia.Views
{
    public partial class produitstoupdateView : UserControl
    {
        #region Events
        /// <summary>
        /// Acts only when selectedType.typeid is 0; for any other type the handler returns without
        /// calling the service. Each selected vproduitsweb row goes to UpdateProdduits. When a
        /// successful response carries Content2, the returned product's webid is written back into
        /// both the selection and ListProduitsToUpdate.
        /// </summary>
        private async void btupdatelocal_Click(object sender, RoutedEventArgs e)
        {
            productupdateIndicator? myindicator = null;
            var info = new infoproduittoupdate();
            ProduitService? produitService = new ProduitService();
            var sw = new Stopwatch();

            try
            {
                MainResponseModel? MyRS = new();
                if (selectedType.typeid == 0)
                {
                    // If SelectedItems is not an ObservableCollection<object>, the as cast gives
                    // null and Select throws, which lands in the outer catch. A row that is not a
                    // vproduitsweb becomes a null entry in selectedproduits.
                    ObservableCollection<object>? MySelecteditem = gridControl.SelectedItems as ObservableCollection<object>;
                    var selectedproduits = MySelecteditem.Select(x => x as vproduitsweb).ToList();
                    if (selectedproduits == null)
                    {
                        return;
                    }

                    // The indicator's maximum and totalproduct both equal the number of selected
                    // rows, and totalproductadded restarts at 0 so progress bindings begin from
                    // empty.
                    myindicator = new productupdateIndicator(selectedproduits.Count);
                    myindicator.Show();
                    totalproduct = selectedproduits.Count();
                    totalproductadded = 0;
                    RaisePropertyChanged("totalproduct");
                    RaisePropertyChanged("totalproductadded");

                    foreach (vproduitsweb myelement in selectedproduits)
                    {
                        try
                        {
                            // Each pass of the loop below assigns the same value, so
                            // requestCounter ends as the zero-based position of myelement in the
                            // selection. For example, the third selected product gets 2.
                            int requestCounter = 0;

                            for (int i = 0; i < selectedproduits.Count; i++)
                            {
                                requestCounter = selectedproduits.IndexOf(myelement);
                            }

                            // Each product is sent at least 2 seconds after the previous one; the
                            // delay is awaited, so the screen stays responsive.
                            await System.Threading.Tasks.Task.Delay(2000);
                            info.produittoupdate = myelement;
                            MyRS = await produitService.UpdateProdduits(info);
                            if (MyRS.IsSuccess)
                            {
                                if (MyRS.Content2 != null)
                                {
                                    var tpe = MyRS.Content2.ToString();
                                    vproduitsweb? myproduct = JsonConvert.DeserializeObject<vproduitsweb>(tpe);
                                    // The returned product is matched by produitid. If no row
                                    // matches, FirstOrDefault gives null and the assignment
                                    // throws, which sends control to the per-row catch and ends
                                    // the batch.
                                    selectedproduits.Where(x => x.produitid == myproduct.produitid).FirstOrDefault().webid = myproduct.webid;
                                    ListProduitsToUpdate.Where(x => x.produitid == myproduct.produitid).FirstOrDefault().webid = myproduct.webid;
                                }
                            }

                            // Rows at positions 0, 100, 200 and so on get a second 2-second pause
                            // after their request. With the pause above, those rows wait 4 seconds
                            // in all.
                            if (requestCounter % 100 == 0)
                            {
                                await System.Threading.Tasks.Task.Delay(2000);
                            }

                            totalproductadded = totalproductadded = totalproductadded + 1;
                            RaisePropertyChanged("totalproductadded");
                            myindicator.UpdateProgress(totalproductadded);
                        }
                        catch (Exception ex)
                        {
                            // Rows sent before the failure stay sent. The message adds the failing
                            // produitid in parentheses so the user can tell which row stopped the
                            // batch.
                            IsBusy = true;
                            RaisePropertyChanged("IsBusy");
                            myindicator.Close();
                            gridControl.UnselectAll();
                            Afficher(null);
                            DXMessageBox.Show(ex.Message + " (" + myelement.produitid + ")");
                            return;
                        }
                    }
                    myindicator.Close();
                }
            }
            catch (Exception MyMsg)
            {
                // Reached for failures outside the per-row try, such as a null selection. No
                // message is shown here. The indicator may not exist yet, which is why it is
                // closed with ?.
                IsBusy = true;
                RaisePropertyChanged("IsBusy");
                myindicator?.Close();
            }
        }

        /// <summary>
        /// Acts only when SelectedType.typeid is 0. When mydbinit.isstockwebbyvariation is false,
        /// each selected gridControl row is sent as-is to UpdateStockProduitweb. When it is true,
        /// gridControlstk rows are grouped by produitid, each gets a promotional price in
        /// remiseduau, and each is sent to UpdateStockPrixVariations. In neither branch are the
        /// responses inspected.
        /// </summary>
        private async void btupdatestockprix_Click(object sender, RoutedEventArgs e)
        {
            productupdateIndicator? myindicator = null;
            var info = new infoproduittoupdate();
            ProduitService? produitService = new ProduitService();
            var sw = new Stopwatch();

            try
            {
                MainResponseModel? MyRS = new();
                if (SelectedType.typeid != 0)
                {
                    return;
                }

                if (mydbinit.isstockwebbyvariation == false)
                {
                    ObservableCollection<object>? MySelecteditem = gridControl.SelectedItems as ObservableCollection<object>;
                    // Rows are kept as plain objects, so the service receives whatever row type
                    // the grid holds.
                    List<object>? selectedproduits = MySelecteditem.Select(x => x).ToList();
                    if (selectedproduits == null)
                    {
                        return;
                    }

                    myindicator = new productupdateIndicator(selectedproduits.Count);
                    myindicator.Show();
                    totalproductadded = 0;

                    foreach (object? myelement in selectedproduits)
                    {
                        try
                        {
                            int requestCounter = 0;

                            // Same rule as the local update: requestCounter ends as the row's
                            // zero-based index, found through a dynamic IndexOf call.
                            for (int i = 0; i < selectedproduits.Count; i++)
                            {
                                dynamic? mymelement = myelement;
                                requestCounter = selectedproduits.IndexOf(mymelement);
                            }

                            info.produittoupdate = myelement;
                            MyRS = await produitService.UpdateStockProduitweb(info);

                            // Thread.Sleep blocks the thread that resumed after the await. In this
                            // event handler that is the UI thread, so the screen freezes for 2
                            // seconds at rows 0, 100, 200 and so on.
                            if (requestCounter % 100 == 0)
                            {
                                System.Threading.Thread.Sleep(2000);
                            }

                            totalproductadded = totalproductadded = totalproductadded + 1;
                            RaisePropertyChanged("totalproductadded");
                            myindicator.UpdateProgress(totalproductadded);
                        }
                        catch (Exception ex)
                        {
                            IsBusy = true;
                            RaisePropertyChanged("IsBusy");
                            myindicator.Close();
                            gridControl.UnselectAll();
                            Afficher(null);
                            DXMessageBox.Show(ex.Message);
                            return;
                        }
                    }
                    myindicator.Close();
                } 
                else
                {
                    ObservableCollection<object>? MySelecteditem = gridControlstk.SelectedItems as ObservableCollection<object>;
                    var selectedproduits = MySelecteditem.Select(x => x as vproduit2stocksweb).ToList();
                    if (selectedproduits == null)
                    {
                        return;
                    }

                    // Variation rows of one product share a produitid. Each id appears once here,
                    // in the order it is first seen, so the discount lookup runs once per product.
                    var distproddid = selectedproduits.Select(x => x.produitid).Distinct().ToList();
                    // The promotion used is the active codesoldepromo ending today or later with
                    // the latest end date. Its detail rows are loaded only for the selected
                    // produitid values.
                    decimal remiseactuel = 0;
                    //FindLastPromo
                    var decodepromo = mycontext.codesoldepromos.AsNoTracking().Where(x => x.isactif == true && x.datefin >= DateTime.Now.Date).OrderByDescending(x => x.datefin).FirstOrDefault();
                    List<detcodesoldepromo>? detsolde = null;
                    var lastdate = DateTime.Now;
                    // Mycodepromoid stays 0 when no promotion qualifies, which skips the discount
                    // lookup below and leaves every row undiscounted. timeselected defaults to
                    // phase 1.
                    int Mycodepromoid = 0;
                    int timeselected = 1;
                    if (decodepromo != null)
                    {
                        Mycodepromoid = decodepromo!.codesoldepromoid;
                        detsolde = detcodesoldepromo.GetdetInfo(mycontext.detcodesoldepromos.AsNoTracking().Where(x => x.codesoldepromoid == Mycodepromoid && distproddid.Any(vv => vv == x.produitid))).ToList();
                        // The latest promotion phase that is flagged active and has already
                        // started wins, phase 1 when none of the later phases qualifies.
                        timeselected = decodepromo!.Palieractif(lastdate);
                    }


                    myindicator = new productupdateIndicator(selectedproduits.Count);
                    myindicator.Show();
                    totalproductadded = 0;

                    int counter = 0;
                    foreach (var produid in distproddid)
                    {
                        // Reset for every product, so a discount found for one product never
                        // carries over to the next.
                        remiseactuel = 0;
                        decimal remiseduau = 0;
                        if (Mycodepromoid > 0)
                        {
                            // detsolde is only filled when a promotion was found, and that is
                            // exactly when Mycodepromoid is above 0. A product with no detail row
                            // keeps remiseactuel at 0.
                            var monpromoelement = detsolde.Where(x => x.produitid == produid).FirstOrDefault();
                            if (monpromoelement!=null)
                            {
                                // timeselected picks which of the five remise columns of the
                                // detail row applies, matching the phase chosen above.
                                switch (timeselected)
                                {
                                    // Any timeselected value outside 1 to 5 matches no case and
                                    // leaves remiseactuel at 0.
                                    case 1:
                                        remiseactuel = monpromoelement.remise!;
                                        break;
                                    case 2:
                                        remiseactuel = monpromoelement.remise2!;
                                        break;
                                    case 3:
                                        remiseactuel = monpromoelement.remise3!;
                                        break;
                                    case 4:
                                        remiseactuel = monpromoelement.remise4!;
                                        break;
                                    case 5:
                                        remiseactuel = monpromoelement.remise5!;
                                        break;
                                }

                            }
                        }

                        // counter counts distinct products, not variation rows, and it is advanced
                        // once per product before its rows are sent.
                        counter++;
                        foreach (var myelement in selectedproduits.Where(x => x.produitid == produid))
                        {
                            try
                            {
                                if (remiseactuel > 0)
                                {
                                    // The discount is a percentage off ttc_vente, rounded to 3
                                    // decimals with decimal's default to-even midpoint rounding.
                                    // For example, 29.99 at 15 gives 29.99 × 0.85 = 25.4915, which
                                    // rounds to 25.492.
                                    remiseduau = Decimal.Round((myelement.ttc_vente * (1 - (remiseactuel / 100))), 3);
                                }
                                else
                                {
                                    // A remiseduau of 0 is sent for rows whose product has no
                                    // positive discount in the selected phase.
                                    remiseduau = 0;
                                }
                                // The price is stored on the row object itself before it is
                                // wrapped in info, so the service call receives it.
                                myelement.remiseduau = remiseduau;

                                info.produittoupdate = myelement;

                                MyRS = await produitService.UpdateStockPrixVariations(info);

                                // At every 100th product, counter is reset to 0 after the first
                                // row sleeps. Because 0 % 100 is also 0, each further variation
                                // row of that same product sleeps 1 second too. The next product
                                // raises counter back to 1.
                                if (counter % 100 == 0)
                                {
                                    System.Threading.Thread.Sleep(1000);
                                    counter = 0;
                                }

                                totalproductadded =  totalproductadded + 1;
                                RaisePropertyChanged("totalproductadded");
                                myindicator.UpdateProgress(totalproductadded);
                            }
                            catch (Exception ex)
                            {
                                // A failing variation row ends the whole run. The message names
                                // its produitid, and rows already sent keep their update.
                                IsBusy = true;
                                RaisePropertyChanged("IsBusy");
                                myindicator.Close();
                                gridControl.UnselectAll();
                                Afficher(null);
                                DXMessageBox.Show(ex.Message + " (" + myelement.produitid + ")");
                                return;
                            }
                        }

                    }

                    myindicator.Close();
                }
            }
            catch (Exception MyMsg)
            {
                IsBusy = true;
                RaisePropertyChanged("IsBusy");
                myindicator?.Close();
            }
        }

        /// <summary>
        /// Gathers the distinct size labels (taillelibelleweb) of the selected products'
        /// produitctviews rows and every colour label in couleurs. Each list is sent to its
        /// verification call. Each call's returned strings replace the items shown in gridControl2
        /// (sizes) or gridControl3 (colours).
        /// </summary>
        private async void btVerif_Click(object sender, RoutedEventArgs e)
        {
            productupdateIndicator? myindicator = null;
            var info = new infoproduittoupdate();
            ProduitService? produitService = new ProduitService();
            var sw = new Stopwatch();

            try
            {
                ObservableCollection<object>? MySelecteditem = gridControl.SelectedItems as ObservableCollection<object>;
                // Rows are dynamic, so produitid and categoriewebid are resolved at run time. A
                // row without them throws, and the exception lands in the outer catch.
                List<dynamic> selectedproduits = MySelecteditem.Select(x => x).ToList();
                if (selectedproduits == null || selectedproduits.Count == 0)
                {
                    return;
                }

                myindicator = new productupdateIndicator(selectedproduits.Count);
                MainResponseModel? MyRS = new();
                var distinctproduitid = selectedproduits.Select(x => x.produitid).Distinct().ToList();
                var distictlibw = mycontext.produitctviews.Where(x => distinctproduitid.Contains(x.produitid)).ToList();
                var distincttaille = distictlibw.Select(x => x.taillelibelleweb).Distinct().ToList();
                // Colour labels are lower-cased, and both " & " and "&" become a space. For
                // example, "Noir & Blanc" and "Noir&Blanc" both give "noir blanc". Every colour in
                // the table is checked, not only those of the selection.
                var distinctcouleur = mycontext.couleurs.Select(x=>x.couleurlibelle.ToLower().Replace(" & ", " ").Replace("&", " ")).Distinct().ToList();
                var distinctcategoryweb = selectedproduits.Select(x => x.categoriewebid).Distinct().ToList();
                List<ElementErreurs> selectedproduitsverif = new List<ElementErreurs>();
                myindicator.DataContext = this;
                // IsBusy is cleared with a change notification before the indicator appears. The
                // indicator's DataContext is this view, so it can bind to these properties.
                IsBusy = false;
                RaisePropertyChanged("IsBusy");
                myindicator.Show();
                sw.Start();
                // Endtime is taken right after the stopwatch starts, so it holds a near-zero
                // elapsed time.
                Endtime = sw.Elapsed;
                MyRS = await produitService.verificationtaille(distincttaille);
                // The content is expected to be a JSON array of strings, and each string is
                // wrapped in an ElementErreurs row. When the content is empty, gridControl2 keeps
                // what it showed before.
                if (MyRS.IsSuccess && MyRS.Content != null)
                {
                    if (!string.IsNullOrEmpty(MyRS.Content.ToString()))
                    {
                        var result = (JsonConvert.DeserializeObject<List<string>>(MyRS.Content.ToString()));
                        selectedproduitsverif = new List<ElementErreurs>();
                        ElementErreurs element = new ElementErreurs();
                        foreach (var elem in result)
                        {
                            element = new ElementErreurs() { element = elem };
                            selectedproduitsverif.Add(element);
                        }
                        gridControl2.ItemsSource = selectedproduitsverif;
                    }
                }
                // Progress counts checked labels, not products. With 12 sizes and 40 colours, the
                // indicator moves to 12 after the first call and to 52 after the second.
                var elementverifier = distincttaille.Count;
                myindicator.UpdateProgress(elementverifier);


                MyRS = await produitService.verificationcouleur(distinctcouleur);
                if (MyRS.IsSuccess && MyRS.Content != null)
                {
                    if (!string.IsNullOrEmpty(MyRS.Content.ToString()))
                    {
                        var result = (JsonConvert.DeserializeObject<List<string>>(MyRS.Content.ToString()));
                        selectedproduitsverif = new List<ElementErreurs>();
                        ElementErreurs element = new ElementErreurs();
                        foreach (var elem in result)
                        {
                            element = new ElementErreurs() { element = elem };
                            selectedproduitsverif.Add(element);
                        }
                        gridControl3.ItemsSource = selectedproduitsverif;
                    }
                }
                elementverifier = elementverifier+ distinctcouleur.Count;
                myindicator.UpdateProgress(elementverifier);
                myindicator.Close();
            }

            catch (Exception MyMsg)
            {
                IsBusy = true;
                RaisePropertyChanged("IsBusy");
                myindicator?.Close();
            }
        }

        /// <summary>
        /// Builds one exportdata per visible column of TableView2, pairing its FieldName with its
        /// header text. The list and gridControl2 are handed to an exportinfo window opened with
        /// the key "tailles". A column with a null header makes ToString throw, and the message is
        /// then shown to the user.
        /// </summary>
        private void btexporttaille_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                exportinfo oConnection = new exportinfo("tailles");
                var monelement2 = gridControl2;
                var columns = TableView2.VisibleColumns;
                List<exportdata> exportedata = new List<exportdata>();
                foreach (var mycolumn in columns)
                {
                    exportedata.Add(new exportdata() { colonne = mycolumn.FieldName, libelle = mycolumn.Header.ToString() });
                }
                oConnection.gridControl2.ItemsSource = exportedata;
                var currtableview = TableView2.DataContext;
                oConnection.gridcontrolfinal = monelement2;
                oConnection.Show();
            }
            catch (Exception mymsg)
            {
                DXMessageBox.Show(mymsg.Message);
            }
        }


        /// <summary>
        /// Same steps as the size export, using TableView3, gridControl3 and the key "couleurs".
        /// </summary>
        private void btexportcouleur_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                exportinfo oConnection = new exportinfo("couleurs");
                var monelement2 = gridControl3;
                var columns = TableView3.VisibleColumns;
                List<exportdata> exportedata = new List<exportdata>();
                foreach (var mycolumn in columns)
                {
                    exportedata.Add(new exportdata() { colonne = mycolumn.FieldName, libelle = mycolumn.Header.ToString() });
                }
                oConnection.gridControl2.ItemsSource = exportedata;
                var currtableview = TableView3.DataContext;
                oConnection.gridcontrolfinal = monelement2;
                oConnection.Show();
            }
            catch (Exception mymsg)
            {
                DXMessageBox.Show(mymsg.Message);
            }
        }

        /// <summary>
        /// Same steps for categories: the columns come from TableView4, the grid is gridControl4
        /// and the key is "categorys".
        /// </summary>
        private void btexportcategory_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                exportinfo oConnection = new exportinfo("categorys");
                var monelement2 = gridControl4;
                var columns = TableView4.VisibleColumns;
                List<exportdata> exportedata = new List<exportdata>();
                foreach (var mycolumn in columns)
                {
                    exportedata.Add(new exportdata() { colonne = mycolumn.FieldName, libelle = mycolumn.Header.ToString() });
                }
                oConnection.gridControl2.ItemsSource = exportedata;
                var currtableview = TableView3.DataContext;
                oConnection.gridcontrolfinal = monelement2;
                oConnection.Show();
            }
            catch (Exception mymsg)
            {
                DXMessageBox.Show(mymsg.Message);
            }
        }


        /// <summary>
        /// Same steps for subcategories: the columns come from TableView5, the grid is gridControl5
        /// and the key is "subcategorys".
        /// </summary>
        private void btexportsubcategory_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                exportinfo oConnection = new exportinfo("subcategorys");
                var monelement2 = gridControl5;
                var columns = TableView5.VisibleColumns;
                List<exportdata> exportedata = new List<exportdata>();
                foreach (var mycolumn in columns)
                {
                    exportedata.Add(new exportdata() { colonne = mycolumn.FieldName, libelle = mycolumn.Header.ToString() });
                }
                oConnection.gridControl2.ItemsSource = exportedata;
                var currtableview = TableView5.DataContext;
                oConnection.gridcontrolfinal = monelement2;
                oConnection.Show();
            }
            catch (Exception mymsg)
            {
                DXMessageBox.Show(mymsg.Message);
            }
        }

        /// <summary>
        /// Checks only columns whose field name starts with "qtestockweb". A value that does not
        /// parse stays 0 and passes. A negative value is marked as a critical error with "Stock non
        /// valide", which keeps the cell invalid.
        /// </summary>
        private void TableView_ValidateCell(object sender, GridCellValidationEventArgs e)
        {
            try
            {
                if (e.Column.FieldName.StartsWith("qtestockweb") == false)
                {
                    return;
                }
                var myrow = (vproduitsweb)e.Row;
                decimal mydecimal;
                mydecimal = 0;
                // A null cell value makes ToString throw. The empty catch then swallows it, so the
                // edit is not rejected.
                decimal.TryParse(e.Value.ToString(), out mydecimal);
                if (mydecimal < 0)
                {
                    e.IsValid = false;
                    e.ErrorType = DevExpress.XtraEditors.DXErrorProvider.ErrorType.Critical;
                    e.ErrorContent = "Stock non valide";
                    return;
                }
                else
                {
                    var monproduit = ListProduitsToUpdate.Where(x => x.produitid == myrow.produitid).FirstOrDefault();
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// For the qtestockweb column, PostEditor pushes the editor's value to the row while the
        /// value is changing, instead of waiting for the cell to be left.
        /// </summary>
        private void CellValueChanging(object sender, DevExpress.Xpf.Grid.CellValueChangedEventArgs e)
        {
            try
            {
                if (e.Column.FieldName == "qtestockweb")
                {
                    (e.Source as DataViewBase)?.PostEditor();
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Same non-negative rule for columns starting with "qtestock" in the variation grid.
        /// </summary>
        private void TableView_ValidateCell2(object sender, GridCellValidationEventArgs e)
        {
            try
            {
                if (e.Column.FieldName.StartsWith("qtestock") == false)
                {
                    return;
                }
                var myrow = (vproduit2stocksweb)e.Row;
                decimal mydecimal;
                mydecimal = 0;
                decimal.TryParse(e.Value.ToString(), out mydecimal);
                if (mydecimal < 0)
                {
                    e.IsValid = false;
                    e.ErrorType = DevExpress.XtraEditors.DXErrorProvider.ErrorType.Critical;
                    e.ErrorContent = "Stock non valide";
                    return;
                }
                else
                {
                    // Otherwise the row's qtestock is copied into the ListproduitctviewsToUpdate
                    // entry with the same produit2id. If no entry matches, the null access throws,
                    // and the empty catch swallows it.
                    var monelemtup = ListproduitctviewsToUpdate.Where(x => x.produit2id == myrow.produit2id).FirstOrDefault();
                    monelemtup.qtestock = myrow.qtestock;
                }
            }
            catch (Exception)
            {
            }
        }
        #endregion
    }
}
