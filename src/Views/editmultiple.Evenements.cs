/*
 * Event handlers for a window that edits a product's prices and a grid of variants. Four price
 * editors (excluding-tax, including-tax, net and discount) recompute one another from the
 * product's duty and tax rates. Purchase or sale rates are chosen by Isachat. A shared currentcalc
 * flag stops the change events that a handler raises itself from running the sums again. The grid
 * handlers check numeric cells and pass the current row's couleurid or the current column's field
 * name to fill routines.
 */
using DevExpress.Xpf.Core;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Galvalia.Views
{
    /// <summary>
    /// Logique d'interaction pour editmultiple.xaml
    /// </summary>
    public partial class editmultiple : Window
    {
        private void Button_Click(object sender, RoutedEventArgs e)
        {
            // Closing with a false result tells the caller of ShowDialog that the edit was
            // cancelled.
            DialogResult = false;
            Close();
        }
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
        }
        private void Window_KeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            try
            {
                // Enter acts like Tab here: focus moves to the next element in traversal order.
                if (e.Key == System.Windows.Input.Key.Enter)
                {
                    TraversalRequest request = new TraversalRequest(FocusNavigationDirection.Next);
                    UIElement elementWithFocus = Keyboard.FocusedElement as UIElement;
                    if (elementWithFocus != null)
                    {
                        elementWithFocus.MoveFocus(request);
                    }
                    // Enter is marked handled even when nothing had focus, so handlers later on
                    // the route do not also act on the key.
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
            // Green shows that mybutton has keyboard focus, which helps when moving around with
            // Enter.
            mybutton.Background = System.Windows.Media.Brushes.LimeGreen;
        }

        private void Button_LostFocus(object sender, RoutedEventArgs e)
        {
            // When focus leaves, the button goes back to the fixed hex colour given as a string.
            mybutton.Background = (System.Windows.Media.SolidColorBrush)new System.Windows.Media.BrushConverter().ConvertFrom("#253a51");
        }

        private void Button_Click_2(object sender, RoutedEventArgs e)
        {
            try
            {
                // If the on-screen keyboard fails to start, the exception is swallowed and the
                // window stays usable.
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
                // The chosen index is always kept in modeid, but the variants are only rebuilt
                // once isloaded is true.
                modeid = looktype.SelectedIndex;
                if (isloaded)
                    remplir_declinaisons();
            }
            catch (Exception)
            {
            }
        }

        private void TableView_ValidateCell(object sender, DevExpress.Xpf.Grid.GridCellValidationEventArgs e)
        {
            try
            {
                // The three colour columns are skipped, so their validity is left as the grid's
                // default.
                if (e.Column.FieldName == "couleurid" || e.Column.FieldName == "couleur" || e.Column.FieldName == "couleurcode")
                    return;
                bool result = false;
                try
                {
                    if (e.Value != null)
                    {
                        decimal t = 0;
                        result = decimal.TryParse(e.Value.ToString(), out t);
                        // A value must parse as a decimal. It must also be zero or more unless
                        // Mytypeid is 99. For example, "-3" fails for other types, and "abc" or a
                        // null value always fails.
                        if (Mytypeid == 99) e.IsValid = result; else e.IsValid = result && t >= 0;
                    }
                    else e.IsValid = false;
                }
                catch (Exception) { e.IsValid = false; }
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
                // The current item is read dynamically, so a row without a couleurid property
                // throws, and that exception is swallowed.
                dynamic row = griddynamique.CurrentItem;
                if (row != null)
                    Affectcouleurdeclinaison(row.couleurid);
            }
            catch (Exception)
            {
            }
        }

        private void bremplircolumn_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                var column = griddynamique.CurrentColumn;
                if (column != null)
                {
                    string myfieldname = column.FieldName;
                    Affecttailledeclinaison(myfieldname);
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Supplies the duty and tax percentages for every price sum. If it is null, each price
        /// handler throws and ends in its catch.
        /// </summary>
        private Model.produitsview Myproduit { get; set; }

        private void txtprixht_EditValueChanged(object sender, DevExpress.Xpf.Editors.EditValueChangedEventArgs e)
        {
            try
            {
                // The guard stops the assignments below from re-entering this handler through the
                // other editors' change events. It must be cleared on every exit, which is why the
                // catch resets it.
                if (currentcalc) return;
                currentcalc = true;
                if (Isachat)
                {
                    txtprixttc.Value = Math.Round(txtprixht.Value * (1 + (Myproduit.dcachat + Myproduit.fodecachat) / 100) * (1 + Myproduit.tvaachat / 100), 6);
                }
                else
                {
                    // With sale rates of dc 1, fodec 1 and tva 19, an excluding-tax price of 100
                    // gives 100 × 1.02 × 1.19 = 121.38. Sale prices are rounded to 3 decimals and
                    // purchase prices to 6.
                    txtprixttc.Value = Math.Round(txtprixht.Value * (1 + (Myproduit.dcvente + Myproduit.fodecvente) / 100) * (1 + Myproduit.tvavente / 100), 3);
                }
                // Net applies the discount to the including-tax price: 121.38 with a 10% discount
                // gives 109.242.
                decimal m = Math.Round(txtprixttc.Value * (1 - txtremise.Value / 100), 6);
                txtprixttcnet.Value = m;
                currentcalc = false;
            }
            catch (Exception)
            {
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
                    // This reverses the forward sum by dividing by the same combined factor:
                    // 121.38 / (1.02 × 1.19) gives back 100.
                    decimal num = txtprixttc.Value / ((1 + (Myproduit.dcachat + Myproduit.fodecachat) / 100) * (1 + Myproduit.tvaachat / 100));
                    txtprixht.Value = Math.Round(num, 6);
                    num = Math.Round(txtprixttc.Value * (1 - txtremise.Value / 100), 6);
                    txtprixttcnet.Value = num;
                }
                else
                {
                    decimal num = txtprixttc.Value / ((1 + (Myproduit.dcvente + Myproduit.fodecvente) / 100) * (1 + Myproduit.tvavente / 100));
                    txtprixht.Value = Math.Round(num, 6);
                    num = Math.Round(txtprixttc.Value * (1 - txtremise.Value / 100), 6);
                    txtprixttcnet.Value = num;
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
                // A net below the including-tax price turns into a discount percentage. For
                // example, 109.242 against 121.38 gives (1 − 0.9) × 100 = 10.
                if (Math.Round(txtprixttc.Value, 6) > Math.Round(txtprixttcnet.Value, 6))
                {
                    txtremise.Value = Math.Round((1 - (txtprixttcnet.Value / txtprixttc.Value)) * 100, 6);
                }
                else if (txtprixttcnet.Value >= 0)
                {
                    // A net equal to or above the including-tax price becomes the new
                    // including-tax price with no discount, and the excluding-tax price is then
                    // recomputed from it.
                    txtremise.Value = 0;
                    txtprixttc.Value = txtprixttcnet.Value;
                    if (Isachat)
                    {
                        decimal num = txtprixttc.Value / ((1 + (Myproduit.dcachat + Myproduit.fodecachat) / 100) * (1 + Myproduit.tvaachat / 100));
                        txtprixht.Value = Math.Round(num, 6);
                    }
                    else
                    {
                        decimal num = txtprixttc.Value / ((1 + (Myproduit.dcvente + Myproduit.fodecvente) / 100) * (1 + Myproduit.tvavente / 100));
                        txtprixht.Value = Math.Round(num, 6);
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

                // Only the net changes here. The including-tax price stays as it is, and the
                // result is rounded to 6 decimals.
                decimal m = txtprixttc.Value * (1 - txtremise.Value / 100);
                txtprixttcnet.Value = Math.Round(m, 6);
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
                // The sender is cast to a grid control, so attaching this handler to any other
                // element throws, and that exception is swallowed.
                DevExpress.Xpf.Grid.GridControl gc = (DevExpress.Xpf.Grid.GridControl)sender;
                // Enter moves to the next grid cell. The event is not marked handled, so the key
                // keeps travelling along its route.
                if (e.Key == Key.Enter)
                    gc.View.MoveNextCell();
            }
            catch (Exception)
            {
            }
        }
    }
}
