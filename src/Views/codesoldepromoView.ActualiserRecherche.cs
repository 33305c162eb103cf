/*
 * Keeps a promotion's detail rows in step with product filters, lets the user export the grid and
 * look up products, and closes the view. The refresh turns the selected families, subfamilies,
 * seasons, rayons and sites into optional filters, then queries in-stock, unhidden products.
 * Products of the promotion that have no detail row yet get one, with the discount applied to
 * their sale price. The grid is then reloaded with stock summed over the chosen sites. Two flags,
 * ischangeref and ischangeprod, stop the search box and the product lookup from re-triggering each
 * other.
 */
using DevExpress.Xpf.Core;
using DevExpress.Xpf.Grid;
using Galvalia.Model;
using Galvalia.ViewModels;
using MailKit.Security;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Update;
using MimeKit;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data;
using System.Data.Common;
using System.Linq;
using System.Runtime.InteropServices.ComTypes;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media.Animation;

namespace Galvalia.Views
{
    /// <summary>
    /// Interaction logic for codesoldepromoView.xaml
    /// </summary>
    public partial class codesoldepromoView : UserControl
    {
        /// <summary>
        /// Rebuilds LookUpdetcodesoldepromos for the current promotion (Entity) from the filter
        /// selections, inserting any missing detail rows before it reloads them. Any exception is
        /// shown to the user in a message box.
        /// </summary>
        private void actualiserdetpromo()
        {
            try
            {
                // Ids gathered from each multi-select. The matching bool further down says whether
                // that list actually narrows the query.
                List<int> distsiteid = new();
                List<int> distfamilleid = new();
                List<int> distsousfamilleid = new();
                List<int> distsaisons = new();
                List<int> distrayons = new();
                bool issite = true;
                bool isfamille = true;
                if (Selectedfamilles != null)
                {
                    // Selected items are read dynamically, so each must expose the named id
                    // property, or the loop throws and the outer catch shows the error.
                    foreach (dynamic i in Selectedfamilles)
                    {
                        distfamilleid.Add(i.familleid);
                    }

                }
                bool issousfamille = true;
                if (Selectedsousfamilles != null)
                {
                    foreach (dynamic i in Selectedsousfamilles)
                    {
                        distsousfamilleid.Add(i.sousfamilleid);
                    }

                }
                bool issaison = true;
                if (Selectedsaisons != null)
                {
                    foreach (dynamic i in Selectedsaisons)
                    {
                        distsaisons.Add(i.category4id);
                    }

                }
                bool israyon = true;
                if (Selectedrayons != null)
                {
                    foreach (dynamic i in Selectedrayons)
                    {
                        distrayons.Add(i.categoryid);
                    }

                }
                if (Selectedsites != null)
                {
                    foreach (var i in Selectedsites)
                    {
                        distsiteid.Add((int)i);
                    }

                }
                // The supplier filter is active whenever Myfournisseurid has a value; it has no
                // "all selected" case.
                bool isfournisseur = false;
                if (Myfournisseurid != null)
                {
                    isfournisseur = true;
                }
                
                
                // A filter counts only when some items are selected, but not all. For example, 3
                // of 10 families narrows the query, while 0 or 10 of 10 means every family.
                if (distfamilleid.Count == 0 || distfamilleid.Count == familles.Count)
                {
                    isfamille = false;
                }
                if (distsousfamilleid.Count == 0 || distsousfamilleid.Count == sousfamilles.Count)
                {
                    issousfamille = false;
                }
                if (distsaisons.Count == 0 || distsaisons.Count == saisons.Count)
                {
                    issaison = false;
                }
                if (distrayons.Count == 0 || distrayons.Count == rayons.Count)
                {
                    israyon = false;
                }

                // The site filter only limits which stock rows are summed; it never selects
                // products.
                if (distsiteid.Count == 0 || distsiteid.Count == sites.Count)
                {

                    issite = false;

                }

                // With no product filter active, the view falls back to remplir_grid2. A site
                // choice alone therefore never reaches the stock-filtered logic below.
                if (!issaison && !isfamille && !issousfamille && !isfournisseur && !israyon)
                {
                    remplir_grid2();
                    return;
                }

                // Keeps only products flagged isstock and not masked. Each inactive filter
                // collapses to true inside the query. Season and rayon also require a non-null
                // category id before the cast.
                var collectproduit = mycontext.produits.
                   AsNoTracking().Where(x => x.isstock && (x.ismasque == false) && (isfournisseur ? x.fournisseurid == Myfournisseurid : true) &&
                   (isfamille ? distfamilleid.Contains(x.familleid) : true) &&(issousfamille ? distsousfamilleid.Contains(x.sousfamilleid) : true) &&
                   (issaison ? x.category4id!=null && distsaisons.Contains((int)x.category4id) : true)&&
                   (israyon ? x.categoryid != null && distrayons.Contains((int)x.categoryid) : true)).ToList();
                var collectprodid = collectproduit.Select(x=>x.produitid).ToList();
                // No matching products means an empty grid. Nothing is inserted.
                if(collectprodid==null ||mycalcul.Count(collectprodid)==0)
                {
                    _LookUpdetcodesoldepromos = new ObservableCollection<vdetcodesoldepromo>();
                    RaisePropertyChanged("LookUpdetcodesoldepromos");
                    return;
                }
                // Existing detail rows of this promotion for the filtered products.
                var collectdet = mycontext.vdetcodesoldepromos.AsNoTracking().Where(x => x.codesoldepromoid == Entity.codesoldepromoid && collectprodid.Contains(x.produitid)).ToList();
                // If there are fewer detail rows than products, some products have no row yet.
                // Only those are kept below, so products already in the promotion are not added
                // twice.
                if (collectdet == null || mycalcul.Count(collectdet) == 0 || mycalcul.Count(collectdet)<mycalcul.Count(collectprodid))
                {
                    var collectprodexistant = collectdet.Select(x => x.produitid).ToList();
                    collectproduit = collectproduit.Where(x => !collectprodexistant.Contains(x.produitid)).ToList();

                    if (collectproduit != null && mycalcul.Count(collectproduit) > 0)
                    {
                        // Inserts go through a separate departmentContext. The rows are then read
                        // back through mycontext with AsNoTracking, so the reload sees the saved
                        // data.
                        using (departmentContext context = new departmentContext())
                        {
                            try
                            {
                               
                                // Total stock per product. When the site filter is active, only
                                // rows of the selected sites are summed; otherwise every site
                                // counts.
                                var lk = context.vstockgeneralcts.Where(x => issite ? distsiteid.Contains(x.siteid) : true).GroupBy(v => new { v.produitid }).Select(x => new stock { produitid = x.Key.produitid, qtestock = x.Sum(j => j.qtestock) }).ToList();                           
                                // A left join on stock: a product with no stock row gets qtestock
                                // 0. The final Where then drops it, so only products with positive
                                // stock get a detail row.
                                var collectdetail = (from prod in collectproduit
                                                     join detail in lk on prod.produitid equals detail.produitid
                                                     into Details
                                                     from m in Details.DefaultIfEmpty()
                                                     select new { prod, m }).Select(x => new detcodesoldepromo
                                                     {
                                                         produitid = x.prod.produitid,
                                                         codesoldepromoid = Entity.codesoldepromoid,
                                                         ancienprix = x.prod.ttc_vente,
                                                         remise = txtremise.Value,
                                                         prixttc = x.prod.ttc_vente * (1 - txtremise.Value / 100),
                                                         prixttc2 = x.prod.ttc_vente * (1 - txtremise.Value / 100),
                                                         prixttc3 = x.prod.ttc_vente * (1 - txtremise.Value / 100),
                                                         prixttc4 = x.prod.ttc_vente * (1 - txtremise.Value / 100),
                                                         prixttc5 = x.prod.ttc_vente * (1 - txtremise.Value / 100),
                                                         qtestock = x.m != null ? x.m.qtestock : 0,


                                                     }).Where(x=>x.qtestock>0).ToList();
                                // The list comes from ToList, so it is never null. An empty list
                                // still opens and commits a transaction that saves nothing.
                                if (collectdetail != null)
                                {
                                    context.Database.BeginTransaction();
                                    context.detcodesoldepromos.AddRange(collectdetail);
                                    context.SaveChanges();
                                    context.Database.CommitTransaction();
                                }
                            }
                            catch (Exception t)
                            {
                                // On any failure the transaction is rolled back and the exception
                                // goes no further. The reload below then shows only rows that were
                                // already saved.
                                context.Database.RollbackTransaction();
                            }
                        }
                    }
                }
               
                    // Runs whether or not rows were inserted, re-reading the promotion's details
                    // for the filtered products.
                    collectdet = mycontext.vdetcodesoldepromos.AsNoTracking().Where(x => x.codesoldepromoid == Entity.codesoldepromoid && collectprodid.Contains(x.produitid)).ToList();
                    // The same per-product stock total as at insert time, now read through
                    // mycontext.
                    var lk1 = mycontext.vstockgeneralcts.AsNoTracking().Where(x => issite ? distsiteid.Contains(x.siteid) : true).GroupBy(v => new { v.produitid }).Select(x => new stock { produitid = x.Key.produitid, qtestock = x.Sum(j => j.qtestock) }).ToList();
                    // Copies every display column of the view row and replaces qtestock with the
                    // current stock total, 0 when there is none. Unlike the insert path, rows with
                    // zero stock are kept here.
                    var collectdetail1 = (from prod in collectdet
                                          join detail in lk1 on prod.produitid equals detail.produitid
                                          into Details
                                          from m in Details.DefaultIfEmpty()
                                          select new { prod, m }).Select(x => new vdetcodesoldepromo
                                          {
                                              detcodesoldepromoid = x.prod.detcodesoldepromoid,
                                              codesoldepromoid = x.prod.codesoldepromoid,
                                              produitid = x.prod.produitid,
                                              produitlibelle = x.prod.produitlibelle,
                                              produitcode = x.prod.produitcode,
                                              reference = x.prod.reference,
                                              barcode2 = x.prod.barcode2,
                                              remise = x.prod.remise,
                                              prixttc = x.prod.prixttc,
                                              prixttc2 = x.prod.prixttc2,
                                              prixttc3 = x.prod.prixttc3,
                                              prixttc4 = x.prod.prixttc4,
                                              prixttc5 = x.prod.prixttc5,
                                              remise2 = x.prod.remise2,
                                              remise3 = x.prod.remise3,
                                              remise4 = x.prod.remise4,
                                              remise5 = x.prod.remise5,
                                              ancienprix = x.prod.ancienprix,
                                              familleid = x.prod.familleid,
                                              ttc_vente = x.prod.ttc_vente,
                                              famillelibelle = x.prod.famillelibelle,
                                              sousfamilleid = x.prod.sousfamilleid,
                                              sousfamillelibelle = x.prod.sousfamillelibelle,
                                              fournisseur = x.prod.fournisseur,
                                              categoryid = x.prod.categoryid,
                                              categorylibelle = x.prod.categorylibelle,
                                              category2id = x.prod.category2id,
                                              category2libelle = x.prod.category2libelle,
                                              category3id = x.prod.category3id,
                                              category3libelle = x.prod.category3libelle,
                                              category4id = x.prod.category4id,
                                              category4libelle = x.prod.category4libelle,
                                              qtestock = x.m != null ? x.m.qtestock : 0,


                                          }).ToList();

                    // The backing field is replaced and the change raised by name, so the bound
                    // grid picks up the new collection.
                    _LookUpdetcodesoldepromos = new ObservableCollection<vdetcodesoldepromo>(collectdetail1);
                    RaisePropertyChanged("LookUpdetcodesoldepromos");


               
            }
            catch (Exception eq)
            {
                DXMessageBox.Show(eq.Message);
            }
        }
        /// <summary>
        /// Opens the export window with the grid and the list of its visible columns.
        /// </summary>
        private void btexport_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                exportinfo exportinfo = new exportinfo("soldepromo");
                GridControl grid2 = mygrid;
                IList<GridColumn> columns = TableView.VisibleColumns;
                var src = TableView.DataContext;
                List<exportdata> lsgridmodels = new();
                // Each visible column becomes an export entry with its field name and its header
                // text, in visible order.
                foreach (var truc in columns)
                {

                    lsgridmodels.Add(new exportdata { colonne = truc.FieldName, libelle = truc.Header.ToString() });
                }
                exportinfo.gridControl2.ItemsSource = lsgridmodels;
                exportinfo.gridcontrolfinal = grid2;
                exportinfo.Show();
            }

            catch (Exception ex)
            {
                DXMessageBox.Show(ex.Message);
            }
        }

        private void ComboBoxEdit_EditValueChanged(object sender, DevExpress.Xpf.Editors.EditValueChangedEventArgs e)
        {

        }

        /// <summary>
        /// Reloads the grid when the site choice changes, but only for a saved promotion after the
        /// view has loaded. Errors are ignored.
        /// </summary>
        private void Combosite_EditValueChanged(object sender, DevExpress.Xpf.Editors.EditValueChangedEventArgs e)
        {
            try
            {
                if (IsNew == false && isloaded)
                {
                    remplir_grid2();
                }

            }
            catch (Exception t)
            {

            }
            

        }

        private void lookproduct_EditValueChanged(object sender, DevExpress.Xpf.Editors.EditValueChangedEventArgs e)
        {

        }

        private void lookproduct_AccessKeyPressed(object sender, AccessKeyPressedEventArgs e)
        {

        }

        private void PART_GridControl_Loaded(object sender, RoutedEventArgs e)
        {

        }

        /// <summary>
        /// Looks up a product from the typed text unless the change came from the product lookup,
        /// which sets ischangeprod.
        /// </summary>
        private void txtsearch_EditValueChanged(object sender, DevExpress.Xpf.Editors.EditValueChangedEventArgs e)
        {
            try
            {
                if (ischangeprod) return;
                // Set while this handler runs, so the lookup's selection handler does not write
                // the reference back into the box.
                ischangeref = true;
                string rftxt = txtsearch.Text.ToLower();
                if (!string.IsNullOrEmpty(rftxt))
                {
                    // A case-insensitive exact match on reference, barcode2 or produitcode,
                    // checked in that order within each product. The first product in
                    // LookUpproduits that matches wins.
                    var selectproduit = LookUpproduits.Where(x => (x.reference != null && x.reference.ToLower() == rftxt ||
                    (x.barcode2 != null && x.barcode2.ToLower() == rftxt) || (x.produitcode != null && x.produitcode.ToLower() == rftxt))).FirstOrDefault();
                    if (selectproduit != null)
                    {
                        SelectedProduct = selectproduit;
                        Myproduitid = selectproduit.produitid;


                        // Focus moves to the discount field once a product is found, ready for the
                        // next entry.
                        txtremise.Focus();
                    }
                }
            }
            catch (Exception t)
            {

            }
            // Cleared after the try. An exception inside is ignored and the flag is still reset.
            ischangeref = false;
        }

        /// <summary>
        /// Copies the chosen product's reference into the search box, unless the selection came
        /// from the search box itself.
        /// </summary>
        private void lookproduct_SelectedIndexChanged(object sender, RoutedEventArgs e)
        {
            try
            {
                if (ischangeref) return;
                // Raised so the text change made below does not start a new lookup through
                // txtsearch_EditValueChanged.
                ischangeprod = true;
                // No selection, so nothing to copy. The finally block still clears the flag.
                if (lookproduct.SelectedIndex < 0) return;
                if (lookproduct.SelectedItem != null)
                {
                    // Reads SelectedProduct, not the control's SelectedItem. It relies on the
                    // binding having already updated that property.
                    txtsearch.Text = SelectedProduct.reference;
                    txtremise.Focus();
                }
            }
            catch (Exception t)
            {

            }
            finally
            {
                ischangeprod = false;
            }
            ischangeprod = false;
        }

        /// <summary>
        /// The same lookup as the text-change handler, run on Enter. It does not check
        /// ischangeprod.
        /// </summary>
        private void txtsearch_KeyDown(object sender, KeyEventArgs e)
        {
            try
            {
                if (e.Key == Key.Enter)
                {
                    ischangeref = true;
                    string rftxt = txtsearch.Text.ToLower();
                    if (!string.IsNullOrEmpty(rftxt))
                    {
                        var selectproduit = LookUpproduits.Where(x => (x.reference != null && x.reference.ToLower() == rftxt ||
                        (x.barcode2 != null && x.barcode2.ToLower() == rftxt) || (x.produitcode != null && x.produitcode.ToLower() == rftxt))).FirstOrDefault();
                        if (selectproduit != null)
                        {
                            SelectedProduct = selectproduit;
                            Myproduitid = selectproduit.produitid;


                            txtremise.Focus();
                        }
                    }

                }
            }
            catch (Exception t)
            {

            }
            ischangeref = false;
        }

        /// <summary>
        /// Removes this view's entry from the default menu by classeid, then disposes mycontext.
        /// After that, mycontext cannot be used by any handler. Errors are ignored.
        /// </summary>
        private void btclose_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                
                DevAVDbViewModel.DefaultMenu.RemoveByid(classeid);
                mycontext.Dispose();
            }
            catch (Exception t)
            {

            }
        }
    }
    
    
}
