// Stand-in for the DevExpress spreadsheet engine and control (not served by any registry here): a workbook
// that really reads .xlsx files (through ClosedXML) and .csv files into worksheets of cell values, for the
// import screen; the control only loads a document (nothing is drawn).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows.Controls;
using DevExpress.Spreadsheet;

namespace DevExpress.Spreadsheet
{
    public enum DocumentFormat { Undefined, Xlsx, Xls, Csv, Text }

    /// <summary>The value of a cell.</summary>
    public class CellValue
    {
        public CellValue(object value) { Value = value; }
        public object Value { get; private set; }
        public bool IsEmpty => Value == null || (Value is string s && s.Length == 0);
        public bool IsNumeric => Value is double;
        public bool IsText => Value is string;
        public bool IsDateTime => Value is DateTime;
        public string TextValue => Value as string;
        public override string ToString() => Value is double d ? d.ToString(CultureInfo.CurrentCulture) : Convert.ToString(Value, CultureInfo.CurrentCulture) ?? "";
    }

    public class Cell
    {
        internal Cell(Worksheet sheet, int row, int column) { Worksheet = sheet; RowIndex = row; ColumnIndex = column; }
        public Worksheet Worksheet { get; private set; }
        public int RowIndex { get; private set; }
        public int ColumnIndex { get; private set; }
        /// <summary>The cell's value; null for an empty cell.</summary>
        public CellValue Value
        {
            // An empty or missing cell gives null in this stub, unlike DevExpress, where Value of
            // an empty cell is CellValue.Empty with IsEmpty true, so callers here must check for
            // null.
            get { var v = Worksheet.Get(RowIndex, ColumnIndex); return v == null || (v is string s && s.Length == 0) ? null : new CellValue(v); }
            set => Worksheet.Set(RowIndex, ColumnIndex, value?.Value);
        }
        public string DisplayText => Value?.ToString() ?? "";
    }

    /// <summary>A rectangle of cells of a worksheet; [row, column] is relative to its top-left cell.</summary>
    public class CellRange
    {
        internal CellRange(Worksheet sheet, int top, int left, int rowCount, int columnCount)
        {
            Worksheet = sheet; TopRowIndex = top; LeftColumnIndex = left; RowCount = rowCount; ColumnCount = columnCount;
        }
        public Worksheet Worksheet { get; private set; }
        public int TopRowIndex { get; private set; }
        public int LeftColumnIndex { get; private set; }
        public int RowCount { get; private set; }
        public int ColumnCount { get; private set; }
        public Cell this[int rowOffset, int columnOffset] => new Cell(Worksheet, TopRowIndex + rowOffset, LeftColumnIndex + columnOffset);
    }

    public class Worksheet
    {
        readonly List<List<object>> rows = new List<List<object>>();
        internal Worksheet(string name) { Name = name; }
        public string Name { get; set; }
        public Cell this[int row, int column] => new Cell(this, row, column);
        /// <summary>
        /// Cells is a method here, while in DevExpress Worksheet.Cells is a property indexed as
        /// Cells[row, column].
        /// </summary>
        public Cell Cells(int row, int column) => new Cell(this, row, column);

        internal object Get(int row, int column) => row < rows.Count && column < rows[row].Count ? rows[row][column] : null;
        internal void Set(int row, int column, object value)
        {
            while (rows.Count <= row) rows.Add(new List<object>());
            var cells = rows[row];
            while (cells.Count <= column) cells.Add(null);
            cells[column] = value;
        }

        /// <summary>The range from A1 to the last row and column that hold a value.</summary>
        public CellRange GetUsedRange()
        {
            int lastRow = -1, lastColumn = -1;
            for (int r = 0; r < rows.Count; r++)
                for (int c = 0; c < rows[r].Count; c++)
                    if (rows[r][c] != null && !(rows[r][c] is string s && s.Length == 0)) { lastRow = Math.Max(lastRow, r); lastColumn = Math.Max(lastColumn, c); }
            return new CellRange(this, 0, 0, lastRow + 1, lastColumn + 1);
        }
    }

    public class WorksheetCollection : IEnumerable<Worksheet>
    {
        readonly List<Worksheet> sheets = new List<Worksheet>();
        public int Count => sheets.Count;
        public Worksheet this[int index] => sheets[index];
        public Worksheet this[string name] => sheets.FirstOrDefault(s => string.Equals(s.Name, name, StringComparison.OrdinalIgnoreCase));
        public Worksheet Add(string name = null) { var sheet = new Worksheet(name ?? "Sheet" + (sheets.Count + 1)); sheets.Add(sheet); return sheet; }
        internal void Clear() => sheets.Clear();
        public IEnumerator<Worksheet> GetEnumerator() => sheets.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => sheets.GetEnumerator();
    }

    public interface IWorkbook
    {
        WorksheetCollection Worksheets { get; }
        bool LoadDocument(string fileName);
        bool LoadDocument(string fileName, DocumentFormat format);
        bool LoadDocument(Stream stream, DocumentFormat format);
    }

    /// <summary>A workbook read from .xlsx (ClosedXML) or .csv (';' or ',' separated, first line decides).</summary>
    public class Workbook : IWorkbook, IDisposable
    {
        public Workbook() { Worksheets.Add(); }

        public WorksheetCollection Worksheets { get; } = new WorksheetCollection();

        public bool LoadDocument(string fileName) => LoadDocument(fileName, FormatOf(fileName));

        public bool LoadDocument(string fileName, DocumentFormat format)
        {
            using (var stream = File.OpenRead(fileName))
                return LoadDocument(stream, format);
        }

        public bool LoadDocument(Stream stream, DocumentFormat format)
        {
            Worksheets.Clear();
            // An .xls file goes to the ClosedXML reader here, which reads only the Open XML
            // format, so such a workbook fails to load, while DevExpress reads .xls itself.
            if (format == DocumentFormat.Csv || format == DocumentFormat.Text)
                LoadCsv(stream);
            else
                LoadXlsx(stream);
            if (Worksheets.Count == 0) Worksheets.Add();
            return true;
        }

        internal static DocumentFormat FormatOf(string fileName)
        {
            var ext = Path.GetExtension(fileName ?? "").ToLowerInvariant();
            return ext == ".csv" ? DocumentFormat.Csv : ext == ".txt" ? DocumentFormat.Text : ext == ".xls" ? DocumentFormat.Xls : DocumentFormat.Xlsx;
        }

        void LoadXlsx(Stream stream)
        {
            using (var book = new ClosedXML.Excel.XLWorkbook(stream))
                foreach (var source in book.Worksheets)
                {
                    var sheet = Worksheets.Add(source.Name);
                    foreach (var cell in source.CellsUsed())
                    {
                        var value = cell.Value;
                        object v = value.IsNumber ? value.GetNumber() : value.IsDateTime ? value.GetDateTime() : value.IsBoolean ? value.GetBoolean() : value.IsBlank ? null : (object)value.ToString();
                        sheet.Set(cell.Address.RowNumber - 1, cell.Address.ColumnNumber - 1, v);
                    }
                }
        }

        void LoadCsv(Stream stream)
        {
            var sheet = Worksheets.Add();
            using (var reader = new StreamReader(stream, Encoding.UTF8, true))
            {
                char separator = '\0';
                string line;
                for (int r = 0; (line = reader.ReadLine()) != null; r++)
                {
                    if (separator == '\0') separator = line.Count(ch => ch == ';') >= line.Count(ch => ch == ',') ? ';' : ',';
                    var fields = SplitCsv(line, separator);
                    for (int c = 0; c < fields.Count; c++)
                        sheet.Set(r, c, double.TryParse(fields[c], NumberStyles.Float, CultureInfo.InvariantCulture, out var d) ? d : (object)fields[c]);
                }
            }
        }

        static List<string> SplitCsv(string line, char separator)
        {
            var fields = new List<string>();
            var current = new StringBuilder();
            bool quoted = false;
            for (int i = 0; i < line.Length; i++)
            {
                char ch = line[i];
                if (quoted)
                {
                    if (ch == '"' && i + 1 < line.Length && line[i + 1] == '"') { current.Append('"'); i++; }
                    else if (ch == '"') quoted = false;
                    else current.Append(ch);
                }
                else if (ch == '"') quoted = true;
                else if (ch == separator) { fields.Add(current.ToString()); current.Clear(); }
                else current.Append(ch);
            }
            fields.Add(current.ToString());
            return fields;
        }

        public void Dispose() { }
    }
}

namespace DevExpress.Xpf.Spreadsheet
{
    /// <summary>A spreadsheet control: loads a document into its workbook; nothing is drawn.</summary>
    public class SpreadsheetControl : Control
    {
        public IWorkbook Document { get; } = new Workbook();
        public bool LoadDocument(string fileName) => Document.LoadDocument(fileName);
    }
}
