/*
 * Code-behind for a document entry screen built around the griddet grid of Detailvente lines and a
 * separate entry row, Row0, whose editors are generated at run time to sit under the grid's
 * visible columns. A product is chosen through the lookup, the reference or code box, or the
 * search window. Its values are loaded into Row0 and edited in SpinEdits that run the same price
 * and discount formulas as grid cells. addrow0 then adds the row, and focucednewrow resets Row0
 * and moves focus back to product entry. Before changing anything, most actions check the entity's
 * transfere flag, user rights looked up by name and whether acompte and totalqte are both above
 * zero. Modal windows opened from here refresh the view model and reload the grid lines when they
 * close, and a stored per-view configuration drives column visibility, order and captions.
 */
using Galvalia.Localization;
using DevExpress.Mvvm.ViewModel;
using DevExpress.Xpf.Editors;
using DevExpress.Xpf.Grid;
using DevExpress.Xpf.Grid.Printing.Native;
using Galvalia.Model;
using Galvalia.ViewModels;
using MahApps.Metro.Controls;
using Microsoft.EntityFrameworkCore;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Galvalia.Views
{
    /// <summary>
    /// Logique d'interaction pour fblwindowView.xaml
    /// </summary>
    public partial class fblwindowView : UserControl
    {
        /// <summary>
        /// View model given to the constructor. Nearly every handler reads and changes document
        /// state through this field; only the F5 and F1 branches of view_PreviewKeyDown go through
        /// DataContext instead.
        /// </summary>
        private fblViewModel MyDataContext;
        /// <summary>
        /// Last product window opened by AddProduit or EditProduit. Both subscribe Wdd_Closed, so
        /// the product list is reloaded after either one closes.
        /// </summary>
        private Window wdd;
        /// <summary>
        /// Progress dialog created by the import in btfonction4_Click. It stays null until the
        /// first import runs, and the catch and finally blocks there test it for null before
        /// closing it.
        /// </summary>
        private ProgressDialog pb;
        /// <summary>
        /// Re-entry guard. changevaluerow0 and affectrow0tospinedit set it while code writes values
        /// into Row0 or into the generated SpinEdits, so Spinedit_EditValueChanged ignores those
        /// writes instead of recalculating in a loop.
        /// </summary>
        private bool currentcalcrow0;
        /// <summary>
        /// Entry-panel layout items, found or created by initrow0. affectrow0tospinedit walks this
        /// list to copy Row0 values into the SpinEdits they contain.
        /// </summary>
        private readonly List<DevExpress.Xpf.LayoutControl.LayoutItem> layoutItems = new List<DevExpress.Xpf.LayoutControl.LayoutItem>();


        /// <summary>
        /// Stores the view model after InitializeComponent. DataContext is not set here, so
        /// handlers that cast DataContext depend on what the caller assigns. If InitializeComponent
        /// throws, the exception is discarded and MyDataContext stays null.
        /// </summary>
        public fblwindowView(fblViewModel MyDataContext)
        {
            try
            {
                this.InitializeComponent();
                this.MyDataContext = MyDataContext;

            }
            catch (Exception ex)
            {


            }
        }

        /// <summary>
        /// Decides whether a grid row commit is accepted. A commit counts only when the focused
        /// column is action or the keyboard focus is an in-place editor; any other commit cancels
        /// the edit and returns to the entry row. An accepted line is valid only when qte is above
        /// zero, and is then passed to editrowdet before the grid refreshes. focucednewrow in
        /// finally sends focus back to the entry row on every path.
        /// </summary>
        private void TableView_ValidateRow(object sender, GridRowValidationEventArgs e)
        {
            int cstatus = 0;
            Detailvente mydetventeid = null;
            try
            {

                try
                {
                    // The focused element is matched by the text of its type name, so a commit
                    // made while typing in a grid cell editor is accepted.
                    IInputElement keyboardFoSave = Keyboard.FocusedElement;
                    bool isok = false;
                    GridColumn fc = gridview.FocusedColumn;
                    if ((fc != null && fc.FieldName == "action") || (keyboardFoSave != null && keyboardFoSave.ToString() == "DevExpress.Xpf.Editors.InplaceBaseEdit"))
                    {
                        isok = true;
                    }

                    // A commit that is not accepted discards the pending changes rather than
                    // saving them, for example when focus moves out of the grid with a row
                    // half-edited.
                    if (!isok)
                    {
                        gridview.CancelRowEdit();

                        gridview.CancelRowChanges();
                        // The early return still runs the outer finally, so focucednewrow is
                        // called twice on this path, which only resets Row0 again.
                        focucednewrow();
                        return;
                    }
                }
                catch (Exception ex) { }
                // A null row leaves e.IsValid at its default and skips editrowdet; finally still
                // resets the entry row.
                if (e.Row == null)
                {
                    return;
                }
                mydetventeid = (Detailvente)e.Row;
                // Zero or negative quantities mark the row invalid; gridview_InvalidRowException
                // then suppresses the grid's error display.
                e.IsValid = mydetventeid.qte > 0;
                if (e.IsValid)
                {
                    cstatus = 2;
                }
                // cstatus can only be 0 or 2 here, so this test is true exactly when the row
                // passed the quantity check.
                if (cstatus > 0 && cstatus == 2)
                {
                    // The validated line goes to the view model first, then RefreshData redraws
                    // the grid from the collection.
                    MyDataContext.editrowdet(mydetventeid);
                    griddet.RefreshData();
                }

            }
            catch (Exception ex)
            {
            }
            finally
            {
                focucednewrow();
            }

        }

        /// <summary>
        /// Entry point for a product chosen outside the grid, called when the search window closes
        /// with a true result. It resets Row0 first, then looks the product up by code: a long is
        /// passed as its string form, any other value must expose produitid. If the view model then
        /// reports a product, focus moves to the SpinEdit that TreeHelper.FindChild returns from
        /// the entry panel, so quantity or price can be typed at once.
        /// </summary>
        public void setproduct(dynamic prodselected)
        {
            try
            {

                focucednewrow();
                // prodselected is dynamic, so an object without produitid throws at run time; the
                // catch leaves Row0 reset and no product chosen.
                if (prodselected is long)
                {
                    MyDataContext.setproduitbycode(prodselected.ToString());
                }
                else
                {
                    MyDataContext.setproduitbycode(prodselected.produitid.ToString());
                }
                // setproduitbycode is expected to fill Myproduitid; a null result means no product
                // matched, so focus stays where focucednewrow put it.
                if (MyDataContext.Myproduitid != null)
                {
                    SpinEdit te = TreeHelper.FindChild<SpinEdit>(dynamicInputPanel, null);
                    if (te != null)
                    {
                        te.Focus();
                    }
                }

            }
            catch (Exception ex)
            {
            }

        }

        /// <summary>
        /// Opens the line discount window for the current grid line. A transferred document is left
        /// without a message; a missing updatedocachat right or a document with acompte and
        /// totalqte both above zero gets a message instead. The window receives the document, the
        /// line, the view model, 15, a flag telling whether the focused row is the new-item row,
        /// and the product's qtecolisage. Editremise_Closed reloads data when it returns true.
        /// </summary>
        private void EditRemise()
        {
            try
            {
                if (MyDataContext.Entity.transfere == true)
                {
                    return;
                }
                if (mydbinit.verifdroitbyname("updatedocachat") == false)
                {
                    DXMessageBox.Show("Modification non autorisé");
                    return;
                }
                // Both amounts must be positive to block: a payment on a document with no quantity
                // does not lock discounts.
                if (MyDataContext.Entity.acompte > 0 && MyDataContext.Entity.totalqte > 0)
                {
                    DXMessageBox.Show("Operation Réfusé,Reglement affecté ! ");
                    return;
                }
                object cc = griddet.CurrentItem;
                if (cc != null)
                {
                    Detailvente rr = (Detailvente)cc;
                    // The cast cannot yield null for a non-null item, so in practice only lines
                    // without a product are skipped here.
                    if (rr == null || !rr.produitid.HasValue)
                    {
                        return;
                    }
                    bool newline = gridview.FocusedRowHandle == DataControlBase.NewItemRowHandle;
                    
                    // If the product is not in LookUpproduits, myp is null, the next line throws
                    // and the catch shows the exception message.
                    var myp = MyDataContext.LookUpproduits.Where(x => x.produitid == rr.produitid).FirstOrDefault();
                    editremiseView editremise = new(MyDataContext.Entity, rr, MyDataContext, 15, newline,myp.qtecolisage);
                    editremise.Closed += Editremise_Closed;
                    mydbinit.Showwindow(editremise);
                }
            }
            catch (Exception ex)
            {
                DXMessageBox.Show(ex.Message);
            }
        }

      

        /// <summary>
        /// Reloads only when the dialog returned true: myrefresh first, then remplirgriddet to
        /// rebuild the lines, then focus goes back to the entry row. A cancelled dialog leaves the
        /// grid untouched.
        /// </summary>
        private void Editremise_Closed(object? sender, EventArgs e)
        {
            try
            {
                // sender is cast with as, so a sender of another type gives null, the next line
                // throws and the exception is discarded.
                var dd = sender as editremiseView;

                if (dd.DialogResult == true)
                {
                    MyDataContext.myrefresh();
                    MyDataContext.remplirgriddet();
                    focucednewrow();
                }

            }
            catch (Exception) { }
        }
        /// <summary>
        /// Opens a maximised modal window for a new product, using a view model built by
        /// ProduitViewModel.Create with department 1 and no unit of work. ShowDialog blocks until
        /// the window closes; Wdd_Closed then reloads the product list so the new product can be
        /// picked.
        /// </summary>
        private void AddProduit()
        {
            try
            {
                int mydepartid = 1;
                ViewModelInitInfo seed = new()
                {
                    UnitOfWorkFactory = null,
                    IsSharedTreeRoot = false,
                };
                // The key is built from the current long date text, so every opening on the same
                // day uses the same key.
                var key = "produitViewNew" + DateTime.Now.ToLongDateString();
                var vm = ProduitViewModel.Create(null, seed, key, null, mydepartid, false);
                // ParentViewModel is set to this view, not to MyDataContext.
                vm.ParentViewModel = this;
                wdd = new Window
                {
                    DataContext = vm,
                    Content = new produitView(mydepartid)
                    {
                        DataContext = vm,
                    },
                    WindowState = WindowState.Maximized,
                    Title = string.Format("Nouveau Produit"),
                };
                wdd.Closed += Wdd_Closed;
                wdd.ShowDialog();
            }
            catch (Exception ex)
            {
            }
        }
        /// <summary>
        /// Shared Closed handler for both product windows. It reloads products whether the window
        /// was saved or cancelled.
        /// </summary>
        private void Wdd_Closed(object? sender, EventArgs e)
        {
            try
            {
                MyDataContext.remplirproduit();
            }
            catch (Exception ex)
            {
            }
        }

        /// <summary>
        /// Same window as AddProduit, but the seed carries produitid as PrimaryKey so the view
        /// model opens that product, and libelle becomes the title. The view model gets department
        /// 1 while produitView gets docid 2.
        /// </summary>
        private void EditProduit(long produitid, string libelle)
        {
            try
            {
                int mydepartid = 1;
                int docid = 2;
                ViewModelInitInfo seed = new()
                {
                    PrimaryKey = produitid,
                    UnitOfWorkFactory = null,
                    IsSharedTreeRoot = false,
                };
                var key = string.Format("Produit {0}", produitid);
                ProduitViewModel.Create(null, seed, key, null, mydepartid, false).ParentViewModel = this;
                var vm = ProduitViewModel.Create(null, seed, key, null, mydepartid, false);
                vm.ParentViewModel = this;
                wdd = new Window
                {
                    DataContext = vm,
                    Content = new produitView(docid)
                    {
                        DataContext = vm,
                    },
                    WindowState = WindowState.Maximized,
                    Title = string.Format("Produit {0}", libelle),
                };
                wdd.Closed += Wdd_Closed;
                wdd.ShowDialog();
            }
            catch (Exception ex)
            {
            }
        }

        /// <summary>
        /// Resets the entry row, then opens the product search window for the view model's site.
        /// Produitshow_Closed hands the selected product to setproduct when the window returns
        /// true.
        /// </summary>
        private void Search()
        {
            try
            {
                focucednewrow();
                produitshowView produitshow = new(this, 1, MyDataContext.Mysiteid);
                produitshow.Closed += Produitshow_Closed;
                mydbinit.Showwindow(produitshow);
            }
            catch (Exception ex)
            {
                DXMessageBox.Show(ex.Message);
            }
        }



        /// <summary>
        /// A true DialogResult passes SelectedProduct to setproduct; any other result leaves the
        /// entry row as Search left it.
        /// </summary>
        private void Produitshow_Closed(object? sender, EventArgs e)
        {
            try
            {
                var dd = sender as produitshowView;

                if (dd.DialogResult == true)
                {
                    setproduct(dd.SelectedProduct);
                }
            }
            catch (Exception ex)
            {
            }
        }

        /// <summary>
        /// Key handling for this control, run in the tunnelling phase before child controls receive
        /// the key. Enter moves focus to the next element instead of reaching the focused control.
        /// F2 and F8 do search and discount only for a document with Isedit true; F5 saves and F1
        /// calls CreateDocument with fbl without that condition. Escape resets the entry row.
        /// </summary>
        private void view_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            try
            {
                if (e.Key == Key.Enter)
                {
                    // Enter behaves like Tab: focus moves to the next element in tab order, and
                    // marking the key handled stops the focused control from also acting on it.
                    TraversalRequest tRequest = new(FocusNavigationDirection.Next);

                    UIElement keyboardFocus = Keyboard.FocusedElement as UIElement;
                    keyboardFocus?.MoveFocus(tRequest);
                    e.Handled = true;

                }
                else if ((Keyboard.Modifiers & ModifierKeys.Control) == ModifierKeys.Control)
                {
                    // Only the print, search and discount shortcuts are marked handled, so copy and
                    // paste still work inside editors on this control. They only act on a document
                    // already saved (Isedit).
                    if (MyDataContext.Isedit == true)
                    {
                        if (Keyboard.IsKeyDown(Key.P))
                        {
                            e.Handled = true;
                            MyDataContext.MyPrint("etat_bl");
                        }
                        else if (Keyboard.IsKeyDown(Key.F))
                        {
                            e.Handled = true;
                            Search();
                        }
                        else if (Keyboard.IsKeyDown(Key.R))
                        {
                            e.Handled = true;
                            EditRemise();
                        }
                    }

                }
                else if (e.Key == Key.F2)
                {
                    // Handled is set before the inner check, so F2 is consumed for a saved
                    // document even if the key is no longer down when the check runs.
                    if (MyDataContext.Isedit == true)
                    {
                        e.Handled = true;
                        {
                            if (Keyboard.IsKeyDown(Key.F2))
                            {
                                Search();
                            }
                        }
                    }
                }
                else if (e.Key == Key.F8)
                {
                    if (MyDataContext.Isedit == true)
                    {
                        e.Handled = true;
                        {
                            if (Keyboard.IsKeyDown(Key.F8))
                            {
                                EditRemise();
                            }
                        }
                    }
                }
                else if (e.Key == Key.F5)
                {
                    // F5 and F1 go through DataContext rather than MyDataContext. The as cast
                    // gives null if DataContext is another type; the call then throws and the
                    // outer catch discards it.
                    if (DataContext == null)
                    {
                        return;
                    }

                    (DataContext as fblViewModel).Save();
                }
                else if (e.Key == Key.F1)
                {
                    if (DataContext == null)
                    {
                        return;
                    }

                    (DataContext as fblViewModel).CreateDocument("fbl");
                }
                else if (e.Key == Key.Escape)
                {
                    focucednewrow();
                }
            }
            catch (Exception ex) { }
        }


            private void lookUpEditDatabase_Loaded(object sender, RoutedEventArgs e)
            {
            }

            /// <summary>
            /// Applies the stored column configuration first, so the layout pass that later
            /// positions the entry editors reads the final column visibility, order and widths. A
            /// new document puts focus on lookfournisseur and an existing one on the entry row. The
            /// LayoutUpdated subscription lets CreateDynamiclayoutitems run once the grid view is
            /// loaded. When modestock is above zero, the first and last typestocks ordered by
            /// typestockid give the captions of stkd and stkn.
            /// </summary>
            private void UserControl_Loaded(object sender, RoutedEventArgs e)
            {
                try
                {
                    loadcolumns();
                    if (MyDataContext.Isedit == false)
                    {
                        lookfournisseur.Focus();
                    }
                    else
                    {
                        focucednewrow();
                    }
                    griddet.LayoutUpdated += Griddet_LayoutUpdated;

                    if (mydbinit.modestock > 0)
                    {
                        // The query is not materialised, so Any, FirstOrDefault and LastOrDefault
                        // each send a separate query to the database.
                        var typestock = MyDataContext.mycontext.typestocks.AsNoTracking().OrderBy(x => x.typestockid);
                        if (typestock.Any())
                        {
                            // With a single typestock, both labels get the same libelle.
                            stkd.Content = typestock.FirstOrDefault().libelle;
                            stkn.Content = typestock.LastOrDefault().libelle;
                        }
                    }
                    txtdescription.EditValueChanged += txtdescription_EditValueChanged;
                    brupcolor.IsVisible = mydbinit.Istaillecouleur ? true : false;


                }
                catch (Exception ex) { }
            }

            /// <summary>
            /// F4 in the entry-row description box edits the description of Row0 rather than that
            /// of a grid line.
            /// </summary>
            private void txtdescription_KeyDown(object sender, KeyEventArgs e)
            {
                try
                {
                    if (Keyboard.IsKeyDown(Key.F4))
                    {
                        e.Handled = true;
                        editdescription(true);
                    }

                }
                catch (Exception) { }
            }

            /// <summary>
            /// Opens EditdescriptionView as a modal dialog, owned by the first MetroWindow and kept
            /// topmost when one exists. With isrow0 false and a current grid line, it edits that
            /// line and on OK writes description and descriptiontechnique both through SetCellValue
            /// and directly on the object, then refreshes the row. With isrow0 true it edits Row0
            /// with a detail id of 0 and copies the description into txtdescription.
            /// </summary>
            void editdescription(bool isrow0 = false)
            {
                try
                {
                    // The non-short-circuit & evaluates both sides. With isrow0 false and no
                    // current item, the else branch is skipped too, because it also needs isrow0.
                    if (!isrow0 & griddet.CurrentItem != null)
                    {
                        var rr = (Detailvente)griddet.CurrentItem;
                        // rr.id.Value throws for a line with no id, such as one not yet saved; the
                        // catch then ends the call without opening the dialog.
                        var wd = new EditdescriptionView(rr, 15, MyDataContext.Entity.fblid, rr.id.Value);
                        var w = Application.Current.Windows.OfType<MahApps.Metro.Controls.MetroWindow>().FirstOrDefault();
                        if (w != null)
                        {
                            wd.Owner = w;
                            wd.Topmost = true;
                        }

                        if (wd.ShowDialog() == true)
                        {
                            var col = griddet.Columns.Where(x => x.FieldName == "description").FirstOrDefault();
                            if (col != null)
                            {
                                // The grid cells are written through SetCellValue and the object
                                // fields are set just after, so both the grid editor and the bound
                                // line hold the new text.
                                griddet.SetCellValue(gridview.FocusedRowHandle, col, wd.txtdescription.Text);
                            }
                            var col2 = griddet.Columns.Where(x => x.FieldName == "descriptiontechnique").FirstOrDefault();
                            if (col2 != null)
                            {
                                griddet.SetCellValue(gridview.FocusedRowHandle, col2, wd.txtdescriptiontechnique.Text);
                            }
                            rr.description = wd.txtdescription.Text;
                            rr.descriptiontechnique = wd.txtdescriptiontechnique.Text;
                            // The current item and focused handle are captured before
                            // focucednewrow moves focus to the entry controls, then restored so
                            // the edited line stays selected.
                            var currentitem = griddet.CurrentItem;
                            var ff = gridview.FocusedRowHandle;
                            griddet.RefreshRow(ff);
                            focucednewrow();
                            gridview.FocusedRowHandle = ff;
                            griddet.CurrentItem = currentitem;
                        }
                    }
                    else if (isrow0)
                    {
                        // Row0 has no stored line yet, so 0 is passed as the detail id.
                        var wd = new EditdescriptionView(Row0, 15, MyDataContext.Entity.fblid, _detid: 0);
                        var w = Application.Current.Windows.OfType<MahApps.Metro.Controls.MetroWindow>().FirstOrDefault();
                        if (w != null)
                        {
                            wd.Owner = w;
                            wd.Topmost = true;
                        }

                        if (wd.ShowDialog() == true)
                        {
                            Row0.description = wd.txtdescription.Text;
                            Row0.descriptiontechnique = wd.txtdescriptiontechnique.Text;
                            // Setting the box raises txtdescription_EditValueChanged once it is
                            // subscribed in UserControl_Loaded, which writes the same text back to
                            // Row0.description.
                            txtdescription.Text = wd.txtdescription.Text;
                        }
                    }
                }
                catch (Exception ex) { }

            }

            private void txtdescription_Button_Click(object sender, RoutedEventArgs e)
            {
                try
                {
                    editdescription(true);
                }
                catch (Exception ex) { }
            }

            /// <summary>
            /// Keeps Row0.description in step with the entry-row description box; a null value is
            /// stored as an empty string, never as null.
            /// </summary>
            private void txtdescription_EditValueChanged(object sender, EditValueChangedEventArgs e)
            {
                try
                {
                    if (e.NewValue != null)
                    {
                        Row0.description = e.NewValue.ToString();
                    }
                    else
                    {
                        Row0.description = "";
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
            /// Derives the net columns from the gross ones by applying the three discounts in turn
            /// as percentages, so they compound rather than add. Example: totalht 100 with remise
            /// 10 and remise2 5 gives 100 × 0.90 × 0.95 = 85.5. Callers set totalht and prixttc
            /// beforehand, because this method only reads them. The in modifier only prevents
            /// reassigning the reference; the fields of the Detailvente object are still changed.
            /// </summary>
            private void calculprix(in Detailvente rr, string colname, decimal colvalue)
            {
                try
                {
                    rr.totalhtnet = rr.totalht * (1 - rr.remise / 100) * (1 - rr.remise2 / 100) * (1 - rr.remise3 / 100);
                    // A typed gross total with taxes is kept as entered; any other edit recomputes
                    // it as prixttc × qte.
                    rr.totalttc = colname == "totalttc" ? rr.totalttc : rr.prixttc * rr.qte;
                    rr.totalttcnet = rr.totalttc * (1 - rr.remise / 100) * (1 - rr.remise2 / 100) * (1 - rr.remise3 / 100);
                    rr.prixttcnet = rr.prixttc * (1 - rr.remise / 100) * (1 - rr.remise2 / 100) * (1 - rr.remise3 / 100);
                }
                catch (Exception ex)
                {


                }

            }

            /// <summary>
            /// Recomputes a grid line when one of its quantity, price, discount or total cells is
            /// validated, writing straight into the Detailvente. Each case parses the value to set
            /// IsValid, then converts it with Convert.ToDecimal; a value that cannot be converted
            /// throws there and the catch leaves that line's fields unchanged. qte must be above
            /// zero and each discount between 0 and 100 inclusive; prices and totals accept any
            /// decimal.
            /// </summary>
            private void gridview_ValidateCell(object sender, GridCellValidationEventArgs e)
            {
                try
                {
                    bool isnumber = false;
                    Detailvente rr = (Detailvente)e.Row;
                    decimal decval = 0;
                    decimal decval2;
                    switch (e.Column.FieldName)
                    {
                        case "qte":
                            // TryParse only feeds IsValid; the stored value comes from
                            // Convert.ToDecimal on the next lines.
                            isnumber = decimal.TryParse(e.Value.ToString(), out decval2);
                            e.IsValid = isnumber && decval2 > 0;
                            decval = System.Convert.ToDecimal(e.Value);
                            rr.qte = decval;
                            rr.totalht = rr.qte * rr.prixht;
                            calculprix(in rr, e.Column.FieldName, decval);
                            break;
                        case "prixht":
                            isnumber = decimal.TryParse(e.Value.ToString(), out decval2);
                            e.IsValid = isnumber;
                            decval = System.Convert.ToDecimal(e.Value);
                            rr.prixht = decval;
                            rr.totalht = rr.qte * rr.prixht;
                            // Gross unit price with taxes: dc and fodec are added and applied
                            // first, then tva on the result. Example: prixht 100, dc 1, fodec 1,
                            // tva 19 gives 100 × 1.02 × 1.19 = 121.38.
                            rr.prixttc = rr.prixht * (1 + (rr.dc + rr.fodec) / 100) * (1 + rr.tva / 100);
                            calculprix(in rr, e.Column.FieldName, decval);
                            break;
                        case "remise":
                            isnumber = decimal.TryParse(e.Value.ToString(), out decval2);
                            // Each discount column is checked against the 0 to 100 range; the
                            // other two discounts are left as they are and calculprix compounds
                            // all three.
                            e.IsValid = isnumber && decval2 >= 0 && decval2 <= 100;
                            decval = System.Convert.ToDecimal(e.Value);
                            rr.remise = decval;
                            calculprix(in rr, e.Column.FieldName, decval);
                            break;
                        case "remise2":
                            isnumber = decimal.TryParse(e.Value.ToString(), out decval2);
                            e.IsValid = isnumber && decval2 >= 0 && decval2 <= 100;
                            decval = System.Convert.ToDecimal(e.Value);
                            rr.remise2 = decval;
                            calculprix(in rr, e.Column.FieldName, decval);
                            break;
                        case "remise3":
                            isnumber = decimal.TryParse(e.Value.ToString(), out decval2);
                            e.IsValid = isnumber && decval2 >= 0 && decval2 <= 100;
                            decval = System.Convert.ToDecimal(e.Value);
                            rr.remise3 = decval;
                            calculprix(in rr, e.Column.FieldName, decval);
                            break;
                        case "totalht":
                            isnumber = decimal.TryParse(e.Value.ToString(), out decval2);
                            e.IsValid = isnumber;
                            decval = System.Convert.ToDecimal(e.Value);
                            rr.totalht = decval;

                            // Unit price is taken back from the total. With qte 0 the decimal
                            // division throws, leaving totalht changed but prixht and the later
                            // fields untouched.
                            rr.prixht = rr.totalht / rr.qte;
                            rr.prixttc = rr.prixht * (1 + (rr.dc + rr.fodec) / 100) * (1 + rr.tva / 100);
                            calculprix(in rr, e.Column.FieldName, decval);
                            break;
                        case "prixttc":
                            isnumber = decimal.TryParse(e.Value.ToString(), out decval2);
                            e.IsValid = isnumber;
                            decval = System.Convert.ToDecimal(e.Value);
                            rr.prixttc = decval;
                            rr.totalttc = decval * rr.qte;
                            rr.prixttc = rr.totalttc / rr.qte;
                            // Reverses the tax formula: dividing by (1 + (dc + fodec)/100) × (1 +
                            // tva/100) gives the total before taxes, for example 121.38 / (1.02 ×
                            // 1.19) = 100.
                            rr.totalht = rr.totalttc / ((1 + (rr.dc + rr.fodec) / 100) * (1 + rr.tva / 100));
                            rr.prixht = rr.totalht / rr.qte;
                            calculprix(in rr, e.Column.FieldName, decval);
                            break;
                        case "totalttc":
                            isnumber = decimal.TryParse(e.Value.ToString(), out decval2);

                            e.IsValid = isnumber;
                            decval = System.Convert.ToDecimal(e.Value);
                            rr.totalttc = decval;

                            rr.prixttc = rr.totalttc / rr.qte;
                            rr.totalht = rr.totalttc / ((1 + (rr.dc + rr.fodec) / 100) * (1 + rr.tva / 100));
                            rr.prixht = rr.totalht / rr.qte;
                            calculprix(in rr, e.Column.FieldName, decval);
                            break;
                        // A typed net total with taxes is turned into a discount. If it exceeds
                        // the gross total, the gross side is raised to match and every discount is
                        // cleared. If the gross total is zero, it is taken from the net with no
                        // discount. Otherwise remise becomes the percentage gap and remise2 and
                        // remise3 are cleared. calculprix is not called in this case.
                        case "totalttcnet":
                            isnumber = decimal.TryParse(e.Value.ToString(), out decval2);

                            e.IsValid = isnumber;
                            decval = System.Convert.ToDecimal(e.Value);
                            rr.totalttcnet = decval;
                            rr.prixttcnet = rr.totalttcnet / rr.qte;
                            rr.totalhtnet = rr.totalttcnet / ((1 + (rr.dc + rr.fodec) / 100) * (1 + rr.tva / 100));
                            if (rr.totalttc < rr.totalttcnet)
                            {
                                rr.totalttc = rr.totalttcnet;
                                rr.prixttc = rr.totalttcnet / rr.qte;
                                rr.remise = 0;
                                rr.remise2 = 0;
                                rr.remise3 = 0;
                                rr.totalht = rr.totalttc / ((1 + (rr.dc + rr.fodec) / 100) * (1 + rr.tva / 100));
                                rr.prixht = rr.totalht / rr.qte;
                            }
                            else if (rr.totalttc == 0)
                            {
                                rr.remise = 0;
                                rr.totalttc = rr.totalttcnet;
                                rr.prixttc = rr.totalttcnet / rr.qte;
                                rr.remise = 0;
                                rr.remise2 = 0;
                                rr.remise3 = 0;
                                rr.totalht = rr.totalttc / ((1 + (rr.dc + rr.fodec) / 100) * (1 + rr.tva / 100));
                                rr.prixht = rr.totalht / rr.qte;
                            }
                            else
                            {
                                // Example: totalttc 200 and totalttcnet 150 give remise (1 -
                                // 150/200) × 100 = 25, with remise2 and remise3 reset to 0.
                                rr.remise = (1 - rr.totalttcnet / rr.totalttc) * 100;
                                rr.remise2 = 0;
                                rr.remise3 = 0;
                            }

                            break;
                        // Same rule on the before-tax side. The net total with taxes is first
                        // rebuilt from the typed net HT with the forward tax formula, then
                        // totalhtnet is compared with totalht. Example: totalht 80 and totalhtnet
                        // 60 give remise 25; a net of 90 would become the new totalht with no
                        // discount.
                        case "totalhtnet":
                            isnumber = decimal.TryParse(e.Value.ToString(), out decval2);

                            e.IsValid = isnumber;
                            decval = System.Convert.ToDecimal(e.Value);
                            rr.totalhtnet = decval;
                            rr.totalttcnet = rr.totalhtnet * (1 + (rr.dc + rr.fodec) / 100) * (1 + rr.tva / 100);
                            rr.prixttcnet = rr.totalttcnet / rr.qte;
                            if (rr.totalht < rr.totalhtnet)
                            {
                                rr.totalttc = rr.totalttcnet;
                                rr.prixttc = rr.totalttcnet / rr.qte;
                                rr.remise = 0;
                                rr.remise2 = 0;
                                rr.remise3 = 0;
                                rr.totalht = rr.totalhtnet;
                                rr.prixht = rr.totalht / rr.qte;
                            }
                            else if (rr.totalht == 0)
                            {
                                rr.totalht = rr.totalhtnet;
                                rr.prixht = rr.totalht / rr.qte;

                                rr.totalttc = rr.totalttcnet;
                                rr.prixttc = rr.totalttcnet / rr.qte;
                                rr.remise = 0;
                                rr.remise2 = 0;
                                rr.remise3 = 0;
                            }
                            else
                            {
                                rr.remise = (1 - rr.totalhtnet / rr.totalht) * 100;
                                rr.remise2 = 0;
                                rr.remise3 = 0;
                            }
                            break;
                    }
                }
                catch (Exception ex)
                {


                }

            }

            private void PART_code_EditValueChanged(object sender, EditValueChangedEventArgs e)
            {
            }


        private void lookproduct_AccessKeyPressed(object sender, AccessKeyPressedEventArgs e)
        {
        }

        private long? produitid { get; set; }
        /// <summary>
        /// Entry row edited through the generated panel editors. It is replaced by a fresh object
        /// on each focucednewrow and on each lookproduct change, and is passed to addrowdet when
        /// the user adds it.
        /// </summary>
        Detailvente Row0 { get; set; }

        /// <summary>
        /// Loads the chosen product into a fresh Row0. A value that parses as long is passed as the
        /// id; null, or anything that does not parse, passes null to getproduitbyid. The reference
        /// and code boxes are then filled from Row0, and affectrow0tospinedit copies its numbers
        /// into the SpinEdits.
        /// </summary>
        private void lookproduct_EditValueChanged(object sender, EditValueChangedEventArgs e)
            {
                try
                {

                    // A new object is created before the lookup, so values typed for a previous
                    // product are dropped even when the new value is null.
                    Row0 = new Detailvente();
                    if (e.NewValue != null)
                    {
                        long prodid = 0;
                        if (long.TryParse(e.NewValue.ToString(), out prodid))
                        {

                        MyDataContext.getproduitbyid(prodid, Row0);

                    }
                        else
                        {

                        MyDataContext.getproduitbyid(null, Row0);
                    }
                    }
                    else
                    {
                    MyDataContext.getproduitbyid(null, Row0);
                }

                if (Row0 != null)
                {
                    txtreference.EditValue = Row0.reference;
                    txtcode.EditValue = Row0.code;
                }
                else
                {
                    txtreference.EditValue = "";
                    txtcode.EditValue = "";
                }
                // Called last so the SpinEdits show the values getproduitbyid placed in Row0.
                affectrow0tospinedit();
            }
                catch (Exception ex)
                {


                }
            }

            private void Button_Click_1(object sender, RoutedEventArgs e)
            {

            }

        /// <summary>
        /// Deletes the current line after checks in this order: transferred document,
        /// deletedocachat right, line fully transferred, then a yes/no confirmation. Event
        /// arguments are never read, which lets the context menu call this handler with null.
        /// </summary>
        private void btdelete_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                object cc = griddet.CurrentItem;
                if (cc != null)
                {
                    if (MyDataContext.Entity.transfere == true)
                    {
                        DXMessageBox.Show("Suppression impossible ,bl facturé");
                        return;
                    }
                    Detailvente rr = (Detailvente)cc;
                    if (mydbinit.verifdroitbyname("deletedocachat") == false)
                    {
                        DXMessageBox.Show("Suppression non autorisé");
                        return;
                    }
                    // A line whose qte equals qtetrans is refused with the same message as a
                    // transferred document; a partly transferred line can still be deleted.
                    if (rr.qte == rr.qtetrans)
                    {
                        DXMessageBox.Show("Suppression impossible ,bl facturé");
                        return;
                    }
                    if (DXMessageBox.Show("Confirmation", ViewResources.Confirmation_Delete_row, MessageBoxButton.YesNo) == MessageBoxResult.No)
                    {
                        return;
                    }
                    // In Istaillecouleur mode, another line with the same produitid but a
                    // different id makes the code ask a second question. A yes passes that line's
                    // produitid to deleterowdet along with the line id; a no deletes only this
                    // line.
                    if (mydbinit.Istaillecouleur)
                    {
                        bool a = false;
                        // Only the first such line is used, and its produitid equals rr.produitid
                        // by this filter.
                        var autreligne = MyDataContext.Listedets.Where(x => x.produitid ==rr.produitid && x.id!=rr.id).FirstOrDefault();
                        if (autreligne != null)
                        {
                            if (DXMessageBox.Show(ViewResources.Confirmation_Caption, "Voulez vous supprimer l'article parent", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
                            {
                                a = true;
                            }

                        }
                        if(a==true)
                        {
                            MyDataContext.deleterowdet(rr.id.Value,autreligne.produitid.Value);
                        }
                        else
                        {
                            MyDataContext.deleterowdet(rr.id.Value);

                        }
                    }
                    else
                    {
                        MyDataContext.deleterowdet(rr.id.Value);
                    }
                }
            }
            catch (Exception ex)
            {
            }
        }

        private void mybuttonadd_Click(object sender, RoutedEventArgs e)
            {
                try
                {
                    focucednewrow();
                }
                catch (Exception ex) { }
            }
            private void mybuttonadd_GotFocus(object sender, RoutedEventArgs e)
            {

            }

            private void mybuttonadd_LostFocus(object sender, RoutedEventArgs e)
            {


            }

            /// <summary>
            /// Moves the focused line one place up in Listedets and renumbers the lines with
            /// Rorder(2), then selects and focuses the moved line. The top row, handle 0, and the
            /// new-item row, whose handle is negative, are left where they are.
            /// </summary>
            private void btuprow_Click(object sender, RoutedEventArgs e)
            {
                try
                {
                    if (griddet.CurrentItem == null)
                    {
                        return;
                    }
                    object vv = griddet.CurrentItem;
                    int focusedhandle = gridview.FocusedRowHandle;
                    if (focusedhandle > 0)
                    {
                        int newid = focusedhandle - 1;
                        // Row handles are used directly as list indexes, so the move lands on the
                        // right line only while the grid shows Listedets in collection order.
                        MyDataContext.Listedets.Move(focusedhandle, focusedhandle - 1);
                        MyDataContext.Rorder(2);
                        griddet.UnselectAll();
                        griddet.View.FocusedRowHandle = newid;
                        griddet.SelectItem(newid);

                    }
                }
                catch (Exception ex)
                {
                }
            }

            /// <summary>
            /// Mirror of btuprow_Click. The new-item row is excluded by the &gt;= 0 test, and the
            /// last visible line cannot move down because the handle must be below VisibleRowCount
            /// - 1.
            /// </summary>
            private void btdownrow_Click(object sender, RoutedEventArgs e)
            {
                try
                {
                    if (griddet.CurrentItem == null)
                    {
                        return;
                    }

                    object vv = griddet.CurrentItem;

                    int focusedhandle = gridview.FocusedRowHandle;
                    if (focusedhandle >= 0 & focusedhandle < griddet.VisibleRowCount - 1)
                    {
                        int newid = focusedhandle + 1;
                        MyDataContext.Listedets.Move(focusedhandle, focusedhandle + 1);
                        MyDataContext.Rorder(2);
                        griddet.UnselectAll();
                        griddet.View.FocusedRowHandle = newid;
                        griddet.SelectItem(newid);

                    }
                }
                catch (Exception ex)
                {
                }
            }

            /// <summary>
            /// Marks invalid-row exceptions handled with ExceptionMode.NoAction, so rows rejected
            /// by TableView_ValidateRow produce no error dialog.
            /// </summary>
            private void gridview_InvalidRowException(object sender, InvalidRowExceptionEventArgs e)
            {
                try
                {
                    e.Handled = true;
                    e.ExceptionMode = ExceptionMode.NoAction;
                }
                catch (Exception ex)
                {
                }
            }

            /// <summary>
            /// Blocks editing of grid lines in four cases: modeaffichedetdocument is 1, the
            /// document is transferred, the user lacks updatedocachat, or notupdatedocregle is set
            /// and the document has acompte and totalqte above zero. All four checks run and any
            /// one sets Cancel. Unlike the other handlers, this one rethrows exceptions.
            /// </summary>
            private void gridview_RowEditStarting(object sender, RowEditStartingEventArgs e)
            {
                try
                {
                    if (mydbinit.modeaffichedetdocument == 1)
                    {
                        e.Cancel = true;
                    }
                    if (MyDataContext.Entity.transfere == true)
                    {
                        e.Cancel = true;
                    }
                if (mydbinit.verifdroitbyname("updatedocachat") == false)
                {
                    e.Cancel = true;
                }
                    // The payment lock applies only to users whose rights carry notupdatedocregle;
                    // EditRemise applies it to every user.
                    if (mydbinit.CurrentUserdroit.notupdatedocregle == true)
                    {
                        if (MyDataContext.Entity.acompte > 0 && MyDataContext.Entity.totalqte > 0)
                        {
                            e.Cancel = true;
                        }
                    }


                }
                catch (Exception) { throw; }
            }

            /// <summary>
            /// Product of the last line added through addrow0. When Showlastprod is on,
            /// focucednewrow loads it back into the entry row so the same product can be added
            /// again.
            /// </summary>
            private System.Nullable<long> Ancienprodid { get; set; }

            /// <summary>
            /// Resets the entry row to a blank line with no product, qte 1 and prixht 0, clears the
            /// description box and the view model's product, then chooses where focus goes. With
            /// Showlastprod, the last added product is loaded again and focus goes to lookproduct.
            /// Otherwise focus goes to the reference box if its label item is visible, else the
            /// code box, else lookproduct. Many handlers call this, so values typed in the entry
            /// row are dropped whenever they run.
            /// </summary>
            private void focucednewrow()
            {
                try
                {
                    Row0 = new Detailvente();
                    Row0.produitid = null;
                    Row0.qte = 1;
                    Row0.prixht = 0;
                    Row0.description = "";
                    txtdescription.EditValue = "";
                    // addrow0 copies Myproduitid into Row0.produitid, so clearing it here means no
                    // line can be added until a product is chosen again.
                    MyDataContext.Myproduitid = null;
                    if (mydbinit.Showlastprod)
                    {
                        MyDataContext.Myproduitid = Ancienprodid;
                        if (Ancienprodid != null)
                        {
                            // Reloads the product through the same code lookup as the search
                            // window, so the entry row shows its current values rather than those
                            // of the previous line.
                            MyDataContext.setproduitbycode(Ancienprodid.ToString());
                        }
                    lookproduct.Focus();
                }
                    else if (lb_reference.Visibility == Visibility.Visible)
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
                catch (Exception ex)
                {
                }
            }

            /// <summary>
            /// Grid key handling. F2 searches and F4 edits the current line's description. F8 opens
            /// the discount window for a saved document. Every key pressed with Ctrl is marked
            /// handled, and Ctrl+F also searches. Tab, Shift+Tab, Enter, Right and Left then move
            /// cell by cell, skipping columns whose TabStop is false, and Escape returns to the
            /// entry row.
            /// </summary>
            private void griddet_PreviewKeyDown(object sender, KeyEventArgs e)
            {
                try
                {
                    GridControl ddg = (GridControl)sender;

                    ColumnBase currentfocused;
                    int direction = 0;
                    if (e.Key == Key.F2)
                    {
                        e.Handled = true;
                        Search();
                    }
                    else if (e.Key == Key.F4)
                    {
                        e.Handled = true;
                        editdescription();
                    }
                    else if (e.Key == Key.F8)
                    {
                        if (MyDataContext.Isedit == true)
                        {
                            e.Handled = true;
                            {
                                if (Keyboard.IsKeyDown(Key.F8))
                                {
                                    EditRemise();
                                }
                            }
                        }
                    }
                    else if ((Keyboard.Modifiers & ModifierKeys.Control) == ModifierKeys.Control)
                    {
                        // Marking all Ctrl keys handled also keeps the grid from acting on other
                        // Ctrl shortcuts.
                        e.Handled = true;
                        if (Keyboard.IsKeyDown(Key.F))
                        {
                            Search();
                        }
                    }
                    switch (e.Key)
                    {
                        case Key.Tab:
                            // Shift+Tab moves backwards; plain Tab, Enter and Right all move
                            // forwards.
                            direction = Keyboard.Modifiers.HasFlag(ModifierKeys.Shift) ? -1 : 1;
                            break;
                        case Key.Enter:
                            direction = 1;
                            break;
                        case Key.Right:
                            direction = 1;
                            break;
                        case Key.Left:
                            direction = -1;
                            break;
                        // Escape leaves the grid for the entry row and returns before the movement
                        // loop.
                        case Key.Escape:

                            focucednewrow();
                            return;
                    }

                    if (direction == 0)
                    {
                        return;
                    }

                    // Moves again while the new column is not a tab stop. The loop also ends when
                    // a move leaves CurrentColumn unchanged, as happens at the end of the grid.
                    do
                    {
                        currentfocused = ddg.CurrentColumn;
                        if (direction == 1)
                        {
                            ddg.View.MoveNextCell();
                        }
                        else
                        {
                            ddg.View.MovePrevCell();
                        }
                    } while (!ddg.CurrentColumn.TabStop && currentfocused != ddg.CurrentColumn);


                    // Handled is set for every movement key so the grid's own navigation does not
                    // move a second cell.
                    e.Handled = true;
                }
                catch (Exception ex) { }
            }

            private void buttonsave_Click(object sender, RoutedEventArgs e)
            {
                try
                {
                    focucednewrow();
                }
                catch (Exception ex)
                { }
            }

            /// <summary>
            /// Every finished grid line edit sends focus back to the entry row.
            /// </summary>
            private void gridview_RowEditFinished(object sender, RowEditFinishedEventArgs e)
            {
                try
                {
                    focucednewrow();
                }
                catch (Exception ex) { }
            }

            private void lookfournisseur_EditValueChanged(object sender, EditValueChangedEventArgs e)
            {

            }

            /// <summary>
            /// Opens the column chooser for fblwindowView and Detailvente over griddet, owned by
            /// the first MetroWindow when one exists. Choixcolonne_Closed applies the saved
            /// configuration again when it closes.
            /// </summary>
            private void btconfig_Click(object sender, RoutedEventArgs e)
            {
                try
                {
                    ChoixColonneWindow choixcolonne = new("fblwindowView", "Detailvente", griddet);
                    choixcolonne.Closed += Choixcolonne_Closed;
                    try
                    {
                        var w = Application.Current.Windows.OfType<MahApps.Metro.Controls.MetroWindow>().FirstOrDefault();
                        if (w != null)
                        {
                            choixcolonne.Owner = w;

                        }

                    }
                    catch (Exception)
                    {
                    }
                    choixcolonne.ShowDialog();
                }
                catch (Exception ex)
                {
                }
            }

            /// <summary>
            /// Applies the stored column setup for fblwindowView, taken from the first master view
            /// returned, with detail rows ordered by ordree. Left- and right-pinned columns are
            /// never touched. Every other configured column gets visibility, caption and minimum
            /// width. Visible configured columns are then numbered in ordree order, starting right
            /// after the left-pinned columns, and also get TabStop and ReadOnly. Columns with no
            /// configuration row keep their current settings.
            /// </summary>
            private void loadcolumns()
            {
                try
                {
                    var myview = mydbinit.GetListMasterview("fblwindowView", MyDataContext.mycontext);
                    if (myview == null || !myview.Any())
                    {
                        return;
                    }
                    int MyViewid = myview.FirstOrDefault().masterviewid;
                    // details is an unexecuted query, so each Where below on it is a separate
                    // database query.
                    var details = MyDataContext.mycontext.masterviewdets.AsNoTracking().Where(x => x.masterviewid == MyViewid).OrderBy(x => x.ordree);

                    // Example: with two left-pinned columns, the first visible configured column
                    // gets VisibleIndex 2 and the next one 3.
                    int visibleindex = mycalcul.Count(griddet.Columns.Where(x => x.Fixed == FixedStyle.Left));
                    foreach (GridColumn col in griddet.Columns)
                    {
                        if (col.Fixed == FixedStyle.Left || col.Fixed == FixedStyle.Right)
                        {
                            continue;
                        }
                        var configcolonne = details.Where(x => x.libelle == col.FieldName).FirstOrDefault();
                        if (configcolonne != null)
                        {

                            col.Visible = configcolonne.visible;
                            col.Header = configcolonne.caption;
                            col.MinWidth = configcolonne.minlargeur;
                        }
                    }
                    foreach (var cc in details.Where(x => x.visible == true).OrderBy(x => x.ordree))
                    {
                        // Only unpinned columns are reordered, so pinned ones keep their place at
                        // the edges.
                        var cx = griddet.Columns.Where(x => x.FieldName == cc.libelle && x.Fixed == FixedStyle.None).FirstOrDefault();

                        if (cx != null)
                        {
                            cx.Header = cc.caption;
                            cx.VisibleIndex = visibleindex;
                            cx.ActualVisibleIndex = visibleindex;
                            cx.MinWidth = cc.minlargeur;
                            cx.TabStop = cc.isfocusable;
                            cx.ReadOnly = cc.isreadonly;
                            visibleindex++;
                        }

                    }
                    griddet.RefreshData();
                }
                catch (Exception ex)
                {
                }
            }

            private void Choixcolonne_Closed(object sender, EventArgs e)
            {
                try
                {
                    loadcolumns();
                }
                catch (Exception ex)
                {


                }
            }
            /// <summary>
            /// Returns an empty string when the document may be changed, otherwise the message to
            /// show. The checks are, in order: not yet saved, transferred, no updatedocachat right,
            /// and the payment lock used in gridview_RowEditStarting. An exception during the
            /// checks is reported as no permission.
            /// </summary>
            string verifupdatedoc()
            {
                try
                {
                    if (MyDataContext.Isedit == false)
                    {
                        return "Document Vide";
                    }
                    if (MyDataContext.Entity.transfere == true)
                    {
                        return "Document Tansferé";
                    }

                    if (mydbinit.verifdroitbyname("updatedocachat") == false)
                    {
                        return "Modification non autorisé";
                    }
 
                    if (mydbinit.CurrentUserdroit.notupdatedocregle == true)
                    {
                        if (MyDataContext.Entity.acompte > 0 && MyDataContext.Entity.totalqte > 0)
                        {
                        return "Operation Réfusé,Reglement affecté ! ";
                        }
                    }
                }
                catch (Exception)
                {
                    return "Modification non autorisé";

                }
                return "";
            }
            /// <summary>
            /// Opens the document-level discount window once verifupdatedoc returns an empty
            /// string. Current totals are passed under named keys with type id 15.
            /// refreshallafter_Closed reloads the document whichever way the window closes.
            /// </summary>
            private void txtremise_Click(object sender, RoutedEventArgs e)
            {
                try
                {
                    string d = verifupdatedoc();
                if (d != null && d.Length > 0)
                {
                    DXMessageBox.Show(d);
                    return;
                }

                var fbln = MyDataContext.Entity.fblnumero;
                var totalttc = MyDataContext.Entity.totalttc;
                var totalnetht = MyDataContext.Entity.totalnetht;
                var rrmise = MyDataContext.Entity.remise;
                var vremise = MyDataContext.Entity.vremise;
                var totalbrutht = MyDataContext.Entity.totalbrutht;
                int timbre = 0;
                decimal TotalBrut = 0;
                // With a document discount already set, the gross figure is rebuilt from the
                // lines' totalttc; without one, the document's totalttc is already gross.
                if (rrmise > 0)
                {
                    TotalBrut = MyDataContext.Listedets.Sum(x => x.totalttc);
                }
                else
                {
                    TotalBrut = totalttc;
                }
                // Discount amount with taxes, less the timbre, which is always 0 here. Example:
                // lines summing to 500 with a document totalttc of 450 give Myvremisettc 50.
                decimal vremisettc = TotalBrut - totalttc;
                vremisettc = vremisettc - timbre;

                int tyid = 15;
                masterremise mymremise = new();
                masterremiseViewModel mydcremise = new(mymremise);
                mydcremise.getparams(new Dictionary<string, object>()
                    {
                              { "documentid",MyDataContext.Entity.fblid},
                             { "Mytitle"," BL Achat N° : " + MyDataContext.Entity.fblnumero.ToString() },
                              {"Myinitnet",MyDataContext.Entity.totalttc },
                             { "Myinitbrutnet",TotalBrut },
                                 {"Myinithtnet",totalnetht},
                                 {"Myinitpremise",rrmise},
                                 { "Myinitvremise",vremise},
                                 {"Myvremisettc",vremisettc},
                             { "typeid",tyid},
                              {"Myinittimbre",timbre},
                              {"Myinitht",totalbrutht}
                    });

                mymremise.DataContext = mydcremise;
                mymremise.Closed += refreshallafter_Closed;
                mymremise.ShowDialog();

            }
                catch (Exception ex)
                {
                }
            }

            /// <summary>
            /// Runs after every close of the discount window, including a cancel: refresh first,
            /// then rebuild the grid lines.
            /// </summary>
            private void refreshallafter_Closed(object sender, EventArgs e)
            {
                try
                {
                    MyDataContext.myrefresh();
                    MyDataContext.remplirgriddet();
                }
                catch (Exception)
                { }

            }

            /// <summary>
            /// Shows the history for the entry row's product when one is chosen. Otherwise it uses
            /// the current grid line, unless that is the new-item row. txtjournal is cleared only
            /// in the second case.
            /// </summary>
            private void btshowjournal_Click(object sender, RoutedEventArgs e)
            {
                try
                {
                    if (MyDataContext.Myproduitid != null)
                    {
                        MyDataContext.ShowMyJournal(MyDataContext.Myproduitid);

                    }
                    else if (griddet.CurrentItem != null && gridview.FocusedRowHandle != DataControlBase.NewItemRowHandle)
                    {
                        txtjournal.Text = "";
                        Detailvente r = griddet.CurrentItem as Detailvente;
                        if (r == null)
                        {
                            return;
                        }
                        MyDataContext.ShowMyJournal(r.produitid);
                    }
                }
                catch (Exception ex)
                {
                }

            }



            private void btfonction1_Click(object sender, RoutedEventArgs e)
            {
                try
                {
                    MyDataContext.Cloner(null);
                }
                catch (Exception ex)
                { }
            }
        private void btfonction2_Click(object sender, RoutedEventArgs e)
            {
            try
            {
                MyDataContext.SendEmail();
            }
            catch (Exception)
            {

               
            }

            }
            /// <summary>
            /// Prints with the etat_blsansprix report name; Ctrl+P prints etat_bl instead.
            /// </summary>
            private void btprint1_Click(object sender, RoutedEventArgs e)
            {
                try
                {
                    MyDataContext.MyPrint("etat_blsansprix");
                }
                catch (Exception)
                {

                }

            }
            private void btsearch_Click(object sender, RoutedEventArgs e)
            {
                try
                {
                    Search();
                }
                catch (Exception ex)
                {


                }
            }

            /// <summary>
            /// Builds the entry-row editors when the grid loads; focus goes to the entry row only
            /// for a saved document.
            /// </summary>
            private void griddet_Loaded(object sender, RoutedEventArgs e)
            {
                try
                {
                    initrow0();
                    if (MyDataContext.Isedit)
                    {
                        focucednewrow();
                    }


                }
                catch (Exception ex)
                {


                }
            }
            /// <summary>
            /// Builds the entry panel to match the grid. Visible columns other than ordre and those
            /// whose field starts with action are walked in VisibleIndex order. An existing layout
            /// item named lb_ plus the field name is moved to the end of the panel; otherwise a new
            /// one is created. Decimal columns and columns with SpinEditSettings get a SpinEdit
            /// wired to the recalculation handlers; the rest get a TextEdit. Tab indexes start at
            /// 4, and btaddrow0 is moved from lgjournal to the end of the panel.
            /// </summary>
            private void initrow0()
            {
                try
                {
                    int indextabb = 4;
                    foreach (var item in griddet.Columns.Where(x => x.Visible == true && x.FieldName != "ordre" && !x.FieldName.StartsWith("action")).OrderBy(x => x.VisibleIndex))
                    {
                        string elem_search_string = "lb_" + item.FieldName;

                        var layoutItem = TreeHelper.FindChild<DevExpress.Xpf.LayoutControl.LayoutItem>(dynamicInputPanel, elem_search_string);
                        if (layoutItem != null)
                        {
                            layoutItems.Add(layoutItem);
                            // Removing and re-adding puts an existing item after those already
                            // placed, so the panel order follows the column order.
                            dynamicInputPanel.Children.Remove(layoutItem);
                            dynamicInputPanel.Children.Add(layoutItem);

                        }
                        else
                        {

                            DevExpress.Xpf.LayoutControl.LayoutItem l1 = new()
                            {
                                LabelPosition = DevExpress.Xpf.LayoutControl.LayoutItemLabelPosition.Top,
                                Label = item.Header.ToString() != "" ? item.Header : "   ",
                                Tag = elem_search_string,
                                Name = elem_search_string,
                                FontWeight = FontWeights.DemiBold,
                                HorizontalContentAlignment = HorizontalAlignment.Center,
                                LabelHorizontalAlignment = HorizontalAlignment.Center,
                            };
                            var settingss = item.EditSettings;

                            // The && binds tighter than ||, so the test is "Decimal field" or "has
                            // SpinEditSettings".
                            if (item.FieldType.Name == "Decimal" || settingss != null && settingss is DevExpress.Xpf.Editors.Settings.SpinEditSettings)
                            {
                                // IsReadOnly is true unless the column's AllowEditing is
                                // explicitly True, so columns left at Default are read-only in the
                                // entry row.
                                SpinEdit s1 = new SpinEdit()
                                {
                                    IsReadOnly = item.AllowEditing != DevExpress.Utils.DefaultBoolean.True,
                                    DisplayFormatString = item.ActualEditSettings.DisplayFormat,
                                    AllowSpin=false,
                                    SelectAllOnMouseUp = true,
                                    SelectAllOnGotFocus = true,
                                    HorizontalAlignment = HorizontalAlignment.Stretch,
                                    Tag = item.FieldName,
                                    Name = "spin_" + item.FieldName,
                                    ValidateOnEnterKeyPressed=true,
                                    ValidateOnTextInput=false,
                                };
                                // Only SpinEdits feed changevaluerow0 and handle the Down and F2
                                // keys; TextEdits in the panel have no handlers attached here.
                                s1.EditValueChanged += Spinedit_EditValueChanged;
                                s1.PreviewKeyDown += Spinedit_KeyDown;
                                // The editor's width follows the column's ActualWidth through a
                                // binding, so later column resizes also resize the editor.
                                s1.SetBinding(Control.WidthProperty, new System.Windows.Data.Binding(nameof(item.ActualWidth)) { Source = item });
                                // The path DataRow.<field> is resolved against the editor's
                                // inherited DataContext, not against Row0.
                                System.Windows.Data.Binding dataBinding = new("DataRow." + item.FieldName);
                                s1.SetBinding(TextEdit.TextProperty, dataBinding);

                                l1.Content = s1;
                                // Columns that are not tab stops get TabIndex -1 and do not
                                // advance the counter, so focusable editors are numbered 4, 5, 6
                                // and on in column order.
                                s1.TabIndex = item.TabStop ? indextabb : -1;
                            }
                            else
                            {
                                TextEdit s1 = new TextEdit()
                                {
                                    IsReadOnly = item.AllowEditing != DevExpress.Utils.DefaultBoolean.True,
                                    Tag = item.FieldName,
                                    Name = "text_" + item.FieldName,
                                };
                                s1.SetBinding(Control.WidthProperty, new System.Windows.Data.Binding(nameof(item.ActualWidth)) { Source = item });
                                System.Windows.Data.Binding dataBinding = new("DataRow." + item.FieldName);
                                s1.SetBinding(TextEdit.TextProperty, dataBinding);

                                l1.Content = s1;
                                s1.TabIndex = item.TabStop ? indextabb : -1;


                            }
                            layoutItems.Add(l1);
                            dynamicInputPanel.Children.Add(l1);
                            if (item.TabStop)
                            {
                                indextabb = indextabb + 1;
                            }


                        }

                    }
                    // The add button takes the next index after the last focusable editor, so
                    // tabbing through the entry row ends on it.
                    btaddrow0.TabIndex = indextabb;
                    lgjournal.Children.Remove(btaddrow0);
                    dynamicInputPanel.Children.Add(btaddrow0);


                }
                catch (Exception) { }

            }

            /// <summary>
            /// Handles a user change in an entry-row SpinEdit. The editor's Tag names the column,
            /// and a non-empty value is passed to changevaluerow0. Text that does not parse leaves
            /// TryParse's result at 0, so 0 is passed on. Changes made by code while
            /// currentcalcrow0 is set return at once.
            /// </summary>
            private void Spinedit_EditValueChanged(object sender, EditValueChangedEventArgs e)
            {
                try
                {
                    if (currentcalcrow0)
                    {
                        return;
                    }
                    SpinEdit ss = (SpinEdit)sender;
                    if (ss == null)
                    {
                        return;
                    }
                    // Tag holds the field name set in initrow0, which matches the case labels of
                    // changevaluerow0.
                    object colname = ss.Tag;
                    if (colname != null)
                    {
                        colname = colname.ToString();
                    }
                    decimal res = 0;
                    if (e.NewValue != null)
                    {
                        if (e.NewValue.ToString() != "")
                        {
                            var r1 = decimal.TryParse(e.NewValue.ToString(), out res);
                            bool isok;
                            if (r1 == true)
                            {
                                isok = res > 0;
                            }
                            else
                            {
                                isok = false;
                            }

                            changevaluerow0(colname.ToString(), res);
                        }
                    }


                }
                catch (Exception ex) { }
            }
            /// <summary>
            /// One-shot flags: the entry items are positioned on the first layout pass after the
            /// grid view is loaded, and never again.
            /// </summary>
            bool isgridloaded = false;
            bool istextboxcreate = false;
            /// <summary>
            /// LayoutUpdated fires after every layout pass, so the flags make
            /// CreateDynamiclayoutitems run only once, at the first pass where gridview.IsLoaded is
            /// true. For a saved document, focus then goes to the entry row. The subscription
            /// stays, but later passes do nothing.
            /// </summary>
            private void Griddet_LayoutUpdated(object sender, EventArgs e)
            {
                try
                {
                    if (gridview.IsLoaded)
                    {
                    isgridloaded = true;
                }
                if (isgridloaded && istextboxcreate == false)
                {
                    CreateDynamiclayoutitems();
                    istextboxcreate = true;
                    if (MyDataContext.Isedit)
                    {
                        focucednewrow();
                    }
                }

            }
                catch (Exception ex)
                {


                }
            }

            /// <summary>
            /// Lines the entry items up under the grid columns. Items for hidden columns are
            /// collapsed. Visible columns other than ordre are walked in VisibleIndex order,
            /// starting at x = 50. The action column sizes and places btaddrow0; every other column
            /// sizes its lb_ item to the column width minus 1 and sets its Canvas.Left. Example:
            /// columns 120 and 80 wide put items at 50 and 170.
            /// </summary>
            private void CreateDynamiclayoutitems()
            {
                try
                {
                    double LabelTotalWidth = 50;
                    var exceptfields = griddet.Columns.Where(x => x.Visible == false);
                    foreach (var item in exceptfields)
                    {
                        string elem_search_string2 = "lb_" + item.FieldName;
                        var layoutItem = TreeHelper.FindChild<DevExpress.Xpf.LayoutControl.LayoutItem>(dynamicInputPanel, elem_search_string2);
                        if (layoutItem != null)
                        {
                            layoutItem.Visibility = Visibility.Collapsed;
                        }
                    }


                    var cols = griddet.Columns.Where(x => x.Visible == true && x.FieldName != "ordre").OrderBy(x => x.VisibleIndex);
                    foreach (var col in cols)
                    {
                        if (col.FieldName == "action")
                        {
                            double largeur = col.ActualWidth;
                            btaddrow0.Width = largeur;
                            Canvas.SetLeft(btaddrow0, LabelTotalWidth);
                            LabelTotalWidth = LabelTotalWidth + col.ActualWidth;
                        }
                        else
                        {
                            string elem_search_string = "lb_" + col.FieldName;
                            var layoutItem = TreeHelper.FindChild<DevExpress.Xpf.LayoutControl.LayoutItem>(dynamicInputPanel, elem_search_string);
                            if (layoutItem != null)
                            {
                                double largeur = col.ActualWidth;
                                layoutItem.Margin = new Thickness(0, 0, 0, 0);
                                // One pixel narrower than the column, so adjacent items do not
                                // touch.
                                layoutItem.Width = largeur - 1;
                                layoutItem.MinWidth = largeur - 1;
                                Canvas.SetLeft(layoutItem, LabelTotalWidth);
                                LabelTotalWidth = LabelTotalWidth + col.ActualWidth;
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                }
            }

            /// <summary>
            /// True when the focused row is the grid's new-item row; false if reading the handle
            /// throws.
            /// </summary>
            private bool isnewrow()
            {
                try
                {
                    return gridview.FocusedRowHandle == DataControlBase.NewItemRowHandle;
                }
                catch (Exception ex)
                {
                }
                return false;
            }

            /// <summary>
            /// Opens fcomplement for this document with 2, and refreshes the view model after it
            /// closes.
            /// </summary>
            private void linkcomplement_Click(object sender, RoutedEventArgs e)
            {
                try
                {

                    fcomplement complement = new(MyDataContext, 2, MyDataContext.Entity.fblid);
                    complement.Closed += Cmpp_Closed;
                    complement.ShowDialog();
                }
                catch (Exception ex)
                {


                }
            }
            private void Cmpp_Closed(object sender, EventArgs e)
            {
                try
                {
                    MyDataContext.myrefresh();
                }
                catch (Exception ex)
                {


                }
            }

            /// <summary>
            /// Payment window for a saved document. It receives 2, netapayer, the document id,
            /// fournisseurid, totalttc and 0, and Cmpp_Closed refreshes afterwards.
            /// </summary>
            private void linkreglement_Click(object sender, RoutedEventArgs e)
            {
                try
                {
                    if (MyDataContext.Isedit == false)
                    {
                        return;
                    }
                    freglementfact reglement = new(2, MyDataContext.Entity.netapayer, MyDataContext.Entity.fblid, MyDataContext.Entity.fournisseurid, MyDataContext.Entity.totalttc, 0);
                    reglement.Closed += Cmpp_Closed;
                    reglement.ShowDialog();
                }
                catch (Exception ex)
                {


                }
            }

            private void linkbc_Click(object sender, RoutedEventArgs e)
            {
            }

            private void linkpiecejoint_Click(object sender, RoutedEventArgs e)
            {
            }

            private void linkjournal_Click(object sender, RoutedEventArgs e)
            {
            }
            /// <summary>
            /// Opens the purchase history for a product, passing the document id, the type id and
            /// clientid under the key fournisseurid. A null product, or a produitid of 0 or less,
            /// opens nothing.
            /// </summary>
            public void ShowMyJournal(produitsview prod, long docid, long clientid, int typeid)
            {
                try
                {
                    if (prod == null)
                    {
                        return;
                    }
                    if (prod.produitid <= 0)
                    {
                        return;
                    }
                    historiqueproduitView historique = new(null);
                    historique.getparams(new Dictionary<string, object>
                    {
                        {"documentid",docid},
                        { "typeid",typeid},
                        {"Mytitle","Historique Achat : "+prod.produitlibelle },
                        {"prodid",prod.produitid },
                        {"fournisseurid",clientid }

                    });

                    historique.ShowDialog();
                }
                catch (Exception ex)
                {
                }
            }
            /// <summary>
            /// Context-menu dispatcher. The item's Tag, read as a string from 0 to 6, selects the
            /// action. The current line's product is looked up first; actions 2 and 3 need it and
            /// return when the line has no product. Action 4 reuses btdelete_Click with null event
            /// args, which that handler never reads.
            /// </summary>
            private void BarButtonItem_ItemClick(object sender, DevExpress.Xpf.Bars.ItemClickEventArgs e)
            {

                try
                {


                    var colname = e.Item.Tag;
                    if (colname == null)
                    {
                        return;
                    }
                    long prodid = 0;
                    produitsview pp = null;
                    if (griddet.CurrentItem is Detailvente dd)
                    {

                    if (dd.produitid != null)
                    {
                        prodid = dd.produitid.Value;
                        // pp stays null when the product is missing from LookUpproduits, so action
                        // 2 then throws on produitlibelle and the catch discards it.
                        pp = MyDataContext.LookUpproduits.Where(x => x.produitid == prodid).FirstOrDefault();
                        }
                    }
                    switch (colname.ToString())
                    {


                        case "0":
                            editdescription();
                            break;
                        case "1":
                            AddProduit();
                        break;

                        case "2":
                        if (prodid == 0)
                        {
                            return;
                        }

                        EditProduit(prodid, pp.produitlibelle);
                        break;
                    case "3":
                        if (prodid == 0)
                        {
                            return;
                        }
                        // The history is asked for the supplier of this document, with type id 15.
                        ShowMyJournal(pp, MyDataContext.Entity.fblid, MyDataContext.Entity.fournisseurid, 15);
                        break;

                        case "4":
                            btdelete_Click(sender, null);
                            break;
                        case "5":
                            EditRemise();
                            break;
                    case "6":
                        editdetcolor();
                        break;


                }
                }
                catch (Exception ex) { }
            }

            /// <summary>
            /// In Istaillecouleur mode only, opens editmultiple in colour-editing mode for the
            /// current line, but not for the new-item row. Every line with the same product and
            /// couleurlibelle is passed in. Me_Closed reloads the document afterwards.
            /// </summary>
            void editdetcolor()
            {
                try
                {
                    if (mydbinit.Istaillecouleur == true)
                    {
                        if (!isnewrow())
                        {
                            object cc = griddet.CurrentItem;
                            if (cc != null)
                            {
                                Detailvente rr = (Detailvente)cc;
                                var curldets = MyDataContext.Listedets.Where(x => x.produitid == rr.produitid && x.couleurlibelle == rr.couleurlibelle).ToList();
                                var pp = MyDataContext.LookUpproduits.Where(x => x.produitid == rr.produitid).FirstOrDefault();
                            editmultiple ffn = new(MyDataContext.Entity.fbldate, 15, rr.produitid.Value, MyDataContext.Entity.fblid, true, true, MyDataContext.Entity.siteid, null, 0, pp, true, new ObservableCollection<object>(curldets));
                                ffn.Closed += Me_Closed;
                                ffn.iseditcolor = true;
                                mydbinit.Showwindow(ffn);
                            }
                        }
                    }


                }
                catch (Exception ex)
                {

                }
            }

            /// <summary>
            /// Results of showjournal: the formatted date and the net HT unit price of the latest
            /// purchase line found.
            /// </summary>
            string Mylastdate { get; set; }
            decimal Mylastventeht { get; set; }
            /// <summary>
            /// Finds the latest purchase line of a product from one supplier. It takes the newest
            /// detfbls line whose fbls header has transfere false, ordered by date then fblid, and
            /// the newest detffactures line by date. It keeps the newer of the two, the higher
            /// docid winning on the same day. Both queries read mydbinit.mycontext without
            /// tracking.
            /// </summary>
            private void showjournal(long prodid, long Myclientid)
            {
                try
                {
                    Mylastdate = "";
                    Mylastventeht = 0;
                    // Returning here leaves both results cleared, so an id of 0 reads as no
                    // history.
                    if (prodid == 0)
                    {
                        return;
                    }

                    var ff = (from l1 in mydbinit.mycontext.detfbls.AsNoTracking()
                              from l3 in mydbinit.mycontext.fbls.AsNoTracking()

                              where l1.fblid == l3.fblid && l1.produitid == prodid && l3.fournisseurid == Myclientid && l3.transfere == false

                              select new journalproduit()
                              {
                                  docid = l1.fblid,
                                  qte = l1.qte,
                                  qtetrans = l1.qtetrans,
                                  transfere = l1.qte == l1.qtetrans ? true : false,
                                  date = l3.fbldate,
                                  totalht = l1.totalht,
                                  ht = l1.ht,
                                  ttc = l1.ttc,
                                  remise = l1.remise,
                                  totalhtnet = l1.totalhtnet,
                                  totalttc = l1.totalttcnet,
                                  tva = l1.vtva,
                                  totalttcnet = l1.totalttcnet,
                                  typeid = 15,
                                  doclibelle = "BL",
                                  doctype = "Achat",
                              }).OrderByDescending(x=>x.date.Date).ThenByDescending(x=>x.docid).FirstOrDefault();
                var ff2 = (from l1 in mydbinit.mycontext.detffactures.AsNoTracking()
                           from l3 in mydbinit.mycontext.ffactures.AsNoTracking()

                           where l1.ffactureid == l3.ffactureid && l1.produitid == prodid && l3.fournisseurid == Myclientid

                           select new journalproduit()
                           {
                               docid = l1.ffactureid,
                               qte = l1.qte,
                               qtetrans = l1.qtetrans,
                               transfere = l1.qte == l1.qtetrans ? true : false,
                               date = l3.ffacturedate,
                               totalht = l1.totalht,
                               ht = l1.ht,
                               ttc = l1.ttc,
                               remise = l1.remise,
                               totalhtnet = l1.totalhtnet,
                               totalttc = l1.totalttcnet,
                               tva = l1.vtva,
                               totalttcnet = l1.totalttcnet,
                               typeid = 16,
                               doclibelle = "FACTURE",
                               doctype = "Achat",
                           }).OrderByDescending(x => x.date.Date).FirstOrDefault();
                List<journalproduit> gg = new List<journalproduit>();
                if (ff != null)
                {
                    gg.Add(ff);
                }
                if (ff2 != null)
                {
                    gg.Add(ff2);
                }
                var myl = gg.OrderByDescending(x => x.date.Date).ThenByDescending(x => x.docid).FirstOrDefault();
                if (myl != null)
                {
                    Mylastdate = myl.date.ToString("dd/MM/yyyy");
                    // Unit net price is totalhtnet / qte, for example 250 / 10 = 25. With qte 0
                    // the division throws after Mylastdate is already set.
                    Mylastventeht = myl.totalhtnet / myl.qte;
                }
            }
            catch (Exception ex)
                {
                }
            }
            private void settxtjournal(bool isadd)
            {

                try
                {
                }
                catch (System.Exception w)
                {
                }
            }



            private void griddet_CurrentItemChanged(object sender, DevExpress.Xpf.Grid.CurrentItemChangedEventArgs e)
            {
                try
                {
                    settxtjournal(false);
                }
                catch (Exception ex)
                { }
            }

            private void gridview_AddingNewRow(object sender, System.ComponentModel.AddingNewEventArgs e)
            {
                try
                {
                    // New grid rows start with qte 1, matching the entry row default.
                    e.NewObject = new Detailvente() { qte = 1 };
                }
                catch (Exception ex)
                {
                }
            }

            private void btaddrowClick(object sender, RoutedEventArgs e)
            {
                try
                {
                    focucednewrow();
                }
                catch (Exception ex)
                {
                }
            }
            private void btaddrow_KeyDown(object sender, KeyEventArgs e)
            {
                try
                {
                    if (e.Key == Key.Enter)
                    {
                        btaddrowClick(sender, e);

                    }
                }
                catch (Exception ex)
                {
                }
            }

            /// <summary>
            /// Discards the current grid edit. For an existing line, remplirgriddet then refills
            /// the grid from the view model; the new-item row has nothing to reload. Focus goes
            /// back to the entry row in either case.
            /// </summary>
            private void btcancelClick(object sender, RoutedEventArgs e)
            {
                try
                {
                    var focus = gridview.FocusedRowHandle;
                    gridview.CancelRowEdit();

                    gridview.CancelRowChanges();
                    if(focus!=DataControlBase.NewItemRowHandle)
                    {
                        MyDataContext.remplirgriddet();
                    }
                    focucednewrow();
                }
                catch (Exception ex)
                {
                }
            }

            private void btprint3_Click(object sender, RoutedEventArgs e)
            {
                try
                {
                    string mytitre = "";
                    // Only lines the grid currently shows are printed, so a grid filter also
                    // filters the barcode labels.
                    List<Detailvente> lignesvisibles = griddet.VisibleItems.OfType<object>().ToList().Select(x => x as Detailvente).ToList();
                    mytitre = "Impression Code à Barre Reception Achat N° " + MyDataContext.Entity.fblnumero.ToString();

                    if (mydbinit.Istaillecouleur == true)
                    {
                        barcodeprintctView barcodeprint = new(lignesvisibles, mytitre, 15, false);
                        barcodeprint.ShowDialog();
                    }
                    else
                    {
                        barcodeprintctView barcodeprint = new(lignesvisibles, mytitre, 15, false);
                        barcodeprint.ShowDialog();
                    }

                }
                catch (Exception ex)
                {

                    MessageBox.Show(ex.Message);
                }
            }

            private void btfonction3_Click(object sender, RoutedEventArgs e)
            {
                try
                {
                    MyDataContext.CreateDocument("bontransfert");
                }
                catch (Exception)
                {

                }
            }

            /// <summary>
            /// A double click on an existing line in Istaillecouleur mode opens editmultiple for
            /// its product, without colour editing and with no preselected lines. Me_Closed reloads
            /// the document afterwards.
            /// </summary>
            private void griddet_MouseDoubleClick(object sender, MouseButtonEventArgs e)
            {
                try
                {
                    if (gridview.FocusedRowHandle == DataControlBase.NewItemRowHandle)
                    {
                        return;
                    }
                    if (mydbinit.Istaillecouleur == true)
                    {
                        if (!isnewrow())
                        {
                            object cc = griddet.CurrentItem;
                            if (cc != null)
                            {
                                {
                                    Detailvente rr = (Detailvente)cc;
                                    var pp = MyDataContext.LookUpproduits.Where(x => x.produitid == rr.produitid).FirstOrDefault();
                                    editmultiple ffn = new(MyDataContext.Entity.fbldate, 15, rr.produitid.Value, MyDataContext.Entity.fblid, true, true, MyDataContext.Entity.siteid, null, 0, pp,false, null);

                                    ffn.Closed += Me_Closed;
                                    mydbinit.Showwindow(ffn);
                                }
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                }
            }
            private void Me_Closed(object sender, EventArgs e)
            {
                try
                {
                    MyDataContext.myrefresh();
                    MyDataContext.remplirgriddet();
                }
                catch (Exception ex)
                {


                }
            }

            /// <summary>
            /// Imports lines into a document that already exists. Once the import window returns
            /// true, each item becomes a detfbl numbered after the last line's ordre. All items are
            /// written through a new departmentContext inside one transaction, and the grid is then
            /// reloaded. A failure rolls back, closes the progress dialog and shows the error.
            /// </summary>
            private void btfonction4_Click(object sender, RoutedEventArgs e)
            {
                try
                {
                    if (MyDataContext.IsNew())
                    {
                        return;
                    }
                    import ss = new(15);
                    if (ss.ShowDialog() == true)
                    {
                        int order = 0;
                        // Numbering continues from the last line in Listedets, so imported lines
                        // follow the existing ones; an empty document starts at 1.
                        Detailvente anc = MyDataContext.Listedets.LastOrDefault();
                        if (anc != null)
                        {
                            order = anc.ordre;
                        }
                        using (Galvalia.Model.departmentContext dd = new())
                        {
                            try
                            {
                                pb = new ProgressDialog { };
                                // The progress range is the item count plus 10; 10 is consumed
                                // before the loop and each item adds 1.
                                pb.SetProgressProprity(1, mycalcul.Count(ss.Mydataimport) + 10, false);
                                pb.Show();
                                pb.UpdateProgress(10);
                                dd.Database.BeginTransaction();
                                foreach (var item in ss.Mydataimport)
                                {
                                    decimal qte = item.qte;

                                    order = order + 1;
                                    // Tax chain per item. Net HT is ht × qte × (1 - remise/100);
                                    // taxe1 and taxe2 apply to net HT, and tva to net HT raised by
                                    // both taxes. Example: ht 10, qte 2, remise 10, taxe1 1, taxe2
                                    // 0, tva 19 gives net 18, vtaxe1 0.18, vtva 18 × 1.01 × 0.19 =
                                    // 3.4542 and totalttcnet 21.6342.
                                    decimal vtaxe1 = item.ht * qte * (1 - (item.remise / 100)) * (item.taxe1 / 100);
                                    decimal vtaxe2 = item.ht * qte * (1 - (item.remise / 100)) * (item.taxe2 / 100);
                                    decimal vtva = item.ht * qte * (1 - (item.remise / 100)) * (1 + (item.taxe1 + item.taxe2) / 100) * (item.tva / 100);
                                    decimal totalht = item.ht * qte;
                                    decimal totalhtnet = item.ht * qte * (1 - item.remise / 100);
                                    decimal totalttcnet = item.ht * qte * (1 - item.remise / 100) * (1 + (item.taxe1 + item.taxe2) / 100) * (1 + (item.tva / 100));
                                    dd.detfbls.Add(new detfbl()
                                    {
                                        fblid = MyDataContext.Entity.fblid,
                                        produitid = item.produitid,
                                        produit2id = item.produit2id,
                                        date = DateTime.Now,
                                        qte = qte,
                                        siteid = MyDataContext.Entity.siteid,
                                        ordre = order,
                                        taxefamilleid = item.taxefamilleid,
                                        ht = item.ht,
                                        ttc = item.ttc,
                                        totalht = totalht,
                                        totalhtnet = totalhtnet,
                                        totalttc = item.ttc * qte,
                                        totalttcnet = totalttcnet,
                                        remise = 0,
                                        tva = item.tva,
                                        vtva = vtva,
                                        taxe1 = item.taxe1,
                                        vtaxe1 = vtaxe1,
                                        taxe2 = item.taxe2,
                                        vtaxe2 = vtaxe2,
                                        taxe3 = decimal.Zero,
                                        vtaxe3 = decimal.Zero,
                                        taxe4 = decimal.Zero,
                                        vtaxe4 = decimal.Zero,
                                    });

                                    pb.UpdateProgress(1);

                                }
                                // Nothing reaches the database until the transaction commits, so a
                                // failure on any item leaves the document unchanged.
                                dd.SaveChanges();
                                dd.Database.CommitTransaction();
                            }
                            catch (Exception ex)
                            {
                                // Rollback and then rethrow, so the outer catch shows the message;
                                // the grid is not reloaded on this path.
                                dd.Database.RollbackTransaction();
                                throw;
                            }
                        }
                        MyDataContext.remplirgriddet();
                    }

                }
                catch (Exception ex)
                {
                    if (pb != null)
                    {
                        pb.Close();
                    }
                    Pretty.PrettyMessageBox.Show("Problème d'import ", ex.Message, ex);
                }
                finally
                {
                    if (pb != null)
                    {
                        pb.Close();
                    }
                }

            }

            /// <summary>
            /// Opens the note window for this document with 15, owned by the first MetroWindow when
            /// one exists; Cmpp_Closed refreshes after it closes.
            /// </summary>
            private void linknote_Click(object sender, RoutedEventArgs e)
            {
                try
                {
                    notedocView notedoc = new(MyDataContext, 15, MyDataContext.Entity.fblid);
                    notedoc.Closed += Cmpp_Closed;
                    try
                    {
                        var w = Application.Current.Windows.OfType<MahApps.Metro.Controls.MetroWindow>().FirstOrDefault();
                        if (w != null)
                        {
                            notedoc.Owner = w;

                        }

                    }
                    catch (Exception ex)
                    {


                    }
                    notedoc.ShowDialog();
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
            /// A typed reference is looked up with setproduitbycode. An empty or null value clears
            /// the view model's product, so addrow0 refuses to add until another product is chosen.
            /// </summary>
            private void txtreference_EditValueChanged(object sender, EditValueChangedEventArgs e)
            {
                try
                {
                    if (e.NewValue != null)
                    {
                        string cod = e.NewValue.ToString();
                        if (!string.IsNullOrEmpty(cod))
                        {
                            MyDataContext.setproduitbycode(cod);
                        }
                        else
                        {
                            MyDataContext.Myproduitid = null;
                        }
                    }
                    else
                    {
                        MyDataContext.Myproduitid = null;
                    }

                }
                catch (Exception ex)
                { }
            }
            /// <summary>
            /// Entry-row version of gridview_ValidateCell. The same formulas are applied to Row0
            /// without range checks, and the results are copied back into the SpinEdits. It also
            /// handles prixttcnet, which the grid handler does not. currentcalcrow0 is held true
            /// during the work, and is cleared on success, on failure and in finally.
            /// </summary>
            private void changevaluerow0(string FieldName, decimal FieldValue)
            {
                try
                {
                    if (Row0 == null)
                    {
                        return;
                    }
                    // Set before any write, so SpinEdit updates made while recalculating do not
                    // call this method again.
                    currentcalcrow0 = true;
                    var decval = FieldValue;
                    switch (FieldName)
                    {
                        case "qte":

                            Row0.qte = decval;
                            Row0.totalht = Row0.qte * Row0.prixht;
                            calculprix(Row0, FieldName, decval);
                            break;
                        case "prixht":

                            Row0.prixht = decval;
                            Row0.totalht = Row0.qte * Row0.prixht;
                            Row0.prixttc = Row0.prixht * (1 + (Row0.dc + Row0.fodec) / 100) * (1 + Row0.tva / 100);
                            calculprix(Row0, FieldName, decval);
                            break;
                        case "remise":
                            Row0.remise = decval;
                            calculprix(Row0, FieldName, decval);
                            break;
                        case "remise2":
                            Row0.remise2 = decval;
                            calculprix(Row0, FieldName, decval);
                            break;
                        case "remise3":
                            Row0.remise3 = decval;
                            calculprix(Row0, FieldName, decval);
                            break;
                        case "totalht":
                            Row0.totalht = decval;

                            Row0.prixht = Row0.totalht / Row0.qte;
                            Row0.prixttc = Row0.prixht * (1 + (Row0.dc + Row0.fodec) / 100) * (1 + Row0.tva / 100);
                            calculprix(Row0, FieldName, decval);
                            break;
                        case "prixttc":
                            Row0.prixttc = decval;
                            Row0.totalttc = decval * Row0.qte;
                            Row0.prixttc = Row0.totalttc / Row0.qte;
                            Row0.totalht = Row0.totalttc / ((1 + (Row0.dc + Row0.fodec) / 100) * (1 + Row0.tva / 100));
                            Row0.prixht = Row0.totalht / Row0.qte;
                            calculprix(Row0, FieldName, decval);
                            break;
                        case "totalttc":
                            Row0.totalttc = decval;

                            Row0.prixttc = Row0.totalttc / Row0.qte;
                            Row0.totalht = Row0.totalttc / ((1 + (Row0.dc + Row0.fodec) / 100) * (1 + Row0.tva / 100));
                            Row0.prixht = Row0.totalht / Row0.qte;
                            calculprix(Row0, FieldName, decval);
                            break;
                        case "prixttcnet":
                            Row0.prixttcnet = decval;
                            // A net unit price with taxes becomes a net total, then the
                            // totalttcnet rules apply. Example: prixttcnet 12 with qte 5 gives
                            // totalttcnet 60; against a totalttc of 75, remise becomes (1 - 60/75)
                            // × 100 = 20.
                            Row0.totalttcnet = decval * Row0.qte;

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
                            else if (Row0.totalttc == 0)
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
                                Row0.remise = (1 - Row0.totalttcnet / Row0.totalttc) * 100;
                                Row0.remise2 = 0;
                                Row0.remise3 = 0;
                            }

                            break;
                        case "totalttcnet":
                            Row0.totalttcnet = decval;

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
                            else if (Row0.totalttc == 0)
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
                                Row0.remise = (1 - Row0.totalttcnet / Row0.totalttc) * 100;
                                Row0.remise2 = 0;
                                Row0.remise3 = 0;
                            }

                            break;
                        case "totalhtnet":
                            Row0.totalhtnet = decval;
                            Row0.totalttcnet = Row0.totalhtnet * (1 + (Row0.dc + Row0.fodec) / 100) * (1 + Row0.tva / 100);
                            Row0.prixttcnet = Row0.totalttcnet / Row0.qte;
                            // Same comparison as the grid's totalhtnet case: a net above the gross
                            // becomes the new gross, and a zero gross is taken from the net, both
                            // with discounts cleared.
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
                            else if (Row0.totalht == 0)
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
                                Row0.remise = (1 - Row0.totalhtnet / Row0.totalht) * 100;
                                Row0.remise2 = 0;
                                Row0.remise3 = 0;
                            }
                            break;
                    }
                    // affectrow0tospinedit clears currentcalcrow0 itself when it ends, so the flag
                    // is already false by the next line.
                    affectrow0tospinedit();
                    currentcalcrow0 = false;

                }
                catch (Exception ex)
                {
                    currentcalcrow0 = false;
                }
                finally
                {
                    currentcalcrow0 = false;
                }
            }

            /// <summary>
            /// Copies Row0 values into the entry SpinEdits. Each layout item whose Tag is lb_ plus
            /// a field name, and whose content is a SpinEdit tagged with that field, gets
            /// Row0.GetValue of it. Found items without such a Tag are skipped. currentcalcrow0
            /// stays true meanwhile so Spinedit_EditValueChanged ignores these writes.
            /// </summary>
            private void affectrow0tospinedit()
            {
                try
                {
                    currentcalcrow0 = true;
                    foreach (var item in layoutItems)
                    {
                        if (item.Tag != null && item.Tag.ToString().StartsWith("lb_"))
                        {
                            string colname = item.Tag.ToString().Replace("lb_", "");

                            if (item.Content is SpinEdit s1 && s1.Tag.ToString() == colname)
                            {
                                s1.EditValue = Row0.GetValue(colname);
                            }

                        }
                    }
                }
                catch (Exception exx)
                { }
                // Cleared outside the try, so a failure while copying, for example with Row0 null,
                // still re-enables user edits.
                currentcalcrow0 = false;

            }

            /// <summary>
            /// Down arrow in an entry SpinEdit adds the entry row to the document; F2 opens the
            /// search window.
            /// </summary>
            private void Spinedit_KeyDown(object sender, KeyEventArgs e)
            {
                try
                {
                    if (e.Key == System.Windows.Input.Key.Down)
                    {
                        e.Handled = true;
                        addrow0();
                    }
                    else if (e.Key == Key.F2)
                    {
                        e.Handled = true;
                        Search();
                    }
                }
                catch (Exception) { }
            }
            /// <summary>
            /// Adds the entry row as a document line. The product comes from the view model's
            /// Myproduitid, not from Row0. The row is refused with a message when there is no
            /// product, when qte is 0 or less, or when prixht is 0 or less and notacceptprixachat0
            /// is set. After addrowdet the product is remembered in Ancienprodid.
            /// </summary>
            private void addrow0()
            {
                try
                {
                    if (Row0 != null)
                    {



                        // Overwrites whatever getproduitbyid put in Row0.produitid, so the
                        // reference, code or search lookup that last set Myproduitid decides the
                        // product.
                        Row0.produitid = MyDataContext.Myproduitid;

                        if (Row0.produitid == null)
                        {
                            DXMessageBox.Show("Veuillez selectionner article");
                            return;
                        }
                        if (Row0.qte <= 0)
                        {
                            DXMessageBox.Show("Qte non Valide");
                            return;
                        }
                    if (Row0.prixht <= 0 && mydbinit.notacceptprixachat0)
                    {
                        DXMessageBox.Show("Erreur ,Prix 0");
                        return;
                    }
                        MyDataContext.addrowdet(Row0);

                        Ancienprodid = Row0.produitid;
                    }

                }
                catch (Exception ex)
                { }
                finally
                {
                    // Runs on every path, including a refused row, so the entry row is reset and
                    // any values typed into it are cleared.
                    focucednewrow();

                }



            }
            /// <summary>
            /// Same as pressing Down in an entry SpinEdit.
            /// </summary>
            private void btaddrow0Click(object sender, RoutedEventArgs e)
            {
                try
                {
                    addrow0();
                }
                catch (Exception ex)
                { }
            }
    }
}
