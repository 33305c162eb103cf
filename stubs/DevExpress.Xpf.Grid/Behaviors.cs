// Stand-in for DevExpress WPF Grid behaviors (not served by any registry here): a behavior that mirrors a
// grid's current item into a bindable property, and a search panel behavior for a table view that filters
// the rows whose chosen columns begin with (or contain) the view's search text.
using System;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using DevExpress.Mvvm.UI.Interactivity;

namespace DevExpress.Xpf.Grid
{
    /// <summary>Keeps CurrentItem and the grid's current item in step (both ways).</summary>
    public class CurrentItemTrackerBehavior : Behavior<DataControlBase>
    {
        public static readonly DependencyProperty CurrentItemProperty = DependencyProperty.Register(nameof(CurrentItem), typeof(object), typeof(CurrentItemTrackerBehavior),
            new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, (d, e) => ((CurrentItemTrackerBehavior)d).OnCurrentItemChanged(e.NewValue)));
        public static readonly DependencyProperty ClipboardPasteModeProperty = DependencyProperty.Register(nameof(ClipboardPasteMode), typeof(ClipboardPasteMode), typeof(CurrentItemTrackerBehavior), new PropertyMetadata(ClipboardPasteMode.Default));

        public object CurrentItem { get => GetValue(CurrentItemProperty); set => SetValue(CurrentItemProperty, value); }
        public ClipboardPasteMode ClipboardPasteMode { get => (ClipboardPasteMode)GetValue(ClipboardPasteModeProperty); set => SetValue(ClipboardPasteModeProperty, value); }

        /// <summary>Raised after rows were pasted into the grid.</summary>
        public event EventHandler PasteCompleted;

        protected override void OnAttached()
        {
            base.OnAttached();
            AssociatedObject.CurrentItemChanged += OnGridCurrentItemChanged;
            if (CurrentItem != null) AssociatedObject.CurrentItem = CurrentItem;
            else CurrentItem = AssociatedObject.CurrentItem;
        }

        protected override void OnDetaching()
        {
            AssociatedObject.CurrentItemChanged -= OnGridCurrentItemChanged;
            base.OnDetaching();
        }

        private void OnGridCurrentItemChanged(object sender, CurrentItemChangedEventArgs e) => CurrentItem = e.NewItem;

        private void OnCurrentItemChanged(object item)
        {
            if (AssociatedObject != null && !Equals(AssociatedObject.CurrentItem, item)) AssociatedObject.CurrentItem = item;
        }
    }

    /// <summary>Filters the rows of a table view by its search text, in the chosen columns.</summary>
    public class TableViewSearchPanelBehavior : Behavior<TableView>
    {
        public static readonly DependencyProperty SearchInColumnsProperty = DependencyProperty.Register(nameof(SearchInColumns), typeof(string), typeof(TableViewSearchPanelBehavior), new PropertyMetadata(null));
        public static readonly DependencyProperty SelectWhenAppliedFilterProperty = DependencyProperty.Register(nameof(SelectWhenAppliedFilter), typeof(bool), typeof(TableViewSearchPanelBehavior), new PropertyMetadata(false));
        public static readonly DependencyProperty SearchFilterConditionProperty = DependencyProperty.Register(nameof(SearchFilterCondition), typeof(string), typeof(TableViewSearchPanelBehavior), new PropertyMetadata("Contains"));

        /// <summary>Field names, separated by commas.</summary>
        public string SearchInColumns { get => (string)GetValue(SearchInColumnsProperty); set => SetValue(SearchInColumnsProperty, value); }
        public bool SelectWhenAppliedFilter { get => (bool)GetValue(SelectWhenAppliedFilterProperty); set => SetValue(SelectWhenAppliedFilterProperty, value); }
        /// <summary>"BeginsWith" or "Contains".</summary>
        public string SearchFilterCondition { get => (string)GetValue(SearchFilterConditionProperty); set => SetValue(SearchFilterConditionProperty, value); }

        private DependencyPropertyDescriptor searchDescriptor;

        protected override void OnAttached()
        {
            base.OnAttached();
            searchDescriptor = DependencyPropertyDescriptor.FromProperty(DataViewBase.SearchStringProperty, typeof(DataViewBase));
            searchDescriptor.AddValueChanged(AssociatedObject, OnSearchStringChanged);
        }

        protected override void OnDetaching()
        {
            searchDescriptor?.RemoveValueChanged(AssociatedObject, OnSearchStringChanged);
            base.OnDetaching();
        }

        private void OnSearchStringChanged(object sender, EventArgs e)
        {
            GridControl grid = AssociatedObject?.Grid;
            if (grid == null) return;
            string text = AssociatedObject.SearchString;
            string[] fields = (SearchInColumns ?? string.Empty).Split(',').Select(f => f.Trim()).Where(f => f.Length > 0).ToArray();
            bool beginsWith = string.Equals(SearchFilterCondition, "BeginsWith", StringComparison.OrdinalIgnoreCase);
            if (string.IsNullOrEmpty(text)) grid.Items.Filter = null;
            else
                grid.Items.Filter = row => fields.Any(f =>
                {
                    string value = Convert.ToString(DataControlBase.ReadField(row, f)) ?? string.Empty;
                    return beginsWith ? value.StartsWith(text, StringComparison.CurrentCultureIgnoreCase) : value.IndexOf(text, StringComparison.CurrentCultureIgnoreCase) >= 0;
                });
            if (SelectWhenAppliedFilter && grid.VisibleRowCount > 0) grid.CurrentItem = grid.GetRow(0);
        }
    }
}
