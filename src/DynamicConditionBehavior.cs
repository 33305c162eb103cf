/*
 * A DevExpress behavior for GridControl that subscribes to ItemsSource changes while attached; its
 * handler only checks whether the grid's view is a TableView and does nothing more.
 */
using System;
using DevExpress.Mvvm.UI.Interactivity;
using DevExpress.Mvvm;
using DevExpress.Xpf.Grid;

namespace Galvalia
{
    public class DynamicConditionBehavior : Behavior<GridControl>
    {
        GridControl Grid
        {
            get { return this.AssociatedObject; }
        }

        protected override void OnAttached()
        {
            base.OnAttached();
            Grid.ItemsSourceChanged += OnItemsSourceChanged;
        }

        protected override void OnDetaching()
        {
            // The handler is removed here, mirroring OnAttached, so the grid no longer calls into
            // a detached behavior.
            this.Grid.ItemsSourceChanged -= OnItemsSourceChanged;
            base.OnDetaching();
        }

        void OnItemsSourceChanged(object sender, EventArgs e)
        {
            TableView tv = this.Grid.View as TableView;
            if (tv == null)
                return;
        }

    }
}
