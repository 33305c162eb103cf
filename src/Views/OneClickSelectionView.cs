/*
 * Lets a grid table view toggle a row's selection on each click instead of replacing the whole
 * selection. The view installs its own row selection strategy, and that strategy sets an action
 * that flips the focused row between selected and unselected. A mouse-down on the row that already
 * has focus runs the action at once, and the base key-down preprocessing is skipped.
 */
using DevExpress.Xpf.Grid;
using System.Windows.Input;

namespace Galvalia.Views
{
    public class OneClickSelectionView : TableView
    {

        protected override DevExpress.Xpf.Grid.Native.SelectionStrategyBase CreateSelectionStrategy()
        {
            return new OneClickRowSelectionStrategy(this);
        }
    }

    public class OneClickRowSelectionStrategy : DevExpress.Xpf.Grid.Native.SelectionStrategyRow
    {
        public OneClickRowSelectionStrategy(GridViewBase view) : base(view) { }


        public override void CreateMouseSelectionActions(int rowHandle, bool isIndicator)
        {

            // Clicks on the hard-coded handle and on the new-item row keep whatever action is
            // already set. Every other row gets the invert action, so a click adds or removes just
            // that row and leaves the rest of the selection alone.
            if (rowHandle != -2147483645 && rowHandle != GridControl.NewItemRowHandle)
            {
                this.SelectionAction = new InvertSelectionAction(this.GridView);
            }
        }
        public override void OnBeforeProcessKeyDown(KeyEventArgs e)
        {

        }
        public override void OnBeforeMouseLeftButtonDown(System.Windows.DependencyObject originalSource)
        {

            this.SelectionAction = new InvertSelectionAction(this.GridView);
            // The action runs immediately only when the clicked element belongs to the row that
            // already holds focus.
            if (GridView.FocusedRowHandle == GridView.GetRowHandleByTreeElement(originalSource))
            {
                ExecuteSelectionAction();
            }
        }

    }

    public class InvertSelectionAction : DevExpress.Xpf.Grid.Native.SelectionActionBase
    {
        public InvertSelectionAction(GridViewBase view) : base(view) { }

        public override void Execute()
        {
            // Reads the focused row rather than the clicked one, so it depends on focus having
            // reached the clicked row first.
            if (view.IsRowSelected(view.FocusedRowHandle))
            {
                GridControl.UnselectItem(view.FocusedRowHandle);
            }
            else
            {
                GridControl.SelectItem(view.FocusedRowHandle);
            }

        }
    }
}
