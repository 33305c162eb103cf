/*
 * Decides whether an edited pivot-grid cell is committed, replaced by 0 or cancelled. It also
 * exports dispatch rows to a workbook file and a spreadsheet, and supplies a summary that always
 * yields 0. CustomEditManager reads each row as repeating four-column blocks, with quantity cells
 * at columns 7, 11, 15… and target-site-id cells at columns 8, 12, 16…. It maps row-0 header
 * abbreviations to site ids through the site list passed to its constructor. Before calling
 * base.ChangeValue it adds and subtracts quantities across every block of the row.
 * Editdispatching2View binds its rows through DataContext and fills the outputs on Loaded.
 */
using Galvalia.Model;
using Microsoft.EntityFrameworkCore;
using Syncfusion.UI.Xaml.Spreadsheet;
using Syncfusion.Windows.Controls.PivotGrid;
using Syncfusion.XlsIO;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data;
using System.IO;
using System.Linq;
using System.Windows;

namespace Galvalia.Views
{
    /// <summary>
    /// Editing manager that accepts or rejects site-id and quantity edits from the stock left after
    /// the row's other block assignments.
    /// </summary>
    public class CustomEditManager : Syncfusion.Windows.Controls.PivotGrid.PivotEditingManager
    {
        /// <summary>
        /// Grid whose InternalGrid.Model is read by [row, column]; its CurrentCell filters which
        /// changes are handled.
        /// </summary>
        private PivotGridControl _pivotGrid;

        int lastRow = 0;
        int lastCol = 0;
        object lastVal = 0;

        /// <summary>
        /// Sites used to turn row-0 header abbreviations (siteabrege) into siteid and to check that
        /// an entered id exists; each lookup takes the first match, so duplicate entries resolve to
        /// the earliest one.
        /// </summary>
        List<site> listsite = new List<site>();

        /// <summary>
        /// Keeps the caller's list reference rather than a copy, so sites added to it later are
        /// seen by lookups.
        /// </summary>
        public CustomEditManager(PivotGridControl pg, List<site> _listsite)
     : base(pg)
        {
            this._pivotGrid = pg;
            this.listsite = _listsite;
        }
        /// <summary>
        /// Routes by column: site-id columns and quantity columns get stock checks, and any other
        /// column is passed through unchanged.
        /// </summary>
        protected override void ChangeValue(object oldValue, object newValue, int row1, int col1, Syncfusion.PivotAnalysis.Base.PivotCellInfo pi)
        {

            // Any exception, such as ToString on a null CellValue, lands in the empty catch below,
            // so neither the new value nor 0 is written.
            try
            {

                // Changes reported for a cell other than the one being edited are ignored
                // entirely.
                if (row1 != _pivotGrid.InternalGrid.CurrentCell.RowIndex || col1 != _pivotGrid.InternalGrid.CurrentCell.ColumnIndex)
                {
                    return;
                }

                // Site-id columns are 8 and every fourth column after it, e.g. column 12 gives
                // (12-8)%4 == 0.
                if ((col1 == 8) || ((col1 > 8) && ((col1 - 8) % 4 == 0)))
                {
                    var key = pi.Key;
                    var rawValues = pi.RawValues;
                    var searchnum = _pivotGrid.InternalGrid.Model[row1, 0].CellValue;
                    var reference = _pivotGrid.InternalGrid.Model[row1, 1].CellValue;
                    var libelle = _pivotGrid.InternalGrid.Model[row1, 2].CellValue;
                    var couleur = _pivotGrid.InternalGrid.Model[row1, 3].CellValue;
                    object taille = _pivotGrid.InternalGrid.Model[row1, 4].CellValue;
                    var datasource = _pivotGrid.InternalGrid.PivotEngine.DataSourceList;
                    // Source-site header sits three columns to the left in row 0; for column 8
                    // that is column 5.
                    object currentsite = _pivotGrid.InternalGrid.Model[0, col1 - 3].CellValue;

                    // Values that are not integers return without calling base, so the edit is not
                    // applied.
                    if (!int.TryParse(oldValue.ToString(), out int oldTotal) || !int.TryParse(newValue.ToString(), out int newTotal))
                    {
                        return;
                    }

                    // A zero or negative id, or a blank header, falls to the else below and stores
                    // 0.
                    if (newTotal > 0 && currentsite != null && currentsite.ToString() != "")
                    {
                        site sitesource = listsite.Where(x => x.siteabrege == currentsite.ToString()).FirstOrDefault();
                        if (sitesource == null)
                        {
                            base.ChangeValue(oldValue, 0, row1, col1, pi);
                            return;
                        }
                        int sitesourceid = sitesource.siteid;

                        // The entered number must equal some siteid, or the cell is reset to 0.
                        site sitecible = listsite.Where(x => x.siteid == newTotal).FirstOrDefault();
                        if (sitecible == null)
                        {
                            base.ChangeValue(oldValue, 0, row1, col1, pi);
                            return;
                        }

                        // Sending to the row's own source site is refused by the else below, which
                        // stores 0.
                        if (sitecible != null && (newTotal != sitesourceid))
                        {
                            // Available quantity for the target: stock shown for the target site
                            // minus what other blocks already send there. Example: target's header
                            // block shows 50 and one block sends 20 to it, giving 30.
                            int qtelivrable = 0;

                            //si stock exp je verifie juste la col exp
                            if (newTotal == 101)
                            {
                                // For site 101 the amount comes only from column 4 of this row; an
                                // empty cell resets to 0, and a non-integer leaves the total at 0.
                                object qteexpdsp = taille;
                                if (qteexpdsp == null || qteexpdsp.ToString() == "")
                                {
                                    base.ChangeValue(oldValue, 0, row1, col1, pi);
                                    return;
                                }
                                else
                                {
                                    int qtexpdsp = 0;
                                    if (int.TryParse(qteexpdsp.ToString(), out qtexpdsp))
                                    {
                                        qtelivrable += qtexpdsp;
                                    }
                                }
                            }


                            // Site 101 is checked against the row's column 4 only; every other
                            // site runs the block loop first.
                            if (newTotal != 101)
                            {


                                //celui c'est pour calculer le stock disponsible apes deducion de la distribution
                                for (int i = 8; i < _pivotGrid.InternalGrid.Model.ColumnCount - 4; i += 4)
                                {
                                    // Blocks start at column 8 and step by 4, stopping before the
                                    // last four columns. When a block's header names the target,
                                    // its column i-3 adds to the total, and its transfer check is
                                    // skipped.
                                    var siteheader = _pivotGrid.InternalGrid.Model[0, i].CellValue;
                                    if (siteheader != null && siteheader.ToString() != "")
                                    {
                                        site existsitheader = listsite.Where(x => x.siteabrege == siteheader.ToString()).FirstOrDefault();
                                        if (existsitheader != null)
                                        {
                                            if (existsitheader.siteid == newTotal)
                                            {
                                                int qtenew1 = 0;
                                                if (int.TryParse(_pivotGrid.InternalGrid.Model[row1, i - 3].CellValue.ToString(), out qtenew1))
                                                {
                                                    qtelivrable += qtenew1;
                                                }
                                                continue;
                                            }
                                        }
                                    }


                                    // A block whose site cell holds the target id subtracts its
                                    // quantity from column i-1.
                                    var sitetrsfr = _pivotGrid.InternalGrid.Model[row1, i].CellValue;
                                    int siteidtrsfr = 0;
                                    if (int.TryParse(sitetrsfr.ToString(), out int _siteidtrsfr))
                                    {
                                        siteidtrsfr = _siteidtrsfr;


                                        if (siteidtrsfr == sitecible.siteid && int.TryParse(_pivotGrid.InternalGrid.Model[row1, i - 1].CellValue.ToString(), out int _qtetrsfr))
                                        {
                                            qtelivrable -= _qtetrsfr;
                                        }
                                    }




                                }
                            }



                            // No stock left resets the cell to 0 without a message.
                            if (qtelivrable <= 0)
                            {
                                base.ChangeValue(oldValue, 0, row1, col1, pi);
                                return;
                            }
                            else
                            {
                                int qtestockabour = 0;
                                // Quantity of this block sits just left of the site cell; a
                                // non-integer counts as 0. Example: available 30 and quantity 25
                                // commits the site id, while 40 stores 0 and shows the message.
                                int.TryParse(_pivotGrid.InternalGrid.Model[row1, col1 - 1].CellValue.ToString(), out qtestockabour);

                                if (qtestockabour <= qtelivrable)
                                {
                                    base.ChangeValue(oldValue, newTotal, row1, col1, pi);
                                }
                                else
                                {
                                    base.ChangeValue(oldValue, 0, row1, col1, pi);
                                    DXMessageBox.Show("stocknon disponible");
                                }

                            }






                        }
                        else
                        {
                            base.ChangeValue(oldValue, 0, row1, col1, pi);
                        }

                    }


                    else
                    {
                        base.ChangeValue(oldValue, 0, row1, col1, pi);
                    }




                }

                else if (col1 == 7 || ((col1 > 7) && ((col1 - 7) % 4 == 0)))
                {
                    // Quantity columns are 7 and every fourth column after it; each is checked
                    // against column 3 of the row and against its block's target site.
                    var searchnum = _pivotGrid.InternalGrid.Model[row1, 0].CellValue;
                    var reference = _pivotGrid.InternalGrid.Model[row1, 1].CellValue;
                    var libelle = _pivotGrid.InternalGrid.Model[row1, 2].CellValue;
                    var couleur = _pivotGrid.InternalGrid.Model[row1, 3].CellValue;
                    int qteexp1 = 0;
                    object cellmax = _pivotGrid.InternalGrid.Model[row1, 4].CellValue;
                    var datasource = _pivotGrid.InternalGrid.PivotEngine.DataSourceList;
                    // For column 7 the source-site header is row 0, column 4.
                    object currentsite = _pivotGrid.InternalGrid.Model[0, col1 - 3].CellValue;

                    // Column 3 of the row is read as the cap; a non-integer leaves it 0.
                    int.TryParse(couleur.ToString(), out qteexp1);

                    if (!int.TryParse(oldValue.ToString(), out int oldTotal) || !int.TryParse(newValue.ToString(), out int newTotal))
                    {
                        return;
                    }

                    if (qteexp1 <= 0 || newTotal <= 0)
                    {
                        // Writes 0 straight into the model, bypassing base.ChangeValue.
                        _pivotGrid.InternalGrid.Model[row1, col1].CellValue = 0;
                        return;
                    }



                    // Target site id is the cell just right of this quantity; a non-integer gives
                    // 0 and leads to the cap-only path at the final else.
                    int.TryParse(_pivotGrid.InternalGrid.Model[row1, col1 + 1].CellValue.ToString(), out int sittarsps);
                    if (sittarsps > 0)
                    {

                        site sitesource = listsite.Where(x => x.siteabrege == currentsite.ToString()).FirstOrDefault();
                        if (sitesource == null)
                        {
                            base.ChangeValue(oldValue, 0, row1, col1, pi);
                            return;
                        }

                        int sitesourceid = sitesource.siteid;

                        site sitecible = listsite.Where(x => x.siteid == sittarsps).FirstOrDefault();
                        if (sitecible == null)
                        {
                            base.ChangeValue(oldValue, 0, row1, col1, pi);
                            return;
                        }

                        if (sitecible != null && (sittarsps != sitesourceid))
                        {
                            int qtelivrable = 0;
                            // Site 101 is seeded from column 4, and unlike the site-id branch the
                            // block loop still runs afterwards.
                            if (sittarsps == 101)
                            {
                                object qteexpdsp = cellmax;
                                if (qteexpdsp == null || qteexpdsp.ToString() == "")
                                {
                                    base.ChangeValue(oldValue, 0, row1, col1, pi);
                                    return;
                                }
                                else
                                {
                                    int qtexpdsp = 0;
                                    if (int.TryParse(qteexpdsp.ToString(), out qtexpdsp))
                                    {
                                        qtelivrable += qtexpdsp;
                                    }
                                }
                            }




                            //celui c'est pour calculer le stock disponsible apes deducion de la distribution
                            for (int i = 8; i < _pivotGrid.InternalGrid.Model.ColumnCount - 4; i += 4)
                            {
                                // The cell's own block is skipped so the quantity being replaced
                                // is not subtracted from itself.
                                if (i == col1 + 1)
                                    continue;


                                var siteheader = _pivotGrid.InternalGrid.Model[0, i].CellValue;
                                if (siteheader != null && siteheader.ToString() != "")
                                {
                                    site existsitheader = listsite.Where(x => x.siteabrege == siteheader.ToString()).FirstOrDefault();
                                    if (existsitheader != null)
                                    {
                                        if (existsitheader.siteid == sittarsps)
                                        {
                                            int qtenew1 = 0;
                                            if (int.TryParse(_pivotGrid.InternalGrid.Model[row1, i - 3].CellValue.ToString(), out qtenew1))
                                            {
                                                qtelivrable += qtenew1;
                                            }
                                            continue;
                                        }
                                    }
                                }

                                var sitetrsfr = _pivotGrid.InternalGrid.Model[row1, i].CellValue;
                                int siteidtrsfr = 0;
                                if (int.TryParse(sitetrsfr.ToString(), out int _siteidtrsfr))
                                {
                                    siteidtrsfr = _siteidtrsfr;


                                    if (siteidtrsfr == sitecible.siteid && int.TryParse(_pivotGrid.InternalGrid.Model[row1, i - 1].CellValue.ToString(), out int _qtetrsfr))
                                    {
                                        qtelivrable -= _qtetrsfr;
                                    }
                                }

                            }



                            if (qtelivrable <= 0)
                            {
                                base.ChangeValue(oldValue, 0, row1, col1, pi);
                                return;
                            }
                            else
                            {
                                // Example: available 30 accepts 30 but stores 0 for 31 and shows
                                // the message.
                                if (newTotal <= qtelivrable)
                                {
                                    base.ChangeValue(oldValue, newTotal, row1, col1, pi);
                                }
                                else
                                {
                                    base.ChangeValue(oldValue, 0, row1, col1, pi);
                                    DXMessageBox.Show("stocknon disponible");
                                }

                            }


                        }
                        else
                        {
                            base.ChangeValue(oldValue, 0, row1, col1, pi);
                        }

                    }
                    else
                    {
                        // With no target site, a quantity above the column-3 cap cancels the edit
                        // instead of writing anything.
                        if (newTotal > qteexp1)
                        {
                            this._pivotGrid.InternalGrid.CurrentCell.CancelEdit();
                        }
                        else {
                            // Column ColumnCount-2 holds the quantity already dispatched for the
                            // row, this cell's old value included, and a non-numeric value
                            // counts as 0. Example: cap 10, 8 already dispatched of which this
                            // cell holds 2, and 5 entered gives -1, so the cell is reset to 0.
                            int.TryParse(_pivotGrid.InternalGrid.Model[row1, _pivotGrid.InternalGrid.Model.ColumnCount - 2].CellValue.ToString(), out int qtealreadysp);

                            if ((qteexp1 - qtealreadysp + oldTotal - newTotal) < 0)
                            {
                                base.ChangeValue(oldValue, 0, row1, col1, pi);
                            }
                            else 
                            { 
                                // Passes the original newValue object, not the parsed integer.
                                base.ChangeValue(oldValue, newValue, row1, col1, pi);
                            }

                        }
                    }



                }
                else
                {
                    // Columns outside both patterns are committed as entered.
                    base.ChangeValue(oldValue, newValue, row1, col1, pi);
                }

            }
            catch (Exception ex)
            {
            }
        }

    }


    public partial class Editdispatching2View : Window, System.ComponentModel.INotifyPropertyChanged
    {
        /// <summary>
        /// Backing field for mycontext, created on first read.
        /// </summary>
        departmentContext _context;
        public departmentContext mycontext
        {
            // Creates a departmentContext the first time the property is read while unset.
            get { return _context ?? (_context = new departmentContext()); }
            set
            {
                // Setting replaces the context and notifies bindings; the old context is not
                // disposed here.
                _context = value;
                RaisePropertyChanged(nameof(mycontext));
            }
        }
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
        void RaisePropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
        }


        long Myproduitid { get; set; }

        DevExpress.Spreadsheet.Worksheet WorksheetSource;


        /// <summary>
        /// Any exception, including one from InitializeComponent, is discarded and the window is
        /// still constructed.
        /// </summary>
        public Editdispatching2View(long produitid, List<dispatchingdata> _data)
        {
            try
            {

                InitializeComponent();
                DataContext = this;
                Myproduitid = produitid;
                // Copies the caller's list into a new collection, so later adds or removes don't
                // affect the list; the items themselves are shared.
                Listedets = new ObservableCollection<dispatchingdata>(_data);
            }
            catch (Exception ex)
            {

            }
        }



        private ObservableCollection<dispatchingdata> _Listedets;
        /// <summary>
        /// An unset collection is replaced by an empty one on first read.
        /// </summary>
        public ObservableCollection<dispatchingdata> Listedets
        {
            get
            {
                try
                {

                    if (_Listedets == null)
                    {
                        _Listedets = new ObservableCollection<dispatchingdata>();
                    }
                    return _Listedets;
                }
                catch (Exception ex)
                {

                }
                return null;
            }
            set
            {
                _Listedets = value;
                RaisePropertyChanged("Listedets");
            }
        }

        /// <summary>
        /// Writes all rows to a workbook file, then imports a regrouped copy into the spreadsheet
        /// control.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                // The XlsIO engine and its workbook are released when this using block ends.
                using (ExcelEngine excelEngine = new ExcelEngine())
                {
                    IApplication application = excelEngine.Excel;
                    application.DefaultVersion = ExcelVersion.Excel2013;
                    IWorkbook workbook = application.Workbooks.Create(1);
                    IWorksheet worksheet = workbook.Worksheets[0];

                    var daddata = mycalcul.ToDataTable(Listedets);
                    daddata.TableName = "dispatchingdata";
                    // Imports the table with column names as the header row, starting at row 1,
                    // column 1.
                    worksheet.ImportDataTable(daddata, true, 1, 1, -1, -1, true);

                    // A relative path, so the file lands in the current working directory and
                    // File.Create overwrites any existing one.
                    using (Stream excelStream = File.Create("Output.xlsx"))
                    {
                        workbook.SaveAs(excelStream);
                    }
                }






                List<dispatchingdata> streamvar = new List<dispatchingdata>();
                // GroupBy keeps first-appearance order of each reference/colour pair. Example:
                // rows A/red, B/blue, A/red yield A/red's rows first, then B/blue's.
                foreach (KeyValuePair<string, string> dd in Listedets.GroupBy(x => new { x.reference, x.couleurlibelle }).Select(x => new KeyValuePair<string, string>(x.Key.reference, x.Key.couleurlibelle)))
                {
                    // Rows inside each pair are emitted in ascending ordree.
                    foreach (dispatchingdata ligne in Listedets.Where(x => x.reference == dd.Key && x.couleurlibelle == dd.Value).OrderBy(x => x.ordree))
                    {
                        // Only these fields are copied; every other property of the new row keeps
                        // its default.
                        streamvar.Add(new dispatchingdata { reference = dd.Key, couleurid=ligne.couleurid, couleurlibelle = ligne.couleurlibelle, tailleid=ligne.tailleid, taillelibelle = ligne.taillelibelle, qtedispo = ligne.qtedispo, qtestockexp = ligne.qtestockexp });
                    }
                }





                // Imports with a header row, starting at row 3, column 1 of the active sheet.
                myspread.ActiveSheet.ImportData(streamvar.AsEnumerable(), 3, 1, true);
                myspread.ActiveSheet.Cells[0].CellStyle.Color = System.Drawing.Color.Green;
            }
            catch (Exception ex)
            {
            }

        }
    }






    /// <summary>
    /// Pivot summary whose result is always 0, whatever values are combined.
    /// </summary>
    public class CustomSummaryBase:Syncfusion.PivotAnalysis.Base.SummaryBase
    {
        int mTotalValue=0;

        public override void Combine(object other)
        {
            // The other value is ignored and the total is zeroed.
            this.mTotalValue  = 0;
        }

        public override void CombineSummary(Syncfusion.PivotAnalysis.Base.SummaryBase other)
        {
            try
            {
                // Merging another summary also only zeroes the total.
                mTotalValue = 0;
            }
            catch (Exception ex)
            {
            }
        }

        public override Syncfusion.PivotAnalysis.Base.SummaryBase GetInstance()
        {
            // Each call returns a fresh instance with a total of 0.
            return new CustomSummaryBase();
        }

        public override object GetResult()
        {
            
            try
            {
                // Always 0; mTotalValue is never read here.
                return 0;
            }
            catch (Exception ex)
            {
            }
            return 0;

        }

        public override void Reset()
        {
            mTotalValue = 0;
        }
    }








    /// <summary>
    /// Editing manager that suppresses edits to column 7 on pivot cells backed by raw items and
    /// commits others.
    /// </summary>
    public class PivotCustomEditManager : Syncfusion.Windows.Controls.PivotGrid.PivotEditingManager
    {

        private PivotGridControl _pivotGrid;
        /// <summary>
        /// Set to true when a column-7 edit is intercepted.
        /// </summary>
        private bool _changeValueHandled = false;
        /// <summary>
        /// Row, column and value of the last intercepted column-7 edit, used to drop a repeated
        /// report of it.
        /// </summary>
        int lastRow = 0;
        int lastCol = 0;
        object lastVal = 0;

        public PivotCustomEditManager(PivotGridControl pg)
            : base(pg)
        {
            this._pivotGrid = pg;
        }


        protected override void ChangeValue(object oldValue, object newValue, int row1, int col1, Syncfusion.PivotAnalysis.Base.PivotCellInfo pi)
        {

            try
            {

                // Only the cell under edit is handled.
                if (row1 != _pivotGrid.InternalGrid.CurrentCell.RowIndex || col1 != _pivotGrid.InternalGrid.CurrentCell.ColumnIndex)
                {
                    return;
                }





                // Object == compares references, so only the exact same value object counts as a
                // repeat.
                if (lastRow == row1  && lastCol==col1 && newValue==lastVal)
                {
                    return;
                }

               
                // Non-numeric old or new values return without calling base.
                if (!double.TryParse(oldValue.ToString(), out double oldTotal) || !double.TryParse(newValue.ToString(), out double newTotal))
                {
                    return;
                }

                if ((col1 == 8) || ((col1 > 8) && ((col1 - 8) % 4 == 0)))
                {
                    // int.Parse throws for a value such as "2.5", and the catch then drops the
                    // edit; a parsed value is discarded.
                    int newvalinteg = int.Parse(newValue.ToString());
                }

                List<object> rawItems = _pivotGrid.PivotEngine.GetRawItemsFor(row1, col1);
                if ((rawItems != null && rawItems.Count > 0))
                {
                    // Column 7 with raw items records the edit and returns without
                    // base.ChangeValue, so the value is not committed.
                    if (col1 == 7)
                    {
                        lastRow = row1;
                        lastCol = col1;
                        lastVal = newValue;

                        _changeValueHandled = true;

                        return;
                    }
                }

                // Reached for every other column, and for column 7 cells with no raw items.
                base.ChangeValue(oldValue, newValue, row1, col1, pi);




            }
            catch (Exception ex)
            {
            }
        }

        /// <summary>
        /// Splits newValue equally over the raw rows' calcFieldName column, e.g. 30 over 4 rows
        /// writes 7.5 to each. An empty list writes nothing, and each item must be a DataRowView or
        /// the cast throws.
        /// </summary>
        private void SpreadValue(List<object> rawItems, string calcFieldName, double oldValue, double newValue, Syncfusion.PivotAnalysis.Base.PivotCellInfo pi)
        {
            foreach (DataRowView drv in rawItems)
            {
                drv.Row[calcFieldName] = newValue / rawItems.Count;
            }



        }

    }








}
