// Stand-in for Syncfusion XlsIO (paid licence, not served by any registry here).
// A small working Excel engine with the members the program calls: it creates, opens, reads,
// writes and saves real workbooks by handing on to ClosedXML (.xlsx/.xlsm) and, for reading
// only, ExcelDataReader (.xls, .csv). Cells are addressed as in Excel (rows and columns from 1).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.IO;
using System.Linq;
using ClosedXML.Excel;

namespace Syncfusion.XlsIO
{
    /// <summary>
    /// Imitates the part of the Syncfusion XlsIO API that the program calls by wrapping ClosedXML
    /// workbooks. ExcelEngine owns one application, whose workbook list creates and opens books and
    /// closes them all on Dispose. Opening checks a file's first bytes. Zip data goes to ClosedXML,
    /// while binary .xls files and text go through ExcelDataReader, so every book is held in memory
    /// as an XLWorkbook. Each ClosedXML sheet gets one cached wrapper, and ranges are light objects
    /// with 1-based bounds that reach back to the sheet's cells on every access. ExcelRange.Read
    /// and Assign carry values between .NET and cells for the import, export and Value paths.
    /// </summary>
    public enum ExcelVersion { Excel97to2003, Excel2013, Excel2016 }

    public enum ExcelOpenType { Automatic, CSV }

    [Flags]
    public enum ExcelExportDataTableOptions
    {
        None = 0,
        ColumnNames = 1,
    }

    /// <summary>Entry point: <c>new ExcelEngine().Excel</c> gives the application.</summary>
    public class ExcelEngine : IDisposable
    {
        private readonly ExcelApplication _application;

        public ExcelEngine()
        {
            _application = new ExcelApplication();
        }

        public IApplication Excel => _application;

        public void Dispose()
        {
            _application.CloseAll();
        }
    }

    public interface IApplication
    {
        ExcelVersion DefaultVersion { get; set; }
        IWorkbooks Workbooks { get; }
    }

    public interface IWorkbooks
    {
        IWorkbook Create(int worksheetsQuantity);
        IWorkbook Open(string fileName);
        IWorkbook Open(string fileName, ExcelOpenType openType);
        IWorkbook Open(string fileName, System.Text.Encoding encoding);
    }

    public interface IWorkbook
    {
        IWorksheets Worksheets { get; }
        IWorksheet ActiveSheet { get; }
        string FullFileName { get; }
        void SaveAs(string fileName);
        void SaveAs(Stream stream);
        void Close();
    }

    public interface IWorksheets
    {
        IWorksheet this[int index] { get; }
    }

    public interface IWorksheet
    {
        string Name { get; set; }
        /// <summary>The whole sheet; its indexers address any cell or block.</summary>
        IRange Range { get; }
        IRange UsedRange { get; }
        IRange[] Rows { get; }
        IRange[] Columns { get; }
        IRange[] Cells { get; }
        int ImportDataTable(DataTable dataTable, bool isFieldNameShown, int firstRow, int firstColumn, int maxRows, int maxColumns, bool preserveTypes);
        int ImportData(IEnumerable arrObject, int firstRow, int firstColumn, bool includeHeader);
        DataTable ExportDataTable(IRange dataRange, ExcelExportDataTableOptions options);
    }

    public interface IRange
    {
        IRange this[string name] { get; }
        IRange this[int row, int column] { get; }
        IRange this[int row, int column, int lastRow, int lastColumn] { get; }
        int Row { get; }
        int Column { get; }
        int LastRow { get; }
        int LastColumn { get; }
        /// <summary>Shown text (formatted value) of the first cell; setting stores the text.</summary>
        string Text { get; set; }
        /// <summary>Value of the first cell as a string; setting parses numbers and dates.</summary>
        string Value { get; set; }
        DateTime DateTime { get; set; }
        IStyle CellStyle { get; }
        IRange[] Cells { get; }
        IRange[] Rows { get; }
        IRange[] Columns { get; }
    }

    /// <summary>The look of a range: Color is its fill colour.</summary>
    public interface IStyle
    {
        System.Drawing.Color Color { get; set; }
    }

    internal sealed class ExcelApplication : IApplication
    {
        internal readonly ExcelWorkbooks Books;

        internal ExcelApplication()
        {
            Books = new ExcelWorkbooks(this);
            DefaultVersion = ExcelVersion.Excel2016;
        }

        /// <summary>
        /// This stub stores DefaultVersion but never reads it. Both SaveAs overloads always write
        /// through ClosedXML, so a book opened from .xls or created under Excel97to2003 is still
        /// saved in the .xlsx format. In XlsIO, the version decides the format that is saved.
        /// </summary>
        public ExcelVersion DefaultVersion { get; set; }
        public IWorkbooks Workbooks => Books;

        internal void CloseAll()
        {
            foreach (ExcelWorkbook book in Books.List.ToList())
                book.Close();
        }
    }

    internal sealed class ExcelWorkbooks : IWorkbooks
    {
        private readonly ExcelApplication _application;
        internal readonly List<ExcelWorkbook> List = new List<ExcelWorkbook>();

        internal ExcelWorkbooks(ExcelApplication application)
        {
            _application = application;
        }

        public IWorkbook Create(int worksheetsQuantity)
        {
            var names = new string[Math.Max(1, worksheetsQuantity)];
            for (int i = 0; i < names.Length; i++)
                names[i] = "Sheet" + (i + 1);
            return Create(names);
        }

        private IWorkbook Create(string[] names)
        {
            var xl = new XLWorkbook();
            foreach (string name in names)
                xl.Worksheets.Add(name);
            return Add(new ExcelWorkbook(this, xl, null));
        }

        public IWorkbook Open(string fileName) => Open(fileName, ExcelOpenType.Automatic);

        public IWorkbook Open(string fileName, ExcelOpenType openType)
        {
            using (var stream = new FileStream(fileName, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            {
                bool csv = openType == ExcelOpenType.CSV
                    || (openType == ExcelOpenType.Automatic && string.Equals(Path.GetExtension(fileName), ".csv", StringComparison.OrdinalIgnoreCase));
                var book = Load(stream, csv ? ExcelOpenType.CSV : openType);
                book.FullFileName = Path.GetFullPath(fileName);
                return book;
            }
        }

        /// <summary>Opens a file; a text (.csv) file is read in the given encoding.</summary>
        public IWorkbook Open(string fileName, System.Text.Encoding encoding)
        {
            if (!string.Equals(Path.GetExtension(fileName), ".csv", StringComparison.OrdinalIgnoreCase))
                return Open(fileName, ExcelOpenType.Automatic);
            using (var stream = new FileStream(fileName, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            {
                var book = Add(new ExcelWorkbook(this, LegacyReader.Read(stream, csv: true, encoding), null));
                book.FullFileName = Path.GetFullPath(fileName);
                return book;
            }
        }

        private ExcelWorkbook Load(Stream stream, ExcelOpenType openType)
        {
            var memory = new MemoryStream();
            stream.CopyTo(memory);
            memory.Position = 0;
            byte[] head = new byte[4];
            int read = memory.Read(head, 0, 4);
            memory.Position = 0;
            bool zip = read >= 2 && head[0] == (byte)'P' && head[1] == (byte)'K';
            bool biff = read >= 4 && head[0] == 0xD0 && head[1] == 0xCF && head[2] == 0x11 && head[3] == 0xE0;

            XLWorkbook xl;
            if (zip && openType != ExcelOpenType.CSV)
            {
                xl = new XLWorkbook(memory);
            }
            else
            {
                xl = LegacyReader.Read(memory, csv: !biff || openType == ExcelOpenType.CSV);
            }
            if (xl.Worksheets.Count == 0)
                xl.Worksheets.Add("Sheet1");
            return Add(new ExcelWorkbook(this, xl, null));
        }

        private ExcelWorkbook Add(ExcelWorkbook book)
        {
            List.Add(book);
            return book;
        }

        internal void Remove(ExcelWorkbook book) => List.Remove(book);
    }

    /// <summary>Reads .xls (BIFF) and .csv through ExcelDataReader into an in-memory ClosedXML workbook.</summary>
    internal static class LegacyReader
    {
        static LegacyReader()
        {
            System.Text.Encoding.RegisterProvider(System.Text.CodePagesEncodingProvider.Instance);
        }

        internal static XLWorkbook Read(Stream stream, bool csv, System.Text.Encoding encoding = null)
        {
            var xl = new XLWorkbook();
            var config = new ExcelDataReader.ExcelReaderConfiguration { FallbackEncoding = encoding ?? System.Text.Encoding.UTF8, AutodetectSeparators = new[] { ',' } };
            using (var reader = csv
                ? ExcelDataReader.ExcelReaderFactory.CreateCsvReader(stream, config)
                : ExcelDataReader.ExcelReaderFactory.CreateBinaryReader(stream))
            {
                do
                {
                    string name = string.IsNullOrEmpty(reader.Name) ? "Sheet" + (xl.Worksheets.Count + 1) : reader.Name;
                    var sheet = xl.Worksheets.Add(name);
                    int row = 0;
                    while (reader.Read())
                    {
                        row++;
                        for (int c = 0; c < reader.FieldCount; c++)
                        {
                            object value = reader.GetValue(c);
                            if (value != null)
                                ExcelRange.Assign(sheet.Cell(row, c + 1), value, parseText: csv);
                        }
                    }
                }
                while (reader.NextResult());
            }
            return xl;
        }
    }

    internal sealed class ExcelWorkbook : IWorkbook
    {
        private readonly ExcelWorkbooks _owner;
        internal readonly XLWorkbook Xl;
        private readonly ExcelWorksheets _sheets;

        internal ExcelWorkbook(ExcelWorkbooks owner, XLWorkbook xl, string fileName)
        {
            _owner = owner;
            Xl = xl;
            FullFileName = fileName;
            _sheets = new ExcelWorksheets(this);
        }

        public IWorksheets Worksheets => _sheets;

        public IWorksheet ActiveSheet
        {
            get
            {
                var active = Xl.Worksheets.FirstOrDefault(w => w.TabActive) ?? Xl.Worksheets.FirstOrDefault();
                return active == null ? null : _sheets.Wrap(active);
            }
        }

        public string FullFileName { get; internal set; }

        public void SaveAs(string fileName)
        {
            Xl.SaveAs(fileName);
            FullFileName = Path.GetFullPath(fileName);
        }

        public void SaveAs(Stream stream) => Xl.SaveAs(stream);

        public void Close()
        {
            _owner.Remove(this);
            Xl.Dispose();
        }
    }

    internal sealed class ExcelWorksheets : IWorksheets
    {
        private readonly ExcelWorkbook _book;
        private readonly Dictionary<IXLWorksheet, ExcelWorksheet> _wrappers = new Dictionary<IXLWorksheet, ExcelWorksheet>();

        internal ExcelWorksheets(ExcelWorkbook book)
        {
            _book = book;
        }

        internal ExcelWorksheet Wrap(IXLWorksheet sheet)
        {
            if (!_wrappers.TryGetValue(sheet, out var wrapper))
                _wrappers[sheet] = wrapper = new ExcelWorksheet(_book, sheet);
            return wrapper;
        }

        public IWorksheet this[int index] => Wrap(_book.Xl.Worksheet(index + 1));
    }

    internal sealed class ExcelWorksheet : IWorksheet
    {
        private readonly ExcelWorkbook _book;
        internal readonly IXLWorksheet Xl;

        internal ExcelWorksheet(ExcelWorkbook book, IXLWorksheet sheet)
        {
            _book = book;
            Xl = sheet;
        }

        public string Name { get => Xl.Name; set => Xl.Name = value; }
        public IRange Range => new ExcelRange(this, 1, 1, XLHelper.MaxRowNumber, XLHelper.MaxColumnNumber);

        public IRange UsedRange
        {
            get
            {
                var used = Xl.RangeUsed(XLCellsUsedOptions.Contents);
                if (used == null)
                    return new ExcelRange(this, 1, 1, 1, 1);
                return new ExcelRange(this, used.FirstRow().RowNumber(), used.FirstColumn().ColumnNumber(),
                    used.LastRow().RowNumber(), used.LastColumn().ColumnNumber());
            }
        }

        public IRange[] Rows => UsedRange.Rows;
        public IRange[] Columns => UsedRange.Columns;
        public IRange[] Cells => UsedRange.Cells;

        /// <summary>Writes the table (with its column names first when asked); -1 means all rows or columns. Returns the rows written.</summary>
        public int ImportDataTable(DataTable dataTable, bool isFieldNameShown, int firstRow, int firstColumn, int maxRows, int maxColumns, bool preserveTypes)
        {
            if (dataTable == null)
                throw new ArgumentNullException(nameof(dataTable));
            int columns = maxColumns < 0 ? dataTable.Columns.Count : Math.Min(maxColumns, dataTable.Columns.Count);
            int rows = maxRows < 0 ? dataTable.Rows.Count : Math.Min(maxRows, dataTable.Rows.Count);
            int row = firstRow;
            if (isFieldNameShown)
            {
                for (int c = 0; c < columns; c++)
                    Xl.Cell(row, firstColumn + c).Value = dataTable.Columns[c].ColumnName;
                row++;
            }
            for (int r = 0; r < rows; r++, row++)
            {
                DataRow dataRow = dataTable.Rows[r];
                for (int c = 0; c < columns; c++)
                    ExcelRange.Assign(Xl.Cell(row, firstColumn + c), dataRow[c], parseText: false);
            }
            return rows;
        }

        /// <summary>Writes one row per item (public properties as columns), with a header row when asked.</summary>
        public int ImportData(IEnumerable arrObject, int firstRow, int firstColumn, bool includeHeader)
        {
            var items = arrObject.Cast<object>().ToList();
            if (items.Count == 0)
                return 0;
            var properties = items[0].GetType().GetProperties().Where(p => p.CanRead && p.GetIndexParameters().Length == 0).ToArray();
            int row = firstRow;
            if (includeHeader)
            {
                for (int c = 0; c < properties.Length; c++)
                    Xl.Cell(row, firstColumn + c).Value = properties[c].Name;
                row++;
            }
            foreach (object item in items)
            {
                for (int c = 0; c < properties.Length; c++)
                    ExcelRange.Assign(Xl.Cell(row, firstColumn + c), properties[c].GetValue(item), parseText: false);
                row++;
            }
            return items.Count;
        }

        public DataTable ExportDataTable(IRange dataRange, ExcelExportDataTableOptions options)
        {
            return ExportDataTable(dataRange.Row, dataRange.Column, dataRange.LastRow - dataRange.Row + 1,
                dataRange.LastColumn - dataRange.Column + 1, options);
        }

        /// <summary>
        /// Reads a block into a table. With ColumnNames the block's first row names the columns
        /// (an empty or repeated name gets "ColumnN"); otherwise columns are Column1, Column2, ...
        /// Columns are typed object (text as string, numbers as double, dates as DateTime,
        /// booleans as bool, empty as DBNull); hidden rows are left out.
        /// </summary>
        private DataTable ExportDataTable(int firstRow, int firstColumn, int maxRows, int maxColumns, ExcelExportDataTableOptions options)
        {
            var table = new DataTable(Name);
            int row = firstRow;
            int lastRow = firstRow + maxRows - 1;
            bool names = (options & ExcelExportDataTableOptions.ColumnNames) != 0;
            for (int c = 0; c < maxColumns; c++)
            {
                string name = "Column" + (c + 1);
                if (names)
                {
                    string text = Xl.Cell(firstRow, firstColumn + c).GetFormattedString();
                    if (!string.IsNullOrWhiteSpace(text) && !table.Columns.Contains(text))
                        name = text;
                }
                int n = 1;
                string unique = name;
                while (table.Columns.Contains(unique))
                    unique = name + (n++);
                table.Columns.Add(unique, typeof(object));
            }
            if (names)
                row++;
            table.BeginLoadData();
            for (; row <= lastRow; row++)
            {
                if (Xl.Row(row).IsHidden)
                    continue;
                var values = new object[maxColumns];
                for (int c = 0; c < maxColumns; c++)
                {
                    object value = ExcelRange.Read(Xl.Cell(row, firstColumn + c));
                    Type type = table.Columns[c].DataType;
                    if (value != null && type != typeof(object) && value.GetType() != type)
                    {
                        try { value = Convert.ChangeType(value, type, CultureInfo.CurrentCulture); }
                        catch (Exception) { value = null; }
                    }
                    values[c] = value ?? DBNull.Value;
                }
                table.Rows.Add(values);
            }
            table.EndLoadData();
            return table;
        }
    }

    internal sealed class ExcelRange : IRange
    {
        private readonly ExcelWorksheet _sheet;

        internal ExcelRange(ExcelWorksheet sheet, int row, int column, int lastRow, int lastColumn)
        {
            _sheet = sheet;
            Row = Math.Min(row, lastRow);
            Column = Math.Min(column, lastColumn);
            LastRow = Math.Max(row, lastRow);
            LastColumn = Math.Max(column, lastColumn);
        }

        private IXLCell First => _sheet.Xl.Cell(Row, Column);
        private IXLRange Block => _sheet.Xl.Range(Row, Column, LastRow, LastColumn);

        public IRange this[string name]
        {
            get
            {
                var range = _sheet.Xl.Range(name);
                return new ExcelRange(_sheet, range.FirstRow().RowNumber(), range.FirstColumn().ColumnNumber(),
                    range.LastRow().RowNumber(), range.LastColumn().ColumnNumber());
            }
        }

        public IRange this[int row, int column] => new ExcelRange(_sheet, row, column, row, column);
        public IRange this[int row, int column, int lastRow, int lastColumn] => new ExcelRange(_sheet, row, column, lastRow, lastColumn);

        public int Row { get; }
        public int Column { get; }
        public int LastRow { get; }
        public int LastColumn { get; }

        public string Text
        {
            get => First.GetFormattedString();
            set => ForEachCell(c => c.Value = value ?? string.Empty);
        }

        public string Value
        {
            get
            {
                var cell = First;
                if (cell.HasFormula)
                    return "=" + cell.FormulaA1;
                object value = Read(cell);
                return value switch
                {
                    null => string.Empty,
                    double d => d.ToString(CultureInfo.CurrentCulture),
                    DateTime dt => dt.ToString(CultureInfo.CurrentCulture),
                    bool b => b ? "TRUE" : "FALSE",
                    _ => value.ToString(),
                };
            }
            set => ForEachCell(c =>
            {
                if (value != null && value.StartsWith("=", StringComparison.Ordinal) && value.Length > 1)
                    c.FormulaA1 = value.Substring(1);
                else
                    Assign(c, value, parseText: true);
            });
        }

        public DateTime DateTime
        {
            get
            {
                var value = First.Value;
                if (value.IsDateTime) return value.GetDateTime();
                if (value.IsNumber) return DateTime.FromOADate(value.GetNumber());
                if (value.IsText && DateTime.TryParse(value.GetText(), CultureInfo.CurrentCulture, DateTimeStyles.None, out var parsed)) return parsed;
                return DateTime.MinValue;
            }
            set => ForEachCell(c => c.Value = value);
        }

        public IStyle CellStyle => new RangeStyle(Block);

        public IRange[] Cells
        {
            get
            {
                var cells = new List<IRange>();
                for (int r = Row; r <= LastRow; r++)
                    for (int c = Column; c <= LastColumn; c++)
                        cells.Add(new ExcelRange(_sheet, r, c, r, c));
                return cells.ToArray();
            }
        }

        public IRange[] Rows => Enumerable.Range(Row, LastRow - Row + 1).Select(r => (IRange)new ExcelRange(_sheet, r, Column, r, LastColumn)).ToArray();
        public IRange[] Columns => Enumerable.Range(Column, LastColumn - Column + 1).Select(c => (IRange)new ExcelRange(_sheet, Row, c, LastRow, c)).ToArray();

        private sealed class RangeStyle : IStyle
        {
            private readonly IXLRange _block;

            public RangeStyle(IXLRange block)
            {
                _block = block;
            }

            public System.Drawing.Color Color
            {
                get
                {
                    var color = _block.FirstCell().Style.Fill.BackgroundColor;
                    return color.ColorType == XLColorType.Color ? color.Color : System.Drawing.Color.Empty;
                }
                set => _block.Style.Fill.BackgroundColor = XLColor.FromColor(value);
            }
        }

        private void ForEachCell(Action<IXLCell> action)
        {
            for (int r = Row; r <= LastRow; r++)
                for (int c = Column; c <= LastColumn; c++)
                    action(_sheet.Xl.Cell(r, c));
        }

        /// <summary>A cell's value as .NET: string, double, DateTime, TimeSpan, bool or null when blank (errors as their text).</summary>
        internal static object Read(IXLCell cell)
        {
            XLCellValue value = cell.Value;
            if (value.IsBlank) return null;
            if (value.IsText) return value.GetText();
            if (value.IsNumber) return value.GetNumber();
            if (value.IsDateTime) return value.GetDateTime();
            if (value.IsTimeSpan) return value.GetTimeSpan();
            if (value.IsBoolean) return value.GetBoolean();
            return value.ToString();
        }

        /// <summary>Stores a .NET value in a cell; strings become numbers, dates or booleans when parseText and they read as such.</summary>
        internal static void Assign(IXLCell cell, object value, bool parseText)
        {
            switch (value)
            {
                case null:
                case DBNull _:
                    cell.Value = Blank.Value;
                    break;
                case string s:
                    if (parseText && double.TryParse(s, NumberStyles.Float, CultureInfo.CurrentCulture, out double d))
                        cell.Value = d;
                    else if (parseText && s.Length > 0 && DateTime.TryParse(s, CultureInfo.CurrentCulture, DateTimeStyles.None, out DateTime dt) && !double.TryParse(s, NumberStyles.Float, CultureInfo.InvariantCulture, out _))
                        cell.Value = dt;
                    else if (parseText && bool.TryParse(s, out bool b))
                        cell.Value = b;
                    else
                        cell.Value = s;
                    break;
                case bool b2: cell.Value = b2; break;
                case DateTime dt2: cell.Value = dt2; break;
                case DateTimeOffset dto: cell.Value = dto.DateTime; break;
                case TimeSpan ts: cell.Value = ts; break;
                case byte or sbyte or short or ushort or int or uint or long or ulong or float or double or decimal:
                    cell.Value = Convert.ToDouble(value, CultureInfo.InvariantCulture);
                    break;
                default:
                    cell.Value = value.ToString();
                    break;
            }
        }
    }
}
