/*
 * Picks a style for each grid cell. For a stock row, the qtestock cell gets the application's
 * redCellStyle when the quantity is at or below the product's stock_min. Every other case falls
 * back to the base selection.
 */
using System.Windows.Controls;
using Galvalia.Model;
using Syncfusion.UI.Xaml.Grid;
using System.Windows;

namespace Galvalia.Views
{

    using System.Windows.Controls;
    using Syncfusion.UI.Xaml.Grid;
    using System.Windows;

    public class SelectorClasstransaction : StyleSelector
    {
        public override Style SelectStyle(object item, DependencyObject container)
        {
            var m2 = item as stock;
            if (m2 != null)
            {
                var cell = container as GridCell;
                // Only the qtestock column is checked. The container is assumed to be a GridCell.
                if (((cell.ColumnBase.GridColumn) as GridColumn).MappingName == "qtestock")
                {
                   
                    // The comparison includes equality: a qtestock of 5 with a stock_min of 5
                    // turns red, and 6 does not.
                    if (m2.qtestock<= m2.produit.stock_min)
                    {
                        return Application.Current.Resources["redCellStyle"] as Style;
                    }
                    
                }
            }

            return base.SelectStyle(item, container);
        }
    }

}
