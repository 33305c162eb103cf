/*
 * Handles product entry and keyboard shortcuts for a sales-document line editor, and recalculates
 * the pending line Row0 whenever one of its quantity, price, discount or total fields is edited. A
 * product arrives either from the search window or from the reference box, and both paths end in
 * setproduitbycode. Search opens produitshowView, and Produitshow_Closed hands the chosen product
 * to setproduct. changevaluerow0 rewrites the fields of Row0 that depend on the edited one, then
 * affectrow0tospinedit copies Row0 back into the tagged spin editors. Both raise the shared flag
 * currentcalcrow0 while they run and clear it when they finish. Most handlers here swallow any
 * exception silently.
 */
using DevExpress.Xpf.Core;
using DevExpress.Xpf.Editors;
using Galvalia.Model;
using Galvalia.ViewModels;
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Galvalia.Views
{
    /// <summary>
    /// Logique d'interaction pour framedetvente.xaml
    /// </summary>
    public partial class framedetvente : System.Windows.Controls.UserControl, INotifyPropertyChanged
    {
        private long? Ancienprodid { get;  set; }
        private long Mydocumentid { get;  set; }

        private DateTime Mydocumentdate { get;  set; }
        private long Mydocumentnumero { get;  set; }

        /// <summary>
        /// Accepts either a long product id or an object exposing produitid; both are turned into a
        /// string for setproduitbycode. A null argument matches neither branch, so no product is
        /// looked up, but focucednewrow has still run.
        /// </summary>
        public void setproduct(dynamic prodselected)
        {
            try
            {
                focucednewrow();
                if(prodselected is long)
                    setproduitbycode(prodselected.ToString());
                else if(prodselected!=null)
                    setproduitbycode(prodselected.produitid.ToString());

                  // Focus moves only when Myproduitid is non-null after the lookup, so a failed
                  // lookup leaves focus where it was.
                  if(Myproduitid != null)
                {
                     // A null name makes FindChild return the first SpinEdit it meets under
                     // dynamicInputPanel, so panel layout order decides which editor gets focus.
                     SpinEdit spinEdit = MahApps.Metro.Controls.TreeHelper.FindChild<DevExpress.Xpf.Editors.SpinEdit>(dynamicInputPanel, null);
                     if (spinEdit != null)
                     {
                          spinEdit.Focus();
                     }
                 }


            }
            catch (Exception)
            { }
        }
        private void btsearch_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            try
            {
                Search();
            }
            catch (Exception)
            {
            }
        }

        private void btsearch_KeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
         
        }

        /// <summary>
        /// Enter acts as Tab. Ctrl shortcuts work only in edit mode, while the function keys are
        /// checked without Ctrl.
        /// </summary>
        private void view_PreviewKeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            try
            {
                if (e.Key == System.Windows.Input.Key.Enter)
                {
                    TraversalRequest request =
                    new TraversalRequest(FocusNavigationDirection.Next);
                    if (Keyboard.FocusedElement is UIElement keyboardFocus)
                        keyboardFocus.MoveFocus(request);
                    // tell the window not to handle the keydown,enter,as it's handled.
                    e.Handled = true;
                    return;
                }
                // When Isedit is true, every key pressed with Ctrl held is marked handled, even if
                // it is neither P nor F, so no other Ctrl shortcut reaches the grid or window.
                if ((Keyboard.Modifiers & ModifierKeys.Control) == ModifierKeys.Control)
                {
                    if (Isedit)
                    {
                        e.Handled = true;
                        if (Keyboard.IsKeyDown(Key.P))
                        {
                            // The document type chooses the report printed by Ctrl+P: type 2
                            // prints etat_bl and type 6 prints etat_avoir. Any type other than 2,
                            // 3, 5 and 6 prints nothing.
                            switch (Mytypeid)
                            {
                                case 2:
                                    MyDataContext.MyPrint("etat_bl");
                                    break;
                                case 3:
                                    MyDataContext.MyPrint("cfacture");
                                    break;
                                case 5:
                                    MyDataContext.MyPrint("etat_cbr");
                                    break;
                                case 6:
                                    MyDataContext.MyPrint("etat_avoir");
                                    break;
                                 default:
                                    break;
                            }
                        }
                        else if (Keyboard.IsKeyDown(Key.F))
                        {
                            Search();
                        }
                    }
                }
                else
                {
                    // This branch gets keys pressed without Ctrl, including Shift combinations,
                    // since only the Ctrl bit is tested above.
                    switch (e.Key)
                    {
                        case Key.F2:
                            if (Isedit)
                            {
                                e.Handled = true;
                                if (Keyboard.IsKeyDown(Key.F2))
                                {
                                    Search();
                                }
                            }
                            break;
                        case Key.F5:
                            // F5 saves whether or not Isedit is set and leaves e.Handled false, so
                            // the key keeps routing.
                            MyDataContext.Save();
                            break;
                        case Key.F6:
                            // F6 prints only for type 2. Type 3 is an explicit no-op, the same as
                            // the default.
                            switch (Mytypeid)
                            {
                                case 3:
                                    break;
                                case 2:
                                    MyDataContext.MyPrint("etat_blsortie");
                                    break;
                             default:
                                    break;
                            }
                            break;
                        case Key.F3:
                            // F3 prints the ticket report only for type 2.
                            switch (Mytypeid)
                            {
                                case 2:
                                    MyDataContext.MyPrint("etat_ticket");
                                    break;
                                case 3:
                                    break;
                             default:
                                    break;
                            }
                            break;
                    }
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Non-empty text is looked up as a product code. Null or empty text clears Myproduitid, so
        /// later steps such as the focus jump in setproduct see no product.
        /// </summary>
        private void txtreference_EditValueChanged(object sender, EditValueChangedEventArgs e)
        {
            try
            {
                if (e.NewValue != null)
                {
                    string code = e.NewValue.ToString();
                    if (!string.IsNullOrEmpty(code))
                    {
                        setproduitbycode(code);
                    }
                    else
                    {
                        Myproduitid = null;
                    }
                }
                else
                {
                    Myproduitid = null;
                }
            }
            catch (Exception)
            {
            }
        }
        /// <summary>
        /// Writes one edited field into Row0 and recomputes the fields derived from it. The tax
        /// factor k = (1 + (dc + fodec)/100) * (1 + tva/100) converts between HT and TTC. For
        /// example, dc 0, fodec 1 and tva 19 give k = 1.01 * 1.19 = 1.2019. A field name not listed
        /// leaves Row0 as it is but still refreshes the editors. A zero qte makes any division by
        /// qte throw; the catch then leaves Row0 partly updated and skips the editor refresh.
        /// </summary>
        void changevaluerow0(string FieldName, decimal FieldValue)
        {
            try
            {
                // With no pending row there is nothing to compute, so the flag is cleared and the
                // method returns.
                if (Row0 == null)
                {
                    currentcalcrow0 = false;
                    return;
                }
                // The flag stays true through the whole recalculation and is only reset at the
                // end, outside the try, so it is cleared even when a step throws.
                currentcalcrow0 = true;
                var rowvalue = FieldValue;
                switch (FieldName)
                {
                    // Only totalht is derived here; any other dependent fields are left to
                    // calculprix.
                    case "qte":
                        Row0.qte = rowvalue;

                        Row0.totalht = Row0.qte * Row0.prixht;
                        calculprix(Row0, FieldName, rowvalue);
                        break;
                    case "prixht":
                        Row0.prixht = rowvalue;
                        Row0.totalht = Row0.qte * Row0.prixht;
                        // Gross TTC price from HT: prixht 100 with k 1.2019 gives prixttc 120.19.
                        Row0.prixttc = Row0.prixht * (1 + (Row0.dc + Row0.fodec) / 100) * (1 + Row0.tva / 100);
                        calculprix(Row0, FieldName, rowvalue);
                        break;
                    case "remise":
                        Row0.remise = rowvalue;
                        calculprix(Row0, FieldName, rowvalue);
                        break;
                    case "remise2":
                        Row0.remise2 = rowvalue;
                        calculprix(Row0, FieldName, rowvalue);
                        break;
                    case "remise3":
                        Row0.remise3 = rowvalue;
                        calculprix(Row0, FieldName, rowvalue);
                        break;
                    case "totalht":
                        Row0.totalht = rowvalue;
                        // The total drives the unit price back through qte: totalht 250 with qte 5
                        // gives prixht 50, then prixttc = 50 * k.
                        Row0.prixht = Row0.totalht / Row0.qte;
                        Row0.prixttc = Row0.prixht * (1 + (Row0.dc + Row0.fodec) / 100) * (1 + Row0.tva / 100);
                        calculprix(Row0, FieldName, rowvalue);
                        break;
                    case "prixttc":
                        Row0.prixttc = rowvalue;
                        // The total is built from the unit price and then divided back, which for
                        // a nonzero qte gives the same prixttc. totalht is then totalttc / k.
                        Row0.totalttc = rowvalue * Row0.qte;
                        Row0.prixttc = Row0.totalttc / Row0.qte;
                        Row0.totalht = Row0.totalttc / ((1 + (Row0.dc + Row0.fodec) / 100) * (1 + Row0.tva / 100));
                        Row0.prixht = Row0.totalht / Row0.qte;
                        calculprix(Row0, FieldName, rowvalue);
                        break;
                    case "totalttc":
                        Row0.totalttc = rowvalue;
                        Row0.prixttc = Row0.totalttc / Row0.qte;
                        Row0.totalht = Row0.totalttc / ((1 + (Row0.dc + Row0.fodec) / 100) * (1 + Row0.tva / 100));
                        Row0.prixht = Row0.totalht / Row0.qte;
                        calculprix(Row0, FieldName, rowvalue);
                        break;
                    // An entered net price is compared with the gross total. If net exceeds gross,
                    // or gross is zero, the gross values are raised to the net and all discounts
                    // are zeroed. Otherwise the gap becomes remise. calculprix is not called in
                    // these cases.
                    case "prixttcnet":
                        Row0.prixttcnet = rowvalue;

                        Row0.totalttcnet = rowvalue * Row0.qte;
                        Row0.totalhtnet = Row0.totalttcnet / ((1 + (Row0.dc + Row0.fodec) / 100) * (1 + Row0.tva / 100));
                        if (Row0.totalttc < Row0.totalttcnet)
                        {
                            Row0.totalttc = Row0.totalttcnet;
                            Row0.prixttc = Row0.totalttcnet / Row0.qte;
                            Row0.remise = 0;
                            Row0.remise2 = 0;
                            Row0.remise3 = 0;
                            Row0.totalht = Row0.totalttc / ((1 + (Row0.dc + Row0.fodec) / 100) * (1 + Row0.tva / 100));
                            Row0.prixht = Row0.totalht / Row0.qte;
                        }
                        else
                        {
                            if (Row0.totalttc == 0)
                            {
                                Row0.remise = 0;
                                Row0.totalttc = Row0.totalttcnet;
                                Row0.prixttc = Row0.totalttcnet / Row0.qte;
                                Row0.remise = 0;
                                Row0.remise2 = 0;
                                Row0.remise3 = 0;
                                Row0.totalht = Row0.totalttc / ((1 + (Row0.dc + Row0.fodec) / 100) * (1 + Row0.tva / 100));
                                Row0.prixht = Row0.totalht / Row0.qte;
                            }
                            else
                            {
                                // The whole discount goes into remise, and remise2 and remise3 are
                                // zeroed. With totalttc 200 and totalttcnet 150, remise = (1 -
                                // 0.75) * 100 = 25.
                                Row0.remise = ((1 - Row0.totalttcnet / Row0.totalttc) * 100);
                                Row0.remise2 = 0;
                                Row0.remise3 = 0;
                            }
                        }

                        break;
                    // Same rules as prixttcnet, but starting from the net total: prixttcnet =
                    // totalttcnet / qte.
                    case "totalttcnet":
                        Row0.totalttcnet = rowvalue;
                        Row0.prixttcnet = Row0.totalttcnet / Row0.qte;
                        Row0.totalhtnet = Row0.totalttcnet / ((1 + (Row0.dc + Row0.fodec) / 100) * (1 + Row0.tva / 100));
                        if (Row0.totalttc < Row0.totalttcnet)
                        {
                            Row0.totalttc = Row0.totalttcnet;
                            Row0.prixttc = Row0.totalttcnet / Row0.qte;
                            Row0.remise = 0;
                            Row0.remise2 = 0;
                            Row0.remise3 = 0;
                            Row0.totalht = Row0.totalttc / ((1 + (Row0.dc + Row0.fodec) / 100) * (1 + Row0.tva / 100));
                            Row0.prixht = Row0.totalht / Row0.qte;
                        }
                        else
                        {
                            if (Row0.totalttc == 0)
                            {
                                Row0.remise = 0;
                                Row0.totalttc = Row0.totalttcnet;
                                Row0.prixttc = Row0.totalttcnet / Row0.qte;
                                Row0.remise = 0;
                                Row0.remise2 = 0;
                                Row0.remise3 = 0;
                                Row0.totalht = Row0.totalttc / ((1 + (Row0.dc + Row0.fodec) / 100) * (1 + Row0.tva / 100));
                                Row0.prixht = Row0.totalht / Row0.qte;
                            }
                            else
                            {
                                Row0.remise = ((1 - Row0.totalttcnet / Row0.totalttc) * 100);
                                Row0.remise2 = 0;
                                Row0.remise3 = 0;
                            }
                        }
                        break;
                    // The net HT total is compared with totalht instead of the TTC totals. The TTC
                    // side is derived by multiplying by k.
                    case "totalhtnet":
                        Row0.totalhtnet = rowvalue;
                        Row0.totalttcnet = Row0.totalhtnet * (1 + (Row0.dc + Row0.fodec) / 100) * (1 + Row0.tva / 100);
                        Row0.prixttcnet = Row0.totalttcnet / Row0.qte;
                        
                        // When net exceeds gross, the gross HT and TTC values take the net values
                        // and all discounts are zeroed.
                        if (Row0.totalht < Row0.totalhtnet)
                        {
                            Row0.totalttc = Row0.totalttcnet;
                            Row0.prixttc = Row0.totalttcnet / Row0.qte;
                            Row0.remise = 0;
                            Row0.remise2 = 0;
                            Row0.remise3 = 0;

                            Row0.totalht = Row0.totalhtnet;
                            Row0.prixht = Row0.totalht / Row0.qte;
                        }
                        else
                        {
                            if (Row0.totalht == 0)
                            {
                                Row0.totalht = Row0.totalhtnet;
                                Row0.prixht = Row0.totalht / Row0.qte;
                                Row0.totalttc = Row0.totalttcnet;
                                Row0.prixttc = Row0.totalttcnet / Row0.qte;

                                Row0.remise = 0;
                                Row0.remise2 = 0;
                                Row0.remise3 = 0;
                            }
                            else
                            {
                                // With totalht 100 and totalhtnet 90, remise = (1 - 0.9) * 100 =
                                // 10.
                                Row0.remise = ((1 - Row0.totalhtnet / Row0.totalht) * 100);
                                Row0.remise2 = 0;
                                Row0.remise3 = 0;
                            }
                        }


                        break;

                }
                // Runs after every field case, listed or not, so the editors always show the
                // recomputed Row0.
                affectrow0tospinedit();
            }
            catch (Exception)
            {
            }

            currentcalcrow0 = false;
        }

        /// <summary>
        /// Walks layoutItems and, for each item tagged "lb_" plus a field name, puts Row0's value
        /// of that field into the item's SpinEdit. The SpinEdit's own Tag must equal that field
        /// name, as with item tag "lb_prixht" and editor tag "prixht". A SpinEdit with a null Tag,
        /// or a null Row0, throws inside the try and stops the remaining items from being updated.
        /// </summary>
        private void affectrow0tospinedit()
        {
            try
            {
                currentcalcrow0 = true;
                foreach (var item in this.layoutItems)
                {
                    if (item.Tag != null && item.Tag.ToString().StartsWith("lb_"))
                    {
                        // Replace removes every "lb_" in the tag, not just the leading one.
                        var fieldname = item.Tag.ToString().Replace("lb_", "");
                        if (item.Content is SpinEdit)
                        {
                            SpinEdit sie = item.Content as SpinEdit;
                            if (sie.Tag.ToString() == fieldname)
                                sie.EditValue = Row0.GetValue(fieldname);
                        }
                    }
                }

            }
            catch (Exception)
            {
            }
            // Cleared after the loop, outside the try, so a caught exception still resets the
            // flag.
            currentcalcrow0 = false;
        }

        private void txtdescription_Button_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                editdescription(true);
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// PropertyChanged is raised only when the value actually changes. Search passes this site
        /// id to the product search window.
        /// </summary>
        public int Mysiteid
        {
            get => _Mysiteid;
            set
            {
                if (_Mysiteid == value)
                    return;
                _Mysiteid = value;
                RaisePropertyChanged("Mysiteid");
            }
        }

        /// <summary>
        /// Unlike the other handlers, a failure to open the search window is reported to the user
        /// in a message box.
        /// </summary>
        void Search()
        {
            try
            {
                focucednewrow();
                // The search window gets this control back, and on close Produitshow_Closed passes the
                // chosen product to setproduct.
                var searchw = new produitshowView(this,0, Mysiteid);
                // Subscribing to Closed before the window is shown ensures the selection made in
                // it comes back here.
                searchw.Closed += Produitshow_Closed;
                mydbinit.Showwindow(searchw);

            }
            catch (Exception ex)
            {
                DXMessageBox.Show(ex.Message);
            }
        }
        /// <summary>
        /// Only a DialogResult of true applies SelectedProduct; cancelling leaves the current
        /// product as it is. If the sender is not a produitshowView, w is null and the resulting
        /// exception is swallowed.
        /// </summary>
        private void Produitshow_Closed(object sender, EventArgs e)
        {
            try
            {
                var w = sender as produitshowView;
                if (w.DialogResult == true)
                {
                    setproduct(w.SelectedProduct);
                }
            }
            catch (Exception)
            {
            }
        }
    }
}
