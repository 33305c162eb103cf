// Stand-in for DevExpress WPF Grid export (not served by any registry here): a view exports its rows to a
// real .xlsx file through ClosedXML (a served package): a header row of the visible columns, then one row
// per grid row with the cell values.
using System;
using System.Linq;
using ClosedXML.Excel;

namespace DevExpress.Xpf.Grid
{
    public abstract partial class DataViewBase
    {
        /// <summary>Writes the visible columns of the rows to an .xlsx workbook.</summary>
        public void ExportToXlsx(string filePath)
        {
            using var workbook = new XLWorkbook();
            IXLWorksheet sheet = workbook.Worksheets.Add("Sheet1");
            var columns = VisibleColumns.ToList();
            for (int c = 0; c < columns.Count; c++)
                sheet.Cell(1, c + 1).Value = Convert.ToString(columns[c].Header ?? columns[c].FieldName);
            GridControl grid = Grid;
            int count = grid?.VisibleRowCount ?? 0;
            for (int r = 0; r < count; r++)
            {
                for (int c = 0; c < columns.Count; c++)
                {
                    object value = grid.GetCellValue(r, columns[c].FieldName);
                    IXLCell cell = sheet.Cell(r + 2, c + 1);
                    switch (value)
                    {
                        case null: break;
                        case DBNull _: break;
                        case DateTime d: cell.Value = d; break;
                        case bool b: cell.Value = b; break;
                        case decimal or double or float or int or long or short or byte:
                            cell.Value = Convert.ToDouble(value);
                            break;
                        default: cell.Value = grid.GetDisplayText(r, columns[c]); break;
                    }
                }
            }
            sheet.Columns().AdjustToContents();
            workbook.SaveAs(filePath);
        }
    }
}
