/*
 * Runs the detail-line editing screen of a ticket sales document: a DevExpress grid of Detailvente
 * lines, plus a row of input editors above it that build a draft line, Row0, before it is added.
 * The cticketViewModel passed to the constructor holds the document (Entity), the line list
 * (Listedets) and the product lookup, and this view calls it to add, edit, delete, reorder, print
 * and refresh. Startup follows a fixed order: UserControl_Loaded applies the saved column layout,
 * griddet_Loaded builds or reuses an input editor for the visible columns (initrow0), and the
 * first LayoutUpdated after the grid view is loaded aligns those editors under their columns.
 * Values typed in the grid are recalculated in gridview_ValidateCell and committed through
 * editrowdet in TableView_ValidateRow. Values typed in the draft editors go through
 * changevaluerow0 and reach the list through addrow0, with the shared currentcalcrow0 flag keeping
 * write-backs into the editors from being read as new input.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using DevExpress.Mvvm.ViewModel;
using DevExpress.Xpf.Bars;
using DevExpress.Xpf.Editors;
using DevExpress.Xpf.Grid;
using MahApps.Metro.Controls;
using Microsoft.EntityFrameworkCore;
using Galvalia.ViewModels;
using Galvalia.Localization;
using Galvalia.Model;
using Galvalia.Views.Journal;
using Window = System.Windows.Window;
using MessageBox = DevExpress.Xpf.Core.DXMessageBox;

namespace Galvalia.Views
{
    /// <summary>
    /// Interaction logic for cticketwindowView.xaml
    /// </summary>
    public partial class cticketwindowView : UserControl
    {

        /// <summary>
        /// View model received in the constructor; nearly every action in this view goes through
        /// it. A few key handlers and btdelete_Click read this.DataContext instead and cast it to
        /// cticketViewModel, so they expect the DataContext to hold that same type.
        /// </summary>
        private cticketViewModel MyDataContext; // View Model object handle
        /// <summary>
        /// Set to true in Griddet_LayoutUpdated once the grid view reports IsLoaded; together with
        /// istextboxcreate it gates the one-time placement of the input editors.
        /// </summary>
        private bool isgridloaded;
        /// <summary>
        /// Becomes true after CreateDynamiclayoutitems has run once, so later layout passes do not
        /// reposition the input editors again.
        /// </summary>
        private bool istextboxcreate;
        /// <summary>
        /// Input layout items found or created by initrow0, in grid column order;
        /// affectrow0tospinedit walks this list to push Row0 values into the spin editors. Only
        /// initrow0 adds to it.
        /// </summary>
        private System.Collections.Generic.List<DevExpress.Xpf.LayoutControl.LayoutItem> layoutItems = new System.Collections.Generic.List<DevExpress.Xpf.LayoutControl.LayoutItem>();

        /// <summary>
        /// InitializeComponent has to run before bttransfert is touched, because the named XAML
        /// elements are only assigned during that call.
        /// </summary>
        public cticketwindowView( cticketViewModel MyDataContext)
        {
            try
            {
            

            this.InitializeComponent();
            this.MyDataContext = MyDataContext;
           
            // Hidden rather than Collapsed keeps the button's space in the layout. Example:
            // modetransfertticket 1 hides the button; 0 or any negative value shows it.
            bttransfert.Visibility= (mydbinit.modetransfertticket > 0) ? System.Windows.Visibility.Hidden : System.Windows.Visibility.Visible;
           
            }
            catch(Exception ex)
            {

            }
        }

        /// <summary>
        /// Opens the client history in a new maximized window. The title joins the selected
        /// client's name with the current balance formatted to three decimals.
        /// </summary>
        private void btnHistorique_Click(object sender, RoutedEventArgs e)
        {
            try
            {
            // Both the view model and a selected client are required; otherwise only a message is
            // shown and nothing opens.
            if (MyDataContext== null || MyDataContext.Selectedclient==null)
            {
                MessageBox.Show("Aucun client selectionné");
                return;
            }

                // Myclientid falls back to 0 when it is null; the window shows that client id's
                // history under the combined title.
                ResumeClientWindow resumeclient = new ResumeClientWindow(MyDataContext?.Myclientid ?? 0, $"{MyDataContext?.Selectedclient.nom ?? "(client)"}   /// (Solde Actuel={(MyDataContext?.Selectedclient.solde.ToString("# ##0.000")) ?? "0"})");
                Window window = new Window();
                window.Content = resumeclient;
                window.WindowState = WindowState.Maximized;
                window.Title = "Historique Client";

                mydbinit.Showwindow(window);

            }
            catch (Exception ex)
            {

            }
        }

        /// <summary>
        /// Returns an empty string when a line may be added, otherwise the refusal message. Checks
        /// run in this order: no open document (Isedit false), document already transferred, then a
        /// user carrying the notupdatedocregle restriction on a document with a deposit. Example:
        /// acompte 50 and totalqte 3 with the restriction gives the refusal; acompte 0 passes. Any
        /// exception, for instance from a missing Entity, becomes a generic refusal instead of a
        /// success.
        /// </summary>
        private string verifaddindoc()
        {
            try
            {
                if (MyDataContext.Isedit==false)
                {
                    return "Document Vide";
                }

                if(MyDataContext.Entity.transfere==true) {
                    return "Document transferé";
                }
                // All three conditions must hold together; a document with a deposit but totalqte
                // 0, or a user without the restriction, may still receive lines.
                if ((mydbinit.CurrentUserdroit.notupdatedocregle == true)&&MyDataContext.Entity.acompte>0 && MyDataContext.Entity.totalqte>0)
                {
                    return "Operation Réfusé,Reglement affecté ! ";
                }

                return "";

            }
            catch (Exception ex)
            {
                return "Ajout non autorisé";
            }
        }

        /// <summary>
        /// Same contract as verifaddindoc: an empty string allows the change. It adds the
        /// "updatedocvente" right check before the deposit rule. gridview_RowEditStarting and
        /// txtremise_Click use it to refuse edits before any dialog or grid editor opens.
        /// </summary>
        private string verifupdatedoc()
        {
            try
            {
                if (MyDataContext.Isedit == false)
                {
                    return "Document Vide";
                }

                if (MyDataContext.Entity.transfere == true)
                {
                    return "Document transferé";
                }

                if (MyDataContext.Entity.transfere==true )
                {
                    return "Modification impossible ,ligne bl facturé";
                }

                // The right is looked up by name through mydbinit on each call, so a change of
                // rights applies the next time a row edit starts.
                if (!mydbinit.verifdroitbyname("updatedocvente"))
                {
                    return "Modification non autorisé";
                }
                if ((mydbinit.CurrentUserdroit.notupdatedocregle == true) && MyDataContext.Entity.acompte > 0 && MyDataContext.Entity.totalqte > 0)
                {
                    return "Operation Réfusé,Reglement affecté ! ";
                }

                return "";

            }
            catch (Exception ex)
            {
                return "Modification non autorisé";
            }
        }

        /// <summary>
        /// Attached in initrow0 to both KeyDown and PreviewKeyDown of each generated SpinEdit.
        /// Because the preview pass marks Down and F2 as handled, the bubbling KeyDown subscription
        /// does not run a second time for the same keystroke.
        /// </summary>
        private void Spinedit_KeyDown(object sender, KeyEventArgs e)
        {
            try
            {
                if (e.Key == Key.Down)
                {
                    e.Handled = true;
                    // Down arrow in a draft editor commits the draft line, in the same way as the
                    // add button.
                    addrow0();
                }
                else if (e.Key == Key.F2)
                {
                    e.Handled = true;
                    Search();
                }

            }
            catch (Exception ex)
            {

            }
        }

        /// <summary>
        /// Commits the draft Row0 to the document. It checks the document state, copies the product
        /// chosen in the view model into Row0, and requires a product, a positive quantity and,
        /// unless mydbinit.acceptprix0 is set, a positive prixht, before passing Row0 to addrowdet.
        /// The finally block resets the draft in every case, so a refused draft is discarded too.
        /// Example: qte 0 shows the quantity message, then Row0 is rebuilt with qte 1 and prixht 0.
        /// </summary>
        private void addrow0()
        {
            try
            {
                string mymessage = verifaddindoc();
                if (mymessage != null && mymessage.Length > 0)
                {
                    MessageBox.Show(mymessage);
                    return;
                }
                if (Row0 != null)
                {
                    // The product id comes from the view model's Myproduitid, which the lookup,
                    // reference and code editors set, not from whatever Row0 held before.
                    Row0.produitid = MyDataContext.Myproduitid;
                    if (Row0.produitid==null)
                    {
                        MessageBox.Show("Veuillez selectionner article");
                        return;
                    }

                    if (Row0.qte <= 0)
                    {
                        MessageBox.Show("Qte non Valide");
                        return;
                    }
                    // When acceptprix0 is true any price passes, including zero and negative ones;
                    // when it is false, prixht must be above 0.
                    if (((Row0.prixht <= 0) && (mydbinit.acceptprix0 == false)))
                    {
                        MessageBox.Show("Erreur ,Prix 0");
                        return;
                    }
                    // Row0 is handed over as an object; the next step, focucednewrow in the
                    // finally block, replaces Row0 with a new instance, so the added line and the
                    // next draft are separate objects.
                    MyDataContext.addrowdet(Row0);
                }
                return;
            }
            catch (Exception ex)
            {
                return;
            }
            finally
            {
                // Runs after every return path above as well as after an exception, so focus
                // always goes back to the first product editor.
                focucednewrow();
            }
        }




        private void btaddrow0Click(object sender, RoutedEventArgs e)
        {
            try
            {
                addrow0();

            }
            catch (Exception ex)
            {

            }
        }


        /// <summary>
        /// Decides whether a grid row edit is committed. The edit counts only when focus sits on
        /// the "action" column or inside an in-place editor; otherwise the edit is cancelled and
        /// the draft reset, so leaving a row by clicking elsewhere drops its changes. A committed
        /// row must have qte above 0; it is then passed to editrowdet and the grid data refreshed.
        /// calculstate stays 0 when nothing was committed and becomes 2 after a valid row.
        /// </summary>
        private void TableView_ValidateRow(object sender, GridRowValidationEventArgs e)
        {
            int calculstate = 0;
            Detailvente rr = null;
            try
            {
                try
                {
                    System.Windows.IInputElement myedit = System.Windows.Input.Keyboard.FocusedElement;
                    bool isedit = false;
                    GridColumn colonnecourante = gridview.FocusedColumn;
                    // The focused element is identified by comparing its ToString() text with the
                    // DevExpress in-place editor type name, which matches when ToString is the
                    // default type name.
                    if (((colonnecourante != null && colonnecourante.FieldName == "action") || (myedit!=null && myedit.ToString()== "DevExpress.Xpf.Editors.InplaceBaseEdit")))
                    {
                        isedit = true;
                    }

                    if (isedit==false)
                    {
                        // Both calls are needed: CancelRowEdit leaves edit mode and
                        // CancelRowChanges restores the row's original values.
                        gridview.CancelRowEdit();
                        gridview.CancelRowChanges();
                        focucednewrow();
                        return;
                    }
                }
                catch (Exception ex)
                {

                }

                if (e.Row == null)
                {
                    return;
                }

                 rr = (Detailvente)e.Row;
                // A row with qte 0 or below is marked invalid; gridview_InvalidRowException then
                // turns off the grid's own error handling for it.
                e.IsValid = (rr.qte > 0);
                if (e.IsValid == true)

                {
                    calculstate = 2;
                }
                if (calculstate == 2)
                {
                    MyDataContext.editrowdet(rr);
                    this.griddet.RefreshData();
                }

            }
            catch (Exception ex)
            {

            }
            finally
            {
                // Only a committed row resets the draft here; the cancelled path above already
                // reset it before returning.
                if (calculstate > 0)
                {
                    focucednewrow();
                }
            }
        }
        /// <summary>
        /// Applies a product picked in the search window to the draft. The draft is reset first,
        /// because focucednewrow clears Myproduitid, and doing it afterwards would wipe the
        /// selection. A long is treated as a product code string; any other object must expose
        /// produitid, read through dynamic binding. When a product was resolved, focus moves to a
        /// SpinEdit in the input panel so the quantity can be typed next.
        /// </summary>
        public void setproduct(object prodselected)
        {
            try
            {

               
                focucednewrow();
                if (prodselected is long)
                {
              
                    // The long goes through setproduitbycode as text, the same path a typed
                    // reference takes.
                    MyDataContext.setproduitbycode(((dynamic)prodselected).ToString());
                   
                   
                }
                else
                {
                    // Dynamic access means any object with a produitid member works; an object
                    // without one throws a binder exception, which the catch below absorbs.
                    MyDataContext.setproduitbycode(((dynamic)prodselected).produitid.ToString());
                    
                }
                if (MyDataContext.Myproduitid.HasValue)

                {
                    // Looked up with no name filter, so the SpinEdit returned is the one
                    // TreeHelper.FindChild reaches first inside dynamicInputPanel.
                    var oditor2 = TreeHelper.FindChild<DevExpress.Xpf.Editors.SpinEdit>(this.dynamicInputPanel, null);
                    if (oditor2 != null)
                    {
                        oditor2.Focus();
                    }
                }

            }
            catch (Exception ex)
            {

            }
        }

       

        /// <summary>
        /// Opens the product search window for the document's site, passing this view so it can
        /// reach setproduct. The draft is reset before the window opens, so a cancelled search
        /// leaves an empty draft.
        /// </summary>
        private void Search()
        {
            try
            {
                focucednewrow();

                var w1 = new produitshowView(this, 0, MyDataContext.Mysiteid);
                w1.Closed += new EventHandler(Produitshow_Closed);

                mydbinit.Showwindow(w1);

            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }

        }
        /// <summary>
        /// Only a DialogResult of true applies the selection; closing the window any other way
        /// leaves the draft as Search reset it.
        /// </summary>
        private void Produitshow_Closed(object sender, EventArgs e)
        {
            try
            {
                var ww = sender as produitshowView;
                if (ww.DialogResult == true)
                {
                    setproduct(ww.SelectedProduct);
                }
            }
            catch (Exception ex)
            {

            }
           
        }
        /// <summary>
        /// Single reset point for the draft line, called after adds, committed edits, cancels and
        /// on Escape. Row0 is replaced with qte 1, prixht 0 and an empty description, the
        /// description editor and the view model's product id are cleared, and focus goes to the
        /// first visible product entry: reference, then code, then the lookup.
        /// </summary>
        private void focucednewrow()
        {
            try
            {
              

                // Row0 is replaced before the description editor is cleared because that editor's
                // change handler writes into Row0; in this order the empty description lands on
                // the new draft.
                Row0 = new Detailvente();
                Row0.produitid = null;
                Row0.qte = 1;
                Row0.prixht = 0;
                Row0.description = "";
                txtdescription.EditValue = "";
                MyDataContext.Myproduitid = null;
                // Visibility of the label items lb_reference and lb_code decides where focus goes,
                // so hiding those columns in the column layout changes the entry point.
                if (this.lb_reference.Visibility == System.Windows.Visibility.Visible)
                {
                    this.txtreference.Focus();
                }
                else if (this.lb_code.Visibility == System.Windows.Visibility.Visible)
                {
                    this.txtcode.Focus();
                }
                else
                {
                    this.lookproduct.Focus();
                }

            }
            catch (Exception ex)
            {

            }
        }

        /// <summary>
        /// Keyboard map for the whole screen. Enter moves focus to the next element like Tab.
        /// Ctrl+P prints "etat_bl" and Ctrl+F opens the product search, both only while a document
        /// is open. F2 searches, F5 saves, F1 creates a new "cticket" document and F3 prints
        /// "etat_ticket".
        /// </summary>
        private void view_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            try
            {
                    if (e.Key == Key.Enter)
                {
                    // MoveFocus with Next follows the tab order, so the TabIndex values assigned
                    // in initrow0 decide where Enter goes inside the draft editors.
                    TraversalRequest tRequest = new TraversalRequest(FocusNavigationDirection.Next);
                    UIElement keyboardFocus = Keyboard.FocusedElement as
                                                UIElement;
                    if (keyboardFocus != null)
                    {
                        keyboardFocus.MoveFocus(tRequest);
                    }
                    e.Handled = true;

                }
                else if ((Keyboard.Modifiers & (ModifierKeys.Control)) == (ModifierKeys.Control))
                {
                    // Ctrl shortcuts need an open document; with none, Ctrl keystrokes pass
                    // through untouched.
                    if (MyDataContext.Isedit==true)
                    {
                        // Keyboard.IsKeyDown reads the live key state, so the shortcut matches
                        // whichever key event arrives while P or F is held with Ctrl.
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

                    }
                   
                }
                else if (e.Key == Key.F2)
                {
                    if (MyDataContext.Isedit==true)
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
                    // F5, F1 and F3 go through this.DataContext rather than MyDataContext, and
                    // return early when no DataContext is set.
                    if (this.DataContext == null)
                        return;

                    cticketViewModel vm = this.DataContext as cticketViewModel;
                    vm.Save();
                }

                else if (e.Key == Key.F1)
                {
                    if (this.DataContext == null)
                        return;

                    cticketViewModel vm = this.DataContext as cticketViewModel;
                    vm.CreateDocument("cticket");
                }

                else if (e.Key == Key.F3)
                {
                    if (this.DataContext == null)
                        return;

                    cticketViewModel vm = this.DataContext as cticketViewModel;
                    vm.MyPrint("etat_ticket");
                }
            }
            catch (Exception ex)
            {

            }
        }

        private void lookclient_EditValueChanged(object sender, DevExpress.Xpf.Editors.EditValueChangedEventArgs e)
        {
           

        }
        /// <summary>
        /// Startup steps on first load. loadcolumns runs first so column visibility and order are
        /// settled before anything reads them. Focus goes to the client lookup when no document is
        /// open, otherwise to the draft. The LayoutUpdated subscription drives the one-time editor
        /// placement, and the stock labels and colour button are set from the configuration flags.
        /// </summary>
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
           
            try
            {
                loadcolumns();
                if (MyDataContext.Isedit==false)
                {
                    this.lookclient.Focus();
                }
                else
                {
                   focucednewrow();
                }


                this.griddet.LayoutUpdated += Griddet_LayoutUpdated;
                if (mydbinit.modestock > 0)
                {
                    // The query is not run here; Any, FirstOrDefault and LastOrDefault below each
                    // send their own query, all ordered by typestockid.
                    var stock = (from x in MyDataContext.mycontext.typestocks.AsNoTracking() orderby x.typestockid select x);
                    if (stock.Any())
                    {
                       
                         // The lowest typestockid labels stkd and the highest labels stkn.
                         // Example: ids 1 and 2 give stkd the libelle of 1 and stkn that of 2;
                         // with a single row both labels show the same text.
                         this.stkd.Content = stock.FirstOrDefault().libelle;
                        this.stkn.Content = stock.LastOrDefault().libelle;

                    }
                   
                }
                // Subscribed here rather than in XAML, so description changes are only mirrored
                // into Row0 after the control has loaded.
                this.txtdescription.EditValueChanged += Txtdescription_EditValueChanged;

                // The colour/size button appears only when mydbinit.Istaillecouleur is true.
                this.brupcolor.IsVisible = (mydbinit.Istaillecouleur==true)?true:false;

            }
            catch (Exception ex)
            {

            }

        }


        /// <summary>
        /// F4 inside the draft description box opens the full description editor for Row0, not for
        /// a grid row.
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
            catch (Exception ex)
            {

            }
        }

        /// <summary>
        /// Opens the description dialog in one of two modes. With isrow0 false and a current grid
        /// row, it edits that saved line (its id must have a value) and, on OK, writes description
        /// and descriptiontechnique both into the grid cells and into the object, then refreshes
        /// the row. With isrow0 true it edits the draft Row0 and copies the description into the
        /// draft box. The first MetroWindow in the application becomes the owner, with Topmost set.
        /// </summary>
        private void editdescription(bool isrow0 = false)
        {
            try
            {
                if (!isrow0 && griddet.CurrentItem != null)
                {
                    Detailvente myrow = (Detailvente)griddet.CurrentItem;

                    EditdescriptionView mypop = new EditdescriptionView(myrow, 4, MyDataContext.Entity.cticketid, myrow.id.Value);
                    var w1 = System.Windows.Application.Current.Windows.OfType<MetroWindow>().FirstOrDefault();
                    if (w1 != null)
                    {
                        mypop.Owner = w1;
                        mypop.Topmost = true;
                    }

                    if ((Boolean)mypop.ShowDialog())
                    {

                        DevExpress.Xpf.Grid.GridColumn mycol = griddet.Columns.Where(x => x.FieldName == "description").FirstOrDefault();
                        if (mycol != null)
                        {
                            // Writing through SetCellValue on the focused row handle sends the new
                            // text through the grid's own cell update, not only into the object.
                            griddet.SetCellValue(gridview.FocusedRowHandle, mycol, mypop.txtdescription.Text);
                        }
                        DevExpress.Xpf.Grid.GridColumn mycoll = griddet.Columns.Where(x => x.FieldName == "descriptiontechnique").FirstOrDefault();
                        if (mycoll != null)
                        {
                            griddet.SetCellValue(gridview.FocusedRowHandle, mycoll, mypop.txtdescriptiontechnique.Text);
                        }


                        myrow.description = mypop.txtdescription.Text;
                        myrow.descriptiontechnique = mypop.txtdescriptiontechnique.Text;

                        // The current item and row handle are captured before focucednewrow,
                        // because that call moves focus to the draft editors; they are restored
                        // right after so the edited row stays selected.
                        object selectedrrow = griddet.CurrentItem;
                        int rowindex = gridview.FocusedRowHandle;
                        griddet.RefreshRow(rowindex);
                        focucednewrow();
                        gridview.FocusedRowHandle = rowindex;
                        griddet.CurrentItem = selectedrrow;
                    }

                }
                else if (isrow0)
                {

                    EditdescriptionView mypop = new EditdescriptionView(Row0, 4, MyDataContext.Entity.cticketid, 0);
                    var w1 = System.Windows.Application.Current.Windows.OfType<MetroWindow>().FirstOrDefault();
                    if (w1 != null)
                    {
                        mypop.Owner = w1;
                        mypop.Topmost = true;
                    }
                    if ((Boolean)mypop.ShowDialog())
                    {

                        Row0.description = mypop.txtdescription.Text;
                        Row0.descriptiontechnique = mypop.txtdescriptiontechnique.Text;
                        // Setting the draft box text raises Txtdescription_EditValueChanged, which
                        // writes the same text into Row0.description again, so both stay equal.
                        txtdescription.Text = mypop.txtdescription.Text;

                    }

                }

            }
            catch (Exception ex)
            {

            }
        }

        /// <summary>
        /// Button inside the draft description box; same as pressing F4 there.
        /// </summary>
        private void txtdescription_Button_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                editdescription(true);
            }
            catch (Exception ex)
            {

            }
        }

        /// <summary>
        /// Keeps Row0.description equal to the draft description box; a null value is stored as an
        /// empty string.
        /// </summary>
        private void Txtdescription_EditValueChanged(object sender, DevExpress.Xpf.Editors.EditValueChangedEventArgs e)
        {
            try
            {
                if (e.NewValue != null)
                {
                    string newdescription = e.NewValue.ToString();
                    Row0.description = newdescription;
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

        /// <summary>
        /// Derives the net and TTC fields of a line from totalht, prixttc and qte, applying remise
        /// and then remise2 as successive percentages. Example: totalht 100, remise 10, remise2 5
        /// gives totalhtnet 100 × 0.90 × 0.95 = 85.5. The in modifier only fixes the reference;
        /// writes to the row's fields still reach the caller's object.
        /// </summary>
        private void calculprix(in Detailvente rr, string colname, decimal colvalue)
        {
            try
            {

                rr.totalhtnet = rr.totalht * (Convert.ToDecimal(1.0) - rr.remise / 100) * ((Convert.ToDecimal(1.0) - rr.remise2 / 100));
                // When the edited column is totalttc the typed total is kept; for any other column
                // totalttc is rebuilt as prixttc × qte. Example: prixttc 11.9 and qte 2 give 23.8.
                rr.totalttc = (colname != "totalttc") ? rr.prixttc * rr.qte : rr.totalttc;
                rr.totalttcnet = rr.totalttc * (Convert.ToDecimal(1.0) - rr.remise / 100) * ((Convert.ToDecimal(1.0) - rr.remise2 / 100));
                // prixttcnet uses the same two discount factors as the totals. Example: prixttc
                // 11.9 with remise 10 and remise2 0 gives 10.71.
                rr.prixttcnet = rr.prixttc * (Convert.ToDecimal(1.0) - rr.remise / 100) * ((Convert.ToDecimal(1.0) - rr.remise2 / 100));


            }
            catch (Exception ex)
            {

            }
        }

        /// <summary>
        /// Recalculates a grid line as soon as one cell is validated, keyed by the column's
        /// FieldName. Each case parses the value for the validity test, stores it, and rebuilds the
        /// dependent price fields, mostly ending with calculprix. Columns not listed are left to
        /// the grid unchanged.
        /// </summary>
        private void gridview_ValidateCell(object sender, GridCellValidationEventArgs e)
        {
            try
            {

                bool success = false;
                Detailvente rr = (Detailvente)e.Row;
                decimal result = 0, v1 = 0;

                switch (e.Column.FieldName)
                {
                    case "qte":
                        {

                            success = decimal.TryParse(e.Value.ToString(), out v1);
                            // Quantity must parse and be above 0. Example: qte 3 with prixht 10
                            // gives totalht 30.
                            e.IsValid = success && v1 > 0;
                            result = Convert.ToDecimal(e.Value);
                            rr.qte = result;
                            rr.totalht = rr.qte * rr.prixht;
                            calculprix(in rr, e.Column.FieldName, result);
                        }
                        break;
                    case "prixht":
                        {

                            success = decimal.TryParse(e.Value.ToString(), out v1);
                            e.IsValid = success;
                            result = Convert.ToDecimal(e.Value);
                            rr.prixht = result;
                            rr.totalht = rr.qte * rr.prixht;
                            // prixttc is prixht raised by dc + fodec percent, then by tva percent.
                            // Example: prixht 100, dc 0, fodec 1, tva 19 gives 100 × 1.01 × 1.19 =
                            // 120.19.
                            rr.prixttc = rr.prixht * (Convert.ToDecimal(1.0) + (rr.dc + rr.fodec) / 100) * (Convert.ToDecimal(1.0) + rr.tva / 100);
                            calculprix(in rr, e.Column.FieldName, result);
                        }
                        break;
                    case "remise":
                        {

                            success = decimal.TryParse(e.Value.ToString(), out v1);
                            // Discounts are accepted from 0 to 100 inclusive; calculprix then
                            // applies the new factor to the net fields.
                            e.IsValid = (success && v1 >= 0 && v1 <= 100);
                            result = Convert.ToDecimal(e.Value);
                            rr.remise = result;
                            calculprix(in rr, e.Column.FieldName, result);
                        }
                        break;
                    case "remise2":
                        {

                            success = decimal.TryParse(e.Value.ToString(), out v1);
                            e.IsValid = (success && v1 >= 0 && v1 <= 100);
                            result = Convert.ToDecimal(e.Value);
                            rr.remise2 = result;
                            calculprix(in rr, e.Column.FieldName, result);
                        }
                        break;
                    case "totalht":
                        {

                            success = decimal.TryParse(e.Value.ToString(), out v1);
                            e.IsValid = success;
                            result = Convert.ToDecimal(e.Value);
                            rr.totalht = result;
                            // Typing a line total recomputes the unit price as totalht / qte.
                            // Example: totalht 90 with qte 3 gives prixht 30.
                            rr.prixht = rr.totalht / rr.qte;
                            rr.prixttc = rr.prixht * (Convert.ToDecimal(1.0) + (rr.dc + rr.fodec) / 100) * (Convert.ToDecimal(1.0) + rr.tva / 100);
                            calculprix(in rr, e.Column.FieldName, result);
                        }
                        break;
                    case "prixttc":
                        {

                            success = decimal.TryParse(e.Value.ToString(), out v1);
                            e.IsValid = success;
                            result = Convert.ToDecimal(e.Value);
                            rr.prixttc = result;
                            // The TTC unit price is turned into a total, then the HT side is
                            // obtained by dividing out the same two factors. Example: prixttc 119,
                            // qte 2, dc 0, fodec 0, tva 19 gives totalttc 238, totalht 200 and
                            // prixht 100.
                            rr.totalttc = result * rr.qte;
                            rr.prixttc = rr.totalttc / rr.qte;
                            rr.totalht = (rr.totalttc) / ((Convert.ToDecimal(1.0) + (rr.dc + rr.fodec) / 100) * (Convert.ToDecimal(1.0) + rr.tva / 100));
                            rr.prixht = rr.totalht / rr.qte;
                            calculprix(in rr, e.Column.FieldName, result);
                        }
                        break;
                    case "totalttc":
                        {

                            success = decimal.TryParse(e.Value.ToString(), out v1);
                            e.IsValid = success;
                            result = Convert.ToDecimal(e.Value);
                            rr.totalttc = result;
                            // Same path as prixttc, starting from the total; calculprix then keeps
                            // this typed totalttc because colname is "totalttc".
                            rr.prixttc = rr.totalttc / rr.qte;
                            rr.totalht = (rr.totalttc) / ((Convert.ToDecimal(1.0) + (rr.dc + rr.fodec) / 100) * (Convert.ToDecimal(1.0) + rr.tva / 100));
                            rr.prixht = rr.totalht / rr.qte;
                            calculprix(in rr, e.Column.FieldName, result);
                        }
                        break;
                    case "totalttcnet":
                        {

                            success = decimal.TryParse(e.Value.ToString(), out v1);
                            e.IsValid = success;
                            result = Convert.ToDecimal(e.Value);
                            // Typing a net total derives the discount instead of the gross price.
                            // If the net is above the gross, or the gross is 0, the gross is set
                            // to the net and both discounts are cleared. Otherwise remise becomes
                            // the percentage gap and remise2 is cleared. Example: totalttc 200 and
                            // totalttcnet 150 give remise 25. This case does not call calculprix,
                            // so these values are final.
                            rr.totalttcnet = result;
                            rr.prixttcnet = rr.totalttcnet / rr.qte;
                            rr.totalhtnet = (rr.totalttcnet) / ((Convert.ToDecimal(1.0) + (rr.dc + rr.fodec) / 100) * (Convert.ToDecimal(1.0) + rr.tva / 100));
                            if (rr.totalttc < rr.totalttcnet)
                            {
                                rr.totalttc = rr.totalttcnet;
                                rr.prixttc = rr.totalttcnet / rr.qte;
                                rr.remise = 0;
                                rr.remise2 = 0;
                                rr.totalht = (rr.totalttc) / ((Convert.ToDecimal(1.0) + (rr.dc + rr.fodec) / 100) * (Convert.ToDecimal(1.0) + rr.tva / 100));
                                rr.prixht = rr.totalht / rr.qte;
                            }
                            else if (rr.totalttc == 0)
                            {
                                rr.remise = 0;
                                rr.totalttc = rr.totalttcnet;
                                rr.prixttc = rr.totalttcnet / rr.qte;
                                rr.remise = 0;
                                rr.remise2 = 0;
                                rr.totalht = (rr.totalttc) / ((Convert.ToDecimal(1.0) + (rr.dc + rr.fodec) / 100) * (Convert.ToDecimal(1.0) + rr.tva / 100));
                                rr.prixht = rr.totalht / rr.qte;
                            }
                            else
                            {
                                // Example of this branch: gross 80 and net 60 give (1 − 0.75) ×
                                // 100 = 25.
                                rr.remise = (Convert.ToDecimal(1.0) - (rr.totalttcnet / rr.totalttc)) * 100;
                                rr.remise2 = 0;
                            }
                        }
                        break;
                    case "totalhtnet":
                        {

                            success = decimal.TryParse(e.Value.ToString(), out v1);
                            e.IsValid = success;
                            result = Convert.ToDecimal(e.Value);
                            // HT counterpart of totalttcnet. The TTC net is rebuilt from the HT
                            // net with the dc + fodec and tva factors, then the gross is raised to
                            // the net or a single remise is derived from the gap. Example: totalht
                            // 100 and totalhtnet 80 give remise 20, with remise2 0.
                            rr.totalhtnet = result;
                            rr.totalttcnet = (rr.totalhtnet) * (1 + (rr.dc + rr.fodec) / 100) * (Convert.ToDecimal(1.0) + rr.tva / 100);
                            rr.prixttcnet = rr.totalttcnet / rr.qte;
                            if (rr.totalht < rr.totalhtnet)
                            {
                                rr.totalttc = rr.totalttcnet;
                                rr.prixttc = rr.totalttcnet / rr.qte;
                                rr.remise = 0;
                                rr.remise2 = 0;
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
                            }
                            else
                            {
                                rr.remise = (Convert.ToDecimal(1.0) - (rr.totalhtnet / rr.totalht)) * 100;
                                rr.remise2 = 0;
                            }
                        }
                        break;

                    default: break;
                }



            }
            catch (Exception ex)
            {

            }
        }

        private void PART_code_EditValueChanged(object sender, EditValueChangedEventArgs e)
        {
           
        }

        long? produitid { get; set; }
        /// <summary>
        /// Date of the latest sale found by showjournal, formatted dd/MM/yyyy, or an empty string
        /// when none was found.
        /// </summary>
        private string Mylastdate { get; set; }
        /// <summary>
        /// Unit net price of that latest sale, totalhtnet / qte, or 0 when none was found.
        /// </summary>
        private decimal Mylastventeht { get; set; }
        /// <summary>
        /// Finds the most recent sale of a product to feed the journal text. Ticket lines are
        /// matched on the product only; invoice lines on the product and the given client. The
        /// newest candidate of each is kept, and the later of the two by day, then by higher line
        /// id, provides the date and unit price. A prodid of 0 leaves both outputs empty.
        /// </summary>
        private void showjournal(long prodid, long Myclientid)
        {
            try
            {
                Mylastdate = "";
                Mylastventeht = 0;
                if (prodid == 0)
                    return;
                // The select projects each ticket line into a journalproduit tagged typeid 2; the
                // trailing OrderByDescending and ThenByDescending decide which row FirstOrDefault
                // returns: latest day first, then highest line id.
                var sql1 = (from l1 in mydbinit.mycontext.detctickets.AsNoTracking() join l3 in mydbinit.mycontext.ctickets.AsNoTracking() on l1.cticketid equals l3.cticketid where l1.produitid == prodid orderby l3.cticketdate.Date, l3.cticketid descending select new journalproduit()
                            {
                                docid = l1.detcticketid,
                                qte = l1.qte,
                                qtetrans = l1.qtetrans,
                                transfere = (l1.qte == l1.qtetrans),
                                totalht = l1.totalht,
                                ht = l1.ht,
                                ttc = l1.ttc,
                                remise = l1.remise,
                                totalhtnet = l1.totalhtnet,
                                totalttc = l1.totalttcnet,
                                tva = l1.vtva,
                                date = l3.cticketdate,
                                totalttcnet = l1.totalttcnet,
                                typeid = 2,
                                doclibelle= "BL",
                                doctype="Vente"
                            }).OrderByDescending(x=>x.date.Date).ThenByDescending(x => x.docid).FirstOrDefault();


                // Invoice lines are projected the same way with typeid 3 and ordered by date only
                // before FirstOrDefault takes one.
                var sql2 = (from l1 in mydbinit.mycontext.detcfactures.AsNoTracking() join l3 in mydbinit.mycontext.cfactures.AsNoTracking() on l1.cfactureid equals l3.cfactureid where l1.produitid == prodid && l3.clientid == Myclientid orderby l3.cfacturedate descending select new journalproduit()
                            {
                                docid = l1.detcfactureid,
                                qte = l1.qte,
                                qtetrans = l1.qtetrans,
                                transfere = (l1.qte == l1.qtetrans),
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

                List<journalproduit> journals = new List<journalproduit>();
                if (sql1!=null)
                {
                    journals.Add(sql1);
                }
                    
                if(sql2!=null)
                {
                    journals.Add(sql2);
                }


               // Compares at most two candidates by calendar day; on the same day the higher docid
               // wins, though one id is a ticket line id and the other an invoice line id.
               var dernierjournal= (from x in journals.OrderByDescending(x => x.date.Date).ThenByDescending(x => x.docid) select x).FirstOrDefault();

                if (dernierjournal != null)
                {
                    Mylastdate = dernierjournal.date.ToString("dd/MM/yyyy");
                    // Example: totalhtnet 45 over qte 3 gives a last unit price of 15.
                    Mylastventeht = dernierjournal.totalhtnet / dernierjournal.qte;
                }
            }
            catch (Exception ex)
            {

            }



        }

        /// <summary>
        /// Draft line being built in the input editors. focucednewrow and
        /// lookproduct_EditValueChanged replace it with new instances; addrow0, changevaluerow0,
        /// affectrow0tospinedit and editdescription read or fill it.
        /// </summary>
        Detailvente Row0 { get; set; }

        /// <summary>
        /// Rebuilds the draft when a product is picked in the lookup. The view model fills a new
        /// Row0 from the product id, or from null when the value is empty or not a number. The
        /// draft's reference and code are then mirrored into their editors and its prices pushed
        /// into the spin editors. Any quantity typed before the pick is lost, because Row0 is a new
        /// object.
        /// </summary>
        private void lookproduct_EditValueChanged(object sender, DevExpress.Xpf.Editors.EditValueChangedEventArgs e)
        {
            try
            {
                Row0 = new Detailvente();

                if (e.NewValue != null)
                {
                    // Only values that parse as a long are treated as product ids; anything else
                    // is passed on as null.
                    if(long.TryParse(e.NewValue.ToString(),out long n))
                    MyDataContext.getproduitbyid(n, Row0);
                    else
                        MyDataContext.getproduitbyid(null, Row0);
                }
                else
                {
                    MyDataContext.getproduitbyid(null, Row0);
                }

                if (Row0 != null)
                {
                    this.txtreference.EditValue = Row0.reference;
                    this.txtcode.EditValue = Row0.code;
                }
                else
                {
                    this.txtreference.EditValue = "";
                    this.txtcode.EditValue = "";
                }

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
        /// Deletes the current grid line after three checks: the "deletedocvente" right, the line
        /// not fully transferred, and the user's confirmation. Example: qte 5 and qtetrans 5 is
        /// refused, while qtetrans 3 may be deleted. In size/colour mode it can also delete another
        /// line with the same product.
        /// </summary>
        private void btdelete_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                object mrow = griddet.CurrentItem;
                if (mrow != null)
                {
                    Detailvente row = (Detailvente)mrow;
                    if (!mydbinit.verifdroitbyname("deletedocvente"))
                    {
                        MessageBox.Show("Suppression non autorisé");
                        return;
                    }

                    // A line counts as fully transferred when the two quantities are equal; partly
                    // transferred lines may still be deleted.
                    if(row.qte==row.qtetrans)
                    {
                        MessageBox.Show("Suppression impossible ,bl facturé");
                        return;
                    }


                    if (MessageBox.Show("Confirmation", Galvalia.Localization.ViewResources.Confirmation_Delete_row, MessageBoxButton.YesNo)== MessageBoxResult.No)
                              return;
                    var DataContext = this.DataContext as  cticketViewModel;
                    if (mydbinit.Istaillecouleur)
                    {
                        bool okdeleteall = false;
                        // In size/colour mode, another line with the same product and a different
                        // id is taken as the parent line, and the user is asked whether to delete
                        // it too.
                        var myrowp = DataContext.Listedets.Where(x => x.produitid == row.produitid && x.id != row.id).FirstOrDefault();
                        if (myrowp != null)
                        {
                           if( MessageBox.Show(ViewResources.Confirmation_Caption, "Voulez vous supprimer l'article parent", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
                            {
                                okdeleteall = true;
                            }
                        }

                        if (okdeleteall)
                        {
                            // The second argument carries the parent's product id when the parent
                            // is also to be deleted; 0 means only this line.
                            DataContext.deleterowdet((long)row.id,(long)myrowp.produitid);
                        }
                        else
                        {
                            DataContext.deleterowdet((long)row.id,0);
                        }
                    }

                    else
                    {
                        DataContext.deleterowdet((long)row.id, 0);
                    }
                    

                  
                }

            }
            catch (Exception ex)
            {

            }
        }

        private void mybuttonadd_Click(object sender, RoutedEventArgs e)
        {

        }

        /// <summary>
        /// Moves the focused line one place up in Listedets, renumbers through Rorder(4), and
        /// refocuses it at its new place. The focused row handle is used as the list index, so this
        /// relies on the grid showing Listedets in list order. Example: handle 3 moves the item to
        /// index 2 and focuses handle 2; handle 0 or a negative handle does nothing.
        /// </summary>
        private void btuprow_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (griddet.CurrentItem == null)
                    return;
                var mrow = griddet.CurrentItem;
                int curindex=gridview.FocusedRowHandle;

                if (curindex <= 0)
                    return;

                int previndex = curindex - 1;
                
                MyDataContext.Listedets.Move(curindex, curindex - 1);

                // Rorder receives 4, the same value this view passes to its other document dialogs
                // such as EditdescriptionView, complementcfacture and notedocView.
                MyDataContext.Rorder(4);
                this.griddet.UnselectAll();
                this.griddet.View.FocusedRowHandle = previndex;
                this.griddet.SelectItem(previndex);

                return;
            }
            catch (Exception ex)
            {

            }
        }

      

        /// <summary>
        /// Mirror of btuprow_Click. The last visible row and negative handles are rejected, so Move
        /// always gets a valid next index. Example: with 5 visible rows, handle 4 does nothing and
        /// handle 2 moves to 3.
        /// </summary>
        private void btdownrow_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (griddet.CurrentItem == null)
                    return;

                var mrow = griddet.CurrentItem;
                int curindex = gridview.FocusedRowHandle;
                if (curindex < 0 || curindex >= griddet.VisibleRowCount - 1)
                    return;

                int nextindex = curindex + 1;

                MyDataContext.Listedets.Move(curindex, curindex + 1);

                MyDataContext.Rorder(4);
                this.griddet.UnselectAll();
                this.griddet.View.FocusedRowHandle = nextindex;
                this.griddet.SelectItem(nextindex);

                return;
            }
            catch (Exception ex)
            {

            }
        }
        /// <summary>
        /// Turns off the grid's own error handling when TableView_ValidateRow rejects a row, for
        /// instance a quantity of 0.
        /// </summary>
        private void gridview_InvalidRowException(object sender, DevExpress.Xpf.Grid.InvalidRowExceptionEventArgs e)
        {
            try
            {

                e.Handled = true;
                e.ExceptionMode = DevExpress.Xpf.Grid.ExceptionMode.NoAction;
            }
            catch (Exception ex)
            {

            }
        }

        /// <summary>
        /// Refuses the start of a grid row edit with a message whenever verifupdatedoc returns
        /// text, so no cell editor opens on a locked document.
        /// </summary>
        private void gridview_RowEditStarting(object sender, RowEditStartingEventArgs e)
        {
            try
            {


                string mymessage = verifupdatedoc();
                if (mymessage != null && mymessage.Length > 0)
                {
                    e.Cancel = true;
                    MessageBox.Show(mymessage);
                    return;
                }
            }
            catch (Exception)
            {

                // Unlike the other handlers in this view, exceptions here are rethrown.
                throw;
            }
        }

        private void gridview_InitNewRow(object sender, InitNewRowEventArgs e)
        {

           

        }

        /// <summary>
        /// Refuses a cell change on a transferred document, without the update right, or, for a
        /// user with the notupdatedocregle restriction, when a deposit exists on a document with a
        /// positive quantity.
        /// </summary>
        private void gridview_CellValueChanging(object sender, CellValueChangedEventArgs e)
        {
            try
            {
                if (MyDataContext.Entity.transfere==true)
                {
                    (e.Source as DevExpress.Xpf.Grid.DataViewBase).CancelRowEdit();
                    MessageBox.Show("Modification impossible ,ligne bl facturé");
                    return;
                }

                if (!mydbinit.verifdroitbyname("updatedocvente"))
                {
                    (e.Source as DevExpress.Xpf.Grid.DataViewBase).CancelRowEdit();
                    MessageBox.Show("Modification non autorisé");
                    return;
                }

                if ((mydbinit.CurrentUserdroit.notupdatedocregle == true) && MyDataContext.Entity.acompte > 0 && MyDataContext.Entity.totalqte > 0)
                {
                    (e.Source as DevExpress.Xpf.Grid.DataViewBase).CancelRowEdit();
                    MessageBox.Show("Operation Réfusé,Reglement affecté ! ");
                    return;
                }



            }
            catch (Exception ex)
            {

            }
        }

        /// <summary>
        /// Grid-level keys. F2 searches and F4 edits the current line's description. Any key
        /// pressed with Ctrl held is marked handled, and Ctrl+F also opens the search. Tab,
        /// Shift+Tab, Left, Right and Enter move cell by cell while skipping columns whose TabStop
        /// is false; Escape resets the draft.
        /// </summary>
        private void griddet_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            try
            {

                var grid = (GridControl)sender;
                int step = 0;
    

                if (e.Key == Key.F2)
                {
                    e.Handled = true;
                    Search();
                    return;
                }
                if (e.Key == Key.F4)
                {
                    e.Handled = true;
                    editdescription();
                    return;
                }
                else if ((Keyboard.Modifiers & (ModifierKeys.Control)) == (ModifierKeys.Control))
                {
                        e.Handled = true;
                        if (Keyboard.IsKeyDown(Key.F))
                        {
                            Search();
                        }
                }

                switch (e.Key)
                {
                    case Key.Tab:
                        // Shift+Tab moves backward, plain Tab forward.
                        step = ((Keyboard.Modifiers & (ModifierKeys.Shift)) == ModifierKeys.Shift) ? -1 : 1;
                        break;
                    case Key.Right:
                        step = 1;
                        break;
                    case Key.Enter:
                        step = 1;
                        break;
                    case Key.Left:
                        step = -1;
                        break;
                    case Key.Escape:
                        focucednewrow();
                        return;
                }

                if (step == 0)
                    return;

                GridColumn cc;
                // Moves until it lands on a column with TabStop true, or until a move leaves the
                // column unchanged. Example: with columns A (stop), B (no stop) and C (stop),
                // Right from A passes B and stops on C.
                do
                {
                    cc = grid.CurrentColumn;
                    if (step == 1)
                        grid.View.MoveNextCell();
                    else
                        grid.View.MovePrevCell();
                   
                } while ((grid.CurrentColumn.TabStop == false) && (cc!= grid.CurrentColumn));

             
               
                // Only reached after a navigation key, so other keys still reach the grid.
                e.Handled = true;

            }
            catch (Exception ex)
            {

            }

        }

      

        /// <summary>
        /// Only resets the draft line and its focus.
        /// </summary>
        private void buttonsave_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                focucednewrow();
            }
            catch (Exception ex)
            {

            }
        }
        /// <summary>
        /// Every finished row edit, committed or not, returns focus to the draft editors.
        /// </summary>
        private void gridview_RowEditFinished(object sender, RowEditFinishedEventArgs e)
        {
            try
            {
                focucednewrow();


            }
            catch (Exception ex)
            {

            }
        }

        /// <summary>
        /// Opens the column chooser for this view's Detailvente grid; its Closed handler reapplies
        /// the stored layout through loadcolumns.
        /// </summary>
        private void btconfig_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                ChoixColonneWindow focus = new ChoixColonneWindow("cticketwindowView", "Detailvente", griddet);
                focus.Closed += new EventHandler(Choixcolonne_Closed);
                focus.ShowDialog();
            }
            catch (Exception ex)
            {

            }
        }
     
        /// <summary>
        /// Applies the stored column layout named "cticketwindowView", taken from the first
        /// matching master view. Columns containing "achat" or "marge" are hidden for users without
        /// the "showinfoachat" right. Columns not fixed left or right take visibility, caption and
        /// minimum width from the entry whose libelle equals the FieldName. Visible entries then
        /// get consecutive VisibleIndex values, in ordree order, starting after the left-fixed
        /// columns. Example: with two left-fixed columns, the first configured column gets index 2
        /// and the next 3.
        /// </summary>
        private void loadcolumns()
        {
            try
            {

                var masterview = mydbinit.GetListMasterview("cticketwindowView", MyDataContext.mycontext);
                if (masterview == null || !masterview.Any())
                    return;

                int MyViewid = masterview.FirstOrDefault().masterviewid;
                // mycols stays a query, so each Where(...).FirstOrDefault in the loops below sends
                // its own database query.
                var mycols = MyDataContext.mycontext.masterviewdets.AsNoTracking().Where(x => x.masterviewid == MyViewid).OrderBy(x => x.ordree);

                int currenordre = mycalcul.Count(griddet.Columns.Where(x => x.Fixed == FixedStyle.Left));
                // True when the user lacks the right, because of the negation.
                bool verifdroit = !mydbinit.verifdroitbyname("showinfoachat");
                foreach (DevExpress.Xpf.Grid.GridColumn col in griddet.Columns)
                {
                  
                    if (verifdroit)
                    {
                        // Substring match: any FieldName containing "achat" or "marge", such as a
                        // purchase price or margin column, is hidden and skips the stored
                        // settings.
                        if(col.FieldName.Contains("achat") || col.FieldName.Contains("marge"))
                        {
                            col.Visible = false;
                            continue;
                        }
                    }
                    // Left- and right-fixed columns keep the settings declared in XAML.
                    if (col.Fixed != DevExpress.Xpf.Grid.FixedStyle.Left && col.Fixed != DevExpress.Xpf.Grid.FixedStyle.Right)
                    {
                        var cc = mycols.Where(x => x.libelle==col.FieldName).FirstOrDefault();
                        if (cc != null)
                        {
                            col.Visible = cc.visible;
                            col.Header = cc.caption;
                            col.MinWidth = cc.minlargeur;

                        }
                    }
                }
                foreach(var cc in mycols.Where(x => x.visible==true).OrderBy(x => x.ordree))
                {
                    // Only non-fixed columns are reordered; TabStop from isfocusable here is what
                    // griddet_PreviewKeyDown and initrow0 later read.
                    var mycol = griddet.Columns.Where(x => x.FieldName == cc.libelle && x.Fixed == FixedStyle.None).FirstOrDefault();
                    if(mycol!=null)
                    {
                        mycol.Header = cc.caption;
                        mycol.VisibleIndex = currenordre;
                        mycol.ActualVisibleIndex = currenordre;
                        mycol.MinWidth = cc.minlargeur;
                        mycol.TabStop = cc.isfocusable;
                        mycol.ReadOnly = cc.isreadonly;
                        currenordre++;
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
        /// Opens the margin dialog for the document, only for users with the "showinfoachat" right;
        /// closing it refreshes the header through Cmpp_Closed.
        /// </summary>
        private void txtmarge_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (!mydbinit.verifdroitbyname("showinfoachat"))
                {
                    return;
                }
              

                    var mypop = new infosmarge(MyDataContext.Entity);
                    mypop.Closed += Cmpp_Closed;
                    try
                    {
                        var w1 = System.Windows.Application.Current.Windows.OfType<MetroWindow>().FirstOrDefault();
                        if (w1 != null)
                        {
                            mypop.Owner = w1;


                        }
                    }
                    catch (Exception ex)
                    {

                    }

                    mypop.ShowDialog();
            }
            catch (Exception ex)
            {

            }
        }

        /// <summary>
        /// Opens the document-wide discount dialog once verifupdatedoc allows changes, handing it
        /// the current totals in a dictionary read by getparams. When a percentage discount exists,
        /// the gross TTC is rebuilt as the sum of line totalttc; otherwise the document totalttc is
        /// used. Example: lines of 100 and 50 with remise 10 and a document totalttc of 135 give
        /// myvremisettc 150 − 135 − 0 = 15.
        /// </summary>
        private void txtremise_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                string mymessage = verifupdatedoc();
                if (mymessage != null && mymessage.Length > 0)
                {
                    MessageBox.Show(mymessage);
                    return;
                }
                var docnum = MyDataContext.Entity.cticketnumero;

               
                var myinit = MyDataContext.Entity.totalttc;
                var myinitht=MyDataContext.Entity.totalnetht;
                var myinitp = MyDataContext.Entity.remise;
                var myinitv = MyDataContext.Entity.vremise;
                var totalbrüt = MyDataContext.Entity.totalbrutht;
                decimal myinitbrut = 0;
                // No stamp amount is taken into account here, so myvremisettc is simply gross
                // minus net.
                decimal myinittimbre = 0;
                if (myinitp > 0)
                {
                    myinitbrut = MyDataContext.Listedets.Sum(x => x.totalttc);
                }
                else
                {
                    myinitbrut = myinit;
                }

                decimal myvremisettc = myinitbrut - myinit - myinittimbre;

                // Document type code 4, the same value passed to the other dialogs of this view.
                int typeid = 4;

                masterremise contactpcmm = new masterremise();


                // The view model is built around the dialog window and then set as that window's
                // DataContext, so getparams must run before ShowDialog for the values to be
                // present when it opens.
                masterremiseViewModel contactpcm = new masterremiseViewModel(contactpcmm);
                Dictionary<string, object> mydico = new Dictionary<string, object>();
                mydico.Add("documentid", MyDataContext.Entity.cticketid);
                mydico.Add("Mytitle", " TK N° : " + MyDataContext.Entity.cticketnumero.ToString());
                mydico.Add("Myinitnet", myinit);
                mydico.Add("Myinitbrutnet", myinitbrut);
                mydico.Add("Myinithtnet", myinitht);
                mydico.Add("Myinitpremise", myinitp);
                mydico.Add("Myinitvremise", myinitv);
                mydico.Add("Myvremisettc", myvremisettc);
                mydico.Add("typeid", typeid);
                mydico.Add("Myinittimbre", myinittimbre);
                mydico.Add("Myinitht", totalbrüt);
                contactpcm.getparams(mydico);

            


                    contactpcmm.DataContext = contactpcm;

                    contactpcmm.Closed += Refreshallafter_Closed;

                    contactpcmm.ShowDialog();
            }
            catch (Exception ex)
            {

            }
        }

        /// <summary>
        /// Reloads the document header, then the grid lines, after a dialog that can change both.
        /// </summary>
        private void Refreshallafter_Closed(object sender, EventArgs e)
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
        /// Opens the complementary details dialog for this ticket; closing it refreshes the header.
        /// </summary>
        private void linkcomplement_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                var mypop = new complementcfacture(MyDataContext,4, MyDataContext.Entity.cticketid);
                mypop.Closed += Cmpp_Closed;
                mypop.ShowDialog();
            }
            catch (Exception ex)
            {

            }
        }

        /// <summary>
        /// Shared Closed handler for the complement, margin and note dialogs; it only refreshes the
        /// header through myrefresh, leaving the grid lines as they are.
        /// </summary>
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
        /// Opens the payment window with the amount due, the ticket id, the client and the TTC
        /// total; it needs an open document.
        /// </summary>
        private void linkreglement_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (!MyDataContext.Isedit)
                    return;


                var mypop = new reglementwindow(1, MyDataContext.Entity.netapayer, MyDataContext.Entity.cticketid, MyDataContext.Entity.clientid, MyDataContext.Entity.totalttc, 0, MyDataContext.Entity);
                mypop.Closed += Creg_Closed;
                mypop.ShowDialog();
            }
            catch (Exception ex)
            {

            }
        }

        private void Creg_Closed(object sender, EventArgs e)
        {
            try
            {
                    MyDataContext.myrefresh();
            }
            catch (Exception ex)
            {

            }
        }

        private void linkpiecejoint_Click(object sender, RoutedEventArgs e)
        {
                      
        }

        /// <summary>
        /// Shows the transaction journal of the ctickets table and its detctickets lines for this
        /// ticket id.
        /// </summary>
        private void linkjournal_Click(object sender, RoutedEventArgs e)

        {
            try
            {
                var wpjournal = new journaltransactionbytableView
                {
                    tablename = "ctickets",
                    detailname = "detctickets",
                    keyid = MyDataContext.Entity.cticketid.ToString(),
                    Title = " Journal Transaction BL N° " + MyDataContext.Entity.cticketnumero.ToString()
                };
                wpjournal.ShowDialog();
            }
            catch (Exception ex)
            {

            }
        }

    
        /// <summary>
        /// Opens a new-product tab through the default menu. The tab key is built from the long
        /// date string, so two calls on the same day build the same key.
        /// </summary>
        private void AddProduit()
        {
            try
            {
                ViewModelInitInfo initInfo = new DevExpress.Mvvm.ViewModel.ViewModelInitInfo()
                {
                    UnitOfWorkFactory = null,
                    IsSharedTreeRoot = false
                };
                string viewkey = "produitViewNew" + DateTime.Now.ToLongDateString();
                ProduitViewModel ctt = ProduitViewModel.Create(null, initInfo, viewkey, null, 1, false);
                // The parent handed to the product view model is this view, not the ticket view
                // model.
                ctt.ParentViewModel = this;
                DevAVDbViewModel.DefaultMenu.Adddetail(new TabItem(new produitView(0) { DataContext = ctt }, "Nouveau Produit", viewkey));

    
            
            }
            catch (Exception ex)
            {

            }
        }
        /// <summary>
        /// Opens an existing product in a tab keyed "Produit {id}", so the same product always maps
        /// to the same key.
        /// </summary>
        private void EditProduit(long produitid, string libelle)
        {
            try
            {
                ViewModelInitInfo initInfo = new DevExpress.Mvvm.ViewModel.ViewModelInitInfo()
                {
                    PrimaryKey = produitid,
                    UnitOfWorkFactory = null,
                    IsSharedTreeRoot = false
                };
                string viewkey = string.Format("Produit {0}", produitid);
                ProduitViewModel ctt = ProduitViewModel.Create(null, initInfo, viewkey, null, 1, false);
                ctt.ParentViewModel = this;
                DevAVDbViewModel.DefaultMenu.Showdetail(new TabItem(new produitView(0) { DataContext = ctt }, string.Format("Produit {0}", libelle), viewkey));

            }
            catch (Exception ex)
            {

            }
        }


        /// <summary>
        /// Shows a product's sales history for a document and client. Products missing or with an
        /// id of 0 or less are ignored; the parameters are passed through getparams before the
        /// dialog opens.
        /// </summary>
        public void ShowMyJournal(Galvalia.Model.produitsview prod,long docid,long clientid,int typeid)
        {
            try
            {
                if (prod == null)
                    return;

                if (prod.produitid <= 0)
                    return;

              
                historiqueproduitView mypopup = new historiqueproduitView(null);

                Dictionary<string, object> contactpcm = new Dictionary<string, object>();
              
                contactpcm.Add("documentid", docid);
                contactpcm.Add("typeid", typeid);
                contactpcm.Add("Mytitle","Historique Vente : "+prod.produitlibelle);
                contactpcm.Add("prodid", prod.produitid);
                contactpcm.Add("clientid", clientid);
                mypopup.getparams(contactpcm);
                mypopup.ShowDialog();
            }
            catch (Exception ex)
            {

            }
        }

        /// <summary>
        /// Context-menu dispatcher keyed on the item's Tag: "0" description, "1" new product, "2"
        /// edit product, "3" history, "4" delete, "5" line popup, "6" size/colour edit. The current
        /// line's product is looked up before the switch; cases 2 and 3 stop when it was not found.
        /// An unknown tag does nothing.
        /// </summary>
        private void BarButtonItem_ItemClick(object sender, ItemClickEventArgs e)
        {
            try
            {
                object cobj= e.Item.Tag;
                if (cobj == null)
                    return;
                long prodid = 0;
                Galvalia.Model.produitsview prodview = null;
                try
                {
                    var row = griddet.CurrentItem as  Detailvente;
                    if(row!=null)
                    {
                        if (row.produitid != null)
                        {
                            prodid = (long)row.produitid;
                            prodview = MyDataContext.LookUpproduits.Where(x => x.produitid == prodid).FirstOrDefault();
                        }
                    }

                }
                catch (Exception ex)
                {

                }


                string cstate = cobj.ToString();
                switch (cstate)
                {
                    case "0":
                        editdescription(false);
                        break;
                    case "1":
                        AddProduit();
                        break;
                    case "2":
                        if (prodview == null)
                            return;

                         EditProduit(prodview.produitid,prodview.produitlibelle);

                        break;

                    case "3":
                        if (prodview == null)
                            return;
                        // History is requested with typeid 2, the type this view's journal query
                        // also gives ticket lines.
                        ShowMyJournal(prodview, MyDataContext.Entity.cticketid, MyDataContext.Entity.clientid, 2);
                        break;
                    case "4":
                        // btdelete_Click does not read its arguments, so a null event argument is
                        // accepted.
                        btdelete_Click(sender, null);
                        break;
                    case "5":
                        object mrow = griddet.CurrentItem;
                        if (mrow != null)
                        {
                            Detailvente row = (Detailvente)mrow;
                            
                                // Fully transferred lines cannot be opened in the line popup;
                                // partly transferred ones can.
                                if (row.qte == row.qtetrans)
                                {
                                    MessageBox.Show("Modification impossible ,bl facturé");
                                    return;
                                }

                            
                            (mycticket.DataContext as cticketViewModel).editBuPipup(row);

                        }
                        break;
                    case "6":
                        editdetcolor();
                        break;
                }
                return;
            }
            catch (Exception ex)
            {

            }
        }

        /// <summary>
        /// Opens the size/colour editor for the current line's product and colour, not on the
        /// new-item row and only in size/colour mode. All lines sharing that product and colour are
        /// passed in, and iseditcolor is set before the window is shown. Closing it reloads the
        /// header and lines through Me_Closed.
        /// </summary>
        private void editdetcolor()
        {
            try
            {
                if (mydbinit.Istaillecouleur && !isnewrow())
                {
                    var mrow = griddet.CurrentItem;
                    if (mrow != null)
                    {
                        Detailvente row = (Detailvente)mrow;

                        var detlist = MyDataContext.Listedets.Where(x => x.produitid == row.produitid && x.couleurlibelle == row.couleurlibelle).ToList();
                        var prodview= MyDataContext.LookUpproduits.Where(x => x.produitid == row.produitid).FirstOrDefault();
                        editmultiple detail_window = new editmultiple(MyDataContext.Entity.cticketdate, 4, (long)row.produitid, MyDataContext.Entity.cticketid, false, true, MyDataContext.Entity.siteid, null, 0,prodview, true, new ObservableCollection<object>(detlist));

                        detail_window.Closed += Me_Closed;
                        detail_window.iseditcolor = true;

                        mydbinit.Showwindow(detail_window);
                    }

                }
            }
            catch (Exception ex)
            {

            }
        }

        private void btprint1_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Prints with report key "1"; btprint2_Click uses "etat_ticket".
                MyDataContext.MyPrint("1");
            }
            catch (Exception ex)
            {

            }
        }

        private void btprint2_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                MyDataContext.MyPrint("etat_ticket");
            }
            catch (Exception ex)
            {

            }
        }

        /// <summary>
        /// A row started in the grid's new-item row gets qte 1, which already passes the qte &gt; 0
        /// rule in TableView_ValidateRow.
        /// </summary>
        private void gridview_AddingNewRow(object sender, System.ComponentModel.AddingNewEventArgs e)
        {
            try
            {
                e.NewObject = new Detailvente() { qte=1};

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
            {

            }
        }

        private void btfonction2_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                MyDataContext.SendEmail();
            }
            catch (Exception ex)
            {

            }
        }

        private void btfonction3_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                MyDataContext.Updateprix();
            }
            catch (Exception ex)
            {

            }
        }

        /// <summary>
        /// Fills the journal line shown under the grid. With isadd true it uses the view model's
        /// SelectedProduct. With false it uses the product of the current grid line, outside the
        /// new-item row, and stores it as SelectedProduct. The text lists the label, sale HT and
        /// TTC prices, plus the last sale price and date when showjournal found one with a price
        /// above 0.
        /// </summary>
        private void settxtjournal(bool isadd)
        {
            try
            {
                if(isadd) {

                    if (MyDataContext.SelectedProduct != null)
                    {

                        var prod = MyDataContext.SelectedProduct;
                        showjournal(prod.produitid, MyDataContext.Myclientid);
                        string dernier = "";
                        if (Mylastventeht > 0 && !string.IsNullOrEmpty(Mylastdate))
                        {

                            // Example: a last unit price of 9.5 prints "Dernier VenteHT 9.500"
                            // followed by Mylastdate.
                            dernier = string.Format("Dernier VenteHT {0}  Le {1}", Mylastventeht.ToString("0.000"), Mylastdate);

                        }

                        txtjournal.Text = string.Format("{0}   PrixHT {1} PrixTTC {2}  {3}", prod.produitlibelle, prod.ht_vente.ToString("0.000"), prod.ttc_vente.ToString("0.000"), dernier);
                    }
                    else
                    {
                        txtjournal.Text = "";

                    }

                    return;
                }
                if (griddet.CurrentItem!=null && griddet.View.FocusedRowHandle != DataControlBase.NewItemRowHandle)
                {
                    txtjournal.Text = "";
                    var rr = griddet.CurrentItem as Detailvente;
                    if (rr == null)
                        return;

                    var prod = MyDataContext.LookUpproduits.Where(x => x.produitid == rr.produitid).FirstOrDefault();

                    if (prod != null)
                    {
                        // Side effect: moving through the grid changes the view model's
                        // SelectedProduct.
                        MyDataContext.SelectedProduct = prod;

                    }
                    else
                    {
                        txtjournal.Text = "";
                        return;
                    }
                        if (MyDataContext.SelectedProduct != null)
                    {

                        var prod1 = MyDataContext.SelectedProduct;
                        showjournal(prod1.produitid, MyDataContext.Myclientid);
                        string dernier = "";
                        if (Mylastventeht > 0 && !string.IsNullOrEmpty(Mylastdate))
                        {

                            dernier = string.Format("Dernier VenteHT {0}  Le {1}", Mylastventeht.ToString("0.000"), Mylastdate);

                        }

                        txtjournal.Text = string.Format("{0}   PrixHT {1} PrixTTC {2}  {3}", prod1.produitlibelle, prod1.ht_vente.ToString("0.000"), prod1.ttc_vente.ToString("0.000"), dernier);
                    }
                    else
                    {
                        txtjournal.Text = "";
                       
                    }
                }

            }
            catch (Exception ex)
            {

            }
        }

        /// <summary>
        /// Rebuilds the journal line for the newly current grid line.
        /// </summary>
        private void griddet_CurrentItemChanged(object sender, CurrentItemChangedEventArgs e)
        {
            try
            {
                settxtjournal(false);

            }
            catch (Exception ex)
            {

            }
        }

        /// <summary>
        /// Closed handler for the size/colour windows; reloads the header and then the lines, since
        /// those windows can change several lines.
        /// </summary>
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
        /// Builds the input editors once the grid is loaded, then resets the draft when a document
        /// is open.
        /// </summary>
        private void griddet_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {

                initrow0();
                if(MyDataContext.Isedit)
                    focucednewrow();

            }
            catch (Exception ex)
            {

            }
        }

        /// <summary>
        /// Builds the draft input row in column order. Every visible column except "ordre" and
        /// those starting with "action" is handled in VisibleIndex order. A layout item already
        /// named "lb_&lt;field&gt;" is moved to the end of the panel so panel order follows column
        /// order; otherwise a new item is created with a SpinEdit for decimal or spin columns and a
        /// TextEdit otherwise. Example: qte (stop), prixht (stop) and totalht (no stop) get
        /// TabIndex 4, 5 and −1, and the add button 6.
        /// </summary>
        private void initrow0()
        {
            try
            {


                // Tab indexes of the generated editors start at 4.
                int currentindex = 4;
                foreach (DevExpress.Xpf.Grid.GridColumn grcol in griddet.Columns.Where(x => x.Visible == true && x.FieldName != "ordre" && !x.FieldName.StartsWith("action")).OrderBy(x => x.VisibleIndex))
                {
                    string lbname = "lb_" + grcol.FieldName;
                    var layoutitem = TreeHelper.FindChild<DevExpress.Xpf.LayoutControl.LayoutItem>(dynamicInputPanel, lbname);

                    if (layoutitem != null)
                    {
                        layoutItems.Add(layoutitem);
                        // Removing then re-adding an existing item moves it to the end of the
                        // panel's children.
                        dynamicInputPanel.Children.Remove(layoutitem);
                        dynamicInputPanel.Children.Add(layoutitem);

                    }
                    else
                    {
                        
                        DevExpress.Xpf.LayoutControl.LayoutItem layout = new DevExpress.Xpf.LayoutControl.LayoutItem
                        {
                            LabelPosition = DevExpress.Xpf.LayoutControl.LayoutItemLabelPosition.Top,
                            Label = grcol.Header.ToString() != "" ? grcol.Header : "   ",
                            Tag = lbname,
                            Name = lbname,
                            FontWeight = FontWeights.DemiBold,
                            HorizontalContentAlignment = HorizontalAlignment.Center,
                            LabelHorizontalAlignment = HorizontalAlignment.Center

                        };
                        // Create a dynamic editor bound to the column field
                        var editsettings =grcol.EditSettings;

                        // A spin editor is used when the column's type is Decimal or its edit
                        // settings are spin settings; anything else gets a plain text editor.
                        if (((grcol.FieldType.Name == "Decimal") || (editsettings != null && editsettings as DevExpress.Xpf.Editors.Settings.SpinEditSettings != null)))
                        {

                            DevExpress.Xpf.Editors.SpinEdit textEdit = new DevExpress.Xpf.Editors.SpinEdit
                            {
                                IsReadOnly = (grcol.AllowEditing == DevExpress.Utils.DefaultBoolean.True) ? false : true,
                                DisplayFormatString =
                            grcol.ActualEditSettings.DisplayFormat,
                                AllowSpin = false,
                                SelectAllOnMouseUp = true,
                                SelectAllOnGotFocus = true,
                                HorizontalAlignment = HorizontalAlignment.Stretch,
                                Tag = grcol.FieldName,
                                Name = "spin_"+grcol.FieldName,
                                ValidateOnEnterKeyPressed=true,
                              
                                ValidateOnTextInput=false,
                            };
                            // Value changes flow to changevaluerow0 through
                            // Spinedit_EditValueChanged; the Tag holds the field name that handler
                            // reads.
                            textEdit.EditValueChanged += new EditValueChangedEventHandler(Spinedit_EditValueChanged);
                            textEdit.KeyDown += new KeyEventHandler(Spinedit_KeyDown);
                            textEdit.PreviewKeyDown += new KeyEventHandler(Spinedit_KeyDown);
                            // Width follows the grid column's ActualWidth through a binding, so
                            // the editor resizes with its column.
                            textEdit.SetBinding(FrameworkElement.WidthProperty, new Binding("ActualWidth") { Source = grcol });
                            // Text is bound to DataRow.<field> on the editor's inherited
                            // DataContext.
                            Binding binding = new Binding("DataRow." + grcol.FieldName);

                            textEdit.SetBinding(DevExpress.Xpf.Editors.TextEditBase.TextProperty, binding);

                            // Add the editor to the layout
                            layout.Content = textEdit;
                            // Columns that are not tab stops get −1 and keep the shared counter
                            // unchanged.
                            textEdit.TabIndex = (grcol.TabStop==true)? currentindex : -1;
                        }
                        else
                        {
                            DevExpress.Xpf.Editors.TextEdit textEdit = new DevExpress.Xpf.Editors.TextEdit
                            {
                                IsReadOnly = (grcol.AllowEditing == DevExpress.Utils.DefaultBoolean.True) ? false : true,
                                Tag = grcol.FieldName,
                                Name = "text_" + grcol.FieldName,

                            };

                            textEdit.SetBinding(FrameworkElement.WidthProperty, new Binding("ActualWidth") { Source = grcol });
                            Binding binding = new Binding("DataRow." + grcol.FieldName);

                            textEdit.SetBinding(DevExpress.Xpf.Editors.TextEditBase.TextProperty, binding);

                            // Add the editor to the layout
                            layout.Content = textEdit;
                            textEdit.TabIndex = (grcol.TabStop == true) ? currentindex : -1;
                        }

                        layoutItems.Add(layout);
                        dynamicInputPanel.Children.Add(layout);

                        {
                            // Only newly created tab-stop editors advance the counter; reused XAML
                            // items do not.
                            if (grcol.TabStop == true)
                            {
                                currentindex++;
                            }
                        }



                    }

                }
                this.btaddrow0.TabIndex = currentindex;
                // A WPF element can have only one parent, so the add button is removed from
                // lgjournal before being added to the input panel.
                this.lgjournal.Children.Remove(this.btaddrow0);
                this.dynamicInputPanel.Children.Add(this.btaddrow0);
            }
            catch (Exception ex)
            {

            }
        }
        /// <summary>
        /// Turns a typed spin value into a draft recalculation. Changes made while currentcalcrow0
        /// is set come from code and are ignored. The field name comes from the editor's Tag, and
        /// an empty value is skipped. A value that does not parse leaves fieldvalue at 0, and that
        /// 0 is applied.
        /// </summary>
        private void Spinedit_EditValueChanged(object sender, DevExpress.Xpf.Editors.EditValueChangedEventArgs e)
        {
            try
            {

                if (currentcalcrow0)
                    return;

                DevExpress.Xpf.Editors.SpinEdit spedit = (DevExpress.Xpf.Editors.SpinEdit)sender;
                if (spedit == null)
                {
                    return;
                }

                object fieldname = spedit.Tag;
                if (fieldname != null)
                {
                    fieldname = fieldname.ToString();
                }
                decimal fieldvalue = 0;

                if (e.NewValue != null && e.NewValue.ToString() != "")
                {
                    decimal.TryParse(e.NewValue.ToString(), out fieldvalue);
                    changevaluerow0(fieldname.ToString(), fieldvalue);

                }
            }
            catch (Exception ex)
            {

            }
        }
        /// <summary>
        /// Reentrancy guard shared by changevaluerow0 and affectrow0tospinedit; while set, spin
        /// value changes are not fed back into the calculation.
        /// </summary>
        bool currentcalcrow0;
        /// <summary>
        /// Runs on every layout pass but acts once: after the grid view reports loaded, the editors
        /// are placed under their columns and the draft is reset. Later passes only find both flags
        /// already set.
        /// </summary>
        private void Griddet_LayoutUpdated(object sender, EventArgs e)
        {
            try
            {
                if(gridview.IsLoaded)
                {
                    isgridloaded = true;
                }
                               
                
                    if (isgridloaded && istextboxcreate == false)
                    {

                        CreateDynamiclayoutitems();
                    istextboxcreate = true;
                    if (MyDataContext.Isedit)
                        focucednewrow();

                }
                
            }
            catch (Exception ex)
            {

            }
        }

        /// <summary>
        /// Places the input items on a horizontal line matching the grid columns. Items of hidden
        /// columns are collapsed. Visible columns, except "ordre", are laid out left to right from
        /// x = 50, each item one pixel narrower than its column. The "action" column's slot holds
        /// the add button. Example: widths 80 and 120 put the first item at 50 with width 79 and
        /// the second at 130 with width 119.
        /// </summary>
        private void CreateDynamiclayoutitems()
        {
            try
            {

                double cleft = 50;

                foreach (DevExpress.Xpf.Grid.GridColumn grcol in griddet.Columns.Where(x => x.Visible == false))
                {
                    
                        string lbname = "lb_" + grcol.FieldName;
                        var layoutitem = TreeHelper.FindChild<DevExpress.Xpf.LayoutControl.LayoutItem>(dynamicInputPanel, lbname);
                    if (layoutitem != null)
                    {
                        layoutitem.Visibility = Visibility.Collapsed;
                    }
                }

                foreach (DevExpress.Xpf.Grid.GridColumn grcol in griddet.Columns.Where(x => x.Visible == true && x.FieldName != "ordre").OrderBy(x => x.VisibleIndex))
                {
                    if (grcol.FieldName == "action")
                    {
                        var myw = grcol.ActualWidth;
                        this.btaddrow0.Width = myw;
                        // Positions are set through the Canvas.Left attached value; cleft advances
                        // by the full column width, leaving the one-pixel gap between items.
                        Canvas.SetLeft(this.btaddrow0, cleft);
                        cleft += grcol.ActualWidth;
                    }
                    else
                    {
                        string lbname = "lb_" + grcol.FieldName;
                        var layoutitem = TreeHelper.FindChild<DevExpress.Xpf.LayoutControl.LayoutItem>(dynamicInputPanel, lbname);
                        if (layoutitem != null)
                        {
                            var w = grcol.ActualWidth;

                            layoutitem.Margin = new Thickness(0, 0, 0, 0);
                            layoutitem.Width = (w - 1);
                            layoutitem.MinWidth = layoutitem.Width;
                            Canvas.SetLeft(layoutitem, cleft);
                            cleft += grcol.ActualWidth;
                        }

                    }

                }

            }
            catch (Exception ex)
            {

            }
        }

      


        private void bteditprod_Click(object sender, RoutedEventArgs e)
        {

        }

        /// <summary>
        /// Cancels the current grid edit. When an existing line was being edited the lines are
        /// reloaded, then focus moves to the "reference" cell of the new-item row and the chosen
        /// product is cleared.
        /// </summary>
        private void btcancelClick(object sender, RoutedEventArgs e)
        {
            try
            {
                int FocusRow1 = gridview.FocusedRowHandle;
                gridview.CancelRowEdit();
                gridview.CancelRowChanges();
                if (FocusRow1 != DataControlBase.NewItemRowHandle)
                {
                    MyDataContext.remplirgriddet();
                }
                int oindex = DataControlBase.NewItemRowHandle;
                DevExpress.Xpf.Grid.GridColumn colref = griddet.Columns["reference"];
                griddet.CurrentColumn = colref;
                gridview.GetCellElementByRowHandleAndColumn(oindex, colref);
                gridview.FocusedRowHandle = oindex;

                MyDataContext.Myproduitid = null;

            }
            catch (Exception ex)
            {

            }

        }

        /// <summary>
        /// On the new-item row this asks the view to add a new row; on any other row it only moves
        /// focus to the new-item row.
        /// </summary>
        private void btaddrowClick(object sender, RoutedEventArgs e)
        {
            try
            {
                if (gridview.FocusedRowHandle == DataControlBase.NewItemRowHandle)
                {
                    gridview.AddNewRow();
                }
                else
                {
                    gridview.FocusedRowHandle = DataControlBase.NewItemRowHandle;
                }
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
        /// Shows the journal for the draft's product when one is chosen, otherwise for the current
        /// grid line's product outside the new-item row. It uses the view model's ShowMyJournal,
        /// not the method of the same name in this view.
        /// </summary>
        private void btshowjournal_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (MyDataContext.Myproduitid!=null)
                {
                    MyDataContext.ShowMyJournal(MyDataContext.Myproduitid);
                }
               else if (griddet.CurrentItem != null && griddet.View.FocusedRowHandle != DataControlBase.NewItemRowHandle)
                {
                    txtjournal.Text = "";
                    var rr = griddet.CurrentItem as Detailvente;
                    if (rr == null)
                        return;

                    MyDataContext.ShowMyJournal(rr.produitid);
                }

            }
            catch (Exception ex)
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
        /// Opens the note dialog for this ticket, owned by the first MetroWindow; closing it
        /// refreshes the header.
        /// </summary>
        private void linknote_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                var mypop = new notedocView(MyDataContext, 4, MyDataContext.Entity.cticketid);
                mypop.Closed += Cmpp_Closed;
                try
                {
                    var w1 = System.Windows.Application.Current.Windows.OfType<MetroWindow>().FirstOrDefault();
                    if (w1 != null)
                    {
                        mypop.Owner = w1;


                    }
                }
                catch (Exception ex)
                {

                }

                mypop.ShowDialog();
            }
            catch (Exception ex)
            {

            }
        }

        /// <summary>
        /// True only while the grid's new-item row has focus; false on any exception.
        /// </summary>
        private bool isnewrow()
        {
            try
            {
                if(gridview.FocusedRowHandle== DataControlBase.NewItemRowHandle)
                {
                    return true;
                }
                return  false;
            }
            catch (Exception ex)
            {
               
            }
            return false;   
         }
        /// <summary>
        /// In size/colour mode, a double click on a saved line opens the size/colour editor for its
        /// whole product, modally; editdetcolor instead limits it to one colour.
        /// </summary>
        private void griddet_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            try
            {
                if(mydbinit.Istaillecouleur && !isnewrow())
                {
                    object mrow = griddet.CurrentItem;
                    if (mrow != null)
                    {
                        Detailvente row = (Detailvente)mrow;
                        var prod = MyDataContext.LookUpproduits.Where(x => x.produitid ==(long)row.produitid).FirstOrDefault();
                        editmultiple detail_window = new editmultiple(MyDataContext.Entity.cticketdate, 4, (long)row.produitid, MyDataContext.Entity.cticketid, false,true,MyDataContext. Entity.siteid,null,0,prod);

                        detail_window.Closed += Me_Closed;

                        detail_window. ShowDialog();

                    }
                    return;
                }
            }
            catch (Exception ex)
            {

            }
        }

        /// <summary>
        /// Opens the client information dialog for the open ticket; on close the view model reloads
        /// through reload().
        /// </summary>
        private void updateinfoclient()
        {
            try
            {
                if (!MyDataContext.Isedit)
                    return;
                var mypop = new infosclient(MyDataContext, 4, MyDataContext.Entity.cticketid);
                mypop.Closed += Wpinfoclt_Closed;
                try
                {
                    var w1 = System.Windows.Application.Current.Windows.OfType<MetroWindow>().FirstOrDefault();
                    if (w1 != null)
                    {
                        mypop.Owner = w1;


                    }
                }
                catch (Exception ex)
                {

                }

                mypop.ShowDialog();
            }
            catch (Exception ex)
            {

            }
        }

        private void Wpinfoclt_Closed(object sender, EventArgs e)
        {
            try
            {
                MyDataContext.reload();
            }
            catch (Exception ex)
            {

            }
        }

        private void txtraison_KeyDown(object sender, KeyEventArgs e)
        {
            try
            {
                // F12 in the client name box opens the client information dialog.
                if (Keyboard.IsKeyDown(Key.F12))
                {
                    e.Handled = true;
                    updateinfoclient();
                }
            }
            catch (Exception ex)
            {

            }
        }

        private void txtraison_Button_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                updateinfoclient();
            }
            catch (Exception ex)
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
        /// Resolves the draft product from a typed reference; an empty or null reference clears the
        /// chosen product.
        /// </summary>
        private void txtreference_EditValueChanged(object sender, DevExpress.Xpf.Editors.EditValueChangedEventArgs e)
        {
            try
            {
                if (e.NewValue != null)
                {
                    string Myref = e.NewValue.ToString();
                    if (!string.IsNullOrEmpty(Myref))
                    {
                        MyDataContext.setproduitbycode(Myref);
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
            {

            }
        }

        /// <summary>
        /// Recalculates the draft Row0 after one of its editors changes, using the same formulas as
        /// gridview_ValidateCell plus the remise3 and prixttcnet cases. The guard flag is raised
        /// for the whole recalculation and write-back, so values pushed into the spin editors are
        /// not treated as new input; finally clears it even after an exception.
        /// </summary>
        private void changevaluerow0(string FieldName,decimal FieldValue)
        {
            try
            {
                if (Row0 == null)
                {
                    return;
                }

                currentcalcrow0 = true;


                if(FieldName=="qte")
                {
                    decimal c1 = FieldValue;
                    Row0.qte = c1;
                    // Example: qte 4 with prixht 2.5 gives totalht 10 before calculprix derives
                    // the net fields.
                    Row0.totalht = Row0.qte * Row0.prixht;
                    calculprix(Row0, FieldName, c1);

                }
                else if(FieldName=="prixht")
                {
                    decimal c1 = FieldValue;
                    Row0.prixht = c1;
                    Row0.totalht = Row0.qte * Row0.prixht;
                    Row0.prixttc = Row0.prixht * (Convert.ToDecimal(1.0) + (Row0.dc + Row0.fodec) / 100) * (Convert.ToDecimal(1.0) + Row0.tva / 100);
                    calculprix(Row0, FieldName, c1);
                }
                else if (FieldName == "remise")
                {
                    decimal c1 = FieldValue;
                    Row0.remise = c1;
                    
                    calculprix(Row0, FieldName, c1);
                }
                else if (FieldName == "remise2")
                {
                    decimal c1 = FieldValue;
                    Row0.remise2 = c1;

                    calculprix(Row0, FieldName, c1);
                }
                else if (FieldName == "remise3")
                {
                    decimal c1 = FieldValue;
                    // remise3 is stored on the draft, then calculprix runs with the current remise
                    // and remise2.
                    Row0.remise3 = c1;

                    calculprix(Row0, FieldName, c1);
                }
                else if (FieldName == "totalht")
                {
                    decimal c1 = FieldValue;
                    Row0.totalht = c1;
                    Row0.prixht = Row0.totalht / Row0.qte;
                    Row0.prixttc = Row0.prixht * (Convert.ToDecimal(1) + (Row0.dc + Row0.fodec) / 100) * (Convert.ToDecimal(1) + Row0.tva / 100);
                    calculprix(Row0, FieldName, c1);
                }
                else if(FieldName=="prixttc")
                {
                    decimal c1 = FieldValue;
                    Row0.prixttc = c1;
                    Row0.totalttc = c1 * Row0.qte;
                    Row0.prixttc = Row0.totalttc / Row0.qte;
                    Row0.totalht = (Row0.totalttc) / ((Convert.ToDecimal(1.0) + (Row0.dc + Row0.fodec) / 100) * (Convert.ToDecimal(1.0) + Row0.tva / 100));
                    Row0.prixht = Row0.totalht / Row0.qte;
                    calculprix(Row0, FieldName, c1);

                }
                else if (FieldName == "totalttc")
                {
                    decimal c1 = FieldValue;
                    Row0.totalttc = c1;
                    Row0.prixttc = Row0.totalttc / Row0.qte;
                    Row0.totalht = (Row0.totalttc) / ((Convert.ToDecimal(1.0) + (Row0.dc + Row0.fodec) / 100) * (Convert.ToDecimal(1.0) + Row0.tva / 100));
                    Row0.prixht = Row0.totalht / Row0.qte;
                    calculprix(Row0, FieldName, c1);
                }
                else if (FieldName == "prixttcnet")
                {
                    decimal c1 = FieldValue;
                    Row0.prixttcnet = c1;
                    // Typing a net unit TTC price rebuilds the net totals, then the gross or
                    // discount as in the totalttcnet case. Example: totalttc 200, qte 2 and
                    // prixttcnet 90 give totalttcnet 180 and remise 10.
                    Row0.totalttcnet = c1* Row0.qte;
                    Row0.totalhtnet = (Row0.totalttcnet) / ((Convert.ToDecimal(1.0) + (Row0.dc + Row0.fodec) / 100) * (Convert.ToDecimal(1.0) + Row0.tva / 100));

                    if (Row0.totalttc < Row0.totalttcnet)
                    {
                        Row0.totalttc = Row0.totalttcnet;
                        Row0.prixttc = Row0.totalttcnet / Row0.qte;
                        Row0.remise = 0;
                        Row0.remise2 = 0;
                        Row0.remise3 = 0;
                        Row0.totalht = (Row0.totalttc) / ((Convert.ToDecimal(1.0) + (Row0.dc + Row0.fodec) / 100) * (Convert.ToDecimal(1.0) + Row0.tva / 100));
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
                        Row0.totalht = (Row0.totalttc) / ((Convert.ToDecimal(1.0) + (Row0.dc + Row0.fodec) / 100) * (Convert.ToDecimal(1.0) + Row0.tva / 100));
                        Row0.prixht = Row0.totalht / Row0.qte;
                    }
                    else
                    {
                        Row0.remise = (Convert.ToDecimal(1.0) - (Row0.totalttcnet / Row0.totalttc)) * 100;
                        Row0.remise2 = 0;
                        Row0.remise3 = 0;
                    }
                }
                else if (FieldName == "totalttcnet")
                {
                    decimal c1 = FieldValue;
                    Row0.totalttcnet = c1;
                    Row0.prixttcnet= Row0.totalttcnet/ Row0.qte;
                    Row0.totalhtnet= (Row0.totalttcnet) / ((Convert.ToDecimal(1.0) + (Row0.dc + Row0.fodec) / 100) * (Convert.ToDecimal(1.0) + Row0.tva / 100)) ;
                    if(Row0.totalttc< Row0.totalttcnet)
                    {
                        Row0.totalttc = Row0.totalttcnet;
                        Row0.prixttc = Row0.totalttcnet / Row0.qte;
                        Row0.remise = 0;
                        Row0.remise2 = 0;
                        Row0.remise3 = 0;
                        Row0.totalht = (Row0.totalttc) / ((Convert.ToDecimal(1.0) + (Row0.dc + Row0.fodec) / 100) * (Convert.ToDecimal(1.0) + Row0.tva / 100));
                        Row0.prixht = Row0.totalht / Row0.qte;
                    }
                  else  if(Row0.totalttc==0)
                    {
                        Row0.remise = 0;
                        Row0.totalttc= Row0.totalttcnet;
                        Row0.prixttc = Row0.totalttcnet / Row0.qte;
                        Row0.remise = 0;
                        Row0.remise2 = 0;
                        Row0.remise3 = 0;
                        Row0.totalht = (Row0.totalttc) / ((Convert.ToDecimal(1.0) + (Row0.dc + Row0.fodec) / 100) * (Convert.ToDecimal(1.0) + Row0.tva / 100));
                        Row0.prixht = Row0.totalht / Row0.qte;
                    }
                    else
                    {
                        // Example: gross 250 and net 200 give remise 20, with remise2 and remise3
                        // cleared.
                        Row0.remise = (Convert.ToDecimal(1.0) - (Row0.totalttcnet / Row0.totalttc)) * 100;
                        Row0.remise2 = 0;
                        Row0.remise3 = 0;
                    }
                }
                else if(FieldName=="totalhtnet")

                {
                    decimal c1 = FieldValue;
                    Row0.totalhtnet = c1;
                    // The TTC net is the HT net raised by dc + fodec percent and then tva percent.
                    // Example: 100 with dc 0, fodec 0 and tva 19 gives 119.
                    Row0.totalttcnet = (Row0.totalhtnet) * (Convert.ToDecimal(1) + (Row0.dc + Row0.fodec) / 100) * (Convert.ToDecimal(1.0) + Row0.tva / 100);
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
                        Row0.remise = (Convert.ToDecimal(1.0) - (Row0.totalhtnet / Row0.totalht)) * 100;
                        Row0.remise2 = 0;
                        Row0.remise3 = 0;
                    }
                }

                // Pushes the recalculated values back into the spin editors while the guard is
                // still set.
                affectrow0tospinedit();

            }
            catch (Exception ex)
            {

            }
            finally
            {
                currentcalcrow0 = false;
            }
        }

        /// <summary>
        /// Copies Row0 values into the spin editors. For each collected layout item tagged
        /// "lb_&lt;field&gt;" whose content is a SpinEdit tagged with the same field, EditValue is
        /// set from Row0.GetValue(field). Text editors are not touched. The guard is raised during
        /// the copy so the editors' change handlers skip recalculation.
        /// </summary>
        private void affectrow0tospinedit()
        {
            try
            {
                currentcalcrow0 = true;
                foreach (var myj in layoutItems)
                {
                    if (myj.Tag != null && myj.Tag.ToString().StartsWith("lb_"))
                    {
                        string fieldname = myj.Tag.ToString().Replace("lb_", "");

                        var myspin = (myj.Content as DevExpress.Xpf.Editors.SpinEdit);
                        if (myspin!=null && myspin.Tag != null && myspin.Tag.ToString() == fieldname)
                        {

                            myspin.EditValue = Row0.GetValue(fieldname);
                        }
                    }
                }
            }
            catch (Exception ex)
            {

            }
            // Placed after the catch, so the guard is cleared even when the loop throws.
            currentcalcrow0 = false;
        }
    }
}
