/*
 * Edits the detail lines of one purchase document held by fbrViewModel, using a DevExpress grid
 * (griddet/gridview) for saved lines and an entry strip (dynamicInputPanel) for a detached line,
 * Row0. UserControl_Loaded applies the saved column layout, griddet_Loaded builds one strip editor
 * per visible column, and Griddet_LayoutUpdated aligns those editors under their columns once.
 * Typing in a strip editor recalculates Row0's prices through changevaluerow0 and calculprix.
 * addrow0 then passes Row0 to the view model, and focucednewrow replaces it with a fresh line and
 * moves focus back to the strip. Saved lines are recalculated cell by cell in
 * gridview_ValidateCell and stored by TableView_ValidateRow. Dialogs for discounts, descriptions,
 * products, search, payments and import reload the view model's header and lines when they close.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data.Common;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using DevExpress.Mvvm.Internal;
using DevExpress.Xpf.Bars;
using DevExpress.Xpf.Core;
using DevExpress.Xpf.Editors;
using DevExpress.Xpf.Editors.Settings;
using DevExpress.Xpf.Grid;
using DevExpress.Xpf.LayoutControl;
using Galvalia.Common;
using Galvalia.Model;
using Galvalia.ViewModels;
using MahApps.Metro.Controls;
using Microsoft.EntityFrameworkCore;
using Pretty;

namespace Galvalia.Views;

public partial class fbrwindowView : UserControl
{
    /// <summary>
    /// View model passed to the constructor and used by nearly every handler; only the F5 and F1
    /// shortcuts go through DataContext instead.
    /// </summary>
    private fbrViewModel MyDataContext;

    /// <summary>
    /// Every LayoutItem that initrow0 creates or reuses in the entry strip; affectrow0tospinedit
    /// walks this list to copy Row0 values into the spin editors.
    /// </summary>
    private List<LayoutItem> layoutItems = new List<LayoutItem>();

    /// <summary>
    /// Last product window opened by AddProduit or EditProduit; its Closed event reloads the
    /// product list.
    /// </summary>
    private Window wdd;

    private System.Nullable<System.Int64> produitid { get; set; }

    /// <summary>
    /// The line being typed in the entry strip; it is not a grid row. focucednewrow and
    /// lookproduct_EditValueChanged replace it with a new instance, and addrow0 hands it to
    /// MyDataContext.addrowdet.
    /// </summary>
    private Detailvente Row0 { get; set; }

    /// <summary>
    /// Product id of the last line added by addrow0; focucednewrow preselects it again when
    /// mydbinit.Showlastprod is set.
    /// </summary>
    private System.Nullable<System.Int64> Ancienprodid { get; set; }

    /// <summary>
    /// Set by Griddet_LayoutUpdated once gridview reports IsLoaded; together with istextboxcreate
    /// it makes the strip layout run a single time.
    /// </summary>
    private System.Boolean isgridloaded = false;

    /// <summary>
    /// Becomes true after CreateDynamiclayoutitems has run, so later LayoutUpdated events do
    /// nothing.
    /// </summary>
    private System.Boolean istextboxcreate = false;

    /// <summary>
    /// Import progress dialog, kept as a field so that both the catch block and the finally block
    /// of btfonction4_Click can close it.
    /// </summary>
    private ProgressDialog pb;

    /// <summary>
    /// Exceptions are swallowed here, so if InitializeComponent throws, the assignment below is
    /// skipped and MyDataContext stays null.
    /// </summary>
    public fbrwindowView(fbrViewModel MyDataContext)
    {
        try
        {
            InitializeComponent();
            this.MyDataContext = MyDataContext;

        }
        catch (Exception)
        {
        }
    }

    /// <summary>
    /// Stores an edited grid row only when the user is really leaving it. If focus is neither on
    /// the "action" column nor inside an in-place editor, the edit is cancelled and the strip is
    /// reset. Otherwise the row is valid only when qte &gt; 0, and a valid row is written through
    /// MyDataContext.editrowdet and the grid is redrawn. The finally block resets the entry strip
    /// on every path, including the early returns.
    /// </summary>
    private void TableView_ValidateRow(object sender, GridRowValidationEventArgs e)
    {
        int i = 0;
        Detailvente rr = null;
        try
        {
            try
            {
                IInputElement currentFocused = System.Windows.Input.Keyboard.FocusedElement;
                System.Nullable<System.Boolean> iscolumntoclose = false;
                GridColumn focusedColumn = gridview.FocusedColumn;
                // && binds tighter than ||, so the test reads as (focused column is "action") OR
                // (the focused element's ToString() equals the in-place editor type name, which is
                // what object.ToString returns by default).
                if (focusedColumn != null && focusedColumn.FieldName == "action" || (currentFocused != null && currentFocused.ToString() == "DevExpress.Xpf.Editors.InplaceBaseEdit"))
                {
                    iscolumntoclose = true;
                }

                if (iscolumntoclose == false)
                {

                    // Both calls discard the pending edit, so the row keeps its previous values;
                    // focucednewrow runs here and again in finally.
                    gridview.CancelRowEdit();
                    gridview.CancelRowChanges();
                    focucednewrow();
                    return;
                }

            }
            catch (Exception)
            {
            }
            // With no row object the method returns without touching e.IsValid.
            if (e.Row == null)
            {
                return;
            }

            rr = (Detailvente)e.Row;




            // A quantity of 0 or below makes the row invalid; gridview_InvalidRowException then
            // suppresses the grid's error handling.
            e.IsValid = rr.qte > 0;


            if (e.IsValid)
            {
                i = 2;
            }

            // i is only 0 (invalid) or 2 (valid), so only a valid row reaches editrowdet.
            if (i > 0)
            {
                if (i == 2)
                {
                    // editrowdet receives the row object, which already holds the values
                    // gridview_ValidateCell computed; RefreshData redraws those values.
                    MyDataContext.editrowdet(rr);
                    griddet.RefreshData();
                }
            }

            return;
        }
        catch (Exception)
        {
            return;
        }
        finally
        {
            focucednewrow();
        }
    }

    /// <summary>
    /// Takes either a product id as a boxed Int64 or any object with a produitid member, such as a
    /// search result. It resets the strip first, so the product lands on a new Row0. The id is
    /// passed to setproduitbycode as text, the same call used for a typed reference. When the
    /// lookup sets Myproduitid, focus moves to the first SpinEdit found in the strip, so the
    /// quantity can be typed at once.
    /// </summary>
    public void setproduct(dynamic prodselected)
    {
        try
        {
            focucednewrow();

            // Values of any other type are read through dynamic binding; an object without
            // produitid throws, and the outer catch swallows it.
            if (prodselected is System.Int64)
            {
                MyDataContext.setproduitbycode(prodselected.ToString());
            }
            else
            {
                MyDataContext.setproduitbycode(prodselected.produitid.ToString());
            }

            if (MyDataContext.Myproduitid != null)
            {
                // FindChild with a null name returns the first SpinEdit in the panel, which is
                // whichever numeric column initrow0 placed first.
                SpinEdit po = dynamicInputPanel.FindChild<SpinEdit>(null);
                if (po != null)
                {
                    po.Focus();
                }
            }
        }
        catch (Exception)
        {
        }
    }

    /// <summary>
    /// Opens the line discount dialog for the current grid line. The guards run in this order: a
    /// transferred document returns silently, the "updatedocachat" right is required, and a
    /// document with both acompte &gt; 0 and totalqte &gt; 0 is refused without the per-user
    /// notupdatedocregle check that RowEditStarting uses. The current item must also carry a
    /// product id. Errors are shown in a message box.
    /// </summary>
    private void EditRemise()
    {
        try
        {
            if (MyDataContext.Entity.transfere)
            {

                return;
            }

            if (mydbinit.verifdroitbyname("updatedocachat") == false)
            {
                DXMessageBox.Show("Modification non autorisé");
                return;
            }
            if (MyDataContext.Entity.acompte > 0 && MyDataContext.Entity.totalqte > 0)
            {
                DXMessageBox.Show("Operation Réfusé,Reglement affecté ! ");
                return;
            }

            if (griddet.CurrentItem == null)
            {

                return;
            }

            Detailvente rr = (Detailvente)griddet.CurrentItem;

            if (!rr.produitid.HasValue)
            {
                return;
            }

            // True when the focused handle equals the value isnewrow() treats as the new-item row;
            // this is passed to editremiseView as isaddfacture.
            System.Boolean isaddfacture = (gridview.FocusedRowHandle == -2147483647);
            // The dialog gets the header entity, the line, the view model and type code 17, the
            // same code the other dialogs in this class receive.
            editremiseView editremise = new editremiseView(MyDataContext.Entity, rr, MyDataContext, 17, isaddfacture, 0);
            // Subscribed before ShowDialog, so Editremise_Closed runs as soon as the modal dialog
            // returns.
            editremise.Closed += Editremise_Closed;
            try
            {
                // The owner lookup has its own try block, so if it fails the dialog simply opens
                // without an owner.
                MetroWindow Mainform = System.Windows.Application.Current.Windows.OfType<MetroWindow>().FirstOrDefault();
                if (Mainform != null)
                {
                    editremise.Owner = Mainform;
                }
            }
            catch (Exception)
            {

            }
            editremise.ShowDialog();

        }
        catch (Exception io)
        {
            DXMessageBox.Show(io.Message);
        }

    }

    /// <summary>
    /// Only a dialog closed with DialogResult true reloads the header (myrefresh) and the lines
    /// (remplirgriddet) and resets the strip; a cancelled dialog leaves the grid untouched.
    /// </summary>
    private void Editremise_Closed(object sender, EventArgs e)
    {
        try
        {
            if ((sender as editremiseView).DialogResult == true)
            {
                MyDataContext.myrefresh();
                MyDataContext.remplirgriddet();
                focucednewrow();
            }
        }
        catch (Exception)
        {
        }
    }

    /// <summary>
    /// Opens an empty product form: a ProduitViewModel with no PrimaryKey, mode 1, hosted by
    /// produitView(1) in a maximized modal window. ParentViewModel is set to this view. When the
    /// window closes, Wdd_Closed reloads the product list so the new product can be picked in the
    /// lookup.
    /// </summary>
    private void AddProduit()
    {
        try
        {
            DevExpress.Mvvm.ViewModel.ViewModelInitInfo viewModelInitInfo = new DevExpress.Mvvm.ViewModel.ViewModelInitInfo() { UnitOfWorkFactory = null, IsSharedTreeRoot = false };
            // The id includes only the long date, so two new-product windows opened on the same
            // day get the same id string.
            System.String id = "produitViewNew" + System.DateTime.Now.ToLongDateString();
            ProduitViewModel viewModel = ProduitViewModel.Create(null, viewModelInitInfo, id, null, 1, false);
            viewModel.ParentViewModel = this;
            this.wdd = new Window();
            this.wdd.DataContext = viewModel;
            this.wdd.Content = new produitView(1) { DataContext = viewModel };
            this.wdd.WindowState = WindowState.Maximized;
            wdd.Title = $"Nouveau Produit";
            this.wdd.Closed += Wdd_Closed;
            this.wdd.ShowDialog();
        }
        catch (Exception)
        {
        }
    }

    /// <summary>
    /// Runs after either product window closes, whatever its result, and reloads the product list
    /// through remplirproduit.
    /// </summary>
    private void Wdd_Closed(object sender, EventArgs e)
    {
        try
        {
            MyDataContext.remplirproduit();
        }
        catch (Exception)
        {
        }
    }

    /// <summary>
    /// Same window set-up as AddProduit, but the view model is loaded with PrimaryKey = produitid,
    /// the view uses mode 2, and the title shows the product's libelle.
    /// </summary>
    private void EditProduit(System.Int64 produitid, System.String libelle)
    {
        try
        {
            DevExpress.Mvvm.ViewModel.ViewModelInitInfo viewModelInitInfo = new DevExpress.Mvvm.ViewModel.ViewModelInitInfo() { PrimaryKey = produitid, UnitOfWorkFactory = null, IsSharedTreeRoot = false };
            System.String id = $"Produit {produitid}";
            ProduitViewModel.Create(null, viewModelInitInfo, id, null, 1, false).ParentViewModel = this;
            // This is the instance that becomes the window's DataContext and content.
            ProduitViewModel viewModel = ProduitViewModel.Create(null, viewModelInitInfo, id, null, 1, false);
            viewModel.ParentViewModel = this;
            this.wdd = new Window();
            this.wdd.DataContext = viewModel;
            this.wdd.Content = new produitView(2) { DataContext = viewModel };
            this.wdd.WindowState = WindowState.Maximized;
            wdd.Title = $"Produit {libelle}";
            this.wdd.Closed += Wdd_Closed;
            this.wdd.ShowDialog();
        }
        catch (Exception)
        {
        }
    }

    /// <summary>
    /// The entry row is reset before the search window opens. The chosen product then lands on a
    /// clean Row0 through Produitshow_Closed.
    /// </summary>
    private void Search()
    {
        try
        {
            focucednewrow();
            // The search window receives this view, search mode 1 and the current site id; the
            // chosen product is read back in Produitshow_Closed.
            produitshowView produitshow = new produitshowView(this, 1, MyDataContext.Mysiteid);
            // Subscribed before the window is shown, so the handler runs whether or not
            // mydbinit.Showwindow opens it modally.
            produitshow.Closed += Produitshow_Closed;
            mydbinit.Showwindow(produitshow);
        }
        catch (Exception io)
        {
            DXMessageBox.Show(io.Message);
        }
    }

    /// <summary>
    /// Only a confirmed search (DialogResult true) is applied. SelectedProduct goes through
    /// setproduct, which accepts either a raw id or a product object.
    /// </summary>
    private void Produitshow_Closed(object sender, EventArgs e)
    {
        try
        {
            var q = sender as produitshowView;
            if (q.DialogResult == true)
            {
                setproduct(q.SelectedProduct);
            }
        }
        catch (Exception)
        {
        }
    }

    /// <summary>
    /// Enter acts like Tab throughout the control. Ctrl+P, Ctrl+F and Ctrl+R work only once the
    /// document exists (Isedit). F5 saves and F1 creates a new fbr document. Only a Ctrl chord
    /// that runs a shortcut is marked handled.
    /// </summary>
    private void view_PreviewKeyDown(object sender, KeyEventArgs e)
    {
        try
        {
            if (e.Key == Key.Enter)
            {
                // Enter is turned into a move to the next focusable element and marked handled, so
                // no control also receives it as Enter.
                TraversalRequest tRequest = new TraversalRequest(FocusNavigationDirection.Next);
                UIElement keyboardFocus = System.Windows.Input.Keyboard.FocusedElement as UIElement;
                if (keyboardFocus != null)
                    keyboardFocus.MoveFocus(tRequest);

                e.Handled = true;
            }
            else if ((System.Windows.Input.Keyboard.Modifiers & ModifierKeys.Control) == ModifierKeys.Control)
            {
                if (MyDataContext.Isedit)
                {
                    // The keyboard state is read instead of e.Key, so the check holds whether the
                    // event was raised for Ctrl or for the letter.
                    if (System.Windows.Input.Keyboard.IsKeyDown(Key.P))
                    {
                        e.Handled = true;
                        // Ctrl+P prints the "etat_bl" report, while btprint1_Click prints
                        // "etat_blsansprix".
                        MyDataContext.MyPrint("etat_bl");

                    }
                    else if (System.Windows.Input.Keyboard.IsKeyDown(Key.F))
                    {
                        e.Handled = true;
                        Search();

                    }
                    else if (System.Windows.Input.Keyboard.IsKeyDown(Key.R))
                    {
                        e.Handled = true;
                        EditRemise();

                    }
                }
            }
            else if (e.Key == Key.F2)
            {
                if (MyDataContext.Isedit)
                {
                    e.Handled = true;
                    if (System.Windows.Input.Keyboard.IsKeyDown(Key.F2))
                    {
                        Search();

                    }
                }
            }
            else if (e.Key == Key.F8)
            {
                if (MyDataContext.Isedit)
                {
                    e.Handled = true;
                    if (System.Windows.Input.Keyboard.IsKeyDown(Key.F8))
                    {
                        EditRemise();

                    }
                }
            }
            else if (e.Key == Key.F5)
            {
                // F5 and F1 are not gated on Isedit; they do nothing when DataContext is not an
                // fbrViewModel.
                if (this.DataContext is fbrViewModel vm)
                {
                    vm.Save();
                }
            }
            else if (e.Key == Key.F1)
            {
                if (this.DataContext is fbrViewModel vm)
                {
                    vm.CreateDocument("fbr");
                }
            }
            else if (e.Key == Key.Escape)
            {
                // Escape resets the entry strip but is not marked handled, so the focused control
                // also receives it.
                focucednewrow();
            }
        }
        catch (Exception)
        {
        }
    }

    private void lookUpEditDatabase_Loaded(object sender, RoutedEventArgs e)
    {
    }

    /// <summary>
    /// The column layout is applied first, so initrow0 and CreateDynamiclayoutitems see the
    /// configured columns. A new document focuses the supplier lookup; an existing one focuses the
    /// entry strip. When mydbinit.modestock &gt; 0, the two stock labels show the libelle of the
    /// first and last typestock ordered by id. brupcolor is shown only when
    /// mydbinit.Istaillecouleur is set.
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
            // LayoutUpdated fires many times; the flags in Griddet_LayoutUpdated let it do its
            // work only once.
            griddet.LayoutUpdated += Griddet_LayoutUpdated;
            if (mydbinit.modestock > 0)
            {
                // Read with AsNoTracking, so the labels do not attach typestock entities to the
                // shared context.
                IOrderedQueryable<typestock> typestocks = MyDataContext.mycontext.typestocks.AsNoTracking().OrderBy(x => x.typestockid);

                if (typestocks.Any())
                {
                    stkd.Content = typestocks.FirstOrDefault().libelle;
                    stkn.Content = typestocks.LastOrDefault().libelle;
                }
            }
            // Attached in code rather than markup, so the description box starts updating Row0
            // only after the control has loaded.
            txtdescription.EditValueChanged += txtdescription_EditValueChanged;

            brupcolor.IsVisible = mydbinit.Istaillecouleur ? true : false;
        }
        catch (Exception)
        {
        }
    }

    /// <summary>
    /// F4 in the description box opens the full description editor for Row0, not for a grid line.
    /// </summary>
    private void txtdescription_KeyDown(object sender, KeyEventArgs e)
    {
        try
        {
            if (System.Windows.Input.Keyboard.IsKeyDown(Key.F4))
            {
                e.Handled = true;
                editdescription(true);
                return;
            }
        }
        catch (Exception)
        {

        }
    }

    /// <summary>
    /// With isrow0 false and a current grid line, it edits that saved line; EditdescriptionView
    /// gets rr.id.Value, so the line must already have an id. On OK the two description cells and
    /// the row object are updated, the row is redrawn, and focus and the current item are restored.
    /// With isrow0 true it edits Row0 and mirrors the description into txtdescription. With isrow0
    /// false and no current item it does nothing.
    /// </summary>
    private void editdescription(System.Boolean isrow0 = false)
    {
        try
        {
            if (isrow0 == false && griddet.CurrentItem != null)
            {
                Detailvente rr = (Detailvente)griddet.CurrentItem;
                EditdescriptionView editWindow = new EditdescriptionView(rr, 17, MyDataContext.Entity.fbrid, rr.id.Value);
                MetroWindow Mainform = System.Windows.Application.Current.Windows.OfType<MetroWindow>().FirstOrDefault();
                if (Mainform != null)
                {
                    editWindow.Owner = Mainform;
                    editWindow.Topmost = true;
                }
                System.Nullable<System.Boolean> fo = editWindow.ShowDialog();
                if (fo.HasValue && fo.Value)
                {
                    {
                        // Each description column is written through SetCellValue only if it
                        // exists in the grid; the property assignments below set the values either
                        // way.
                        List<GridColumn> cols = griddet.Columns.Where(x => x.FieldName == "description").ToList();
                        GridColumn cc = cols.FirstOrDefault();
                        if (cc != null)
                        {
                            griddet.SetCellValue(gridview.FocusedRowHandle, cc, editWindow.txtdescription.Text);
                        }
                    }
                    {
                        List<GridColumn> cols = griddet.Columns.Where(x => x.FieldName == "descriptiontechnique").ToList();
                        GridColumn cc = cols.FirstOrDefault();
                        if (cc != null)
                        {
                            griddet.SetCellValue(gridview.FocusedRowHandle, cc, editWindow.txtdescriptiontechnique.Text);
                        }
                    }

                    rr.description = editWindow.txtdescription.Text;
                    rr.descriptiontechnique = editWindow.txtdescriptiontechnique.Text;
                    // The handle and item are saved here because focucednewrow moves focus to the
                    // strip; restoring them afterwards keeps the edited line selected.
                    var currentitem = griddet.CurrentItem;
                    var rowhandle = gridview.FocusedRowHandle;
                    griddet.RefreshRow(rowhandle);
                    focucednewrow();
                    gridview.FocusedRowHandle = rowhandle;
                    griddet.CurrentItem = currentitem;

                }
            }
            else if (isrow0)
            {
                // The Row0 variant omits the line id, because Row0 has not been saved yet.
                EditdescriptionView editWindow = new EditdescriptionView(Row0, 17, MyDataContext.Entity.fbrid);
                MetroWindow Mainform = System.Windows.Application.Current.Windows.OfType<MetroWindow>().FirstOrDefault();
                if (Mainform != null)
                {
                    editWindow.Owner = Mainform;
                    editWindow.Topmost = true;
                }
                System.Nullable<System.Boolean> fo = editWindow.ShowDialog();
                if (fo.HasValue && fo.Value)
                {
                    Row0.description = editWindow.txtdescription.Text;
                    Row0.descriptiontechnique = editWindow.txtdescriptiontechnique.Text;
                    // Setting Text raises txtdescription_EditValueChanged, which writes the same
                    // text into Row0.description again.
                    txtdescription.Text = editWindow.txtdescription.Text;
                }
            }
        }
        catch (Exception)
        {
        }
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
    /// Keeps Row0.description equal to the box contents; a null value is stored as an empty string.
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
                Row0.description = ("");
            }
        }
        catch (Exception)
        {
        }
    }

    private void Button_Click(object sender, RoutedEventArgs e)
    {
    }

    /// <summary>
    /// Derives the net amounts from the gross ones by applying the three discounts one after
    /// another, not by adding them. Example: totalht 100 with remise 10, remise2 5 and remise3 0
    /// gives 100 × 0.90 × 0.95 × 1 = 85.5. totalttc is recomputed as prixttc × qte, except when
    /// totalttc itself was the edited column. The object's fields can still change even though the
    /// parameter is passed with in, because only the reference is read-only.
    /// </summary>
    private void calculprix(in Detailvente rr, System.String colname, System.Decimal colvalue)
    {
        try
        {
            rr.totalhtnet = rr.totalht * (1 - rr.remise / 100) * (1 - rr.remise2 / 100) * (1 - rr.remise3 / 100);
            // Keeping the typed total when colname is "totalttc" stops a rounded prixttc × qte
            // from overwriting the amount the user entered.
            rr.totalttc = colname != "totalttc" ? rr.prixttc * rr.qte : rr.totalttc;
            rr.totalttcnet = rr.totalttc * (1 - rr.remise / 100) * (1 - rr.remise2 / 100) * (1 - rr.remise3 / 100);
            rr.prixttcnet = rr.prixttc * (1 - rr.remise / 100) * (1 - rr.remise2 / 100) * (1 - rr.remise3 / 100);
        }
        catch (Exception)
        {
            // ignored
        }
    }

    /// <summary>
    /// Handles one edited grid cell: it parses the value, sets e.IsValid, writes the value into the
    /// row and recomputes the fields that depend on it. The tax factor used throughout is (1 + (dc
    /// + fodec)/100) × (1 + tva/100); with dc 0, fodec 1 and tva 19 this is 1.01 × 1.19 = 1.2019.
    /// IsValid only marks the cell: a value that Convert.ToDecimal accepts is written to the row
    /// whatever IsValid says.
    /// </summary>
    private void gridview_ValidateCell(object sender, GridCellValidationEventArgs e)
    {
        try
        {
            System.Boolean isnum = false;
            Detailvente rr = (Detailvente)e.Row;
            System.Decimal qte = 0;
            switch (e.Column.FieldName)
            {
                case "qte":
                    isnum = System.Decimal.TryParse(e.Value.ToString(), out qte);
                    // Quantity must be numeric and above 0; totalht follows as qte × prixht before
                    // the net amounts are derived.
                    e.IsValid = isnum == true && qte > 0;
                    qte = System.Convert.ToDecimal(e.Value);
                    rr.qte = qte;
                    rr.totalht = rr.qte * rr.prixht;
                    calculprix(rr, e.Column.FieldName, qte);
                    break;
                case "prixht":
                    isnum = System.Decimal.TryParse(e.Value.ToString(), out qte);
                    e.IsValid = isnum == true;
                    qte = System.Convert.ToDecimal(e.Value);
                    rr.prixht = qte;
                    rr.totalht = rr.qte * rr.prixht;
                    // Example: prixht 100 with the 1.2019 factor gives prixttc 120.19.
                    rr.prixttc = rr.prixht * (1 + (rr.dc + rr.fodec) / 100) * (1 + rr.tva / 100);
                    calculprix(rr, e.Column.FieldName, qte);
                    break;
                case "remise":
                    isnum = System.Decimal.TryParse(e.Value.ToString(), out qte);
                    // All three discounts accept only values from 0 to 100 inclusive; each is
                    // stored and then the net amounts are rebuilt by calculprix.
                    e.IsValid = isnum == true && qte >= 0 && qte <= 100;
                    qte = System.Convert.ToDecimal(e.Value);
                    rr.remise = qte;
                    calculprix(rr, e.Column.FieldName, qte);
                    break;
                case "remise2":
                    isnum = System.Decimal.TryParse(e.Value.ToString(), out qte);
                    e.IsValid = isnum == true && qte >= 0 && qte <= 100;
                    qte = System.Convert.ToDecimal(e.Value);
                    rr.remise2 = qte;
                    calculprix(rr, e.Column.FieldName, qte);
                    break;
                case "remise3":
                    isnum = System.Decimal.TryParse(e.Value.ToString(), out qte);
                    e.IsValid = isnum == true && qte >= 0 && qte <= 100;
                    qte = System.Convert.ToDecimal(e.Value);
                    rr.remise3 = qte;
                    calculprix(rr, e.Column.FieldName, qte);
                    break;
                case "totalht":
                    isnum = System.Decimal.TryParse(e.Value.ToString(), out qte);
                    e.IsValid = isnum == true;
                    qte = System.Convert.ToDecimal(e.Value);
                    rr.totalht = qte;
                    // Unit price is derived back from the total; with qte 0 the decimal division
                    // throws, the catch ends the method, and the later fields keep their old
                    // values.
                    rr.prixht = rr.totalht / rr.qte;
                    rr.prixttc = rr.prixht * (1 + (rr.dc + rr.fodec) / 100) * (1 + rr.tva / 100);
                    calculprix(rr, e.Column.FieldName, qte);
                    break;
                case "prixttc":
                    isnum = System.Decimal.TryParse(e.Value.ToString(), out qte);
                    e.IsValid = isnum == true;
                    qte = System.Convert.ToDecimal(e.Value);
                    rr.prixttc = qte;
                    // Example: qte 2, prixttc 120.19 gives totalttc 240.38, then totalht 240.38 /
                    // 1.2019 = 200, then prixht 100.
                    rr.totalttc = qte * rr.qte;
                    rr.prixttc = rr.totalttc / rr.qte;
                    rr.totalht = rr.totalttc / ((1 + (rr.dc + rr.fodec) / 100) * (1 + rr.tva / 100));
                    rr.prixht = rr.totalht / rr.qte;
                    calculprix(rr, e.Column.FieldName, qte);
                    break;
                case "totalttc":
                    isnum = System.Decimal.TryParse(e.Value.ToString(), out qte);
                    e.IsValid = isnum == true;
                    qte = System.Convert.ToDecimal(e.Value);
                    rr.totalttc = qte;
                    rr.prixttc = rr.totalttc / rr.qte;
                    rr.totalht = rr.totalttc / ((1 + (rr.dc + rr.fodec) / 100) * (1 + rr.tva / 100));
                    rr.prixht = rr.totalht / rr.qte;
                    calculprix(rr, e.Column.FieldName, qte);
                    break;
                // Typing the discounted total works backwards to a discount. A net above the gross
                // total raises the gross to the net and clears the discounts. A zero gross total
                // takes the net as gross. Otherwise remise = (1 − net/gross) × 100 and the other
                // two discounts are cleared, so 200 gross and 170 net gives remise 15. This case
                // does not call calculprix.
                case "totalttcnet":
                    isnum = System.Decimal.TryParse(e.Value.ToString(), out qte);
                    e.IsValid = isnum == true;
                    qte = System.Convert.ToDecimal(e.Value);
                    rr.totalttcnet = qte;
                    rr.prixttcnet = rr.totalttcnet / rr.qte;
                    rr.totalhtnet = rr.totalttcnet / ((1 + (rr.dc + rr.fodec) / 100) * (1 + rr.tva / 100));
                    // In this branch the gross TTC, and the HT values derived from it, follow the
                    // typed net.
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
                    else
                    {
                        if (rr.totalttc == 0)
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
                            // A single discount now reproduces the net total, so remise2 and
                            // remise3 are zeroed so they do not apply a second time.
                            rr.remise = (1 - (rr.totalttcnet / rr.totalttc)) * 100;
                            rr.remise2 = 0;
                            rr.remise3 = 0;
                        }
                    }

                    break;
                // Same logic on the HT side: totalttcnet is rebuilt from the typed HT net with the
                // tax factor. The comparison is against totalht, so 200 HT gross and 150 HT net
                // gives remise 25. The gross TTC changes only in the first two branches.
                case "totalhtnet":
                    isnum = System.Decimal.TryParse(e.Value.ToString(), out qte);
                    e.IsValid = isnum == true;
                    qte = System.Convert.ToDecimal(e.Value);
                    rr.totalhtnet = qte;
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
                        rr.remise = (1 - (rr.totalhtnet / rr.totalht)) * 100;
                        rr.remise2 = 0;
                        rr.remise3 = 0;
                    }

                    break;
            }

        }
        catch (Exception)
        {
        }
    }

    private void PART_code_EditValueChanged(object sender, EditValueChangedEventArgs e)
    {
    }

    private void lookproduct_AccessKeyPressed(object sender,
        System.Windows.Input.AccessKeyPressedEventArgs e)
    {
    }

    /// <summary>
    /// Each product change starts a new Row0, which getproduitbyid fills from the numeric id; a
    /// null or non-numeric value is passed on as null. The reference and code boxes then show the
    /// loaded values, and the spin editors are refreshed from Row0.
    /// </summary>
    private void lookproduct_EditValueChanged(object sender, EditValueChangedEventArgs e)
    {
        try
        {

            Row0 = new Detailvente();
            if (e.NewValue != null)
            {
                System.Int64 oo;
                if (System.Int64.TryParse(e.NewValue.ToString(), out oo))
                {
                    MyDataContext.getproduitbyid(oo, Row0);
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
                txtreference.EditValue = ("");
                txtcode.EditValue = ("");
            }
            affectrow0tospinedit();
        }
        catch (Exception)
        {
        }
    }

    private void Button_Click_1(object sender, RoutedEventArgs e)
    {
    }

    /// <summary>
    /// Deletes the current grid line after these checks, in order: a current item exists, the
    /// document is not transferred, the user holds "deletedocachat", the line is not fully
    /// transferred, and the user confirms. Without size/colour mode only that line is deleted. With
    /// it, another line of the same product is looked up, and the user may ask to delete it as the
    /// parent. The context menu calls this with null arguments, which the body does not read.
    /// </summary>
    private void btdelete_Click(object sender, RoutedEventArgs e)
    {
        try
        {
            if (griddet.CurrentItem == null)
            {
                return;
            }
            else
            {
                if (MyDataContext.Entity.transfere)
                {
                    DXMessageBox.Show("Suppression impossible ,br transferé");
                    return;
                }

                Detailvente rr = (Detailvente)griddet.CurrentItem;


                if (mydbinit.verifdroitbyname("deletedocachat") == false)
                {
                    DXMessageBox.Show("Suppression non autorisé");
                    return;
                }
                // A line counts as transferred only when all of it has gone: qte 5 with qtetrans 5
                // is blocked, qte 5 with qtetrans 3 may be deleted.
                if (rr.qte == rr.qtetrans)
                {
                    DXMessageBox.Show("Suppression impossible ,br transferé");
                    return;
                }


                if (DXMessageBox.Show("Confirmation",
                        Galvalia.Localization.ViewResources.Confirmation_Delete_row, MessageBoxButton.YesNo) ==
                    MessageBoxResult.No)
                {
                    return;
                }

                if (mydbinit.Istaillecouleur == false)
                {
                    // A second argument of 0 asks deleterowdet for the single line only.
                    MyDataContext.deleterowdet(rr.id.Value, 0);
                    return;
                }

                System.Boolean ispr = false;
                // Parent means the first other line (different id) that carries the same product.
                Detailvente parentcol = MyDataContext.Listedets.Where(x => x.produitid == rr.produitid && x.id != rr.id).FirstOrDefault();
                if (parentcol != null)
                {
                    ispr = true;
                    if (DXMessageBox.Show(Galvalia.Localization.ViewResources.Confirmation_Caption, "Voulez vous supprimer l'article parent", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.No)
                    {
                        ispr = false;
                    }
                }
                if (!ispr)
                {
                    MyDataContext.deleterowdet(rr.id.Value, 0);
                    return;
                }

                // Passing the parent line's produitid is how deleterowdet is asked to remove the
                // parent as well.
                MyDataContext.deleterowdet(rr.id.Value,parentcol.produitid.Value);
            }
        }
        catch (Exception)
        {
        }
    }

    /// <summary>
    /// The add button only resets the entry strip; lines are stored by addrow0.
    /// </summary>
    private void mybuttonadd_Click(object sender, RoutedEventArgs e)
    {
        try
        {
            focucednewrow();
            return;
        }
        catch (Exception)
        {
        }
    }

    private void mybuttonadd_GotFocus(object sender, RoutedEventArgs e)
    {
    }

    private void mybuttonadd_LostFocus(object sender, RoutedEventArgs e)
    {
    }

    /// <summary>
    /// Moves the focused line up one place. The focused row handle is used directly as the index
    /// into Listedets, then Rorder(2) is called, and focus and selection follow the line to its new
    /// handle. Handle 0, the first row, and negative handles such as the new-item row are left
    /// alone.
    /// </summary>
    private void btuprow_Click(object sender, RoutedEventArgs e)
    {
        try
        {
            if (griddet.CurrentItem == null)
            {
                return;
            }

            System.Int32 oldpos = gridview.FocusedRowHandle;
            if (oldpos <= 0)
            {
                return;
            }

            System.Int32 newpos = oldpos - 1;
            MyDataContext.Listedets.Move(oldpos, oldpos - 1);
            MyDataContext.Rorder(2);
            griddet.UnselectAll();
            griddet.View.FocusedRowHandle = newpos;

            griddet.SelectItem(newpos);
        }
        catch (Exception)
        {
        }
    }

    /// <summary>
    /// Moves the focused line down one place, with the same handle-as-index rule as btuprow_Click.
    /// Example with 5 visible rows: handle 4 is the last and stays put, while handle 3 moves to 4.
    /// </summary>
    private void btdownrow_Click(object sender, RoutedEventArgs e)
    {
        try
        {
            if (griddet.CurrentItem == null)
            {
                return;
            }

            System.Int32 oldpos = gridview.FocusedRowHandle;
            if (oldpos < 0 || oldpos >= griddet.VisibleRowCount - 1)
            {
                return;
            }

            System.Int32 newpos = oldpos + 1;
            MyDataContext.Listedets.Move(oldpos, oldpos + 1);
            MyDataContext.Rorder(2);
            griddet.UnselectAll();
            griddet.View.FocusedRowHandle = newpos;

            griddet.SelectItem(newpos);
        }
        catch (Exception)
        {
        }
    }

    /// <summary>
    /// Marks invalid rows as handled with ExceptionMode.NoAction, so a row rejected by
    /// TableView_ValidateRow raises no error message.
    /// </summary>
    private void gridview_InvalidRowException(object sender, InvalidRowExceptionEventArgs e)
    {
        try
        {
            e.Handled = true;
            e.ExceptionMode = ExceptionMode.NoAction;
        }
        catch (Exception)
        {
        }
    }

    /// <summary>
    /// Stops in-grid editing when any one of these holds: display mode 1, a transferred document,
    /// no "updatedocachat" right, or the user's notupdatedocregle flag together with acompte &gt; 0
    /// and totalqte &gt; 0. The checks do not short-circuit. Unlike the other handlers, an
    /// exception here is rethrown.
    /// </summary>
    private void gridview_RowEditStarting(object sender, RowEditStartingEventArgs e)
    {
        try
        {
            if (mydbinit.modeaffichedetdocument == 1)
            {
                e.Cancel = true;
            }
            if (MyDataContext.Entity.transfere)
            {
                e.Cancel = true;
            }


            if (mydbinit.verifdroitbyname("updatedocachat") == false)
            {
                e.Cancel = true;
            }
            if (mydbinit.CurrentUserdroit.notupdatedocregle == true &&
                     MyDataContext.Entity.acompte > 0 && MyDataContext.Entity.totalqte > 0)
            {
                e.Cancel = true;
            }
        }
        catch (Exception)
        {
            throw;
        }
    }

    /// <summary>
    /// Central reset, called after nearly every action: a new Row0 with qte 1, prixht 0 and an
    /// empty description, an empty description box, and no selected product. Focus then goes to the
    /// product lookup when Showlastprod is set; in that case the last added product, if any, is
    /// selected again through setproduitbycode. Otherwise focus goes to the reference box, then the
    /// code box, whichever label item is visible first, and finally to the lookup.
    /// </summary>
    private void focucednewrow()
    {
        try
        {
            Row0 = new Detailvente();
            Row0.produitid = null;
            Row0.qte = 1;
            Row0.prixht = 0;
            Row0.description = ("");
            txtdescription.EditValue = ("");
            MyDataContext.Myproduitid = null;
            if (mydbinit.Showlastprod)
            {
                MyDataContext.Myproduitid = Ancienprodid;
                if (Ancienprodid != null)
                {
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
        catch (Exception)
        {
        }
    }

    /// <summary>
    /// Grid keyboard handling. F2 searches, F4 edits the current line's description, F8 opens the
    /// line discount (existing documents only), and any Ctrl chord is swallowed, with Ctrl+F also
    /// searching. Tab, Shift+Tab, Enter, Right and Left then move between cells, skipping columns
    /// whose TabStop is off; loadcolumns sets TabStop from isfocusable. Escape resets the entry
    /// strip.
    /// </summary>
    private void griddet_PreviewKeyDown(object sender, KeyEventArgs e)
    {
        try
        {
            GridControl grid = (GridControl)sender;
            System.Int32 dir = 0;
            if (e.Key == Key.F2)
            {
                e.Handled = true;
                Search();
            }
            else if (e.Key == Key.F4)
            {
                e.Handled = true;
                editdescription(false);
            }
            else if (e.Key == Key.F8)
            {
                if (MyDataContext.Isedit)
                {
                    e.Handled = true;
                    if (System.Windows.Input.Keyboard.IsKeyDown(Key.F8))
                    {
                        EditRemise();

                    }
                }
            }
            else if ((System.Windows.Input.Keyboard.Modifiers & ModifierKeys.Control) == ModifierKeys.Control)
            {
                e.Handled = true;

                if (System.Windows.Input.Keyboard.IsKeyDown(Key.F))
                {
                    Search();

                }
            }

            // The shortcut keys handled above leave dir at 0, so they return below without moving.
            switch (e.Key)
            {
                case Key.Tab:
                    dir = (System.Windows.Input.Keyboard.Modifiers.HasFlag(ModifierKeys.Shift)) ? -1 : 1;
                    break;
                case Key.Enter:
                    dir = 1;
                    break;

                case Key.Right:
                    dir = 1;
                    break;

                case Key.Left:
                    dir = -1;
                    break;

                case Key.Escape:
                    focucednewrow();
                    return;

            }

            if (dir == 0)
            {
                return;
            }

            // Repeats the move until it reaches a TabStop column. Example with columns A (tab), B
            // (no tab), C (tab): Tab from A lands on B, which is skipped, and stops on C. If a
            // move leaves the column unchanged, as at the edge of the row, the loop stops so it
            // cannot spin forever.
            do
            {
                ColumnBase oldCol = grid.CurrentColumn;
                if (dir == 1)
                {
                    grid.View.MoveNextCell();
                }
                else
                {
                    grid.View.MovePrevCell();
                }

                if (grid.CurrentColumn == oldCol)
                {
                    break;
                }
            } while (!grid.CurrentColumn.TabStop);

            // Marked handled so the grid does not run its own navigation on top of this move.
            e.Handled = true;
        }
        catch (Exception)
        {
        }
    }

    /// <summary>
    /// Only resets the entry strip.
    /// </summary>
    private void buttonsave_Click(object sender, RoutedEventArgs e)
    {
        try
        {
            focucednewrow();
        }
        catch (Exception)
        {
        }
    }

    /// <summary>
    /// After any grid edit finishes, focus returns to the entry strip with a fresh Row0.
    /// </summary>
    private void gridview_RowEditFinished(object sender, RowEditFinishedEventArgs e)
    {
        try
        {
            focucednewrow();
        }
        catch (Exception)
        {
        }
    }

    private void lookfournisseur_EditValueChanged(object sender, EditValueChangedEventArgs e)
    {
    }

    /// <summary>
    /// Opens the column chooser for the "fbrwindowView" layout of "Detailvente" rows on griddet;
    /// when it closes, Choixcolonne_Closed reapplies the stored layout.
    /// </summary>
    private void btconfig_Click(object sender, RoutedEventArgs e)
    {
        try
        {
            ChoixColonneWindow choix = new ChoixColonneWindow("fbrwindowView", "Detailvente", griddet);
            choix.Closed += Choixcolonne_Closed;
            try
            {
                MetroWindow Mainform = System.Windows.Application.Current.Windows.OfType<MetroWindow>().FirstOrDefault();
                if (Mainform != null)
                {
                    choix.Owner = Mainform;
                }
            }
            catch (Exception)
            {

            }
            choix.ShowDialog();
        }
        catch (Exception)
        {
        }
    }

    /// <summary>
    /// Applies the stored column layout from the first masterview found for "fbrwindowView". The
    /// first pass copies Visible, Header and MinWidth onto each column that is not fixed and has a
    /// config row with the same FieldName. The second pass walks the visible config rows by ordree
    /// and numbers their columns one after another, also setting TabStop from isfocusable and
    /// ReadOnly from isreadonly. Config rows with no matching column are skipped.
    /// </summary>
    private void loadcolumns()
    {
        try
        {
            List<masterview> lst = mydbinit.GetListMasterview("fbrwindowView", MyDataContext.mycontext);
            if (lst == null || lst.Any() == false)
            {
                return;
            }

            var MyViewid = lst.FirstOrDefault().masterviewid;
            // This is a query, not a list, so every Where/FirstOrDefault below sends its own
            // database query.
            var columnsorder = MyDataContext.mycontext
                .masterviewdets.AsNoTracking()
                .Where(x => x.masterviewid == MyViewid).OrderBy(x => x.ordree);
            // Numbering starts after the left-fixed columns. Example: 2 fixed columns and visible
            // configs qte (ordree 1) and prixht (ordree 3) give qte index 2 and prixht index 3.
            System.Int32 index = griddet.Columns.Where(x => x.Fixed == FixedStyle.Left).Count();
            foreach (GridColumn col in griddet.Columns)
            {
                if (col.Fixed == FixedStyle.Left || col.Fixed == FixedStyle.Right)
                {
                    continue;
                }

                masterviewdet configcolonne = columnsorder.Where(x => x.libelle == col.FieldName).FirstOrDefault();
                if (configcolonne != null)
                {
                    col.Visible = configcolonne.visible;
                    col.Header = configcolonne.caption;
                    col.MinWidth = configcolonne.minlargeur;

                }
            }


            foreach (masterviewdet cc in columnsorder.Where(x => x.visible == true).OrderBy(x => x.ordree))
            {
                GridColumn col = griddet.Columns.Where(x => x.FieldName == cc.libelle && x.Fixed == FixedStyle.None)
                    .FirstOrDefault();
                if (col == null)
                {
                    continue;
                }
                col.Header = cc.caption;
                col.VisibleIndex = index;
                col.ActualVisibleIndex = index;
                col.MinWidth = cc.minlargeur;
                col.TabStop = cc.isfocusable;
                col.ReadOnly = cc.isreadonly;
                index++;
            }

            griddet.RefreshData();
        }
        catch (Exception)
        {
        }
    }

    private void Choixcolonne_Closed(object sender, EventArgs e)
    {
        try
        {
            loadcolumns();
        }
        catch (Exception)
        {
        }
    }

    /// <summary>
    /// Returns an empty string when the document may be changed, or the message to show otherwise.
    /// The checks run in order: no document yet, transferred, missing "updatedocachat" right, then
    /// the notupdatedocregle payment rule. Any exception yields the missing-right message.
    /// </summary>
    private System.String verifupdatedoc()
    {
        try
        {
            if (MyDataContext.Isedit == false)
            {
                return "Document Vide";
            }
            if (MyDataContext.Entity.transfere)
            {
                return "Document Tansferé";
            }
            if (mydbinit.verifdroitbyname("updatedocachat") == false)
            {
                return "Modification non autorisé";
            }
            if (mydbinit.CurrentUserdroit.notupdatedocregle == true && MyDataContext.Entity.acompte > 0 &&
                MyDataContext.Entity.totalqte > 0)
            {
                return "Operation Réfusé,Reglement affecté ! ";
            }

            return "";
        }
        catch (Exception)
        {
            return "Modification non autorisé";
        }
    }

    /// <summary>
    /// Opens the document-wide discount dialog, masterremise, after verifupdatedoc allows it. The
    /// gross amount is the sum of the lines' totalttc when a discount already exists, otherwise the
    /// current header totalttc. Myvremisettc is gross − current totalttc − timbre, with timbre
    /// fixed at 0 here: lines summing to 1000 with totalttc 900 give 100. All figures go to
    /// masterremiseViewModel through getparams, and the header and lines are reloaded whenever the
    /// dialog closes.
    /// </summary>
    private void txtremise_Click(object sender, RoutedEventArgs e)
    {
        try
        {
            {
                System.String errormsg = verifupdatedoc();
                if (errormsg != null && errormsg.Length > 0)
                {
                    DXMessageBox.Show(errormsg);
                    return;
                }
            }
            System.Decimal MyinitNetht = MyDataContext.Entity.totalttc;
            System.Decimal MyinitHtNet = MyDataContext.Entity.totalnetht;
            System.Decimal myremise = MyDataContext.Entity.remise;
            var myvremise = MyDataContext.Entity.vremise;
            var myinitbrutht = MyDataContext.Entity.totalbrutht;
            System.Decimal MyinitbrutNet = 0;
            System.Int32 Myinittimbre = 0;
            if (myremise > 0)
            {
                // With a discount in place the header total is already reduced, so the gross is
                // rebuilt from the lines.
                MyinitbrutNet = MyDataContext.Listedets.Sum(x => x.totalttc);
            }
            else
            {
                MyinitbrutNet = MyinitNetht;
            }

            System.Decimal Myvremisettc = MyinitbrutNet - MyinitNetht - Convert.ToDecimal(Myinittimbre);
            System.Int32 tp = 17;
            masterremise md = new masterremise();
            masterremiseViewModel model = new masterremiseViewModel(md);
            Dictionary<System.String, System.Object> mtab = new Dictionary<System.String, System.Object>();
            mtab.Add("documentid", MyDataContext.Entity.fbrid);
            mtab.Add("Mytitle", (" BR Achat N° : " + MyDataContext.Entity.fbrnumero.ToString()));
            mtab.Add("Myinitnet", MyDataContext.Entity.totalttc);
            mtab.Add("Myinitbrutnet", MyinitbrutNet);
            mtab.Add("Myinithtnet", MyinitHtNet);
            mtab.Add("Myinitpremise", myremise);
            mtab.Add("Myinitvremise", myvremise);
            mtab.Add("Myvremisettc", Myvremisettc);
            // Type code 17 identifies the document kind, as in the other dialogs opened from this
            // class.
            mtab.Add("typeid", tp);
            mtab.Add("Myinittimbre", Myinittimbre);
            mtab.Add("Myinitht", myinitbrutht);
            model.getparams(mtab);
            md.DataContext = model;
            md.Closed += refreshallafter_Closed;
            md.ShowDialog();
        }
        catch (Exception)
        {
        }
    }

    /// <summary>
    /// Reloads the header and the lines, whatever result the discount dialog returned.
    /// </summary>
    private void refreshallafter_Closed(object sender, EventArgs e)
    {
        try
        {
            MyDataContext.myrefresh();
            MyDataContext.remplirgriddet();
        }
        catch (Exception)
        {
        }
    }

    /// <summary>
    /// Shows the product history for the product selected in the strip. If none is selected, it
    /// uses the current grid line's product, unless the focused row is the new-item row; that path
    /// also clears txtjournal first.
    /// </summary>
    private void btshowjournal_Click(object sender, RoutedEventArgs e)
    {
        try
        {
            if (MyDataContext.Myproduitid != null)
            {
                MyDataContext.ShowMyJournal(MyDataContext.Myproduitid);
            }
            else if (griddet.CurrentItem != null && gridview.FocusedRowHandle != -2147483647)
            {
                txtjournal.Text = "";
                Detailvente ligne = griddet.CurrentItem as Detailvente;
                if (ligne == null)
                {
                    return;
                }
                MyDataContext.ShowMyJournal(ligne.produitid);
            }
        }
        catch (Exception)
        {
        }
    }

    private void btfonction1_Click(object sender, RoutedEventArgs e)
    {
        try
        {
            // Cloner receives null; how the copy is made is up to the view model.
            MyDataContext.Cloner(null);
        }
        catch (Exception)
        {
        }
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

    private void btprint1_Click(object sender, RoutedEventArgs e)
    {
        try
        {
            // Prints the price-free report "etat_blsansprix"; Ctrl+P prints "etat_bl".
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
        catch (Exception)
        {
        }
    }

    /// <summary>
    /// Builds the strip editors first, so focucednewrow can focus them when an existing document is
    /// open.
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
        catch (Exception)
        {
        }
    }

    /// <summary>
    /// Builds the entry strip from the grid: one labelled editor per visible column in visual
    /// order, leaving out "ordre" and columns starting with "action". An existing item named
    /// lb_&lt;field&gt; is moved to the end of the panel and reused, which keeps it in column
    /// order. TabIndex starts at 4 and rises only for TabStop columns; other editors get −1.
    /// Example: qte and prixht as tab stops and totalht not gives 4, 5, −1, and the add button then
    /// gets 6.
    /// </summary>
    private void initrow0()
    {
        try
        {
            System.Int32 index = 4;
            foreach (GridColumn col in griddet.Columns.Where(x => x.Visible && x.FieldName != "ordre" && !x.FieldName.StartsWith("action")).OrderBy(x => x.VisibleIndex))
            {
                String lbname = "lb_" + col.FieldName;
                LayoutItem lboit = dynamicInputPanel.FindChild<LayoutItem>(lbname);
                if (lboit != null)
                {
                    layoutItems.Add(lboit);
                    dynamicInputPanel.Children.Remove(lboit);
                    dynamicInputPanel.Children.Add(lboit);
                    continue;
                }

                // A blank column header becomes three spaces, so the label row keeps its height.
                LayoutItem item = new LayoutItem() { LabelPosition = LayoutItemLabelPosition.Top, Label = col.Header.ToString() != "" ? col.Header : "   ", Tag = lbname, Name = lbname, FontWeight = FontWeights.DemiBold, HorizontalContentAlignment = System.Windows.HorizontalAlignment.Center, LabelHorizontalAlignment = System.Windows.HorizontalAlignment.Center };

                // Text editors are used for non-decimal columns without spin settings; every other
                // column gets a SpinEdit wired to the Row0 price calculation.
                if (col.FieldType.Name != "Decimal" && !(col.EditSettings is SpinEditSettings))
                {
                    TextEdit spd = new TextEdit();
                    // An editor is read-only unless the grid column explicitly allows editing
                    // (DefaultBoolean.True).
                    spd.IsReadOnly = col.AllowEditing != DevExpress.Utils.DefaultBoolean.True;

                    spd.Tag = col.FieldName;
                    spd.Name = "text_" + col.FieldName;


                    TextEdit el = spd;
                    // Width is bound to the column's ActualWidth, so each editor resizes together
                    // with its column.
                    el.SetBinding(TextEdit.WidthProperty,
                        new System.Windows.Data.Binding("ActualWidth") { Source = col });
                    // The path "DataRow.<field>" is resolved against the editor's inherited
                    // DataContext.
                    System.Windows.Data.Binding myBinding = new System.Windows.Data.Binding("DataRow." + col.FieldName);
                    el.SetBinding(TextEdit.TextProperty, myBinding);
                    item.Content = el;
                    el.TabIndex = (col.TabStop ? index : -1);
                }
                else
                {
                    SpinEdit spd = new SpinEdit();
                    spd.IsReadOnly = col.AllowEditing != DevExpress.Utils.DefaultBoolean.True;
                    spd.DisplayFormatString = col.ActualEditSettings.DisplayFormat;
                    // Spinning is turned off and the text is selected on focus, so a typed number
                    // replaces the old value; validation happens on Enter, not on each keystroke.
                    spd.AllowSpin = false;
                    spd.SelectAllOnMouseUp = true;
                    spd.SelectAllOnGotFocus = true;
                    spd.HorizontalAlignment = System.Windows.HorizontalAlignment.Stretch;
                    spd.Tag = col.FieldName;
                    spd.Name = "spin_" + col.FieldName;
                    spd.ValidateOnEnterKeyPressed = true;
                    spd.ValidateOnTextInput = false;
                    SpinEdit el = spd;
                    el.EditValueChanged += Spinedit_EditValueChanged;
                    el.PreviewKeyDown += Spinedit_KeyDown;
                    el.SetBinding(TextEdit.WidthProperty,
                        new System.Windows.Data.Binding("ActualWidth") { Source = col });
                    System.Windows.Data.Binding myBinding = new System.Windows.Data.Binding("DataRow." + col.FieldName);
                    el.SetBinding(TextEdit.TextProperty, myBinding);
                    item.Content = el;
                    el.TabIndex = (col.TabStop ? index : -1);
                }
                layoutItems.Add(item);

                dynamicInputPanel.Children.Add(item);
                if (col.TabStop)
                {
                    index = index + 1;
                }
            }

            btaddrow0.TabIndex = index;
            // The add button is moved from lgjournal into the strip, so it comes after the last
            // editor in both position and tab order.
            lgjournal.Children.Remove(btaddrow0);

            dynamicInputPanel.Children.Add(btaddrow0);
        }
        catch (Exception)
        {
        }
    }

    /// <summary>
    /// Turns a value typed into a strip spin editor into a Row0 recalculation. The event is ignored
    /// while currentcalcrow0 is set, that is while code is writing the values itself, so a
    /// recalculation does not trigger itself again. The column name comes from the editor's Tag. A
    /// null or empty value is ignored; text that does not parse reaches changevaluerow0 as 0.
    /// </summary>
    private void Spinedit_EditValueChanged(object sender, EditValueChangedEventArgs e)
    {
        try
        {
            if (currentcalcrow0)
            {
                return;
            }

            SpinEdit spind = (SpinEdit)sender;
            if (spind == null)
            {
                return;
            }

            var sender_name = spind.Tag;
            if (sender_name != null)
            {
                sender_name = sender_name.ToString();
            }


            System.Decimal qte = 0;
            if (e.NewValue != null && e.NewValue.ToString() != "")
            {
                bool isnum = System.Decimal.TryParse(e.NewValue.ToString(), out qte) && qte > 0;
                changevaluerow0(sender_name.ToString(), qte);

            }
        }
        catch (Exception)
        {
        }
    }

    /// <summary>
    /// The first LayoutUpdated after gridview has loaded lays out the strip once and, for an
    /// existing document, resets it; later events only set the flags again.
    /// </summary>
    private void Griddet_LayoutUpdated(object sender, EventArgs e)
    {
        try
        {
            if (gridview.IsLoaded)
            {
                isgridloaded = true;
            }

            if (isgridloaded && !istextboxcreate)
            {
                CreateDynamiclayoutitems();
                istextboxcreate = true;
                if (MyDataContext.Isedit)
                {
                    focucednewrow();
                }
            }
        }
        catch (Exception)
        {
        }
    }

    /// <summary>
    /// Lines the strip up under the grid columns. Items of hidden columns are collapsed. Each
    /// visible column then sets its item's left position from a running offset that starts at 50,
    /// with its width reduced by 1; the "action" column places the add button. Example: widths 80
    /// and 120 give items at 50 (width 79) and 130 (width 119). A column without a matching item
    /// does not move the offset.
    /// </summary>
    private void CreateDynamiclayoutitems()
    {
        try
        {
            double leftv = 50;
            foreach (GridColumn col in griddet.Columns.Where(x => x.Visible == false))
            {
                String lbname = "lb_" + col.FieldName;
                LayoutItem lboit = dynamicInputPanel.FindChild<LayoutItem>(lbname);
                if (lboit != null)
                {
                    lboit.Visibility = Visibility.Collapsed;
                }
            }

            foreach (GridColumn col in griddet.Columns.Where(x => x.Visible && x.FieldName != "ordre")
                         .OrderBy(x => x.VisibleIndex))
            {
                if (col.FieldName == "action")
                {
                    var newwidth = col.ActualWidth;
                    btaddrow0.Width = newwidth;
                    Canvas.SetLeft(btaddrow0, leftv);
                    leftv = leftv + col.ActualWidth;
                }
                else
                {
                    String lbname = "lb_" + col.FieldName;
                    LayoutItem lboit = dynamicInputPanel.FindChild<LayoutItem>(lbname);
                    if (lboit != null)
                    {
                        var newwidth = col.ActualWidth;
                        lboit.Margin = new Thickness(0, 0, 0, 0);
                        lboit.Width = newwidth - 1;
                        lboit.MinWidth = newwidth - 1;
                        Canvas.SetLeft(lboit, leftv);
                        leftv = leftv + col.ActualWidth;
                    }
                }
            }
        }
        catch (Exception)
        {
        }
    }

    /// <summary>
    /// True only when the focused handle is −2147483647, the value this class treats as the
    /// new-item row; any exception yields false.
    /// </summary>
    private System.Boolean isnewrow()
    {
        try
        {
            if (gridview.FocusedRowHandle == -2147483647)
            {
                return true;
            }
        }
        catch (Exception)
        {
        }

        return false;
    }

    /// <summary>
    /// Opens the complement window with type 5 for this document; Cmpp_Closed then reloads only the
    /// header.
    /// </summary>
    private void linkcomplement_Click(object sender, RoutedEventArgs e)
    {
        try
        {
            fcomplement fc = new fcomplement(MyDataContext, 5, MyDataContext.Entity.fbrid);
            fc.Closed += Cmpp_Closed;
            fc.ShowDialog();
        }
        catch (Exception)
        {
        }
    }

    /// <summary>
    /// Shared by the complement, payment and note windows; it reloads the header through myrefresh,
    /// but not the lines.
    /// </summary>
    private void Cmpp_Closed(object sender, EventArgs e)
    {
        try
        {
            MyDataContext.myrefresh();
        }
        catch (Exception)
        {
        }
    }

    /// <summary>
    /// Payment entry needs a saved document; it receives the amount due, the document id, the
    /// supplier and totalttc.
    /// </summary>
    private void linkreglement_Click(object sender, RoutedEventArgs e)
    {
        try
        {
            if (!MyDataContext.Isedit)
            {
                return;
            }

            freglementfact fc = new freglementfact(2, MyDataContext.Entity.netapayer, MyDataContext.Entity.fbrid, MyDataContext.Entity.fournisseurid, MyDataContext.Entity.totalttc,0);
            fc.Closed += Cmpp_Closed;
            fc.ShowDialog();
        }
        catch (Exception)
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
    /// Opens the purchase history of one product, filtered by document, type and supplier; the
    /// clientid argument is sent under the key "fournisseurid". A null product or an id of 0 or
    /// below opens nothing.
    /// </summary>
    public void ShowMyJournal(produitsview prod, System.Int64 docid, System.Int64 clientid, System.Int32 typeid)
    {
        try
        {
            if (prod == null || prod.produitid <= 0)
            {
                return;
            }

            historiqueproduitView wg = new historiqueproduitView(null);
            Dictionary<System.String, System.Object> dc = new Dictionary<System.String, System.Object>();
            dc.Add("documentid", docid);
            dc.Add("typeid", typeid);
            dc.Add("Mytitle", "Historique Achat : " + prod.produitlibelle);
            dc.Add("prodid", prod.produitid);
            dc.Add("fournisseurid", clientid);
            wg.getparams(dc);
            wg.ShowDialog();
        }
        catch (Exception)
        {
        }
    }

    /// <summary>
    /// Context-menu dispatcher keyed by the item's Tag: 0 description, 1 new product, 2 edit
    /// product, 3 history, 4 delete, 5 discount, 6 colour edit. The current line's product is
    /// looked up in LookUpproduits first; items 2 and 3 do nothing without it.
    /// </summary>
    private void BarButtonItem_ItemClick(object sender, ItemClickEventArgs e)
    {
        try
        {
            var tag = e.Item.Tag;
            if (tag == null)
            {
                return;
            }

            Int64 prodid = 0;
            produitsview prod = null;
            try
            {
                // The lookup has its own try block, so a failure just leaves prod null and the
                // menu item still runs.
                Detailvente rr = griddet.CurrentItem as Detailvente;
                if (rr != null)
                {
                    if (rr.produitid.HasValue)
                    {
                        prodid = rr.produitid.Value;
                        prod = MyDataContext.LookUpproduits.Where(x => x.produitid == prodid).FirstOrDefault();
                    }
                }
            }
            catch (Exception)
            {
            }
            switch (tag.ToString())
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
                    if (prod == null)
                    {
                        return;
                    }

                    ShowMyJournal(prod, MyDataContext.Entity.fbrid, MyDataContext.Entity.fournisseurid, 17);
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
        catch (Exception)
        {
        }
    }

    /// <summary>
    /// Size/colour mode only, on a saved line: gathers every line with the same product and colour
    /// label and opens editmultiple in colour-edit mode with those lines; Me_Closed reloads
    /// everything afterwards.
    /// </summary>
    private void editdetcolor()
    {
        try
        {
            if (mydbinit.Istaillecouleur && !isnewrow())
            {
                if (griddet.CurrentItem != null)
                {
                    Detailvente rr = (Detailvente)griddet.CurrentItem;
                    List<Detailvente> lstcols = MyDataContext.Listedets.Where(x => x.produitid == rr.produitid && x.couleurlibelle == rr.couleurlibelle).ToList();
                    var prod = MyDataContext.LookUpproduits.Where(x => x.produitid == rr.produitid).FirstOrDefault();
                    editmultiple ed = new editmultiple(MyDataContext.Entity.fbrdate, 17, rr.produitid.Value, MyDataContext.Entity.fbrid, true, true, MyDataContext.Entity.siteid, null, 0, prod, true, new ObservableCollection<object>(lstcols));
                    ed.Closed += Me_Closed;
                    ed.iseditcolor = true;
                    mydbinit.Showwindow(ed);
                }
            }
        }
        catch (Exception)
        {
        }
    }
    /// <summary>
    /// Date of the latest purchase found by showjournal, as dd/MM/yyyy, or empty.
    /// </summary>
    private System.String Mylastdate { get; set; }

    /// <summary>
    /// Unit net HT price of that latest purchase, or 0.
    /// </summary>
    private System.Decimal Mylastventeht { get; set; }

    /// <summary>
    /// Finds the last purchase price of a product from one supplier. It reads the newest
    /// non-transferred BL line and the newest invoice line, keeps the more recent one by day and
    /// then by detail id, and stores its date and totalhtnet / qte. Example: totalhtnet 150 for qte
    /// 3 gives 50. A prodid of 0 only clears the two outputs.
    /// </summary>
    private void showjournal(System.Int64 prodid, System.Int64 Myclientid)
    {
        try
        {
            Mylastdate = "";
            Mylastventeht = 0;
            if (prodid == 0)
            {
                return;
            }
            // Ordering by date.Date ignores the time, so among BL lines on the same day the
            // highest detail id wins.
            var bll = (from l1 in mydbinit.mycontext.detfbls.AsNoTracking()
                       join l3 in mydbinit.mycontext.fbls.AsNoTracking()
                           on l1.fblid equals l3.fblid
                       where l1.produitid == prodid && l3.fournisseurid == Myclientid && l3.transfere == false
                       select new journalproduit
                       {
                           docid = l1.detfblid,
                           qte = l1.qte,
                           qtetrans = l1.qtetrans,
                           transfere = l1.qte == l1.qtetrans,
                           totalht = l1.totalht,
                           ht = l1.ht,
                           ttc = l1.ttc,
                           remise = l1.remise,
                           totalhtnet = l1.totalhtnet,
                           totalttc = l1.totalttcnet,
                           tva = l1.vtva,
                           date = l3.fbldate,
                           totalttcnet = l1.totalttcnet,
                           typeid = 15,
                           doclibelle = "BL",
                           doctype = "Achat"
                       }).OrderByDescending(x => x.date.Date).ThenByDescending(x => x.docid).FirstOrDefault();

            // Invoice lines are not filtered on transfere and are ordered by day only.
            var cc = ((from l1 in mydbinit.mycontext.detffactures.AsNoTracking()
                       join l3 in mydbinit.mycontext.ffactures.AsNoTracking()
                           on l1.ffactureid equals l3.ffactureid
                       where l1.produitid == prodid && l3.fournisseurid == Myclientid
                       select new journalproduit
                       {
                           docid = l1.detffactureid,
                           qte = l1.qte,
                           qtetrans = l1.qtetrans,
                           transfere = l1.qte == l1.qtetrans,
                           totalht = l1.totalht,
                           ht = l1.ht,
                           ttc = l1.ttc,
                           remise = l1.remise,
                           totalhtnet = l1.totalhtnet,
                           totalttc = l1.totalttcnet,
                           tva = l1.vtva,
                           date = l3.ffacturedate,
                           totalttcnet = l1.totalttcnet,
                           typeid = 16,
                           doclibelle = "FACTURE",
                           doctype = "Achat"
                       }).OrderByDescending(x => x.date.Date)).FirstOrDefault();

            List<journalproduit> lstcols = new List<journalproduit>();

            if (bll != null)
            {
                lstcols.Add(bll);
            }

            if (cc != null)
            {
                lstcols.Add(cc);
            }

            var dd = lstcols.OrderByDescending(x => x.date.Date).ThenByDescending(x => x.docid).FirstOrDefault();
            if (dd != null)
            {
                Mylastdate = dd.date.ToString("dd/MM/yyyy");
                Mylastventeht = dd.totalhtnet / dd.qte;
            }
        }
        catch (Exception)
        {
        }
    }
    private void settxtjournal(System.Boolean isadd)
    {
        try
        {
        }
        catch (Exception)
        {
        }
    }

    private void griddet_CurrentItemChanged(object sender, CurrentItemChangedEventArgs e)
    {
        try
        {
            settxtjournal(false);
        }
        catch (Exception)
        {
        }
    }

    /// <summary>
    /// Rows added in the grid start with qte 1, so they pass the qte &gt; 0 row check unless the
    /// user changes it.
    /// </summary>
    private void gridview_AddingNewRow(object sender, System.ComponentModel.AddingNewEventArgs e)
    {
        try
        {
            e.NewObject = new Detailvente() { qte = 1 };
        }
        catch (Exception)
        {
        }
    }

    private void btaddrowClick(object sender, RoutedEventArgs e)
    {
        try
        {
            focucednewrow();
        }
        catch (Exception)
        {
        }
    }

    /// <summary>
    /// Enter on the add button does the same as clicking it.
    /// </summary>
    private void btaddrow_KeyDown(object sender, KeyEventArgs e)
    {
        try
        {
            if (e.Key == Key.Enter)
            {
                btaddrowClick(sender, e);
            }
        }
        catch (Exception)
        {
        }
    }

    /// <summary>
    /// Cancels the grid edit. For an existing line the lines are reloaded from the view model,
    /// because gridview_ValidateCell has already written the new values into the row object. The
    /// strip is reset either way.
    /// </summary>
    private void btcancelClick(object sender, RoutedEventArgs e)
    {
        try
        {
            System.Int32 cr = gridview.FocusedRowHandle;
            gridview.CancelRowEdit();
            gridview.CancelRowChanges();
            if (cr != -2147483647)
            {
                MyDataContext.remplirgriddet();
            }

            focucednewrow();
        }
        catch (Exception)
        {
        }
    }

    private void btprint3_Click(object sender, RoutedEventArgs e)
    {
        try
        {
            String mytitle = "";
            // Only the lines currently visible in the grid are sent to the barcode print, in their
            // displayed order.
            List<Detailvente> lst = griddet.VisibleItems.OfType<Detailvente>().ToList();
            mytitle = "Impression Code à Barre Retour Achat N° " + MyDataContext.Entity.fbrnumero.ToString();

            if (mydbinit.Istaillecouleur)
            {
                barcodeprintctView bprt = new barcodeprintctView(lst, mytitle, 17);
                bprt.ShowDialog();
            }
            else
            {
                barcodeprintctView bprt = new barcodeprintctView(lst, mytitle, 17);
                bprt.ShowDialog();
            }
        }
        catch (Exception ex)
        {
            System.Windows.MessageBox.Show(ex.Message);
        }
    }

    private void btfonction3_Click(object sender, RoutedEventArgs e)
    {
        try
        {
            // Creates a "bontransfert" document through the view model.
            MyDataContext.CreateDocument("bontransfert");
        }
        catch (Exception)
        {
        }
    }

    /// <summary>
    /// Double-clicking a saved line in size/colour mode opens editmultiple for its product in the
    /// normal, non-colour mode without a line list; Me_Closed reloads afterwards.
    /// </summary>
    private void griddet_MouseDoubleClick(object sender, MouseButtonEventArgs e)
    {
        try
        {
            if (gridview.FocusedRowHandle == -2147483647)
            {
                return;
            }

            if (mydbinit.Istaillecouleur && !isnewrow())
            {
                if (griddet.CurrentItem != null)
                {
                    Detailvente rr = (Detailvente)griddet.CurrentItem;
                    var prod = MyDataContext.LookUpproduits.Where(x => x.produitid == rr.produitid).FirstOrDefault();
                    editmultiple ed = new editmultiple(MyDataContext.Entity.fbrdate, 17, rr.produitid.Value, MyDataContext.Entity.fbrid, true, true, MyDataContext.Entity.siteid, null, 0, prod, false, null);
                    ed.Closed += Me_Closed;
                    mydbinit.Showwindow(ed);
                }
            }
        }
        catch (Exception)
        {
        }
    }

    /// <summary>
    /// Reloads the header and the lines after a multi-edit window closes.
    /// </summary>
    private void Me_Closed(object sender, EventArgs e)
    {
        try
        {
            MyDataContext.myrefresh();
            MyDataContext.remplirgriddet();
        }
        catch (Exception)
        {
        }
    }

    /// <summary>
    /// Imports lines into a saved document. After the import dialog returns OK, each imported entry
    /// becomes a detfbr written through its own departmentContext in a single transaction, numbered
    /// after the last existing line's ordre. Example with ht 10, qte 5, remise 10, taxe1 1, taxe2
    /// 0, tva 19: totalht 50, totalhtnet 45, vtaxe1 0.45, vtva 45 × 1.01 × 0.19 = 8.6355,
    /// totalttcnet 45 × 1.01 × 1.19 = 54.0855. On failure the transaction is rolled back; the grid
    /// is reloaded in both cases.
    /// </summary>
    private void btfonction4_Click(object sender, RoutedEventArgs e)
    {
        try
        {
            if (MyDataContext.IsNew())
            {
                return;
            }

            import im = new import(17);
            System.Boolean? myresult = im.ShowDialog();
            if (myresult.HasValue && myresult.Value)
            {
                // ordre continues from the last line in Listedets; an empty document starts
                // numbering at 1.
                var lastrow = MyDataContext.Listedets.LastOrDefault();
                System.Int32 colorder = 0;
                if (lastrow != null)
                {
                    colorder = lastrow.ordre;
                }

                using (departmentContext departmentContext = new departmentContext())
                {
                    try
                    {
                        pb = new ProgressDialog();
                        // Progress runs from 1 to count + 10: it jumps by 10 at the start and
                        // moves by 1 per imported entry.
                        pb.SetProgressProprity(1, im.Mydataimport.Count() + 10, false);
                        pb.Show();
                        pb.UpdateProgress(10);
                        // All inserts are stored by one SaveChanges inside an explicit
                        // transaction, so an error leaves none of them in the database.
                        departmentContext.Database.BeginTransaction();
                        foreach (journalproduit v in im.Mydataimport)
                        {
                            detfbr fs = new detfbr();
                            var cqte = v.qte;
                            colorder = colorder + 1;
                            System.Decimal vtaxe1 = ((v.ht * cqte) * (1 - (v.remise / 100)) * (v.taxe1 / 100));
                            System.Decimal vtaxe2 = ((v.ht * cqte) * (1 - (v.remise / 100)) * (v.taxe2 / 100));
                            System.Decimal vtva = (v.ht * cqte) * (1 - (v.remise / 100)) * (1 + (v.taxe1 + v.taxe2) / 100) * (v.tva / 100);
                            System.Decimal totalht = (v.ht * cqte);
                            System.Decimal totalhtnet = (v.ht * cqte) * (1 - (v.remise / 100));
                            System.Decimal totalttcnet = (v.ht * cqte) * (1 - (v.remise / 100)) * (1 + (v.taxe1 + v.taxe2) / 100) * ((1 + v.tva / 100));
                            fs = new detfbr()
                            {
                                fbrid = MyDataContext.Entity.fbrid,
                                produitid = v.produitid,
                                produit2id = v.produit2id,
                                date = System.DateTime.Now,
                                qte = cqte,
                                siteid = MyDataContext.Entity.siteid,
                                ordre = colorder,
                                taxefamilleid = v.taxefamilleid,
                                ht = v.ht,
                                ttc = v.ttc,
                                totalht = totalht,
                                totalhtnet = totalhtnet,
                                totalttc = v.ttc * cqte,
                                totalttcnet = totalttcnet,
                                remise = 0,
                                tva = v.tva,
                                vtva = vtva,
                                taxe1 = v.taxe1,
                                vtaxe1 = vtaxe1,
                                taxe2 = v.taxe2,
                                vtaxe2 = vtaxe2,
                                taxe3 = 0,
                                vtaxe3 = 0,
                                taxe4 = 0,
                                vtaxe4 = 0
                            };
                            departmentContext.detfbrs.Add(fs);
                            pb.UpdateProgress(1);
                        }
                        departmentContext.SaveChanges();
                        departmentContext.Database.CommitTransaction();
                    }
                    catch (Exception ex)
                    {
                        departmentContext.Database.RollbackTransaction();
                        PrettyMessageBox.Show("Problème d'import ", ex.Message, ex);
                    }
                }

                MyDataContext.remplirgriddet();
            }
        }
        catch (Exception io)
        {
            if (pb != null)
            {
                pb.Close();
            }
            PrettyMessageBox.Show("Problème d'import ", io.Message, io);
        }
        finally
        {
            // The progress dialog is closed here on every path, including after the catch block
            // above has already closed it.
            if (pb != null)
            {
                pb.Close();
            }
        }
    }

    private void linknote_Click(object sender, RoutedEventArgs e)
    {
        try
        {
            // The note window gets the view model, type 17 and the document id, and reloads the
            // header when it closes.
            notedocView fft = new notedocView(MyDataContext, 17, MyDataContext.Entity.fbrid);
            fft.Closed += Cmpp_Closed;
            try
            {
                MetroWindow Mainform = System.Windows.Application.Current.Windows.OfType<MetroWindow>().FirstOrDefault();
                if (Mainform != null)
                {
                    fft.Owner = Mainform;
                }
            }
            catch (Exception)
            {

            }
            fft.ShowDialog();
        }
        catch (Exception)
        {
        }
    }

    private void btaddrow0_KeyDown(object sender, KeyEventArgs e)
    {
    }

    private void btsearch_KeyDown(object sender, KeyEventArgs e)
    {

    }

    /// <summary>
    /// A typed reference selects a product through setproduitbycode; an empty or null reference
    /// clears Myproduitid, so addrow0 will refuse the line.
    /// </summary>
    private void txtreference_EditValueChanged(object sender, EditValueChangedEventArgs e)
    {
        try
        {
            if (e.NewValue != null)
            {
                var mynewvalue = e.NewValue.ToString();
                if (!string.IsNullOrEmpty(mynewvalue))
                {
                    MyDataContext.setproduitbycode(mynewvalue);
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
        catch (Exception)
        {
        }
    }

    /// <summary>
    /// Re-entry guard: set while changevaluerow0 or affectrow0tospinedit write values, so
    /// Spinedit_EditValueChanged ignores the events those writes raise.
    /// </summary>
    Boolean currentcalcrow0 = false;
    /// <summary>
    /// Applies one typed strip value to Row0 with the same formulas as gridview_ValidateCell, but
    /// with no validation, plus a prixttcnet case the grid does not have. It then copies every
    /// derived value back into the spin editors. The guard stays set the whole time, and finally
    /// clears it even after an exception, such as a division by qte 0.
    /// </summary>
    private void changevaluerow0(System.String FieldName, System.Decimal FieldValue)
    {
        try
        {
            if (Row0 == null)
            {
                return;
            }

            currentcalcrow0 = true;
            System.Decimal qte = FieldValue;
            switch (FieldName)
            {
                case "qte":
                    Row0.qte = qte;
                    Row0.totalht = Row0.qte * Row0.prixht;
                    calculprix(Row0, FieldName, qte);
                    break;
                case "prixht":
                    Row0.prixht = qte;
                    Row0.totalht = Row0.qte * Row0.prixht;
                    Row0.prixttc = Row0.prixht * (1 + (Row0.dc + Row0.fodec) / 100) * (1 + Row0.tva / 100);
                    calculprix(Row0, FieldName, qte);
                    break;
                case "remise":
                    Row0.remise = qte;
                    calculprix(Row0, FieldName, qte);
                    break;

                case "remise2":
                    Row0.remise2 = qte;
                    calculprix(Row0, FieldName, qte);
                    break;

                case "remise3":
                    Row0.remise3 = qte;
                    calculprix(Row0, FieldName, qte);
                    break;
                case "totalht":
                    Row0.totalht = qte;
                    Row0.prixht = Row0.totalht / Row0.qte;
                    Row0.prixttc = Row0.prixht * (1 + (Row0.dc + Row0.fodec) / 100) * (1 + Row0.tva / 100);
                    calculprix(Row0, FieldName, qte);
                    break;

                case "prixttc":
                    Row0.prixttc = qte;
                    Row0.totalttc = qte * Row0.qte;
                    Row0.prixttc = Row0.totalttc / Row0.qte;
                    Row0.totalht = Row0.totalttc / ((1 + (Row0.dc + Row0.fodec) / 100) * (1 + Row0.tva / 100));
                    Row0.prixht = Row0.totalht / Row0.qte;
                    calculprix(Row0, FieldName, qte);
                    break;
                case "totalttc":
                    Row0.totalttc = qte;
                    Row0.prixttc = Row0.totalttc / Row0.qte;
                    Row0.totalht = Row0.totalttc / ((1 + (Row0.dc + Row0.fodec) / 100) * (1 + Row0.tva / 100));
                    Row0.prixht = Row0.totalht / Row0.qte;
                    calculprix(Row0, FieldName, qte);
                    break;

                // The typed net unit price is turned into totals first. Example: qte 2 and
                // prixttcnet 51 give totalttcnet 102; with a gross totalttc of 120 the result is
                // remise (1 − 102/120) × 100 = 15.
                case "prixttcnet":
                    Row0.prixttcnet = qte;
                    Row0.totalttcnet = qte * Row0.qte;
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

                    break;

                case "totalttcnet":
                    Row0.totalttcnet = qte;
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
                    Row0.totalhtnet = qte;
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
                        Row0.remise = (1 - (Row0.totalhtnet / Row0.totalht)) * 100;
                        Row0.remise2 = 0;
                        Row0.remise3 = 0;
                    }

                    break;
            }

            // Pushes all the recalculated fields to the editors; the guard keeps those writes from
            // starting another recalculation.
            affectrow0tospinedit();
        }
        catch (Exception)
        {
        }
        finally
        {
           currentcalcrow0 = false;
        }

        this.currentcalcrow0 = false;
    }

    /// <summary>
    /// For each tracked item whose Tag is lb_&lt;field&gt; and whose content is a SpinEdit tagged
    /// with the same field, it loads Row0's value for that field. Text editors are skipped. The
    /// guard is cleared at the end, including after an exception.
    /// </summary>
    private void affectrow0tospinedit()
    {
        try
        {
            currentcalcrow0 = true;
            foreach (LayoutItem spind in layoutItems)
            {
                if (spind.Tag != null && spind.Tag.ToString().StartsWith("lb_"))
                {
                    var fr = spind.Tag.ToString().Replace("lb_", "");
                    SpinEdit t = spind.Content as SpinEdit;
                    if (t != null && t.Tag.ToString() == fr)
                    {
                        t.EditValue = Row0.GetValue(fr);
                    }
                }
            }
        }
        catch (Exception)
        {
            // ignored
        }
        this.currentcalcrow0 = false;
    }

    /// <summary>
    /// In a strip spin editor, the Down arrow commits Row0 as a new line and F2 opens the product
    /// search; both are marked handled.
    /// </summary>
    private void Spinedit_KeyDown(object sender, KeyEventArgs e)
    {
        try
        {
            if (e.Key == Key.Down)
            {
                e.Handled = true;
                this.addrow0();
                return;
            }

            if (e.Key == Key.F2)
            {
                e.Handled = true;
                Search();
                return;
            }
        }
        catch (Exception)
        {
        }
    }

    /// <summary>
    /// Commits the entry strip as a new line. The product is taken from MyDataContext.Myproduitid,
    /// and the line is refused when there is no product, when qte is 0 or below, or when prixht is
    /// 0 or below and notacceptprixachat0 is set. After addrowdet the product is remembered in
    /// Ancienprodid. Every return, including the refusals, passes through finally, so the strip is
    /// cleared even when the line is refused.
    /// </summary>
    private void addrow0()
    {
        try
        {
            if (Row0 != null)
            {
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

            return;
        }
        catch (Exception)
        {
            return;
        }
        finally
        {
            focucednewrow();
        }
    }

    /// <summary>
    /// The strip's add button commits Row0 through addrow0.
    /// </summary>
    private void btaddrow0Click(object sender, RoutedEventArgs e)
    {
        try
        {
            addrow0();
        }
        catch (Exception)
        {
        }
    }
}
