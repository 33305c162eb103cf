/*
 * Shows and edits one product's quantity tiers, where each row pairs a quantity with an ht and a
 * ttc price and is identified by product id plus quantity. The constructor loads the product and
 * its tiers through the shared mydbinit.mycontext, while each write (add, cell edit, delete) opens
 * its own departmentContext and transaction. The product's dcvente, fodecvente and tvavente rates
 * link ht and ttc in both directions, for the new-tier input boxes and for grid cell edits. After
 * an add or delete, remplirgrid reloads the list from the database, and MyCurrentItem tracks the
 * selected row for deletion.
 */
using Galvalia.Localization;
using Galvalia.Model;
using Galvalia.ViewModels;
using Microsoft.EntityFrameworkCore;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Galvalia.Views
{
    /// <summary>
    /// Logique d'interaction pour produittarifbyqteView.xaml
    /// </summary>
    public partial class produittarifbyqteView : Window
    {
        /// <summary>
        /// Held from the caller; no code in this window reads it.
        /// </summary>
        private ViewModels.ProduitViewModel Myfichemodel;
        /// <summary>
        /// Loaded once without tracking; every ht/ttc conversion reads its dcvente, fodecvente and
        /// tvavente, so it must be set before any editing.
        /// </summary>
        private Model.produit myprod;
        public long Myproduitid { get; set; }
        public int Mysiteid { get; set; }
        /// <summary>
        /// Grid source, replaced as a new list on every reload instead of being edited in place.
        /// </summary>
        public List<produittarifqte> Listetarifs { get; set; }
        public produittarifbyqteView(ViewModels.ProduitViewModel myfiche, long prodid)
        {
            try
            {
                InitializeComponent();
                Myfichemodel = myfiche;
                Myproduitid = prodid;
                // Binding to the window itself lets the XAML reach properties such as Listetarifs
                // and MyCurrentItem.
                DataContext = this;
                // If no product matches prodid, myprod stays null, so reading its label throws and
                // only the error message is shown.
                myprod = mydbinit.mycontext.produits.AsNoTracking().Where(x => x.produitid == prodid).FirstOrDefault();
                // AsNoTracking keeps these rows detached from the shared context, so grid edits
                // reach the database only through savetarif.
                Listetarifs = produittarifqte.GetProduitInfo(mydbinit.mycontext.produittarifqtes.AsNoTracking().Where(x => x.produitid == prodid)).ToList();
                gridControl.ItemsSource = Listetarifs;
                txtlibelle.Text = myprod.produitlibelle;
                txtqte.Value = 0;
                txtventeht.Value = 0;
                txtventettc.Value = 0;
            }
            catch (Exception g)
            {
                DevExpress.Xpf.Core.DXMessageBox.Show(g.Message);
            }

        }
        private void PART_Clear_Click(object sender, RoutedEventArgs e)
        {
        }
        private void buttonUP_Click(object sender, RoutedEventArgs e)
        {
        }

        private void buttondown_Click(object sender, RoutedEventArgs e)
        {
        }

        private void view_PreviewKeyDown(object sender, KeyEventArgs e)
        {
        }
        /// <summary>
        /// Writes an edited row's ht and ttc back, matching on produitid and qte; htnet is not
        /// stored. When no row matches, nothing is written and SaveChanges finds no tracked
        /// changes. The outer catch silently drops errors raised before the transaction starts.
        /// </summary>
        private void savetarif(produittarifqte rr)
        {
            try
            {
                using (var mycontext = new departmentContext())
                {
                    try
                    {
                        mycontext.Database.BeginTransaction();

                        if (mycontext.produittarifqtes.Where(x => x.produitid == rr.produitid && x.qte == rr.qte).FirstOrDefault() != null)
                        {
                            // The {0}..{3} placeholders are sent as parameters by ExecuteSqlRaw,
                            // not pasted into the SQL text.
                            mycontext.Database.ExecuteSqlRaw("update produittarifqtes set ht={0},ttc={1} where produitid={2} and qte={3}",
                                rr.ht, rr.ttc, rr.produitid, rr.qte);

                        }
                        mycontext.SaveChanges();
                        mycontext.Database.CommitTransaction();
                    }
                    catch (Exception ex)
                    {
                        // Errors roll back, are reported, and the grid is reloaded from the
                        // database.
                        mycontext.Database.RollbackTransaction();
                        DevExpress.Xpf.Core.DXMessageBox.Show(ex.Message);
                        Dispatcher.BeginInvoke(new Action(remplirgrid));
                    }
                }
            }
            catch (Exception ex)
            {
            }
        }
        private void Button_Click(object sender, RoutedEventArgs e)
        {
        }

        /// <summary>
        /// Only ht and ttc edits are handled; other columns return at once. Each edit recomputes
        /// the other price and htnet on the row, then saves only when the value is a positive
        /// number. A value that cannot be converted throws, and the inner catch marks the cell
        /// invalid.
        /// </summary>
        private void TableView_ValidateCell(object sender, DevExpress.Xpf.Grid.GridCellValidationEventArgs e)
        {
            try
            {
                if (e.Column.FieldName != "ht" && e.Column.FieldName != "ttc") return;
                bool isnumeric = false;

                try
                {
                    var xx = e.Row as produittarifqte;

                    if (e.Column.FieldName == "ht")
                    {


                        if (e.CellValue != null)
                        {
                            decimal qte;
                            isnumeric = Decimal.TryParse(e.Value.ToString(), out qte);
                            // Zero or negative input is rejected, but the row fields below are
                            // still recomputed from it.
                            e.IsValid = isnumeric && qte > 0;

                            decimal v = Convert.ToDecimal(e.Value);
                            xx.ht = v;
                            // Example: ht 100, remise 10, dcvente 1, fodecvente 0, tvavente 19
                            // gives htnet 90 and ttc 90 × 1.01 × 1.19 = 108.171.
                            decimal htnet = v * (1 - xx.remise / 100);
                            decimal ttc = htnet * (1 + (myprod.dcvente + myprod.fodecvente) / 100) * (1 + myprod.tvavente / 100);
                            xx.htnet = htnet;
                            xx.ttc = ttc;

                        }
                        else
                        {
                            e.IsValid = false;
                        }
                    }
                    else if (e.Column.FieldName == "ttc")
                    {
                        if (e.CellValue != null)
                        {
                            decimal qte;
                            isnumeric = Decimal.TryParse(e.Value.ToString(), out qte);
                            e.IsValid = isnumeric && qte > 0;

                            decimal v = Convert.ToDecimal(e.Value);
                            xx.ttc = v;
                            // Reverses the ht branch: ttc 108.171 with the same rates gives htnet
                            // 108.171 / 1.2019 = 90, then ht 90 / 0.9 = 100.
                            xx.htnet = v / ((1 + (myprod.dcvente + myprod.fodecvente) / 100) * (1 + myprod.tvavente / 100));
                            xx.ht = xx.htnet / (1 - xx.remise / 100);
                        }
                        else
                        {
                            e.IsValid = false;
                        }
                    }
                    if (e.IsValid)
                    {
                        savetarif(xx);
                    }
                }
                catch (Exception ex)
                {
                    e.IsValid = false;
                }
            }
            catch (Exception ex)
            {
            }
        }

        /// <summary>
        /// Enter moves focus to the next control the way Tab does. Marking it handled keeps other
        /// handlers from also acting on the key.
        /// </summary>
        private void Window_KeyDown(object sender, KeyEventArgs e)
        {
            try
            {
                if (e.Key == System.Windows.Input.Key.Enter)
                {
                    TraversalRequest tReq = new TraversalRequest(FocusNavigationDirection.Next);
                    UIElement keyboardFocus = Keyboard.FocusedElement as UIElement;
                    if (keyboardFocus != null)
                    {
                        keyboardFocus.MoveFocus(tReq);
                    }
                    e.Handled = true;
                }
            }
            catch (Exception ex)
            {
            }
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
        }

        private void TableView_CellValueChanging(object sender, DevExpress.Xpf.Grid.CellValueChangedEventArgs e)
        {
        }

        private void TableView_ShowingEditor(object sender, DevExpress.Xpf.Grid.ShowingEditorEventArgs e)
        {
        }

        /// <summary>
        /// Checks quantity, ht and ttc in that order and stops at the first non-positive one. A
        /// duplicate quantity for this product is refused, which keeps (produitid, qte) unique so
        /// that savetarif and delete can find a row by those two values.
        /// </summary>
        private void btadd_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (txtqte.Value <= 0)
                {
                    DevExpress.Xpf.Core.DXMessageBox.Show("Qte non valide");
                    return;
                }
                if (txtventeht.Value <= 0)
                {
                    DevExpress.Xpf.Core.DXMessageBox.Show("Prixht non valide");
                    return;
                }
                if (txtventettc.Value <= 0)
                {
                    DevExpress.Xpf.Core.DXMessageBox.Show("Prixttc non valide");
                    return;
                }

                using (var mycontext = new departmentContext())
                {
                    try
                    {
                        if (mycontext.produittarifqtes.Where(x => x.produitid == Myproduitid && x.qte == txtqte.Value).FirstOrDefault() != null)
                        {
                            DevExpress.Xpf.Core.DXMessageBox.Show("Qte existe déja");
                            // Returning here skips the reload and reset, so the user's entries
                            // stay in place for correction.
                            return;


                        }
                        mycontext.Database.BeginTransaction();
                        // remise and htnet are not set here; the new row takes whatever defaults
                        // produittarifqte gives them.
                        mycontext.produittarifqtes.Add(new produittarifqte()
                        {
                            produitid = Myproduitid,
                            qte = txtqte.Value,
                            ht = txtventeht.Value,
                            ttc = txtventettc.Value
                        });
                        mycontext.SaveChanges();

                        mycontext.Database.CommitTransaction(); ;


                    }
                    catch (Exception ex)
                    {
                        // A failed insert is rolled back without a message; the grid is still
                        // reloaded and the inputs cleared below.
                        mycontext.Database.RollbackTransaction();
                    }
                }
                remplirgrid();

                txtqte.Value = 0;
                txtventeht.Value = 0;
                txtventettc.Value = 0;

            }
            catch (Exception ex)
            {
            }

        }
        /// <summary>
        /// Requeries this product's tiers through the shared context and rebinds the grid. Errors
        /// leave the previous list shown.
        /// </summary>
        private void remplirgrid()
        {
            try
            {
               
                Listetarifs = produittarifqte.GetProduitInfo(mydbinit.mycontext.produittarifqtes.AsNoTracking().Where(x => x.produitid == Myproduitid)).ToList();
                gridControl.ItemsSource = Listetarifs;


            }
            catch (Exception ex)
            {
            }
        }

            /// <summary>
            /// Set only by gridControl_CurrentItemChanged and read by btdelete_Click.
            /// </summary>
            public produittarifqte MyCurrentItem { get; set; }

        /// <summary>
        /// Deletes the selected tier after a Yes/No confirmation, identifying it by Myproduitid and
        /// its qte. Failures are rolled back silently, and the grid is reloaded either way.
        /// </summary>
        private void btdelete_Click(object sender, RoutedEventArgs e)
        {
            try
            {

                if (MyCurrentItem == null) return;
                if (DevExpress.Xpf.Core.DXMessageBox.Show(ViewResources.Confirmation_Delete_row, "Confirmation", MessageBoxButton.YesNo) == MessageBoxResult.No)
                {
                    return;
                }
               
                using (var mycontext = new departmentContext())
                {
                    try
                    {
                        mycontext.Database.BeginTransaction();
                      
                        mycontext.Database.ExecuteSqlRaw("delete from produittarifqtes  where produitid={0} and qte={1} ", Myproduitid, MyCurrentItem.qte);
                       
                        mycontext.Database.CommitTransaction(); ;


                    }
                    catch (Exception ex)
                    {
                        mycontext.Database.RollbackTransaction();
                    }
                }
                remplirgrid();
            }
            catch (Exception ex)
            {
            }

        }

        /// <summary>
        /// Fills ttc from ht with the product rates and no discount: ht 100 with dcvente 1,
        /// fodecvente 0 and tvavente 19 gives 100 × 1.01 × 1.19 = 120.19.
        /// </summary>
        private void txtventeht_EditValueChanged(object sender, DevExpress.Xpf.Editors.EditValueChangedEventArgs e)
        {
            try
            {
                if (currentcalc) return;
                currentcalc = true;
                
                // Setting txtventettc raises its own change handler, which sees currentcalc set
                // and returns instead of writing ht back.
                txtventettc.Value = txtventeht.Value * (1 + (myprod.dcvente + myprod.fodecvente) / 100) * (1 + myprod.tvavente / 100);
                currentcalc = false;
            }
            catch (Exception ex)
            {
                // Clearing the flag on error keeps one failed calculation from blocking all later
                // ones.
                currentcalc = false;

            }
        }

        private void txtventettc_EditValueChanged(object sender, DevExpress.Xpf.Editors.EditValueChangedEventArgs e)
        {
            try
            {
                if (currentcalc) return;
                currentcalc = true;

                // Inverse of the ht handler: 120.19 divided by 1.2019 gives back 100.
                txtventeht.Value = txtventettc.Value / ((1 + (myprod.dcvente + myprod.fodecvente) / 100) * (1 + myprod.tvavente / 100));
                currentcalc = false;
            }
            catch (Exception ex)
            {
                currentcalc = false;

            }
        }
        /// <summary>
        /// Shared guard for the two price handlers, so that each update runs in one direction only.
        /// </summary>
        private bool currentcalc = false;
        private void gridControl_CurrentItemChanged(object sender, DevExpress.Xpf.Grid.CurrentItemChangedEventArgs e)
        {
            try
            {
                if (gridControl.CurrentItem != null)
                {
                    // The "as" cast turns any item that is not a produittarifqte into null, which
                    // makes delete do nothing.
                    MyCurrentItem = gridControl.CurrentItem as produittarifqte;
                }
                else
                {
                    MyCurrentItem = null;
                }
            }
            catch (Exception ex)
            {
            }
        }
    }
    /// <summary>
    /// Holds a product id and its produit, ht, tva, ttc and remise values, plus thirty numbered
    /// valtarif amounts; it has no behaviour of its own.
    /// </summary>
    public class hproduittarif
        {
        public long produitid { get; set; }
        public produit produit { get; set; }
        public decimal ht { get; set; }
        public decimal tva { get; set; }
        public decimal ttc { get; set; }
        public decimal remise { get; set; }
        public decimal valtarif1 { get; set; }
        public decimal valtarif2 { get; set; }
        public decimal valtarif3 { get; set; }
        public decimal valtarif4 { get; set; }
        public decimal valtarif5 { get; set; }
        public decimal valtarif6 { get; set; }
        public decimal valtarif7 { get; set; }
        public decimal valtarif8 { get; set; }
        public decimal valtarif9 { get; set; }
        public decimal valtarif10 { get; set; }
        public decimal valtarif11 { get; set; }
        public decimal valtarif12 { get; set; }
        public decimal valtarif13 { get; set; }
        public decimal valtarif14 { get; set; }
        public decimal valtarif15 { get; set; }
        public decimal valtarif16 { get; set; }
        public decimal valtarif17 { get; set; }
        public decimal valtarif18 { get; set; }
        public decimal valtarif19 { get; set; }
        public decimal valtarif20 { get; set; }
        public decimal valtarif21 { get; set; }
        public decimal valtarif22 { get; set; }
        public decimal valtarif23 { get; set; }
        public decimal valtarif24 { get; set; }
        public decimal valtarif25 { get; set; }
        public decimal valtarif26 { get; set; }
        public decimal valtarif27 { get; set; }
        public decimal valtarif28 { get; set; }
        public decimal valtarif29 { get; set; }
        public decimal valtarif30 { get; set; }
    }
}
