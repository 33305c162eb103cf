using Syncfusion.UI.Xaml.Grid;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

namespace Galvalia.Views
{
    /// <summary>
    /// Search box of the list screens (local:SearchControl in their XAML): the typed text is
    /// searched in the SfDataGrid(s) laid out beside it, in the same container, through each
    /// grid's SearchHelper (SearchHelperExt filters the rows).
    /// </summary>
    public class SearchControl : TextBox
    {
        protected override void OnTextChanged(TextChangedEventArgs e)
        {
            base.OnTextChanged(e);
            foreach (var grid in GridsBeside())
            {
                grid.SearchHelper?.Search(Text);
            }
        }

        private IEnumerable<SfDataGrid> GridsBeside()
        {
            var found = new List<SfDataGrid>();
            if (LogicalTreeHelper.GetParent(this) is DependencyObject container)
            {
                Collect(container, found);
            }
            return found;
        }

        private static void Collect(DependencyObject node, List<SfDataGrid> found)
        {
            foreach (var child in LogicalTreeHelper.GetChildren(node))
            {
                if (child is SfDataGrid grid)
                {
                    found.Add(grid);
                }
                else if (child is DependencyObject d)
                {
                    Collect(d, found);
                }
            }
        }
    }
}
