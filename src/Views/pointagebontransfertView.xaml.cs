/*
 * Runs a counting window for a transfer voucher, where lines are counted either when sent or when
 * received, depending on the voucher state in the view model's Entity. The constructor picks the
 * quantity column (qteenvoi when etatbontransfertid is 1, otherwise qterecu) and makes it editable
 * and tab-stoppable, and the key handler then skips columns that are not tab stops. Barcode entry
 * and row validation both update a Detailvente, pass it to editrowdet on the shared view model,
 * refresh the grid and put focus back on that quantity column at row handle -2147483647. The
 * confirm buttons call Envoyer, Confirmer or pointerall on the view model and then close the
 * window.
 */
using System;
using System.Linq;
using System.Windows;
using Galvalia.Model;
using Galvalia.ViewModels;
using System.Collections.ObjectModel;
using System.Windows.Input;
using DevExpress.Xpf.Grid;

namespace Galvalia.Views
{
    /// <summary>
    /// Logique d'interaction pour pointagebontransfertView.xaml
    /// </summary>
    public partial class pointagebontransfertView : Window
    {
        public string TileBT { get; set; }
        /// <summary>
        /// Typed copy of the view model also set as DataContext, so handlers can reach Entity,
        /// Listedets and editrowdet without casting.
        /// </summary>
        bontransfertViewModel MyDataContext;
        private ObservableCollection<Detailvente> Listedets { get; set; }

        public pointagebontransfertView(bontransfertViewModel _MyDataContext)
        {
            try
            {
                InitializeComponent();
                MyDataContext = _MyDataContext;
                DataContext = _MyDataContext;
                // State 1 opens the send count; any other state value opens the reception count.
                if (_MyDataContext.Entity.etatbontransfertid == 1)
                {
                    header.Content = "Bon Transfert N°" + _MyDataContext.Entity.bontransfertnumero + "  Pointage d'Envoi ";
                    // Only this column is unlocked and marked as a tab stop, so the Tab handler
                    // below stops on it instead of on the locked columns.
                    GridColumn col= griddet.Columns["qteenvoi"];
                    col.TabStop = true;
                    col.ReadOnly = false;
                    griddet.CurrentColumn = col;
                }
                else
                {
                    header.Content = "Bon Transfert N°" + _MyDataContext.Entity.bontransfertnumero + "  Pointage de Reception ";
                    GridColumn col = griddet.Columns["qterecu"];
                    col.TabStop = true;
                    col.ReadOnly = false;
                    griddet.CurrentColumn = col;
                }
            }
            catch { }
        }


        private void btclose_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void griddet_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            try
            {
                GridControl grid = sender as GridControl;
                ColumnBase col;

                int index = 0;

                // F2 and any Ctrl combination are marked handled so the grid ignores them, but the
                // switch below still runs, so Ctrl+Tab or Ctrl+Left still move the cell.
                if (e.Key == Key.F2)
                {
                    e.Handled = true;
                }
                else if ((Keyboard.Modifiers & ModifierKeys.Control) == ModifierKeys.Control)
                {
                    e.Handled = true;
                }

                // Turns the key into a direction: +1 for Tab, Enter and Right, -1 for Shift+Tab
                // and Left; any other key leaves 0 and the method returns.
                switch (e.Key)
                {
                    case Key.Tab:
                        if (Keyboard.Modifiers.HasFlag(ModifierKeys.Shift))
                        index = -1;
                        else
                        index = 1;
                        break;

                    case Key.Enter:
                        index = 1; break;

                    case Key.Right:
                        index = 1; break;

                    case Key.Left:
                        index = -1; break;
                }

                if (index == 0) return;
                
                // Keeps stepping until the current column is a tab stop, or until a step leaves
                // the column unchanged, which ends the loop at a point where the grid cannot move
                // further. Example: with only qteenvoi as a tab stop, Tab from reference moves
                // past each locked column until qteenvoi becomes current.
                do
                {
                    col = grid.CurrentColumn;
                    if (index == 1)
                    {
                        grid.View.MoveNextCell();
                        
                    }
                    else
                    {
                        grid.View.MovePrevCell();
                    }
                } while (!grid.CurrentColumn.TabStop && col != grid.CurrentColumn);

                // Marks the key handled so the grid does not make its own move on top of the move
                // done here.
                e.Handled = true;
            }
            catch (Exception)
            { }
        }



        /// <summary>
        /// After a row edit ends, sets the current column to reference and focuses row handle
        /// -2147483647; if that cell has no element yet, only the row focus changes.
        /// </summary>
        private void gridview_RowEditFinished(object sender, RowEditFinishedEventArgs e)
        {
            try
            {
                int rowindex = -2147483647;
                GridColumn col = griddet.Columns["reference"];
                griddet.CurrentColumn = col;
                System.Windows.FrameworkElement cell = gridview.GetCellElementByRowHandleAndColumn(rowindex, col);
                gridview.FocusedRowHandle = rowindex;
                if (cell == null) return;
                cell.Focus();
            }
            catch (Exception)
            { }
        }



        /// <summary>
        /// Enter on the add-row button has the same effect as clicking it.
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

        private void btcancelClick(object sender, RoutedEventArgs e)
        {
        }

        private void gridview_CellValueChanging(object sender, CellValueChangedEventArgs e)
        {

        }

        private void gridview_InvalidRowException(object sender, InvalidRowExceptionEventArgs e)
        {

        }

        private void gridview_ShowingEditor(object sender, ShowingEditorEventArgs e)
        {

        }

        private void gridview_ValidateCell(object sender, GridCellValidationEventArgs e)
        {

        }

        private void btaddrowClick(object sender, RoutedEventArgs e)
        {
            try
            {

                    // The first press only moves focus to row handle -2147483647; a second press,
                    // with that handle already focused, calls AddNewRow.
                    if (gridview.FocusedRowHandle == -2147483647)
                    {
                    gridview.AddNewRow();
                }
                    else { gridview.FocusedRowHandle = -2147483647; }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Decides whether a row edit is kept, and state carries that decision to the finally
        /// block: it stays 0 when the edit is dropped or rejected, and becomes 2 when the row
        /// passes.
        /// </summary>
        private void TableView_ValidateRow(object sender, GridRowValidationEventArgs e)
        {
            int state = 0;
            Detailvente mydetail = null;
            try
            {
                try
                {
                    object myfocus = System.Windows.Input.Keyboard.FocusedElement;
                    bool action = false;
                    GridColumn myfocuscol = gridview.FocusedColumn;
                    // The && is evaluated before the ||, so action becomes true when the focused
                    // column is action, or when the focused element's ToString text equals the
                    // in-place editor type name.
                    if (myfocuscol != null && myfocuscol.FieldName == "action" || (myfocus!=null && myfocus.ToString()== "DevExpress.Xpf.Editors.InplaceBaseEdit"))
                    { action = true; }
                        if (!action)
                        {
                            // The pending edit and its changes are dropped and Myproduitid is
                            // cleared; returning here still runs the finally block, but with state
                            // at 0 nothing is saved.
                            gridview.CancelRowEdit();
                            gridview.CancelRowChanges();
                            int rowindex = -2147483647;

                            GridColumn col = griddet.Columns["reference"];
                            griddet.CurrentColumn = col;
                            System.Windows.FrameworkElement cell = gridview.GetCellElementByRowHandleAndColumn(rowindex, col);
                            gridview.FocusedRowHandle = rowindex;
                            MyDataContext.Myproduitid = null;
                            return;
                        }
                }
                catch (Exception) { }

                // A null row leaves IsValid as it was and state at 0.
                if (e.Row == null) return;

                mydetail = e.Row as Detailvente;
                // Example: qte 3 makes the row valid and sets state to 2; qte 0 or a negative
                // value rejects the row and leaves state at 0.
                e.IsValid = mydetail.qte > 0;
                if (e.IsValid)
                {
                    state = 2;
                }
                return;
               
            }
            catch (Exception)
            {
                return;
            }
            finally
            {
                // Runs on every exit path, but only a row accepted above reaches editrowdet; the
                // grid is then refreshed and focus returns to the active quantity column at row
                // -2147483647.
                if (state > 0)
                {
                    MyDataContext.editrowdet(mydetail);
                    MyDataContext.Myproduitid = null;
                    griddet.RefreshData();
                    int rowindex = -2147483647;
                    GridColumn col =new GridColumn();
                        if(MyDataContext.Entity.etatbontransfertid==1) col= griddet.Columns["qteenvoi"];
                        else col= griddet.Columns["qterecu"];
                    griddet.CurrentColumn = col;
                    System.Windows.FrameworkElement cell = gridview.GetCellElementByRowHandleAndColumn(rowindex, col);
                    gridview.FocusedRowHandle = rowindex;
                    if (cell != null) cell.Focus();
                }
            }
        }

        private void bconfitmer_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // State 1 sends through Envoyer and any other state confirms through Confirmer;
                // Close is skipped when that call throws, because control jumps to the empty
                // catch.
                if (MyDataContext.Entity.etatbontransfertid == 1)
                {
                    MyDataContext.Envoyer();
                }
                else
                {
                    MyDataContext.Confirmer();
                }
                Close();
            }
            catch (Exception)
            { }
        }

        private void bpointerall_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // This button and the next differ only in the flag passed to pointerall: false
                // here, true there.
                MyDataContext.pointerall(false);
                Close();
            }
            catch (Exception)
            { }
        }

        private void bpointerallandConfirmer_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                MyDataContext.pointerall(true);
                Close();
            }
            catch (Exception)
            { }
        }

        /// <summary>
        /// On Enter with text in the box, finds the scanned product, adds one to the matching
        /// line's quantity for the current side, saves it through editrowdet and clears the box for
        /// the next scan.
        /// </summary>
        private void TextEdit_KeyDown(object sender, KeyEventArgs e)
        {
            try
            {

                DevExpress.Xpf.Editors.TextEdit input = sender as DevExpress.Xpf.Editors.TextEdit;

                if (e.Key == Key.Enter && !string.IsNullOrEmpty(input.Text))
                {
                    departmentContext mydbcontext = MyDataContext.mycontext;

                    Detailvente mydetail = null;
                    // With Istaillecouleur set, the text is matched only against produit2 barcode2
                    // in the database context; otherwise it is matched against the view model's
                    // LookUpproduits.
                    if (mydbinit.Istaillecouleur)
                    {
                        long IDbarcode = 0;
                        long.TryParse(input.Text.Trim(), out IDbarcode);
                        produit2 prod =  mydbcontext.produit2s.FirstOrDefault(x=>x.barcode2==input.Text.Trim());
                        
                        // An unknown code clears the box and stops without changing any line.
                        if(prod==null)
                        {
                            input.Text = null;
                            return;
                        }
                        mydetail = MyDataContext.Listedets.Where(x => x.produit2id == prod.produit2id).FirstOrDefault();

                    }
                    else
                    {
                        long produitid = 0;
                        bool islong = long.TryParse(input.Text.Trim(), out produitid);
                        // Matches barcode2, produitcode or, only when the text parses as a long,
                        // produitid; islong keeps text that fails to parse, which leaves produitid
                        // at 0, from matching a product whose id is 0.
                        produitsview prod = MyDataContext.LookUpproduits.FirstOrDefault(x => x.barcode2 == input.Text.Trim() || x.produitcode == input.Text.Trim() || (islong?x.produitid== produitid:false));
                        if (prod == null)
                        {
                            input.Text = null;
                            return;
                        }
                        mydetail = MyDataContext.Listedets.Where(x => x.produitid == prod.produitid).FirstOrDefault();
                    }

                    
                    // A send is counted only in state 1 on the site stored in siteid, and a
                    // receipt only in state 2 on the site stored in siterecepteurid. Example:
                    // state 2 on the receiving site raises qterecu from 4 to 5. Any other
                    // combination returns and leaves the text in the box.
                    if (MyDataContext.Entity.etatbontransfertid==1 && MyDataContext.Entity.siteid == mydbinit.mysite.siteid)
                    {
                        mydetail.qteenvoi += decimal.One;

                    }
                    else if(MyDataContext.Entity.etatbontransfertid == 2 && MyDataContext.Entity.siterecepteurid == mydbinit.mysite.siteid)
                    {
                        mydetail.qterecu += decimal.One;
                    }
                    else

                        return;


                    // Saves the line through the view model, then refreshes the grid so the new
                    // count is shown.
                    MyDataContext.editrowdet(mydetail);
                    MyDataContext.Myproduitid = null;
                    griddet.RefreshData();
                        
                    int rowindex = -2147483647;
                    
                    GridColumn col = new GridColumn();
                    if (MyDataContext.Entity.etatbontransfertid == 1) col = griddet.Columns["qteenvoi"];
                    else col = griddet.Columns["qterecu"];
                    griddet.CurrentColumn = col;
                    System.Windows.FrameworkElement cell = gridview.GetCellElementByRowHandleAndColumn(rowindex, col);
                    gridview.FocusedRowHandle = rowindex;
                    if (cell != null) cell.Focus();

                    input.Text = null;
                }
            }
            catch (Exception)
            { }

        }
    }
}
