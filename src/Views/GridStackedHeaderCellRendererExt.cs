/*
 * Styles stacked header cells by their title before the base renderer sets up the cell: the column
 * titled "Détail" gets the TarifHeader1 application resource style, and "Ambulant" gets
 * TarifHeader2.
 */
using Syncfusion.UI.Xaml.Grid;
using Syncfusion.UI.Xaml.Grid.Cells;
using System.Windows;

namespace Galvalia.Views
{
    public class GridStackedHeaderCellRendererExt : GridStackedHeaderCellRenderer
    {
        public override void OnInitializeEditElement(DataColumnBase dataColumn, GridStackedHeaderCellControl uiElement, object dataContext)
        {

            StackedColumn column = dataContext as StackedColumn;
            // Titles are compared as exact text, so any other title keeps the renderer's default
            // style.
            if (column.HeaderText == "Détail")
            {
                Style myst = Application.Current.Resources["TarifHeader1"] as Style;
                uiElement.Style = myst;
            }
            else if (column.HeaderText == "Ambulant")
            {
                Style myst = Application.Current.Resources["TarifHeader2"] as Style;
                uiElement.Style = myst;
            }
            base.OnInitializeEditElement(dataColumn, uiElement, dataContext);
        }
    }
}
