/*
 * Lets the user edit which other products make up a product, and that product's cost, margin and
 * sale prices. The constructor loads the product without tracking and fills the lookup with the
 * other products that are not hidden. It then seeds the four price boxes from the stored product
 * and calls remplirgrid, which reloads the components by priorite and sets the cost box to the sum
 * of their coutht. Each edit, add, delete or move writes through its own departmentContext inside
 * a transaction and then calls remplirgrid again. The four price boxes recalculate one another,
 * and the shared currentcalc flag keeps the values they set from starting another round.
 */
using DevExpress.Xpf.Editors;
using DevExpress.Xpf.Grid;
using Galvalia.Model;
using Galvalia.ViewModels;
using Microsoft.EntityFrameworkCore;
using Microsoft.Win32;
using System;
using System.CodeDom.Compiler;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Galvalia.Views
{
    /// <summary>
    /// Logique d'interaction pour produitcomposantView.xaml
    /// </summary>
    public partial class produitcomposantView : Window
    {
         
        ProduitViewModel Myfichemodel;
        public long Myproduitid { get; set; }
        public decimal Myqte { get; set; }

        /// <summary>
        /// Row focused in the grid, kept current by gridControl_CurrentItemChanged; moving up or
        /// down and deleting act on it and do nothing while it is null.
        /// </summary>
        public composant MyCurrentItem { get; set; }
        
        /// <summary>
        /// Not assigned anywhere in this class; btadd_Click needs it non-null and Mycomposantid
        /// above zero before it inserts a row, and it also supplies the copied sale prices and the
        /// suggested unit cost.
        /// </summary>
        public produit Selectedcomposant { get; set; }
        public long Mycomposantid { get; set; }


        /// <summary>
        /// Replaced by a new collection on every remplirgrid call, so a reference kept across a
        /// reload points at the old rows; its order is the priorite order that reorder writes back.
        /// </summary>
        public ObservableCollection<composant> Listecomposants { get; set; }
        public ObservableCollection<produit> LookUpproduits { get; set; }
        
        /// <summary>
        /// Product being composed; its dcvente, fodecvente and tvavente percentages turn HT prices
        /// into TTC prices in all four price handlers.
        /// </summary>
        produit myprod;

        /// <summary>
        /// Guard shared by the four EditValueChanged handlers: a handler sets it before assigning
        /// other boxes' values, so those boxes' handlers return at once instead of recalculating
        /// back.
        /// </summary>
        bool currentcalc;

        public produitcomposantView(ProduitViewModel myfiche, long prodid)
        {
            try
            {

                this.InitializeComponent();
                Myfichemodel = myfiche;
                Myproduitid = prodid;
                // The window is its own DataContext, so XAML bindings resolve against the
                // properties declared here.
                this.DataContext = this;
                // FirstOrDefault yields null when no product has this id; the uses of myprod below
                // then throw, and the catch shows the exception message.
                myprod = mydbinit.mycontext.produits.AsNoTracking().Where(x => x.produitid == prodid).FirstOrDefault();
                // Hidden products (ismasque) and the product itself are left out, so a product
                // cannot be picked as its own component.
                LookUpproduits = new ObservableCollection<produit>(produit.GetProduitInfo3(mydbinit.mycontext.produits.Where(x => x.ismasque == false && x.produitid != Myproduitid), null));
                lookproduct.ItemsSource = LookUpproduits;
                lookproduct.DisplayMember = "produitlibelle";
                lookproduct.ValueMember = "produitid";
                // Seeded from the stored product; remplirgrid then overwrites the cost with the
                // sum of the component costs.
                txtcout.Value = myprod.cout_revient;
                txtmarge.Value = myprod.pmarge;
                txtventeht.Value = myprod.ht_vente;
                txtventettc.Value = myprod.ttc_vente;
                remplirgrid();

            }
            catch (Exception ex)
            {
                DXMessageBox.Show(ex.Message);

            }
        }

        void remplirgrid()
        {
            try
            {
                // Ascending priorite matches the 0, 1, 2… positions written by reorder, so the
                // grid shows rows in the order the user arranged.
                Listecomposants = new ObservableCollection<composant>(composant.GetInfo(mydbinit.mycontext.composants.AsNoTracking().Where(x => x.produitid == Myproduitid)).OrderBy(x=>x.priorite));
                gridControl.ItemsSource = Listecomposants;
                // For example, two components with coutht 12.5 and 7.5 give a cost of 20; with no
                // components the sum is 0.
                txtcout.Value = Listecomposants.Sum(x => x.coutht);
            }
            catch (Exception ex)
            {
            }
        }

        private void view_PreviewKeyDown(object sender, KeyEventArgs e)
        {

        }

        /// <summary>
        /// Handles only the qte and prixuht columns: it checks the typed value, writes it and the
        /// recomputed coutht straight to the composants table, and then reloads the grid.
        /// </summary>
        private void TableView_ValidateCell(object sender, GridCellValidationEventArgs e)
        {
            try
            {
                if (e.Column.FieldName != "qte" && e.Column.FieldName != "prixuht") return;
                bool ok = false;
                try
                {
                    composant mycell = (composant)e.Row;
                    if (e.Column.FieldName == "qte")
                    {
                        if (e.Value != null)
                        {
                            decimal dval;
                            ok = decimal.TryParse(e.Value.ToString(), out dval);
                            // A quantity must parse as a decimal greater than zero, or nothing is
                            // updated.
                            e.IsValid = ((ok == true) && (dval > 0));
                            if (e.IsValid == false) return;
                            decimal newqte = Convert.ToDecimal(e.Value);
                            // The line cost is the new quantity times the current unit price, for
                            // example 3 × 2.40 = 7.20, and it is stored together with qte in one
                            // update.
                            decimal newmtt = newqte * mycell.prixuht;
                            using (var context = new departmentContext())
                            {
                                try
                                {
                                    // Each update runs in its own transaction, which is rolled
                                    // back if the statement throws; the grid row's coutht is set
                                    // locally after either outcome.
                                    context.Database.BeginTransaction();
                                    context.Database.ExecuteSqlRaw("update composants set qte={0},coutht={1} where composantid={2}", newqte, newmtt, mycell.composantid);
                                    context.Database.CommitTransaction();
                                }
                                catch (Exception ex)
                                {
                                    context.Database.RollbackTransaction();
                                }
                                mycell.coutht= Convert.ToDecimal(e.Value) * mycell.prixuht;
                            }
                        }
                        else e.IsValid = false;
                    }
                    else if (e.Column.FieldName == "prixuht")
                    {
                        if (e.Value != null)
                        {
                            decimal dval;
                            ok = decimal.TryParse(e.Value.ToString(), out dval);
                            // The unit price follows the same rule as the quantity: it must parse
                            // as a decimal above zero, or nothing is written.
                            e.IsValid = ((ok == true) && (dval > 0));
                            if (e.IsValid == false) return;
                            decimal newcoutuht = Convert.ToDecimal(e.Value);
                            // The new unit price times the current quantity, for example 1.5 × 4 =
                            // 6.
                            decimal newmtt = newcoutuht * mycell.qte;
                            using (var context = new departmentContext())
                            {
                                try
                                {
                                    context.Database.BeginTransaction();
                                    context.Database.ExecuteSqlRaw("update composants set prixuht={0},coutht={1} where composantid={2}", newcoutuht, newmtt, mycell.composantid);
                                    context.Database.CommitTransaction();
                                }
                                catch (Exception ex)
                                {
                                    context.Database.RollbackTransaction();
                                }
                                mycell.coutht = Convert.ToDecimal(e.Value) * mycell.qte;
                            }
                        }
                        else e.IsValid = false;
                    }
                    // Reloading after a valid edit rebuilds the grid from the database and
                    // recomputes the cost total in txtcout.
                    if (e.IsValid == true)
                        remplirgrid();

                }
                catch (Exception ex)
                {
                }

            }
            catch (Exception ex)
            {
            }

        }

        private void Window_KeyDown(object sender, KeyEventArgs e)
        {

        }


        private void Window_Loaded(object sender, System.Windows.RoutedEventArgs e)
        {
        }

        /// <summary>
        /// Writes each row's current position in Listecomposants as its priorite (0, 1, 2…) in one
        /// transaction, rolled back if any update throws, and then reloads the grid so it comes
        /// back in the new order.
        /// </summary>
        void reorder()
        {
            try
            {
                using (var context = new departmentContext())
                {
                    try
                    {
                        int p = 0;
                        context.Database.BeginTransaction();
                        foreach (var item in Listecomposants)
                        {
                            context.Database.ExecuteSqlRaw("update composants set priorite={0} where composantid={1} ", p, item.composantid);
                            p += 1;
                        }
                        context.Database.CommitTransaction();
                    }
                    catch (Exception ex)
                    {
                        context.Database.RollbackTransaction();
                    }
                   
                }
                remplirgrid();
            }
            catch (Exception ex)
            {

            }
        }

        /// <summary>
        /// Moves the focused row one place up, for example from index 2 to 1, and persists the new
        /// order through reorder. Because the reload sorts by priorite, newindex still points at
        /// the moved row when focus and selection are restored.
        /// </summary>
        private void btup_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            try
            {
                if (MyCurrentItem == null) return;
                int index = this.Listecomposants.IndexOf(MyCurrentItem);
                // Index 0 means the row is already first, and -1 means it is not in the list;
                // neither case moves anything.
                if (index <= 0) return;

                int newindex = index - 1;
                this.Listecomposants.Move(index, index - 1);
                this.reorder();
                gridControl.UnselectAll();
                gridControl.View.FocusedRowHandle = newindex;
                gridControl.SelectItem(newindex);
            }
            catch (Exception ex)
            {
            }

        }

        private void btdown_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            try
            {
                if (MyCurrentItem == null) return;
                int index = this.Listecomposants.IndexOf(MyCurrentItem);
                // The last row cannot move down, and -1 means the row is not in the list.
                if ((index < 0) || (index >= Listecomposants.Count - 1)) return;

                int newindex = index + 1;
                this.Listecomposants.Move(index, index + 1);
                this.reorder();
                gridControl.UnselectAll();
                gridControl.View.FocusedRowHandle = newindex;
                gridControl.SelectItem(newindex);
            }
            catch (Exception ex)
            {
            }
        }

        /// <summary>
        /// After confirmation, saves the boxes' cost (as both cout_revient and prix_revient),
        /// margin and sale prices to the product. It also sets each component product's purchase
        /// price to its unit price, all in one transaction that is rolled back with a message if
        /// any statement throws.
        /// </summary>
        private void btsavecout_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            try
            {
                // A cost of zero or less returns before asking for confirmation, so nothing is
                // saved.
                if (txtcout.Value <= 0) return;
                if (DXMessageBox.Show("Confirmation", "Voulez vous confirmer Cout dans fiche produit", System.Windows.MessageBoxButton.YesNo) == System.Windows.MessageBoxResult.No) return;
                decimal cout = txtcout.Value;
                using (var context = new departmentContext())
                {
                    try
                    {
                        context.Database.BeginTransaction();
                        context.Database.ExecuteSqlRaw("update  produits set cout_revient={0},prix_revient={1},pmarge={2},ht_vente={3},ttc_vente={4}  where produitid={5} ", cout, cout, txtmarge.Value, txtventeht.Value, txtventettc.Value, Myproduitid);
                        foreach (var item in Listecomposants)
                        {

                            // The TTC purchase price adds the component's dcachat and fodecachat
                            // percentages, then tvaachat. For example, a price of 10 with 1, 1 and
                            // 19 gives 10 × 1.02 × 1.19 = 12.138.
                            var costttc = item.prixuht * (1 + (item.produitcmp.dcachat + item.produitcmp.fodecachat) / 100) * (1 + item.produitcmp.tvaachat / 100);
                            // remise_achat is reset to 0, so ht_achat alone is the component's net
                            // purchase price, equal to the unit price used here.
                            context.Database.ExecuteSqlRaw("update  produits set ht_achat={0},remise_achat=0,prix_revient={1},ttc_achat={2} where produitid={3} ", item.prixuht, item.prixuht, costttc, item.produitcmpid);
                            

                        }
                            context.Database.CommitTransaction();
                    }
                    catch (Exception ex)
                    {
                        context.Database.RollbackTransaction();
                        DXMessageBox.Show(ex.Message);
                    }

                }
            }
            catch (Exception ex)
            {

            }
        }

        /// <summary>
        /// Inserts a new component line through EF's SaveChanges, copying the selected product's
        /// current HT and TTC sale prices. It then reloads the grid and clears the inputs for the
        /// next entry.
        /// </summary>
        private void btadd_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            try
            {
                if (txtqte.Value <= 0)
                {
                    DXMessageBox.Show("Qte non valide");
                    return;
                }
                if (Mycomposantid <= 0) return;
                if (Selectedcomposant == null) return;
                // Line cost is the unit price times the quantity, for example 2.5 × 4 = 10.
                decimal cout = txtprixht.Value * txtqte.Value;
                using (var context = new departmentContext())
                {
                    try
                    {
                        context.Database.BeginTransaction();
                        context.composants.Add(new composant() { produitid = Myproduitid, produitcmpid = Mycomposantid, qte=txtqte.Value,prixuht=txtprixht.Value,coutht=cout,prixuvht=Selectedcomposant.ht_vente,prixuvttc=Selectedcomposant.ttc_vente });
                        context.SaveChanges();
                        context.Database.CommitTransaction();
                    }
                    catch (Exception ex)
                    {
                        context.Database.RollbackTransaction();
                    }

                }
                remplirgrid();
                lookproduct.SelectedIndex = -1;
                txtqte.Value = 0;
                txtprixht.Value = 0;
            }
            catch (Exception ex)
            {
            }
        }

        /// <summary>
        /// Deletes the focused row after confirmation, then reloads the grid so the cost total
        /// drops that row's coutht.
        /// </summary>
        private void btdelete_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            try
            {
                if (MyCurrentItem == null) return;
                if (DXMessageBox.Show("Confirmation", Localization.ViewResources.Confirmation_Delete_row, System.Windows.MessageBoxButton.YesNo) == System.Windows.MessageBoxResult.No) return;
                using (var context = new departmentContext())
                {
                    try
                    {
                        context.Database.BeginTransaction();
                        context.Database.ExecuteSqlRaw("delete from composants  where composantid={0} ", MyCurrentItem.composantid);
                        context.Database.CommitTransaction();
                    }
                    catch (Exception ex)
                    {
                        context.Database.RollbackTransaction();
                    }

                }
                remplirgrid();
                
                
            }
            catch (Exception ex)
            {
            }
        }

        private void gridControl_SelectionChanged(object sender, GridSelectionChangedEventArgs e)
        {

        }

        /// <summary>
        /// The "as" cast gives null for anything that is not a composant, so MyCurrentItem is
        /// either a component row or null.
        /// </summary>
        private void gridControl_CurrentItemChanged(object sender, CurrentItemChangedEventArgs e)
        {
            try
            {
                if (gridControl.CurrentItem != null)
                    MyCurrentItem = gridControl.CurrentItem as composant;
                else
                    MyCurrentItem = null;
            }
            catch (Exception ex)
            {
            }
        }

        /// <summary>
        /// Suggests a unit cost for the chosen product according to mydbinit.modecout. Mode 0
        /// prefers pamp and mode 1 prefers dernachat, each only when above zero; otherwise, and for
        /// any other mode, it uses ht_achat less remise_achat percent. For example, 20 with a 10%
        /// discount gives 20 × 0.9 = 18.
        /// </summary>
        private void lookproduct_SelectedIndexChanged(object sender, System.Windows.RoutedEventArgs e)
        {
            try
            {
                if (lookproduct.SelectedIndex < 0) return;
                if (lookproduct.SelectedItem != null)
                {
                    decimal mycout = 0;

                    if (mydbinit.modecout == 0)
                        mycout = Selectedcomposant.pamp > 0 ? Selectedcomposant.pamp : Selectedcomposant.ht_achat * (1 - Selectedcomposant.remise_achat / 100);
                    else if (mydbinit.modecout == 1)
                        mycout = Selectedcomposant.dernachat > 0 ? Selectedcomposant.dernachat : Selectedcomposant.ht_achat * (1 - Selectedcomposant.remise_achat / 100);
                    else 
                        mycout = Selectedcomposant.ht_achat * (1 - Selectedcomposant.remise_achat / 100);

                    txtprixht.Value = mycout;

                    
                }
            }
            catch (Exception ex)
            {
            }

        }

       

        /// <summary>
        /// On a cost change, HT = cost × (1 + marge/100) and TTC = HT × (1 + (dcvente +
        /// fodecvente)/100) × (1 + tvavente/100). For example, a cost of 100 with a 25% margin
        /// gives HT 125; with rates 1, 0 and 19, TTC = 125 × 1.01 × 1.19 = 150.2375.
        /// </summary>
        private void txtcout_EditValueChanged(object sender, EditValueChangedEventArgs e)
        {
            try
            {
                if(currentcalc==true) return;
                currentcalc=true;

                txtventeht.Value=txtcout.Value * (1 + txtmarge.Value / 100);
                txtventettc.Value =txtventeht.Value* (1 + (myprod.dcvente + myprod.fodecvente) / 100) * (1 + myprod.tvavente / 100);
                currentcalc=false;
            }
            catch (Exception ex)
            {
                // The flag is cleared here as well, so a failed calculation does not block every
                // later recalculation.
                currentcalc = false;
            }
        }

        /// <summary>
        /// A margin change uses the same formulas as a cost change: HT from cost and margin, then
        /// TTC from HT.
        /// </summary>
        private void txtmarge_EditValueChanged(object sender, EditValueChangedEventArgs e)
        {
            try
            {
                if (currentcalc == true) return;
                currentcalc = true;

                txtventeht.Value = txtcout.Value * (1 + txtmarge.Value / 100);
                txtventettc.Value = txtventeht.Value * (1 + (myprod.dcvente + myprod.fodecvente) / 100) * (1 + myprod.tvavente / 100);
                currentcalc = false;
            }
            catch (Exception ex)
            {
                currentcalc = false;
            }
        }

        /// <summary>
        /// On an HT change, TTC is recomputed and the margin is derived back from the cost as (HT −
        /// cost) / cost × 100, for example (100 − 80) / 80 × 100 = 25. A cost of zero or less gives
        /// a margin of 0 instead of dividing.
        /// </summary>
        private void txtventeht_EditValueChanged(object sender, EditValueChangedEventArgs e)
        {
            try
            {
                if (currentcalc == true) return;
                currentcalc = true;


                txtventettc.Value = txtventeht.Value * (1 + (myprod.dcvente + myprod.fodecvente) / 100) * (1 + myprod.tvavente / 100);
                decimal mynvmg = txtcout.Value > 0 ? (txtventeht.Value - txtcout.Value) / txtcout.Value * 100 : 0;
                txtmarge.Value = mynvmg;

                currentcalc = false;
            }
            catch (Exception ex)
            {
                currentcalc = false;
            }
        }

        /// <summary>
        /// On a TTC change, HT is found by dividing out the same two factors used to build TTC, for
        /// example 150.2375 / (1.01 × 1.19) = 125. The margin is then derived from the cost as in
        /// the HT handler.
        /// </summary>
        private void txtventettc_EditValueChanged(object sender, EditValueChangedEventArgs e)
        {
            try
            {
                if (currentcalc == true) return;
                currentcalc = true;

                txtventeht.Value =  txtventettc.Value/((1 + (myprod.dcvente + myprod.fodecvente) / 100) * (1 + myprod.tvavente / 100));
                decimal mynvmg = txtcout.Value > 0 ? (txtventeht.Value - txtcout.Value) / txtcout.Value * 100 : 0;
                txtmarge.Value = mynvmg;

                currentcalc = false;

            }
            catch (Exception ex)
            {
                currentcalc = false;
            }
        }

        private void btprintcmp_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            try
            {
                // Prints the composition using the values currently in the boxes, which may differ
                // from what has been saved to the product.
                mycalcul.Printcomposition(myprod, Listecomposants,0, txtventeht.Value, txtventettc.Value, txtcout.Value, null, 0, 0);
            }
            catch (Exception)
            {

            }
        }
    }
}
