/*
 * Lets the user copy the color-by-size variants (produit2 rows) of one sale product onto the
 * product passed to the window. Picking a source in lookproduct sets Myproduitid and calls
 * remplir_declinaisons, which turns that product's variants into one dynamic row per color with a
 * true/false cell per size id. remplir_griddeclinaisons then binds those rows to gridgammes and
 * titles the size columns. On confirmation, Button_Click may delete the target's own variants,
 * refusing if verifdeleteproduittc finds any in use, and then inserts one variant per true cell
 * read from data_set, so a source must be chosen first. Reads go through the window's single
 * mycontext, and writes use short-lived contexts.
 */
using Galvalia.Localization;
using System;
using DevExpress.Xpf.Grid;
 using DevExpress.Mvvm;

using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Collections.ObjectModel;
using Galvalia.Model;
using DevExpress.Xpf.Grid.LookUp;
using Syncfusion.UI.Xaml.Grid;
using DevExpress.Xpf.Editors.Settings;
using System.Windows.Forms;
using DevExpress.Xpf.Editors;
using DevExpress.Xpf.Core;
using Microsoft.EntityFrameworkCore;

namespace Galvalia.Views
{
    /// <summary>
    /// Interaction logic for produit2cloneView.xaml
    /// </summary>
    public partial class produit2cloneView : Window
    {
        /// <summary>
        /// Target product that receives the copied variants; only its produitid, produitcode and
        /// declinaison are read.
        /// </summary>
        private produit myprod;

        public produit2cloneView(produit myprod)
        {
            InitializeComponent();
            mycontext = new departmentContext();
            this.myprod = myprod;
            // The lookup offers only products with isvente true, sorted by produitcode, as sources
            // to copy from.
            LookUpproduits = produit.GetProduitInfo(mycontext.produits.Where(x=>x.isvente==true).OrderBy(x => x.produitcode), false, 0).ToList();
            // Blocked colors and sizes are left out, so a variant that uses a blocked color shows
            // as "inconnu" in the grid; AsNoTracking keeps these read-only lists out of the
            // context's change tracker.
            LookUpcouleurs = new ObservableCollection<couleur>(mycontext.couleurs.AsNoTracking().Where(x => x.bloque == false));
            LookUptailles = new ObservableCollection<taille>(mycontext.tailles.AsNoTracking().Where(x => x.bloque == false));
          
            // The lookup's value is produitid, which lookproduct_EditValueChanged unboxes into
            // Myproduitid.
            lookproduct.ItemsSource = LookUpproduits;
            lookproduct.ValueMember = "produitid";
            lookproduct.DisplayMember = "produitlibelle";
        }


        private ObservableCollection<couleur> LookUpcouleurs { get; set; }
        private ObservableCollection<taille> LookUptailles { get; set; }
        protected departmentContext mycontext { get; set; }
        /// <summary>
        /// Grid rows built by remplir_declinaisons, each an ExpandoObject keyed couleurid, couleur,
        /// an optional couleurcode, then one bool per size id; Button_Click reads these same
        /// objects, so the cell values at click time decide what gets created.
        /// </summary>
        public ObservableCollection<object> data_set { get; set; }

        /// <summary>
        /// Variants of the selected source product, reloaded on each selection.
        /// </summary>
        private ObservableCollection<produit2> list_produit2 = new ObservableCollection<produit2>();

        public void remplir_declinaisons()
        {
            try {

                // This load runs before the id check, so a lookup cleared to 0 reloads
                // list_produit2 but returns before data_set and the grid are rebuilt, leaving the
                // previous rows on screen.
                list_produit2 = new ObservableCollection<produit2>(mycontext.produit2s.Where(x => x.produitid.Equals(Myproduitid)));
                if (Myproduitid <= 0) return;




                data_set = new ObservableCollection<object>();
                list_produit2 = new ObservableCollection<produit2>(mycontext.produit2s.Where(x => x.produitid.Equals(Myproduitid)));
                var any = list_produit2.Any();


                if (list_produit2 != null && list_produit2.Any())
                {
                    List<int> lestailles = new List<int>();
                    List<int> lescouleurs = new List<int>();

                    // Walking the variants in ordree order fixes the order of color rows and size
                    // columns by first appearance. Example: variants (red,S,1), (blue,M,2),
                    // (red,M,3) give colors [red, blue] and sizes [S, M].
                    foreach (var p in list_produit2.OrderBy(p => p.ordree))
                    {

                        if (!lestailles.Contains(p.tailleid))
                        {
                            lestailles.Add(p.tailleid);
                        }
                        if (!lescouleurs.Contains(p.couleurid))
                        {
                            lescouleurs.Add(p.couleurid);
                        }

                    }

                    // Id-to-label maps; a duplicate id would make ToDictionary throw, and the
                    // catch below would then leave the grid unrefreshed.
                    Dictionary<int, string> couleurs = LookUpcouleurs.ToDictionary(s => s.couleurid, s => s.couleurlibelle);
                    Dictionary<int, string> tailles = LookUptailles.ToDictionary(s => s.tailleid, s => s.taillelibelle);
                    Dictionary<int, string> couleurcode = LookUpcouleurs.ToDictionary(s => s.couleurid, s => s.couleurcode);



                    foreach (var uu in lescouleurs)
                    {
                        // ExpandoObject lets each row carry one property per size id, named by
                        // that id, which remplir_griddeclinaisons later recognises as a numeric
                        // column name.
                        IDictionary<string, object> dto = new System.Dynamic.ExpandoObject();
                        dto["couleurid"] = uu;
                        if (couleurs.ContainsKey(uu))
                        {
                            dto["couleur"] = couleurs[uu];
                        }
                        else
                        {
                            dto["couleur"] = "inconnu";
                        }
                        // couleurcode is added only for colors found in LookUpcouleurs, so rows
                        // for blocked or unknown colors lack that key.
                        if (couleurcode.ContainsKey(uu))
                        {
                            dto["couleurcode"] = couleurcode[uu];
                        }
                        // Every row gets every size key, true where the source has that color and
                        // size pair; continuing the example, red gets S=true and M=true while blue
                        // gets S=false and M=true.
                        foreach (var tt in lestailles)
                        {
                            var lemodel = list_produit2.Where(p => p.tailleid == tt && p.couleurid == uu).FirstOrDefault();
                            if (lemodel != null)
                            {
                                dto[tt.ToString()] = true;
                            }
                            else
                            {
                                dto[tt.ToString()] = false;
                            }
                        }

                        data_set.Add(dto as System.Dynamic.ExpandoObject);
                    }
                }
                remplir_griddeclinaisons();
            }
            catch (Exception ex) { }
            finally { }
        }

        /// <summary>
        /// Binds data_set to gridgammes and relabels its columns: size-id columns get the size
        /// label and MyCellTemplate, couleurcode gets an empty header and couleur gets
        /// "Couleur/taille".
        /// </summary>
        private void remplir_griddeclinaisons()
        {
            try {
                if (gridgammes.View != null) gridgammes.View.Refresh();
                // With more than one row, the first row whose couleurid is 0 is dropped, and a
                // lone such row is kept; Contains compares the boxed 0 by value, so it matches an
                // int id of 0.
                if (data_set.Count > 1)
                {
                    System.Dynamic.ExpandoObject foundAndRemovedItem = null;
                    foreach (var item in data_set)
                    {
                        var dict = (IDictionary<string, object>)item;
                        if (dict.Contains(new KeyValuePair<string, object>("couleurid", 0)))
                        {
                            foundAndRemovedItem = item as System.Dynamic.ExpandoObject;
                            break;
                        }
                    }
                    if (foundAndRemovedItem != null)
                    {
                        data_set.Remove(foundAndRemovedItem);
                    }
                }
                gridgammes.ItemsSource = data_set;
                var cellTemplate = System.Windows.Application.Current.FindResource("MyCellTemplate") as DataTemplate;

                // Headers are resolved against all sizes in mycontext, blocked ones included,
                // unlike LookUptailles.
                var lestailles = mycontext.tailles;
                foreach (var item in gridgammes.Columns)
                {
                    int tailleidcolonne = 0;
                    if (item.MappingName != "couleurid" && item.MappingName != "couleur" && item.MappingName != "couleurcode")
                    {
                        try
                        {
                            // A non-numeric column name leaves tailleidcolonne at 0, so the column is skipped.
                            tailleidcolonne = Convert.ToInt32(item.MappingName);
                        }
                        catch (Exception ex) { }

                        if (tailleidcolonne > 0)
                        {
                            var x = lestailles.Where(p => p.tailleid.Equals(tailleidcolonne)).FirstOrDefault();
                            // A numeric column name with no matching size keeps its default header
                            // and template.
                            if (x != null)
                            {
                                item.HeaderText = x.taillelibelle;
                                item.CellTemplate = cellTemplate;
                            }
                        }
                    }
                    else
                    {
                        if (item.MappingName == "couleurcode") item.HeaderText = "";
                        if (item.MappingName == "couleur") item.HeaderText = "Couleur/taille";
                    }
                }
            }
            catch (Exception ex) { }
            finally { }
        }

        #region lookup produit

        public long Myproduitid { get; set; }
        public List<produit> LookUpproduits { get; set; }

        private void lookUpEditDatabase_PopupOpening(object sender, OpenPopupEventArgs e)
        {
        }




        private void lookproduct_EditValueChanged(object sender, EditValueChangedEventArgs e)
        {
            try {
                // EditValue holds the selected produitid boxed, and a cleared lookup gives null,
                // which maps to 0 so remplir_declinaisons stops before rebuilding.
                if (lookproduct.EditValue != null) Myproduitid = (long)lookproduct.EditValue;
                else Myproduitid = 0;


                remplir_declinaisons();
            }
            catch (Exception ex) { }
        }

        private void lookproduct_AccessKeyPressed(object sender, AccessKeyPressedEventArgs e)
        {

        }

        #endregion

        /// <summary>
        /// Returns true when variant prod2id is referenced by any of the nine detail tables, and
        /// also when a query throws, so an error blocks deletion; returns false if the variant does
        /// not exist or nothing references it. Checking stops at the first table with a match.
        /// </summary>
        private bool verifdeleteproduittc(long prod2id)
        {
            try {
                var produit2 = mycontext.produit2s.Where(x => x.produit2id == prod2id).FirstOrDefault();
                if (produit2 == null) return false;
                if (mycontext.detcdeviss.Where(x => x.produit2id == prod2id).FirstOrDefault() != null) return true;
                if (mycontext.detccs.Where(x => x.produit2id == prod2id).FirstOrDefault() != null) return true;
                if (mycontext.detcbls.Where(x => x.produit2id == prod2id).FirstOrDefault() != null) return true;
                if (mycontext.detcfactures.Where(x => x.produit2id == prod2id).FirstOrDefault() != null) return true;

                if (mycontext.detfdeviss.Where(x => x.produit2id == prod2id).FirstOrDefault() != null) return true;
                if (mycontext.detfcs.Where(x => x.produit2id == prod2id).FirstOrDefault() != null) return true;
                if (mycontext.detfbls.Where(x => x.produit2id == prod2id).FirstOrDefault() != null) return true;
                if (mycontext.detffactures.Where(x => x.produit2id == prod2id).FirstOrDefault() != null) return true;

                if (mycontext.detctickets.Where(x => x.produit2id == prod2id).FirstOrDefault() != null) return true;

            }
            catch (Exception ex)
            {
                return true;
            }
            return false;
        }




        private void Button_Click(object sender, RoutedEventArgs e)
        {
            try {

                // A No answer leaves everything unchanged and keeps the window open.
                if (DXMessageBox.Show(ViewResources.Confirmation_Caption, "Voulez vous continuer ? ", MessageBoxButton.YesNo) == MessageBoxResult.No) return;

                var de = false;
                // Existing variants of the target; deleting them is offered only when there is at
                // least one, and declining keeps them alongside the new ones.
                var laliste = mycontext.produit2s.Where(x => x.produitid == myprod.produitid);
                if (laliste != null && laliste.Any())
                {
                    if (DXMessageBox.Show(ViewResources.Confirmation_Caption, "Voulez vous supprimer déclinaison existant ? ", MessageBoxButton.YesNo) == MessageBoxResult.Yes)
                    {
                        foreach (var p in laliste)
                        {
                            // One referenced variant aborts the whole copy before anything is
                            // deleted or inserted.
                            if (verifdeleteproduittc(p.produit2id))
                            {
                                de = true;
                                DXMessageBox.Show("Suppression Impossible Produit utilisé");
                                break;
                            }
                        }
                        if (de) return;
                        // Deletion is saved here in its own context, before and outside the insert
                        // transaction, so it stays even if the inserts later roll back.
                        using (departmentContext dtx = new departmentContext())
                        {
                            dtx.produit2s.RemoveRange(laliste);
                            dtx.SaveChanges();
                        }
                    }
                }
                var lestailles_grille_declinaison = list_produit2.OrderBy(x => x.ordree).Select(p => p.tailleid).Distinct();
                var column_count = 0;
                using (departmentContext dtx1 = new departmentContext())
                {
                    try
                    {
                        foreach (IDictionary<string, object> listds in data_set)
                        {
                            var couleurid_ = (int)listds["couleurid"];
                       
                            // A cell's running number is its grid column index minus 2 plus the
                            // last number reached on the previous row, counting checked and
                            // unchecked cells alike. Example: with size columns at indexes 3 and
                            // 4, row one yields 1 and 2, and row two yields 3 and 4.
                            var premolonn = column_count;
                            foreach (var item in listds)
                            {

                                if (item.Key != "couleur" && item.Key != "couleurid" && item.Key != "couleurcode")
                                {
                                    column_count = gridgammes.Columns.IndexOf(gridgammes.Columns[item.Key]) - 2 + premolonn;
                                    var tailleid_ = Convert.ToInt32(item.Key);

                                    var laligne = gridgammes.Columns.Where(x => x.MappingName == item.Key).FirstOrDefault();
                                    // The new code is myprod.produitcode followed by the running
                                    // number padded to three digits, so code "P10" and number 4
                                    // give "P10004", and ordree takes the same number.
                                    if (laligne!=null && Equals(item.Value, true)) { //il faut toujours vérifier si la colonne existe pour la lignel
                                        // A variant is added only for a size key whose cell is
                                        // true.
                                        var newPerson = new Galvalia.Model.produit2 { couleurid = couleurid_, tailleid = tailleid_, produitid = myprod.produitid
                                            , produit2code = myprod.produitcode + column_count.ToString().PadLeft(3, '0')
                                            ,ordree=  column_count
                                        };

                                        // Only tracked by dtx1 at this point; the row is inserted
                                        // at SaveChanges inside the transaction below.
                                        dtx1.produit2s.Add(newPerson);
                                        var currentline = list_produit2.Where(x => x.couleurid.Equals(couleurid_) && x.tailleid.Equals(tailleid_)).FirstOrDefault();
                                    }
                                }
                            }
                        }
                
                        // Starting the transaction after the adds still covers them, since EF Core
                        // issues the inserts at SaveChanges, so the flag update and the inserts
                        // commit or roll back together.
                        dtx1.Database.BeginTransaction();
                        if (myprod.declinaison == false)
                        {
                            // ExecuteSqlRaw sends {0} as a parameter; the flag is written only
                            // when myprod still has it false.
                            dtx1.Database.ExecuteSqlRaw("update produits set declinaison=true where produitid={0}", myprod.produitid);
                        }

                        dtx1.SaveChanges();
                        dtx1.Database.CommitTransaction();
                    }
                    catch (System.Exception eX)
                    {
                        // On failure the inserts and flag update are undone and the message shown,
                        // and the window closes either way.
                        dtx1.Database.RollbackTransaction();
                        DXMessageBox.Show(eX.Message);
                    }


                    Close();

                }
            }
            catch (Exception ex)
            {
                DXMessageBox.Show(ex.Message);
            }
        }

        private void Button_Click_1(object sender, RoutedEventArgs e)
        {
            Close();
        }







    }

}
