using Syncfusion.UI.Xaml.Grid;

namespace Galvalia
{
    /// <summary>
    /// Search helper that the list screens put on their SfDataGrid in place of the default one:
    /// the search box filters the grid, keeping only the records where a column value contains
    /// the searched text (case ignored).
    /// </summary>
    public class SearchHelperExt : SearchHelper
    {
        public SearchHelperExt(SfDataGrid grid) : base(grid)
        {
            AllowFiltering = true;
        }
    }
}
