/*
 * Drives the entry row of a detail grid in this user control. Keyboard shortcuts in the grid view
 * trigger product search, save and printing, and the product search window hands its chosen
 * product back through its Closed event. Row0, the pending detail line, is recalculated by
 * changevaluerow0 whenever one of its quantity, price, discount or total fields is set, with
 * calculprix deriving the net and tax-inclusive figures. affectrow0tospinedit then copies the
 * results into the spin editors tagged in the layout, and the currentcalcrow0 flag is raised
 * during these writes and lowered when they end. focucednewrow resets Row0 and picks the editor
 * that gets focus, and editdescription edits the descriptions of either a grid row or Row0 in a
 * modal dialog.
 */
using DevExpress.Xpf.Core;
using System;
using Galvalia.ViewModels;
using System.Windows;
using System.Windows.Input;
using DevExpress.Xpf.Editors;
using System.Web;
using DevExpress.Xpf.Editors.Settings;
using System.Linq;
using DevExpress.Xpf.Grid;
using MahApps.Metro.Controls;
using System.Windows.Controls;
using Galvalia.Model;

namespace Galvalia.Views
{
    /// <summary>
    /// Logique d'interaction pour framedetachat.xaml
    /// </summary>
    public partial class framedetachat : UserControl
    {
        /// <summary>
        /// Opens the product search window for the entry row; any exception escaping Search is
        /// swallowed here.
        /// </summary>
        private void btsearch_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                Search();
            }
            catch (Exception)
            {
            }
        }
        private void btsearch_KeyDown(object sender, KeyEventArgs e)
        {
        }
        private void view_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            try
            {

                // Enter moves keyboard focus to the next element and is marked handled, so the
                // grid does not also act on it in this preview stage.
                if (e.Key == Key.Enter)
                {
                    var request = new System.Windows.Input.TraversalRequest(System.Windows.Input.FocusNavigationDirection.Next);
                    if (Keyboard.FocusedElement is System.Windows.UIElement keyboardFocus)
                        keyboardFocus.MoveFocus(request);
                    e.Handled = true;
                }
                else
                    if ((Keyboard.Modifiers & ModifierKeys.Control) == ModifierKeys.Control)
                {

                    // Control shortcuts work only in edit mode. The Control branch is tested
                    // before the function keys, so a function key pressed with Control held, such
                    // as Ctrl+F5, lands here and never reaches the save or print branches below.
                    if (Isedit)
                    {

                        if (Keyboard.IsKeyDown(Key.P))
                        {
                            e.Handled = true;
                            // Ctrl+P picks the report by document type: Facture prints etat_bl,
                            // AVOIR prints cfacture, and any other type prints nothing though the
                            // key is still marked handled.
                            switch (Mytypeid)
                            {
                                case (int)Documents_types.Facture:
                                        MyDataContext.MyPrint("etat_bl");
                                    break;
                                case (int)Documents_types.AVOIR:
                                        MyDataContext.MyPrint("cfacture");
                                    break;
                                default: break;
                            }
                        }
                        else
                           if (Keyboard.IsKeyDown(Key.F))
                        {
                            e.Handled = true;
                            Search();
                        }

                    }

                }
                else if (e.Key == Key.F2)
                {
                    // F2 opens the product search only in edit mode; outside it the key is left
                    // unhandled.
                    if (Isedit)
                    {
                        e.Handled = true;
                        if (Keyboard.IsKeyDown(Key.F2))
                        {
                            Search();
                        }

                    }
                }
                else if (e.Key == Key.F5)
                {

                        // F5 saves through the data context whether or not the view is in edit
                        // mode, and does not mark the key handled.
                        MyDataContext.Save();
                }
                else
                    if (e.Key == Key.F6)
                {
                    // F6 and F3 print only for Facture documents, with etat_blsortie and
                    // etat_ticket respectively; neither marks the key handled.
                    switch (Mytypeid)
                    {
                        case (int)Documents_types.Facture:
                                    MyDataContext.MyPrint("etat_blsortie");
                            break;
                        default: break;
                    }
                }
                else
                    if (e.Key == Key.F3)
                {
                    switch (Mytypeid)
                    {
                        case (int)Documents_types.Facture:
                                        MyDataContext.MyPrint("etat_ticket");
                            break;
                        default: break;
                    }
                }
            }
            catch (Exception)
            {
            }

        }
        private void txtreference_EditValueChanged(object sender, EditValueChangedEventArgs e)
        {
            try
            {
                // A null or empty value clears the selected product; any other text is looked up
                // as a product code.
                if (e.NewValue != null)
                {
                    var MyCode = e.NewValue.ToString();
                    if (!string.IsNullOrEmpty(MyCode))
                    {
                        setproduitbycode(MyCode);
                    }
                    else
                    {
                        Myproduitid = default;
                    }
                }
                else
                {
                    Myproduitid = default;
                }
            }
            catch (Exception)
            {

            }
        }
        private void changevaluerow0(string FieldName, decimal FieldValue)
        {
            try
            {



                // Without an entry row there is nothing to recalculate.
                if (Row0 == null)
                    return;
                // Raised for the whole recalculation and lowered in finally, so it is down again
                // whether the switch completes or throws.
                currentcalcrow0 = true;
                decimal newvalue = FieldValue;
                // Each case stores the edited field, derives the related ones, and most then call
                // calculprix. The three net cases instead set remise themselves and skip
                // calculprix. Tax factor example: prixht 100, dc 0, fodec 1, tva 19 gives prixttc
                // 100 × 1.01 × 1.19 = 120.19.
                switch (FieldName)
                {
                    case "qte":
                       
                        Row0.qte = newvalue;
                        // Changing qte keeps the unit price and scales totalht; prixttc is left as
                        // it was, so calculprix rebuilds totalttc as prixttc × qte.
                        Row0.totalht = Row0.qte * Row0.prixht;
                        calculprix(Row0, FieldName, newvalue);
                        break;
                    case "prixht":
                        
                        Row0.prixht = newvalue;
                        Row0.totalht = Row0.qte * Row0.prixht;
                        Row0.prixttc = Row0.prixht * (1 + (Row0.dc + Row0.fodec) / 100) * (1 + Row0.tva / 100);
                        calculprix(Row0, FieldName, newvalue);
                        break;
                    case "remise":
                       
                        Row0.remise = newvalue;
                        calculprix(Row0, FieldName, newvalue);
                        break;
                    case "remise2":
                       
                        Row0.remise2 = newvalue;
                        calculprix(Row0, FieldName, newvalue);
                        break;
                    case "remise3":
                    
                        Row0.remise3 = newvalue;
                        calculprix(Row0, FieldName, newvalue);
                        break;
                    case "totalht":
                        
                        Row0.totalht = newvalue;
                        // Editing the total back-solves the unit price, e.g. totalht 250 with qte
                        // 2 gives prixht 125. A qte of 0 throws here, and the catch ends the
                        // recalculation with only the fields set so far.
                        Row0.prixht = Row0.totalht / Row0.qte;
                        Row0.prixttc = Row0.prixht * (1 + (Row0.dc + Row0.fodec) / 100) * (1 + Row0.tva / 100);
                        calculprix(Row0, FieldName, newvalue);
                        break;
                    case "prixttc":
                       
                        // The tax-inclusive unit price becomes a total, and the pre-tax total is
                        // found by dividing out both factors, e.g. totalttc 120.19 at dc 0, fodec
                        // 1, tva 19 gives totalht 100.
                        Row0.prixttc = newvalue;
                        Row0.totalttc = newvalue * Row0.qte;
                        Row0.prixttc = Row0.totalttc / Row0.qte;
                        Row0.totalht = Row0.totalttc / ((1 + (Row0.dc + Row0.fodec) / 100) * (1 + Row0.tva / 100));
                        Row0.prixht = Row0.totalht / Row0.qte;
                        calculprix(Row0, FieldName, newvalue);
                        break;
                    case "totalttc":
                        
                        Row0.totalttc = newvalue;
                        // Same back-solving as prixttc but starting from the total. calculprix is
                        // told the column is totalttc, so it keeps this total instead of
                        // rebuilding it from prixttc × qte.
                        Row0.prixttc = Row0.totalttc / Row0.qte;
                        Row0.totalht = Row0.totalttc / ((1 + (Row0.dc + Row0.fodec) / 100) * (1 + Row0.tva / 100));
                        Row0.prixht = Row0.totalht / Row0.qte;
                        calculprix(Row0, FieldName, newvalue);
                        break;
                    case "prixttcnet":
                        Row0.prixttcnet = newvalue;
                        Row0.totalttcnet = newvalue * Row0.qte;
                        Row0.totalhtnet = Row0.totalttcnet / ((1 + (Row0.dc + Row0.fodec) / 100) * (1 + Row0.tva / 100));
                        // A net total above the gross total would need a negative discount, so the
                        // gross figures are raised to the net ones and all three discounts are
                        // cleared.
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
                            // A zero gross total gives no base for a percentage, so the net
                            // figures become the gross ones with no discount.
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
                                // The whole gap is put into remise, e.g. totalttc 200 and
                                // totalttcnet 150 give remise 25, and the other two discounts are
                                // zeroed.
                                Row0.remise = (1 - (Row0.totalttcnet / Row0.totalttc)) * 100;
                                Row0.remise2 = 0;
                                Row0.remise3 = 0;
                            }
                        }
                        break;
                    case "totalttcnet":
                        Row0.totalttcnet = newvalue;
                        
                        // Same rules as prixttcnet but starting from the net total, with the net
                        // unit price derived as totalttcnet / qte.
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
                                Row0.remise = (1 - (Row0.totalttcnet / Row0.totalttc)) * 100;
                                Row0.remise2 = 0;
                                Row0.remise3 = 0;
                            }
                        }
                        break;
                    case "totalhtnet":
                        // Here the pre-tax net total is the reference: totalttcnet is built from
                        // it through the tax factors, and it is compared against totalht rather
                        // than totalttc.
                        Row0.totalhtnet = newvalue;
                        Row0.totalttcnet = Row0.totalhtnet * (1 + (Row0.dc + Row0.fodec) / 100) * (1 + Row0.tva / 100);
                        Row0.prixttcnet = Row0.totalttcnet / Row0.qte;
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
                                // e.g. totalht 80 and totalhtnet 60 give remise 25.
                                Row0.remise = (1 - (Row0.totalhtnet / Row0.totalht)) * 100;
                                Row0.remise2 = 0;
                                Row0.remise3 = 0;
                            }
                        }
                        break;
                    default:
                        break;


                }
                // Pushes the recalculated Row0 into its spin editors; that call already lowers
                // currentcalcrow0 before returning.
                affectrow0tospinedit();

            }
            catch (Exception)
            {
                currentcalcrow0 = false;
                return;
            }
            finally
            {
                currentcalcrow0 = false;

            }


            currentcalcrow0 = false;
        }
        private void affectrow0tospinedit()
        {
            try
            {
                // Raised while the editors are written. It is lowered at the end even if the loop
                // throws, because the empty catch lets execution continue to the last line.
                currentcalcrow0 = true;
                foreach (var item in layoutItems)
                {

                    // Only layout items tagged lb_ followed by a field name are matched, and their
                    // SpinEdit content must carry the bare field name as its own Tag, e.g. lb_qte
                    // holding a SpinEdit tagged qte receives Row0's qte.
                    if (item.Tag != null && item.Tag.ToString().StartsWith("lb_"))
                    {
                        var itag = item.Tag.ToString().Replace("lb_", "");

                        // A SpinEdit with a null Tag throws here, which stops the loop for all
                        // remaining items.
                        if (item.Content is SpinEdit control
                                      && control.Tag.ToString() == itag)
                        {

                            control.EditValue = Row0.GetValue(itag);
                        }




                    }


                }


            }
            catch (Exception)
            {

            }

            currentcalcrow0 = false;
        }

        private void txtdescription_Button_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Opens the description dialog for the entry row rather than for the grid's
                // current row.
                editdescription(true);
            }
            catch (Exception)
            {
            }
        }
        public int Mysiteid
        {
            get { return _Mysiteid; }
            set {
                // Notifies only on a real change. Search passes this value to produitshowView.
                if (_Mysiteid == value)
                    return;
                _Mysiteid = value;


                RaisePropertyChanged(nameof(Mysiteid));

            }
        }
        /// <summary>
        /// Resets the entry row before the product search window opens. The selection is applied in
        /// Produitshow_Closed, and only when the dialog returns true.
        /// </summary>
        private void Search()
        {
            try
            {
                focucednewrow();

                produitshowView vm = new produitshowView(this, 0, Mysiteid);
                // The handler is attached before the window is shown, so its close is observed.
                vm.Closed += Produitshow_Closed;
                mydbinit.Showwindow(vm);

            }
            catch (Exception ex)
            {

                // Failures while opening the search are shown to the user, unlike the other
                // handlers here, which swallow them.
                DXMessageBox.Show(ex.Message);
            }
        }

        private void Produitshow_Closed(object sender, EventArgs e)
        {
            try
            {
                // DialogResult is a nullable bool, so a window closed with null or false leaves
                // the entry row untouched.
                produitshowView cc = (sender as produitshowView);

                if (cc.DialogResult == true)
                {
                    setproduct(cc.SelectedProduct);
                }

            }
            catch (Exception)
            {
            }
        }
        /// <summary>
        /// Product restored into a fresh entry row when Showlastprod is on. With no value, no
        /// lookup is made and Myproduitid takes the empty value as it is.
        /// </summary>
        private long? Ancienprodid{get;set;}
        /// <summary>
        /// Document id handed to the description dialog for both grid rows and the entry row.
        /// </summary>
        private long Mydocumentid { get; set; }
        private DateTime Mydocumentdate { get; set; }
        private long Mydocumentnumero { get; set; }
        public void focucednewrow()
        {
            try
            {
                // A fresh entry row starts with qte 1 and a zero price, so the divisions by qte in
                // changevaluerow0 have a non-zero quantity until the user changes it.
                Row0 = new Detailvente()
                {
                    
                    produitid = default,
                    qte = 1,
                    prixht = 0,
                    description = "",


                };

                
                txtdescription.EditValue = "";
               
                Myproduitid = default;
                // With Showlastprod the previous product is reloaded and focus goes to the product
                // lookup. Otherwise focus goes to the first visible editor among reference, code
                // and the lookup, in that order.
                if (mydbinit.Showlastprod)
                {
                    Myproduitid = Ancienprodid;
                    if (Ancienprodid.HasValue)
                    {
                        setproduitbycode(Ancienprodid.ToString());
                    }


                    lookproduct.Focus();



                }
                else
                if (lb_reference.Visibility == Visibility.Visible)
                {

                    txtreference.Focus();

                }
                else if (lb_code.Visibility == Visibility.Visible)
                {
                    txtcode.Focus();
                }
                else
                {
                    lookproduct.Focus();

                }


                


            }
            catch (Exception)
            {
            }
        }
        private void editdescription(bool isrow0 = false)
        {
            try
            {
                // The grid path runs only when a grid row is current; with isrow0 false and no
                // current row, no dialog opens.
                if (!isrow0 && griddet.CurrentItem != null)
                {
                    var row = (Detailvente)griddet.CurrentItem;
                    // row.id.Value throws for a row whose id is null, and the catch swallows it,
                    // so no dialog opens for such a row.
                    EditdescriptionView editWindow = new EditdescriptionView(row, (int)Documents_types.Facture, Mydocumentid, row.id.Value);
                    // The first MetroWindow, if there is one, becomes the dialog's owner and the
                    // dialog is kept on top.
                    var mymainwindow = Application.Current.Windows.OfType<MetroWindow>().FirstOrDefault();
                    if (mymainwindow != null)
                    {
                        editWindow.Owner = mymainwindow;
                        editWindow.Topmost = true;
                    }

                    var result = editWindow.ShowDialog();

                    // Vérifier si l'utilisateur a cliqué sur OK
                    if (result == true)
                    {
                        // On OK the texts are written both through the grid cells, when those
                        // columns exist, and directly onto the row object.
                        GridColumn gridcolumn = griddet.Columns.Where(x => x.FieldName == "description").FirstOrDefault();
                        if (gridcolumn != null)
                        {
                            griddet.SetCellValue(gridview.FocusedRowHandle, gridcolumn, editWindow.txtdescription.Text);
                        }
                        GridColumn gridcolumn2 = griddet.Columns.Where(x => x.FieldName == "descriptiontechnique").FirstOrDefault();
                        if (gridcolumn2 != null)
                        {
                            griddet.SetCellValue(gridview.FocusedRowHandle, gridcolumn2, editWindow.txtdescriptiontechnique.Text);
                        }
                        row.description = editWindow.txtdescription.Text;
                        row.descriptiontechnique = editWindow.txtdescriptiontechnique.Text;
                        // focucednewrow moves focus to the entry editors, so the focused row
                        // handle and current item are saved before it and restored after it.
                        var bckcurrentitem = griddet.CurrentItem;
                        var focusedrow = gridview.FocusedRowHandle;
                        griddet.RefreshRow(focusedrow);
                        focucednewrow();
                        gridview.FocusedRowHandle=focusedrow;
                        griddet.CurrentItem= bckcurrentitem;

                    }
                }
                else
                {
                    // The entry row is edited with id 0. On OK only Row0 and the txtdescription
                    // box are updated, and no grid cell is touched.
                    if (isrow0)
                    {
                        // Create an instance of the custom window
                        EditdescriptionView editWindow = new EditdescriptionView(Row0, (int)Documents_types.Facture, Mydocumentid, 0);
                        var mymainwindow = Application.Current.Windows.OfType<MetroWindow>().FirstOrDefault();
                        if (mymainwindow != null)
                        {
                            editWindow.Owner = mymainwindow;
                            editWindow.Topmost = true;
                        }



                        var result = editWindow.ShowDialog();

                        // Vérifier si l'utilisateur a cliqué sur OK
                        if (result == true)
                        {
                            Row0.description = editWindow.txtdescription.Text;
                            Row0.descriptiontechnique = editWindow.txtdescriptiontechnique.Text;
                            txtdescription.Text = editWindow.txtdescription.Text;
                            
                        }
                    }
                }


            }
            catch (Exception)
            {


            }
        }
        /// <summary>
        /// Rebuilds the discounted and tax-inclusive figures from totalht, prixttc and the first
        /// two discounts. rr refers to the same object the caller holds, so every assignment lands
        /// on it. Example: totalht 100, remise 10, remise2 5 give totalhtnet 100 × 0.9 × 0.95 =
        /// 85.5.
        /// </summary>
        private void calculprix(in Detailvente rr, string colname, decimal colvalue)
        {
            try
            {
                // calcul du prix htnet, ttc, ttcnet


                rr.totalhtnet = rr.totalht * (1 - (rr.remise / 100)) * (1 - (rr.remise2 / 100));
                // When the edited column is totalttc the typed total is kept; for any other column
                // it is rebuilt as prixttc × qte.
                rr.totalttc = colname == "totalttc" ? rr.totalttc : (rr.prixttc * rr.qte);

                rr.totalttcnet = rr.totalttc * (1 - (rr.remise / 100)) * (1 - (rr.remise2 / 100));
                // The net unit price applies the same two discount factors to prixttc, e.g.
                // prixttc 120 with remise 10 and remise2 0 gives prixttcnet 108.
                rr.prixttcnet = rr.prixttc * (1 - (rr.remise / 100)) * (1 - (rr.remise2 / 100));


            }
            catch (Exception)
            {
            }
        }
    }
}
