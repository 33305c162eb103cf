using DevExpress.Xpf.Grid;
using MahApps.Metro.Controls;
using Microsoft.EntityFrameworkCore;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;

namespace Galvalia.Views
{
    /// <summary>
    /// Logique d'interaction pour cbltView.xaml
    /// </summary>
    public partial class cbltView : UserControl
    {
        /// <summary>
        /// View model handed to the constructor; nearly every handler reads and writes the document
        /// through it, while the F5, F1, F6 and F3 shortcuts in view_PreviewKeyDown cast
        /// base.DataContext instead.
        /// </summary>
        private Galvalia.ViewModels.cbltViewModel MyDataContext;
        /// <summary>
        /// Holds the last product window opened by AddProduit or EditProduit; its Closed event
        /// reloads the product list through Wdd_Closed.
        /// </summary>
        private Window wdd;
        /// <summary>
        /// Becomes true the first time Griddet_LayoutUpdated sees gridview loaded and is never
        /// reset, so later layout passes skip that check.
        /// </summary>
        private bool isgridloaded;
        /// <summary>
        /// Ensures CreateDynamiclayoutitems runs only once, even though LayoutUpdated keeps firing
        /// for the life of the control.
        /// </summary>
        private bool istextboxcreate;

        /// <summary>
        /// Only stores the view model; base.DataContext is not assigned here, so anything reading
        /// it depends on how the host sets it.
        /// </summary>
        public cbltView(Galvalia.ViewModels.cbltViewModel MyDataContext)
        {
            try
            {
                
                InitializeComponent();
                this.MyDataContext = MyDataContext;
            }
            catch (System.Exception ex)
            { }
        }
        /// <summary>
        /// Commits the entry row: the document-level check comes first, then the product, quantity
        /// and price of Row0, and only a row passing all of them reaches MyDataContext.addrowdet.
        /// </summary>
        private void addrow0()
        {
            try
            {
                // An empty string from verifaddindoc means adding is allowed; any other text is
                // the reason shown to the user.
                var messreturn = verifaddindoc();
                if (messreturn != null && messreturn.Length > 0)
                {
                    DXMessageBox.Show(messreturn);
                    return;
                }
                if (Row0 != null)
                {
                    // The product always comes from the view model's current selection,
                    // overwriting whatever product id Row0 held before.
                    Row0.produitid = MyDataContext.Myproduitid;
                    if (!Row0.produitid.HasValue)
                    {
                        DXMessageBox.Show("Veuillez selectionner article");
                        return;
                    }
                    // Zero or a negative quantity is refused, so a freshly reset row with qte 1
                    // passes this check unchanged.
                    if (Row0.qte <= 0)
                    {
                        DXMessageBox.Show("Qte non Valide");
                        return;
                    }
                    // A price of 0 or below passes only when mydbinit.acceptprix0 is set; a
                    // negative price is refused either way unless that flag is on.
                    if (Row0.prixht <= 0 && !mydbinit.acceptprix0)
                    {
                        DXMessageBox.Show("Erreur ,Prix 0");
                        return;
                    }
                    MyDataContext.addrowdet(Row0);

                }
                // Remembered so focucednewrow can reselect this product on the next entry row when
                // mydbinit.Showlastprod is enabled.
                Ancienprodid = Row0.produitid;
            }
            catch (System.Exception ex)
            { }
            finally
            {
                // Runs on every exit, including the early returns after a refusal message, so Row0
                // is replaced by a fresh row even when nothing was added.
                focucednewrow();
            }
        }
        private void btaddrow0Click(object sender, RoutedEventArgs e)
        {
            try
            {



                addrow0();
            }
            catch (System.Exception ex)
            { }
        }
        /// <summary>
        /// Saves an edited grid line only when focus is on the action column or inside an in-place
        /// editor; otherwise the edit is cancelled. The only row-level check is qte greater than
        /// zero, because price fields are checked per cell in gridview_ValidateCell.
        /// </summary>
        private void TableView_ValidateRow(object sender, DevExpress.Xpf.Grid.GridRowValidationEventArgs e)
        {
            int bd = 0;
            Galvalia.ViewModels.Detailvente row=null;
            try
            {
                try
                {
                    // Compares the focused element's ToString text with a full type name, so it
                    // matches only when that text is exactly
                    // DevExpress.Xpf.Editors.InplaceBaseEdit.
                    var isin = System.Windows.Input.Keyboard.FocusedElement;
                    bool isok = false;
                    if (gridview.FocusedColumn != null && gridview.FocusedColumn.FieldName == "action")
                    {
                        isok = true;
                    }
                    if(isin!=null && isin.ToString()=="DevExpress.Xpf.Editors.InplaceBaseEdit")
                    {
                        isok = true;
                    }
                    // When focus has moved outside the grid's editors, pending changes are dropped
                    // and the entry row takes focus instead of saving the line.
                    if (!isok)
                    {
                        gridview.CancelRowEdit();
                        gridview.CancelRowChanges();
                        focucednewrow();
                        return;
                    }
                }
                catch(System.Exception ex) { }
               
                if (e.Row == null)
                {
                    return;
                }
                row= (Galvalia.ViewModels.Detailvente)e.Row;
               // For example qte 0 or -2 makes the row invalid; gridview_InvalidRowException then
               // suppresses the grid's own error handling, so no message appears.
               e.IsValid = row.qte > 0;
                if (e.IsValid)
                {
                    // bd stays 0 when nothing is saved and becomes 2 only after a valid row, which
                    // is what lets the finally block reset the entry row just after a save.
                    bd = 2;
                }
                if (bd == 2)
                {
                    // The view model persists the edited line first; RefreshData afterwards
                    // redraws the grid with whatever the view model now holds.
                    MyDataContext.editrowdet(row);                   
                    griddet.RefreshData();
                }
            }
            catch (System.Exception ex)
            { }
            finally
            {

                if (bd > 0)
                {
                    focucednewrow();
                }
            }
        }
        /// <summary>
        /// Accepts either a boxed long product id or an object with a produitid member, and in both
        /// cases looks the product up through setproduitbycode using the id as text. The entry row
        /// is reset first so the selection lands on a fresh Row0.
        /// </summary>
        public void setproduct(dynamic prodselected)
        {
            try
            {
                focucednewrow();
                // Only a boxed long matches here; an int or other number goes to the else branch,
                // where reading produitid fails at run time and the catch ends the method.
                if (prodselected is long)
                {
                    MyDataContext.setproduitbycode(prodselected.ToString());
                }
                else
                {
                    if (prodselected != null)
                    {
                        MyDataContext.setproduitbycode(prodselected.produitid.ToString());
                    }
                }
                if (MyDataContext.Myproduitid.HasValue)
                {
                    // Focus goes to the first SpinEdit that TreeHelper finds in dynamicInputPanel,
                    // so quantity or price can be typed straight away after a product was found.
                    var sp = TreeHelper.FindChild<DevExpress.Xpf.Editors.SpinEdit>(dynamicInputPanel, null);
                    if (sp != null)
                    {
                        sp.Focus();
                    }
                }
            }
            catch (System.Exception ex)
            { }
        }
        /// <summary>
        /// Opens the product picker for the document's site; the choice is not returned here but
        /// arrives later through Produitshow_Closed.
        /// </summary>
        private void Search()
        {
            try
            {
                focucednewrow();
                 
                
               
                var win = new produitshowView(this,0, MyDataContext.Mysiteid);
                win.Closed += Produitshow_Closed;
                mydbinit.Showwindow(win);
                
            }
            catch (System.Exception ex)
            {
                // Unlike most handlers in this control, a failure here is shown to the user
                // instead of being ignored.
                DXMessageBox.Show(ex.Message);
            }
        }
        /// <summary>
        /// Only a picker closed with DialogResult true changes the entry row; closing it any other
        /// way leaves Row0 as it was.
        /// </summary>
        private void Produitshow_Closed(object sender, System.EventArgs e)
        {
            try
            {
                var gg = (produitshowView)sender;
                if (gg.DialogResult == true)
                {
                    setproduct(gg.SelectedProduct);
                }
            }
            catch (System.Exception ex)
            { }
        }
        /// <summary>
        /// Keyboard shortcuts for the whole control. Enter always acts like Tab and is consumed;
        /// Ctrl+P and Ctrl+F, and F2, work only in edit mode; F5, F1, F6 and F3 call the view model
        /// taken from base.DataContext without an edit-mode check.
        /// </summary>
        private void view_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            try
            {
                if (e.Key == Key.Enter)
                {
                    // Moves focus to the next element in tab order, which walks through the entry
                    // editors in the TabIndex order initrow0 assigned.
                    TraversalRequest request = new TraversalRequest(FocusNavigationDirection.Next);
                    UIElement UiElement = Keyboard.FocusedElement as UIElement;
                     
                        if (UiElement != null)
                        {
                            UiElement.MoveFocus(request);
                        }
                     e.Handled=true;
                     return;   
                }
                // Keyboard.IsKeyDown reads the live key state rather than e.Key, so the letter key
                // must still be held when the Ctrl key event arrives.
                if ((Keyboard.Modifiers & ModifierKeys.Control) == ModifierKeys.Control)
                {

                    if (MyDataContext.Isedit)
                    {
                        if (Keyboard.IsKeyDown(Key.P))
                        {
                            e.Handled = true;
                            MyDataContext.MyPrint("etat_bl");
                            return;
                        }
                        else
                        {

                            if (Keyboard.IsKeyDown(Key.F))
                            {
                                e.Handled = true;
                              
                                Search();
                                return;
                            }
                        }
                    }


                    // Any other Ctrl combination returns without setting Handled, so it continues
                    // to the focused element.
                    return;
                }
                if (e.Key == Key.F2)
                {

                    if (MyDataContext.Isedit)
                    {
                        // F2 is consumed in edit mode before the search runs; outside edit mode it
                        // passes on unhandled.
                        e.Handled = true;
                        if (Keyboard.IsKeyDown(Key.F2))
                        {

                            Search();
                            return;
                        }
                    }
                    return;
                }
                if (e.Key == Key.F5)
                {
                    // If base.DataContext holds something other than cbltViewModel, the cast
                    // throws and the catch ends the handler without saving.
                    if (base.DataContext != null)
                    {
                        ((Galvalia.ViewModels.cbltViewModel)base.DataContext).Save();
                    }
                    return;
                }
                if (e.Key == Key.F1)
                {
                    if (base.DataContext != null)
                    {
                        ((Galvalia.ViewModels.cbltViewModel)base.DataContext).CreateDocument("cblt");
                    }
                    return;
                }
                if (e.Key == Key.F6)
                {
                    if (base.DataContext != null)
                    {
                        ((Galvalia.ViewModels.cbltViewModel)base.DataContext).MyPrint("etat_blsortie");
                    }
                    return;
                }
                if (e.Key == Key.F3)
                {
                    if (base.DataContext != null)
                    {
                        ((Galvalia.ViewModels.cbltViewModel)base.DataContext).MyPrint("etat_ticket");
                    }
                    return;
                }
            }
            catch (System.Exception ex)
            { }
        }
        private void lookclient_EditValueChanged(object sender, DevExpress.Xpf.Editors.EditValueChangedEventArgs e)
        {

             
        }
        /// <summary>
        /// Product id of the last row committed by addrow0; reused by focucednewrow when
        /// mydbinit.Showlastprod is set.
        /// </summary>
        private long? Ancienprodid { get; set; }
        /// <summary>
        /// Replaces Row0 with a new line (qte 1, price 0, empty description), clears the view
        /// model's selected product and picks the focus target. With Showlastprod the previous
        /// product is reselected and lookproduct focused; otherwise the reference box, the code box
        /// or lookproduct is focused, whichever is first visible. Unlike
        /// lookproduct_EditValueChanged, it does not itself call affectrow0tospinedit.
        /// </summary>
        private void focucednewrow()
        {
            try
            {
                
                Row0 = new Galvalia.ViewModels.Detailvente();
                Row0.produitid = null;
                Row0.qte = 1;
                Row0.prixht = 0;
                Row0.description = "";
                // Row0 is replaced just above, so if clearing the box raises
                // Txtdescription_EditValueChanged, the empty text is written into the new row, not
                // the old one.
                txtdescription.EditValue = "";
                MyDataContext.Myproduitid = null;
                
                if (mydbinit.Showlastprod)
                {
                    MyDataContext.Myproduitid = Ancienprodid;
                    // Myproduitid is assigned directly and then, when there is a previous id, the
                    // full lookup by code runs as well so the product details load.
                    if (Ancienprodid.HasValue) { MyDataContext.setproduitbycode(Ancienprodid.ToString()); }
                    lookproduct.Focus();
                    return;
                }
                // The visibility of a label decides whether its box is the entry point, so hiding
                // a column's label moves the first focus to the next candidate.
                if (lb_reference.Visibility == Visibility.Visible)
                {
                    txtreference.Focus();
                    return;
                }
                if (lb_code.Visibility == Visibility.Visible)
                {
                    txtcode.Focus();
                    return;
                }
                lookproduct.Focus();

            }
            catch (System.Exception ex)
            { }
        }

        /// <summary>
        /// Applies saved column settings before anything is focused, then waits for LayoutUpdated
        /// to place the entry editors. The description change handler is attached here, so edits
        /// made before Loaded do not reach Row0.
        /// </summary>
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                loadcolumns();


                // Outside edit mode there is no document to add lines to, so focus starts on the
                // client lookup instead of the entry row.
                if (!MyDataContext.Isedit)
                {
                    lookclient.Focus();
                }
                else
                {
                    focucednewrow();
                }
                griddet.LayoutUpdated += Griddet_LayoutUpdated;
                // With mydbinit.modestock above zero, stkd and stkn show the libelle of the
                // typestock with the lowest and the highest typestockid.
                if (mydbinit.modestock>0)
                {
                   var tt= MyDataContext.mycontext.typestocks.OrderBy(x => x.typestockid).AsNoTracking();
                    if (tt.Any())
                    {
                        stkd.Content = tt.FirstOrDefault().libelle;
                        stkn.Content = tt.LastOrDefault().libelle;
                    }
                }
                txtdescription.EditValueChanged += Txtdescription_EditValueChanged;
                // brupcolor is shown only when mydbinit.Istaillecouleur is set.
                brupcolor.IsVisible = mydbinit.Istaillecouleur ? true : false;
            }
            catch (System.Exception ex)
            { }
        }
        private void txtdescription_KeyDown(object sender, KeyEventArgs e)
        {
            try
            {
                // F4 opens the description dialog for the entry row; Handled stops the key from
                // reaching the text box.
                if (Keyboard.IsKeyDown(Key.F4))
                {

                    e.Handled = true;
                    editdescription(true);



                }
            }
            catch (System.Exception ex)
            { }

        }

        /// <summary>
        /// Two modes. With isrow0 false and a current grid line, the dialog edits that saved line
        /// and the result is written into the grid and the line object. With isrow0 true, it edits
        /// Row0 and mirrors the text into txtdescription. With isrow0 false and no current line,
        /// nothing happens.
        /// </summary>
        private void editdescription(bool isrow0 = false)
        {
            try
            {
                if (!isrow0&&griddet.CurrentItem != null)
                {


                    var row = (Galvalia.ViewModels.Detailvente)griddet.CurrentItem;
                    // row.id.Value throws for a line without an id; the catch then ends the method
                    // before any dialog opens.
                    var wd = new Galvalia.Views.EditdescriptionView(row, 22, MyDataContext.Entity.cbltid, row.id.Value);
                    // The first MetroWindow among the application's windows becomes the owner, and
                    // Topmost keeps the dialog above it; without one the dialog opens unowned.
                    var win = System.Windows.Application.Current.Windows.OfType<MetroWindow>().FirstOrDefault();

                    if (win != null)
                    {
                        wd.Owner = win;
                        wd.Topmost = true;

                    }

                    var re = wd.ShowDialog();
                    if (re.HasValue && re.Value == true)
                    {
                        var cold = griddet.Columns.Where(x => x.FieldName == "description").FirstOrDefault();
                        if (cold != null)
                        {

                            // Writing through SetCellValue updates the displayed cell, and the
                            // assignments below update the line object itself.
                            griddet.SetCellValue(gridview.FocusedRowHandle, cold, wd.txtdescription.Text);


                        }
                        var colde = griddet.Columns.Where(x => x.FieldName == "descriptiontechnique").FirstOrDefault();
                        if (colde != null)
                        {

                            griddet.SetCellValue(gridview.FocusedRowHandle, colde, wd.txtdescriptiontechnique.Text);


                        }
                        row.description = wd.txtdescription.Text;
                        row.descriptiontechnique = wd.txtdescriptiontechnique.Text;


                        // The current item and row handle are saved because focucednewrow moves
                        // focus to the entry editors; they are restored afterwards so the edited
                        // line stays selected.
                        var it = griddet.CurrentItem;
                        int x = gridview.FocusedRowHandle;
                        griddet.RefreshRow(x);
                        focucednewrow();
                        gridview.FocusedRowHandle = x;
                        griddet.CurrentItem = it;
                    }
                }
                else
                {
                    if (isrow0)
                    {
                        var row = Row0;

                        // Row0 has not been saved yet, so 0 stands in its line id here.
                        var wd = new Galvalia.Views.EditdescriptionView(row, 22, MyDataContext.Entity.cbltid, 0);
                        var win = System.Windows.Application.Current.Windows.OfType<MetroWindow>().FirstOrDefault();

                        if (win != null)
                        {
                            wd.Owner = win;
                            wd.Topmost = true;

                        }

                        var re = wd.ShowDialog();
                        if (re.HasValue && re.Value == true)
                        {

                            Row0.description = wd.txtdescription.Text;
                            Row0.descriptiontechnique = wd.txtdescriptiontechnique.Text;


                            // Setting the box's text keeps txtdescription consistent with Row0;
                            // its change handler writes the same text into Row0.description again.
                            txtdescription.Text = wd.txtdescription.Text;

                        }
                    }
                }
            }
            catch (System.Exception ex)
            { }
        }
        private void txtdescription_Button_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                editdescription(true);
            }
            catch (System.Exception ex)
            { }

        }

        /// <summary>
        /// Keeps Row0.description equal to the description box; a null value becomes an empty
        /// string.
        /// </summary>
        private void Txtdescription_EditValueChanged(object sender, DevExpress.Xpf.Editors.EditValueChangedEventArgs e)
        {
            try
            {

                if (e.NewValue != null)
                {
                    string ff = e.NewValue.ToString();
                    Row0.description = ff;
                }
                else
                {
                    Row0.description = "";
                }

            }
            catch (Exception ex) { }
        }

        /// <summary>
        /// Derives the net fields from the gross ones, applying remise and then remise2 one after
        /// the other on the remaining amount rather than adding them. remise3 is not used here. The
        /// in modifier only stops the reference being reassigned; the line's properties are still
        /// changed.
        /// </summary>
        private void calculprix(in Galvalia.ViewModels.Detailvente rr, string colname, decimal colvalue)
        {
            try
            {
                // Example: totalht 100, remise 10, remise2 5 gives 100 × 0.90 × 0.95 = 85.50, not
                // 85.
                rr.totalhtnet = rr.totalht * (1 - (rr.remise / 100)) * (1 - (rr.remise2 / 100));

                // When the edited column is totalttc, the typed total is kept: with qte 3 and
                // totalttc 100, prixttc becomes 100 / 3 = 33.333…, and multiplying back would give
                // 99.999… instead of 100.
                rr.totalttc = colname == "totalttc" ? rr.totalttc : rr.prixttc * rr.qte;
                rr.totalttcnet = rr.totalttc * (1 - (rr.remise / 100)) * (1 - (rr.remise2 / 100));
                rr.prixttcnet = rr.prixttc * (1 - (rr.remise / 100)) * (1 - (rr.remise2 / 100));






            }
            catch (System.Exception ex)
            { }

        }

        /// <summary>
        /// Handles one edited grid cell: parses the value, sets IsValid, stores the value in the
        /// line and recomputes the fields that depend on it. The tax factor is (1 + (dc + fodec) /
        /// 100) × (1 + tva / 100): dc and fodec are added together, and tva applies on top of them.
        /// </summary>
        private void gridview_ValidateCell(object sender, DevExpress.Xpf.Grid.GridCellValidationEventArgs e)
        {
            try
            {
                bool isvalid = false;
                Galvalia.ViewModels.Detailvente rr = (Galvalia.ViewModels.Detailvente)e.Row;
                decimal d;
                d = 0;
                decimal coltest = 0;
                if (e.Column.FieldName == "qte")
                {
                    // decimal.TryParse uses the current culture. If it fails, Convert.ToDecimal
                    // throws and the catch leaves the line unchanged; a parsable but non-positive
                    // quantity is marked invalid yet still written into the line.
                    isvalid = decimal.TryParse(e.Value.ToString(), out coltest);
                    e.IsValid = (isvalid) && coltest > 0;
                    d = Convert.ToDecimal(e.Value);
                    rr.qte = d;
                    rr.totalht = rr.qte * rr.prixht;
                    calculprix(in rr, e.Column.FieldName, d);




                }
                // Example: prixht 100, qte 2, dc 0, fodec 1, tva 19 gives totalht 200 and prixttc
                // 100 × 1.01 × 1.19 = 120.19.
                if (e.Column.FieldName == "prixht")
                {
                    isvalid = decimal.TryParse(e.Value.ToString(), out coltest);
                    e.IsValid = (isvalid);
                    d = Convert.ToDecimal(e.Value);
                    rr.prixht = d;
                    rr.totalht = rr.qte * rr.prixht;
                    rr.prixttc = rr.prixht * (1 + ((rr.dc + rr.fodec) / 100)) * (1 + rr.tva / 100);
                    calculprix(in rr, e.Column.FieldName, d);
                }
                // A discount must lie between 0 and 100 inclusive to be valid, but an out-of-range
                // value is still stored before the grid rejects the cell.
                if (e.Column.FieldName == "remise")
                {
                    isvalid = decimal.TryParse(e.Value.ToString(), out coltest);
                    e.IsValid = (isvalid) && coltest>=0 && coltest<=100;
                    d = Convert.ToDecimal(e.Value);
                    rr.remise = d;

                    calculprix(in rr, e.Column.FieldName, d);
                }
                if (e.Column.FieldName == "remise2")
                {
                    isvalid = decimal.TryParse(e.Value.ToString(), out coltest);
                    e.IsValid = (isvalid) && coltest >= 0 && coltest <= 100;
                    d = Convert.ToDecimal(e.Value);
                    rr.remise2 = d;

                    calculprix(in rr, e.Column.FieldName, d);
                }
               
                // The unit price is worked back from the total: totalht 250 with qte 2 gives
                // prixht 125. With qte 0 the division throws, and prixttc is not recomputed.
                if (e.Column.FieldName == "totalht")
                {
                    isvalid = decimal.TryParse(e.Value.ToString(), out coltest);
                    e.IsValid = (isvalid);
                    d = Convert.ToDecimal(e.Value);
                    rr.totalht = d;
                    rr.prixht = rr.totalht / rr.qte;
                    rr.prixttc = rr.prixht * (1 + ((rr.dc + rr.fodec) / 100)) * (1 + rr.tva / 100);
                    calculprix(in rr, e.Column.FieldName, d);
                }
                // prixttc × qte sets totalttc, and dividing by the tax factor gives totalht.
                // Example: prixttc 120.19, qte 2, dc 0, fodec 1, tva 19 gives totalttc 240.38 and
                // totalht 240.38 / 1.2019 = 200, so prixht is 100.
                if (e.Column.FieldName == "prixttc")
                {
                    isvalid = decimal.TryParse(e.Value.ToString(), out coltest);
                    e.IsValid = (isvalid);
                     d = Convert.ToDecimal(e.Value);
                    rr.prixttc = d;

                    rr.totalttc = d * rr.qte;
                    rr.prixttc = rr.totalttc / rr.qte;
                    rr.totalht = rr.totalttc / ((1 + ((rr.dc + rr.fodec) / 100)) * (1 + rr.tva / 100));
                    rr.prixht = rr.totalht / rr.qte;
                    calculprix(in rr, e.Column.FieldName, d);




                }
                // Same back-calculation as for prixttc, but starting from the line total;
                // calculprix is told the column name so it keeps the typed totalttc.
                if (e.Column.FieldName == "totalttc")
                {
                    isvalid = decimal.TryParse(e.Value.ToString(), out coltest);
                    e.IsValid = (isvalid);
                    d = Convert.ToDecimal(e.Value);
                    rr.totalttc = d;

                    rr.prixttc = rr.totalttc / rr.qte;
                    rr.totalht = rr.totalttc / ((1 + ((rr.dc + rr.fodec) / 100)) * (1 + rr.tva / 100));
                    rr.prixht = rr.totalht / rr.qte;
                    calculprix(in rr, e.Column.FieldName, d);




                }
                // Editing the net TTC total works the discount back out of it. If the net exceeds
                // the gross total, the gross is raised to match and all discounts are cleared; if
                // the gross is 0, the net becomes the gross; otherwise remise absorbs the whole
                // difference and remise2 is cleared. calculprix is not called in this branch.
                if (e.Column.FieldName == "totalttcnet")
                {
                    isvalid = decimal.TryParse(e.Value.ToString(), out coltest);
                    e.IsValid = (isvalid);
                    d = Convert.ToDecimal(e.Value);
                    rr.totalttcnet = d;
                    rr.prixttcnet = rr.totalttcnet / rr.qte;
                    rr.totalhtnet = rr.totalttcnet / ((1 + ((rr.dc + rr.fodec) / 100)) * (1 + rr.tva / 100));
                    // A net above the gross can't be expressed as a discount, so the net becomes
                    // the new gross price with no discount at all.
                    if (rr.totalttc < rr.totalttcnet)
                    {
                        rr.totalttc = rr.totalttcnet;
                        rr.prixttc = rr.totalttcnet / rr.qte;
                        rr.remise = 0;
                        rr.remise2 = 0;
                        rr.totalht = rr.totalttc / ((1 + ((rr.dc + rr.fodec) / 100)) * (1 + rr.tva / 100));
                        rr.prixht = rr.totalht / rr.qte;
                        
                    }
                    else
                    {
                        // A zero gross would make the percentage below divide by zero, so the
                        // typed net is taken as the gross instead.
                        if (rr.totalttc == 0)
                        {
                            rr.remise = 0;
                            rr.totalttc = rr.totalttcnet;
                            rr.prixttc = rr.totalttcnet / rr.qte;
                            rr.remise = 0;
                            rr.remise2 = 0;
                            rr.totalht = rr.totalttc / ((1 + ((rr.dc + rr.fodec) / 100)) * (1 + rr.tva / 100));
                            rr.prixht = rr.totalht / rr.qte;

                        }
                        else
                        {
                            // Example: totalttc 200 and totalttcnet 180 give remise (1 − 0.9) ×
                            // 100 = 10, with remise2 reset to 0.
                            rr.remise = (1 - rr.totalttcnet / rr.totalttc) * 100;
                            rr.remise2 = 0;


                        }
                    }

                }
                // Same rules as for totalttcnet, after turning the unit net price into a line
                // total: prixttcnet 90 with qte 2 gives totalttcnet 180.
                if (e.Column.FieldName == "prixttcnet")
                {
                    isvalid = decimal.TryParse(e.Value.ToString(), out coltest);
                    e.IsValid = (isvalid);
                    d = Convert.ToDecimal(e.Value);
                    rr.prixttcnet = d;
                    rr.totalttcnet = d * rr.qte;
                    rr.totalhtnet = rr.totalttcnet / ((1 + ((rr.dc + rr.fodec) / 100)) * (1 + rr.tva / 100));

                    if (rr.totalttc < rr.totalttcnet)
                    {
                        rr.totalttc = rr.totalttcnet;
                        rr.prixttc = rr.totalttcnet / rr.qte;
                        rr.remise = 0;
                        rr.remise2 = 0;
                        rr.totalht = rr.totalttc / ((1 + ((rr.dc + rr.fodec) / 100)) * (1 + rr.tva / 100));
                        rr.prixht = rr.totalht / rr.qte;

                    }
                    else
                    {
                        if (rr.totalttc == 0)
                        {
                            rr.remise = 0;
                            rr.totalttc = rr.totalttcnet;
                            rr.prixttc = rr.totalttcnet / rr.qte;
                            rr.remise = 0;
                            rr.remise2 = 0;
                            rr.totalht = rr.totalttc / ((1 + ((rr.dc + rr.fodec) / 100)) * (1 + rr.tva / 100));
                            rr.prixht = rr.totalht / rr.qte;

                        }
                        else
                        {
                            rr.remise = (1 - rr.totalttcnet / rr.totalttc) * 100;
                            rr.remise2 = 0;


                        }
                    }
                }
                // The HT net is compared with totalht rather than the TTC totals. Example: totalht
                // 100 and totalhtnet 85 give remise 15 and remise2 0.
                if (e.Column.FieldName == "totalhtnet")
                {
                    isvalid = decimal.TryParse(e.Value.ToString(), out coltest);
                    e.IsValid = (isvalid);
                    d = Convert.ToDecimal(e.Value);
                    rr.totalhtnet = d;
                    rr.totalttcnet = rr.totalhtnet * (1 + ((rr.dc + rr.fodec) / 100)) * (1 + rr.tva / 100);
                    rr.prixttcnet = rr.totalttcnet / rr.qte;
                    // A net above the gross HT turns the net into the new gross on both the HT and
                    // TTC sides and clears the discounts.
                    if (rr.totalht < rr.totalhtnet)
                    {
                        rr.totalttc = rr.totalttcnet;
                        rr.prixttc = rr.totalttcnet / rr.qte;
                        rr.remise = 0;
                        rr.remise2 = 0;
                        rr.totalht = rr.totalhtnet;
                        rr.prixht = rr.totalht / rr.qte;

                    }
                    else
                    {
                        if (rr.totalht == 0)
                        {
                            rr.totalht = rr.totalhtnet;
                            rr.prixht = rr.totalht / rr.qte;
                            rr.totalttc = rr.totalttcnet;
                            rr.prixttc = rr.totalttcnet / rr.qte;
                            rr.remise = 0;
                            rr.remise2 = 0;

                        }
                        else
                        {
                            rr.remise = (1 - rr.totalhtnet / rr.totalht) * 100;
                            rr.remise2 = 0;


                        }
                    }
                }


            }
            catch (System.Exception ex)
            {
            }
        }

        private void PART_code_EditValueChanged(object sender, DevExpress.Xpf.Editors.EditValueChangedEventArgs e)
        {

        }

        private long? produitid { get; set; }
        /// <summary>
        /// Outputs of showjournal read by settxtjournal: the date of the last sale as dd/MM/yyyy
        /// and that sale's net HT unit price, both cleared at the start of each call.
        /// </summary>
        private string Mylastdate { get; set; }
        private decimal Mylastventeht { get; set; }
        /// <summary>
        /// Finds the most recent line for this product and client, checking the latest line among
        /// documents not marked transfere and the latest invoice line, then keeps the newer of the
        /// two. The queries use mydbinit.mycontext rather than the view model's context.
        /// </summary>
        private void showjournal(long prodid, long Myclientid)
        {
            try
            {
                Mylastdate = "";
                Mylastventeht = 0;
                // A product id of 0 returns with both outputs already cleared, so no status text
                // is added.
                if (prodid == 0)
                {
                    return;
                }
                var l5 = mydbinit.mycontext.detcblts.Where(x => x.produitid == prodid).AsNoTracking();
                // Only documents with transfere false are searched on this side; the invoice query
                // below has no such filter.
                var l6 = mydbinit.mycontext.cblts.Where(x => x.clientid == Myclientid && x.transfere == false).AsNoTracking();

                var l8 = mydbinit.mycontext.detcfactures.Where(x => x.produitid == prodid).AsNoTracking();
                var l9 = mydbinit.mycontext.cfactures.Where(x => x.clientid == Myclientid).AsNoTracking();
                // Each FirstOrDefault runs its own database query; ordering is by day only, with
                // the higher detail id winning among lines on the same day.
                var lastb = (from l1 in l5
                             join l3 in l6 on l1.cbltid equals l3.cbltid
                             select new Model.journalproduit()
                             {

                                 docid = l1.detcbltid,
                                 qte = l1.qte,
                                 qtetrans = l1.qtetrans,
                                 transfere = l1.qte == l1.qtetrans ? true : false,
                                 totalht = l1.totalht,
                                 ht = l1.ht,
                                 ttc = l1.ttc,
                                 remise = l1.remise,
                                 totalhtnet = l1.totalhtnet,
                                 totalttc = l1.totalttcnet,
                                 tva = l1.vtva,
                                 date = l3.cbltdate,
                                 totalttcnet = l1.totalttcnet,
                                 typeid = 2,
                                 doclibelle = "BL",
                                 doctype = "Vente"
                             }).OrderByDescending(x => x.date.Date).ThenByDescending(x => x.docid).FirstOrDefault();
                // The invoice query orders by day only, so among invoice lines on the same day,
                // which one comes back is left to the database.
                var lastf = (from l1 in l8
                             join l3 in l9 on l1.cfactureid equals l3.cfactureid
                             select new Model.journalproduit()
                             {

                                 docid = l1.detcfactureid,
                                 qte = l1.qte,
                                 qtetrans = l1.qtetrans,
                                 transfere = l1.qte == l1.qtetrans ? true : false,
                                 totalht = l1.totalht,
                                 ht = l1.ht,
                                 ttc = l1.ttc,
                                 remise = l1.remise,
                                 totalhtnet = l1.totalhtnet,
                                 totalttc = l1.totalttcnet,
                                 tva = l1.vtva,
                                 date = l3.cfacturedate,
                                 totalttcnet = l1.totalttcnet,
                                 typeid = 3,
                                 doclibelle = "FACTURE",
                                 doctype = "Vente"
                             }).OrderByDescending(x => x.date.Date).FirstOrDefault();
                List<Model.journalproduit> mysrc = new List<Model.journalproduit>();
                if (lastb != null)
                {
                    mysrc.Add(lastb);
                }

                if (lastf != null)
                {
                    mysrc.Add(lastf);
                }
                // Ties on the same day between the two candidates go to the higher docid, even
                // though the two ids come from different tables.
                var myj = mysrc.OrderByDescending(x => x.date.Date).ThenByDescending(x => x.docid).FirstOrDefault();
                if (myj != null)
                {
                    Mylastdate = myj.date.ToString("dd/MM/yyyy");
                    // Unit net price: totalhtnet 170 with qte 2 gives 85. With qte 0 the division
                    // throws after the date was set, so Mylastventeht stays 0 and settxtjournal
                    // shows no last-sale text.
                    Mylastventeht = myj.totalhtnet / myj.qte;


                }
            }
            catch (Exception ex)
            {

            }
        }

        /// <summary>
        /// The line being built in the entry editors. It is replaced, not changed in place, by
        /// focucednewrow and lookproduct_EditValueChanged, so a reference held elsewhere stops
        /// following the editors.
        /// </summary>
        private Galvalia.ViewModels.Detailvente Row0 { get; set; }
        /// <summary>
        /// A product picked in lookproduct starts a new Row0 that the view model fills from the
        /// product id; a null or non-numeric value gets null instead. Reference and code are
        /// mirrored into their boxes and the editors are refreshed from Row0.
        /// </summary>
        private void lookproduct_EditValueChanged(object sender, DevExpress.Xpf.Editors.EditValueChangedEventArgs e)
        {


            try
            {

                Row0 = new Galvalia.ViewModels.Detailvente();
                // A local copy is needed because an argument passed with the in keyword must be a
                // variable, not a property.
                var row0 = Row0;
                if (e.NewValue != null)
                {
                    long idmag = 0;
                    if (long.TryParse(e.NewValue.ToString(), out idmag))
                    {
                        MyDataContext.getproduitbyid(idmag, in row0);
                    }
                    else
                    {
                        MyDataContext.getproduitbyid(null, in row0);
                    } 

                    
                }
                else
                {
                    MyDataContext.getproduitbyid(null, in row0);
                }
                

                if (Row0 != null)
                {
                    // Writing txtreference.EditValue can raise txtreference_EditValueChanged,
                    // which looks the product up again by that reference.
                    txtreference.EditValue = Row0.reference;
                    txtcode.EditValue = Row0.code;
                    
                }
                else
                {
                    txtreference.EditValue = "";
                    txtcode.EditValue = "";
                }
                affectrow0tospinedit();
                return;
            }
            catch (System.Exception ex)
            { }

        }

        private void Button_Click_1(object sender, RoutedEventArgs e)
        {

        }

        /// <summary>
        /// Deletes the current grid line after these checks, in order: document transferred,
        /// payment lock, the deletedocvente right, line fully transferred, then a Yes/No
        /// confirmation. The confirmation text differs for a line coming from another document.
        /// </summary>
        private void btdelete_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                var item = griddet.CurrentItem;
                if (item != null)
                {
                    if (MyDataContext.Entity.transfere)
                    {

                       DXMessageBox.Show("Suppression impossible ,bl facturé");
                      return;

                    }
                    // The payment lock applies only when the user's right notupdatedocregle is set
                    // and the document has both acompte and totalqte above zero.
                    if (mydbinit.CurrentUserdroit.notupdatedocregle && MyDataContext.Entity.acompte > 0 && MyDataContext.Entity.totalqte>0)
                    {

                        DXMessageBox.Show("Suppression non autorisé,Reglement affecté");
                        return;

                    }
                    var row = (Galvalia.ViewModels.Detailvente)item;
                    if (!mydbinit.verifdroitbyname("deletedocvente"))
                    {

                        DXMessageBox.Show("Suppression non autorisé");
                        return;

                    }
                    
                           
                            // A line whose whole quantity has been transferred can't be deleted:
                            // qte 5 with qtetrans 5 is blocked, while qtetrans 3 is not.
                            if (row.qte == row.qtetrans)
                            {
                                DXMessageBox.Show("Suppression impossible ,bl facturé");
                                return;
                            }
                    // For a line coming from an order, answering No cancels the deletion.
                    if (!string.IsNullOrEmpty(row.docorigine1))
                    {
                        if (DXMessageBox.Show("Confirmation", "Voulez vous supprimer tous les articles de Commande N° " + row.docorigine1, MessageBoxButton.YesNo) == MessageBoxResult.No)
                        {
                            return;
                        }


                    }
                    else
                    {
                        if (DXMessageBox.Show("Confirmation", Galvalia.Localization.ViewResources.Confirmation_Delete_row, MessageBoxButton.YesNo) == MessageBoxResult.No)
                        {
                            return;

                        }
                    }
                    if (mydbinit.Istaillecouleur)
                    {
                        // Under Istaillecouleur, another line with the same product makes the user
                        // choose whether to delete the parent as well. lc.produitid equals
                        // row.produitid by this filter, so the second argument is either that
                        // product id or 0.
                        var lc = MyDataContext.Listedets.Where(x => x.produitid == row.produitid && x.id != row.id).FirstOrDefault();
                        bool isparentdelete = false;
                        if (lc != null)
                        {
                            var msg = DXMessageBox.Show(Galvalia.Localization.ViewResources.Confirmation_Caption, "Voulez vous supprimer l'article parent", MessageBoxButton.YesNo, MessageBoxImage.Question);
                            if (msg == MessageBoxResult.Yes)
                            {
                                isparentdelete = true;
                            }
                        }
                        if (isparentdelete == true)
                        {
                            MyDataContext.deleterowdet(row.id.Value, lc.produitid.Value);
                        }
                        else
                        {
                            MyDataContext.deleterowdet(row.id.Value, 0);
                        }

                    }
                    else
                    {
                        MyDataContext.deleterowdet(row.id.Value, 0);
                    }

                }

            }
            catch (System.Exception ex)
            { }

        }


        private void mybuttonadd_Click(object sender, RoutedEventArgs e)
        {


        }

        /// <summary>
        /// Moves the current line up one place in Listedets and renumbers through Rorder(2).
        /// FocusedRowHandle is used directly as the list index, so the move is right only while the
        /// grid shows the list in its own order.
        /// </summary>
        private void btuprow_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (griddet.CurrentItem == null)
                {
                    return;

                }
                var item = griddet.CurrentItem;

                int focrow = gridview.FocusedRowHandle;
                // Handle 0 is already first, and negative handles such as the new-item row are not
                // list positions, so neither can move up.
                if (focrow <= 0)
                {
                    return;
                }
                int ll = focrow - 1;
                MyDataContext.Listedets.Move(focrow, focrow - 1);
                MyDataContext.Rorder(2);
                griddet.UnselectAll();
                // Focus and selection follow the moved line to its new index.
                griddet.View.FocusedRowHandle = ll;
                griddet.SelectItem(ll);




            }
            catch (System.Exception ex)
            { }
        }

        /// <summary>
        /// Mirror of btuprow_Click for moving down. The last visible line can't move: with 3 rows,
        /// handle 2 fails the check 2 ≥ 3 − 1.
        /// </summary>
        private void btdownrow_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (griddet.CurrentItem == null)
                {
                    return;

                }
                var item = griddet.CurrentItem;

                int focrow = gridview.FocusedRowHandle;
                if (focrow < 0 || focrow >= griddet.VisibleRowCount - 1)
                {
                    return;
                }
                int i = focrow + 1;
                MyDataContext.Listedets.Move(focrow, focrow + 1);
                MyDataContext.Rorder(2);
                griddet.UnselectAll();
                griddet.View.FocusedRowHandle = i;
                griddet.SelectItem(i);
            }
            catch (System.Exception ex)
            { }
        }

        /// <summary>
        /// Stops the grid from showing its own message or throwing for a row that failed
        /// TableView_ValidateRow.
        /// </summary>
        private void gridview_InvalidRowException(object sender, DevExpress.Xpf.Grid.InvalidRowExceptionEventArgs e)
        {
            try
            {
                e.Handled = true;
                e.ExceptionMode = DevExpress.Xpf.Grid.ExceptionMode.NoAction;
            }
            catch (System.Exception ex)
            { }
        }

        /// <summary>
        /// Cancels grid editing when modeaffichedetdocument is 1 or verifupdatedoc refuses. Setting
        /// Cancel for the display mode does not return, so the document check and its message still
        /// run. Unlike the other handlers, the catch rethrows.
        /// </summary>
        private void gridview_RowEditStarting(object sender, DevExpress.Xpf.Grid.RowEditStartingEventArgs e)
        {
            try
            {
                if (mydbinit.modeaffichedetdocument==1)
                {
                    e.Cancel = true;

                }
                var messreturn = verifupdatedoc();
                if (messreturn != null && messreturn.Length > 0)
                {
                    e.Cancel = true;
                    DXMessageBox.Show(messreturn);
                    return;
                }
                

            }
            catch(Exception ex) { throw; }
        }

        /// <summary>
        /// Key handling inside the grid: F2 searches, F4 edits the current line's description, and
        /// every Ctrl combination is marked handled, with Ctrl+F searching. The switch below then
        /// turns Tab, Shift+Tab, Enter, Right and Left into cell moves and Escape into a reset of
        /// the entry row.
        /// </summary>
        private void griddet_PreviewKeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            try
            {


                var grid = (DevExpress.Xpf.Grid.GridControl)sender;
                DevExpress.Xpf.Grid.ColumnBase cc = null;
                int n = 0;
                if (e.Key == System.Windows.Input.Key.F2)
                {
                    e.Handled = true;
                    Search();
                }
                else if (e.Key == System.Windows.Input.Key.F4)
                {
                    e.Handled = true;

                    editdescription(false);
                }
                else if ((Keyboard.Modifiers & ModifierKeys.Control) == ModifierKeys.Control)
                {
                    // Marking every Ctrl combination handled keeps it from the grid's regular key
                    // handling, not only Ctrl+F.
                    e.Handled = true;

                    if (Keyboard.IsKeyDown(Key.F))
                    {


                        Search();

                    }


                }


                



                switch (e.Key)
                {
                    case System.Windows.Input.Key.Tab:
                        n = Keyboard.Modifiers.HasFlag(System.Windows.Input.ModifierKeys.Shift) ? -1 : 1;
                        break;
                    case System.Windows.Input.Key.Enter:
                        n = 1;
                        break;
                    case System.Windows.Input.Key.Right:
                        n = 1;
                        break;
                    case System.Windows.Input.Key.Left:
                        n = -1;
                        break;
                    case System.Windows.Input.Key.Escape:
                        focucednewrow();
                        return;
                }
                 
                // Keys that did not set a direction, including F2 and F4 handled above, stop here
                // and leave the grid's normal behaviour alone.
                if (n == 0)
                {
                    return;
                }
                // Keeps moving until a column with TabStop is reached. cc holds the column from
                // before each move, so when a move no longer changes the column, as at the grid's
                // edge, the loop ends instead of spinning.
                do
                {
                    cc = grid.CurrentColumn;
                    if (n == 1)
                    {
                        grid.View.MoveNextCell();
                    }
                    else
                    {
                        grid.View.MovePrevCell();
                    }
                }
                while (!grid.CurrentColumn.TabStop && cc != grid.CurrentColumn);
                // Marked handled so the grid doesn't move the focus again for the same key.
                e.Handled = true;
            }
            catch (System.Exception ex)
            {
            }
    
        }

        private void buttonsave_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Only resets the entry row and its focus.
                focucednewrow();
            }
            catch (System.Exception ex)
            { }

        }

        private void gridview_RowEditFinished(object sender, DevExpress.Xpf.Grid.RowEditFinishedEventArgs e)
        {
            try
            {
                 
                // After any grid line edit ends, accepted or cancelled, focus returns to a fresh
                // entry row.
                focucednewrow();
            }
            catch (System.Exception ex)
            { }
        }

        private void btconfig_Click(object sender, RoutedEventArgs e)
        {
            try
            {




                // The column chooser edits settings stored under cbltwindowView; loadcolumns
                // reapplies them when the window closes.
                ChoixColonneWindow wp = new ChoixColonneWindow("cbltwindowView", "Detailvente", griddet);
                wp.Closed += Choixcolonne_Closed;
                wp.ShowDialog();
            }
            catch (Exception ex) { }

        }

        /// <summary>
        /// Layout items of the entry editors gathered by initrow0, both existing and created;
        /// affectrow0tospinedit walks this list to push Row0 into the spin editors.
        /// </summary>
        private readonly List<DevExpress.Xpf.LayoutControl.LayoutItem> layoutItems = new List<DevExpress.Xpf.LayoutControl.LayoutItem>();
        /// <summary>
        /// Applies the first saved view for cbltwindowView to griddet. Hidden columns, captions and
        /// minimum widths come from the stored lines, and the visible ones are renumbered after the
        /// left-fixed columns in ordree order. Columns fixed left or right keep their own settings.
        /// </summary>
        private void loadcolumns()
        {
            try
            {
                var all = mydbinit.GetListMasterview("cbltwindowView", MyDataContext.mycontext);
               
                if (all == null || !all.Any())
                {
                    return;
                }
                var MyViewid = all.FirstOrDefault().masterviewid;


                // filter stays a query, so each Where(...).FirstOrDefault() against it below runs
                // its own database query.
                var filter = MyDataContext.mycontext.masterviewdets.Where(x => x.masterviewid == MyViewid).AsNoTracking().OrderBy(x => x.ordree);

                // nb is seeded from mycalcul.Count over the left-fixed columns and grows by one
                // per placed column: if that count is 2, stored visible columns qte then prixht
                // get VisibleIndex 2 and 3.
                var  nb = mycalcul.Count(griddet.Columns.Where(x => x.Fixed == FixedStyle.Left));
                // isachatvisible is true when the user lacks the showinfoachat right, and in that
                // case every column whose field name contains achat or marge is hidden before any
                // stored setting is applied.
                bool isachatvisible = mydbinit.verifdroitbyname("showinfoachat") ? false : true;

                foreach (var col in griddet.Columns)
                {
                     
                    if(isachatvisible)
                    {
                        if (col.FieldName.Contains("achat")|| col.FieldName.Contains("marge"))
                        {
                            col.Visible = false;
                            continue;
                        }
                    }
                    
                    if (col.Fixed != FixedStyle.Left && col.Fixed != FixedStyle.Right)
                    {
                        var cc = filter.Where(x => x.libelle == col.FieldName).FirstOrDefault();
                        if (cc != null)
                        {
                         
                            col.Visible = cc.visible;
                            col.Header = cc.caption;
                            col.MinWidth = cc.minlargeur;
                        }
                    }
                }
                foreach (var cc in filter.Where(x => x.visible == true).OrderBy(x => x.ordree)) 
                {
                    // Only unfixed columns are reordered; a stored line naming a fixed column is
                    // skipped here.
                    var ccf = griddet.Columns.Where(x =>x.FieldName== cc.libelle && x.Fixed==FixedStyle.None).FirstOrDefault();
                    if (ccf!=null)
                    {
                        ccf.Header = cc.caption;
                        ccf.VisibleIndex = nb;
                        ccf.ActualVisibleIndex = nb;
                        ccf.MinWidth = cc.minlargeur;
                        ccf.TabStop = cc.isfocusable;
                        ccf.ReadOnly = cc.isreadonly;
                        nb++;
                    }
                    
                }

                
                griddet.RefreshData();

            }
            catch (System.Exception ex)
            { }


        }
        private void Choixcolonne_Closed(object sender, EventArgs e)
        {
            try
            {
                loadcolumns();
            }
            catch (Exception ex) { }
        }

        private void txtmarge_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // The margin window opens only for users with the showinfoachat right; for others
                // the click does nothing.
                if (!mydbinit.verifdroitbyname("showinfoachat"))
                {
                    return;
                }
             

                var winm = new infosmarge(this.MyDataContext.Entity);

                winm.Closed += Cmpp_Closed;
                try
                {
                    var win = System.Windows.Application.Current.Windows.OfType<MetroWindow>().FirstOrDefault();
                    if (win != null)
                    {
                        winm.Owner = win;
                    }
                }
                catch (Exception ex)
                { }
                winm.ShowDialog();
            }
            catch (System.Exception ex)
            { }

        }
        /// <summary>
        /// Returns an empty string when lines may be added, otherwise the reason. The document must
        /// be in edit mode, not transferred, and not locked by a payment. Unlike verifupdatedoc it
        /// does not check the updatedocvente right, and any failure during the checks yields a
        /// refusal.
        /// </summary>
        string verifaddindoc()
        {
            try
            {
                if (!MyDataContext.Isedit)
                {

                    return "Document Vide";
                }
                if (MyDataContext.Entity.transfere)
                {

                    return "Document transferé";

                }
              
                if (mydbinit.CurrentUserdroit.notupdatedocregle && MyDataContext.Entity.acompte > 0 && MyDataContext.Entity.totalqte > 0)
                {

                    return "Operation Réfusé,Reglement affecté ! ";

                }

            }
            catch (System.Exception ex)

            {
                return "Ajout non autorisé";
            }
            return "";
        }
        /// <summary>
        /// Same checks as verifaddindoc plus the updatedocvente right; used before grid edits and
        /// before opening the discount dialog.
        /// </summary>
        string verifupdatedoc()
        {
            try
            {
                if (!MyDataContext.Isedit)
                {

                    return "Document Vide";
                }
                if (MyDataContext.Entity.transfere)
                {

                    return "Document transferé";

                }
                if (!mydbinit.verifdroitbyname("updatedocvente"))
                {

                    return "Modification non autorisé";

                }
                if (mydbinit.CurrentUserdroit.notupdatedocregle && MyDataContext.Entity.acompte > 0 && MyDataContext.Entity.totalqte > 0)
                {

                    return "Operation Réfusé,Reglement affecté ! ";

                }

            }
            catch (System.Exception ex)

            {
                return "Modification non autorisé";
            }
            return "";
        }
        /// <summary>
        /// Opens the document-wide discount dialog once verifupdatedoc allows it, passing the
        /// current totals as a parameter dictionary. The document and its lines are reloaded when
        /// the dialog closes.
        /// </summary>
        private void txtremise_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                var messreturn = verifupdatedoc();
                if (messreturn != null && messreturn.Length > 0)
                {
                    DXMessageBox.Show(messreturn);
                    return;
                }

                var initttc = MyDataContext.Entity.totalttc;
                var inithtnet = MyDataContext.Entity.totalnetht;
                decimal initremise = MyDataContext.Entity.remise;
                decimal initvremise = MyDataContext.Entity.vremise;
                decimal inithtbrut = MyDataContext.Entity.totalbrutht;

                decimal initbrutttc = 0;
                decimal Myinittimbre = 0;
                // When a discount is already applied, the gross TTC is rebuilt from the line
                // totals; otherwise the document total already is the gross.
                if (initremise > 0)
                {

                    initbrutttc = MyDataContext.Listedets.Sum(x => x.totalttc);
                }
                else
                {
                    initbrutttc = initttc;
                }
                // Example: lines summing to 1200 TTC, a document total of 1080 and remise 10 give
                // Myvremisettc 120; Myinittimbre is always 0 here.
                decimal Myvremisettc = initbrutttc - initttc - Myinittimbre;
                var roundvalue = 22;
                  var myrem = new masterremise();
                var mymyvm = new masterremiseViewModel(myrem);
                Dictionary<string, dynamic> newparams = new Dictionary<string, dynamic>();
                newparams.Add("documentid", MyDataContext.Entity.cbltid);
                newparams.Add("Mytitle", " BL N° : "+ MyDataContext.Entity.cbltnumero.ToString());
                newparams.Add("Myinitnet", MyDataContext.Entity.totalttc);
                newparams.Add("Myinitbrutnet", initbrutttc);
                newparams.Add("Myinithtnet", inithtnet);
                newparams.Add("Myinitpremise", initremise);
                newparams.Add("Myinitvremise", initvremise);
                newparams.Add("Myvremisettc", Myvremisettc);
                newparams.Add("typeid", roundvalue);
                newparams.Add("Myinittimbre", Myinittimbre);
                newparams.Add("Myinitht", inithtbrut);
                mymyvm.getparams(newparams);


                myrem.DataContext = mymyvm;
                myrem.Closed += refreshallafter_Closed;
                myrem.ShowDialog();

            }
            catch (System.Exception ex)
            { }
        }
        /// <summary>
        /// Reloads both the document header and its lines, for dialogs that can change either.
        /// </summary>
        private void refreshallafter_Closed(object sender, System.EventArgs e)
        {
            try
            {
                MyDataContext.myrefresh();
                MyDataContext.remplirgriddet();

            }
            catch (Exception ex) { }
        }
        private void linkcomplement_Click(object sender, RoutedEventArgs e)
        {
            try
            {


                // Opens the complement dialog for this document; on close only the header is
                // refreshed, through Cmpp_Closed.
                var winm = new Galvalia.Views.complementcfacture(MyDataContext, 22, this.MyDataContext.Entity.cbltid);

                winm.Closed += Cmpp_Closed;
                winm.ShowDialog();
            }
            catch (Exception ex) { }
        }
        /// <summary>
        /// Refreshes only the document header, leaving the grid lines as they are.
        /// </summary>
        private void Cmpp_Closed(object sender, System.EventArgs e)
        {
            try
            {
                MyDataContext.myrefresh();
            }
            catch (Exception ex) { }
        }
        private void Creg_Closed(object sender, System.EventArgs e)
        {
            try
            {
                MyDataContext.myrefresh();
            }
            catch (Exception ex) { }
        }
        /// <summary>
        /// Reloads header and lines together, like refreshallafter_Closed.
        /// </summary>
        private void cbltfact_Closed(object sender, EventArgs e)
        {
            try
            {
                MyDataContext.myrefresh();
                MyDataContext.remplirgriddet();

            }
            catch (Exception ex) { }
        }
        private void linkpiecejoint_Click(object sender, RoutedEventArgs e)
        {
        }

        private void linkjournal_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // The transaction journal is filtered on the cblts table and the detcblts detail
                // table, keyed by this document's id.
                var win = new Galvalia.Views.Journal.journaltransactionbytableView();
                win.tablename = "cblts";
                win.detailname = "detcblts";
                win.keyid = MyDataContext.Entity.cbltid.ToString();
                win.Title = " Journal Transaction BL N° " + MyDataContext.Entity.cbltnumero.ToString();
                win.ShowDialog();


            }
            catch (Exception ex) { }
        }
        /// <summary>
        /// Opens a maximized modal window to create a product; Wdd_Closed reloads the product list
        /// so the new product can be picked. UID includes only the date part of DateTime.Now, so it
        /// is the same for every call made on one day.
        /// </summary>
        private void AddProduit()
        {
            try
            {

                DevExpress.Mvvm.ViewModel.ViewModelInitInfo viewModelInitInfo = new DevExpress.Mvvm.ViewModel.ViewModelInitInfo()
                {
                    UnitOfWorkFactory = null,
                    IsSharedTreeRoot = false
                };
                string UID = "produitViewNew" + DateTime.Now.ToLongDateString();
                var mypp = ViewModels.ProduitViewModel.Create(null, viewModelInitInfo, UID, null, 1);
                mypp.ParentViewModel = this;

                wdd = new Window();
                wdd.DataContext = mypp;
                wdd.Content = new Galvalia.Views.produitView(1) { DataContext = mypp };
                wdd.WindowState = WindowState.Maximized;
                wdd.Title = "Nouveau Produit";
                wdd.Closed += Wdd_Closed;
                wdd.ShowDialog();
            }
            catch (Exception ex)
            { }
        }
        private void Wdd_Closed(object sender, EventArgs e)
        {
            try
            {
                MyDataContext.remplirproduit();
            }
            catch (Exception ex) { }
        }

        /// <summary>
        /// Opens the product window for produitid; the window and its content use the view model
        /// info, and Wdd_Closed reloads the product list when it closes.
        /// </summary>
        private void EditProduit(long produitid, string libelle)
        {
            try
            {

                DevExpress.Mvvm.ViewModel.ViewModelInitInfo viewModelInitInfo = new DevExpress.Mvvm.ViewModel.ViewModelInitInfo()
                {
                    PrimaryKey = produitid,
                    UnitOfWorkFactory = null,
                    IsSharedTreeRoot = false
                };
                string UID = string.Format("Produit {0}", produitid);
                var mypp = ViewModels.ProduitViewModel.Create(null, viewModelInitInfo, UID, null, 1);
                mypp.ParentViewModel = this;
                var info = ViewModels.ProduitViewModel.Create(null, viewModelInitInfo, UID, null, 1);
                info.ParentViewModel = this;

                wdd = new Window();
                wdd.DataContext = info;
                wdd.Content = new Galvalia.Views.produitView(2) { DataContext = info };
                wdd.WindowState = WindowState.Maximized;
                wdd.Title = string.Format("Produit {0}", libelle);
                wdd.Closed += Wdd_Closed;
                wdd.ShowDialog();
            }
            catch (Exception ex)
            { }
        }

        /// <summary>
        /// Opens the sales history of one product for a client; a null product or an id of 0 or
        /// below returns without opening anything.
        /// </summary>
        public void ShowMyJournal(Galvalia.Model.produitsview prod,long docid, long clientid, int typeid)
        {
            try
            {
                
                if (prod == null || prod.produitid <= 0)
                {
                    return;

                }

                var ss = new Galvalia.Views.historiqueproduitView(null);





                Dictionary<string, dynamic> newparams = new Dictionary<string, dynamic>();

                newparams.Add("documentid", docid);
                newparams.Add("typeid", typeid);
                newparams.Add("Mytitle", "Historique Vente : " + prod.produitlibelle);
                newparams.Add("prodid", prod.produitid);
                newparams.Add("clientid", clientid);
                ss.getparams(newparams);
                ss.ShowDialog();




            }
            catch (System.Exception ex)
            { }
        }

        /// <summary>
        /// Context menu dispatch on the item's Tag: "0" description, "1" new product, "2" edit
        /// product, "3" history, "4" delete, "6" size and colour edit; any other tag does nothing.
        /// The product of the current line is looked up first for cases 2 and 3.
        /// </summary>
        private void BarButtonItem_ItemClick(object sender, DevExpress.Xpf.Bars.ItemClickEventArgs e)
        {
            try
            {
                var item = e.Item.Tag;
                if (item == null)
                {
                    return;

                }
                long prodid = 0;
                Model.produitsview prod = null;
                // A failure while resolving the current line's product leaves prod null, so cases
                // 2 and 3 then do nothing.
                try
                {
                    var row = griddet.CurrentItem as Galvalia.ViewModels.Detailvente;
                    if (row != null)
                    {
                        if (row.produitid.HasValue)
                        {
                            prodid = row.produitid.Value;
                            prod = MyDataContext.LookUpproduits.Where(x => x.produitid == prodid).FirstOrDefault();
                        }
                    }
                }
                catch (Exception ex) { }
                switch (item.ToString())
                {
                  
                    case "0":
                        editdescription(false);
                        break;
                    case "1":
                        AddProduit();
                        break;
                    case "2":
                        if (prod == null)
                        {
                            return;

                        }

                        EditProduit(prod.produitid, prod.produitlibelle);
                        break;
                    case "3":
                        if (prod != null)
                        {
                            ShowMyJournal(prod, MyDataContext.Entity.cbltid, MyDataContext.Entity.clientid, 2);
                        }
                       
                        break;
                    case "4":
                        // The delete handler ignores its event arguments, so passing null is
                        // enough.
                        btdelete_Click(sender, null);
                        break;
                    case "6":
                        editdetcolor();
                        break;
                }
            }
            catch (Exception ex) { }

        }

        /// <summary>
        /// Under Istaillecouleur, and only off the new-item row, opens editmultiple for the current
        /// line's product with the lines sharing its product and couleurlibelle. Me_Closed reloads
        /// header and lines afterwards.
        /// </summary>
        private void editdetcolor()
        {
            try
            {

               

                if (mydbinit.Istaillecouleur && !isnewrow())

                {
                    var item = griddet.CurrentItem;
                    if (item != null)
                    {
                        var row = (Galvalia.ViewModels.Detailvente)item;
                        var col6 = MyDataContext.Listedets.Where(x => x.produitid == row.produitid && x.couleurlibelle ==row.couleurlibelle).ToList();

                        var prod = MyDataContext.LookUpproduits.Where(x => x.produitid == row.produitid).FirstOrDefault();


                        var winm = new editmultiple(MyDataContext.Entity.cbltdate, 20, row.produitid.Value, this.MyDataContext.Entity.cbltid,false, false, this.MyDataContext.Entity.siteid, null, 0, prod, false, new System.Collections.ObjectModel.ObservableCollection<object>(col6));

                        winm.Closed += Me_Closed;
                        winm.iseditcolor = true;
                        mydbinit.Showwindow(winm);



                    }

                }



            }
            catch (System.Exception ex)
            { }
        }
        /// <summary>
        /// The three print buttons differ only in the report name handed to MyPrint; the second and
        /// third match the F3 and F6 shortcuts in view_PreviewKeyDown.
        /// </summary>
        private void btprint1_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                MyDataContext.MyPrint("etat_blsansprix");

            }
            catch (System.Exception ex)
            { }

        }


        private void btprint2_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                MyDataContext.MyPrint("etat_ticket");

                
            }
            catch (System.Exception ex)
            { }
        }

        private void btprint3_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                MyDataContext.MyPrint("etat_blsortie");


            }
            catch (System.Exception ex)
            { }

        }

        /// <summary>
        /// Lines added through the grid's new-item row start with qte 1, so they pass the qte check
        /// in TableView_ValidateRow without extra typing.
        /// </summary>
        private void gridview_AddingNewRow(object sender, AddingNewEventArgs e)
        {
            try
            {
                e.NewObject = new Galvalia.ViewModels.Detailvente()
                {
                    qte = 1
                };
            }
            catch (Exception ex) { }
        }

        private void btfonction1_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                MyDataContext.Cloner(null);
            }
            catch (System.Exception ex)
            { }
        }

        private void btfonction2_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                MyDataContext.SendEmail();
            }
            catch (System.Exception ex)
            { }
        }

        private void btfonction3_Click(object sender, RoutedEventArgs e)
        {

        }
        /// <summary>
        /// Builds the status line in txtjournal. With isadd the view model's selected product is
        /// used; otherwise the current grid line's product becomes the selected product first. The
        /// last-sale text is appended only when showjournal found a positive price and a date.
        /// </summary>
        private void settxtjournal(bool isadd)
        {
            try
            {


                if (isadd)
                {
                    var prod = MyDataContext.SelectedProduct;
                    if (prod != null)
                    {
                        showjournal(prod.produitid, MyDataContext.Myclientid);
                        string myText = "";
                        if (Mylastventeht > 0 && !string.IsNullOrEmpty(Mylastdate))
                        {
                            // Prices use the format 0.000, so a last price of 85 appears as
                            // 85.000.
                            myText = string.Format("Dernier VenteHT {0}  Le {1}", Mylastventeht.ToString("0.000"), Mylastdate);

                        }
                        
                        txtjournal.Text = string.Format("{0}   PrixHT {1} PrixTTC {2}  {3}", prod.produitlibelle, prod.ht_vente.ToString("0.000"), prod.ttc_vente.ToString("0.000"), myText);
                    }
                    else
                    {
                        txtjournal.Text = "";
                    }

                    return;

                }
                // The new-item row has no saved product, so the status line is left alone while it
                // is focused.
                if (griddet.CurrentItem != null && gridview.FocusedRowHandle != DevExpress.Xpf.Grid.GridControl.NewItemRowHandle)
                {
                    txtjournal.Text = "";
                    var row = griddet.CurrentItem as Galvalia.ViewModels.Detailvente;
                    if (row == null)
                    {
                        return;

                    }

                    var prodb = MyDataContext.LookUpproduits.Where(x => x.produitid == row.produitid).FirstOrDefault();
                    if (prodb != null)
                    {
                        // Side effect: moving through grid lines changes
                        // MyDataContext.SelectedProduct.
                        MyDataContext.SelectedProduct = prodb;

                    }
                    else
                    {
                        txtjournal.Text = "";
                        return;
                    }

                    var prod = MyDataContext.SelectedProduct;
                    if (prod != null)
                    {

                        showjournal(prod.produitid, MyDataContext.Myclientid);
                        string myText = "";
                        if (Mylastventeht > 0 && !string.IsNullOrEmpty(Mylastdate))
                        {
                            myText = string.Format("Dernier VenteHT {0}  Le {1}", Mylastventeht.ToString("0.000"), Mylastdate);

                        }
                       
                        txtjournal.Text = string.Format("{0}   PrixHT {1} PrixTTC {2}  {3}", prod.produitlibelle, prod.ht_vente.ToString("0.000"), prod.ttc_vente.ToString("0.000"), myText);
                    }
                    else
                    {
                        txtjournal.Text = "";
                    }
                }

            }
            catch (Exception ex) { }
        }

        private void griddet_CurrentItemChanged(object sender, DevExpress.Xpf.Grid.CurrentItemChangedEventArgs e)
        {
            try
            {
                // Every change of current grid line refreshes the status line for that line's
                // product.
                settxtjournal(false);



            }
            catch (Exception ex) { }
        }

        private void bteditprod_Click(object sender, RoutedEventArgs e)
        {

        }

        /// <summary>
        /// Drops any pending grid edit, reloads the lines from the view model and resets the entry
        /// row.
        /// </summary>
        private void btcancelClick(object sender, RoutedEventArgs e)
        {
            try
            {
                gridview.CancelRowEdit();
                gridview.CancelRowChanges();
                MyDataContext.remplirgriddet();
                focucednewrow();

            }
            catch (Exception ex) { }
        }

        private void btaddrowClick(object sender, RoutedEventArgs e)
        {
            try
            {
                focucednewrow();
            }
            catch (Exception ex) { }
        }

        private void btaddrow_KeyDown(object sender, KeyEventArgs e)
        {
            try
            {
                if (e.Key == Key.Enter)
                {
                    // Enter on the button does the same as a click: it only resets the entry row.
                    btaddrowClick(sender, e);
                }
            }
            catch (Exception ex) { }
        }

        /// <summary>
        /// Shows the history of the product chosen in the entry row if there is one, otherwise that
        /// of the current grid line, skipping the new-item row.
        /// </summary>
        private void btshowjournal_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (MyDataContext.Myproduitid.HasValue)
                {
                    MyDataContext.ShowMyJournal(MyDataContext.Myproduitid);
                    return;

                }
                if (griddet.CurrentItem != null && gridview.FocusedRowHandle != DevExpress.Xpf.Grid.GridControl.NewItemRowHandle)
                {
                    txtjournal.Text = "";
                    var row = griddet.CurrentItem as Galvalia.ViewModels.Detailvente;
                    if (row == null)
                    {
                        return;

                    }
                    MyDataContext.ShowMyJournal(row.produitid);
                }
            }
            catch (System.Exception ex)
            { }
        }

        private void btsearch_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                Search();
            }
            catch (System.Exception ex)
            { }
        }

        private void griddet_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                // The entry editors must exist before focucednewrow can focus one of them.
                initrow0();
                if (MyDataContext.Isedit)
                {
                    focucednewrow();
                }
            }
            catch (System.Exception ex)
            {  }
        }
        /// <summary>
        /// Builds the entry editors in visible column order, skipping ordre and every column
        /// starting with action. A layout item named lb_ plus the field name that already exists is
        /// moved to the end of the panel instead of being recreated. Only tab-stop columns advance
        /// the TabIndex counter, and the add button goes after the last editor.
        /// </summary>
        private void initrow0()
        {
            try
            {
                // Example: qte and prixht as tab stops with totalht not one get TabIndex 4, 5 and
                // -1, and btaddrow0 then gets 6.
                int nbcol = 4;

                foreach (var colonn in griddet.Columns.Where(x => x.Visible&&x.FieldName!="ordre"&& !x.FieldName.StartsWith("action")).OrderBy(x => x.VisibleIndex))
                {

                    var lb_name = "lb_" + colonn.FieldName;
                    var xx = TreeHelper.FindChild<DevExpress.Xpf.LayoutControl.LayoutItem>(dynamicInputPanel, lb_name);
                    if (xx != null)
                    {
                        layoutItems.Add(xx);
                        // Removing and re-adding moves an existing item to the end, so the panel's
                        // order follows the column order.
                        dynamicInputPanel.Children.Remove(xx);
                        dynamicInputPanel.Children.Add(xx);

                        continue;
                    }
                    var layoutitem = new DevExpress.Xpf.LayoutControl.LayoutItem
                    {

                        LabelPosition = DevExpress.Xpf.LayoutControl.LayoutItemLabelPosition.Top,
                        Label = colonn.Header.ToString() != "" ? colonn.Header : "   ",
                        Tag = lb_name,
                        Name = lb_name,
                        FontWeight = FontWeights.DemiBold,
                        HorizontalContentAlignment = HorizontalAlignment.Center,
                        LabelHorizontalAlignment = HorizontalAlignment.Center,

                    };
                     
                    var edd = colonn.EditSettings;
                    {
                        // Matching on the type name "Decimal" excludes nullable decimals, whose
                        // name is Nullable`1; those get a spin editor only when the column uses
                        // SpinEditSettings.
                        if (colonn.FieldType.Name == "Decimal" || edd is DevExpress.Xpf.Editors.Settings.SpinEditSettings)
                        {
                            var sp_edt = new DevExpress.Xpf.Editors.SpinEdit();
                            // Editing is allowed only when AllowEditing is explicitly True;
                            // Default counts as read-only.
                            sp_edt.IsReadOnly = colonn.AllowEditing != DevExpress.Utils.DefaultBoolean.True;
                           
                            sp_edt.DisplayFormatString = colonn.ActualEditSettings.DisplayFormat;
                            sp_edt.AllowSpin = false;
                            sp_edt.SelectAllOnMouseUp = true;
                            sp_edt.SelectAllOnGotFocus = true;
                            sp_edt.HorizontalAlignment = HorizontalAlignment.Stretch;
                            sp_edt.Tag = colonn.FieldName;
                            sp_edt.Name = "spin_" + colonn.FieldName;
                            sp_edt.ValidateOnEnterKeyPressed = true;
                            sp_edt.ValidateOnTextInput = false;
                            sp_edt.EditValueChanged += Spinedit_EditValueChanged;
                            sp_edt.KeyDown += Spinedit_KeyDown;
                            sp_edt.PreviewKeyDown += Spinedit_KeyDown;
                            // Each editor's width follows its column's actual width, so resizing a
                            // column resizes the editor below it.
                            var wd1 = new Binding("ActualWidth") { Source = colonn };
                            sp_edt.SetBinding(DevExpress.Xpf.Editors.TextEditBase.WidthProperty, wd1);

                            // The path DataRow plus the field name has no Source, so it resolves
                            // against the editor's inherited DataContext.
                            var mybind=new Binding("DataRow." + colonn.FieldName);

                            sp_edt.SetBinding(DevExpress.Xpf.Editors.TextEditBase.TextProperty, mybind);
                          
                            layoutitem.Content = sp_edt;
                            sp_edt.TabIndex= colonn.TabStop == true ? nbcol : -1;

                        }
                        else
                        {
                            var tt_edt = new DevExpress.Xpf.Editors.TextEdit();
                            tt_edt.IsReadOnly = colonn.AllowEditing != DevExpress.Utils.DefaultBoolean.True;

                           
                            tt_edt.Tag = colonn.FieldName;
                            tt_edt.Name = "text_" + colonn.FieldName;
                            var txtedit = tt_edt;

                            var wd1 = new Binding("ActualWidth") { Source = colonn };
                            txtedit.SetBinding(DevExpress.Xpf.Editors.TextEditBase.WidthProperty, wd1);

                            var mybind = new Binding("DataRow." + colonn.FieldName);
                            txtedit.SetBinding(DevExpress.Xpf.Editors.TextEditBase.TextProperty, mybind);
                            layoutitem.Content = txtedit;
                            txtedit.TabIndex = colonn.TabStop == true ? nbcol : -1;
                        }
                    }
                   
                    layoutItems.Add(layoutitem);
                     dynamicInputPanel.Children.Add(layoutitem);
                    if(colonn.TabStop== true)
                    {
                         nbcol = nbcol + 1;
                    }


                }
                // The add button takes the next TabIndex after the editors and is moved out of
                // lgjournal into the entry panel.
                btaddrow0.TabIndex = nbcol;
                 lgjournal.Children.Remove(btaddrow0);
                dynamicInputPanel.Children.Add(btaddrow0);
            }
            catch (Exception ex) { }
        }

        /// <summary>
        /// This handler is attached to both KeyDown and PreviewKeyDown. Down arrow and F2 are
        /// marked handled in the preview pass, so they act only once.
        /// </summary>
        private void Spinedit_KeyDown(object sender, KeyEventArgs e)
        {
            try
            {
                if (e.Key == Key.Down)
                {
                    e.Handled = true;
                    // Down arrow commits the entry row; addrow0 resets it afterwards whether or
                    // not the row was accepted.
                    addrow0();
                }
                else if (e.Key == Key.F2)
                {

                    e.Handled = true;
                    Search();
                }
            }
            catch (Exception ex) { }
        }
        /// <summary>
        /// Sends a value typed into an entry editor to changevaluerow0, using the editor's Tag as
        /// the field name. Changes made by affectrow0tospinedit arrive while isupdatingligne0 is
        /// set and are ignored, which prevents a loop. A null or empty value does nothing, and text
        /// that doesn't parse is passed on as 0.
        /// </summary>
        private void Spinedit_EditValueChanged(object sender, DevExpress.Xpf.Editors.EditValueChangedEventArgs e)
        {
            try
            {
                      
                    
                    if (isupdatingligne0)
                    {
                        return;
                    }
                var dataedite_ = (DevExpress.Xpf.Editors.SpinEdit)sender;
                if (dataedite_ == null)
                {
                    return;
                }
                var colname = dataedite_.Tag;
                if (colname != null)
                {
                    colname = colname.ToString();
                }
                if ((e.NewValue != null) && e.NewValue.ToString() != "")
                {
                    decimal coltest = 0;
                    decimal.TryParse(e.NewValue.ToString(), out coltest);
                    changevaluerow0(colname.ToString(), coltest);

                }
                return;

            }
            catch (Exception ex) { }
        }

        /// <summary>
        /// LayoutUpdated fires on every layout pass; column widths are only final once the grid has
        /// loaded, so the editors are placed on the first pass after that, and only once.
        /// </summary>
        private void Griddet_LayoutUpdated(object sender, EventArgs e)
        {
            try
            {
                if (gridview.IsLoaded == true)
                {
                    isgridloaded = true;
                }
                if (isgridloaded)
                {
                    if (!istextboxcreate)
                    {
                        CreateDynamiclayoutitems();
                        istextboxcreate = true;
                        if (MyDataContext.Isedit)
                        {
                            focucednewrow();
                        }

                    }
                }
            }
            catch (Exception ex) { }
        }
        /// <summary>
        /// Collapses the entry items of hidden columns, then places each visible column's item by
        /// Canvas.Left so it sits under the column, starting at x 50. The action column's slot
        /// holds btaddrow0. A visible column without a matching item does not advance the position.
        /// </summary>
        private void CreateDynamiclayoutitems()
        {
            try
            {

                double positionx = 50;





                foreach (var colonne_ in griddet.Columns.Where(x =>x.Visible!=true).OrderBy(x => x.VisibleIndex))
                {

                    var x_name_ = "lb_" + colonne_.FieldName;
                    var xx = TreeHelper.FindChild<DevExpress.Xpf.LayoutControl.LayoutItem>(dynamicInputPanel, x_name_);
                    if (xx != null)
                    {
                        xx.Visibility = Visibility.Collapsed;
                        continue;
                    }


                }
                foreach (var colonne_ in griddet.Columns.Where(x => x.Visible && x.FieldName != "ordre").OrderBy(x => x.VisibleIndex)) 
                {
                    if (colonne_.FieldName == "action")
                    {
                        var ww = colonne_.ActualWidth;
                        btaddrow0.Width = ww;

                        Canvas.SetLeft(btaddrow0, positionx);
                        positionx = positionx + colonne_.ActualWidth;

                    }
                    else
                    {
                        var x_name_ = "lb_" + colonne_.FieldName;
                        var xx = TreeHelper.FindChild<DevExpress.Xpf.LayoutControl.LayoutItem>(dynamicInputPanel, x_name_);
                        if (xx != null)
                        {
                            double ww = colonne_.ActualWidth;
                            xx.Margin = new Thickness(0, 0, 0, 0);
                            // Example: from x 50, qte 80 wide and prixht 100 wide give qte at 50
                            // with width 79 and prixht at 130 with width 99.
                            xx.Width = ww-1;
                            xx.MinWidth = ww-1;
                            Canvas.SetLeft(xx, positionx);
                            positionx = positionx + colonne_.ActualWidth;
                        }
                    }

                }
            }
            catch (System.Exception ex)
            { }
        }
        /// <summary>
        /// True only on the grid's new-item row; any failure reading the handle counts as false.
        /// </summary>
        private bool isnewrow()
        {
            try
            {

                return gridview.FocusedRowHandle == DevExpress.Xpf.Grid.GridControl.NewItemRowHandle;
            }
            catch (System.Exception ex)
            { }
            return false;
        }
        /// <summary>
        /// Reloads header and lines after editmultiple closes; unlike the other Closed handlers it
        /// has no try block, so a failure here propagates.
        /// </summary>
        private void Me_Closed(object sender, System.EventArgs e)
        {
            MyDataContext.myrefresh();
            MyDataContext.remplirgriddet(); 
        }

        private void griddet_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // Double-clicking a saved line under Istaillecouleur opens editmultiple modally
                // for its product; a line without a product throws on produitid.Value and the
                // catch ends the handler.
                if(mydbinit.Istaillecouleur && !isnewrow())
                     
                {
                    var item = griddet.CurrentItem;
                    if (item != null)
                    {
                        var row = (Galvalia.ViewModels.Detailvente)item;
                        var prod = MyDataContext.LookUpproduits.Where(x => x.produitid == row.produitid).FirstOrDefault();
                    
                        var winm = new editmultiple(MyDataContext.Entity.cbltdate, 20, row.produitid.Value, this.MyDataContext.Entity.cbltid,false, true, this.MyDataContext.Entity.siteid, null, 0, prod, false, null);

                        winm.Closed += Me_Closed;

                        winm.ShowDialog();
                        
                    }

                }



            }
            catch (System.Exception ex)
            {

            }
        }

        private void linknote_Click(object sender, RoutedEventArgs e)
        {
            try
            {


                // Opens the document notes; only the header is refreshed when it closes.
                var winm = new Galvalia.Views.notedocView(MyDataContext, 22, this.MyDataContext.Entity.cbltid);

                winm.Closed += Cmpp_Closed;
                try
                {
                    var win = System.Windows.Application.Current.Windows.OfType<MetroWindow>().FirstOrDefault();
                    if (win != null)
                    {
                        winm.Owner = win;
                    }
                }
                catch (Exception ex)
                { }
                winm.ShowDialog();
            }
            catch (Exception ex) { }
        }

        /// <summary>
        /// Opens the client details for this document, only in edit mode; on close
        /// MyDataContext.reload runs rather than myrefresh.
        /// </summary>
        private void updateinfoclient()
        {
            try
            {
                if (!MyDataContext.Isedit)
                {
                    return;
                }
                var winm = new Galvalia.Views.infosclient(MyDataContext, 22, this.MyDataContext.Entity.cbltid);

                winm.Closed += Wpinfoclt_Closed;
                try
                {
                    var win = System.Windows.Application.Current.Windows.OfType<MetroWindow>().FirstOrDefault();
                    if (win != null)
                    {
                        winm.Owner = win;
                    }
                }
                catch (Exception ex)
                { }
                winm.ShowDialog();
            }
            catch (Exception ex) { }
        }
        private void Wpinfoclt_Closed(object sender, EventArgs e)
        {
            try
            {
                MyDataContext.reload();
            }
            catch (Exception ex) { }
        }

        private void txtraison_KeyDown(object sender, KeyEventArgs e)
        {
            try
            {
                // F12 in the client name box opens the client details; the button next to the box
                // does the same.
                if (Keyboard.IsKeyDown(Key.F12))
                {

                    e.Handled = true;
                    updateinfoclient();



                }
            }
            catch (Exception ex) { }
        }

        private void txtraison_Button_Click(object sender, RoutedEventArgs e)
        {
            try
            {

                updateinfoclient();
            }
            catch (Exception ex) { }
        }

        private void btaddrow0_KeyDown(object sender, KeyEventArgs e)
        {

        }

        private void btsearch_KeyDown(object sender, KeyEventArgs e)
        {

        }

        /// <summary>
        /// Typing a reference looks the product up through setproduitbycode; clearing the box, or a
        /// null value, clears the selected product instead.
        /// </summary>
        private void txtreference_EditValueChanged(object sender, DevExpress.Xpf.Editors.EditValueChangedEventArgs e)
        {
            try
            {
                
                if (e.NewValue != null)
                {
                    string myvalue = e.NewValue.ToString();
                    if (!string.IsNullOrEmpty(myvalue))
                    {
                        MyDataContext.setproduitbycode(myvalue);
                    }
                    else
                    {
                         MyDataContext.Myproduitid = null;
                    }
                    
                    return;

                }
                MyDataContext.Myproduitid = null;
            }
            catch (Exception ex)
            {
            }
        }
        /// <summary>
        /// Set while Row0 is being recalculated or copied into the editors, so
        /// Spinedit_EditValueChanged ignores the value changes caused by those writes.
        /// </summary>
        bool isupdatingligne0 = false;
        /// <summary>
        /// Entry-row version of gridview_ValidateCell: it applies the same recalculation rules,
        /// also handles remise3 and clears it whenever a net value is typed. There are no range
        /// checks here, so a discount of 150 is accepted. Finally all spin editors are refreshed
        /// from Row0.
        /// </summary>
        void changevaluerow0( string FieldName, decimal FieldValue)
        {
            try
            {
                if(Row0==null)
                {
                    return;
                }
                // Set before any field changes so the editor updates caused by this call do not
                // re-enter it.
                isupdatingligne0 = true;
                decimal d = FieldValue;
                // Local copy so it can be passed with in to calculprix.
                var row0 = Row0;
               
                switch (FieldName)
                {
                    case "qte":
                        Row0.qte = d;
                        Row0.totalht = Row0.qte * Row0.prixht;

                        calculprix(in row0, FieldName, d);
                        break;
                    case "prixht":
                        Row0.prixht = d;
                        Row0.totalht = Row0.qte * Row0.prixht;
                        Row0.prixttc = Row0.prixht * (1 + ((Row0.dc + Row0.fodec) / 100)) * (1 + Row0.tva / 100);
                        calculprix(in row0, FieldName, d);
                        break;
                    case "remise":
                        Row0.remise= d;
                        
                        calculprix(in row0, FieldName, d);
                        break;
                    case "remise2":
                        Row0.remise2 = d;

                        calculprix(in row0, FieldName, d);
                        break;
                    case "remise3":
                        Row0.remise3 = d;

                        calculprix(in row0, FieldName, d);
                        break;
                    case "totalht":
                        Row0.totalht = d;
                        Row0.prixht = Row0.totalht / Row0.qte;
                        Row0.prixttc = Row0.prixht * (1 + ((Row0.dc + Row0.fodec) / 100)) * (1 + Row0.tva / 100);
                        calculprix(in row0, FieldName, d);
                        break;
                    case "prixttc":
                        Row0.prixttc = d;

                        Row0.totalttc = d * Row0.qte;
                        Row0.prixttc = Row0.totalttc / Row0.qte;
                        Row0.totalht = Row0.totalttc / ((1 + ((Row0.dc + Row0.fodec) / 100)) * (1 + Row0.tva / 100));
                        Row0.prixht = Row0.totalht / Row0.qte;
                        calculprix(in row0, FieldName, d);




                        break;
                    case "totalttc":
                        Row0.totalttc = d;

                        Row0.prixttc = Row0.totalttc / Row0.qte;
                        Row0.totalht = Row0.totalttc / ((1 + ((Row0.dc + Row0.fodec) / 100)) * (1 + Row0.tva / 100));
                        Row0.prixht = Row0.totalht / Row0.qte;
                        calculprix(in row0, FieldName, d);




                        break;
                    case "prixttcnet":
                        Row0.prixttcnet = d;
                        Row0.totalttcnet = d * Row0.qte;
                        Row0.totalhtnet = Row0.totalttcnet / ((1 + ((Row0.dc + Row0.fodec) / 100)) * (1 + Row0.tva / 100));

                        if (Row0.totalttc < Row0.totalttcnet)
                        {
                            Row0.totalttc = Row0.totalttcnet;
                            Row0.prixttc = Row0.totalttcnet / Row0.qte;
                            Row0.remise = 0;
                            Row0.remise2 = 0;
                            Row0.remise3 = 0;
                            Row0.totalht = Row0.totalttc / ((1 + ((Row0.dc + Row0.fodec) / 100)) * (1 + Row0.tva / 100));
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
                                Row0.totalht = Row0.totalttc / ((1 + ((Row0.dc + Row0.fodec) / 100)) * (1 + Row0.tva / 100));
                                Row0.prixht = Row0.totalht / Row0.qte;

                            }
                            else
                            {
                                // Example: gross TTC 200 and typed net 150 give remise 25, with
                                // remise2 and remise3 reset to 0.
                                Row0.remise = (1 - Row0.totalttcnet / Row0.totalttc) * 100;
                                Row0.remise2 = 0;
                                Row0.remise3 = 0;

                            }
                        }
                        break;
                    case "totalttcnet":
                        Row0.totalttcnet = d;
                        Row0.prixttcnet = Row0.totalttcnet / Row0.qte;
                        Row0.totalhtnet = Row0.totalttcnet / ((1 + ((Row0.dc + Row0.fodec) / 100)) * (1 + Row0.tva / 100));
                        if (Row0.totalttc < Row0.totalttcnet)
                        {
                            Row0.totalttc = Row0.totalttcnet;
                            Row0.prixttc = Row0.totalttcnet / Row0.qte;
                            Row0.remise = 0;
                            Row0.remise2 = 0;
                            Row0.remise3 = 0;
                            Row0.totalht = Row0.totalttc / ((1 + ((Row0.dc + Row0.fodec) / 100)) * (1 + Row0.tva / 100));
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
                                Row0.totalht = Row0.totalttc / ((1 + ((Row0.dc + Row0.fodec) / 100)) * (1 + Row0.tva / 100));
                                Row0.prixht = Row0.totalht / Row0.qte;

                            }
                            else
                            {
                                Row0.remise = (1 - Row0.totalttcnet / Row0.totalttc) * 100;
                                Row0.remise2 = 0;
                                Row0.remise3 = 0;

                            }
                        }

                        break;
                    case "totalhtnet":

                        Row0.totalhtnet = d;
                        Row0.totalttcnet = Row0.totalhtnet * (1 + ((Row0.dc + Row0.fodec) / 100)) * (1 + Row0.tva / 100);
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
                                // Example: totalht 120 and totalhtnet 90 give remise 25, with the
                                // other two discounts reset to 0.
                                Row0.remise = (1 - Row0.totalhtnet / Row0.totalht) * 100;
                                Row0.remise2 = 0;
                                Row0.remise3 = 0;


                            }
                        }







                        break;



                }
                // Pushes every recomputed field back into its spin editor; affectrow0tospinedit
                // clears the guard flag when it ends.
                affectrow0tospinedit();
             


            }
            catch (Exception ex)
            {
            }
            finally
            {
                // Cleared even after a failure, so the editors never stay muted.
                isupdatingligne0 = false;
            }
        }
        /// <summary>
        /// Copies Row0 into each spin editor whose layout item tag is lb_ plus a field name and
        /// whose own Tag is that field; text editors are not refreshed. The guard flag is cleared
        /// after the loop even when it fails.
        /// </summary>
        void affectrow0tospinedit()
        {
            try
            {
                isupdatingligne0 = true;
                foreach (var single_layout_item in layoutItems)
                {
                    if (single_layout_item.Tag != null && single_layout_item.Tag.ToString().StartsWith("lb_"))
                    {
                        // Replace drops every lb_ in the tag, not only the leading one, so a field
                        // name containing lb_ would not match its editor.
                        string fieldname = single_layout_item.Tag.ToString().Replace("lb_", "");
                        if (single_layout_item.Content is DevExpress.Xpf.Editors.SpinEdit)
                        {

                            if (((DevExpress.Xpf.Editors.SpinEdit)single_layout_item.Content).Tag.ToString() == fieldname)
                            {
                                // Reads the field by name through Row0.GetValue; the assignment
                                // below raises EditValueChanged, which the guard flag set above
                                // turns into a no-op.
                                var valeur = Row0.GetValue(fieldname);
                                ((DevExpress.Xpf.Editors.SpinEdit)single_layout_item.Content).EditValue = valeur;
                                
                            }


                        }

                    }
                }
            }

            catch (Exception ex)
            {
            }
            isupdatingligne0= false;
        }
    }
}
