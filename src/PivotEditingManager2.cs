/*
 * Extends the Syncfusion pivot editing manager so values typed into a WPF PivotGridControl are
 * checked, copied into the dispatchingdata rows of Listedata and carried into the pivot's subtotal
 * and grand total cells. The constructor hooks handlers on the grid's InternalGrid, either at once
 * or on Loaded, and QueryCellInfo gives editable value cells a TextBox. A commit is pushed on the
 * undo stack, raised as PivotValueEdited, checked through getvaluechanged and written to
 * sitedispid or qtetrans. It is then passed to the string ChangeValue, which gathers the affected
 * total cells and applies the per-cell ChangeValue to each. Ctrl+Z and Ctrl+Y replay that delta,
 * and F5 in mode 0 opens a dispatchingmultiexpView whose result is written back when it closes.
 */
using Galvalia.Model;
using Galvalia.Views;
using Microsoft.EntityFrameworkCore;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Input;
using Syncfusion.PivotAnalysis.Base;
using Syncfusion.Windows.ComponentModel;
using Syncfusion.Windows.Controls.Cells;
using Syncfusion.Windows.Controls.Grid;
using Syncfusion.Windows.Controls.PivotGrid;

namespace Galvalia
{
    /// <summary>
    /// Subclass of the library's PivotEditingManager that subscribes its own handlers to the grid's
    /// InternalGrid. It also holds the data list, site list and mode that those handlers need to
    /// map a grid cell to a dispatchingdata row.
    /// </summary>
    public class PivotEditingManager2 : PivotEditingManager
    {
        /// <summary>
        /// Read by InternalGrid_PrepareRenderCell: when true, any pivot cell flagged as an
        /// expander, or whose Tag text contains "ExpanderCell", is given the "Static" cell type.
        /// The constructor sets it to false.
        /// </summary>
        public bool HideExpanders { get; set; }

        /// <summary>
        /// Set by the constructor and nulled by both Dispose methods. Every handler dereferences
        /// it, so Dispose(bool) runs UnhookEvents before clearing it.
        /// </summary>
        private PivotGridControl pivotGrid;
        /// <summary>
        /// Set by HookEvents and cleared by UnhookEvents. Dispose(bool) unhooks and clears the
        /// stacks only while this is true.
        /// </summary>
        private bool isHooked;
        /// <summary>
        /// Cache for the PivotEngine's non-public GetKeyAt method. It is looked up through
        /// reflection on the first call to GetRowColumnPivotValuesAt and reused afterwards.
        /// </summary>
        private MethodInfo mInfo = null;
        /// <summary>
        /// Both stacks are created in HookEvents, so they stay null until the grid's events are
        /// hooked. Undo pops undoStack and pushes onto redoStack, and Redo does the reverse; the
        /// key handler checks Count before calling either.
        /// </summary>
        Stack<PivotValueEditedArgs2> undoStack, redoStack;
        /// <summary>
        /// Guards the undo push in InternalGrid_CommitCellInfo: while it is true, committed edits
        /// are not recorded on undoStack.
        /// </summary>
        private bool fromCommitCellInfo;
        /// <summary>
        /// Read by InternalGrid_QueryCellInfo: when false, value cells that also carry the
        /// TotalCell or GrandTotalCell flag keep their normal style and are not turned into text
        /// boxes. The constructor sets it to false.
        /// </summary>
        public bool AllowEditingOfTotalCells
        {
            get;
            set;
        }
        #region Public Members
        /// <summary>
        /// Raised from InternalGrid_CommitCellInfo after the edit has been pushed on undoStack and
        /// before any value is checked or written. A subscriber that sets Handled to true stops the
        /// rest of the commit, but the pushed entry stays on the stack.
        /// </summary>
        public event PivotValueEditedEvent2 PivotValueEdited;

        /// <summary>
        /// Set to the committed cell by InternalGrid_CommitCellInfo once the editing and
        /// modification checks pass, before header cells are filtered out.
        /// </summary>
        public RowColumnIndex EditedCell { get; set; }
        #endregion
        EditdispatchingView _window = null;
        /// <summary>
        /// Rows matched by reference, couleurlibelle, taillelibelle and sitedestid (or by
        /// sitedestid and produit2id after the dialog closes). The handlers write sitedispid and
        /// qtetrans straight onto these objects and pass the whole collection to
        /// dispatchingmultiexpView.
        /// </summary>
        public ObservableCollection<dispatchingdata> Listedata { get; set; }
        public ObservableCollection<dispatchingdata2> Listedata2 { get; set; }
        /// <summary>
        /// 0 selects the layout in which editable columns come in pairs, 7 and 8, then every fourth
        /// column after each; any other value selects the layout in which columns 7, 10, 13 and so
        /// on are editable. The F5 dialog is opened only in mode 0.
        /// </summary>
        public int Modeid { get; set; }
        /// <summary>
        /// Maps a header text in row 0 (compared with siteabrege) to a siteid and is used to check
        /// that a typed site id exists. The constructor replaces this initial list with its
        /// argument.
        /// </summary>
        List<site> listsite = new List<site>();
        /// <summary>
        /// Stores the arguments first, so a null grid still leaves the lists and mode set. It then
        /// hooks the grid events at once when the grid is loaded or already has an InternalGrid.
        /// Otherwise it subscribes to Loaded, which hooks them once, guarded by isHookEventsCalled,
        /// and only when the grid's EditManager text equals the base PivotEditingManager type name.
        /// </summary>
        public PivotEditingManager2(PivotGridControl pivotGrid, List<site> _listsite, EditdispatchingView currentww, ObservableCollection<dispatchingdata> lsls, int _modeid = 0) : base(pivotGrid)
        {
            
            this.pivotGrid = pivotGrid;
            Modeid = _modeid;
            HideExpanders = false;
            listsite = _listsite;
            Listedata = lsls;
            AllowEditingOfTotalCells = false;
           _window = currentww;
            // With no grid there is nothing to hook, so the undo and redo stacks stay null.
            if (pivotGrid == null)
                return;
            if (pivotGrid.IsLoaded)
                HookEvents();
            else
            {
                // HookEvents subscribes to InternalGrid, so it can run before Loaded as long as
                // that inner grid already exists.
                if (pivotGrid.InternalGrid!=null)
                    HookEvents();
                else //pivotgrid not loaded, so hook the HookEvents to pivotgrid
                    this.pivotGrid.Loaded += (a, b) => { if (isHookEventsCalled == false && pivotGrid.EditManager.ToString() == "Syncfusion.Windows.Controls.PivotGrid.PivotEditingManager")
                    { HookEvents(); isHookEventsCalled = true; } };
            }
            this.pivotGrid.Loaded -= (a, b) => UnhookEvents();

           
        }

        /// <summary>
        /// Set by the Loaded handler after it hooks and reset by UnhookEvents, so repeated Loaded
        /// events do not subscribe the handlers a second time.
        /// </summary>
        internal bool isHookEventsCalled { get; set; }
        /// <summary>
        /// Calls Dispose(true), which unhooks the handlers and drops the stacks when they were
        /// hooked, then clears the grid reference in every case.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            // Take yourself off the Finalization queue 
            // to prevent finalization code for this object
            // from executing a second time.
            GC.SuppressFinalize(this);

            if (pivotGrid != null)
            {
                pivotGrid.Loaded -= (a, b) => UnhookEvents();
                pivotGrid = null;
            }
        }

        /// <summary>
        /// Calls the engine's non-public GetKeyAt(row, column) through reflection and returns its
        /// result when that result is a List&lt;IComparable&gt;. It returns null when the method is
        /// not found or returns another type. calcFieldName receives the calculation name that
        /// GetCalculationNameFromGridRowColumnIndex derives from the column index.
        /// </summary>
        public List<IComparable> GetRowColumnPivotValuesAt(int row, int column, out string calcFieldName)
        {
            calcFieldName = GetCalculationNameFromGridRowColumnIndex(column);
            if (mInfo == null)
                mInfo = typeof(PivotEngine).GetMethod("GetKeyAt", BindingFlags.NonPublic | BindingFlags.Instance);
            List<IComparable> rowAt = null;

            if (mInfo != null)
                rowAt = mInfo.Invoke(pivotGrid.PivotEngine, new object[] { row, column }) as List<IComparable>;

            return rowAt;
        }

        public List<object> GetRawItemsFor(int row, int col)
        {
            // Returns null instead of throwing when the grid has no PivotEngine yet.
            return pivotGrid.PivotEngine != null ? pivotGrid.PivotEngine.GetRawItemsFor(row, col) : null;
        }

        #region Public Methods

        /// <summary>
        /// Sets a pivot cell from code. Value cells go through ChangeValue, so their totals move by
        /// the same difference. Other cells only have their displayed text replaced.
        /// </summary>
        public void SetCellValue(int row, int col, object newValue)
        {
            var pi = pivotGrid.PivotEngine[row, col];

            double result = 0;

            // j is the number of header rows above the data: one per pivot column field, plus one
            // more when there are several calculations. For example, 2 column fields and 3
            // calculations give j = 3, so row 2 of the same column is read and its text is passed
            // to ChangeValue as the calculation name.
            int j = (pivotGrid.PivotColumns.Count == 0 ? 0 : pivotGrid.PivotColumns.Count) + (pivotGrid.PivotCalculations.Count > 1 ? 1 : 0);
            string valueTDefajustementText = pivotGrid.PivotEngine[j - 1, col] != null ? pivotGrid.PivotEngine[j - 1, col].FormattedText : "";
            if (pi != null)
            {
                var oldValue = pi.FormattedText;
                // When the displayed text parses as a number it is used as the old value;
                // otherwise the raw Value is used, and ChangeValue adds the difference to it.
                if (pi.CellType.ToString().Contains("ValueCell"))
                {
                    bool isValueNumeric = double.TryParse(pi.FormattedText, out result);
                    ChangeValue(isValueNumeric ? pi.FormattedText : pi.Value, newValue, row, col, valueTDefajustementText);
                }
                else
                {
                    pi.FormattedText = newValue.ToString();
                    // For an expander header, the cell just past its covered range has every
                    // occurrence of the old text replaced by the new text, so a label there that
                    // contains the header text follows the rename. Column headers look to the
                    // right of the range, row headers below it.
                    if (pi.CellType == (PivotCellType.ExpanderCell | PivotCellType.ColumnHeaderCell))
                    {
                        CoveredCellInfo coveredCell = pivotGrid.InternalGrid.GetCoveredCell(new RowColumnIndex(row, col));
                        if (coveredCell != null)
                            pivotGrid.PivotEngine[row, coveredCell.Right + 1].FormattedText = pivotGrid.PivotEngine[row, coveredCell.Right + 1].FormattedText.Replace(oldValue, newValue.ToString());
                    }
                    else if (pi.CellType == (PivotCellType.ExpanderCell | PivotCellType.RowHeaderCell))
                    {
                        CoveredCellInfo coveredCell = pivotGrid.InternalGrid.GetCoveredCell(new RowColumnIndex(row, col));
                        if (coveredCell != null)
                            pivotGrid.PivotEngine[coveredCell.Bottom + 1, col].FormattedText = pivotGrid.PivotEngine[coveredCell.Bottom + 1, col].FormattedText.Replace(oldValue, newValue.ToString());
                    }
                }
            }

            // The edits above write to PivotEngine cells directly rather than through the grid
            // model, so the grid is told to repaint.
            pivotGrid.InternalGrid.InvalidateCells();
        }
        /// <summary>
        /// Pops the latest edit and calls ChangeValue with NewValue as the old value and OldValue
        /// as the new one, so the same difference is applied with the opposite sign. For example,
        /// an edit from 5 to 8 added 3 to the cell and its totals, and Undo adds -3. The entry then
        /// moves to redoStack. undoStack must not be empty.
        /// </summary>
        public void Undo()
        {
            var args = undoStack.Pop();
            if (args != null)
            {
                //just one 
                string calcName = GetCalculationNameFromGridRowColumnIndex(args.PivotColumnIndex);
                ChangeValue(args.NewValue, args.OldValue, args.PivotRowIndex, args.PivotColumnIndex, calcName);
                redoStack.Push(args);

                //focus current cell to the latest edited value
                pivotGrid.InternalGrid.CurrentCell.MoveTo(args.PivotRowIndex, args.PivotColumnIndex);

            }

        }
        /// <summary>
        /// Mirror of Undo: reapplies OldValue to NewValue, moves the entry back to undoStack and
        /// focuses the cell. redoStack must not be empty.
        /// </summary>
        public void Redo()
        {
            var args = redoStack.Pop();
            if (args != null)
            {
                //just one 
                string calcName = GetCalculationNameFromGridRowColumnIndex(args.PivotColumnIndex);
                ChangeValue(args.OldValue, args.NewValue, args.PivotRowIndex, args.PivotColumnIndex, calcName);
                undoStack.Push(args);

                //focus current cell to the latest edited value
                pivotGrid.InternalGrid.CurrentCell.MoveTo(args.PivotRowIndex, args.PivotColumnIndex);

            }
        }
        /// <summary>
        /// Updates one pivot cell by the difference between newValue and oldValue, or replaces it
        /// when it holds text, then rebuilds FormattedText from the calculation's Format. The
        /// string ChangeValue calls it for the edited cell and for each subtotal and grand total it
        /// reaches, passing the same old and new values, so every one of them moves by the same
        /// amount.
        /// </summary>
        protected virtual void ChangeValue(object oldValue, object newValue, int row1, int col1, PivotCellInfo pi)
        {
            double result = 0;
            double delta = 0;
            double newvalue = 0;
            string value = "";

            // Null on either side counts as 0, so clearing a cell subtracts the old value.
            if (oldValue == null)
                oldValue = 0;
            if (newValue == null)
                newValue = 0;

            // A cell with a summary but no value is seeded so the arithmetic below has a start: ""
            // for DisplayIfDiscreteValuesEqual summaries, 0 for all others.
            if (pi.Value == null && pi.Summary != null)
            {
                pi.Value = pi.Summary.GetType() == typeof(DisplayIfDiscreteValuesEqual) ? "" : 0;
            }


            bool isNewValueNumeric = false;
            bool isOldValueNumeric = false;

            if (pi.Value != null)
            {
                // Removes every character that is not a letter, digit, underscore or period before
                // parsing. For example "1 200" becomes "1200" and parses to 1200; text that still
                // does not parse stays a string.
                string numerictext2 = System.Text.RegularExpressions.Regex.Replace(newValue.ToString(), "[^a-zA-Z0-9_.]+", "");
                bool isnewvalueNumeric = double.TryParse(numerictext2, out newvalue);

                newValue = isnewvalueNumeric ? double.Parse(numerictext2) : numerictext2;

                #region To avoid editor exceptions.
                // With the indexed engine a non-empty text value is turned into a double first, so
                // the numeric branch below receives a number.
                if (pivotGrid.PivotEngine.UseIndexedEngine && pi.Value.GetType() == typeof(string) && !string.IsNullOrEmpty(pi.Value.ToString()))
                    pi.Value = double.Parse(pi.Value.ToString());
                #endregion
                if (pi.Value.GetType() != typeof(string))
                {

                    isNewValueNumeric = double.TryParse(newValue.ToString(), out result);
                    isOldValueNumeric = double.TryParse(oldValue.ToString(), out delta);
                    // The result is current value + (new - old), with any side that does not parse
                    // counted as 0; if the current value does not parse, only (new - old) is kept.
                    // Example: the cell holds 10 and the edit goes from 4 to 7, giving 13; a
                    // subtotal holding 50 gets the same +3 and becomes 53.
                    newvalue = !double.TryParse(pi.Value.ToString(), out newvalue) ? (isNewValueNumeric ? result : 0) - (isOldValueNumeric ? delta : 0) : newvalue + ((isNewValueNumeric ? result : 0) - (isOldValueNumeric ? delta : 0));

                    // Only cells whose type is ValueCell, alone or combined with TotalCell and/or
                    // GrandTotalCell, take the new value; any other cell keeps its Value but is
                    // still reformatted below.
                    if (pi.CellType == PivotCellType.ValueCell || pi.CellType == (PivotCellType.ValueCell | PivotCellType.TotalCell) || pi.CellType == (PivotCellType.ValueCell | PivotCellType.GrandTotalCell) || pi.CellType == (PivotCellType.ValueCell | PivotCellType.TotalCell | PivotCellType.GrandTotalCell))
                        pi.Value = newvalue;
                }
                else
                {
                    // A text cell is replaced by the new text rather than adjusted by a
                    // difference.
                    value = newValue.ToString() == null ? oldValue.ToString() : newValue.ToString();

                    if (pi.CellType == PivotCellType.ValueCell || pi.CellType == (PivotCellType.ValueCell | PivotCellType.TotalCell) || pi.CellType == (PivotCellType.ValueCell | PivotCellType.GrandTotalCell) || pi.CellType == (PivotCellType.ValueCell | PivotCellType.TotalCell | PivotCellType.GrandTotalCell))
                        pi.Value = value;
                }

            }
            else
            {
                // When the cell has no value at all, the new value is kept only if it parses as a
                // number; otherwise the old value's text is stored.
                value = !double.TryParse(newValue.ToString(), out newvalue) ? oldValue.ToString() : newValue.ToString();

                if (pi.CellType == PivotCellType.ValueCell || pi.CellType == (PivotCellType.ValueCell | PivotCellType.TotalCell) || pi.CellType == (PivotCellType.ValueCell | PivotCellType.GrandTotalCell) || pi.CellType == (PivotCellType.ValueCell | PivotCellType.TotalCell | PivotCellType.GrandTotalCell))
                    pi.Value = value;
            }
            // The calculation is picked by offset modulo the number of calculations: the row
            // offset past the column-field header rows when calculations run down rows, the column
            // offset past the row fields when they run across columns. Example: 2 row fields, 3
            // calculations, column 7 gives (7 - 2) % 3 = 2, the third calculation's Format.
            string formatstring = string.Empty;
            if (!pivotGrid.PivotEngine.ShowCalculationsAsColumns)
                formatstring = pivotGrid.PivotEngine.PivotCalculations[(row1 - pivotGrid.PivotEngine.PivotColumns.Count) % pivotGrid.PivotEngine.PivotCalculations.Count].Format;
            else
                formatstring = pivotGrid.PivotEngine.PivotCalculations[(col1 - pivotGrid.PivotEngine.PivotRows.Count) % pivotGrid.PivotEngine.PivotCalculations.Count].Format;
            string formatContext = "{0:" + formatstring + "}";
            // A .NET custom format made only of '#' placeholders renders zero as an empty string,
            // so zero is written out explicitly for "#.##" and "###" and the method returns. Only
            // a boxed double 0.0 or int 0 matches these checks.
            if (formatContext.Equals("{0:#.##}"))
            {
                if (pi.Value != null)
                    if (pi.Value.Equals(0.0) || pi.Value.Equals(0))
                    {
                        pi.FormattedText = "0.0";
                        return;
                    }
            }
            if (formatContext.Equals("{0:###}"))
            {
                if (pi.Value != null)
                    if (pi.Value.Equals(0) || pi.Value.Equals(0.0))
                    {
                        pi.FormattedText = "0";
                        return;
                    }
            }
            pi.FormattedText = string.Format("{0:" + formatstring + "}", pi.Value);
        }
        #endregion

        #region Constructor

        #endregion

        #region Private Members
        /// <summary>
        /// Subscribes the editing handlers only when InternalGrid exists; otherwise nothing is
        /// hooked and the stacks stay null. Each call creates new stacks, so earlier undo history
        /// is dropped, and the final invalidate makes QueryCellInfo reapply the TextBox style to
        /// every visible cell.
        /// </summary>
        private void HookEvents()
        {
            if (pivotGrid.InternalGrid != null)
            {
                this.pivotGrid.InternalGrid.QueryCellInfo += InternalGrid_QueryCellInfo;
                this.pivotGrid.InternalGrid.CommitCellInfo += InternalGrid_CommitCellInfo;
                this.pivotGrid.InternalGrid.CurrentCellStartEditing += InternalGrid_CurrentCellStartEditing;
                this.pivotGrid.InternalGrid.PrepareRenderCell += InternalGrid_PrepareRenderCell;
                this.pivotGrid.InternalGrid.LostFocus += InternalGrid_LostFocus;
                this.pivotGrid.InternalGrid.PreviewKeyDown += InternalGrid_PreviewKeyDown;
                this.pivotGrid.InternalGrid.CellClick += InternalGrid_CellClick;
                this.pivotGrid.InternalGrid.CurrentCellKeyDown += InternalGrid_CurrentCellKeyDown;
                undoStack = new Stack<PivotValueEditedArgs2>();
                redoStack = new Stack<PivotValueEditedArgs2>();
                isHooked = true;
                pivotGrid.InternalGrid.InvalidateCells();
            }


        }

        /// <summary>
        /// F5 in mode 0 opens the detail dialog for the current row. It reacts on columns 8, 12, 16
        /// and so on, or 7, 11, 15 and so on. The site header is read from row 0 at column - 3 for
        /// the first set and column - 2 for the second, so both columns of a group share one
        /// header: 8 and 7 both read column 5, 12 and 11 both read column 9.
        /// </summary>
        private void InternalGrid_CurrentCellKeyDown(object sender, GridCellKeyEventArgs e)
        {
            try
            {
                if (e.Key == Key.F5 && Modeid == 0)
                {
                    GridCurrentCell currentcell = pivotGrid.InternalGrid.CurrentCell;
                    if (currentcell == null)
                        return;
                    // This branch passes the column unchanged to the dialog; the branch below
                    // passes column + 1, so the dialog always receives the 8, 12, 16 column of the
                    // group.
                    if (currentcell.ColumnIndex == 8 || (currentcell.ColumnIndex > 8 && (currentcell.ColumnIndex - 8) % 4 == 0))
                    {
                        int TransRowIndex = currentcell.RowIndex;
                        int TransColIndex = currentcell.ColumnIndex;
                        string currentcouleurlib = "";
                        string currentreferencelib = "";

                        object referencecellule = pivotGrid.InternalGrid.Model[TransRowIndex, 0].CellValue;
                        object couleurcellule = pivotGrid.InternalGrid.Model[TransRowIndex, 1].CellValue;
                        object taillecellule = pivotGrid.InternalGrid.Model[TransRowIndex, 2].CellValue;
                        object transft = pivotGrid.InternalGrid.Model[TransRowIndex, 3].CellValue;
                        object transfs = pivotGrid.InternalGrid.Model[TransRowIndex, 4].CellValue;
                        var f = pivotGrid.InternalGrid.PivotEngine.DataSourceList;

                        object currentsite = pivotGrid.InternalGrid.Model[0, TransColIndex - 3].CellValue;
                        //get the current couleur
                        if (couleurcellule != null && couleurcellule.ToString() != "")
                        {
                            currentcouleurlib = couleurcellule.ToString();
                        }
                        else
                        {
                            //search the line and col countain the couleur
                            currentcouleurlib = getcouleurlib(TransRowIndex);
                        }
                        //get the current reference
                        if (referencecellule != null && referencecellule.ToString() != "")
                        {
                            currentreferencelib = referencecellule.ToString();
                        }
                        else
                        {
                            currentreferencelib = getreferencelib(TransRowIndex);
                        }
                        // All three lookups must give text before a Listedata row is searched; a
                        // header text that matches no site ends the handler without opening
                        // anything.
                        if (currentsite != null && currentsite.ToString() != "" && currentcouleurlib != "" && currentreferencelib != "")
                        {
                            var site = listsite.Where(x => x.siteabrege == currentsite.ToString()).FirstOrDefault();
                            if (site == null)
                                return;
                            int currentsiteid = site.siteid;
                            // A row matches only when all four keys agree: reference,
                            // couleurlibelle, taillelibelle taken from column 2, and the site id
                            // resolved from the header.
                            var selectededitingdata = Listedata.Where(x => x.reference == currentreferencelib
                             && x.couleurlibelle == currentcouleurlib && x.taillelibelle == taillecellule.ToString() && x.sitedestid == currentsiteid)
                            .FirstOrDefault();

                            if (selectededitingdata != null)
                            {
                                //edit detail for the current ligne
                                dispatchingmultiexpView newwindow = new dispatchingmultiexpView(selectededitingdata.produitid, selectededitingdata.produit2id, selectededitingdata.couleurid, selectededitingdata.tailleid, selectededitingdata.sitedestid, Listedata, listsite, TransRowIndex, TransColIndex, Modeid);
                                // Closed is subscribed before ShowDialog, which blocks until the
                                // window closes; Editmultiple_Closed then writes the dialog's
                                // details back to Listedata.
                                newwindow.Closed += Editmultiple_Closed;
                                newwindow.ShowDialog();
                            }
                        }

                    }
                    else if (currentcell.ColumnIndex == 7 || (currentcell.ColumnIndex > 7 && (currentcell.ColumnIndex - 7) % 4 == 0))
                    {
                        int TransRowIndex = currentcell.RowIndex;
                        int TransColIndex = currentcell.ColumnIndex;
                        string currentcouleurlib = "";
                        string currentreferencelib = "";

                        object referencecellule = pivotGrid.InternalGrid.Model[TransRowIndex, 0].CellValue;
                        object couleurcellule = pivotGrid.InternalGrid.Model[TransRowIndex, 1].CellValue;
                        object taillecellule = pivotGrid.InternalGrid.Model[TransRowIndex, 2].CellValue;
                        object transft = pivotGrid.InternalGrid.Model[TransRowIndex, 3].CellValue;
                        object transfs = pivotGrid.InternalGrid.Model[TransRowIndex, 4].CellValue;
                        var f = pivotGrid.InternalGrid.PivotEngine.DataSourceList;

                        object currentsite = pivotGrid.InternalGrid.Model[0, TransColIndex - 2].CellValue;
                        //get the current couleur
                        if (couleurcellule != null && couleurcellule.ToString() != "")
                        {
                            currentcouleurlib = couleurcellule.ToString();
                        }
                        else
                        {
                            //search the line and col countain the couleur
                            currentcouleurlib = getcouleurlib(TransRowIndex);
                        }
                        //get the current reference
                        if (referencecellule != null && referencecellule.ToString() != "")
                        {
                            currentreferencelib = referencecellule.ToString();
                        }
                        else
                        {
                            currentreferencelib = getreferencelib(TransRowIndex);
                        }
                        if (currentsite != null && currentsite.ToString() != "" && currentcouleurlib != "" && currentreferencelib != "")
                        {
                            var site = listsite.Where(x => x.siteabrege == currentsite.ToString()).FirstOrDefault();
                            if (site == null)
                                return;
                            int currentsiteid = site.siteid;
                            var selectededitingdata = Listedata.Where(x => x.reference == currentreferencelib
                             && x.couleurlibelle == currentcouleurlib && x.taillelibelle == taillecellule.ToString() && x.sitedestid == currentsiteid)
                            .FirstOrDefault();

                            if (selectededitingdata != null)
                            {
                                //edit detail for the current ligne
                                dispatchingmultiexpView newwindow = new dispatchingmultiexpView(selectededitingdata.produitid, selectededitingdata.produit2id, selectededitingdata.couleurid, selectededitingdata.tailleid, selectededitingdata.sitedestid, Listedata, listsite, TransRowIndex, TransColIndex+1, Modeid);
                                newwindow.Closed += Editmultiple_Closed;
                                newwindow.ShowDialog();
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {

            }
        }



        private void InternalGrid_CellClick(object sender, GridCellClickEventArgs e)
        {
          


        }
        /// <summary>
        /// Cancels and marks the start of editing as handled whenever neither editing flag is set
        /// on the grid. Once either flag is set, any cell may enter edit mode here; which cells
        /// look editable is decided in InternalGrid_QueryCellInfo.
        /// </summary>
        private void InternalGrid_CurrentCellStartEditing(object sender, SyncfusionCancelRoutedEventArgs e)
        {
           e.Cancel = !(pivotGrid.EnableSpecificColumnEditing || pivotGrid.EnableValueEditing);
            e.Handled = !(pivotGrid.EnableSpecificColumnEditing || pivotGrid.EnableValueEditing); //handled,so commit cellinfo not fired!
        }

        /// <summary>
        /// The isHooked check means a manager whose grid never had an InternalGrid skips unhooking
        /// here; the public Dispose still clears the grid reference afterwards.
        /// </summary>
        void Dispose(Boolean isDisposing)
        {
            // Check to see if Dispose has already been called. 
            if (isDisposing && isHooked)
            {
                UnhookEvents();

                undoStack = redoStack = null;
                pivotGrid = null;
            }
        }
        /// <summary>
        /// Detaches the editing handlers and clears both stacks while keeping the stack objects. It
        /// then resets isHooked and isHookEventsCalled so HookEvents, or the Loaded handler, can
        /// subscribe again later.
        /// </summary>
        private void UnhookEvents()
        {
            if (pivotGrid != null && this.pivotGrid.InternalGrid != null)
            {
                this.pivotGrid.InternalGrid.QueryCellInfo -= InternalGrid_QueryCellInfo;
                this.pivotGrid.InternalGrid.CommitCellInfo -= InternalGrid_CommitCellInfo;
                this.pivotGrid.InternalGrid.CurrentCellStartEditing -= InternalGrid_CurrentCellStartEditing;
                this.pivotGrid.InternalGrid.PrepareRenderCell -= InternalGrid_PrepareRenderCell;
                this.pivotGrid.InternalGrid.LostFocus -= InternalGrid_LostFocus;
                this.pivotGrid.InternalGrid.PreviewKeyDown -= InternalGrid_PreviewKeyDown;


                if (undoStack != null)
                    undoStack.Clear();
                if (redoStack != null)
                    redoStack.Clear();
                isHooked = false;
                isHookEventsCalled = false;
            }

        }

        /// <summary>
        /// Changes value in the underlying data source when edit occurs
        /// </summary>
        /// <param name="oldValue"></param>
        /// <param name="newValue"></param>
        /// <param name="row"></param>
        /// <param name="col"></param>
        /// <param name="propertyName"></param>
        private void ChangeValue(object oldValue, object newValue, int row, int col, string propertyName)
        {
            // row1 and col1 keep the edited cell, because row and col are reused below as cursors
            // that walk out to the totals.
            int row1 = row;
            int col1 = col;

            // First() requires a calculation whose FieldName equals propertyName; an empty or
            // unknown name throws InvalidOperationException before any cell is touched.
            PivotComputationInfo property = pivotGrid.PivotEngine.PivotCalculations.Where(c => c.FieldName == propertyName).First();
            int calcindex = pivotGrid.PivotEngine.PivotCalculations.IndexOf(property);
            // currentcalc shifts column indices and currentcalcbyrows shifts row indices to the
            // block of the edited calculation. Each is nonzero only in its own layout and only
            // with more than one calculation. Example: 3 calculations shown as columns and the
            // edited calculation at index 1 give currentcalc = 1 and currentcalcbyrows = 0.
            int currentcalc = pivotGrid.PivotEngine.ShowCalculationsAsColumns &&
                              pivotGrid.PivotEngine.PivotCalculations.Count > 1 ? calcindex : 0;
            int currentcalcbyrows = !pivotGrid.PivotEngine.ShowCalculationsAsColumns &&
                                    pivotGrid.PivotEngine.PivotCalculations.Count > 1 ? calcindex : 0;

            PivotCellInfo pp = pivotGrid.PivotEngine[row, col];
            // AddIfUnique keeps each index once, so the loops at the end visit each affected cell
            // once and the difference is not applied twice to the same total.
            BinaryList rowlist = new BinaryList();
            BinaryList collist = new BinaryList();

            if (pp == null)
                return;
            // Calculations across columns. Here currentcalcbyrows is always 0, because it is only
            // set when calculations are not shown as columns.
            if (pivotGrid.PivotEngine.ShowCalculationsAsColumns)
            {
                int currentrow = pivotGrid.PivotEngine.PivotRows.Count - 1;
                int currentcol = pivotGrid.PivotEngine.PivotColumns.Count - 1;
                bool Columnfound = true;

                // Walks outward through the row field levels, starting at the deepest: each pass
                // records the current row, then jumps to the summary row of the next outer level
                // found by scanning that level's header column. Example: with 2 row fields the
                // first pass records the edited row and finds the subtotal under column 0; the
                // second records that subtotal and the loop stops, leaving the edited row and one
                // subtotal row.
                while (Columnfound && currentrow > -1)
                {

                    currentrow--;
                    rowlist.AddIfUnique(row);

                    if (currentrow > -1)
                    {
                        row = GetNextSummaryDownRowIndex(row, currentrow) + currentcalcbyrows; // just one measure
                        if (row == -1)
                            Columnfound = false;
                    }
                }

                // The grand total row is RowCount - 2 for the non-indexed engine and RowCount - 1
                // for the indexed one.
                if (pivotGrid.ShowGrandTotals && !pivotGrid.PivotEngine.UseIndexedEngine)
                {
                    row = pivotGrid.PivotEngine.RowCount - 2 - currentcalcbyrows;
                    rowlist.AddIfUnique(row);
                }

                if (pivotGrid.ShowGrandTotals && pivotGrid.PivotEngine.UseIndexedEngine)
                {
                    row = pivotGrid.PivotEngine.RowCount - 1 - currentcalcbyrows;
                    rowlist.AddIfUnique(row);
                }


                col = col1;
                row = row1;

                Columnfound = true;
                // Same walk for column levels: each pass records the current column and jumps
                // right to the summary column of the next outer column level, scanning along that
                // level's header row.
                while (Columnfound && currentcol > -1)
                {
                    currentcol--;
                    collist.AddIfUnique(col);
                    if (currentcol > -1)
                    {
                        col = GetNextSummaryOverColIndex(currentcol, col);
                        if (col == -1)
                            Columnfound = false;
                    }
                }


                // The grand total block is at the right edge, and the column is moved left by the
                // number of calculations after the edited one. Example: ColumnCount 20, 3
                // calculations, editing calculation 0 with the non-indexed engine gives 20 - 2 - 2
                // = 16.
                if (pivotGrid.ShowGrandTotals && !pivotGrid.PivotEngine.UseIndexedEngine)
                {
                    col = pivotGrid.PivotEngine.ColumnCount - 2 - (pivotGrid.PivotEngine.PivotCalculations.Count - currentcalc - 1);
                    collist.AddIfUnique(col);
                }
                if (pivotGrid.ShowGrandTotals && pivotGrid.PivotEngine.UseIndexedEngine)
                {
                    col = pivotGrid.PivotEngine.ColumnCount - 1 - (pivotGrid.PivotEngine.PivotCalculations.Count - currentcalc - 1);
                    collist.AddIfUnique(col);
                }

                // Applies the change to every pair of collected row and column indices: the edited
                // cell, its row subtotals, its column subtotals and the cells where they cross.
                // Only cells other than the edited one are invalidated here.
                foreach (int rw in rowlist)
                {
                    foreach (int cl in collist)
                    {
                        pp = pivotGrid.PivotEngine[rw, cl];
                        if (pp != null)
                        {
                            ChangeValue(oldValue, newValue, rw, cl, pp);
                            if (rw != row1 || cl != col1)
                                pivotGrid.InternalGrid.InvalidateCell(GridRangeInfo.Cell(rw, cl));
                        }
                    }
                }
            }
            else
            {
                // Calculations down rows. Here currentcalc is always 0, because it is only set
                // when calculations are shown as columns.
                int currentrow = pivotGrid.PivotEngine.PivotRows.Count - 1;
                int currentcol = pivotGrid.PivotEngine.PivotColumns.Count - 1;
                bool Columnfound = true;

                while (Columnfound && currentrow > -1)
                {

                    currentrow--;
                    rowlist.AddIfUnique(row);

                    if (currentrow > -1)
                    {
                        row = GetNextSummaryDownRowIndex(row, currentrow);
                        if (row == -1)
                            Columnfound = false;
                    }
                }

                // In this branch the added term is 0, so the grand total row is RowCount minus the
                // number of column fields; for example RowCount 30 with 2 column fields gives row
                // 28.
                if (pivotGrid.ShowGrandTotals)
                    rowlist.AddIfUnique(pivotGrid.PivotEngine.RowCount - (pivotGrid.PivotEngine.PivotColumns.Count + (pivotGrid.PivotEngine.ShowCalculationsAsColumns && pivotGrid.PivotCalculations.Count > 1 ? 1 : 0)));


                col = col1;
                row = row1;
                Columnfound = true;
                while (Columnfound && currentcol > -1)
                {

                    currentcol--;
                    collist.AddIfUnique(col);
                    if (currentcol > -1)
                    {
                        col = GetNextSummaryOverColIndex(currentcol, col) + currentcalc;
                        if (col == -1)
                            Columnfound = false;
                    }
                }
                if (pivotGrid.ShowGrandTotals)
                {
                    // In this branch the condition is false, so the grand total column is
                    // ColumnCount - 2.
                    col = pivotGrid.PivotEngine.ShowCalculationsAsColumns ? pivotGrid.PivotEngine.ColumnCount - 2 - (pivotGrid.PivotEngine.PivotCalculations.Count - currentcalc - 1) :
                        pivotGrid.PivotEngine.ColumnCount - 2;

                    collist.AddIfUnique(col);
                }

                foreach (int rw in rowlist)
                {
                    foreach (int cl in collist)
                    {
                        pp = pivotGrid.PivotEngine[rw, cl];
                        if (pp != null)
                        {
                            ChangeValue(oldValue, newValue, rw, cl, pp);
                            if (rw != row1 || cl != col1)
                                pivotGrid.InternalGrid.InvalidateCell(GridRangeInfo.Cell(rw, cl));
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Starting at col on header row row1, moves left until it reaches an expander cell, column
        /// 0 or a null cell, then returns the column just past that cell's covered span, where that
        /// group's summary sits. Example with calculations down rows: an expander at column 3
        /// covering 3 to 5 gives 3 + 2 + 1 = 6. It returns -1 when the cell where the scan stopped
        /// is null.
        /// </summary>
        private int GetNextSummaryOverColIndex(int row1, int col)
        {
            int cellIndex = -1;
            var oldcol = col;
            PivotCellInfo pp = pivotGrid.PivotEngine[row1, col];
            while (pp != null && ((int)pp.CellType & (int)PivotCellType.ExpanderCell) == 0 && col > 0)
            {
                col--;
                pp = pivotGrid.PivotEngine[row1, col];
            }
            // With calculations as columns the edited column's calculation offset is added.
            // Example: expander at column 4 covering 4 to 6, 2 row fields, 2 calculations, edited
            // column 7 gives 4 + (7 - 2) % 2 + 3 = 8. When the cell has no CellRange the span
            // counts as 1.
            if (pivotGrid.PivotEngine[row1, col] != null)
                cellIndex = pivotGrid.PivotEngine.ShowCalculationsAsColumns ? col + ((oldcol - pivotGrid.PivotEngine.PivotRows.Count) % pivotGrid.PivotEngine.PivotCalculations.Count) + ((pivotGrid.PivotEngine[row1, col]).CellRange == null ? 1 : pivotGrid.PivotEngine[row1, col].CellRange.Right - pivotGrid.PivotEngine[row1, col].CellRange.Left + 1) :
                                                                          col + ((pivotGrid.PivotEngine[row1, col]).CellRange == null ? 1 : pivotGrid.PivotEngine[row1, col].CellRange.Right - pivotGrid.PivotEngine[row1, col].CellRange.Left) + 1;
            return cellIndex;
        }

        /// <summary>
        /// Vertical twin of GetNextSummaryOverColIndex: moves up column col1 from row to the
        /// nearest expander, then returns the row just past its covered span, or -1 when the cell
        /// where the scan stopped is null.
        /// </summary>
        private int GetNextSummaryDownRowIndex(int row, int col1)
        {
            int cellIndex = -1;
            var oldrow = row;
            PivotCellInfo pp = pivotGrid.PivotEngine[row, col1];
            while (pp != null && ((int)pp.CellType & (int)PivotCellType.ExpanderCell) == 0 && row > 0)
            {
                row--;
                pp = pivotGrid.PivotEngine[row, col1];
            }
            // Here the calculation offset is added when calculations run down rows, taken from the
            // starting row past the column-field header rows. Example with calculations as
            // columns: an expander at row 5 covering rows 5 to 7 gives 5 + 3 = 8.
            if (pivotGrid.PivotEngine[row, col1] != null)
                cellIndex = pivotGrid.PivotEngine.ShowCalculationsAsColumns ? row + ((pivotGrid.PivotEngine[row, col1]).CellRange == null ? 1 : pivotGrid.PivotEngine[row, col1].CellRange.Bottom - pivotGrid.PivotEngine[row, col1].CellRange.Top + 1) :
                                                                           row + ((oldrow - pivotGrid.PivotEngine.PivotColumns.Count) % pivotGrid.PivotEngine.PivotCalculations.Count) + ((pivotGrid.PivotEngine[row, col1]).CellRange == null ? 1 : pivotGrid.PivotEngine[row, col1].CellRange.Bottom - pivotGrid.PivotEngine[row, col1].CellRange.Top + 1);
            return cellIndex;
        }

        /// <summary>
        /// Ctrl+Z undoes and Ctrl+Y redoes, each only when its stack holds entries. While a cell is
        /// being edited the key only cancels that edit, and in every case the key is marked handled
        /// so the grid does not act on it as well.
        /// </summary>
        private void InternalGrid_PreviewKeyDown(object sender, KeyEventArgs e)
        {
          
            var pivotgrid = sender as PivotGridControlBase;
            if (e.Key == Key.Z && ((System.Windows.Input.Keyboard.Modifiers & ModifierKeys.Control) != 0))
            {
                if (pivotgrid != null && pivotgrid.CurrentCell != null && pivotgrid.CurrentCell.IsEditing)//In cellType combobox, before redo/undo, cell will be in editing state.
                    pivotgrid.CurrentCell.CancelEdit();//so cell is commit with same old value and which leads exception .
                else
                    if (undoStack != null && undoStack.Count > 0)
                    Undo();
                e.Handled = true;
            }
            else
                if (e.Key == Key.Y && ((System.Windows.Input.Keyboard.Modifiers & ModifierKeys.Control) != 0))
            {
                if (pivotgrid != null && pivotgrid.CurrentCell != null && pivotgrid.CurrentCell.IsEditing)//In cellType combobox, before redo/undo, cell will be in editing state.
                    pivotgrid.CurrentCell.CancelEdit();//so cell is commit with same old value and which leads exception .
                else
                    if (redoStack != null && redoStack.Count > 0)
                    Redo();
                e.Handled = true;
            }
        }

        /// <summary>
        /// LostFocus also reaches this handler when focus moves between elements inside the grid,
        /// such as into a cell editor, so the current cell is deactivated only when keyboard focus
        /// has left the grid entirely.
        /// </summary>
        private void InternalGrid_LostFocus(object sender, RoutedEventArgs e)
        {
           

            var pivotgrid = sender as PivotGridControlBase;
            if (pivotgrid != null && !pivotgrid.IsKeyboardFocusWithin)
            {
                if (pivotgrid.CurrentCell != null)
                    pivotgrid.CurrentCell.Deactivate();
            }
        }
        private void InternalGrid_PrepareRenderCell(object sender, GridPrepareRenderCellEventArgs e)
        {
            if (HideExpanders)
            {
                // Cells outside the engine's row and column counts are skipped before the engine
                // is indexed.
                if (e.Cell.RowIndex < pivotGrid.PivotEngine.RowCount)
                {
                    if (e.Cell.ColumnIndex < pivotGrid.PivotEngine.ColumnCount)
                    {
                        var pivotcellinfo = pivotGrid.PivotEngine[e.Cell.RowIndex, e.Cell.ColumnIndex];
                        if (((int)pivotcellinfo.CellType & (int)PivotCellType.ExpanderCell) != 0 || (pivotcellinfo.Tag != null && pivotcellinfo.Tag.ToString().Contains("ExpanderCell")))
                            e.Style.CellType = "Static";
                    }
                }
            }
        }

        /// <summary>
        /// Returns the row's column 1 text, or else the nearest non-blank column 1 text found by
        /// walking up toward row 2; rows 0 and 1 are never read, and "" is returned when nothing is
        /// found.
        /// </summary>
        private string getcouleurlib(int row)
        {
            try
            {

                object couleurcellule = pivotGrid.InternalGrid.Model[row, 1].CellValue;
                //search the line and col countain the couleur
                if (couleurcellule != null && couleurcellule.ToString() != "")
                {
                    return couleurcellule.ToString();
                }
                int i;
                for (i = row; i >= 2; i--)
                {
                    object couleurprecedente = pivotGrid.InternalGrid.Model[i, 1].CellValue;
                    if (couleurprecedente != null && couleurprecedente.ToString() != "")
                    {
                        return couleurprecedente.ToString();
                    }
                }

            }
            catch (Exception ex)
            {
                throw;
            }
            return "";
        }

        /// <summary>
        /// Same search as getcouleurlib but in column 0, giving the reference text for the row.
        /// </summary>
        private string getreferencelib(int row)
        {
            try
            {

                object referencecellule = pivotGrid.InternalGrid.Model[row, 0].CellValue;
                if (referencecellule != null && referencecellule.ToString() != "")
                {
                    return referencecellule.ToString();
                }
                int i;
                for (i = row; i >= 2; i--)
                {
                    object referenceprecedente = pivotGrid.InternalGrid.Model[i, 0].CellValue;
                    if (referenceprecedente != null && referenceprecedente.ToString() != "")
                    {
                        return referenceprecedente.ToString();
                    }
                }

            }
            catch (Exception ex)
            {
                throw;
            }
            return "";
        }

        /// <summary>
        /// Runs when a dispatchingmultiexpView closes and acts only when its DialogResult is true.
        /// The Listedata row is found by sitedestid and produit2id rather than by the four keys
        /// used to open the dialog. After the row is updated, pivotGrid.Refresh rebuilds the
        /// display from the data.
        /// </summary>
        private void Editmultiple_Closed(object sender, EventArgs e)
        {
            try
            {
                var dispatchingmultiexp = sender as dispatchingmultiexpView;
                if (dispatchingmultiexp != null)
                {
                    if (dispatchingmultiexp.DialogResult == true)
                    {
                        

                        List<detdispatching> currentsitedetails = dispatchingmultiexp.Listedets;

                        var currentdataligne = Listedata.Where(x => x.sitedestid == dispatchingmultiexp.siteid && x.produit2id == dispatchingmultiexp.produit2id).FirstOrDefault();
                        if (currentdataligne != null)
                        {
                            if (currentsitedetails != null && currentsitedetails.Any())
                            {
                                // Several details set sitedispid to 100 and qtetrans to the sum of
                                // their qte cast to int, for example 3 and 4 give 7. A single
                                // detail copies its siteid and qte, and none resets both fields to
                                // 0.
                                if (currentsitedetails.Count > 1)
                                {
                                    decimal transzone = currentsitedetails.Sum(x => x.qte);
                                    currentdataligne.sitedispid = 100;
                                    currentdataligne.qtetrans = (int)transzone;
                                }
                                else
                                {
                                    var currentd = currentsitedetails.FirstOrDefault();
                                    currentdataligne.sitedispid = currentd.siteid;
                                    currentdataligne.qtetrans = currentd.qte;
                                }

                            }
                            else
                            {
                                currentdataligne.sitedispid = 0;
                                currentdataligne.qtetrans = 0;
                            }
                            pivotGrid.Refresh();
                        }
                    }

                }
            }
            catch (Exception ex)
            {
             
            }
        }

        /// <summary>
        /// Runs when a cell edit is committed. After the guards it records the edit for undo and
        /// raises PivotValueEdited. Unless a subscriber handles it, it checks the typed value
        /// against the grid, writes the result into the matching Listedata row, and finally calls
        /// the string ChangeValue so the pivot cell and its totals move together.
        /// </summary>
        private void InternalGrid_CommitCellInfo(object sender, GridCommitCellInfoEventArgs e)
        {

            try
            {
                if (pivotGrid == null || pivotGrid.InternalGrid == null || pivotGrid.InternalGrid.CurrentCell == null
    || pivotGrid.InternalGrid.CurrentCell.Renderer == null)
                    return;

                // Stops when editing is disabled, or when the editor reports no change, unless
                // cells activate on double click; in that mode an unmodified commit still goes on.
                if (!(pivotGrid.EnableValueEditing || pivotGrid.EnableSpecificColumnEditing) ||
                    (!pivotGrid.InternalGrid.CurrentCell.Renderer.IsModified && pivotGrid.InternalGrid.Model.Options.ActivateCurrentCellBehavior != GridCellActivateAction.DblClickOnCell))
                    return;

                EditedCell = e.Cell;
                var pi = pivotGrid.PivotEngine[e.Cell.RowIndex, e.Cell.ColumnIndex];
                // NewValue comes from the editor's ControlValue, except for value cells flagged as
                // totals or with double-click activation, where the committed style value is used.
                // OldValue is the pivot cell's Value before the change.
                PivotValueEditedArgs2 args = new PivotValueEditedArgs2()
                {
                    Handled = false,
                    PivotColumnIndex = e.Cell.ColumnIndex,
                    PivotRowIndex = e.Cell.RowIndex,
                    NewValue = pi == null ? null : ((pi.CellType != (PivotCellType.ValueCell | PivotCellType.TotalCell)
                    && pivotGrid.InternalGrid.Model.Options.ActivateCurrentCellBehavior != GridCellActivateAction.DblClickOnCell) ? pivotGrid.InternalGrid.CurrentCell.Renderer.ControlValue : e.Style.CellValue),
                    OldValue = pi?.Value,
                    PivotCellInfo = pi
                };

                // Header, expander and calculation header cells leave before the undo push, so
                // only value and total cells reach the editing path.
                if (args.PivotCellInfo.CellType == (PivotCellType.ExpanderCell | PivotCellType.RowHeaderCell) || args.PivotCellInfo.CellType == (PivotCellType.ExpanderCell | PivotCellType.ColumnHeaderCell) ||
                    args.PivotCellInfo.CellType == (PivotCellType.HeaderCell | PivotCellType.RowHeaderCell) || args.PivotCellInfo.CellType == (PivotCellType.HeaderCell | PivotCellType.ColumnHeaderCell)
                    || args.PivotCellInfo.CellType == (PivotCellType.CalculationHeaderCell | PivotCellType.ColumnHeaderCell) || args.PivotCellInfo.CellType == (PivotCellType.CalculationHeaderCell | PivotCellType.RowHeaderCell))
                    return;

                if (!fromCommitCellInfo)
                    undoStack.Push(args);
                PivotValueEdited?.Invoke(this, args);

                if (args.Handled)
                    return;

                string calculationPropertyName;


                //check if expression cell
                if (args.PivotCellInfo != null)
                {
                    // && binds tighter than ||: the check path runs when Format is neither "#.##"
                    // nor null, or when Format is null and the cell has a value. Cells formatted
                    // "#.##" go straight to ChangeValue with the typed value.
                    if (args.PivotCellInfo.Format != "#.##" && args.PivotCellInfo.Format != null || args.PivotCellInfo.Format == null && args.PivotCellInfo.Value != null)
                    {
                        // A cleared entry counts as 0. In recognised columns the matching
                        // Listedata row is reset too: sitedispid for the 8, 12, 16 columns and
                        // qtetrans for the 7, 11, 15 columns in mode 0; in other modes qtetrans
                        // for columns 7, 10, 13.
                        if (string.IsNullOrEmpty(args.NewValue.ToString()))
                        {
                            args.NewValue = 0.0;
                            string currentcouleurlib = "";
                            string currentreferencelib = "";
                            if (Modeid == 0)
                            {
                                if (e.Cell.ColumnIndex == 8 || (e.Cell.ColumnIndex > 8 && (e.Cell.ColumnIndex - 8) % 4 == 0))
                                {
                                    int TransRowIndex = e.Cell.RowIndex;
                                    int TransColIndex = e.Cell.ColumnIndex;
                                    object referencecellule = pivotGrid.InternalGrid.Model[TransRowIndex, 0].CellValue;
                                    object couleurcellule = pivotGrid.InternalGrid.Model[TransRowIndex, 1].CellValue;
                                    object taillecellule = pivotGrid.InternalGrid.Model[TransRowIndex, 2].CellValue;
                                    object transft = pivotGrid.InternalGrid.Model[TransRowIndex, 3].CellValue;
                                    object transfs = pivotGrid.InternalGrid.Model[TransRowIndex, 4].CellValue;
                                    var f = pivotGrid.InternalGrid.PivotEngine.DataSourceList;

                                    object currentsite = pivotGrid.InternalGrid.Model[0, TransColIndex - 3].CellValue;
                                    //get the current couleur
                                    if (couleurcellule != null && couleurcellule.ToString() != "")
                                    {
                                        currentcouleurlib = couleurcellule.ToString();
                                    }
                                    else
                                    {
                                        //search the line and col countain the couleur
                                        currentcouleurlib = getcouleurlib(TransRowIndex);
                                    }
                                    //get the current reference
                                    if (referencecellule != null && referencecellule.ToString() != "")
                                    {
                                        currentreferencelib = referencecellule.ToString();
                                    }
                                    else
                                    {
                                        currentreferencelib = getreferencelib(TransRowIndex);
                                    }
                                    if (currentsite != null && currentsite.ToString() != "" && currentcouleurlib != "" && currentreferencelib != "")
                                    {
                                        var site = listsite.Where(x => x.siteabrege == currentsite.ToString()).FirstOrDefault();
                                        // A header that matches no site returns before
                                        // ChangeValue, so the pivot cell keeps its value, while
                                        // the entry already pushed on undoStack remains.
                                        if (site == null)
                                            return;
                                        int currentsiteid = site.siteid;
                                        int valeurnulle = 0;

                                        var currentdatatf = Listedata.Where(x => x.reference == currentreferencelib
                                        && x.couleurlibelle == currentcouleurlib && (x.taillelibelle == taillecellule?.ToString()) && x.sitedestid == currentsiteid)
                                        .FirstOrDefault();
                                        args.NewValue = valeurnulle;
                                        if (currentdatatf != null)
                                            currentdatatf.sitedispid = valeurnulle;
                                    }

                                }
                                else if (e.Cell.ColumnIndex == 7 || (e.Cell.ColumnIndex > 7 && (e.Cell.ColumnIndex - 7) % 4 == 0))
                                {
                                    int TransRowIndex = e.Cell.RowIndex;
                                    int TransColIndex = e.Cell.ColumnIndex;
                                    object referencecellule = pivotGrid.InternalGrid.Model[TransRowIndex, 0].CellValue;
                                    object couleurcellule = pivotGrid.InternalGrid.Model[TransRowIndex, 1].CellValue;
                                    object taillecellule = pivotGrid.InternalGrid.Model[TransRowIndex, 2].CellValue;
                                    object transft = pivotGrid.InternalGrid.Model[TransRowIndex, 3].CellValue;
                                    object transfs = pivotGrid.InternalGrid.Model[TransRowIndex, 4].CellValue;
                                    var f = pivotGrid.InternalGrid.PivotEngine.DataSourceList;

                                    object currentsite = pivotGrid.InternalGrid.Model[0, TransColIndex - 2].CellValue;
                                    //get the current couleur
                                    if (couleurcellule != null && couleurcellule.ToString() != "")
                                    {
                                        currentcouleurlib = couleurcellule.ToString();
                                    }
                                    else
                                    {
                                        //search the line and col countain the couleur
                                        currentcouleurlib = getcouleurlib(TransRowIndex);
                                    }
                                    //get the current reference
                                    if (referencecellule != null && referencecellule.ToString() != "")
                                    {
                                        currentreferencelib = referencecellule.ToString();
                                    }
                                    else
                                    {
                                        currentreferencelib = getreferencelib(TransRowIndex);
                                    }
                                    if (currentsite != null && currentsite.ToString() != "" && currentcouleurlib != "" && currentreferencelib != "")
                                    {
                                        var site = listsite.Where(x => x.siteabrege == currentsite.ToString()).FirstOrDefault();
                                        if (site == null)
                                            return;
                                        int currentsiteid = site.siteid;
                                        int valeurnulle = 0;

                                        var currentdatatf = Listedata.Where(x => x.reference == currentreferencelib
                                        && x.couleurlibelle == currentcouleurlib && x.taillelibelle == taillecellule?.ToString() && x.sitedestid == currentsiteid)
                                        .FirstOrDefault();
                                        args.NewValue = valeurnulle;
                                        if (currentdatatf != null)
                                            currentdatatf.qtetrans = valeurnulle;
                                    }
                                }
                            }
                            else if (e.Cell.ColumnIndex == 7 || (e.Cell.ColumnIndex > 7 && (e.Cell.ColumnIndex - 7) % 3 == 0))
                            {
                                int TransRowIndex = e.Cell.RowIndex;
                                int TransColIndex = e.Cell.ColumnIndex;
                                object referencecellule = pivotGrid.InternalGrid.Model[TransRowIndex, 0].CellValue;
                                object couleurcellule = pivotGrid.InternalGrid.Model[TransRowIndex, 1].CellValue;
                                object taillecellule = pivotGrid.InternalGrid.Model[TransRowIndex, 2].CellValue;
                                object transft = pivotGrid.InternalGrid.Model[TransRowIndex, 3].CellValue;
                                object transfs = pivotGrid.InternalGrid.Model[TransRowIndex, 4].CellValue;
                                var f = pivotGrid.InternalGrid.PivotEngine.DataSourceList;

                                object currentsite = pivotGrid.InternalGrid.Model[0, TransColIndex - 2].CellValue;
                                //get the current couleur
                                if (couleurcellule != null && couleurcellule.ToString() != "")
                                {
                                    currentcouleurlib = couleurcellule.ToString();
                                }
                                else
                                {
                                    //search the line and col countain the couleur
                                    currentcouleurlib = getcouleurlib(TransRowIndex);
                                }
                                //get the current reference
                                if (referencecellule != null && referencecellule.ToString() != "")
                                {
                                    currentreferencelib = referencecellule.ToString();
                                }
                                else
                                {
                                    currentreferencelib = getreferencelib(TransRowIndex);
                                }
                                if (currentsite != null && currentsite.ToString() != "" && currentcouleurlib != "" && currentreferencelib != "")
                                {
                                    var site = listsite.Where(x => x.siteabrege == currentsite.ToString()).FirstOrDefault();
                                    if (site == null)
                                        return;
                                    int currentsiteid = site.siteid;
                                    int valeurnulle = 0;

                                    var currentdatatf = Listedata.Where(x => x.reference == currentreferencelib
                                    && x.couleurlibelle == currentcouleurlib && x.taillelibelle == taillecellule?.ToString() && x.sitedestid == currentsiteid)
                                    .FirstOrDefault();
                                    args.NewValue = valeurnulle;
                                    if (currentdatatf != null)
                                        currentdatatf.qtetrans = valeurnulle;
                                }
                            }
                        }
                        else if (args.NewValue != null)
                        {
                            // Only a decimal point, thousands separators and a currency symbol are
                            // allowed, read in the current UI culture. For example "1,234" in an
                            // English culture gives 1234, while "-5" fails to parse and takes the
                            // zeroing path below.
                            double newTotal = 0;
                            bool parseResult = double.TryParse(args.NewValue.ToString(), System.Globalization.NumberStyles.AllowDecimalPoint | System.Globalization.NumberStyles.AllowThousands | System.Globalization.NumberStyles.AllowCurrencySymbol,
                                System.Globalization.CultureInfo.CurrentUICulture, out newTotal);
                            if (parseResult)
                            {
                                string currentcouleurlib = "";
                                string currentreferencelib = "";

                                if (Modeid == 0)
                                {
                                    if (e.Cell.ColumnIndex == 8 || (e.Cell.ColumnIndex > 8 && (e.Cell.ColumnIndex - 8) % 4 == 0))
                                    {
                                        int TransRowIndex = e.Cell.RowIndex;
                                        int TransColIndex = e.Cell.ColumnIndex;
                                        object referencecellule = pivotGrid.InternalGrid.Model[TransRowIndex, 0].CellValue;
                                        object couleurcellule = pivotGrid.InternalGrid.Model[TransRowIndex, 1].CellValue;
                                        object taillecellule = pivotGrid.InternalGrid.Model[TransRowIndex, 2].CellValue;
                                        object transft = pivotGrid.InternalGrid.Model[TransRowIndex, 3].CellValue;
                                        object transfs = pivotGrid.InternalGrid.Model[TransRowIndex, 4].CellValue;
                                        var f = pivotGrid.InternalGrid.PivotEngine.DataSourceList;

                                        object currentsite = pivotGrid.InternalGrid.Model[0, TransColIndex - 3].CellValue;
                                        //get the current couleur
                                        if (couleurcellule != null && couleurcellule.ToString() != "")
                                        {
                                            currentcouleurlib = couleurcellule.ToString();
                                        }
                                        else
                                        {
                                            //search the line and col countain the couleur
                                            currentcouleurlib = getcouleurlib(TransRowIndex);
                                        }
                                        //get the current reference
                                        if (referencecellule != null && referencecellule.ToString() != "")
                                        {
                                            currentreferencelib = referencecellule.ToString();
                                        }
                                        else
                                        {
                                            currentreferencelib = getreferencelib(TransRowIndex);
                                        }
                                        if (currentsite != null && currentsite.ToString() != "" && currentcouleurlib != "" && currentreferencelib != "")
                                        {
                                            var site = listsite.Where(x => x.siteabrege == currentsite.ToString()).FirstOrDefault();
                                            if (site == null)
                                                return;
                                            int currentsiteid = site.siteid;
                                            // In the 8, 12, 16 columns of mode 0, typing exactly
                                            // 100 opens the detail dialog instead of storing a
                                            // site; NewValue keeps the typed value, or becomes 0
                                            // when no Listedata row matches.
                                            if (newTotal == 100)
                                            {
                                                var selectededitingdata = Listedata.Where(x => x.reference == currentreferencelib
                                                 && x.couleurlibelle == currentcouleurlib && x.taillelibelle == taillecellule.ToString() && x.sitedestid == currentsiteid)
                                                .FirstOrDefault();
                                                if (selectededitingdata != null)
                                                {
                                                    //edit detail for the current ligne
                                                    dispatchingmultiexpView newwindow = new dispatchingmultiexpView(selectededitingdata.produitid, selectededitingdata.produit2id, selectededitingdata.couleurid, selectededitingdata.tailleid, selectededitingdata.sitedestid, Listedata, listsite, TransRowIndex, TransColIndex, Modeid);
                                                    newwindow.Closed += Editmultiple_Closed;
                                                    newwindow.ShowDialog();
                                                }
                                                else
                                                    args.NewValue = 0;
                                            }
                                            else
                                            {
                                                // Other values are checked by getvaluechanged. A
                                                // non-null result becomes NewValue and is stored in
                                                // sitedispid; a null result keeps the parsed number,
                                                // cast to int, so 7.9 would be stored as 7.
                                                object valuechanged = getvaluechanged(newTotal, e.Cell.RowIndex, e.Cell.ColumnIndex, pi, pivotGrid);
                                                var currentdatatf = Listedata.Where(x => x.reference == currentreferencelib
                                                && x.couleurlibelle == currentcouleurlib && x.taillelibelle == taillecellule.ToString() && x.sitedestid == currentsiteid)
                                                .FirstOrDefault();
                                                if (valuechanged != null)
                                                {
                                                    args.NewValue = valuechanged;
                                                    if (currentdatatf != null)
                                                        currentdatatf.sitedispid = (int)valuechanged;
                                                }
                                                else
                                                {
                                                    args.NewValue = newTotal;
                                                    if (currentdatatf != null)
                                                        currentdatatf.sitedispid = (int)newTotal;
                                                }
                                            }
                                        }

                                    }
                                    else if (e.Cell.ColumnIndex == 7 || (e.Cell.ColumnIndex > 7 && (e.Cell.ColumnIndex - 7) % 4 == 0))
                                    {
                                        int TransRowIndex = e.Cell.RowIndex;
                                        int TransColIndex = e.Cell.ColumnIndex;
                                        object referencecellule = pivotGrid.InternalGrid.Model[TransRowIndex, 0].CellValue;
                                        object couleurcellule = pivotGrid.InternalGrid.Model[TransRowIndex, 1].CellValue;
                                        object taillecellule = pivotGrid.InternalGrid.Model[TransRowIndex, 2].CellValue;
                                        object transft = pivotGrid.InternalGrid.Model[TransRowIndex, 3].CellValue;
                                        object transfs = pivotGrid.InternalGrid.Model[TransRowIndex, 4].CellValue;
                                        var f = pivotGrid.InternalGrid.PivotEngine.DataSourceList;

                                        object currentsite = pivotGrid.InternalGrid.Model[0, TransColIndex - 2].CellValue;
                                        //get the current couleur
                                        if (couleurcellule != null && couleurcellule.ToString() != "")
                                        {
                                            currentcouleurlib = couleurcellule.ToString();
                                        }
                                        else
                                        {
                                            //search the line and col countain the couleur
                                            currentcouleurlib = getcouleurlib(TransRowIndex);
                                        }
                                        //get the current reference
                                        if (referencecellule != null && referencecellule.ToString() != "")
                                        {
                                            currentreferencelib = referencecellule.ToString();
                                        }
                                        else
                                        {
                                            currentreferencelib = getreferencelib(TransRowIndex);
                                        }
                                        if (currentsite != null && currentsite.ToString() != "" && currentcouleurlib != "" && currentreferencelib != "")
                                        {
                                            var site = listsite.Where(x => x.siteabrege == currentsite.ToString()).FirstOrDefault();
                                            if (site == null)
                                                return;
                                            int currentsiteid = site.siteid;
                                            // Same check for the quantity columns 7, 11, 15 of
                                            // mode 0, with the accepted value stored in qtetrans.
                                            object valuechanged = getvaluechanged(newTotal, e.Cell.RowIndex, e.Cell.ColumnIndex, pi, pivotGrid);
                                            var currentdatatf = Listedata.Where(x => x.reference == currentreferencelib && x.couleurlibelle == currentcouleurlib && x.taillelibelle == taillecellule.ToString() && x.sitedestid == currentsiteid)
                                            .FirstOrDefault();
                                            if (valuechanged != null)
                                            {
                                                args.NewValue = valuechanged;
                                                if (currentdatatf != null)
                                                    currentdatatf.qtetrans = (int)valuechanged;
                                            }
                                            else
                                            {
                                                args.NewValue = newTotal;
                                                if (currentdatatf != null)
                                                    currentdatatf.qtetrans = (int)newTotal;
                                            }
                                        }
                                    }
                                    else
                                    {
                                        // Outside the recognised columns the parsed number is
                                        // passed through to ChangeValue unchanged.
                                        args.NewValue = newTotal;
                                    }
                                }
                                else if (e.Cell.ColumnIndex == 7 || (e.Cell.ColumnIndex > 7 && (e.Cell.ColumnIndex - 7) % 3 == 0))
                                {
                                    int TransRowIndex = e.Cell.RowIndex;
                                    int TransColIndex = e.Cell.ColumnIndex;
                                    object referencecellule = pivotGrid.InternalGrid.Model[TransRowIndex, 0].CellValue;
                                    object couleurcellule = pivotGrid.InternalGrid.Model[TransRowIndex, 1].CellValue;
                                    object taillecellule = pivotGrid.InternalGrid.Model[TransRowIndex, 2].CellValue;
                                    object transft = pivotGrid.InternalGrid.Model[TransRowIndex, 3].CellValue;
                                    object transfs = pivotGrid.InternalGrid.Model[TransRowIndex, 4].CellValue;
                                    var f = pivotGrid.InternalGrid.PivotEngine.DataSourceList;

                                    object currentsite = pivotGrid.InternalGrid.Model[0, TransColIndex - 2].CellValue;
                                    //get the current couleur
                                    if (couleurcellule != null && couleurcellule.ToString() != "")
                                    {
                                        currentcouleurlib = couleurcellule.ToString();
                                    }
                                    else
                                    {
                                        //search the line and col countain the couleur
                                        currentcouleurlib = getcouleurlib(TransRowIndex);
                                    }
                                    //get the current reference
                                    if (referencecellule != null && referencecellule.ToString() != "")
                                    {
                                        currentreferencelib = referencecellule.ToString();
                                    }
                                    else
                                    {
                                        currentreferencelib = getreferencelib(TransRowIndex);
                                    }
                                    if (currentsite != null && currentsite.ToString() != "" && currentcouleurlib != "" && currentreferencelib != "")
                                    {
                                        var site = listsite.Where(x => x.siteabrege == currentsite.ToString()).FirstOrDefault();
                                        if (site == null)
                                            return;
                                        int currentsiteid = site.siteid;
                                        object valuechanged = getvaluechanged(newTotal, e.Cell.RowIndex, e.Cell.ColumnIndex, pi, pivotGrid);
                                        var currentdatatf = Listedata.Where(x => x.reference == currentreferencelib
                                        && x.couleurlibelle == currentcouleurlib && x.taillelibelle == taillecellule.ToString() && x.sitedestid == currentsiteid)
                                        .FirstOrDefault();
                                        if (valuechanged != null)
                                        {
                                            args.NewValue = valuechanged;
                                            if (currentdatatf != null)
                                                currentdatatf.qtetrans = (int)valuechanged;
                                        }
                                        else
                                        {
                                            args.NewValue = newTotal;
                                            if (currentdatatf != null)
                                                currentdatatf.qtetrans = (int)newTotal;
                                        }
                                    }
                                }
                                else
                                {
                                    args.NewValue = newTotal;
                                }
                            }
                            else
                            {
                                // Text that fails the parse above is handled like a cleared entry:
                                // NewValue becomes 0 and the matching Listedata field is reset in
                                // recognised columns.
                                string currentcouleurlib = "";
                                string currentreferencelib = "";

                                if (Modeid == 0)
                                {
                                    if (e.Cell.ColumnIndex == 8 || (e.Cell.ColumnIndex > 8 && (e.Cell.ColumnIndex - 8) % 4 == 0))
                                    {
                                        int TransRowIndex = e.Cell.RowIndex;
                                        int TransColIndex = e.Cell.ColumnIndex;
                                        object referencecellule = pivotGrid.InternalGrid.Model[TransRowIndex, 0].CellValue;
                                        object couleurcellule = pivotGrid.InternalGrid.Model[TransRowIndex, 1].CellValue;
                                        object taillecellule = pivotGrid.InternalGrid.Model[TransRowIndex, 2].CellValue;
                                        object transft = pivotGrid.InternalGrid.Model[TransRowIndex, 3].CellValue;
                                        object transfs = pivotGrid.InternalGrid.Model[TransRowIndex, 4].CellValue;
                                        var f = pivotGrid.InternalGrid.PivotEngine.DataSourceList;

                                        object currentsite = pivotGrid.InternalGrid.Model[0, TransColIndex - 3].CellValue;
                                        //get the current couleur
                                        if (couleurcellule != null && couleurcellule.ToString() != "")
                                        {
                                            currentcouleurlib = couleurcellule.ToString();
                                        }
                                        else
                                        {
                                            //search the line and col countain the couleur
                                            currentcouleurlib = getcouleurlib(TransRowIndex);
                                        }
                                        //get the current reference
                                        if (referencecellule != null && referencecellule.ToString() != "")
                                        {
                                            currentreferencelib = referencecellule.ToString();
                                        }
                                        else
                                        {
                                            currentreferencelib = getreferencelib(TransRowIndex);
                                        }
                                        if (currentsite != null && currentsite.ToString() != "" && currentcouleurlib != "" && currentreferencelib != "")
                                        {
                                            var site = listsite.Where(x => x.siteabrege == currentsite.ToString()).FirstOrDefault();
                                            if (site == null)
                                                return;
                                            int currentsiteid = site.siteid;
                                            int valeurnulle = 0;

                                            var currentdatatf = Listedata.Where(x => x.reference == currentreferencelib
                                            && x.couleurlibelle == currentcouleurlib && (x.taillelibelle == taillecellule?.ToString()) && x.sitedestid == currentsiteid)
                                            .FirstOrDefault();
                                            args.NewValue = valeurnulle;
                                            if (currentdatatf != null)
                                                currentdatatf.sitedispid = valeurnulle;
                                        }

                                    }
                                    else if (e.Cell.ColumnIndex == 7 || (e.Cell.ColumnIndex > 7 && (e.Cell.ColumnIndex - 7) % 4 == 0))
                                    {
                                        int TransRowIndex = e.Cell.RowIndex;
                                        int TransColIndex = e.Cell.ColumnIndex;
                                        object referencecellule = pivotGrid.InternalGrid.Model[TransRowIndex, 0].CellValue;
                                        object couleurcellule = pivotGrid.InternalGrid.Model[TransRowIndex, 1].CellValue;
                                        object taillecellule = pivotGrid.InternalGrid.Model[TransRowIndex, 2].CellValue;
                                        object transft = pivotGrid.InternalGrid.Model[TransRowIndex, 3].CellValue;
                                        object transfs = pivotGrid.InternalGrid.Model[TransRowIndex, 4].CellValue;
                                        var f = pivotGrid.InternalGrid.PivotEngine.DataSourceList;

                                        object currentsite = pivotGrid.InternalGrid.Model[0, TransColIndex - 2].CellValue;
                                        //get the current couleur
                                        if (couleurcellule != null && couleurcellule.ToString() != "")
                                        {
                                            currentcouleurlib = couleurcellule.ToString();
                                        }
                                        else
                                        {
                                            //search the line and col countain the couleur
                                            currentcouleurlib = getcouleurlib(TransRowIndex);
                                        }
                                        //get the current reference
                                        if (referencecellule != null && referencecellule.ToString() != "")
                                        {
                                            currentreferencelib = referencecellule.ToString();
                                        }
                                        else
                                        {
                                            currentreferencelib = getreferencelib(TransRowIndex);
                                        }
                                        if (currentsite != null && currentsite.ToString() != "" && currentcouleurlib != "" && currentreferencelib != "")
                                        {
                                            var site = listsite.Where(x => x.siteabrege == currentsite.ToString()).FirstOrDefault();
                                            if (site == null)
                                                return;
                                            int currentsiteid = site.siteid;
                                            int valeurnulle = 0;

                                            var currentdatatf = Listedata.Where(x => x.reference == currentreferencelib
                                            && x.couleurlibelle == currentcouleurlib && x.taillelibelle == taillecellule?.ToString() && x.sitedestid == currentsiteid)
                                            .FirstOrDefault();
                                            args.NewValue = valeurnulle;
                                            if (currentdatatf != null)
                                                currentdatatf.qtetrans = valeurnulle;
                                        }
                                    }
                                    else
                                    {
                                        args.NewValue = newTotal;
                                    }
                                }
                                else if (e.Cell.ColumnIndex == 7 || (e.Cell.ColumnIndex > 7 && (e.Cell.ColumnIndex - 7) % 3 == 0))
                                {
                                    int TransRowIndex = e.Cell.RowIndex;
                                    int TransColIndex = e.Cell.ColumnIndex;
                                    object referencecellule = pivotGrid.InternalGrid.Model[TransRowIndex, 0].CellValue;
                                    object couleurcellule = pivotGrid.InternalGrid.Model[TransRowIndex, 1].CellValue;
                                    object taillecellule = pivotGrid.InternalGrid.Model[TransRowIndex, 2].CellValue;
                                    object transft = pivotGrid.InternalGrid.Model[TransRowIndex, 3].CellValue;
                                    object transfs = pivotGrid.InternalGrid.Model[TransRowIndex, 4].CellValue;
                                    var f = pivotGrid.InternalGrid.PivotEngine.DataSourceList;

                                    object currentsite = pivotGrid.InternalGrid.Model[0, TransColIndex - 2].CellValue;
                                    //get the current couleur
                                    if (couleurcellule != null && couleurcellule.ToString() != "")
                                    {
                                        currentcouleurlib = couleurcellule.ToString();
                                    }
                                    else
                                    {
                                        //search the line and col countain the couleur
                                        currentcouleurlib = getcouleurlib(TransRowIndex);
                                    }
                                    //get the current reference
                                    if (referencecellule != null && referencecellule.ToString() != "")
                                    {
                                        currentreferencelib = referencecellule.ToString();
                                    }
                                    else
                                    {
                                        currentreferencelib = getreferencelib(TransRowIndex);
                                    }
                                    if (currentsite != null && currentsite.ToString() != "" && currentcouleurlib != "" && currentreferencelib != "")
                                    {
                                        var site = listsite.Where(x => x.siteabrege == currentsite.ToString()).FirstOrDefault();
                                        if (site == null)
                                            return;
                                        int currentsiteid = site.siteid;
                                        int valeurnulle = 0;

                                        var currentdatatf = Listedata.Where(x => x.reference == currentreferencelib
                                        && x.couleurlibelle == currentcouleurlib && x.taillelibelle == taillecellule?.ToString() && x.sitedestid == currentsiteid)
                                        .FirstOrDefault();
                                        args.NewValue = valeurnulle;
                                        if (currentdatatf != null)
                                            currentdatatf.qtetrans = valeurnulle;
                                    }
                                }
                                else
                                {
                                    args.NewValue = newTotal;
                                }
                            }
                        }

                    }
                }
                // The calculation name is taken from the column index when calculations run across
                // columns and from the row index otherwise; ChangeValue then applies the change to
                // the cell and all the totals it reaches.
                calculationPropertyName = GetCalculationNameFromGridRowColumnIndex(pivotGrid.ShowCalculationsAsColumns ? args.PivotColumnIndex : args.PivotRowIndex);
                ChangeValue(args.OldValue, args.NewValue, args.PivotRowIndex, args.PivotColumnIndex, calculationPropertyName);

            }
            catch (Exception ex)
            {
              
            }
        }

        public ObservableCollection<dispatchingdata2> Lsdet2s { get; set; }
        /// <summary>
        /// Checks a value typed in a transfer column against the stock shown in the grid. It
        /// returns null when the column is not a transfer column, and the caller then keeps the
        /// typed value. It returns 0 when the value is refused or an exception was caught, and
        /// otherwise the accepted value as a boxed int.
        /// </summary>
        private object getvaluechanged(object newValue, int row1, int col1, PivotCellInfo pi, PivotGridControl _pivotGrid)
        {
            try
            {
                string currentcouleurlib = "";
                string currentreferencelib = "";
                #region tfg
                // Mode 0: the 8, 12, 16 columns hold a site id, while the 7, 11, 15 columns hold a
                // quantity whose target site is the id in the next column.
                if (Modeid == 0)
                {
                    if (col1 == 8 || (col1 > 8 && (col1 - 8) % 4 == 0))
                    {

                        var duty = pi.Key; // On row
                        var values = pi.RawValues;//


                        int newTotal = 0;
                        // The value must parse as an int; the caller passes a double, so 12
                        // arrives as "12" and passes, while 12.5 fails and gives 0.
                        bool parseResult = int.TryParse(newValue.ToString(), out newTotal);
                        if (!parseResult)
                        {
                            return 0;
                        }
                        else
                        {
                            int TransRowIndex = row1;
                            int TransColIndex = col1;
                            object referencecellule = _pivotGrid.InternalGrid.Model[TransRowIndex, 0].CellValue;
                            object couleurcellule = _pivotGrid.InternalGrid.Model[TransRowIndex, 1].CellValue;
                            object taillecellule = _pivotGrid.InternalGrid.Model[TransRowIndex, 2].CellValue;
                            object transft = _pivotGrid.InternalGrid.Model[TransRowIndex, 3].CellValue;
                            object transfs = _pivotGrid.InternalGrid.Model[TransRowIndex, 4].CellValue;
                            var f = _pivotGrid.InternalGrid.PivotEngine.DataSourceList;

                            object currentsite = _pivotGrid.InternalGrid.Model[0, TransColIndex - 3].CellValue;
                            //get the current couleur
                            if (couleurcellule != null && couleurcellule.ToString() != "")
                            {
                                currentcouleurlib = couleurcellule.ToString();
                            }
                            else
                            {
                                //search the line and col countain the couleur
                                currentcouleurlib = getcouleurlib(TransRowIndex);
                            }
                            //get the current reference
                            if (referencecellule != null && referencecellule.ToString() != "")
                            {
                                currentreferencelib = referencecellule.ToString();
                            }
                            else
                            {
                                currentreferencelib = getreferencelib(TransRowIndex);
                            }

                            // A site id is accepted only when it is positive, the column's header
                            // gives a known site, the id exists in listsite and it differs from
                            // the header's own site; otherwise 0 is returned.
                            if (newTotal > 0 && currentsite != null && currentsite.ToString() != "")
                            {
                                var site = listsite.Where(x => x.siteabrege == currentsite.ToString()).FirstOrDefault();
                                if (site == null)
                                    return 0;
                                int currentsiteid = site.siteid;

                                var sttexp = listsite.Where(x => x.siteid == newTotal).FirstOrDefault();
                                if (sttexp != null && newTotal != currentsiteid)
                                {
                                    int currentst2 = 0;
                                    // 101 is accepted at once, without the stock calculation
                                    // below.
                                    if (newTotal == 101) //another tf
                                    {
                                        return newTotal;
                                    }
                                    else
                                    {
                                        var currentdatatf = Listedata.Where(x => x.reference == currentreferencelib
                                        && x.couleurlibelle == currentcouleurlib && x.taillelibelle == taillecellule.ToString() && x.sitedestid == currentsiteid)
                                        .FirstOrDefault();
                                        var Listedetailstempo = new List<detdispatching>();
                                        if (currentdatatf != null) //get all details of ligne without details
                                        {
                                            // Loads, without change tracking, today's
                                            // detdispatchings rows for the same produitid and
                                            // produit2id whose receiving site is not this column's
                                            // site and whose etatdispatchingid is 0 and modeid is
                                            // 1. The list stays empty when no Listedata row
                                            // matches.
                                            Listedetailstempo = mydbinit.mycontext.detdispatchings.AsNoTracking().Where(x => x.etatdispatchingid == 0 && x.modeid == 1 && x.siterecepteurid != currentsiteid && x.datecreation.Date == DateTime.Now.Date && x.produitid == currentdatatf.produitid && x.produit2id == currentdatatf.produit2id).ToList();

                                        }

                                        //search if site store already exist
                                        for (int i = 8; i < _pivotGrid.InternalGrid.Model.ColumnCount - 4; i = i + 4)
                                        {
                                            object siteheader = _pivotGrid.InternalGrid.Model[0, i].CellValue;
                                            if (siteheader != null && siteheader.ToString() != "")
                                            {
                                                var site2 = listsite.Where(x => x.siteabrege == siteheader.ToString()).FirstOrDefault();
                                                if (site2 != null && site2.siteid == newTotal)
                                                {
                                                    int copvaetmontant3 = 0;
                                                    bool htcsdisparseresult = int.TryParse(_pivotGrid.InternalGrid.Model[TransRowIndex, i - 3].CellValue.ToString(), out copvaetmontant3);
                                                    if (htcsdisparseresult)
                                                    {
                                                        //all sites
                                                        currentst2 = currentst2 + copvaetmontant3;
                                                    }
                                                    continue;
                                                }
                                            }
                                            object copvaetmontant = _pivotGrid.InternalGrid.Model[TransRowIndex, i].CellValue;
                                            int copvaetmontant2 = 0;
                                            bool htcsdisparseresult3 = int.TryParse(copvaetmontant.ToString(), out copvaetmontant2);
                                            if (htcsdisparseresult3)
                                            {
                                                int copvirtual = 0;
                                                if (copvaetmontant2 == sttexp.siteid && int.TryParse(_pivotGrid.InternalGrid.Model[TransRowIndex, i - 1].CellValue.ToString(), out copvirtual))
                                                {
                                                    currentst2 = currentst2 - copvirtual;
                                                    var currenttempdetail = Listedetailstempo.Where(x => x.siteid == sttexp.siteid).Sum(x => x.qte);
                                                    currentst2 = currentst2 - (int)currenttempdetail;
                                                }
                                            }
                                        }




                                        // The quantity in the same group's 7, 11, 15 column must
                                        // be at most the remaining amount; for example 8 against
                                        // 10 is accepted and 12 is refused. A non-positive
                                        // remainder is always refused.
                                        if (currentst2 > 0)
                                        {
                                            int copvirtual = 0;
                                            bool quantparseResult = int.TryParse(_pivotGrid.InternalGrid.Model[TransRowIndex, col1 - 1].CellValue.ToString(), out copvirtual);

                                            if (copvirtual <= currentst2)
                                                return newTotal;

                                        }
                                        return 0;

                                    }
                                }
                                else
                                {
                                    //error if same treating store as receiving
                                    return 0;
                                }

                            }
                            else
                            {
                                return 0;
                            }
                        }
                    }
                    else if (col1 == 7 || (col1 > 7 && (col1 - 7) % 4 == 0))
                    {


                        int newTotal = 0;
                        bool parseResult = int.TryParse(newValue.ToString(), out newTotal);
                        if (!parseResult)
                        {
                            return 0;
                        }
                        else
                        {

                            int TransRowIndex = row1;
                            int TransColIndex = col1;
                            object referencecellule = _pivotGrid.InternalGrid.Model[TransRowIndex, 0].CellValue;
                            object couleurcellule = _pivotGrid.InternalGrid.Model[TransRowIndex, 1].CellValue;
                            object taillecellule = _pivotGrid.InternalGrid.Model[TransRowIndex, 2].CellValue;
                            object transft = _pivotGrid.InternalGrid.Model[TransRowIndex, 3].CellValue;
                            object transfs = _pivotGrid.InternalGrid.Model[TransRowIndex, 4].CellValue;
                            var f = _pivotGrid.InternalGrid.PivotEngine.DataSourceList;

                            object currentsite = _pivotGrid.InternalGrid.Model[0, TransColIndex - 2].CellValue;
                            //get the current couleur
                            if (couleurcellule != null && couleurcellule.ToString() != "")
                            {
                                currentcouleurlib = couleurcellule.ToString();
                            }
                            else
                            {
                                //search the line and col countain the couleur
                                currentcouleurlib = getcouleurlib(TransRowIndex);
                            }
                            //get the current reference
                            if (referencecellule != null && referencecellule.ToString() != "")
                            {
                                currentreferencelib = referencecellule.ToString();
                            }
                            else
                            {
                                currentreferencelib = getreferencelib(TransRowIndex);
                            }
                            int currentquantityfirst = 0;
                            // The column 3 value must be positive and so must the typed quantity;
                            // otherwise the model cell itself is set to 0 and 0 is returned.
                            bool parseResults = int.TryParse(transft.ToString(), out currentquantityfirst);
                            if (currentquantityfirst <= 0 || newTotal <= 0)
                            {
                                _pivotGrid.InternalGrid.Model[row1, col1].CellValue = 0;
                                return 0;
                            }
                            // The site id in the neighbouring 8, 12, 16 column decides the check:
                            // with a positive id the quantity is measured against that site's
                            // remaining amount, and with none it is measured against the row's own
                            // amounts further down.
                            var currquant2 = _pivotGrid.InternalGrid.Model[row1, col1 + 1].CellValue;
                            int newliquant;
                            int.TryParse(currquant2.ToString(), out newliquant);
                            if (newliquant > 0)
                            {
                                var site = listsite.Where(x => x.siteabrege == currentsite.ToString()).FirstOrDefault();
                                if (site == null)
                                    return 0;
                                int currentsiteid = site.siteid;

                                var sttexp = listsite.Where(x => x.siteid == newliquant).FirstOrDefault();
                                if (sttexp != null && newliquant != currentsiteid)
                                {
                                    int currentst2 = 0;
                                    if (newliquant == 101) //another tf
                                    {
                                        return newTotal;
                                    }
                                    else
                                    {
                                        var currentdatatf = Listedata.Where(x => x.reference == currentreferencelib
                                         && x.couleurlibelle == currentcouleurlib && x.taillelibelle == taillecellule.ToString() && x.sitedestid == currentsiteid)
                                        .FirstOrDefault();


                                        var Listedetailstempo = new List<detdispatching>();
                                        if (currentdatatf != null) //get all details of ligne without details
                                        {
                                            Listedetailstempo = mydbinit.mycontext.detdispatchings.AsNoTracking().Where(x => x.etatdispatchingid == 0 && x.modeid == 1 && x.siterecepteurid != currentsiteid && x.datecreation.Date == DateTime.Now.Date && x.produitid == currentdatatf.produitid && x.produit2id == currentdatatf.produit2id).ToList();

                                        }

                                        for (int i = 8; i < _pivotGrid.InternalGrid.Model.ColumnCount - 4; i = i + 4)
                                        {
                                            // The edited group's own site column is left out of
                                            // the count, so its current id does not reduce the
                                            // remaining amount.
                                            if (i != col1 + 1)
                                            {
                                                object siteheader = _pivotGrid.InternalGrid.Model[0, i].CellValue;
                                                if (siteheader != null && siteheader.ToString() != "")
                                                {
                                                    var site2 = listsite.Where(x => x.siteabrege == siteheader.ToString()).FirstOrDefault();
                                                    if (site2 != null && site2.siteid == newliquant)
                                                    {
                                                        int copvaetmontant3 = 0;
                                                        bool htcsdisparseresult = int.TryParse(_pivotGrid.InternalGrid.Model[TransRowIndex, i - 3].CellValue.ToString(), out copvaetmontant3);
                                                        if (htcsdisparseresult)
                                                        {
                                                            //all sites
                                                            currentst2 = currentst2 + copvaetmontant3;
                                                        }
                                                        continue;
                                                    }
                                                }
                                                object copvaetmontant = _pivotGrid.InternalGrid.Model[TransRowIndex, i].CellValue;
                                                int copvaetmontant2 = 0;
                                                bool htcsdisparseresult3 = int.TryParse(copvaetmontant.ToString(), out copvaetmontant2);
                                                if (htcsdisparseresult3)
                                                {
                                                    int copvirtual = 0;
                                                    if (copvaetmontant2 == sttexp.siteid && int.TryParse(_pivotGrid.InternalGrid.Model[TransRowIndex, i - 1].CellValue.ToString(), out copvirtual))
                                                    {
                                                        currentst2 = currentst2 - copvirtual;


                                                        var currenttempdetail = Listedetailstempo.Where(x => x.siteid == sttexp.siteid).Sum(x => x.qte);
                                                        currentst2 = currentst2 - (int)currenttempdetail;
                                                    }
                                                }
                                            }
                                        }




                                        if (currentst2 > 0)
                                        {
                                            if (newTotal <= currentst2)
                                                return newTotal;
                                        }
                                        return 0;
                                    }
                                }
                                else
                                {
                                    //error if same treating store as receiving
                                    return 0;
                                }

                            }
                            else
                            {
                                //addition of quantity in a simple store
                                if (newTotal > currentquantityfirst)
                                {
                                    return 0;
                                }
                                else
                                {
                                    string copvirtual = _pivotGrid.InternalGrid.Model[TransRowIndex, _pivotGrid.InternalGrid.Model.ColumnCount - 2].CellValue.ToString();
                                    int quantitemax;
                                    bool quantparseResult = int.TryParse(copvirtual, out quantitemax);
                                    int.TryParse(Convert.ToString(pi.Value), out int quantiteold);
                                    if ((currentquantityfirst - quantitemax + quantiteold - newTotal) < 0)
                                    {
                                        return 0;
                                    }
                                    else
                                    {
                                        //send to grid
                                        return newTotal;
                                    }

                                }
                            }
                        }
                    }
                    else
                    {

                        //send to grid
                        return null;
                    }
                }
                else if (col1 == 7 || (col1 > 7 && (col1 - 7) % 3 == 0))
                {
                    int newTotal = 0;
                    bool parseResult = int.TryParse(newValue.ToString(), out newTotal);
                    if (!parseResult)
                    {
                        return 0;
                    }

                    int TransRowIndex = row1;
                    int TransColIndex = col1;
                    object referencecellule = _pivotGrid.InternalGrid.Model[TransRowIndex, 0].CellValue;
                    object couleurcellule = _pivotGrid.InternalGrid.Model[TransRowIndex, 1].CellValue;
                    object taillecellule = _pivotGrid.InternalGrid.Model[TransRowIndex, 2].CellValue;
                    object transft = _pivotGrid.InternalGrid.Model[TransRowIndex, 3].CellValue;
                    object transfs = _pivotGrid.InternalGrid.Model[TransRowIndex, 4].CellValue;
                    var f = _pivotGrid.InternalGrid.PivotEngine.DataSourceList;

                    object currentsite = _pivotGrid.InternalGrid.Model[0, TransColIndex - 2].CellValue;
                    //get the current couleur
                    if (couleurcellule != null && couleurcellule.ToString() != "")
                    {
                        currentcouleurlib = couleurcellule.ToString();
                    }
                    else
                    {
                        //search the line and col countain the couleur
                        currentcouleurlib = getcouleurlib(TransRowIndex);
                    }
                    //get the current reference
                    if (referencecellule != null && referencecellule.ToString() != "")
                    {
                        currentreferencelib = referencecellule.ToString();
                    }
                    else
                    {
                        currentreferencelib = getreferencelib(TransRowIndex);
                    }
                    int currentquantityfirst = 0;
                    int.TryParse(transft.ToString(), out currentquantityfirst);
                    if (currentquantityfirst <= 0 || newTotal <= 0)
                    {
                        _pivotGrid.InternalGrid.Model[row1, col1].CellValue = 0;
                        return 0;
                    }

                    // Here the target site is fixed at 101. The quantity is accepted when listsite
                    // contains that id and the column's own site is a different one; otherwise 0
                    // is returned.
                    int newliquant = 101; //another tf
                    var site = listsite.Where(x => x.siteabrege == currentsite.ToString()).FirstOrDefault();
                    if (site == null)
                        return 0;
                    int currentsiteid = site.siteid;
                    var sttexp = listsite.Where(x => x.siteid == newliquant).FirstOrDefault();
                    if (sttexp != null && newliquant != currentsiteid)
                    {
                        return newTotal;
                    }
                    //error if same treating store as receiving
                    return 0;
                }
                else
                {
                    //send to grid
                    return null;
                }
                #endregion
            }
            catch (Exception ex)
            {
               
            }
            return 0;
        }

        /// <summary>
        /// Removes the header count, meaning row fields when calculations run across columns and
        /// column fields otherwise, then takes the offset modulo the number of calculations.
        /// Example: 2 row fields, 3 calculations and column 6 give 4 % 3 = 1, the second
        /// calculation. It returns "" when there are no calculations or the index falls inside the
        /// header area.
        /// </summary>
        private string GetCalculationNameFromGridRowColumnIndex(int index)
        {
            //count of rows or columns
            int columnIndex = index - (pivotGrid.ShowCalculationsAsColumns ? pivotGrid.PivotEngine.PivotRows.Count : pivotGrid.PivotEngine.PivotColumns.Count);
            if (pivotGrid.PivotEngine.PivotCalculations.Count <= 0 || columnIndex < 0)
                return "";
            return pivotGrid.PivotEngine.PivotCalculations[columnIndex % pivotGrid.PivotEngine.PivotCalculations.Count].FieldName;
        }

        /// <summary>
        /// Sets the TextBox cell type for pivot value cells when editing is enabled and the engine
        /// has more than one row and column. That applies to any value cell with
        /// EnableValueEditing, or with EnableSpecificColumnEditing when EditColumnList holds the
        /// field name of that column.
        /// </summary>
        private void InternalGrid_QueryCellInfo(object sender, GridQueryCellInfoEventArgs e)
        {
            if ((pivotGrid.EnableValueEditing || pivotGrid.EnableSpecificColumnEditing))
            {
                if (e.Cell.RowIndex < pivotGrid.PivotEngine.RowCount)
                {
                    if (e.Cell.ColumnIndex < pivotGrid.PivotEngine.ColumnCount && pivotGrid.PivotEngine.ColumnCount > 1 && pivotGrid.PivotEngine.RowCount > 1)
                    {
                        if ((pivotGrid.EnableSpecificColumnEditing && pivotGrid.EditColumnList != null && pivotGrid.EditColumnList.Count > 0 && pivotGrid.EditColumnList.Any(o => o.ToString() == pivotGrid.PivotEngine.GetFieldNameAtIndex(e.Cell.ColumnIndex).ToString())) || pivotGrid.EnableValueEditing)
                        {
                            var pivotCellInfo = pivotGrid.PivotEngine[e.Cell.RowIndex, e.Cell.ColumnIndex];
                            if (pivotCellInfo != null && (((int)pivotCellInfo.CellType & (int)PivotCellType.ValueCell) != 0))
                            {
                                // Reads as AllowEditingOfTotalCells || (not total && not grand
                                // total). For example, a ValueCell | TotalCell cell becomes a text
                                // box only when the flag is true.
                                if (AllowEditingOfTotalCells || !(((int)pivotCellInfo.CellType & (int)PivotCellType.TotalCell) != 0) && !(((int)pivotCellInfo.CellType & (int)PivotCellType.GrandTotalCell) != 0))
                                    e.Style.CellType = "TextBox";
                            }
                        }
                    }
                }
            }
         
        }
        #endregion
    }
}
