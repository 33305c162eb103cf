// Stand-in for DevExpress WPF Grid (not served by any registry here): the row selection strategy of a view
// (a view may swap it in to change what a click does to the selection), hit-testing and the search control.
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using DevExpress.Xpf.Grid.Native;

namespace DevExpress.Xpf.Grid.Native
{
    /// <summary>Decides how mouse and keyboard change the selection of a view.</summary>
    public abstract class SelectionStrategyBase
    {
        protected SelectionStrategyBase(DataViewBase view) { View = view; }
        protected DataViewBase View { get; }
        public virtual void OnBeforeMouseLeftButtonDown(DependencyObject originalSource) { }
        public virtual void OnBeforeProcessKeyDown(KeyEventArgs e) { }
        public virtual void CreateMouseSelectionActions(int rowHandle, bool isIndicator) { }
    }

    /// <summary>Row selection: a click selects the row; the selection action may be replaced.</summary>
    public class SelectionStrategyRow : SelectionStrategyBase
    {
        public SelectionStrategyRow(GridViewBase view) : base(view) { GridView = view; }
        protected GridViewBase GridView { get; }
        protected SelectionActionBase SelectionAction { get; set; }

        public override void OnBeforeMouseLeftButtonDown(DependencyObject originalSource)
        {
            int handle = GridView.GetRowHandleByTreeElement(originalSource);
            if (handle == DataControlBase.InvalidRowHandle) return;
            SelectionAction = null;
            CreateMouseSelectionActions(handle, false);
            ExecuteSelectionAction();
        }

        protected void ExecuteSelectionAction()
        {
            SelectionActionBase action = SelectionAction;
            SelectionAction = null;
            action?.Execute();
        }
    }

    /// <summary>Batches changes of the columns' layout (the view lays out no columns here).</summary>
    public static class GridControlHelper
    {
        public static void BeginUpdateColumnsLayout(DataViewBase view) { }
        public static void EndUpdateColumnsLayout(DataViewBase view, bool updateLayout) { }
    }

    /// <summary>A change of the selection run by a selection strategy.</summary>
    public abstract class SelectionActionBase
    {
        protected readonly GridViewBase view;
        protected SelectionActionBase(GridViewBase view) { this.view = view; }
        protected GridControl GridControl => view.Grid;
        public abstract void Execute();
    }
}

namespace DevExpress.Xpf.Grid
{
    public abstract partial class DataViewBase
    {
        private SelectionStrategyBase selectionStrategy;

        /// <summary>The selection strategy of the view; a derived view may supply its own.</summary>
        protected virtual SelectionStrategyBase CreateSelectionStrategy() => this is GridViewBase grid ? new SelectionStrategyRow(grid) : null;
        internal SelectionStrategyBase SelectionStrategy => selectionStrategy ??= CreateSelectionStrategy();

        public bool IsRowSelected(int rowHandle)
        {
            object row = Grid?.GetRow(rowHandle);
            return row != null && Grid.SelectedItems != null && Grid.SelectedItems.Contains(row);
        }

        /// <summary>The handle of the row whose element (or data context) holds the given element.</summary>
        public int GetRowHandleByTreeElement(DependencyObject element)
        {
            for (DependencyObject d = element; d != null; d = d is Visual || d is System.Windows.Media.Media3D.Visual3D ? VisualTreeHelper.GetParent(d) : LogicalTreeHelper.GetParent(d))
            {
                if (d is FrameworkElement fe && fe.DataContext != null && Grid != null)
                {
                    int handle = Grid.FindRow(fe.DataContext);
                    if (handle != DataControlBase.InvalidRowHandle) return handle;
                }
                if (d == Grid) break;
            }
            return DataControlBase.InvalidRowHandle;
        }


        // The grid hands its mouse and keyboard input to the view's selection strategy.
        internal void OnGridPreviewMouseLeftButtonDown(MouseButtonEventArgs e) => SelectionStrategy?.OnBeforeMouseLeftButtonDown(e.OriginalSource as DependencyObject);
        internal void OnGridPreviewKeyDown(KeyEventArgs e) => SelectionStrategy?.OnBeforeProcessKeyDown(e);
    }

    /// <summary>Where in a view an element falls.</summary>
    public abstract class GridViewHitInfoBase
    {
        protected GridViewHitInfoBase(int rowHandle) { RowHandle = rowHandle; }
        public int RowHandle { get; }
        public bool InRow => RowHandle != DataControlBase.InvalidRowHandle;
        public GridColumn Column { get; internal set; }
    }

    public class TableViewHitInfo : GridViewHitInfoBase { internal TableViewHitInfo(int rowHandle) : base(rowHandle) { } }
    public class CardViewHitInfo : GridViewHitInfoBase { internal CardViewHitInfo(int rowHandle) : base(rowHandle) { } }

    public partial class TableView
    {
        public TableViewHitInfo CalcHitInfo(DependencyObject d) => new TableViewHitInfo(GetRowHandleByTreeElement(d));
        public TableViewHitInfo CalcHitInfo(object d) => CalcHitInfo(d as DependencyObject);
    }

    public partial class CardView
    {
        public CardViewHitInfo CalcHitInfo(DependencyObject d) => new CardViewHitInfo(GetRowHandleByTreeElement(d));
        public CardViewHitInfo CalcHitInfo(object d) => CalcHitInfo(d as DependencyObject);
    }

    /// <summary>The search box of a grid view.</summary>
    public class GridSearchControl : DevExpress.Xpf.Editors.SearchControl { }
}

namespace DevExpress.Xpf.Grid
{
    /// <summary>The state a row indicator shows.</summary>
    public enum IndicatorState { None, Changed, NewItemRow, AutoFilterRow, Error, FocusedError }

    /// <summary>The header cell over the row indicator column (a part of the grid's visual tree).</summary>
    public class IndicatorColumnHeader : Control { }

    /// <summary>The element of a data row (the target of the views' row styles).</summary>
    public class RowControl : Control { }
}
