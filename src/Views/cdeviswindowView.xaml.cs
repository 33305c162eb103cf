/*
 * Runs the cdevis editing screen: initrow0 builds an entry panel of editors from the grid's
 * visible columns, changevaluerow0 recalculates Row0 as they change, and addrow0 passes Row0 to
 * cdevisViewModel as a new line. Existing lines are recalculated in gridview_ValidateCell and
 * saved by TableView_ValidateRow through editrowdet. Both share one scheme: prixht with the dc,
 * fodec and tva percentages gives the ttc values, successive remise percentages give the net ones,
 * and typing any of them works the others back. focucednewrow resets Row0 after most actions;
 * currentcalcrow0 blocks feedback from code-driven editor updates.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Input;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using DevExpress.Xpf.LayoutControl;
using Galvalia.ViewModels;
using MahApps.Metro.Controls;
using DevExpress.Xpf.Grid;
using System.ComponentModel;
using System.Windows.Media;
using System.Windows.Threading;
using DevExpress.Xpf.Editors;
using DevExpress.Xpf.Editors.Settings;
using Galvalia.Localization;
using Galvalia.Model;
using DevExpress.Xpf.Bars;
using DevExpress.Mvvm.ViewModel;
using Microsoft.EntityFrameworkCore;

namespace Galvalia.Views;

public partial class cdeviswindowView : UserControl
{
    /// <summary>
    /// The view model passed to the constructor. Most handlers use this field, but the F5, F1 and
    /// F3 shortcuts and btdelete_Click cast this.DataContext instead, so both must refer to the
    /// same cdevisViewModel for those paths to work; if DataContext is anything else, the as-cast
    /// yields null and the call throws inside its try.
    /// </summary>
    private cdevisViewModel MyDataContext;
    /// <summary>
    /// Window of the most recent product add or edit dialog; AddProduit and EditProduit replace it
    /// on every call, and Wdd_Closed reloads the product list when it closes.
    /// </summary>
    private Window wdd;
    /// <summary>
    /// Set true by Griddet_LayoutUpdated once the grid view reports IsLoaded, and not reset
    /// anywhere here. Together with istextboxcreate it keeps the size, source and column-chooser
    /// handlers from positioning entry editors before they have been placed once.
    /// </summary>
    private bool isgridloaded;
    /// <summary>
    /// Set after the first CreateDynamiclayoutitems run in Griddet_LayoutUpdated, so that initial
    /// positioning happens once and later runs come only from the grid events that check both
    /// flags.
    /// </summary>
    private bool istextboxcreate;
    /// <summary>
    /// True while code is writing Row0 values into the entry editors; Spinedit_EditValueChanged
    /// returns early while it is set, otherwise each written value would be taken as user input and
    /// rerun changevaluerow0, which would write the editors again.
    /// </summary>
    private bool currentcalcrow0;
    /// <summary>
    /// Entry-panel items recorded by initrow0 in column order; affectrow0tospinedit walks this list
    /// to push Row0 into the SpinEdits. Each initrow0 call appends to the list without clearing it.
    /// </summary>
    private List<LayoutItem> layoutItems = new List<LayoutItem>();
    public cdeviswindowView(cdevisViewModel MyDataContext)
    {
        // Any exception here, including one from InitializeComponent, is caught and discarded; if
        // it happens before the assignment below, MyDataContext stays null and most later handlers
        // fail inside their own try blocks.
        try
        {
            this.InitializeComponent();
            this.MyDataContext = MyDataContext;
            // Collapsed rather than Hidden, so the link takes no space when mydbinit.ischiffrage
            // is false.
            this.txtlinkchiffrage.Visibility = mydbinit.ischiffrage ? Visibility.Visible : Visibility.Collapsed;
        }
        catch (Exception ex)
        {
        }
    }
    private void btnHistorique_Click(object sender,RoutedEventArgs e)
    {
        try
        {
            // Both the view model and its Selectedclient are required. The window then receives
            // Myclientid, or 0 when it is null, and a title made of the client name and the solde
            // formatted with three decimals.
            if (MyDataContext == null || MyDataContext.Selectedclient == null)
            {
                DXMessageBox.Show("Aucun client selectionné");
                return;
            }
            ResumeClientWindow ResumeClient = new ResumeClientWindow(MyDataContext?.Myclientid ?? 0,
                string.Format("{0}   /// (Solde Actuel={1})",
                MyDataContext?.Selectedclient.nom ?? "(client)",
                MyDataContext?.Selectedclient.solde.ToString("# ##0.000") ?? "0"));
            
            // ResumeClientWindow is hosted as the content of a new maximized window, which
            // mydbinit.Showwindow displays.
            Window myw = new Window();
            myw.Content = ResumeClient;
            myw.WindowState = WindowState.Maximized;
            myw.Title = "Historique Client";
            mydbinit.Showwindow(myw);
        }
        catch (Exception ex)
        {
        }
    }

    private void Griddet_IsKeyboardFocusWithinChanged(object sender, DependencyPropertyChangedEventArgs e)
    {
        try
        {
            // NewValue false means keyboard focus has just left the grid and everything inside it;
            // the pending row edit is then cancelled, so leaving the grid does not commit it
            // through TableView_ValidateRow.
            if (!((bool)e.NewValue)) griddet.View.CancelRowEdit();
        }
        catch (Exception ex)
        {
        }
    }

    /// <summary>
    /// Gate for adding lines: returns an empty string when adding is allowed, otherwise the message
    /// to show. A document not in edit mode or already transferred is refused, and an exception,
    /// such as a null Entity, yields "Ajout non autorisé". Unlike verifupdatedoc, no user right is
    /// checked here.
    /// </summary>
    private string verifaddindoc()
    {
        try
        {
            if (!MyDataContext.Isedit) return "Document Vide";
            if (MyDataContext.Entity.transfere) return "Document transferé";
        }
        catch (Exception ex)
        {
            return "Ajout non autorisé";
        }
        return "";
    }
    /// <summary>
    /// Attached by initrow0 to every generated SpinEdit. Down arrow adds the entry row as a line
    /// and F2 opens the product search; other keys pass through unchanged.
    /// </summary>
    private void Spinedit_KeyDown(object sender, KeyEventArgs e)
    {
        try
        {
            if (e.Key == Key.Down)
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
        catch (Exception ex)

        {
        }
    }

    /// <summary>
    /// Validates the entry row and hands it to the view model as a new detail line. The row is
    /// reset afterwards in finally, including on rejection, which clears what the user had
    /// typed; it is kept when adding the line fails with an error.
    /// </summary>
    private void addrow0()
    {
        // Distinguishes a thrown error from a validation return: both leave through finally, and
        // only this flag tells them apart.
        bool isfailed = false;
        try
        {
            string myverif = verifaddindoc();
            // The ?. makes a null result count as allowed, the same as an empty string.
            if (myverif?.Length > 0)
            {
                DXMessageBox.Show(myverif);
                return;
            }
            if (Row0 != null)
            {
                // The product is taken from the view model's Myproduitid, not from Row0's own
                // produitid, so whatever product the view model holds at this moment is the one
                // added.
                Row0!.produitid = MyDataContext.Myproduitid;
                if (!Row0!.produitid.HasValue)
                {
                    DXMessageBox.Show("Veuillez selectionner article");
                    return;
                }
                // qte must be strictly positive; changevaluerow0 accepts any value, so this is
                // where a zero or negative quantity is stopped for new lines.
                if (Row0.qte <= 0)
                {
                    DXMessageBox.Show("Qte non Valide");
                    return;
                }
                // A zero or negative prixht is refused unless mydbinit.acceptprix0 allows it; the
                // product and qte checks come first, so the user sees one message at a time.
                if (Row0.prixht <= 0 && !mydbinit.acceptprix0)
                {
                    DXMessageBox.Show("Erreur ,Prix 0");
                    return;
                }
                // addrowdet receives Row0 itself; focucednewrow in finally then assigns a new
                // Detailvente to Row0 rather than clearing this one, so the added line and the
                // next entry row are separate objects.
                MyDataContext.addrowdet(Row0);
                // Remembered so focucednewrow can preselect the same product when
                // mydbinit.Showlastprod is set.
                Ancienprodid = Row0.produitid;
            }
        }
        catch (Exception ex)
        {
            isfailed = true;
            DXMessageBox.Show(ex.Message);
        }
        finally
        {
            if (!isfailed) focucednewrow();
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
    private void TableView_ValidateRow(object sender, GridRowValidationEventArgs e)
    {
        // 0 means nothing was saved; 2 means the row passed and was saved, which alone triggers
        // the entry-row reset in finally.
        int voptype = 0;
        Detailvente rr = null;
        try
        {
            // Decides whether this validation comes from a deliberate commit. && binds tighter
            // than ||, so the row is accepted when the focused column is "action", or when the
            // focused element's ToString() equals the in-place editor type name exactly; only an
            // element reporting exactly that string counts. Any other cause, such as focus simply
            // leaving the row, cancels the edit and resets the entry row.
            IInputElement myfocused = Keyboard.FocusedElement;
            bool isvalide = false;
            GridColumn focusedcol = this.gridview.FocusedColumn;
            if (focusedcol != null && focusedcol.FieldName=="action" || myfocused!=null && myfocused.ToString() == "DevExpress.Xpf.Editors.InplaceBaseEdit") isvalide = true;
            if (!isvalide)
            {
                // Both the grid's row edit and the table view's pending changes are cancelled
                // before the entry row is refocused; the return skips the save block below.
                this.griddet.View.CancelRowEdit();
                this.gridview.CancelRowChanges();
                focucednewrow();
                return;
            }
        }
        catch (Exception ex)
        {
        }

        try
        {
            if (e.Row == null) return;
            rr = (Detailvente)e.Row;

            // The only row-level rule is qte > 0. Example: qte 0 sets IsValid false and voptype
            // stays 0, so nothing is saved and focus stays; the InvalidRowException handler
            // suppresses the grid's own error display.
            e.IsValid = rr.qte > 0;
            if (e.IsValid) voptype = 2;

            if (voptype == 2)
            {
                // editrowdet receives the same Detailvente the grid edits, whose dependent totals
                // gridview_ValidateCell already rewrote cell by cell; RefreshData then redraws
                // those totals.
                MyDataContext.editrowdet(rr);
                griddet.RefreshData();
            }
        }
        catch (Exception ex)
        {
            // A failure in editrowdet marks the row invalid and shows the exception text; voptype
            // is cleared so the entry row is not reset and the user stays on the failing row.
            e.IsValid = false;
            voptype = 0;
            DXMessageBox.Show(ex.Message);
        }
        finally
        {
            if (voptype > 0) focucednewrow();
        }
        
    }
    private void view_PreviewKeyDown(object sender, KeyEventArgs e)
    {
        try
        {
            // Enter moves focus to the next element in tab order and is marked handled, so
            // handlers that ignore handled events do not see it.
            if (e.Key == Key.Enter)
            {
                TraversalRequest myrequest = new TraversalRequest(FocusNavigationDirection.Next);
                var uie = Keyboard.FocusedElement as UIElement;
                if (uie != null) uie.MoveFocus(myrequest);
                e.Handled = true;
            }
            else if ((Keyboard.Modifiers & ModifierKeys.Control) == ModifierKeys.Control)
            {
                if (MyDataContext.Isedit)
                {
                    if (Keyboard.IsKeyDown(Key.P))
                    {
                        e.Handled = true;
                        MyDataContext.MyPrint("0");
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
                if (MyDataContext.Isedit)
                {
                    e.Handled = true;
                    // e.Key is already F2; this additionally requires Keyboard to report F2 as
                    // down at this moment.
                    if (Keyboard.IsKeyDown(Key.F2)) Search();
                }
            }

            else if (e.Key == Key.F5)
            {
                // F5 saves, F1 asks the view model for a new "cdevis" document and F3 prints with
                // "etat_ticket"; these go through this.DataContext and, unlike the shortcuts
                // above, do not require edit mode.
                if (this.DataContext == null) return;
                (this.DataContext as cdevisViewModel).Save();
            }
            else if (e.Key == Key.F1)
            {
                if (this.DataContext == null) return;
                (this.DataContext as cdevisViewModel).CreateDocument("cdevis");
            }
            else if (e.Key == Key.F3)
            {
                if (this.DataContext == null) return;
                (this.DataContext as cdevisViewModel).MyPrint("etat_ticket");
            }
        }
        catch (Exception ex)
        {
        }
    }
    /// <summary>
    /// Takes the search result either as a boxed Int64 or as any object with a produitid member
    /// read through dynamic; both end up as text passed to setproduitbycode.
    /// </summary>
    public void setproduct(object prodselected)
    {
        try
        {

            // Row0 is reset before the product is set, so values typed before the search are
            // discarded.
            focucednewrow();
            if (prodselected is Int64)
            {
                MyDataContext.setproduitbycode(((dynamic)prodselected).ToString());
            }
            else
            {
                MyDataContext.setproduitbycode(((dynamic)prodselected).produitid.ToString());
            }
            // Focus moves to the first SpinEdit the panel search returns only when the view model
            // resolved a product; otherwise the focus chosen by focucednewrow stands.
            if (MyDataContext.Myproduitid.HasValue)
            {
                
                var myfocused = dynamicInputPanel.FindChild<SpinEdit>(null);
                if (myfocused!=null) myfocused.Focus();
            }
        }
        catch( Exception ex)
        {
        }
    }

    private void Search()
    {
        try
        {
            // The entry row is reset before the search window opens; the window receives this
            // control, 0 and the site id, and its Closed handler applies the selection through
            // setproduct only when DialogResult is true.
            focucednewrow();
            produitshowView MyProduitSearch = new produitshowView(this, 0, MyDataContext.Mysiteid);
            MyProduitSearch.Closed += Produitshow_Closed;
            mydbinit.Showwindow(MyProduitSearch);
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
            // The as-cast yields null for any other sender, and the resulting exception is caught,
            // so nothing is applied.
            var myp = sender as produitshowView;
            if (myp.DialogResult == true) setproduct(myp.SelectedProduct);
        }
        catch (Exception ex)
        {
        }
    }

    

    private long? Ancienprodid  { get; set; } = null;
    /// <summary>
    /// Resets the entry row and chooses where focus goes; most actions end here. The new Row0
    /// starts with qte 1, prixht 0 and an empty description, and the view model's product is
    /// cleared. Focus order: with mydbinit.Showlastprod the last added product is restored and the
    /// product lookup focused; otherwise the reference editor if its label is visible, else the
    /// code editor under the same test, else the lookup.
    /// </summary>
    private void focucednewrow()
    {
        try
        {
            Row0 = new Detailvente();
            Row0!.produitid = null;
            Row0.qte = 1;
            Row0.prixht = 0;
            Row0.description = "";
            // Clearing the editor raises txtdescription_EditValueChanged, which writes an empty
            // description into the new Row0, matching the line above.
            this.txtdescription.EditValue = "";
            MyDataContext.Myproduitid = null;
            if (mydbinit.Showlastprod)
            {
                // Restoring Ancienprodid reruns setproduitbycode with the id as text; Ancienprodid
                // is null until the first successful add, and then the product simply stays
                // cleared.
                MyDataContext.Myproduitid = Ancienprodid;
                if (Ancienprodid!=null) MyDataContext.setproduitbycode(Ancienprodid.ToString());
                this.lookproduct.Focus();
            }
            else if (this.lb_reference.Visibility==Visibility.Visible) this.txtreference.Focus();
            
            else if (this.lb_code.Visibility==Visibility.Visible) this.txtcode.Focus();
            else this.lookproduct.Focus();
        }
        catch (Exception ex)
        {
        }

    }
    private void lookclient_EditValueChanged(object sender, DevExpress.Xpf.Editors.EditValueChangedEventArgs e)
    {
    }

    private void UserControl_Loaded(object sender, RoutedEventArgs e)
    {
        try
        {
            // loadcolumns runs first so visibility, order and TabStop come from the stored view
            // before the entry editors are built and placed against them. Focus goes to the client
            // lookup while the document is not in edit mode, since verifaddindoc refuses lines
            // until then.
            this.loadcolumns();
            if (!MyDataContext.Isedit) this.lookclient.Focus();
            else this.focucednewrow();
            // These handlers are attached in code on Loaded; WPF can raise Loaded more than once
            // for the same control, and each time they are attached again.
            this.griddet.LayoutUpdated += Griddet_LayoutUpdated;
            this.txtdescription.EditValueChanged += txtdescription_EditValueChanged;
            this.griddet.SizeChanged += Griddet_SizeChanged;
            this.griddet.ItemsSourceChanged += Griddet_ItemsSourceChanged;
            this.griddet.SourceUpdated += Griddet_SourceUpdated;
            // brupcolor is shown only when mydbinit.Istaillecouleur is set, the same flag
            // editdetcolor and griddet_MouseDoubleClick require.
            brupcolor.IsVisible = mydbinit.Istaillecouleur ? true : false;
        }
        catch (Exception ex)
        {
        }
    }

    private void Griddet_SourceUpdated(object sender, DataTransferEventArgs e)
    {
        try
        {
            // Realigns the entry editors when bound data is written back; skipped until the first
            // layout pass has placed them.
            if (isgridloaded && istextboxcreate)
            {
                
                this.CreateDynamiclayoutitems();
            }
        }
        catch (Exception ex)
        {
        }
    }

    private void Griddet_ItemsSourceChanged(object sender, ItemsSourceChangedEventArgs e)
    {
        try
        {
            // The grid data is refreshed before the editors are realigned against the new column
            // widths.
            if (isgridloaded && istextboxcreate)
            {
                this.griddet.RefreshData();
                CreateDynamiclayoutitems();
            }
        }
        catch (Exception ex)
        {
        }
    }

    private void Griddet_SizeChanged(object sender, SizeChangedEventArgs e)
    {
        try
        {
            // Each grid resize realigns the entry editors, as column widths may change with it.
            if (isgridloaded && istextboxcreate) this.CreateDynamiclayoutitems();
        }
        catch (Exception ex)
        {
        }
    }

    private void txtdescription_KeyDown(object sender, KeyEventArgs e)
    {
        try
        {
            // Opens the description dialog for the entry row. It tests Keyboard state rather than
            // e.Key, so it reacts to any key event in this editor while F4 is held.
            if (Keyboard.IsKeyDown(Key.F4))
            {
                e.Handled = true;
                this.editdescription(true);
            }
        }
        catch (Exception ex)
        {
        }
    }

    /// <summary>
    /// Opens EditdescriptionView for either the current grid line (isrow0 false) or the entry row
    /// (isrow0 true); with isrow0 false and no current item nothing happens. The dialog gets the
    /// document id and the line id, 0 for the entry row, and its two text boxes are read only when
    /// ShowDialog returns true.
    /// </summary>
    private void editdescription(bool isrow0 = false)
    {
        try
        {
            if (!isrow0 && this.griddet.CurrentItem != null)
            {
                Detailvente myitem = (Detailvente)this.griddet.CurrentItem;
                EditdescriptionView fenetredescription = new EditdescriptionView(myitem, 0, MyDataContext.Entity.cdevisid, (long)myitem.id);
                // The dialog is owned by the first MetroWindow among the application's windows and
                // kept topmost; without such a window it opens unowned.
                var w = Application.Current.Windows.OfType<MetroWindow>().FirstOrDefault();
                if (w != null)
                {
                    fenetredescription.Owner = w;
                    fenetredescription.Topmost = true;
                }
                if ((bool)fenetredescription.ShowDialog())
                {
                    // Grid cells are set only for description columns present in the grid; the
                    // object is also updated directly below, so the edit is kept even when those
                    // columns are absent.
                    GridColumn gg = this.griddet.Columns.Where(x => x.FieldName == "description").FirstOrDefault();
                    if (gg != null)
                    {
                        this.griddet.SetCellValue(this.griddet.View.FocusedRowHandle, gg, fenetredescription.txtdescription.Text);
                    }
                    GridColumn gg1 = this.griddet.Columns.Where(x => x.FieldName == "descriptiontechnique").FirstOrDefault();
                    if (gg1 != null)
                    {
                        this.griddet.SetCellValue(this.griddet.View.FocusedRowHandle, gg1, fenetredescription.txtdescriptiontechnique.Text);
                    }

                    myitem.description = fenetredescription.txtdescription.Text;
                    myitem.descriptiontechnique = fenetredescription.txtdescriptiontechnique.Text;
                    // The current item and row handle are captured before focucednewrow, which
                    // moves focus to the entry panel, and restored afterwards so the edited line
                    // stays selected.
                    var myc = this.griddet.CurrentItem;
                    var myrowhandle = this.griddet.View.FocusedRowHandle;
                    this.griddet.RefreshRow(myrowhandle);
                    focucednewrow();
                    this.griddet.View.FocusedRowHandle = myrowhandle;
                    this.griddet.CurrentItem = myc;
                }
                
            }
            else if (isrow0)
            {
                EditdescriptionView fenetredescription = new EditdescriptionView(Row0, 0, MyDataContext.Entity.cdevisid, 0);
                var w = Application.Current.Windows.OfType<MetroWindow>().FirstOrDefault();
                if (w != null)
                {
                    fenetredescription.Owner = w;
                    fenetredescription.Topmost = true;
                }
                if ((bool)fenetredescription.ShowDialog())
                {
                    // For the entry row the text goes into Row0 and into the visible description
                    // editor; setting the editor's Text fires txtdescription_EditValueChanged,
                    // which writes the same description again.
                    Row0.description = fenetredescription.txtdescription.Text;
                    Row0.descriptiontechnique = fenetredescription.txtdescriptiontechnique.Text;
                    this.txtdescription.Text = fenetredescription.txtdescription.Text;
                }
            }
        }
        catch (Exception ex)
        {
        }
    }
    private void txtdescription_Button_Click(object sender, RoutedEventArgs e)
    {
        try
        {
            this.editdescription(true);
        }
        catch (Exception ex)
        {
        }
    }

    private void txtdescription_EditValueChanged(object sender, DevExpress.Xpf.Editors.EditValueChangedEventArgs e)
    {
        try
        {
            // Keeps Row0.description in step with the editor; a null value becomes the empty
            // string. Before the first focucednewrow Row0 is null, and the write throws and is
            // discarded.
            if (e.NewValue != null)
            {
                string mydes = e.NewValue.ToString();
                Row0.description = mydes;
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

    private void buttonsave_GotFocus(object sender, RoutedEventArgs e)
    {
    }

    private void buttonsave_LostFocus(object sender, RoutedEventArgs e)
    {

    }

    private void buttonnew_MouseMove(object sender, MouseEventArgs e)
    {
    }

    /// <summary>
    /// Derives the net and ttc values from what is already on the row. The two remise percentages
    /// apply one after the other: totalht 200 with remise 10 and remise2 5 gives totalhtnet 200 ×
    /// 0.9 × 0.95 = 171. totalttc becomes prixttc × qte unless the edited column is totalttc
    /// itself, whose typed value is kept. The in modifier only fixes the reference; the row's
    /// properties are still written.
    /// </summary>
    private void calculprix(in Detailvente rr, string colname,decimal colvalue)
    {
        try
        {
            rr.totalhtnet = rr.totalht * (1 - rr.remise / 100) * (1 - rr.remise2 / 100);
            rr.totalttc = colname == "totalttc" ? rr.totalttc : rr.prixttc * rr.qte;
            // Example: prixttc 11.9, qte 2, remise 10 and remise2 0 give totalttc 23.8,
            // totalttcnet 21.42 and prixttcnet 10.71.
            rr.totalttcnet = rr.totalttc * (1-rr.remise / 100)*(1-rr.remise2/100);
            rr.prixttcnet = rr.prixttc * (1 - rr.remise / 100) * (1 - rr.remise2 / 100);
        }
        catch (Exception ex)
        {
        }
    }

    /// <summary>
    /// Validates one edited cell and immediately rewrites the dependent price fields of that row
    /// object, before the row is committed. Each case parses the text to set IsValid, then converts
    /// with Convert.ToDecimal; a value that cannot be converted throws, and the catch ends the
    /// handler with whatever fields were already written.
    /// </summary>
    private void gridview_ValidateCell(object sender, GridCellValidationEventArgs e)
    {
        try
        {
            bool isvalid = false;
            
            var rr = (Detailvente)e.Row;
            decimal myvalue;
            decimal myvaluetest;
            switch (e.Column.FieldName)
            {
                // qte must parse and be above zero; totalht follows as qte × prixht, for example 3
                // × 12.5 = 37.5.
                case "qte":
                    isvalid = decimal.TryParse(e.Value.ToString(), out myvaluetest);
                    e.IsValid = isvalid && myvaluetest > 0;
                    myvalue = Convert.ToDecimal(e.Value);
                    rr.qte = myvalue;
                    rr.totalht = rr.qte * rr.prixht;
                    calculprix(in rr, e.Column.FieldName,myvalue);
                    break;
                case "prixht":
                    isvalid = decimal.TryParse(e.Value.ToString(), out myvaluetest);
                    e.IsValid = isvalid;
                    myvalue = Convert.ToDecimal(e.Value);
                    rr.prixht = myvalue;
                    rr.totalht = rr.qte * rr.prixht;
                    // dc and fodec are added as one percentage, then tva is applied on top: prixht
                    // 100 with dc 0, fodec 1 and tva 19 gives 100 × 1.01 × 1.19 = 120.19.
                    rr.prixttc = rr.prixht * (1 + (rr.dc + rr.fodec) / 100) * (1 + rr.tva / 100);
                    calculprix(in rr,e.Column.FieldName,myvalue);
                    break;
                case "remise":
                    isvalid = decimal.TryParse(e.Value.ToString(), out myvaluetest);
                    // Both remise columns accept only 0 to 100 inclusive.
                    e.IsValid = isvalid && myvaluetest >= 0 && myvaluetest <=100;
                    myvalue = Convert.ToDecimal(e.Value);
                    rr.remise = myvalue;
                    calculprix(in rr, e.Column.FieldName, myvalue);
                    break;
                case "remise2":
                    isvalid = decimal.TryParse(e.Value.ToString(), out myvaluetest);
                    e.IsValid = isvalid && myvaluetest >= 0 && myvaluetest <= 100;
                    myvalue = Convert.ToDecimal(e.Value);
                    rr.remise2 = myvalue;
                    calculprix(in rr, e.Column.FieldName, myvalue);

                    break;
                case "totalht":
                    isvalid = decimal.TryParse(e.Value.ToString(), out myvaluetest);
                    e.IsValid = isvalid;
                    myvalue = Convert.ToDecimal(e.Value);
                    rr.totalht = myvalue;
                    // Typing totalht derives prixht by dividing by qte; a qte of 0 makes the
                    // decimal division throw DivideByZeroException, which the catch discards,
                    // leaving prixht and the ttc values unchanged.
                    rr.prixht = rr.totalht / rr.qte;
                    rr.prixttc = rr.prixht * (1 + (rr.dc + rr.fodec) / 100) * (1 + rr.tva / 100);
                    calculprix(in rr, e.Column.FieldName,myvalue);
                    break;
                case "prixttc":
                    isvalid = decimal.TryParse(e.Value.ToString(), out myvaluetest);
                    e.IsValid = isvalid;
                    myvalue = Convert.ToDecimal(e.Value);
                    rr.prixttc = myvalue;
                    // prixttc is multiplied out to totalttc and divided back, then the ht values
                    // are worked back through the same tax factor: prixttc 120.19, qte 2, dc 0,
                    // fodec 1 and tva 19 give totalttc 240.38, totalht 240.38 / 1.2019 = 200 and
                    // prixht 100.
                    rr.totalttc = myvalue * rr.qte;
                    rr.prixttc = rr.totalttc / rr.qte;
                    rr.totalht = rr.totalttc / ((1 + (rr.dc + rr.fodec) / 100) * (1 + rr.tva / 100));
                    rr.prixht = rr.totalht / rr.qte;
                    calculprix(in rr, e.Column.FieldName,myvalue);
                    break;
                case "totalttc":
                    isvalid = decimal.TryParse(e.Value.ToString(), out myvaluetest);
                    e.IsValid = isvalid;
                    myvalue = Convert.ToDecimal(e.Value);
                    rr.totalttc = myvalue;
                    // Same back-calculation as prixttc, starting from the line total instead of
                    // the unit price.
                    rr.prixttc = rr.totalttc / rr.qte;
                    rr.totalht = rr.totalttc / ((1 + (rr.dc + rr.fodec) / 100) * (1 + rr.tva / 100));
                    rr.prixht = rr.totalht / rr.qte;
                    calculprix(in rr, e.Column.FieldName,myvalue);
                    break;

                case "totalttcnet":
                    isvalid = decimal.TryParse(e.Value.ToString(), out myvaluetest);
                    e.IsValid = isvalid;
                    myvalue = Convert.ToDecimal(e.Value);
                    rr.totalttcnet = Convert.ToDecimal(myvalue);
                    // A typed net total derives the remise instead of using it: totalttc 200 with
                    // totalttcnet 150 gives remise (1 − 150/200) × 100 = 25 and clears remise2. A
                    // net above the gross raises the gross to the net and clears both remises. A
                    // zero gross with a positive net is already taken by the first branch, so the
                    // second runs for a net of zero or below. calculprix is not called in the net
                    // cases.
                    rr.prixttcnet = rr.totalttcnet / rr.qte;
                    rr.totalhtnet = rr.totalttcnet / ((1 + (rr.dc + rr.fodec) / 100) * (1 + rr.tva / 100));
                    if (rr.totalttc < rr.totalttcnet)
                    {
                        rr.totalttc = rr.totalttcnet;
                        rr.prixttc = rr.totalttcnet / rr.qte;
                        rr.remise = 0;
                        rr.remise2 = 0;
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
                        rr.totalht = rr.totalttc / ((1 + (rr.dc + rr.fodec) / 100) * (1 + rr.tva / 100));
                        rr.prixht = rr.totalht / rr.qte;
                    }
                    else
                    {
                        rr.remise = (1 - rr.totalttcnet / rr.totalttc) * 100;
                        rr.remise2 = 0;
                    }
                    break;
                case "prixttcnet":
                    isvalid = decimal.TryParse(e.Value.ToString(), out myvaluetest);
                    e.IsValid = isvalid;
                    myvalue = Convert.ToDecimal(e.Value);
                    rr.prixttcnet = Convert.ToDecimal(myvalue);
                    // prixttcnet is multiplied out to totalttcnet, then the same three cases as
                    // for totalttcnet follow.
                    rr.totalttcnet = rr.prixttcnet * rr.qte;
                    rr.totalhtnet = rr.totalttcnet / ((1 + (rr.dc + rr.fodec) / 100) * (1 + rr.tva / 100));
                    if (rr.totalttc < rr.totalttcnet)
                    {
                        rr.totalttc = rr.totalttcnet;
                        rr.prixttc = rr.totalttcnet / rr.qte;
                        rr.remise = 0;
                        rr.remise2 = 0;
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
                        rr.totalht = rr.totalttc / ((1 + (rr.dc + rr.fodec) / 100) * (1 + rr.tva / 100));
                        rr.prixht = rr.totalht / rr.qte;
                    }
                    else
                    {
                        rr.remise = (1 - rr.totalttcnet / rr.totalttc) * 100;
                        rr.remise2 = 0;
                    }
                    break;
                case "totalhtnet":
                    isvalid = decimal.TryParse(e.Value.ToString(), out myvaluetest);
                    e.IsValid = isvalid;
                    myvalue = Convert.ToDecimal(e.Value);
                    rr.totalhtnet = Convert.ToDecimal(myvalue);
                    // The net ht total is compared with totalht, not the ttc total: totalht 200
                    // and totalhtnet 180 give remise 10, while a net above the gross copies the
                    // net into both the ht and ttc gross values and clears the remises.
                    rr.totalttcnet = rr.totalhtnet * (1 + (rr.dc + rr.fodec) / 100) * (1 + rr.tva / 100);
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
                        rr.remise = (1 - rr.totalhtnet / rr.totalht) * 100;
                        rr.remise2 = 0;
                    }
                    break;
            }
        }
        catch (Exception ex)
        {
        }
    }

    private void PART_code_EditValueChanged(object sender, DevExpress.Xpf.Editors.EditValueChangedEventArgs e)
    {
    }

    private long? produitid { get; set; } = null;
    /// <summary>
    /// The line being prepared in the entry panel; focucednewrow and lookproduct_EditValueChanged
    /// replace it with new objects, and addrow0 hands the current one to the view model. The
    /// generated editors' Text bindings read DataRow fields from their inherited DataContext, while
    /// affectrow0tospinedit writes Row0's values into them directly.
    /// </summary>
    private Detailvente Row0 { get; set; } = null;

    /// <summary>
    /// Each change of the product lookup starts a fresh Row0 and lets getproduitbyid fill it; an
    /// empty or non-numeric value calls getproduitbyid with null. The reference and code editors
    /// are then set from Row0 and the SpinEdits refreshed. Setting txtreference raises
    /// txtreference_EditValueChanged, which resolves the product again from that text.
    /// </summary>
    private void lookproduct_EditValueChanged(object sender, DevExpress.Xpf.Editors.EditValueChangedEventArgs e)
    {
        try
        {
            Row0 = new Detailvente();
            if (e.NewValue != null)
            {
                
                long myproduitid;
                if (long.TryParse(e.NewValue.ToString(), out myproduitid)) MyDataContext.getproduitbyid(myproduitid, Row0);
                else MyDataContext.getproduitbyid(null, Row0);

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
            this.affectrow0tospinedit();
        }
        catch (Exception ex)
        {
        }
    }

    

    private void Button_Click_1(object sender, RoutedEventArgs e)
    {
    }

    private void btdelete_Click(object sender, RoutedEventArgs e)
    {
        try
        {
            // Deletion needs a current line, the "deletedocvente" right and a line not fully
            // transferred; only then is the user asked to confirm. The context menu also calls
            // this method, with null event arguments, which it does not use.
            var mylastselect = this.griddet.CurrentItem;
            if (mylastselect != null)
            {
                Detailvente mym = (Detailvente)mylastselect;
                if (!mydbinit.verifdroitbyname("deletedocvente"))
                {
                    DXMessageBox.Show("Suppression non autorisé");
                    return;
                }
                // qte 5 with qtetrans 5 blocks deletion; qte 5 with qtetrans 2 is allowed.
                if (mym.qte == mym.qtetrans)
                {
                    DXMessageBox.Show("Suppression impossible ,Devis Transferé");
                    return;
                }
                if (DXMessageBox.Show("Confirmation", ViewResources.Confirmation_Delete_row, MessageBoxButton.YesNo) == MessageBoxResult.No)
                    return;

                (this.DataContext as cdevisViewModel).deleterowdet((long)mym.id);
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
    /// Uses the focused row handle directly as the index into Listedets, so it assumes the grid
    /// shows lines in collection order, with no sorting, grouping or filtering. Focus on handle 3
    /// moves that item to index 2 and refocuses handle 2; handle 0 or a negative handle does
    /// nothing. Rorder(0) is called on the view model after every move.
    /// </summary>
    private void btuprow_Click(object sender, RoutedEventArgs e)
    {
        try
        {
            var mylastselect = this.griddet.CurrentItem;
            if (mylastselect == null) return;
            int focused = this.griddet.View.FocusedRowHandle;
            if (focused <= 0) return;
            int myuprow = focused - 1;
            MyDataContext.Listedets.Move(focused, focused - 1);
            MyDataContext.Rorder(0);
            this.griddet.UnselectAll();
            this.griddet.View.FocusedRowHandle = myuprow;
            this.griddet.SelectItem(myuprow);
        }
        catch (Exception ex)
        {
        }
    }

    private void btdownrow_Click(object sender, RoutedEventArgs e)
    {
        try
        {
            var mylastselect = this.griddet.CurrentItem;
            if (mylastselect == null) return;
            int focused = this.griddet.View.FocusedRowHandle;
            // The last visible row cannot move down: with 5 rows, handle 4 equals VisibleRowCount
            // − 1 and the method returns.
            if (focused < 0 || focused >= this.griddet.VisibleRowCount - 1) return;
            int mydownrow = focused + 1;
            
            
            MyDataContext.Listedets.Move(focused, focused + 1);
            MyDataContext.Rorder(0);
            this.griddet.UnselectAll();
            this.griddet.View.FocusedRowHandle = mydownrow;
            this.griddet.SelectItem(mydownrow);
        }
        catch (Exception ex)
        {
        }
    }

    /// <summary>
    /// Marking the exception handled with NoAction keeps the grid from showing its own error for
    /// rows rejected in TableView_ValidateRow; any feedback comes from the message shown there.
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

    private void gridview_RowEditStarting(object sender, RowEditStartingEventArgs e)
    {

        try
        {
            // Display mode 1 cancels every row edit, yet the method still runs verifupdatedoc and
            // may show its message; in other modes verifupdatedoc alone decides. This handler
            // rethrows exceptions instead of discarding them.
            if (mydbinit.modeaffichedetdocument == 1)
            {
                e.Cancel = true;
            }
            var myverfi = verifupdatedoc();
            if (myverfi?.Length > 0)
            {
                e.Cancel = true;
                DXMessageBox.Show(myverfi);
                return;
            }
        }
        catch (Exception ex)
        {
            throw;
        }
    }

    private void gridview_InitNewRow(object sender, InitNewRowEventArgs e)
    {
    }

    private void gridview_CellValueChanging(object sender, CellValueChangedEventArgs e)
    {
        try
        {
            // A second guard at cell level: even once a row edit has started, a transferred
            // document or a missing "updatedocvente" right cancels the edit and shows a message.
            if (MyDataContext.Entity.transfere) {
                e.Source.CancelRowEdit();
                DXMessageBox.Show("Modification impossible ,ligne Devis Transferé");
                return;
            }
            if (!mydbinit.verifdroitbyname("updatedocvente")) 
            {
                e.Source.CancelRowEdit();
                DXMessageBox.Show("Modification non autorisé");
                return;
            }
        }
        catch (Exception ex)
        {
        }
    }

    private void griddet_PreviewKeyDown(object sender, KeyEventArgs e)
    {
        try
        {
            var grid = (GridControl)sender;
            ColumnBase column;
            int colIndex = 0;
            // F2 searches and F4 edits the current line's description. Any key pressed with
            // Control is marked handled, so the grid treats every Control combination as handled;
            // only Ctrl+F acts, opening the search.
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
            else if (((Keyboard.Modifiers & ModifierKeys.Control) == ModifierKeys.Control))
            {
                e.Handled = true;
                if (Keyboard.IsKeyDown(Key.F))
                {
                    Search();
                }
            }
            // Tab (Shift+Tab backwards), Enter, Right and Left step one cell; Escape resets the
            // entry row and returns without marking the key handled. Other keys leave colIndex at
            // 0 and return.
            switch (e.Key)
            {
                case Key.Tab:
                    colIndex = (Keyboard.Modifiers & ModifierKeys.Shift) > 0 ? -1 : 1;
                    break;
                case Key.Enter:
                    colIndex = 1;
                    break;
                case Key.Right:
                    colIndex = 1;
                    break;
                case Key.Left:
                    colIndex = -1;
                    break;
                case Key.Escape:
                    focucednewrow();
                    return;
            }
            if (colIndex == 0) return;

            // Steps repeatedly past columns whose TabStop is false. column holds the column before
            // each step, so the loop also stops when a step leaves the column unchanged, as at the
            // first or last cell. Example: columns A (TabStop), B (not) and C (TabStop); Right
            // from A lands on B, which is skipped, and stops on C.
            do
            {
                column = grid.CurrentColumn;
                if (colIndex == 1) grid.View.MoveNextCell();
                else grid.View.MovePrevCell();

            } while (!grid.CurrentColumn.TabStop && grid.CurrentColumn != column);

            // The key is consumed only after a move, so the grid's own Tab and arrow handling does
            // not move a second time.
            e.Handled = true;
        }
        catch (Exception ex)
        {
        }
    }

    private void buttonsave_Click(object sender, RoutedEventArgs e)
    {
        try
        {
            // Only resets the entry row; nothing in this handler saves.
            this.focucednewrow();
        }
        catch (Exception ex)
        {
        }
    }

    private void gridview_RowEditFinished(object sender, RowEditFinishedEventArgs e)
    {
        try
        {
            // After any row edit ends, focus returns to a fresh entry row.
            this.focucednewrow();
        }
        catch (Exception ex)
        {
        }

    }

    
    private void btconfig_Click(object sender, RoutedEventArgs e)
    {
        try
        {
            // The column chooser works on this grid under the view name "cdeviswindowView", the
            // name loadcolumns reads, and type "Detailvente"; it is modal, and on close the stored
            // layout is reapplied and the entry editors realigned.
            ChoixColonneWindow cc = new ChoixColonneWindow("cdeviswindowView", "Detailvente", griddet);
            cc.Closed += Choixcolonne_Closed;
            cc.ShowDialog();
        }
        catch (Exception ex)
        {
        }
    }

    private void loadcolumns()
    {
        try
        {
            // Only the first stored view for "cdeviswindowView" is used; with none, the grid keeps
            // its declared columns.
            var MyViews = mydbinit.GetListMasterview("cdeviswindowView", MyDataContext.mycontext);
            if (MyViews == null || !MyViews.Any()) return;
            int MyViewid = MyViews.FirstOrDefault().masterviewid;
            // mycols is an untracked query, not a list, so every Where and FirstOrDefault on it
            // below runs against the database again, once per grid column in the first loop.
            var mycols = from c in MyDataContext.mycontext.masterviewdets.AsNoTracking() where c.masterviewid == MyViewid orderby c.ordree select c;
            // Configured columns are numbered after the left-fixed ones: with 2 left-fixed columns
            // the first visible configured column gets VisibleIndex 2, the next 3, and so on in
            // ordree order.
            int mydecal = this.griddet.Columns.Where(x => x.Fixed == FixedStyle.Left).Count();
            bool isnotshowinfoachat = !mydbinit.verifdroitbyname("showinfoachat");
            foreach (GridColumn col in this.griddet.Columns)
            {
                // Without the "showinfoachat" right, any column whose field name contains "achat"
                // or "marge" is hidden and skipped; the second loop sets order and settings but
                // not Visible, so the stored view cannot show them again.
                if (isnotshowinfoachat)
                {
                    if (col.FieldName.Contains("achat") || col.FieldName.Contains("marge"))
                    {
                        col.Visible = false;
                        continue;
                    }
                }
                // Columns fixed left or right stay as declared; the others take Visible, caption
                // and minimum width from the stored entry whose libelle equals the field name.
                if (col.Fixed != FixedStyle.Left && col.Fixed!=FixedStyle.Right)
                {
                    var cc = mycols.Where(x => x.libelle == col.FieldName)?.FirstOrDefault();
                    if (cc != null)
                    {
                        col.Visible = cc.visible;
                        col.Header = cc.caption;
                        col.MinWidth = cc.minlargeur;
                    }
                }
            }
            foreach (var cc in mycols.Where(x => x.visible).OrderBy(x => x.ordree))
            {
                
                // Only unfixed columns are reordered; each also takes TabStop and ReadOnly from
                // its stored entry, and TabStop then drives both cell navigation in
                // griddet_PreviewKeyDown and the entry editors' TabIndex in initrow0.
                GridColumn col = this.griddet.Columns.Where(x => x.FieldName == cc.libelle && x.Fixed == FixedStyle.None).FirstOrDefault();

                if (col != null)
                {
                    col.Header = cc.caption;
                    col.VisibleIndex = mydecal;
                    col.ActualVisibleIndex = mydecal;
                    col.MinWidth = cc.minlargeur;
                    col.TabStop = cc.isfocusable;
                    col.ReadOnly = cc.isreadonly;
                    mydecal++;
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
            
            // The stored layout is reapplied after the chooser closes, and the entry editors
            // realigned once they have been placed; editors are not recreated here, only moved and
            // resized.
            this.loadcolumns();
            if (isgridloaded && istextboxcreate)
            {
                this.CreateDynamiclayoutitems();
            }
        }
        catch (Exception ex)
        {
        }
    }

    private void txtmarge_Click(object sender, RoutedEventArgs e)
    {
        try
        {
            // Without the "showinfoachat" right, the same right loadcolumns uses to hide "achat"
            // and "marge" columns, the click does nothing. The dialog is modal, owned by the first
            // MetroWindow when one is found, and refreshes the view model on close.
            if (!mydbinit.verifdroitbyname("showinfoachat"))
            {
                return;
            }
            infosmarge ww = new infosmarge(MyDataContext.Entity); 
            ww.Closed += Cmpp_Closed;
            try
            {
                var w = Application.Current.Windows.OfType<MetroWindow>().FirstOrDefault();
                if (w != null) ww.Owner = w;
            }catch(Exception ex)
            {
            }
            ww.ShowDialog();
        }
        catch (Exception ex)
        {
        }
    }

    private void txtremise_Click(object sender, RoutedEventArgs e)
    {
        try
        {
            ShowMasterremise();
        }
        catch (Exception ex)
        {
        }

    }

    private void linkdv_Click(object sender, RoutedEventArgs e)
    {
    }

    private void linkpiecejoint_Click(object sender, RoutedEventArgs e)
    {
    }

    private void linkcomplement_Click(object sender, RoutedEventArgs e)
    {
        try
        {
            // Opens the complement window for this document id; Cmpp_Closed refreshes the view
            // model when it closes.
            complementcfacture complementcfacture = new complementcfacture(this.MyDataContext, 0, this.MyDataContext.Entity.cdevisid);
            complementcfacture.Closed += Cmpp_Closed;
            mydbinit.Showwindow(complementcfacture);
        }
        catch (Exception ex)
        {
        }
    }

    /// <summary>
    /// Shared Closed handler for the margin, complement and note dialogs; it calls myrefresh only
    /// and does not reload the lines, unlike refreshallafter_Closed and Me_Closed.
    /// </summary>
    private void Cmpp_Closed(object sender, EventArgs e)
    {
        try
        {
            this.MyDataContext.myrefresh();
        }
        catch (Exception ex)
        {
        }
    }

    private void btaddrowClick(object sender, RoutedEventArgs e)
    {
        try
        {
            // Only resets the entry row; adding a line goes through addrow0.
            focucednewrow();
        }
        catch (Exception ex)
        {
        }
    }

    private void btcancelClick(object sender, RoutedEventArgs e)
    {
        try
        {
            // The focused handle is read before cancelling. When a data row was focused, the lines
            // are reloaded through remplirgriddet, which replaces row objects that
            // gridview_ValidateCell may already have changed. Focus then moves to InvalidRowHandle
            // on the "reference" column, and the entry row's product is cleared.
            int myr = this.griddet.View.FocusedRowHandle;
            this.griddet.View.CancelRowEdit();
            this.gridview.CancelRowChanges();
            if (myr != GridControl.InvalidRowHandle)
            {
                this.MyDataContext.remplirgriddet();
            }
            int rowIndex = GridControl.InvalidRowHandle;
            GridColumn q = this.griddet.Columns["reference"];
            this.griddet.CurrentColumn = q;

            this.gridview.GetCellElementByRowHandleAndColumn(rowIndex, q);

            this.griddet.View.FocusedRowHandle = rowIndex;
            MyDataContext.Myproduitid = null;
        }
        catch (Exception ex)
        {

        }
    }

    private void linkjournal_Click(object sender, RoutedEventArgs e)
    {
        try
        {
            // The journal window is keyed by the table names "cdeviss" and "detcdeviss" and the
            // document id as text; it opens modally with no refresh afterwards.
            Views.Journal.journaltransactionbytableView myj = new Views.Journal.journaltransactionbytableView();
            myj.tablename = "cdeviss";
            myj.detailname = "detcdeviss";
            myj.keyid = MyDataContext.Entity.cdevisid.ToString();
            myj.Title = string.Format(" Journal Transaction Devis N° {0}", MyDataContext.Entity.cdevisnumero);
            myj.ShowDialog();
        }
        catch (Exception ex)
        {
        }
    }

    private void btaddrow_KeyDown(object sender, KeyEventArgs e)
    {
        try
        {
            // Enter on the add-row button does the same reset as a click, passing its key event as
            // the routed arguments.
            if (e.Key == Key.Enter) btaddrowClick(sender,e);
        }
        catch (Exception ex)
        {
        }
    }

    private void btprint1_Click(object sender, RoutedEventArgs e)
    {
        try
        {
            // Prints with argument "1"; Ctrl+P uses "0" and F3 "etat_ticket".
            MyDataContext.MyPrint("1");
        }
        catch (Exception ex)
        {
        }
    }

    private void bttransfert1_Click(object sender, RoutedEventArgs e)
    {
        try
        {
            // The three transfer buttons differ only in the target passed to Transfert:
            // "commande", "bl" and "facture".
            MyDataContext.Transfert("commande");
        }
        catch (Exception ex)
        {
        }
    }

    private void bttransfert2_Click(object sender, RoutedEventArgs e)
    {
        try
        {
            MyDataContext.Transfert("bl");
        }
        catch (Exception ex)
        {
        }
    }

    private void bttransfert3_Click(object sender, RoutedEventArgs e)
    {
        try
        {
            MyDataContext.Transfert("facture");
        }
        catch (Exception ex)
        {
        }
    }

    private void btfonction1_Click(object sender, RoutedEventArgs e)
    {
        try
        {
            // Clones the document through the view model, passing null.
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

    private void linkchiffrage_Click(object sender, RoutedEventArgs e)
    {
        try
        {
            // Asks the view model for a "chiffrage" document, the same call F1 makes with
            // "cdevis".
            MyDataContext.CreateDocument("chiffrage");
        }
        catch (Exception ex)
        {
        }
    }

    private void linkrevision_Click(object sender, RoutedEventArgs e)
    {
        try
        {
            // The revision dialog receives the view model and the document entity and opens
            // modally; nothing is refreshed when it closes.
            revisionshowView g3 = new revisionshowView(this.MyDataContext!, MyDataContext.Entity);
            g3.ShowDialog();
        }
        catch (Exception ex)
        {
        }
    }

    private  void Produitshow_Closing(object sender, CancelEventArgs e)
    {
        try
        {
            var myp = sender as produitshowView;
            if (myp.DialogResult == true) setproduct(myp.SelectedProduct);
        }
        catch (Exception ex)
        {

        }
    }

    private void AddProduit()
    {
        try
        {
            // Creates a product editor with no primary key and sets its ParentViewModel to this
            // control; the name carries the current date text. produitView is created with 1,
            // while EditProduit passes 2. The window is modal and maximized, and Wdd_Closed
            // reloads the view model's product list when it closes.
            var args = new ViewModelInitInfo { UnitOfWorkFactory = null, IsSharedTreeRoot = false };
            var name = "produitViewNew" + DateTime.Now.ToLongDateString();
            var ViewModel = ProduitViewModel.Create(null, args, name, null, 1, false);
            ViewModel!.ParentViewModel = this;
            this.wdd = new Window();

            wdd.DataContext = ViewModel;
            wdd.Content = new produitView(1) { DataContext = ViewModel };
            wdd.WindowState = WindowState.Maximized;
            wdd.Title = string.Format("Nouveau Produit");
            wdd.Closed += Wdd_Closed;
            wdd.ShowDialog();
        }
        catch (Exception ex)
        {
        }
    }

    private void Wdd_Closed(object sender, EventArgs e)
    {
        try
        {
            // remplirproduit reloads the view model's product list after a product window closes,
            // whether or not anything was saved.
            MyDataContext.remplirproduit();
        }
        catch (Exception ex)
        {
        }
    }

    private void EditProduit(long produitid, string libelle)
    {
        try
        {
            // Opens the product editor on an existing product through PrimaryKey, in a modal
            // maximized window titled with the given libelle.
            var args = new ViewModelInitInfo { PrimaryKey = produitid, UnitOfWorkFactory = null, IsSharedTreeRoot = false };
            string name = string.Format("Produit {0}", produitid);
            ProduitViewModel.Create(null, args, name, null, 1, false).ParentViewModel = this;
            var ViewModel = ProduitViewModel.Create(null, args, name, null, 1, false);
            ViewModel!.ParentViewModel = this;
            this.wdd = new Window();
            wdd.DataContext = ViewModel;
            wdd.Content= new produitView(2) { DataContext =  ViewModel};
            wdd.WindowState = WindowState.Maximized;
            wdd.Title = string.Format("Produit {0}", libelle );
            wdd.Closed += Wdd_Closed;
            wdd.ShowDialog();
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

    private void BarButtonItem_ItemClick(object sender, ItemClickEventArgs e)
    {
        try
        {
            // Context-menu dispatch on the item's Tag as text. Before the switch, the current
            // line's product is looked up in LookUpproduits inside its own try, so a failure there
            // leaves prod null instead of ending the handler. Tags 2 and 3 do nothing without a
            // product, tag 5 refuses lines whose qte equals qtetrans, and unknown tags are
            // ignored.
            var cc = e.Item.Tag;
            if (cc == null) return;
            long prodid = 0;
            Model.produitsview prod = null;
            try
            {
                var cc1 = this.griddet.CurrentItem as Detailvente;
                if (cc1 != null)
                {
                    if (cc1.produitid != null)
                    {
                        prodid = (long)cc1.produitid;
                        prod = MyDataContext.LookUpproduits.Where(x => x.produitid == prodid).FirstOrDefault();
                    }
                }
            }
            catch (Exception ex)
            {
            }
            switch (cc.ToString())
            {
                case "0":
                    // Tag 0 edits the current grid line's description, not the entry row's.
                    this.editdescription();
                    break;
                case "1":
                    AddProduit();
                    break;
                case "2":
                    if (prod == null) return;
                    EditProduit(prod.produitid, prod.produitlibelle);
                    break;
                case "3":
                    if (prod == null) return;
                    MyDataContext.ShowMyJournal(null);
                    break;
                case "4":
                    btdelete_Click(sender, null);
                    break;
                case "5":

                    var dd5 = this.griddet.CurrentItem as Detailvente;
                    if (dd5 == null) return;
                    if (dd5.qte == dd5.qtetrans)
                    {
                        DXMessageBox.Show("Modification impossible ,Ligne Transferé");
                        return;
                    }
                    MyDataContext.editBuPipup(dd5);
                    break;
                case "6":
                    this.editdetcolor();
                    break;
            }
        }
        catch (Exception ex)
        {
        }
    }
    private void editdetcolor()
    {
        try
        {
            // Color editing needs mydbinit.Istaillecouleur and a focused data row. The lines
            // passed along are those with the same product and couleurlibelle; editmultiple opens
            // through mydbinit.Showwindow with iseditcolor set, and Me_Closed reloads both the
            // document and its lines when it closes.
            if (!mydbinit.Istaillecouleur ) return;
            if (isnewrow()) return;
            var cc = this.griddet.CurrentItem;
            if (cc == null) return;
            var row = (Detailvente)cc;
            var clrgrd = MyDataContext.Listedets.Where(x => x.produitid == row.produitid && x.couleurlibelle == row.couleurlibelle).ToList();
            var dd = MyDataContext.LookUpproduits.Where(x => x.produitid == row.produitid).FirstOrDefault();
            // (long)row.produitid throws when the line has no product, and the catch ends the
            // method without opening anything.
            editmultiple me = new editmultiple(MyDataContext.Entity.cdevisdate, 0, (long)row.produitid, MyDataContext.Entity.cdevisid, false, true, MyDataContext.Entity.siteid, null,0, dd,true,new ObservableCollection<object>(clrgrd));
            me.Closed += Me_Closed;
            me.iseditcolor = true;
            mydbinit.Showwindow(me);
        }
        catch (Exception ex)
        {
        }
    }
    /// <summary>
    /// Same checks as verifaddindoc plus the "updatedocvente" right; an empty string means editing
    /// is allowed. Row-edit starts and the remise dialog both rely on it.
    /// </summary>
    private string verifupdatedoc()
    {
        try
        {
            if (!MyDataContext.Isedit) return "Document Vide";
            if (MyDataContext.Entity.transfere) return "Document transferé";
            if (!mydbinit.verifdroitbyname("updatedocvente")) return "Modification non autorisé";
        }
        catch (Exception ex)
        {
            return "Modification non autorisé";
        }
        return "";
    }
    public void ShowMasterremise()
    {
        try
        {
            // Collects the document totals for the remise dialog. The gross ttc is the document's
            // totalttc unless a document remise is already applied; then it is rebuilt from the
            // lines plus droittimbre, so lines of 100 and 50 with droittimbre 1 give 151. An
            // unsaved document, with numero 0, returns before the dialog is created.
            var myverif = verifupdatedoc();
            if (myverif?.Length > 0)
            {
                DXMessageBox.Show(myverif);
                return;
            }
            long mynumdoc = 0;
            decimal totalttc = 0;
            decimal totalbrutttc = 0;
            decimal totalnetht = 0;
            decimal timbre = 0;
            decimal mydocremise = 0;
            decimal mydocvremise = 0;
            decimal mydocvremisettc = 0;
            decimal totalht = 0;

            string libdoc = null;
            var j = MyDataContext.Entity;
            mynumdoc = j.cdevisnumero;
            totalttc = j.totalttc;
            totalnetht = j.totalnetht;
            timbre = j.droittimbre;
            mydocremise = j.remise;
            mydocvremise = j.vremise;
            totalht = j.totalbrutht;

            if (mydocremise > 0) totalbrutttc = MyDataContext.Listedets.ToList().Sum(x => x.totalttc) + timbre;
            else totalbrutttc = totalttc;
            libdoc = "Devis";
            if (mynumdoc == 0) return;
            masterremise dlg = new masterremise();

            masterremiseViewModel vm =
             new masterremiseViewModel(dlg);
            Dictionary<string, object> myparams = new Dictionary<string, object>();
            myparams.Add("documentid", j.cdevisid);
            myparams.Add("Mytitle", libdoc + " de Vente N° : " + mynumdoc);
            myparams.Add("Myinitnet", totalttc);
            myparams.Add("Myinitbrutnet", totalbrutttc);
            myparams.Add("Myinithtnet", totalnetht);
            myparams.Add("Myinitpremise", mydocremise);
            myparams.Add("Myinitvremise", mydocvremise);
            // Myvremisettc is passed as 0, since nothing above assigns it.
            myparams.Add("Myvremisettc", mydocvremisettc);
            myparams.Add("typeid", 0);
            myparams.Add("Myinittimbre", timbre);
            myparams.Add("Myinitht", totalht);

            vm.getparams(myparams);

            dlg.DataContext = vm;
            dlg.Closed += refreshallafter_Closed;
            // Modal; on close refreshallafter_Closed refreshes the document and reloads its lines.
            dlg.ShowDialog();
        }
        catch (Exception ex)
        {
        }

    }

    private void refreshallafter_Closed(object sender, EventArgs e)
    {
        try
        {
            // The document is refreshed first, then the lines.
            this.MyDataContext.myrefresh();
            this.MyDataContext.remplirgriddet();
        }
        catch (Exception ex)
        {
        }
    }

    private void Rr_Closed(object sender, EventArgs e)
    {
        try
        {
            this.MyDataContext.myrefresh();
        }
        catch (Exception ex)
        {
        }
    }

    private void griddet_Loaded(object sender, RoutedEventArgs e)
    {
        try
        {
            // initrow0 creates the entry editors once the grid's columns exist; their positions
            // are set later in Griddet_LayoutUpdated, after the grid view is loaded.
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

    private void initrow0()
    {
        try
        {
            // TabIndex numbering for new entry editors starts at 4 and advances only for columns
            // with TabStop; the others get -1. Example: qte and prixht as tab stops and totalht
            // not give 4, 5 and -1, and the add button then gets 6.
            int mypos = 4;
            // Only visible columns take part, in visible order; "ordre" and any field name
            // starting with "action" get no editor.
            foreach (var col in this.griddet.Columns.Where(x => x.Visible == true && x.FieldName != "ordre" && !x.FieldName.StartsWith("action")).OrderBy(x => x.VisibleIndex))
            {
                string myname = "lb_" + col.FieldName;
                LayoutItem myitem = this.dynamicInputPanel.FindChild<LayoutItem>(myname);
                // An item already in the panel under the lb_ name is reused: removing and
                // re-adding it moves it to the end of the children, so panel order follows column
                // order. It is recorded in layoutItems but gets no TabIndex from mypos.
                if (myitem != null) {
                    layoutItems.Add(myitem);
                    this.dynamicInputPanel.Children.Remove(myitem);
                    this.dynamicInputPanel.Children.Add(myitem);

                    continue;
                }

                // Génération dynamique des éléments de disposition
                LayoutItem column0 = new LayoutItem
                {
                    LabelPosition = LayoutItemLabelPosition.Top,
                    Label = col.Header.ToString()!="" ? col.Header: "   ",
                    Tag = myname,
                    Name = myname,
                    FontWeight = FontWeights.DemiBold,
                    HorizontalContentAlignment = HorizontalAlignment.Center,
                    LabelHorizontalAlignment= HorizontalAlignment.Center
                };
                // Decimal columns and columns with SpinEditSettings get a SpinEdit with spinning
                // off, select-all on focus and validation on Enter rather than per keystroke;
                // other types get a plain TextEdit. Either editor is read-only unless the column's
                // AllowEditing is exactly True, so Default counts as read-only.
                var myeditsettings = col.EditSettings;
                if (col.FieldType.Name == "Decimal" ||
                    (myeditsettings != null && myeditsettings is SpinEditSettings))
                {
                    SpinEdit myedit = new SpinEdit
                    {
                        IsReadOnly = col.AllowEditing != DevExpress.Utils.DefaultBoolean.True,
                        DisplayFormatString = col.ActualEditSettings.DisplayFormat,
                        AllowSpin = false,
                        SelectAllOnMouseUp = true,
                        SelectAllOnGotFocus = true,
                        HorizontalAlignment=HorizontalAlignment.Stretch,

                        Tag = col.FieldName,
                        Name = "spin_" + col.FieldName,
                        ValidateOnEnterKeyPressed=true,
                        ValidateOnTextInput=false,
                    };
                    myedit.EditValueChanged += Spinedit_EditValueChanged;
                    myedit.KeyDown += Spinedit_KeyDown;
                    // The same handler is attached to both KeyDown and PreviewKeyDown; Down arrow
                    // and F2 are marked handled in the preview pass, so they act only once.
                    myedit.PreviewKeyDown += Spinedit_KeyDown;
                    // Width follows the column's ActualWidth through a binding, so resizing a
                    // column resizes its editor.
                    myedit.SetBinding(WidthProperty, new Binding("ActualWidth") { Source = col });
                    Binding myitembinding = new Binding("DataRow." + col.FieldName);
                    myedit.SetBinding(DevExpress.Xpf.Editors.TextEditBase.TextProperty, myitembinding);
                    column0.Content = myedit;
                    myedit.TabIndex = col.TabStop ? mypos : -1;
                }
                else
                {
                    TextEdit myedit = new TextEdit
                    {
                        IsReadOnly = col.AllowEditing != DevExpress.Utils.DefaultBoolean.True,
                        
                        Tag = col.FieldName,
                        Name = "text_" + col.FieldName,
                    };
                    myedit.SetBinding(WidthProperty, new Binding("ActualWidth") { Source = col });
                    var mybinding = new Binding("DataRow." + col.FieldName);
                    myedit.SetBinding(DevExpress.Xpf.Editors.TextEditBase.TextProperty, mybinding);
                    column0.Content = myedit;
                    myedit.TabIndex = col.TabStop ? mypos : -1;
                }
                layoutItems.Add(column0);
                this.dynamicInputPanel.Children.Add(column0);
                if (col.TabStop) mypos++;
            }
            // The add button is moved from lgjournal into the panel after all generated items, so
            // it comes last in both order and tab sequence.
            this.btaddrow0.TabIndex = mypos;
            this.lgjournal.Children.Remove(this.btaddrow0);
            this.dynamicInputPanel.Children.Add(this.btaddrow0);
        }
        catch (Exception ex)
        {
        }
    }

    private void Spinedit_EditValueChanged(object sender, DevExpress.Xpf.Editors.EditValueChangedEventArgs e)
    {
        try
        {
            // Changes made while currentcalcrow0 is set come from affectrow0tospinedit or
            // changevaluerow0 and are ignored.
            if (this.currentcalcrow0) return;
            SpinEdit spintxt = (SpinEdit)sender;
            if (spintxt == null) return;
            var FieldName = spintxt.Tag;
            if (FieldName != null)
                FieldName = FieldName.ToString();
            decimal FieldValue = 0;
            // A null or empty value changes nothing. A value that fails to parse reaches
            // changevaluerow0 as 0, because TryParse sets its out argument to 0 on failure.
            if (e.NewValue != null && e.NewValue.ToString() != "")
            {
                var b = decimal.TryParse(e.NewValue.ToString(), out FieldValue) ? FieldValue > 0 : false;
                changevaluerow0(FieldName.ToString(), FieldValue);
            }


        }
        catch (Exception ex)
        {
        }
    }

    private void Griddet_LayoutUpdated(object sender, EventArgs e)
    {
        try
        {
            // LayoutUpdated is raised after every layout pass; this handler does real work only
            // once, on the first pass after the grid view is loaded, and later realignment comes
            // from the size, source and column-chooser handlers.
            if (this.gridview.IsLoaded)
            {
                this.isgridloaded = true;
            }
            if (isgridloaded && !istextboxcreate)
            {
                this.CreateDynamiclayoutitems();
                this.istextboxcreate = true;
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
    private void CreateDynamiclayoutitems()
    {
        try
        {
             // Positions the entry items left to right starting 50 units in, one per visible
             // column except "ordre", each one unit narrower than its column. Example: qte 80,
             // prixht 100 and action 60 wide put qte at 50, prixht at 130 and the add button at
             // 230. A visible column with no matching item adds no width, so the items after it
             // sit further left.
             double mylabelwidth = 50;
            // This pass only collapses items of hidden columns; nothing in this method sets an
            // item back to Visible.
            foreach (var col in griddet.Columns.Where(x => x.Visible == false))
            {
                string myname = "lb_" + col.FieldName;
                LayoutItem myitem = this.dynamicInputPanel.FindChild<LayoutItem>(myname);
                if (myitem != null)
                {
                    myitem.Visibility = Visibility.Collapsed;
                }
            }
            foreach (var col in this.griddet.Columns.Where(x => x.Visible == true && x.FieldName!="ordre").OrderBy(x => x.VisibleIndex))
            {
                if (col.FieldName == "action")
                {
                    // The "action" column places the add button instead of an item, with the
                    // button as wide as the column.
                    double myw = col.ActualWidth;
                    this.btaddrow0.Width = myw;

                    Canvas.SetLeft(this.btaddrow0, mylabelwidth);
                    mylabelwidth += col.ActualWidth;
                    continue;
                }
                string myname = "lb_" + col.FieldName;
                LayoutItem myitem = this.dynamicInputPanel.FindChild<LayoutItem>(myname);
                if (myitem != null)
                {
                    double myw = col.ActualWidth;
                    myitem.Margin = new Thickness(0, 0, 0, 0);
                    myitem.Width = myw - 1;
                    myitem.MinWidth = myw - 1;
                    Canvas.SetLeft(myitem, mylabelwidth);
                    mylabelwidth += col.ActualWidth;
                }
            }
        }
        catch (Exception ex)
        {
        }
    }
    private bool isnewrow()
    {
        try
        {
            // True when no data row is focused, the state btcancelClick leaves; any exception
            // counts as false.
            return (this.gridview.FocusedRowHandle == GridControl.InvalidRowHandle);
        }
        catch (Exception ex)
        {
            
        }
        return false;
    }
    /// <summary>
    /// Filled by showjournal with the date as dd/MM/yyyy text and the net ht unit price of the last
    /// sale; both are cleared at the start of each call.
    /// </summary>
    private string Mylastdate { get; set; } = "";
    private decimal Mylastventeht { get; set; } = 0;
    private void showjournal(long prodid,long Myclientid)
    {
        try
        {
            Mylastdate = "";
            Mylastventeht = 0;
            // Finds the latest sale of the product to the client across two sources: lines of cbls
            // whose document is not transferred, and lines of cfactures with no such filter. Each
            // query returns its own latest line, the later of the two wins and ties go to the
            // larger line id. A product id of 0 returns with both results empty.
            if (prodid == 0) return;
            var q4 = from l1 in mydbinit.mycontext.detcbls.AsNoTracking()
                     join l3 in mydbinit.mycontext.cbls.AsNoTracking() on l1.cblid equals l3.cblid
                     where l1.produitid == prodid && l3.clientid == Myclientid && l3.transfere == false
                     select new journalproduit
                     {
                         docid = l1.detcblid,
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
                         date = l3.cbldate,
                         totalttcnet = l1.totalttcnet,
                         typeid = 2,
                         doclibelle = "BL",
                         doctype = "Vente"
                     };
            var q5 = q4.OrderByDescending(x => x.date.Date)
                  .ThenByDescending(x => x.docid).FirstOrDefault();

            var q6 = from l1 in mydbinit.mycontext.detcfactures.AsNoTracking()
                     where l1.produitid == prodid
                     join l3 in mydbinit.mycontext.cfactures.AsNoTracking() on l1.cfactureid equals l3.cfactureid where l3.clientid== Myclientid
                     select new journalproduit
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
                     };
            var q7 = q6.OrderByDescending(x => x.date.Date).FirstOrDefault();

            var q8 = new List<journalproduit>();
            if (q5 != null) q8.Add(q5);
            if (q7 != null) q8.Add(q7);
            var myresult = q8.OrderByDescending(x => x.date.Date)
                  .ThenByDescending(x => x.docid).FirstOrDefault();
            if (myresult != null)
            {
                // The unit price is totalhtnet / qte, so 90 over 3 gives 30. With qte 0 the
                // division throws after the date was set, so the date remains while the price
                // stays 0, and settxtjournal then shows no last-sale part.
                Mylastdate= myresult.date.ToString("dd/MM/yyyy");
                Mylastventeht = myresult.totalhtnet/myresult.qte;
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
            // isadd true describes the view model's SelectedProduct; false takes the product of
            // the current grid line, stores it as SelectedProduct on the view model, then
            // describes it. The text gives produitlibelle, ht_vente and ttc_vente with three
            // decimals, plus the last sale only when its price is positive and its date is set.
            if (isadd)
            {
                if (MyDataContext.SelectedProduct != null)
                {

                    showjournal(MyDataContext.SelectedProduct.produitid, MyDataContext.Myclientid);
                    string mylastvente = "";
                    if (Mylastventeht > 0 && !string.IsNullOrEmpty(Mylastdate)) mylastvente = string.Format("Dernier VenteHT {0}  Le {1}", Mylastventeht.ToString("0.000"), Mylastdate);
                    txtjournal.Text = string.Format("{0}   PrixHT {1} PrixTTC {2}  {3}", MyDataContext.SelectedProduct.produitlibelle, MyDataContext.SelectedProduct.ht_vente.ToString("0.000"), MyDataContext.SelectedProduct.ttc_vente.ToString("0.000"), mylastvente);
                }
                else txtjournal.Text = "";
            }
            else
            {
                // With no focused data row, the text is left as it was.
                if (this.griddet.CurrentItem != null && this.gridview.FocusedRowHandle != GridControl.InvalidRowHandle)
                {
                    txtjournal.Text = "";
                    var rr=this.griddet.CurrentItem as Detailvente;
                    if (rr == null) return;
                    
                    var prod = MyDataContext.LookUpproduits.Where(x => x.produitid == rr.produitid).FirstOrDefault();
                    if (prod != null) MyDataContext.SelectedProduct = prod;
                    else
                    {
                        txtjournal.Text = "";
                        return;
                    }
                    if (MyDataContext.SelectedProduct != null)
                    {

                        showjournal(MyDataContext.SelectedProduct.produitid, MyDataContext.Myclientid);
                        string mylastvente = "";
                        if (Mylastventeht > 0 && !string.IsNullOrEmpty(Mylastdate)) mylastvente = string.Format("Dernier VenteHT {0}  Le {1}", Mylastventeht.ToString("0.000"), Mylastdate);
                        txtjournal.Text = string.Format("{0}   PrixHT {1} PrixTTC {2}  {3}", MyDataContext.SelectedProduct.produitlibelle, MyDataContext.SelectedProduct.ht_vente.ToString("0.000"), MyDataContext.SelectedProduct.ttc_vente.ToString("0.000"), mylastvente);
                    }
                    else txtjournal.Text = "";
                }
            }
        }
        catch (Exception ex)
        {
        }
    }
    private void griddet_CurrentItemChanged(object sender, CurrentItemChangedEventArgs e)
    {
        try
        {
            // Every change of current line runs showjournal's two queries and may replace the view
            // model's SelectedProduct.
            settxtjournal(false);

        }
        catch (Exception ex)
        {
        }
    }

    private void griddet_MouseDoubleClick(object sender, MouseButtonEventArgs e)
    {
        try
        {

            // Same editmultiple window as editdetcolor, but opened with ShowDialog, without the
            // matching lines and with the flag before them false.
            if (!mydbinit.Istaillecouleur) return;
            if (isnewrow()) return;
            var cc = this.griddet.CurrentItem;
            if (cc == null) return;
            var row = (Detailvente)cc;
            var dd = MyDataContext.LookUpproduits.Where(x => x.produitid == row.produitid).FirstOrDefault();
            editmultiple me = new editmultiple(MyDataContext.Entity.cdevisdate, 0, (long)row.produitid, MyDataContext.Entity.cdevisid, false, true,MyDataContext.Entity.siteid, null, 0, dd, false, null);
            me.Closed += Me_Closed;
            me.ShowDialog();
                     
        }
        catch (Exception ex)
        {
        }
    }

    private void Me_Closed(object sender, EventArgs e)
    {
        try
        {
            // Reloads both the document and its lines after editmultiple closes.
            MyDataContext.myrefresh();
            MyDataContext.remplirgriddet();
        }
        catch (Exception ex)
        {
        }
    }

    private void btclose_Click(object sender, RoutedEventArgs e)
    {
        try
        {
            MyDataContext.MyClose();

        }
        catch (Exception ex)
        {
        }
    }

    private void btshowjournal_Click(object sender, RoutedEventArgs e)
    {
        try
        {
            // The entry row's product, when one is selected, takes precedence over the current
            // grid line.
            if (MyDataContext.Myproduitid.HasValue)
            {
                MyDataContext.ShowMyJournal(MyDataContext.Myproduitid);
            }
            else if (this.griddet.CurrentItem != null && this.gridview.FocusedRowHandle != GridControl.InvalidRowHandle)
            {
                txtjournal.Text = "";
                var rr = this.griddet.CurrentItem as Detailvente;
                if (rr == null) return;

                MyDataContext.ShowMyJournal(rr.produitid);
            }
        }
        catch (Exception ex)
        {
        }
    }

    private void linknote_Click(object sender, RoutedEventArgs e)
    {
        try
        {
            notedocView c = new notedocView(this.MyDataContext, 0, this.MyDataContext.Entity.cdevisid);
            c.Closed += Cmpp_Closed;
            mydbinit.Showwindow(c);
        }
        catch (Exception ex)
        {
        }
    }

    private void updateinfoclient()
    {
        try
        {
            // Only available in edit mode; the modal infosclient dialog is owned by the first
            // MetroWindow when one is found, and on close Wpinfoclt_Closed calls reload rather
            // than myrefresh.
            if (!MyDataContext.Isedit) return;
            infosclient w = new infosclient(this.MyDataContext, 0, this.MyDataContext.Entity.cdevisid);
            w.Closed += Wpinfoclt_Closed;
            try
            {
                var w1 = Application.Current.Windows.OfType<MetroWindow>().FirstOrDefault();
                if (w1 != null) w.Owner = w1;
            }
            catch (Exception ex)
            {
            }
            w.ShowDialog();
        }
        catch (Exception ex)
        {
        }
    }

    private void Wpinfoclt_Closed(object sender, EventArgs e)
    {
        try
        {
            this.MyDataContext.reload();
        }
        catch (Exception ex)
        {
        }
    }

    private void txtraison_KeyDown(object sender, KeyEventArgs e)
    {
        try
        {
            // F12 held during any key event in this field opens the client details dialog.
            if (Keyboard.IsKeyDown(Key.F12))
            {
                e.Handled = true;

                this.updateinfoclient();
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
            this.updateinfoclient();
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

    private void txtreference_EditValueChanged(object sender, EditValueChangedEventArgs e)
    {
        try
        {
            // A typed reference resolves the product through setproduitbycode, and clearing it
            // clears the view model's product. lookproduct_EditValueChanged also writes this
            // editor, so a product chosen in the lookup comes back through here by its reference.
            if (e.NewValue != null)
            {
                string refcode = e.NewValue.ToString();
                if (!string.IsNullOrEmpty(refcode)) MyDataContext.setproduitbycode(e.NewValue.ToString());
                else MyDataContext.Myproduitid = null;
            }
            else MyDataContext.Myproduitid = null;
        }
        catch (Exception ex)
        {
        }
    }

    private void changevaluerow0(string FieldName,decimal FieldValue)
    {
        try
        {
            if (Row0 == null) return;
            // Recalculates Row0 after one entry editor changes, using the same formulas as
            // gridview_ValidateCell plus a remise3 field that is cleared whenever a remise is
            // derived. No value checks happen here; addrow0 checks qte and prixht later. The flag
            // is set before any change so the editor writes below do not come back in; a field
            // name with no case still refreshes the editors.
            currentcalcrow0 = true;
            decimal myvalue = FieldValue;
            switch (FieldName)
            {
                case "qte":
                    Row0.qte =  myvalue;

                    // qte 4 with prixht 2.5 gives totalht 10, then calculprix fills the ttc and
                    // net values.
                    Row0.totalht = Row0.qte * Row0.prixht;
                    calculprix(Row0, FieldName, myvalue);
                    break;
                case "prixht":
                    Row0.prixht = myvalue;
                    Row0.totalht = Row0.qte * Row0.prixht;
                    Row0.prixttc = Row0.prixht * (1 + (Row0.dc + Row0.fodec) / 100) * (1 + Row0.tva / 100);
                    calculprix(Row0, FieldName, myvalue);
                    break;
                case "remise":
                    Row0.remise = myvalue;
                  
                    calculprix(Row0, FieldName, myvalue);
                    break;
                case "remise2":
                    Row0.remise2 = myvalue;
                    calculprix(Row0, FieldName, myvalue);

                    break;
                case "remise3":
                    Row0.remise3 = myvalue;
                    calculprix(Row0, FieldName, myvalue);
                    break;
                case "totalht":
                    Row0.totalht = myvalue;
                    
                    // A qte of 0 makes this division throw; the catch skips affectrow0tospinedit,
                    // so the editors keep their old values while Row0.totalht already holds the
                    // new one.
                    Row0.prixht = Row0.totalht / Row0.qte;
                    Row0.prixttc = Row0.prixht * (1 + (Row0.dc + Row0.fodec) / 100) * (1 + Row0.tva / 100);
                    calculprix(Row0, FieldName, myvalue);
                    break;
                case "prixttc":
                    
                    Row0.prixttc = myvalue;
                    Row0.totalttc = myvalue * Row0.qte;
                    Row0.prixttc = Row0.totalttc / Row0.qte;
                    Row0.totalht = Row0.totalttc / ((1 + (Row0.dc + Row0.fodec) / 100) * (1 + Row0.tva / 100));
                    Row0.prixht = Row0.totalht / Row0.qte;
                    calculprix(Row0, FieldName, myvalue);
                    break;
                case "totalttc":
                    
                    Row0.totalttc = myvalue;
                    Row0.prixttc = Row0.totalttc / Row0.qte;
                    Row0.totalht = Row0.totalttc / ((1 + (Row0.dc + Row0.fodec) / 100) * (1 + Row0.tva / 100));
                    Row0.prixht = Row0.totalht / Row0.qte;
                    calculprix(Row0, FieldName, myvalue);
                    break;
                case "prixttcnet":
                   
                    Row0.prixttcnet = myvalue;
                    Row0.totalttcnet = myvalue * Row0.qte;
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
                        // totalttc 80 with a net of 60 gives remise 25, with remise2 and remise3
                        // cleared.
                        Row0.remise = (1 - Row0.totalttcnet / Row0.totalttc) * 100;
                        Row0.remise2 = 0;
                        Row0.remise3 = 0;
                    }
                    break;
                case "totalttcnet":
                    
                    Row0.totalttcnet = myvalue;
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
                    Row0.totalhtnet = myvalue;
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
                        Row0.remise = (1 - Row0.totalhtnet / Row0.totalht) * 100;
                        Row0.remise2 = 0;
                        Row0.remise3 = 0;
                    }
                    break;
            }
            // All SpinEdits are rewritten from Row0 so the derived fields show at once; the flag
            // is still set, and affectrow0tospinedit clears it when done.
            affectrow0tospinedit();
            
            return;
        }
        catch (Exception ex)
        {
        }
        finally
        {
            // The flag is cleared on every exit from the try, including the returns above and
            // failures.
            currentcalcrow0 = false;
        }
        currentcalcrow0 = false;
    }
    private void affectrow0tospinedit()
    {
        try
        {
            // Writes each Row0 field into the SpinEdit whose Tag matches its item's Tag without
            // the lb_ prefix; TextEdits and items without a Tag are skipped. The flag keeps these
            // writes from triggering changevaluerow0.
            currentcalcrow0 = true;
            foreach (LayoutItem myitem in this.layoutItems)
            {
                if (myitem.Tag == null)
                    continue;
                if (myitem.Tag.ToString().StartsWith("lb_"))
                {
                    string myname = myitem.Tag.ToString().Replace("lb_", "");
                    SpinEdit myedit = myitem.Content as SpinEdit;
                    // An editor with a null Tag throws here; the catch ends the loop with later
                    // editors unchanged, and the flag is still cleared after the catch.
                    if (myedit != null && myedit.Tag.ToString() == myname)
                    {
                        myedit.EditValue = Row0!.GetValue(myname);

                    }
                }
            }
        }
        catch (Exception ex)
        {
        }
        currentcalcrow0=false;
    }
}
