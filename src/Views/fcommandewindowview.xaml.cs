/*
 * Drives the detail-line editor of a document held by fcommandeViewModel: a DevExpress grid of
 * Detailvente rows, plus an entry strip above it whose editors are generated from the grid's
 * visible columns. A product chosen through the lookup, the reference box or the search window
 * sets the view model's Myproduitid. The strip's SpinEdits write into the pending Row0 through
 * changevaluerow0, and addrow0 hands Row0 to addrowdet before focucednewrow resets the strip for
 * the next line. Cell edits in the grid itself are recomputed by gridview_ValidateCell and
 * committed row by row through editrowdet in TableView_ValidateRow. UserControl_Loaded applies the
 * saved column layout, griddet_Loaded builds the strip, and the first LayoutUpdated after the grid
 * view loads lines it up with the columns. Row0, the currentcalcrow0 re-entrancy flag and the
 * layoutItems list are the state these steps share.
 */
using DevExpress.Mvvm;
using DevExpress.Mvvm.ViewModel;
using DevExpress.Xpf.Bars;
using DevExpress.Xpf.Grid.LookUp;
using DevExpress.Xpf.LayoutControl;
using DevExpress.Utils;
using MahApps.Metro.Controls;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Documents;
using System.Windows.Input;
using Microsoft.EntityFrameworkCore;
using Galvalia.Model;
using System.Net.Mail;
using DevExpress.Xpf.Editors;
using DevExpress.Xpf.Editors.Settings;
using DevExpress.Xpf.Grid;
using Galvalia.Common;
using Galvalia.ViewModels;
using System.Windows.Media;
using Pretty;
using DevExpress.Xpf.Core;
using MailKit;
using MailKit.Net.Smtp;
using File = System.IO.File;

namespace Galvalia.Views
{
    /// <summary>
    /// Logique d'interaction pour fcommandewindowView.xaml
    /// </summary>
    public partial class fcommandewindowView : UserControl
    {

        /// <summary>
        /// View model received in the constructor and never reassigned afterwards; nearly every
        /// handler reads and writes the document through it. The F5 and F1 keys go through the
        /// control's DataContext property instead of this field.
        /// </summary>
        fcommandeViewModel MyDataContext;

        /// <summary>
        /// Window opened by the most recent AddProduit or EditProduit call; each call replaces it,
        /// and every such window reloads the product list through Wdd_Closed when it closes.
        /// </summary>
        Window wdd;

        /// <summary>
        /// Together with istextboxcreate, forms a one-shot latch in Griddet_LayoutUpdated so the
        /// entry strip is positioned once, on the first layout pass after the grid view has loaded,
        /// not on every pass.
        /// </summary>
        bool isgridloaded = false;
        bool istextboxcreate = false;

        private DevExpress.Xpf.Grid.LookUp.LookUpEdit lookUpEdit;

        private DevExpress.Xpf.Grid.GridControl gridlook;

        /// <summary>
        /// Progress dialog for the import in btfonction4_Click, held in a field so that the outer
        /// catch and the finally block can both close it.
        /// </summary>
        private ProgressDialog pb;

        /// <summary>
        /// LayoutItems of the entry strip gathered by initrow0, both those reused from the markup
        /// and those created in code; affectrow0tospinedit walks this list to push Row0 values back
        /// into the SpinEdits.
        /// </summary>
        private List<LayoutItem> layoutItems = new List<LayoutItem>();

        /// <summary>
        /// InitializeComponent runs before the view model is stored; if it throws, the exception is
        /// swallowed, the assignment is skipped and MyDataContext stays null.
        /// </summary>
        public fcommandewindowView(fcommandeViewModel MyDataContext)
        {
            try
            {
                InitializeComponent();

                this.MyDataContext = MyDataContext;
            }

            catch (Exception ex)
            {
            }

        }



        /// <summary>
        /// Commits a grid row only when focus sits in the "action" column or inside an in-place
        /// cell editor; any other row validation reverts the row and sends input back to the entry
        /// strip. A row that passes needs a positive qte and is then saved through editrowdet.
        /// </summary>
        private void TableView_ValidateRow(object sender, DevExpress.Xpf.Grid.GridRowValidationEventArgs e)
        {

            int Isnew = 0;
            Detailvente rr = null;

            try
            {
                // Keyboard.FocusedElement is read before any row state changes, so it still
                // reflects where the user was when validation started.
                var elementinfocued = Keyboard.FocusedElement;

                bool confocused = false;

                if (gridview.FocusedColumn != null && gridview.FocusedColumn.FieldName == "action")
                {
                    confocused = true;
                }

                // The focused element is recognised by comparing its ToString text with the
                // in-place editor's full type name.
                if (elementinfocued != null && elementinfocued.ToString() == "DevExpress.Xpf.Editors.InplaceBaseEdit")
                {
                    confocused = true;
                }

                // Neither condition held: CancelRowEdit and CancelRowChanges restore the row's
                // previous values, and the early return skips the qte check, so e.IsValid keeps
                // its default.
                if (!confocused)
                {
                    gridview.CancelRowEdit();
                    gridview.CancelRowChanges();
                    focucednewrow();
                    return;
                }
            }
            catch (Exception ex) { }

            try
            {
                // Isnew is either 0 or 2; it becomes 2 before editrowdet is called, so the finally
                // block still resets the entry strip if editrowdet throws.
                if (e.Row == null) return;

                rr = (Detailvente)e.Row;

                // Example: a row with qte 0 gets IsValid false and is not saved;
                // gridview_InvalidRowException then suppresses the grid's own error handling for
                // it.
                e.IsValid = rr.qte > 0;



                if (e.IsValid) Isnew = 2;

                if (Isnew == 2)
                    MyDataContext.editrowdet(rr);

            }
            catch (Exception ex) { }
            finally
            {
                if (Isnew == 2)
                {
                    focucednewrow();
                }
            }
        }



        /// <summary>
        /// Loads a product chosen outside the strip, for example from the search window. The strip
        /// is reset first. A long value's text is passed straight to setproduitbycode. Any other
        /// object must expose a produitid member, read through dynamic binding; a missing member
        /// throws a binder exception, which is swallowed. When the view model ends up with a
        /// product, focus moves to the first SpinEdit found in the entry panel so the user can type
        /// the quantity at once.
        /// </summary>
        public void setproduct(object prodselected)
        {
            try
            {
                focucednewrow();

                if (prodselected is long)
                    MyDataContext.setproduitbycode(prodselected.ToString());
                else
                    MyDataContext.setproduitbycode(((dynamic)prodselected).produitid.ToString());


                if (MyDataContext.Myproduitid.HasValue)
                {
                    SpinEdit spin;
                    // FindChild is called with a null name, so it matches on type alone and
                    // returns the first SpinEdit it reaches.
                    spin = MahApps.Metro.Controls.TreeHelper.FindChild<SpinEdit>(dynamicInputPanel, null);

                    if (spin != null)
                    {

                        spin.Focus();
                    }



                }


            }
            catch (Exception ex)
            {



            }
        }

        /// <summary>
        /// Opens the discount editor for the grid's current line after three guards. A transferred
        /// document returns silently. A user without the "updatedocachat" right gets a message. A
        /// document with both acompte and totalqte above zero is refused. Editremise_Closed reloads
        /// the document when the dialog returns true.
        /// </summary>
        private void EditRemise()
        {
            try
            {
                if (MyDataContext.Entity.transfere)
                {
                    return;
                }

                if (!mydbinit.verifdroitbyname("updatedocachat"))
                {
                    DXMessageBox.Show("Modification non autorisé");
                    return;
                }

                if (MyDataContext.Entity.acompte > 0 && MyDataContext.Entity.totalqte > 0)
                {
                    DXMessageBox.Show("Operation Réfusé,Reglement affecté ! ");

                    return;
                }

                var qq = griddet.CurrentItem;

                if (qq != null)
                {
                    Detailvente dd = (Detailvente)qq;


                    // The cast from CurrentItem cannot yield null here, but a line with no
                    // produitid does end the method, because the discount editor needs a product.
                    if (dd == null || dd.produitid == null) return;

                    // Tells the discount editor whether the focused line is the grid's new-item
                    // row rather than a saved line.
                    bool IsNewrow = gridview.FocusedRowHandle == DevExpress.Xpf.Grid.GridControl.NewItemRowHandle ? true : false;

                    editremiseView editremise = new editremiseView(MyDataContext.Entity, dd, MyDataContext, 13, IsNewrow, 0);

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
        /// Reloads the header through myrefresh, then the lines through remplirgriddet, then resets
        /// the strip. DialogResult.Value throws when the window closed without a result; that
        /// exception is swallowed and nothing is reloaded.
        /// </summary>
        private void Editremise_Closed(object sender, EventArgs e)
        {
            try
            {



                if ((sender as editremiseView).DialogResult.Value)
                {
                    MyDataContext.myrefresh();
                    MyDataContext.remplirgriddet();

                    focucednewrow();
                }

            }
            catch (Exception ex) { }
        }

        /// <summary>
        /// Opens a maximized window with an empty product form. The view itself is set as the
        /// form's parent view model, and Wdd_Closed reloads the product list so a newly created
        /// product can be picked straight away.
        /// </summary>
        private void AddProduit()
        {
            try
            {

                ViewModelInitInfo initInfo = new ViewModelInitInfo();
                initInfo.UnitOfWorkFactory = null;
                initInfo.IsSharedTreeRoot = false;

                // The document key is a fixed prefix followed by the current date in long date
                // format.
                string documentType = "produitViewNew" + DateTime.Now.ToLongDateString();

                ProduitViewModel produitviewmodel = Galvalia.ViewModels.ProduitViewModel.Create(null, initInfo, documentType, null,1, false);

                produitviewmodel.ParentViewModel = this;

                wdd = new Window();

                wdd.DataContext = produitviewmodel;
                wdd.Content = new produitView(1) { DataContext = produitviewmodel };
                wdd.WindowState = WindowState.Maximized;
                wdd.Title = string.Format($"Nouveau Produit");
                wdd.Closed += Wdd_Closed;

                mydbinit.Showwindow(wdd);


            }
            catch (Exception ex) { }
        }

        /// <summary>
        /// Runs for both the new-product and edit-product windows; remplirproduit refreshes the
        /// products the lookup offers.
        /// </summary>
        private void Wdd_Closed(object sender, EventArgs e)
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
        /// Opens a maximized product form for an existing product. PrimaryKey carries produitid
        /// into the view model, and the title shows the product label.
        /// </summary>
        private void EditProduit(long produitid, string libelle)
        {

            try
            {

                ViewModelInitInfo initInfo = new ViewModelInitInfo();
                initInfo.PrimaryKey = produitid;
                initInfo.UnitOfWorkFactory = null;
                initInfo.IsSharedTreeRoot = false;

                string documentType = $"Produit {produitid}";

                Galvalia.ViewModels.ProduitViewModel.Create(null, initInfo, documentType, null, 1, false).ParentViewModel = this;

                // This instance is the one bound to the window; its ParentViewModel is this view,
                // and Wdd_Closed reloads the product list once the window closes.
                ProduitViewModel produitviewmodel = Galvalia.ViewModels.ProduitViewModel.Create(null, initInfo, documentType, null,1, false);
                produitviewmodel.ParentViewModel = this;

                wdd = new Window();

                wdd.DataContext = produitviewmodel;
                wdd.Content = new produitView(2) { DataContext = produitviewmodel };
                wdd.WindowState = WindowState.Maximized;
                wdd.Title = string.Format($"Produit {libelle}");
                wdd.Closed += Wdd_Closed;


                mydbinit.Showwindow(wdd);

            }
            catch (Exception ex)
            {


            }
        }


        /// <summary>
        /// Resets the strip, then opens the product search window filtered on the view model's site
        /// id and passes this view along with it; Produitshow_Closed feeds the chosen product into
        /// setproduct.
        /// </summary>
        private void Search()
        {
            try
            {

                focucednewrow();

                produitshowView produitshow = new produitshowView(this,1, MyDataContext.Mysiteid);
                    produitshow.Closed += Produitshow_Closed;
                    mydbinit.Showwindow(produitshow);


            }
            catch (Exception ex)
            {
                DXMessageBox.Show(ex.Message);
            }
        }
        private void Produitshow_Closed(object sender, EventArgs e)
        {
            try
            {

                produitshowView dd = sender as produitshowView;

                // GetValueOrDefault counts a window closed without a result as a cancel, so only a
                // confirmed choice loads a product.
                if (dd.DialogResult.GetValueOrDefault())
                {
                    setproduct(dd.SelectedProduct);
                }
            }
            catch (Exception ex) { }
        }

        /// <summary>
        /// Keyboard shortcuts for the whole control. Enter always moves focus to the next element,
        /// as Tab would, and is always marked handled. Ctrl combinations are tested before the
        /// function keys, so Ctrl+F2 or Ctrl+F8 go to the Ctrl branch and do nothing there. Print,
        /// search and discount shortcuts act only in edit mode. F5 saves, F1 creates a document and
        /// Escape resets the strip.
        /// </summary>
        private void view_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            try
            {
                if (e.Key == Key.Enter)
                {
                    // A Next traversal request moves focus the same way the Tab key would.
                    TraversalRequest tRequest = new TraversalRequest(FocusNavigationDirection.Next);

                    UIElement keyboardFocus = Keyboard.FocusedElement as UIElement;




                    if (keyboardFocus != null)
                    {
                        keyboardFocus.MoveFocus(tRequest);

                    }


                    e.Handled = true;
                }
                else if ((Keyboard.Modifiers & ModifierKeys.Control) == ModifierKeys.Control)
                {
                    // Only a Ctrl combination that matches a shortcut here is marked handled;
                    // other Ctrl shortcuts reach child controls.

                    if (MyDataContext.Isedit)
                    
                    {
                        // Keyboard.IsKeyDown reads the live key state rather than e.Key, so the
                        // letter held together with Ctrl picks the action: P prints with the
                        // "etat_bl" report, F opens search, R opens the discount editor.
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
                    // F2 is marked handled only in edit mode; outside edit mode it passes on to
                    // the focused control.
                    if (MyDataContext.Isedit)
                    {
                        e.Handled = true;

                        if (Keyboard.IsKeyDown(Key.F2))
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

                        if (Keyboard.IsKeyDown(Key.F8))
                        {
                            EditRemise();
                        }
                    }
                }
                else if (e.Key == Key.F5)
                {
                    // Unlike most handlers here, a Save failure is not swallowed; its message is
                    // shown with the caption "Erreur".
                    if (base.DataContext == null) return;

                    try
                    {
                        (base.DataContext as fcommandeViewModel).Save();
                    }
                    catch (Exception ex)
                    {
                        DXMessageBox.Show(ex.Message, "Erreur");
                    }

                }
                else if (e.Key == Key.F1)
                {
                    // F1 asks the view model to create a document of kind "fcommande".
                    if (base.DataContext == null) return;

                    (base.DataContext as fcommandeViewModel).CreateDocument("fcommande");

                }
                else if (e.Key == Key.Escape)
                {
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
        /// The saved column layout is applied first, so column visibility and order are settled
        /// before the grid's first layout pass builds and positions the entry strip. A new document
        /// puts focus on the supplier lookup; an existing one goes straight to the strip.
        /// </summary>
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            try {

                loadcolumns();

                if (!MyDataContext.Isedit)
                {
                    lookfournisseur.Focus();
                }
                else
                {
                    focucednewrow();
                }

                if (mydbinit.modestock > 0)
                {

                    // AsNoTracking keeps these reads out of the change tracker. With stock types
                    // ordered by typestockid, stkd shows the first label and stkn the last.
                    // Example: ids 1 and 2 give labels for 1 and 2; with a single type both labels
                    // show the same text.
                    var typestockq = MyDataContext.mycontext.typestocks.AsNoTracking().OrderBy(x => x.typestockid);

                    if (typestockq.Any())
                    {
                        stkd.Content = typestockq.FirstOrDefault().libelle;
                        stkn.Content = typestockq.LastOrDefault().libelle;
                    }
                }

                // Subscribed here in code rather than in markup; Griddet_LayoutUpdated does its
                // positioning work only once, after the grid view reports IsLoaded.
                griddet.LayoutUpdated += Griddet_LayoutUpdated;


                txtdescription.EditValueChanged += txtdescription_EditValueChanged;


                // The color button is shown only when the size/color mode flag Istaillecouleur is
                // on.
                brupcolor.IsVisible = mydbinit.Istaillecouleur ? true : false;

            }   catch (Exception ex) { }

        }

        /// <summary>
        /// F3 in the strip's description box opens the description dialog for the pending Row0, not
        /// for the grid line.
        /// </summary>
        private void txtdescription_KeyDown(object sender, KeyEventArgs e)
        {
            try {

                if (Keyboard.IsKeyDown(Key.F3))
                {
                    
                    e.Handled = true;
                    editdescription(true);

                }
            }
            catch (Exception ex) { }
        }

        /// <summary>
        /// Opens the two-field description dialog in one of two modes. With isrow0 false and a
        /// current grid line, the dialog edits that line using its id. With isrow0 true, it edits
        /// the pending Row0 using id 0. The dialog is owned by the first MetroWindow found and kept
        /// topmost, so it stays above the main window. Only a true dialog result writes anything
        /// back.
        /// </summary>
        private void editdescription(bool isrow0=false)
        {
            try {

                if (!isrow0 && griddet.CurrentItem != null)
                {

                    Detailvente detvente = (Detailvente)griddet.CurrentItem;


                    EditdescriptionView viewsedit = new EditdescriptionView(detvente, 13, MyDataContext.Entity.fcommandeid, (long)detvente.id);

                    var window = System.Windows.Application.Current.Windows.OfType<MetroWindow>().FirstOrDefault();

                    if (window != null)
                    {
                        viewsedit.Owner = window;
                        viewsedit.Topmost = true;
                    }

                    bool? ss = viewsedit.ShowDialog();

                    if (ss is true)
                    {

                        // Both cells are written through SetCellValue only when the column exists
                        // in the grid, while the Detailvente object receives both texts whatever
                        // columns are present.
                        GridColumn mycol = griddet.Columns.Where(x => x.FieldName == "description").FirstOrDefault();

                        GridColumn mycol1 = griddet.Columns.Where(x => x.FieldName == "descriptiontechnique").FirstOrDefault();


                        if (mycol != null)
                        {
                            griddet.SetCellValue(gridview.FocusedRowHandle, mycol, viewsedit.txtdescription.Text);
                        }

                        if (mycol1 != null)
                        {
                            griddet.SetCellValue(gridview.FocusedRowHandle, mycol1, viewsedit.txtdescriptiontechnique.Text);
                        }




                        detvente.description = viewsedit.txtdescription.Text;
                        detvente.descriptiontechnique = viewsedit.txtdescriptiontechnique.Text;

                        // focucednewrow moves focus to the strip, so the focused handle and
                        // current item are saved first and restored afterwards; this leaves the
                        // edited line selected.
                        var gridCurrentItem = griddet.CurrentItem;
                        int Ancienrow = gridview.FocusedRowHandle;
                        griddet.RefreshRow(Ancienrow);
                        focucednewrow();
                        gridview.FocusedRowHandle = Ancienrow;
                        griddet.CurrentItem = gridCurrentItem;



                    }
                }
                else if (isrow0)
                {
                    EditdescriptionView viewsedit = new EditdescriptionView(Row0, 13, MyDataContext.Entity.fcommandeid, 0);

                    var window = System.Windows.Application.Current.Windows.OfType<MetroWindow>().FirstOrDefault();

                    if (window != null)
                    {
                        viewsedit.Owner = window;
                        viewsedit.Topmost = true;
                    }

                    bool? ss = viewsedit.ShowDialog();

                    if (ss is true)
                    {

                        Row0.description = viewsedit.txtdescription.Text;
                        Row0.descriptiontechnique = viewsedit.txtdescriptiontechnique.Text;

                        // Writing the strip's text box can raise txtdescription_EditValueChanged,
                        // which sets Row0.description to the same text.
                        txtdescription.Text = viewsedit.txtdescription.Text;

                    }
                }

            }
            catch (Exception ex) { }

        }

        private void txtdescription_Button_Click(object sender, RoutedEventArgs e)
        {
            try {

                editdescription(true);

            }
            catch (Exception ex) { }
        }

        /// <summary>
        /// Keeps Row0.description in step with the strip's description box; a null value becomes an
        /// empty string. If Row0 is null, the exception is swallowed.
        /// </summary>
        private void txtdescription_EditValueChanged(object sender, EditValueChangedEventArgs e)
        {
            try {

                if (e.NewValue != null)
                {
                    Row0.description = e.NewValue.ToString();


                }
                else
                {
                    Row0.description = "";
                }

            }
            catch (Exception ex) { }
        }




        private void Button_Click(object sender, RoutedEventArgs e)
        {
           
        }

   




        /// <summary>
        /// Derives the net fields of a line from its gross fields by applying the three discount
        /// percentages one after the other. Example: totalht 100 with remise 10, remise2 5 and
        /// remise3 0 gives 100 × 0.90 × 0.95 = 85.5, not 85. The in modifier only stops the
        /// parameter from being reassigned; the Detailvente object itself is still changed.
        /// </summary>
        private void calculprix(in Detailvente rr,string colname, decimal colvalue )
        {
            try {

                rr.totalhtnet = rr.totalht * (1 - rr.remise / 100) * (1 - rr.remise2 / 100) * (1 - rr.remise3 / 100);

                // totalttc is rebuilt from prixttc × qte except when totalttc itself is the field
                // being edited; in that case the value the user typed is kept.
                rr.totalttc = colname != "totalttc" ? rr.prixttc * rr.qte : rr.totalttc;

                rr.totalttcnet = rr.totalttc * (1 - rr.remise / 100) * (1 - rr.remise2 / 100) * (1 - rr.remise3 / 100);
                rr.prixttcnet = rr.prixttc * (1 - rr.remise / 100) * (1 - rr.remise2 / 100) * (1 - rr.remise3 / 100);
            }
            catch (Exception ex) { }

        }

        /// <summary>
        /// Recomputes a line's dependent prices whenever one price cell is validated. Each case
        /// parses the value, sets e.IsValid, writes the value into the row and derives the linked
        /// fields. Text that fails to parse sets IsValid false, then makes Convert.ToDecimal throw
        /// into the catch, so the row keeps its old values. The tax factor used throughout is (1 +
        /// (dc + fodec)/100) × (1 + tva/100); for example, dc 0, fodec 1 and tva 19 give 1.01 ×
        /// 1.19 = 1.2019.
        /// </summary>
        private void gridview_ValidateCell(object sender, GridCellValidationEventArgs e)
        {
            try {



                bool valid = false;
                Detailvente rr = (Detailvente)e.Row;
                decimal colvalue = 0;
                decimal valuedec;

                switch (e.Column.FieldName)
                {



                    // Quantity must be above zero. totalht becomes qte × prixht before calculprix
                    // spreads the change to the net and TTC fields.
                    case "qte":

                        valid = decimal.TryParse(e.Value.ToString(), out valuedec);
                        e.IsValid = valid && valuedec > 0;
                        colvalue = Convert.ToDecimal(e.Value);
                        rr.qte = colvalue;
                        rr.totalht = rr.qte * rr.prixht;
                        calculprix(in rr, e.Column.FieldName, colvalue);
                        break;

                    // Example: prixht 100 with a factor of 1.2019 gives prixttc 120.19; calculprix
                    // then sets totalttc to 120.19 × qte.
                    case "prixht":
                        valid = decimal.TryParse(e.Value.ToString(), out valuedec);
                        e.IsValid = valid;
                        colvalue = Convert.ToDecimal(e.Value);
                        rr.prixht = colvalue;
                        rr.totalht = rr.qte * rr.prixht;
                        rr.prixttc = rr.prixht * (1 + (rr.dc + rr.fodec) / 100) * (1 + rr.tva / 100);
                        calculprix(in rr, e.Column.FieldName, colvalue);
                        break;

                    case "remise":

                        valid = decimal.TryParse(e.Value.ToString(), out valuedec);
                        e.IsValid = valid && valuedec >= 0 && valuedec <= 100;
                        colvalue = Convert.ToDecimal(e.Value);
                        rr.remise = colvalue;
                        calculprix(in rr, e.Column.FieldName, colvalue);
                        break;

                    case "remise2":

                        valid = decimal.TryParse(e.Value.ToString(), out valuedec);
                        e.IsValid = valid && valuedec >= 0 && valuedec <= 100;
                        colvalue = Convert.ToDecimal(e.Value);
                        rr.remise2 = colvalue;
                        calculprix(in rr, e.Column.FieldName, colvalue);
                        break;

                    case "remise3":

                        valid = decimal.TryParse(e.Value.ToString(), out valuedec);
                        e.IsValid = valid && valuedec >= 0 && valuedec <= 100;
                        colvalue = Convert.ToDecimal(e.Value);
                        rr.remise3 = colvalue;
                        calculprix(in rr, e.Column.FieldName, colvalue);
                        break;

                    // A typed total is split back into a unit price. Example: totalht 200 with qte
                    // 2 gives prixht 100. A qte of 0 makes the decimal division throw, and the
                    // catch leaves later fields unchanged.
                    case "totalht":

                        valid = decimal.TryParse(e.Value.ToString(), out valuedec);
                        e.IsValid = valid;
                        colvalue = Convert.ToDecimal(e.Value);
                        rr.totalht = colvalue;
                        rr.prixht = rr.totalht / rr.qte;
                        rr.prixttc = rr.prixht * (1 + (rr.dc + rr.fodec) / 100) * (1 + rr.tva / 100);
                        calculprix(in rr, e.Column.FieldName, colvalue);
                        break;

                    // Works backwards from the TTC unit price. Example: prixttc 120.19 with qte 2
                    // gives totalttc 240.38, totalht 240.38 / 1.2019 = 200, and prixht 100.
                    case "prixttc":

                        valid = decimal.TryParse(e.Value.ToString(), out valuedec);
                        e.IsValid = valid;
                        colvalue = Convert.ToDecimal(e.Value);
                        rr.prixttc = colvalue;
                        rr.totalttc = colvalue * rr.qte;
                        rr.prixttc = rr.totalttc / rr.qte;
                        rr.totalht = rr.totalttc / ((1 + (rr.dc + rr.fodec) / 100) * (1 + rr.tva / 100));
                        rr.prixht = rr.totalht / rr.qte;
                        calculprix(in rr, e.Column.FieldName, colvalue);
                        break;

                    // Same back-calculation as prixttc, starting from the line total instead of
                    // the unit price.
                    case "totalttc":

                        valid = decimal.TryParse(e.Value.ToString(), out valuedec);
                        e.IsValid = valid;
                        colvalue = Convert.ToDecimal(e.Value);
                        rr.totalttc = colvalue;
                        rr.prixttc = rr.totalttc / rr.qte;
                        rr.totalht = rr.totalttc / ((1 + (rr.dc + rr.fodec) / 100) * (1 + rr.tva / 100));
                        rr.prixht = rr.totalht / rr.qte;
                        calculprix(in rr, e.Column.FieldName, colvalue);
                        break;

                    // The net total drives the discount instead of the other way round. If the net
                    // is above the gross, the gross is raised to match it and all discounts are
                    // cleared. If the gross is zero, it is taken from the net. Otherwise remise is
                    // solved and remise2 and remise3 are zeroed. calculprix is not called in this
                    // case.
                    case "totalttcnet":

                        valid = decimal.TryParse(e.Value.ToString(), out valuedec);
                        e.IsValid = valid;
                        colvalue = Convert.ToDecimal(e.Value);

                        rr.totalttcnet = colvalue;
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

                            // Example: totalttc 200 and a typed net of 180 give remise (1 − 0.9) ×
                            // 100 = 10, the single discount that reproduces the net.
                            rr.remise = (1 - (rr.totalttcnet / rr.totalttc)) * 100;
                            rr.remise2 = 0;
                            rr.remise3 = 0;
                        }

                        break;

                    // Same three branches as totalttcnet, starting from the net unit price
                    // multiplied by qte.
                    case "prixttcnet":

                        valid = decimal.TryParse(e.Value.ToString(), out valuedec);
                        e.IsValid = valid;
                        colvalue = Convert.ToDecimal(e.Value);

                        rr.prixttcnet = colvalue;
                        rr.totalttcnet = colvalue * rr.qte;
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

                            rr.remise = (1 - (rr.totalttcnet / rr.totalttc)) * 100;
                            rr.remise2 = 0;
                            rr.remise3 = 0;
                        }



                        break;

                    // Mirrors the TTC net cases on the HT side. The net TTC is rebuilt from the
                    // typed HT net with the tax factor, and the comparison uses totalht. Example:
                    // totalht 100 with a typed 90 gives remise 10, and totalttcnet 90 × factor.
                    case "totalhtnet":

                        valid = decimal.TryParse(e.Value.ToString(), out valuedec);
                        e.IsValid = valid;
                        colvalue = Convert.ToDecimal(e.Value);


                        rr.totalhtnet = colvalue;

                        rr.totalttcnet = rr.totalhtnet * ((1 + (rr.dc + rr.fodec) / 100) * (1 + rr.tva / 100));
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

                    default:
                        break;
                }

            }
            catch (Exception ex) { }



        }

        private void PART_code_EditValueChanged(object sender, EditValueChangedEventArgs e) {
            try {
            }
            catch (Exception ex) { }
        }

        private void lookproduct_AccessKeyPressed(object sender, AccessKeyPressedEventArgs e)
        {

        }

        private long? produitid { get; set; }
        /// <summary>
        /// Pending line behind the entry strip. It is replaced by focucednewrow and by each product
        /// lookup change, filled field by field through changevaluerow0, and handed to addrowdet by
        /// addrow0.
        /// </summary>
        Detailvente Row0 { get; set; }
        /// <summary>
        /// Each product lookup change starts a fresh Row0. Text that parses as a long is passed to
        /// getproduitbyid together with Row0; anything else, including null, passes null. The
        /// resulting reference and code are copied into the strip's text boxes, and
        /// affectrow0tospinedit pushes Row0's numbers into the SpinEdits.
        /// </summary>
        private void lookproduct_EditValueChanged(object sender, EditValueChangedEventArgs e) {
            try {

                Row0 = new Detailvente();


                if (e.NewValue != null)
                {
                    long qq;
                    if (long.TryParse(e.NewValue.ToString(), out qq))
                    {
                        MyDataContext.getproduitbyid(qq, Row0);
                    }else
                    {
                        MyDataContext.getproduitbyid(null, Row0);
                    }
                    

                }
                else
                {
                    MyDataContext.getproduitbyid(null, Row0);
                }

                if (Row0 !=null)
                {
                    // Setting txtreference here can raise txtreference_EditValueChanged, which
                    // looks the product up again by that reference through setproduitbycode.
                    txtreference.EditValue = Row0.reference;
                    txtcode.EditValue = Row0.code;
                }
                else
                {
                    txtreference.EditValue = "";
                    txtcode.EditValue = "";
                }

                affectrow0tospinedit();

            }

                
            catch (Exception ex) { }
        }

        private void Button_Click_1(object sender, RoutedEventArgs e)
        {
        }

        /// <summary>
        /// Deletes the grid's current line after these guards, in order: the document is not
        /// transferred, the user holds "deletedocachat", the line is not fully transferred (qte
        /// equal to qtetrans is refused), and the user confirms. Also reached from the context menu
        /// with a null event argument, which the method never reads.
        /// </summary>
        private void btdelete_Click(object sender, RoutedEventArgs e)
        {
            try
            {

                var qq = griddet.CurrentItem;

                if (qq != null)
                {

                    if (MyDataContext.Entity.transfere)
                    {
                        DXMessageBox.Show("Suppression impossible ,bl facturé");
                        return;
                    }


                    Detailvente dd = (Detailvente)qq;

                    if (!mydbinit.verifdroitbyname("deletedocachat"))
                    {
                        DXMessageBox.Show("Suppression non autorisé");
                        return;
                    }

                    if (dd.qte == dd.qtetrans)
                    {
                        DXMessageBox.Show("Suppression impossible ,bl facturé");
                        return;
                    }

                    if (DXMessageBox.Show("Confirmation", Galvalia.Localization.ViewResources.Confirmation_Delete_row, MessageBoxButton.YesNo) == MessageBoxResult.No) return;

                    if (mydbinit.Istaillecouleur)

                    {

                        bool dontaskprincipalart = false;

                        Detailvente formain = MyDataContext.Listedets.Where(x => x.produitid == dd.produitid && x.id != dd.id).FirstOrDefault();

                        if (formain != null)
                        {
                            if (DXMessageBox.Show(Galvalia.Localization.ViewResources.Confirmation_Caption, "Voulez vous supprimer l'article parent", MessageBoxButton.YesNo,MessageBoxImage.Question) == MessageBoxResult.Yes)
                            {
                                dontaskprincipalart = true;
                            }
                        }

                        if (dontaskprincipalart)
                        {
                            MyDataContext.deleterowdet((long)dd.id, (long)formain.produitid);
                        }
                        else
                        {
                            MyDataContext.deleterowdet((long)dd.id, 0);
                        }

                    }
                    else
                    {
                        MyDataContext.deleterowdet((long)dd.id, 0);

                    }
                }

            }
            catch (Exception ex) { }
        }

        /// <summary>
        /// Moves the focused line up by one. The focused row handle is used directly as the index
        /// into Listedets, then Rorder(2) renumbers the lines. Example: handle 3 becomes index 2
        /// and focus follows it. Handle 0, and the negative new-item handle, return without moving
        /// anything.
        /// </summary>
        private void btuprow_Click(object sender, RoutedEventArgs e)
        {

            try {

                if (griddet.CurrentItem == null)
                {
                    return;
                }

                var pp = griddet.CurrentItem;

                var currentindex = gridview.FocusedRowHandle;

                if (currentindex <= 0)
                {
                    return;
                }

                var newrowhandle = currentindex - 1;

                MyDataContext.Listedets.Move(currentindex, currentindex - 1);

                MyDataContext.Rorder(2);

                griddet.UnselectAll();
                griddet.View.FocusedRowHandle = newrowhandle;
                griddet.SelectItem(newrowhandle);

            }
            catch (Exception ex) { }

           



        }

        /// <summary>
        /// Moves the focused line down by one, with the same handle-as-index rule. Example: with 5
        /// visible rows, handle 4 is the last row and returns; handle 2 moves to 3.
        /// </summary>
        private void btdownrow_Click(object sender, RoutedEventArgs e)
        {
            try {

                if (griddet.CurrentItem == null)
                {
                    return;
                }

                var pp = griddet.CurrentItem;

                var currentindex = gridview.FocusedRowHandle;

                if (currentindex < 0 || currentindex >= griddet.VisibleRowCount - 1)
                {
                    return;
                }

                var newrowhandle = currentindex + 1;

                MyDataContext.Listedets.Move(currentindex, currentindex + 1);

                MyDataContext.Rorder(2);

                griddet.UnselectAll();
                griddet.View.FocusedRowHandle = newrowhandle;
                griddet.SelectItem(newrowhandle);



            }
            catch (Exception ex)
            {

            }
        }

        /// <summary>
        /// The grid's default reaction to a row that failed TableView_ValidateRow is suppressed, so
        /// a rejected row shows no error dialog.
        /// </summary>
        private void gridview_InvalidRowException(object sender, InvalidRowExceptionEventArgs e)
        {
            try
            {

                e.Handled = true;
                e.ExceptionMode = ExceptionMode.NoAction;

            }
            catch (Exception ex) { }
        }

        /// <summary>
        /// Blocks grid editing when any of these holds: the detail display mode is 1, the document
        /// is transferred, the user lacks "updatedocachat", or the user's notupdatedocregle right
        /// applies while acompte and totalqte are both above zero. All checks run even after one
        /// has cancelled. Exceptions are rethrown, not swallowed.
        /// </summary>
        private void gridview_RowEditStarting(object sender, RowEditStartingEventArgs e)
        {
            try
            {

                if (mydbinit.modeaffichedetdocument==1)
                {
                    e.Cancel = true;
                }



                if (MyDataContext.Entity.transfere)
                {
                    e.Cancel = true;
                }

                if (!mydbinit.verifdroitbyname("updatedocachat"))
                {
                    e.Cancel = true;
                }

                if (mydbinit.CurrentUserdroit.notupdatedocregle  && MyDataContext.Entity.acompte>0 && MyDataContext.Entity.totalqte>0)
                {
                    e.Cancel = true;
                }

            }
            catch (Exception) { throw; }
        }

        private void gridview_InitNewRow(object sender, InitNewRowEventArgs e)
        {

        }

        private void gridview_CellValueChanging(object sender, CellValueChangedEventArgs e)
        {

        }

        /// <summary>
        /// Product of the last line added through addrow0; focucednewrow reloads it when
        /// Showlastprod is on, so repeated lines of one article need no new lookup.
        /// </summary>
        private long? Ancienprodid { get; set; }

        /// <summary>
        /// Clears the pending line and the product selection, then puts focus on the first usable
        /// entry control. The order is: the product lookup, preloaded with the last product, when
        /// Showlastprod is set; otherwise the reference box if its label is visible; otherwise the
        /// code box; otherwise the product lookup. Row0 starts with qte 1 and prixht 0.
        /// </summary>
        private void focucednewrow()
        {
            try {

                Row0 = new Detailvente();
                Row0.produitid = null;
                Row0.qte = 1;
                Row0.prixht = 0;
                Row0.description = "";


                txtdescription.EditValue = "";



                // The product is cleared before the Showlastprod branch, so with that option off
                // no product survives the reset.
                MyDataContext.Myproduitid = null;


                if (mydbinit.Showlastprod)
                {
                    MyDataContext.Myproduitid = Ancienprodid;
                    if (Ancienprodid != null) MyDataContext.setproduitbycode(Ancienprodid .ToString());
                    lookproduct.Focus();
                }
                else if (lb_reference.Visibility == Visibility.Visible)
                {
                    if (lb_reference.Visibility == Visibility.Visible) txtreference.Focus();

                }
                else if (lb_code.Visibility == Visibility.Visible)
                {
                    if (lb_code.Visibility == Visibility.Visible) txtcode.Focus();

                }
                else
                {
                    lookproduct.Focus();
                }

            }
            catch (Exception ex) { }
        }


        /// <summary>
        /// Grid keys: F2 searches, F3 edits the current line's description, F8 opens discounts in
        /// edit mode, and any Ctrl combination is marked handled. Only Ctrl+F acts, so the grid's
        /// own Ctrl shortcuts do not run. Right, Tab, Left and Enter then move between cells while
        /// skipping columns whose TabStop is false; Shift+Tab moves backwards.
        /// </summary>
        private void griddet_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            try {

               

                GridControl grid = (GridControl)sender;

                int direction = 0;

                if (e.Key == Key.F2)
                {
                    e.Handled = true;
                    Search();
                }
                else if (e.Key == Key.F3)
                {
                    e.Handled = true;

                    editdescription();
                }
                else if (e.Key == Key.F8)
                {
                    if (MyDataContext.Isedit)
                    {
                        e.Handled = true;


                        if (Keyboard.IsKeyDown(Key.F8))
                        {
                            EditRemise();
                        }
                    }


                }
                else if ((Keyboard.Modifiers & ModifierKeys.Control) == ModifierKeys.Control)
                {
                    e.Handled = true;

                    if (Keyboard.IsKeyDown(Key.F))
                    {
                        Search();
                    }

                }

                //Right
                if (e.Key == Key.Right)
                {
                    direction = 1;
                }
                else if(e.Key == Key.Tab)
                {
                    direction = Keyboard.Modifiers.HasFlag(ModifierKeys.Shift) ? -1 : 1;
                }
                //Left
                else if (e.Key == Key.Left)
                {
                    direction = -1;
                }
                else if (e.Key == Key.Enter)
                {
                    direction = 1;
                }
                else if (e.Key == Key.Escape)
                {
                    focucednewrow();
                    return;
                }
                if (direction == 0) return;

                //We are going to look for the next TabStop cell until we arrive at the starting position

                DevExpress.Xpf.Grid.ColumnBase dd  ;


              

                // dd holds the column before each move. The loop stops on a tab-stop column or
                // when a move leaves the column unchanged, so it cannot spin once no further cell
                // is reachable. Example: from A (tab stop), Right skips B (not a tab stop) and
                // stops on C.
                do
                {
                    dd = grid.CurrentColumn ;
                    if (direction == 1)
                        grid.View.MoveNextCell();
                    else
                        grid.View.MovePrevCell();
                } while (!grid.CurrentColumn.TabStop && dd != grid.CurrentColumn);

                e.Handled = true;
            }
            catch (Exception ex) { }
        }

        /// <summary>
        /// Resets the entry strip only; nothing else runs in this handler.
        /// </summary>
        private void buttonsave_Click(object sender, RoutedEventArgs e)
        {
            try {
                focucednewrow();

             

            }
            catch (Exception ex) { }
        }

        private void gridview_RowEditFinished(object sender, RowEditFinishedEventArgs e)
        {
            try
            {
                // After each grid edit ends, input returns to the entry strip.
                focucednewrow();

            }
            catch (Exception ex) { }
        }

        private void lookfournisseur_EditValueChanged(object sender, EditValueChangedEventArgs e)
        {

        }

        private void btconfig_Click(object sender, RoutedEventArgs e)
        {
            try { 
            
            
            // The column chooser is keyed by this class name and "Detailvente";
            // Choixcolonne_Closed reapplies the layout when it closes.
            ChoixColonneWindow cc = new ChoixColonneWindow(this.GetType().Name, "Detailvente", griddet);

            cc.Closed += Choixcolonne_Closed;
            mydbinit.Showwindow(cc);
        }
            catch (Exception ex) { }
        }


        /// <summary>
        /// Applies the saved column layout keyed by this class name, using the first master view
        /// returned. Fixed-left and fixed-right columns are never touched. The first pass sets
        /// visibility, caption and minimum width for each configured column. The second pass
        /// numbers the visible configured columns in ordree order. Columns with no saved entry keep
        /// their markup settings.
        /// </summary>
        private void loadcolumns() {
            try {


                var mymaster = mydbinit.GetListMasterview(this.GetType().Name,MyDataContext.mycontext);

                if (mymaster == null) return;

                if (!mymaster.Any()) return;

                int MyViewid = mymaster.FirstOrDefault().masterviewid;


                // mymasterdet stays an unexecuted query, so each Where and FirstOrDefault in the
                // first loop runs as a separate database query.
                var mymasterdet = MyDataContext.mycontext.masterviewdets.AsNoTracking().Where(x => x.masterviewid == MyViewid).OrderBy(x => x.ordree);


                int ordre = 0;


                // Numbering starts after the left-fixed columns. Example: one fixed column and
                // visible entries qte (ordree 1) and prixht (ordree 2) give qte index 1 and prixht
                // index 2.
                ordre = mycalcul.Count(griddet.Columns.Where(x => x.Fixed == FixedStyle.Left));


                foreach (GridColumn col in griddet.Columns)
                {
                    if (col.Fixed == FixedStyle.Left || col.Fixed == FixedStyle.Right) continue;

                    var configcolonne = mymasterdet.Where(x => x.libelle == col.FieldName).FirstOrDefault();

                    if (configcolonne != null)
                    {
                        col.Visible = configcolonne.visible;
                        col.Header = configcolonne.caption;

                        col.MinWidth = configcolonne.minlargeur;

                    }

                }

                using (var mymas = mymasterdet.Where(x => x.visible==true).OrderBy(x => x.ordree).ToList().GetEnumerator())
                {
                    while (mymas.MoveNext())
                    {
                        var cc = mymas.Current;

                        GridColumn coldel = griddet.Columns.Where(x => x.FieldName == cc.libelle && x.Fixed != FixedStyle.Left && x.Fixed != FixedStyle.Right).FirstOrDefault();

                        if (coldel != null)
                        {
                            coldel.Header = cc.caption;
                            coldel.VisibleIndex = ordre;

                            coldel.ActualVisibleIndex = ordre;
                            coldel.MinWidth = cc.minlargeur;
                            // Tab stops saved here also drive the entry strip: initrow0 gives
                            // TabIndex -1 to editors of non-tab-stop columns, and
                            // griddet_PreviewKeyDown skips them.
                            coldel.TabStop = cc.isfocusable;
                            coldel.ReadOnly = cc.isreadonly;


                            ordre++;


                        }


                    }
                }


                griddet.RefreshData();

            }
            catch (Exception ex) { }
        
        }
        private void Choixcolonne_Closed(object sender, EventArgs e)
        {
            try
            { 
                // Reapplied whatever the chooser's result, so cancelling simply reloads the saved
                // layout.
                loadcolumns();

            }
            catch (Exception ex) { }
        }

        private void txtremise_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                MyDataContext.ShowMasterremise();
            }
            catch (Exception ex) { }
        }

        private void btshowjournal_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // The product pending in the entry strip takes precedence; otherwise the journal
                // is shown for the current grid line, with txtjournal cleared first.
                if (MyDataContext.Myproduitid != null && MyDataContext.Myproduitid.HasValue)
                {
                    MyDataContext.ShowMyJournal(MyDataContext.Myproduitid);
                }
                else if (griddet.CurrentItem != null)
                {
                    txtjournal.Text = "";
                    var rr = griddet.CurrentItem as Detailvente;

                    if (rr == null) return;

                    MyDataContext.ShowMyJournal(rr.produitid);

                }
            }
            catch (Exception ex) { }
        }

        private void btfonction1_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Cloner is called with null, leaving its choices to the view model.
                MyDataContext.Cloner(null);


            }
            catch (Exception ex) { }
        }

        private void btfonction2_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                MyDataContext.SendEmail();

            }
            catch (Exception ex) { }
        }

        private void btprint1_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Prints with the "fcommande_sansprix" report.
                MyDataContext.MyPrint("fcommande_sansprix");

            }
            catch (Exception ex) { }
        }

        private void btsearch_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                Search();
            }
            catch (Exception ex) { }
        }

        /// <summary>
        /// The strip's editors are built first; focucednewrow then resets Row0 and places focus, so
        /// the reset happens on controls that already exist.
        /// </summary>
        private void griddet_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                initrow0();
                focucednewrow();

            }
            catch (Exception ex)
            {
            }

        }

        /// <summary>
        /// Builds the entry strip: one LayoutItem per visible grid column, except "ordre" and
        /// columns whose name starts with "action". An item named lb_&lt;field&gt; already in the
        /// markup is reused, moved to the end so the panel follows column order, and left otherwise
        /// untouched. A new item holds a SpinEdit for decimal or spin columns and a TextEdit for
        /// anything else. Each editor's width is bound to its column's width. The add button goes
        /// last.
        /// </summary>
        private void initrow0()
        {
           
            try

            {



                // Tab indexes start at 4 and advance only for tab-stop columns. Example: qte
                // (tab), prixht (tab), remise (not) give 4, 5, -1, and the add button gets 6.
                int tabi = 4;

                foreach (var cc in griddet.Columns.Where(x => (x.Visible && x.FieldName !="ordre" && !x.FieldName.StartsWith("action"))))
                {

                    var mylayoutlibelle = "lb_"+cc.FieldName;

                    LayoutItem existl = MahApps.Metro.Controls.TreeHelper.FindChild<LayoutItem>(dynamicInputPanel, mylayoutlibelle);

                    if (existl != null)
                    {
                        layoutItems.Add(existl);
                        dynamicInputPanel.Children.Remove(existl);
                        dynamicInputPanel.Children.Add(existl);
                    }
                    else

                    {
                        var myLayoutitem = new DevExpress.Xpf.LayoutControl.LayoutItem()

                        {
                            LabelPosition = LayoutItemLabelPosition.Top,
                            Label = cc.Header.ToString() != "" ? cc.Header : "   ",
                            Tag = mylayoutlibelle,
                            Name = mylayoutlibelle,
                            FontWeight = FontWeights.DemiBold,
                            HorizontalContentAlignment = HorizontalAlignment.Center,
                            LabelHorizontalAlignment = HorizontalAlignment.Center,



                        };


                        var sp = cc.EditSettings;

                        if (cc.FieldType.Name == "Decimal" || (sp != null && sp is SpinEditSettings))
                        {
                            var Myspin = new DevExpress.Xpf.Editors.SpinEdit()
                            {
                                IsReadOnly = cc.AllowEditing != DefaultBoolean.True,
                                DisplayFormatString = cc.ActualEditSettings.DisplayFormat,
                                AllowSpin = false,
                                SelectAllOnMouseUp = true,
                                SelectAllOnGotFocus = true,
                                HorizontalAlignment = HorizontalAlignment.Stretch,
                                Tag = cc.FieldName,
                                Name = "spin_" + cc.FieldName,
                                ValidateOnEnterKeyPressed = true,
                                ValidateOnTextInput = false



                            }; ;

                            // Only SpinEdits get these handlers, so only numeric fields feed
                            // changevaluerow0; generated TextEdits have no handler here.
                            Myspin.EditValueChanged += Spinedit_EditValueChanged;

                            // PreviewKeyDown lets the Down arrow add the line before the editor
                            // sees the key; AllowSpin is false, so the arrow has no spin role
                            // anyway.
                            Myspin.PreviewKeyDown += Spinedit_KeyDown;

                            Myspin.SetBinding(WidthProperty, new Binding("ActualWidth") { Source = cc });
                            Binding bindnig = new Binding($"DataRow.{cc.FieldName}");
                            Myspin.SetBinding(SpinEdit.TextProperty, bindnig);



                            myLayoutitem.Content = Myspin;

                            Myspin.TabIndex = cc.TabStop ? tabi : -1;

                        }
                        else
                        {
                            var Mytext = new DevExpress.Xpf.Editors.TextEdit()
                            {
                                IsReadOnly = cc.AllowEditing != DefaultBoolean.True,
                                Tag = cc.FieldName,
                                Name = "text_" + cc.FieldName,
                            }; ;

                            Mytext.SetBinding(WidthProperty, new Binding("ActualWidth") { Source = cc });
                            Binding bindnig = new Binding($"DataRow.{cc.FieldName}");
                            Mytext.SetBinding(TextEdit.TextProperty, bindnig);



                            myLayoutitem.Content = Mytext;
                            Mytext.TabIndex = cc.TabStop ? tabi : -1;

                        }



                        layoutItems.Add(myLayoutitem);
                        dynamicInputPanel.Children.Add(myLayoutitem);

                        if (cc.TabStop) tabi++;



                    }

                }



                btaddrow0.TabIndex = tabi;

                lgjournal.Children.Remove(btaddrow0);
                dynamicInputPanel.Children.Add(btaddrow0);

            }
            catch (Exception ex) { }
        }

        /// <summary>
        /// Sends a committed SpinEdit value to changevaluerow0 under the field name held in the
        /// editor's Tag. The currentcalcrow0 check stops recursion: affectrow0tospinedit sets every
        /// SpinEdit's value, which raises this event again. Null or empty text changes nothing, and
        /// text that does not parse is sent as 0.
        /// </summary>
        private void Spinedit_EditValueChanged(object sender, EditValueChangedEventArgs e)
        {
            try
            {
                if (currentcalcrow0) return;

                SpinEdit par = (SpinEdit)sender;

                if (par == null)
                {
                    return;
                }

                object tag = par.Tag;

                if (tag != null) tag = tag.ToString();

                decimal value = 0;




                if (e.NewValue != null && e.NewValue.ToString() != "")
                {
                    decimal qq;
                    if (decimal.TryParse(e.NewValue.ToString(),out qq))
                    {
                        value = qq;
                    }

                    changevaluerow0(tag.ToString(), value);
                }

            }
            catch (Exception ex) { }
        }

        /// <summary>
        /// Runs on every layout pass but does its work once: after the grid view first reports
        /// IsLoaded, the strip is positioned and, in edit mode, focus goes to it. The latch never
        /// resets, so later column moves do not reposition items.
        /// </summary>
        private void Griddet_LayoutUpdated(object sender, EventArgs e)
        {
             

            try { 


            if (gridview.IsLoaded)
            {
                isgridloaded = true;
            }

            if (isgridloaded && !istextboxcreate)
            {
                CreateDynamiclayoutitems();
                istextboxcreate = true;
                    if (MyDataContext.Isedit) focucednewrow();

            }

            }
            catch (Exception ex) { }
        }

        /// <summary>
        /// Aligns the strip with the grid. Items of hidden columns are collapsed. Visible columns
        /// are then walked by VisibleIndex with a running left offset starting at 50; the "action"
        /// column positions the add button. Example: at offset 50 a qte column 80 wide gets left 50
        /// and width 79, and the next item starts at 130.
        /// </summary>
        private void CreateDynamiclayoutitems()
        {
            try {

                double topvalplus = 50;

                foreach (var cc in griddet.Columns.Where(x => x.Visible == false))
                {

                    var mylayoutlibelle = "lb_" + cc.FieldName;

                    LayoutItem existl = MahApps.Metro.Controls.TreeHelper.FindChild<LayoutItem>(dynamicInputPanel, mylayoutlibelle);

                    if (existl != null)
                    {


                        existl.Visibility = Visibility.Collapsed;

                    }
                   

                }

                foreach (var cc in griddet.Columns.Where(x => (x.Visible == true && x.FieldName!="ordre")).OrderBy(x => x.VisibleIndex))
                {
                    if (cc.FieldName == "action")
                    {
                        double mywidth = cc.ActualWidth;


                        btaddrow0.Width = mywidth;

                        Canvas.SetLeft(btaddrow0, topvalplus);
                        topvalplus += cc.ActualWidth;



                    }
                    else
                    {
                        var mylayoutlibelle = "lb_" + cc.FieldName;

                        LayoutItem exist = MahApps.Metro.Controls.TreeHelper.FindChild<LayoutItem>(dynamicInputPanel, mylayoutlibelle);

                        if (exist != null)
                        {

                            double mywidth = cc.ActualWidth;


                            exist.Margin = new Thickness(0, 0, 0, 0);
                            // One unit narrower than the column, with the margin cleared, so
                            // neighbouring items do not overlap.
                            exist.Width = mywidth - 1;

                            Canvas.SetLeft(exist, topvalplus);

                            topvalplus += cc.ActualWidth;

                        }
                    }

                }
            }
            catch (Exception ex) { }




        }

        /// <summary>
        /// Builds a standalone LookUpEdit with the "PopupContentTemplate" resource and search-style
        /// settings. FindResource throws when the resource is absent, and that exception is
        /// swallowed.
        /// </summary>
        private void InitializeUI()
        {
            try {

                ControlTemplate controlTemplate = (ControlTemplate)this.FindResource("PopupContentTemplate");

                this.lookUpEdit = new DevExpress.Xpf.Grid.LookUp.LookUpEdit()
                {
                    Width = 200,
                    Name = "lookUpEdit",
                    IsTextEditable = true,
                    PopupContentTemplate = controlTemplate,
                    PopupMinWidth = 500,

                };

                var styleSettings = new DevExpress.Xpf.Grid.LookUp.SearchLookUpEditStyleSettings();


                lookUpEdit.StyleSettings = styleSettings;
            }
            catch (Exception ex) { }
        }

        private void InitializeData()
        {
        }

        public ObservableCollection<MyDataObject> DataCollection { get; set; }

        /// <summary>
        /// Simpler form of the strip: one bound TextEdit per visible column except "ordre", laid
        /// out with the same running left offset from 50.
        /// </summary>
        private void CreateDynamicInputControls()
        {
            try {
                double topval = 50;

                foreach (var cc in griddet.Columns.Where(x => x.Visible == true))
                {

                    if (cc.FieldName == "ordre") continue;

                    TextEdit Mytext = new TextEdit();

                    Mytext.SetBinding(WidthProperty, new Binding("ActualWidth") { Source = cc });


                    Binding bindnig = new Binding($"DataRow.{cc.FieldName}");
                    Mytext.SetBinding(TextEdit.TextProperty, bindnig);

                    Canvas.SetLeft(Mytext, topval);
                    topval += cc.ActualWidth;

                    dynamicInputPanel.Children.Add(Mytext);
                }
            }
            catch (Exception ex) { }


        }

        private void linkcomplement_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Opens the complement window for this document; Cmpp_Closed reloads the header
                // afterwards.
                fcomplement psoc = new fcomplement(MyDataContext, 1, MyDataContext.Entity.fcommandeid);
                psoc.Closed += Cmpp_Closed;
                mydbinit.Showwindow(psoc);
            }
            catch (Exception ex)
            {

            }
        }

        private void Cmpp_Closed(object sender, EventArgs e)
        {
            try
            {
                // Shared close handler for the complement, payment and note windows; it reloads
                // only the document header through myrefresh.
                MyDataContext.myrefresh();
                

            }
            catch (Exception ex) { }
        }

        private void linkreglement_Click(object sender, RoutedEventArgs e)
        {
            try {

                // Payments can be entered only in edit mode; the window receives the amount due,
                // the document id, the supplier and the TTC total.
                if (!MyDataContext.Isedit) return;



                freglementfact psoc = new freglementfact(2,MyDataContext.Entity.netapayer, MyDataContext.Entity.fcommandeid, MyDataContext.Entity.fournisseurid,MyDataContext.Entity.totalttc,0);

                psoc.Closed += Cmpp_Closed;
                mydbinit.Showwindow(psoc);

            }
            catch (Exception ex) { }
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
        /// Opens the product history window. A null product or a produitid of zero or less does
        /// nothing. The document id, type id, title, product id and supplier id are passed as named
        /// entries in a dictionary through getparams.
        /// </summary>
        public void ShowMyJournal(produitsview prod,long docid,long clientid, int typeid)
        {
            try
            {
                if (prod==null || prod.produitid<=0) return;
            

                historiqueproduitView fduplicate = new historiqueproduitView(null);

                Dictionary<string, object> mydata = new Dictionary<string, object>();

                mydata.Add("documentid", docid);
                mydata.Add("typeid", typeid);
                mydata.Add("Mytitle", "Historique Achat : " + prod.produitlibelle);
                mydata.Add("prodid", prod.produitid);
                mydata.Add("fournisseurid", clientid);


                fduplicate.getparams(mydata);


               

                mydbinit.Showwindow(fduplicate);
            }
            catch (Exception ex) { }


        }

        

        /// <summary>
        /// Context-menu dispatcher keyed by the item's Tag. The current line's product is resolved
        /// first from LookUpproduits. Tags "2" and "3" need that product and return without it. A
        /// null Tag, or a Tag outside "0" to "6", does nothing.
        /// </summary>
        private void BarButtonItem_ItemClick(object sender, ItemClickEventArgs e)
        {
            try {

                object tag = e.Item.Tag;

                if (tag == null)
                {
                    return;
                }

                long prodid = 0;
                produitsview prod =null;

                try
                {
                    // Failures while resolving the product are swallowed here, so tags that do not
                    // need a product still work.
                    Detailvente rr = griddet.CurrentItem as Detailvente;
                    if (rr != null)
                    {
                        if (rr.produitid != null)
                        {

                            prodid = (long)rr.produitid;
                            prod = MyDataContext.LookUpproduits.Where(x => x.produitid == prodid).FirstOrDefault();
                        }

                    }

                }catch (Exception ex) { }
              



                switch (tag.ToString())
                {
                    // descriptionart
                    case "0":
                        editdescription();
                        break;
                        
                    //nouveau article
                    case "1":
                        AddProduit();
                        break;

                    case "2":

                        if (prod == null) return;

                        EditProduit(prod.produitid, prod.produitlibelle);
                        break;

                   
                    case "3":
                        if (prod == null) return;

                        // The history is requested with type id 15 together with this document's
                        // id and supplier.
                        ShowMyJournal(prod, MyDataContext.Entity.fcommandeid, MyDataContext.Entity.fournisseurid,15);

                        break;

                    //supprimer la ligne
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
        /// Size/color editing for a saved line. It collects every line with the same product and
        /// the same couleurlibelle and opens the multi-edit window in color mode with those lines;
        /// Me_Closed reloads the document when it closes.
        /// </summary>
        private void editdetcolor()
        {
            try {

                if (mydbinit.Istaillecouleur && !isnewrow())
                {
                    var qq = griddet.CurrentItem;

                    if (qq != null)
                    {
                        Detailvente dd = (Detailvente)qq;

                        var lignescouleur= MyDataContext.Listedets.Where(x=> x.produitid==dd.produitid && x.couleurlibelle==dd.couleurlibelle).ToList();

                        var prod= MyDataContext.LookUpproduits.Where(x => x.produitid == dd.produitid).FirstOrDefault();

                        editmultiple ed = new editmultiple(MyDataContext.Entity.fcommandedate, 13, (long)dd.produitid, MyDataContext.Entity.fcommandeid, true, true, MyDataContext.Entity.siteid, null, 0, prod, true,new ObservableCollection<object >( lignescouleur));

                        ed.Closed += Me_Closed;
                        ed.iseditcolor = true;
                        mydbinit.Showwindow(ed);
                    }
                }
            }
            catch (Exception ex) { }
        }

       /// <summary>
       /// Filled by showjournal: date of the latest purchase of the product, in dd/MM/yyyy form,
       /// and its net HT unit price; both are reset to empty and 0 on each call.
       /// </summary>
       private string Mylastdate { get; set; }
        private decimal Mylastventeht { get; set; }
        /// <summary>
        /// Finds the latest purchase price of a product from one supplier. One query reads lines of
        /// that supplier's fcommandes whose transfere flag is false; the other reads invoice lines.
        /// The newest of each side is taken, and the newer of the two wins, compared by day and
        /// then by document id. A prodid of 0 returns after the reset.
        /// </summary>
        private void showjournal(long prodid,long Myclientid)
        {
            try

            {
                Mylastdate = "";

                Mylastventeht = 0;

                if (prodid == 0) return;

                var q1 = mydbinit.mycontext.detfcs.AsNoTracking().Where(x => x.produitid == prodid);

                var q2 = mydbinit.mycontext.fcommandes.AsNoTracking().Where(x => x.fournisseurid == Myclientid  && x.transfere == false);

                var left =
                       from l1 in q1
                       join l3 in q2
                           on l1.fcommandeid equals l3.fcommandeid
                       select new journalproduit
                       {
                           docid = l1.detfcid,

                           qte = l1.qte,
                           qtetrans = l1.qtetrans,
                           transfere = (l1.qte == l1.qtetrans),

                           totalht = l1.totalht,

                           ht = l1.ht,
                           ttc = l1.ttc,
                           remise = l1.remise,

                           date = l3.fcommandedate,

                           totalhtnet = l1.totalhtnet,
                           totalttc = l1.totalttcnet,
                           totalttcnet = l1.totalttcnet,
                           tva = l1.vtva,
                           typeid = 15,
                           doclibelle = "BL",
                           doctype = "Achat"

                       };

                var right =
                      from l1 in mydbinit.mycontext.detffactures.AsNoTracking().Where(x => x.produitid==prodid)
                      join l3 in mydbinit.mycontext.ffactures.AsNoTracking().Where(x => x.fournisseurid == Myclientid)
                          on l1.ffactureid equals l3.ffactureid
                      select new journalproduit
                      {
                          docid = l1.detffactureid,

                          qte = l1.qte,
                          qtetrans = l1.qtetrans,
                          transfere = (l1.qte == l1.qtetrans),

                          totalht = l1.totalht,
                          ht = l1.ht,
                          ttc = l1.ttc,
                          remise = l1.remise,
                          date = l3.ffacturedate,

                          totalhtnet = l1.totalhtnet,
                          totalttc = l1.totalttcnet,
                          totalttcnet = l1.totalttcnet,
                          tva = l1.vtva,
                          typeid = 16,
                          doclibelle = "FACTURE",
                          doctype = "Achat"

                      };

                var mydoc1= left.OrderByDescending(x => x.date).ThenByDescending(x => x.docid).FirstOrDefault();
                var mydoc2 = right.OrderByDescending(x => x.date).FirstOrDefault();

                List<journalproduit> mylist = new List<journalproduit>();

                if (mydoc1 != null) mylist.Add(mydoc1);

                if (mydoc2 != null) mylist.Add(mydoc2);

                // Example: a BL line newer than the newest invoice line, with qte 4 and totalhtnet
                // 100, wins and gives Mylastventeht 25. A qte of 0 makes the division throw, the
                // exception is swallowed, and the date is already set while the price stays 0.
                var result = mylist.OrderByDescending(x=>x.date.Date).ThenByDescending(x=>x.docid).FirstOrDefault();

                if (result != null)
                {
                    Mylastdate = result.date.ToString("dd/MM/yyyy");
                    Mylastventeht = result.totalhtnet / result.qte;

                }
            }
            catch (Exception ex) { }
        }

        private void settxtjournal(bool isadd)
        {
            try

            {
            }
            catch (Exception ex) { }
        }


        private void griddet_CurrentItemChanged(object sender, CurrentItemChangedEventArgs e)
        {
            try
            {

                settxtjournal(false);


            }
            catch (Exception ex) { }
        }

        private void gridview_AddingNewRow(object sender, AddingNewEventArgs e)
        {
            try
            {

                // New grid rows start with qte 1, so they already meet TableView_ValidateRow's qte
                // > 0 rule.
                e.NewObject = new Detailvente()
                {
                    qte = 1,
                };
            }
            catch (Exception ex) { }
        }

        #region addrow

        private void btaddrowClick(object sender, RoutedEventArgs e)
        {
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
            catch (Exception ex) { }
        }

        /// <summary>
        /// Throws away the grid's pending edit, reloads the lines from the view model and resets
        /// the strip.
        /// </summary>
        private void btcancelClick(object sender, RoutedEventArgs e)
        {
            try
            {
                this.gridview.CancelRowEdit();
                gridview.CancelRowChanges();
                MyDataContext.remplirgriddet();
                focucednewrow();              


            }
            catch (Exception ex) { }

        }

        #endregion


        private void btprint3_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                string mycaption = "";

                // VisibleItems follows the grid's current filter and sort, so the labels come out
                // in the order and selection shown on screen.
                List<Detailvente> monj = griddet.VisibleItems.OfType<Detailvente>().Select(x => x as Detailvente).ToList();

                mycaption = "Impression Code à Barre Reception Achat N° " + MyDataContext.Entity.fcommandenumero.ToString();

                barcodeprintctView PP = new barcodeprintctView(monj, mycaption, 15);

                mydbinit.Showwindow(PP);

            }
            catch (Exception ex)
            {
                // Label errors are shown with the WPF MessageBox, unlike the DXMessageBox used
                // elsewhere.
                MessageBox.Show(ex.Message);
            }
        }


        private void btfonction3_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Asks the view model to create a document of kind "bontransfert" from this one.
                MyDataContext.CreateDocument("bontransfert");

            }
            catch (Exception ex) { }
        }



        private bool isnewrow()
        {
            try
            {
                // Reports whether the focused row is the grid's new-item row; any exception reads
                // as false.
                return gridview.FocusedRowHandle == GridControl.NewItemRowHandle;
            }
            catch (Exception ex) { }

            return false;
        }

        /// <summary>
        /// Double-clicking a saved line in size/color mode opens the multi-edit window for that
        /// product without preselected lines; Me_Closed reloads the document when it closes.
        /// </summary>
        private void griddet_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            try
            {

                if (gridview.FocusedRowHandle == GridControl.NewItemRowHandle)
                {
                    return;
                }



                if (mydbinit.Istaillecouleur && !isnewrow())

                {
                    var qq = griddet.CurrentItem;

                    if (qq != null)
                    {
                        Detailvente dd = (Detailvente)qq;

                        var prod = MyDataContext.LookUpproduits.Where(x => x.produitid == dd.produitid).FirstOrDefault();


                        editmultiple ed = new editmultiple(MyDataContext.Entity.fcommandedate, 13, (long)dd.produitid, MyDataContext.Entity.fcommandeid, true, true, MyDataContext.Entity.siteid, null, 0, prod,false,null);


                        ed.Closed += Me_Closed;
                        mydbinit.Showwindow(ed);
                    }
                }



            }
            catch (Exception ex) { }
        }

        private void Me_Closed(object sender, EventArgs e)
        {
            try {

                // The header is reloaded before the lines, so totals and lines match once the
                // multi-edit window closes.
                MyDataContext.myrefresh();
                MyDataContext.remplirgriddet();
                
            }
            catch (Exception ex) { }
        }

        /// <summary>
        /// Imports lines into a saved document; a document that is still new returns at once.
        /// Imported lines continue the ordre numbering after the last line. All lines are written
        /// through a separate context within one transaction with a single SaveChanges, so the
        /// import either lands whole or is rolled back.
        /// </summary>
        private void btfonction4_Click(object sender, RoutedEventArgs e)
        {
            try
            {

                if (MyDataContext.IsNew()) return;

                import ww = new import(15);

                if (ww.ShowDialog() == true)
                {
                    Detailvente last = MyDataContext.Listedets.LastOrDefault();

                    // Example: a last line with ordre 7 and three imported rows give ordre 8, 9
                    // and 10; an empty document starts at 1.
                    int ordercount = 0;

                    if (last != null)
                    {
                        ordercount = last.ordre;
                    }




                    using (departmentContext db1 = new departmentContext())
                    {

                        try
                        {

                            pb = new ProgressDialog();
                            // The progress maximum is the row count plus 10: 10 is reported up
                            // front, then 1 per imported row.
                            pb.SetProgressProprity(1, mycalcul.Count(ww.Mydataimport) + 10, false);
                            pb.Show();
                            pb.UpdateProgress(10);

                            db1.Database.BeginTransaction();

                            foreach (journalproduit kk in ww.Mydataimport)
                            {

                                decimal Myqteaff = kk.qte;
                                ordercount++;

                                // All amounts start from the net base ht × qte × (1 − remise/100).
                                // Example: ht 10, qte 3, remise 0, taxe1 1, taxe2 0, tva 19 give
                                // base 30, Taxe1 0.3, Tva1 30 × 1.01 × 0.19 = 5.757, and MyBrut1
                                // 30 × 1.01 × 1.19 = 36.057.
                                decimal Taxe1 = (kk.ht * Myqteaff * (1 - kk.remise / 100)) * (kk.taxe1 / 100);
                                decimal Taxe2 = (kk.ht * Myqteaff * (1 - kk.remise / 100)) * (kk.taxe2 / 100);
                                decimal Tva1 = (kk.ht * Myqteaff * (1 - kk.remise / 100)) * (1 + (kk.taxe1 + kk.taxe2) / 100) * (kk.tva / 100);
                                decimal Myhtvendu1 = kk.ht * Myqteaff;
                                decimal Myhtveduu1 = kk.ht * Myqteaff * (1 - kk.remise / 100);
                                decimal MyBrut1 = kk.ht * Myqteaff * (1 - kk.remise / 100) * (1 + (kk.taxe1 + kk.taxe2) / 100) * (1 + kk.tva / 100);


                                db1.detfcs.Add(new detfc
                                {
                                    fcommandeid = MyDataContext.Entity.fcommandeid,

                                    produitid = kk.produitid,

                                    produit2id = kk.produit2id,

                                    date = DateTime.Now,

                                    qte = Myqteaff,

                                    siteid = MyDataContext.Entity.siteid,

                                    ordre = ordercount,



                                    taxefamilleid = kk.taxefamilleid,

                                    ht = kk.ht,
                                    ttc = kk.ttc,
                                    totalht = Myhtvendu1,
                                    totalhtnet = Myhtveduu1,
                                    totalttc = Myqteaff * kk.ttc,
                                    totalttcnet = MyBrut1,
                                    remise = 0,

                                    tva = kk.tva,
                                    vtva = Tva1,

                                    taxe1 = kk.taxe1,
                                    vtaxe1 = Taxe1,

                                    taxe2 = kk.taxe2,
                                    vtaxe2 = Taxe2,

                                    taxe3 = 0,
                                    vtaxe3 = 0,

                                    taxe4 = 0,
                                    vtaxe4 = 0

                                });



                                pb.UpdateProgress(1);
                            }

                            db1.SaveChanges();
                            db1.Database.CommitTransaction();
                        }
                        catch (Exception er)
                        {
                            // On failure the transaction is rolled back and the error shown; the
                            // grid is still reloaded after the using block, so it reflects what
                            // the database holds.
                            db1.Database.RollbackTransaction();
                            PrettyMessageBox.Show("Problème d'import ", er.Message, er);
                        }


                    }




                    MyDataContext.remplirgriddet();

                }

            }
            catch (Exception ew)
            {

                if (pb != null) pb.Close();
                PrettyMessageBox.Show("Problème d'import ", ew.Message, ew);
            }
            finally
            {
                if (pb != null) pb.Close();
            }
        }

        private void linknote_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Opens the note window for this document; Cmpp_Closed reloads the header.
                notedocView psoc = new notedocView(MyDataContext, 15, MyDataContext.Entity.fcommandeid);
                psoc.Closed += Cmpp_Closed;
                mydbinit.Showwindow(psoc);
            }
            catch (Exception ex)
            {

            }
        }

        private void TextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            try {

            } catch (Exception ex) { }
        }

        private void griddet_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            try
            {
            }
            catch (Exception ex) { }
        }

        /// <summary>
        /// The Down arrow in any strip SpinEdit adds the pending line, and F2 opens the product
        /// search; both are marked handled.
        /// </summary>
        private void Spinedit_KeyDown(object sender, KeyEventArgs e)
        {
            try
            {

                if (e.Key == Key.Down )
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
            catch (Exception ex) { }
        }

        /// <summary>
        /// Turns the pending Row0 into a document line. The product comes from the view model's
        /// Myproduitid, which overwrites any product already in Row0. A product is required, qte
        /// must be above zero, and a zero or negative price is refused when notacceptprixachat0 is
        /// on. The finally block always resets the strip, so a rejected entry loses its typed
        /// values as well.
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

                    if (Row0.qte <=0)
                    {
                        DXMessageBox.Show("Qte non Valide");
                        return;
                    }

                    if (Row0.prixht <=0 && mydbinit.notacceptprixachat0)
                    {
                        DXMessageBox.Show("Erreur ,Prix 0");
                        return;
                    }



                    {
                        MyDataContext.addrowdet(Row0);
                        // Remembered only after addrowdet returns, so focucednewrow can preload
                        // this product when Showlastprod is on.
                        Ancienprodid = Row0.produitid;
                    }
                    


                }
            }
            catch (Exception ex) { }
            finally { 
            focucednewrow();
            }
        }

        private void btaddrow0Click(object sender, RoutedEventArgs e)
        {
            try { 
            
            addrow0();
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
        /// A non-empty reference is looked up through setproduitbycode; an empty or null one clears
        /// the selected product.
        /// </summary>
        private void txtreference_EditValueChanged(object sender, EditValueChangedEventArgs e)
        {
            try {

                if (e.NewValue != null)
                {
                    string txtv = e.NewValue.ToString();

                    if (!string.IsNullOrEmpty(txtv))
                    {
                        MyDataContext.setproduitbycode(txtv);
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
            catch (Exception ex) { }
        }


        /// <summary>
        /// Set while Row0 and the SpinEdits are being synchronised; Spinedit_EditValueChanged
        /// ignores events raised during that time.
        /// </summary>
        private bool currentcalcrow0;



        /// <summary>
        /// Applies one strip field to Row0 with the same formulas as gridview_ValidateCell, but
        /// without validation, and then pushes every recomputed value back to the SpinEdits. The
        /// flag is set before the try and cleared in finally, so an exception cannot leave it
        /// stuck.
        /// </summary>
        private void changevaluerow0(string FieldName, decimal FieldValue)
        {

            if (Row0 == null) return;

            currentcalcrow0 = true;
            decimal valuedec = FieldValue;

            try {

            
            switch (FieldName)
            {
                

                case "qte":
                    Row0.qte = valuedec;
                    Row0.totalht = Row0.qte * Row0.prixht;
                    calculprix(Row0, FieldName,valuedec );
                    break;

                case "prixht":
                    Row0.prixht = valuedec;
                    Row0.totalht = Row0.qte * Row0 .prixht;
                    Row0.prixttc = Row0.prixht * (1 + (Row0.dc + Row0.fodec) / 100) * (1 + Row0.tva / 100);
                        calculprix(Row0, FieldName, valuedec);
                        break;

                case "remise":
                    Row0.remise= valuedec;
                        calculprix(Row0, FieldName, valuedec);
                        break;

                case "remise2":
                    Row0 .remise2= valuedec;
                        calculprix(Row0, FieldName, valuedec);
                        break;

                case "remise3":
                    Row0 .remise3= valuedec;
                        calculprix(Row0, FieldName, valuedec);
                        break;

                case "totalht":
                    Row0 .totalht= valuedec;
                    Row0 .prixht = Row0 .totalht / Row0.qte;
                    Row0 .prixttc = Row0 .prixht * (1 + (Row0 .dc + Row0 .fodec) / 100) * (1 + Row0 .tva / 100);
                        calculprix(Row0, FieldName, valuedec);
                        break;

                case "prixttc":
                    Row0 .prixttc= valuedec;
                    Row0 .totalttc = valuedec * Row0 .qte;
                    Row0 .prixttc = Row0 .totalttc / Row0 .qte;
                    Row0 .totalht = Row0 .totalttc / ((1 + (Row0 .dc + Row0 .fodec) / 100) * (1 + Row0 .tva / 100));
                    Row0 .prixht = Row0 .totalht / Row0 .qte;
                        calculprix(Row0, FieldName, valuedec);
                        break;

                case "totalttc":
                    Row0.totalttc = valuedec;
                    Row0.prixttc = Row0.totalttc / Row0.qte;
                    Row0.totalht = Row0.totalttc / ((1 + (Row0.dc + Row0.fodec) / 100) * (1 + Row0.tva / 100));
                    Row0.prixht = Row0.totalht / Row0.qte;
                        calculprix(Row0, FieldName, valuedec);
                        break;

                // Example: totalttc 240.38 and a net unit price of 108.171 with qte 2 give
                // totalttcnet 216.342; the ratio is 0.9, so remise becomes 10.
                case "prixttcnet":

                    Row0.prixttcnet = valuedec;
                    Row0.totalttcnet = valuedec * Row0.qte;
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

                        Row0.remise = (1 - (Row0.totalttcnet / Row0.totalttc)) * 100;
                        Row0.remise2 = 0;
                        Row0.remise3 = 0;
                    }


                        break;

                case "totalttcnet":
                        Row0.totalttcnet = valuedec;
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

                        Row0.remise = (1 - (Row0.totalttcnet / Row0.totalttc)) * 100;
                        Row0.remise2 = 0;
                        Row0.remise3 = 0;
                    }

                    break;

                case "totalhtnet":

                    Row0.totalhtnet = valuedec;

                    // The net TTC is rebuilt from the typed HT net with the tax factor, then the
                    // discount is solved against totalht. Example: totalht 100 and a typed 90 give
                    // remise 10.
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



                default:

                    break;
            }
            // Runs while the flag is still set, so the value changes it makes do not come back
            // into changevaluerow0.
            affectrow0tospinedit();

            }
            catch (Exception ex) { }
            finally { currentcalcrow0 = false; }
            currentcalcrow0 = false;
        }

        /// <summary>
        /// Copies Row0's fields into the strip's SpinEdits. An item is refreshed when its Tag
        /// starts with "lb_" and its SpinEdit's Tag equals the rest of that name. The value comes
        /// from Row0.GetValue for that field name. TextEdits are not touched.
        /// </summary>
        private void affectrow0tospinedit()
        {
            try {

                currentcalcrow0 = true;
                foreach (var cc in layoutItems)
                {
                    if (cc.Tag != null && cc.Tag.ToString().StartsWith("lb_"))
                    {
                        var strv = cc.Tag.ToString().Replace("lb_", "");
                        SpinEdit sp = cc.Content as SpinEdit;
                        if (sp != null && sp.Tag.ToString()== strv)
                        {
                            sp.EditValue = Row0.GetValue(strv); ;

                    }
                }
                }

            }
            catch (Exception ex) { }
            // Cleared after the catch, so a failed copy still lets later SpinEdit changes reach
            // changevaluerow0.
            currentcalcrow0 = false;
        }



        private void bttransfert1_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Asks the view model to transfer this document as "bl".
                MyDataContext.Transfert("bl");

            }
            catch (Exception ex) { }
        }

        private void bttransfert2_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Asks the view model to transfer this document as "facture".
                MyDataContext.Transfert("facture");

            }
            catch (Exception ex) { }
        }
    }
}
