/*
 * Event handlers for a dialog that edits a product line, either as an inventory entry or as a
 * purchase or sale line with prices. Window_Loaded sets up the fields for the mode; an Mytypeid of
 * 99 means inventory. The four price editors (HT, TTC, discount, net TTC) recalculate one another
 * through the product's tax rates. They share the currentcalc flag so that values one handler
 * writes into another editor do not start a second recalculation. Grid handlers check the quantity
 * column and fill variants by row or for the whole grid.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;



using Microsoft.EntityFrameworkCore;
using Galvalia.Model;
using DevExpress.Xpf.Grid;
namespace Galvalia.Views;
/// <summary>
/// Logique d'interaction pour editmultiple2.xaml
/// </summary>
public partial class editmultiple2 : Window
{
    /// <summary>
    /// Cancels the dialog: a false DialogResult tells the caller that nothing was confirmed.
    /// </summary>
    private void Button_Click(object sender, RoutedEventArgs e)
    {
        this.DialogResult = false;
        this.Close();
    }

    private void Window_Loaded(object sender, RoutedEventArgs e)
    {
        try
        {
            // Mode 99 is the inventory case: the type lookup is locked, the allocation date is
            // shown and the price group is hidden.
            if (Mytypeid == 99)
            {
                looktype.IsEnabled = false;
               
                // je prends la date d'inventaire
                laffectation.Visibility = Visibility.Visible;
                // Reads the inventory detail for this document and product without tracking it. If
                // there is none, the date comes from Mydateouverture. Reading .Value on a null
                // value throws, and the catch below then ends setup without a message.
                var Mydetinv = mycontext.detinventaires.AsNoTracking().Where(x => x.inventaireid == Mydocumentid && x.produitid == Myproduitid).FirstOrDefault();
                if (Mydetinv != null)
                {
                    Mydateinventaire = Mydetinv.dateaffectaion;
                }
                else
                {
                    Mydateinventaire = Mydateouverture.Value;
                }
                txtdateaffectation.EditValue = Mydateinventaire;
                lgprix.Visibility = Visibility.Hidden;
            }
            else
            {
                laffectation.Visibility = Visibility.Hidden;
                // Prices are only shown, and only pre-filled, when adding a line.
                lgprix.Visibility = Isadd ? Visibility.Visible : Visibility.Hidden;
                if (Isadd && Myproduit != null)
                {
                    // remplir les valeurs de prix avec le produit si je suis en mode rajout
                    if (Isachat)
                    {
                        txtprixttcnet.Value = Myproduit.ttc_achat;
                        txtremise.Value = Myproduit.remise_achat;
                        // Rebuilds the gross TTC from the net price and the discount. For example,
                        // a net of 90 with a 10 % discount gives 90 / 0.9 = 100.
                        if (txtremise.Value > 0)
                            txtprixttc.Value = Myproduit.ttc_achat / (1 - (txtremise.Value / 100));
                        // HT = TTC / ((1 + (dc + fodec)/100) × (1 + tva/100)). For example, TTC
                        // 119 with dc + fodec = 0 and tva 19 gives 100.
                        decimal prixht = txtprixttc.Value / ((1 + ((Myproduit.dcachat + Myproduit.fodecachat) / 100)) * (1 + (Myproduit.tvaachat / 100)));
                        txtprixht.Value = prixht;
                    }
                    else
                    {
                        txtprixttc.Value = Myproduit.ttc_vente;
                        decimal prixht = txtprixttc.Value / ((1 + ((Myproduit.dcvente + Myproduit.fodecvente) / 100)) * (1 + (Myproduit.tvavente / 100)));
                        txtprixht.Value = prixht;
                        // For sales the product has no discount, so net TTC starts equal to TTC.
                        txtprixttcnet.Value = txtprixttc.Value;
                    }
                }
            }
        }
        catch (Exception )
        {
        }
    }

    private void Window_KeyDown(object sender, KeyEventArgs e)
    {
        try
        {
            if (e.Key == Key.Enter)
            {
                TraversalRequest tRequest = new TraversalRequest(
            FocusNavigationDirection.Next);
                UIElement keyboardFocus = Keyboard.FocusedElement as UIElement;
                if (keyboardFocus != null)
                {
                    keyboardFocus.MoveFocus(tRequest);
                }
                // Marking the key handled stops Enter from going on to any other handler after it
                // has moved focus to the next control.
                e.Handled = true;


            }
        }
        catch (Exception)
        {
        }
    }

    private void mychkretenue_Checked(object sender, RoutedEventArgs e)
    {

    }

    private void Button_GotFocus(object sender, RoutedEventArgs e)
    {
        // Highlights the button while it has focus. Button_LostFocus puts back the normal dark
        // blue.
        mybutton.Background = System.Windows.Media.Brushes.LimeGreen;
    }

    private void Button_LostFocus(object sender, RoutedEventArgs e)
    {
        BrushConverter bc = new BrushConverter();

        mybutton.Background = (Brush)bc.ConvertFrom("#253a51");
    }

    private void Button_Click_2(object sender, RoutedEventArgs e)
    {
        try
        {
            KeyboardManager.LaunchOnScreenKeyboard();
        }
        catch (Exception)
        {
        }
    }

    private void griddynamique_Loaded(object sender, RoutedEventArgs e)
    {

    }

    private void looktype_SelectedIndexChanged(object sender, RoutedEventArgs e)
    {
        try
        {
            // The selected index is stored as the mode. Variants are only rebuilt once isloaded is
            // set, so selection changes made during setup do not trigger a rebuild.
            modeid = looktype.SelectedIndex;
            if (isloaded)
                remplir_declinaisons();

        }
        catch (Exception)
        {
        }
    }

    private void TableView_ValidateCell(object sender, GridCellValidationEventArgs e)
    {
        try
        {
            // Only the qtetrans column is checked; edits to other columns pass unchecked.
            if (e.Column.FieldName != "qtetrans")
                return;
            bool valid = false;
            try
            {
                if (e.Value != null)
                {
                    decimal v;
                    // A value is valid only if it is not null, its text parses as a decimal and it
                    // is zero or more. For example, "5" is accepted, while "-1", "abc" and null
                    // are rejected.
                    valid = decimal.TryParse(e.Value.ToString(), out v);
                    e.IsValid = valid && v >= 0;
                }
                else
                    e.IsValid = false;
            }
            catch (Exception)
            {
                e.IsValid = false;
            }
        }
        catch (Exception)
        {
        }
    }

    private void bremplir_Click(object sender, RoutedEventArgs e)
    {
        try
        {
            Affectdeclinaison();
        }
        catch (Exception)
        {
        }
    }

    private void bremplirrow_Click(object sender, RoutedEventArgs e)
    {
        try
        {
            // The row is dynamic, so couleurid is looked up at run time. A row without that member
            // throws, and the catch below swallows it.
            dynamic currentrow = griddynamique.CurrentItem;
            if (currentrow != null)
                this.Affectcouleurdeclinaison(currentrow.couleurid);

        }
        catch (Exception)
        {
        }
    }

    private void bremplircolumn_Click(object sender, RoutedEventArgs e)
    {
        try
        {
            var allrows=griddynamique.VisibleItems;
            if (allrows != null)
            {
                int count = allrows.Count;
            }
        }
        catch (Exception)
        {
        }
    }
    // -------------------- calcul prixs
    private void txtprixht_EditValueChanged(object sender, DevExpress.Xpf.Editors.EditValueChangedEventArgs e)
    {
        try
        {
            // Reentrancy guard: values written here raise the other editors' change events, and
            // those return at once while the flag is set.
            if (currentcalc) return;
            currentcalc = true;
            if (Isachat)
            {
                // TTC = HT × (1 + (dc + fodec)/100) × (1 + tva/100). For example, HT 100, dc +
                // fodec = 1 and tva 19 give 100 × 1.01 × 1.19 = 120.19.
                txtprixttc.Value = txtprixht.Value * (1 + ((Myproduit.dcachat + Myproduit.fodecachat) / 100)) *
            (1 + (Myproduit.tvaachat / 100));
            }
            else
            {
                txtprixttc.Value = txtprixht.Value * (1 + ((Myproduit.dcvente + Myproduit.fodecvente) / 100)) *
          (1 + (Myproduit.tvavente / 100));
            }
            // The net is then taken from the new TTC. For example, with a 10 % discount, 120.19
            // becomes 108.171.
            txtprixttcnet.Value = txtprixttc.Value * (1 - (txtremise.Value / 100));
            currentcalc = false;
        }
        catch (Exception)
        {
            // The flag is cleared on failure as well, for example when Myproduit is null.
            // Otherwise every price handler would stay blocked.
            currentcalc = false;
        }
    }

    private void txtprixttc_EditValueChanged(object sender, DevExpress.Xpf.Editors.EditValueChangedEventArgs e)
    {
        try
        {
            if (currentcalc) return;
            currentcalc = true;
            if (Isachat)
            {
                // This is the inverse of the HT-to-TTC formula. After the division the variable
                // prixht is reused to hold the net TTC.
                decimal prixht = txtprixttc.Value / ((1 + ((Myproduit.dcachat + Myproduit.fodecachat) / 100)) * (1 + (Myproduit.tvaachat / 100)));
                txtprixht.Value = prixht;
                prixht = txtprixttc.Value * (1 - (txtremise.Value / 100));
                txtprixttcnet.Value = prixht;
            }
            else
            {
                decimal prixht = txtprixttc.Value / ((1 + ((Myproduit.dcvente + Myproduit.fodecvente) / 100)) * (1 + (Myproduit.tvavente / 100)));
                txtprixht.Value = prixht;
                prixht = txtprixttc.Value * (1 - (txtremise.Value / 100));
                txtprixttcnet.Value = prixht;
            }
            currentcalc = false;
        }
        catch (Exception)
        {
            currentcalc = false;
        }
    }

    private void txtprixttcnet_EditValueChanged(object sender, DevExpress.Xpf.Editors.EditValueChangedEventArgs e)
    {
        try
        {
            if (currentcalc) return;
            currentcalc = true;
            // With a gross TTC set, a new net changes the discount instead. For example, TTC 100
            // and net 90 give (1 − 0.9) × 100 = 10 %.
            if (txtprixttc.Value > 0)
            {

                txtremise.Value = (1 - (txtprixttcnet.Value / txtprixttc.Value)) * 100;

            }
            else if (txtprixttcnet.Value > 0)
            {
                // With no gross TTC, the net becomes the TTC and HT is taken back from it. The
                // discount is left as it is.
                txtprixttc.Value = txtprixttcnet.Value;
                if (Isachat)
                {
                    decimal prixht = txtprixttc.Value / ((1 + ((Myproduit.dcachat + Myproduit.fodecachat) / 100)) * (1 + (Myproduit.tvaachat / 100)));
                    txtprixht.Value = prixht;
                }
                else
                {
                    decimal prixht = txtprixttc.Value / ((1 + ((Myproduit.dcvente + Myproduit.fodecvente) / 100)) * (1 + (Myproduit.tvavente / 100)));
                    txtprixht.Value = prixht;
                }
            }
            currentcalc = false;
        }
        catch (Exception)
        {
            currentcalc = false;
        }
    }

    private void txtremise_EditValueChanged(object sender, DevExpress.Xpf.Editors.EditValueChangedEventArgs e)
    {
        try
        {
            if (currentcalc) return;
            currentcalc = true;
            // Changing the discount only recomputes the net from the current TTC. HT and TTC stay
            // unchanged.
            decimal prixttcnet = txtprixttc.Value * (1 - (txtremise.Value / 100));
            txtprixttcnet.Value = prixttcnet;
            currentcalc = false;
        }
        catch (Exception)
        {
            currentcalc = false;
        }
    }

    private void griddet_PreviewKeyDown(object sender, KeyEventArgs e)
    {
        try
        {
            // The sender must be the grid. A cast failure is swallowed, and Enter then moves the
            // grid's focus to its next cell.
            var grid = (GridControl)sender;
            if (e.Key == Key.Enter)
            {
                grid.View.MoveNextCell();
             
            }
           
          
            
        }
        catch (Exception )
        {
        }

    }
}
