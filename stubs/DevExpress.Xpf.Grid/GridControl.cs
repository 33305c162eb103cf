// Stand-in for DevExpress WPF Grid (not served by any registry here): GridControl with its columns, view,
// sorting (applied to the rows through the WPF collection view), summaries (computed from the rows), bands
// and detail descriptors. Its template shows its view, which draws the rows (Presenter.cs); no theming.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Markup;
using DevExpress.Data;

namespace DevExpress.Xpf.Grid
{
    /// <summary>
    /// The grid holds its view as both logical child and template content, and passes mouse and key
    /// input on to it. Changes to SortInfo become sort descriptions on the item collection, and
    /// each pass ends with EndSorting. Columns join the grid through the collection overrides,
    /// which set OwnerControl. Summaries are computed on request, and custom ones run through
    /// CustomSummary in Start, Calculate and Finalize passes. A change to the rows queues one
    /// background recomputation of the custom totals.
    /// </summary>
    [ContentProperty(nameof(Columns))]
    public class GridControl : DataControlBase
    {
        public static readonly DependencyProperty ViewProperty = DependencyProperty.Register(nameof(View), typeof(DataViewBase), typeof(GridControl),
            new PropertyMetadata(null, (d, e) => ((GridControl)d).OnViewChanged((DataViewBase)e.OldValue, (DataViewBase)e.NewValue)));
        public static readonly DependencyProperty AutoExpandAllGroupsProperty = DependencyProperty.Register(nameof(AutoExpandAllGroups), typeof(bool), typeof(GridControl), new PropertyMetadata(false));
        public static readonly DependencyProperty AutoPopulateColumnsProperty = DependencyProperty.Register(nameof(AutoPopulateColumns), typeof(bool), typeof(GridControl), new PropertyMetadata(false));

        public static readonly RoutedEvent CustomColumnDisplayTextEvent = EventManager.RegisterRoutedEvent(nameof(CustomColumnDisplayText), RoutingStrategy.Direct, typeof(CustomColumnDisplayTextEventHandler), typeof(GridControl));
        public static readonly RoutedEvent GroupRowExpandedEvent = EventManager.RegisterRoutedEvent(nameof(GroupRowExpanded), RoutingStrategy.Direct, typeof(RowEventHandler), typeof(GridControl));
        public static readonly RoutedEvent EndSortingEvent = EventManager.RegisterRoutedEvent(nameof(EndSorting), RoutingStrategy.Direct, typeof(RoutedEventHandler), typeof(GridControl));
        public static readonly RoutedEvent MasterRowExpandedEvent = EventManager.RegisterRoutedEvent(nameof(MasterRowExpanded), RoutingStrategy.Direct, typeof(RowEventHandler), typeof(GridControl));

        private readonly GridColumnCollection columns;
        private readonly GridSummaryItemCollection totalSummary = new GridSummaryItemCollection();
        private readonly GridSummaryItemCollection groupSummary = new GridSummaryItemCollection();
        private readonly GridSortInfoCollection sortInfo = new GridSortInfoCollection();
        private readonly ObservableCollection<GridGroupSummarySortInfo> groupSummarySortInfo = new ObservableCollection<GridGroupSummarySortInfo>();
        private readonly ObservableCollection<GridControlBand> bands = new ObservableCollection<GridControlBand>();

        static GridControl()
        {
            TemplateProperty.OverrideMetadata(typeof(GridControl), new FrameworkPropertyMetadata(ViewHost.CreateTemplate(typeof(GridControl))));
        }

        private ViewHost viewHost;

        /// <summary>The template's host shows the view (which stays the grid's logical child).</summary>
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            if (viewHost != null) viewHost.Child = null;
            viewHost = GetTemplateChild(ViewHost.PartName) is System.Windows.Controls.Border border ? (ViewHost)(border.Child = new ViewHost()) : null;
            if (viewHost != null) viewHost.Child = View;
        }

        public GridControl()
        {
            columns = new GridColumnCollection(this);
            sortInfo.CollectionChanged += (s, e) => ApplySorting();
            View = new TableView();
        }

        public DataViewBase View { get => (DataViewBase)GetValue(ViewProperty); set => SetValue(ViewProperty, value); }
        public override DataViewBase DataView => View;
        public bool AutoExpandAllGroups { get => (bool)GetValue(AutoExpandAllGroupsProperty); set => SetValue(AutoExpandAllGroupsProperty, value); }
        public bool AutoPopulateColumns { get => (bool)GetValue(AutoPopulateColumnsProperty); set => SetValue(AutoPopulateColumnsProperty, value); }
        public GridColumnCollection Columns => columns;
        public GridSummaryItemCollection TotalSummary => totalSummary;
        public GridSummaryItemCollection GroupSummary => groupSummary;
        public GridSortInfoCollection SortInfo => sortInfo;
        public ObservableCollection<GridGroupSummarySortInfo> GroupSummarySortInfo => groupSummarySortInfo;
        public ObservableCollection<GridControlBand> Bands => bands;
        /// <summary>How many columns group the rows; setting it ungroups the columns from that level on.</summary>
        public int GroupCount
        {
            get => columns.Count(c => c.GroupIndex >= 0);
            set { foreach (var c in columns.Where(c => c.GroupIndex >= value)) c.GroupIndex = -1; }
        }

        public event CustomColumnDisplayTextEventHandler CustomColumnDisplayText { add => AddHandler(CustomColumnDisplayTextEvent, value); remove => RemoveHandler(CustomColumnDisplayTextEvent, value); }
        public event RowEventHandler GroupRowExpanded { add => AddHandler(GroupRowExpandedEvent, value); remove => RemoveHandler(GroupRowExpandedEvent, value); }
        /// <summary>Computes the summaries of type Custom: Start, Calculate for each row, then Finalize.</summary>
        public event CustomSummaryEventHandler CustomSummary;
        public event RoutedEventHandler EndSorting { add => AddHandler(EndSortingEvent, value); remove => RemoveHandler(EndSortingEvent, value); }
        public event RowEventHandler MasterRowExpanded { add => AddHandler(MasterRowExpandedEvent, value); remove => RemoveHandler(MasterRowExpandedEvent, value); }

        internal override IEnumerable<GridColumn> ColumnsCore => columns;
        internal override void AddGeneratedColumn(GridColumn column) => columns.Add(column);
        internal override void ClearColumnsCore() => columns.Clear();

        private void OnViewChanged(DataViewBase oldView, DataViewBase newView)
        {
            if (oldView != null) { oldView.SetDataControl(null); RemoveLogicalChild(oldView); }
            if (newView != null) { newView.SetDataControl(this); AddLogicalChild(newView); newView.SyncFocusedRowHandle(); }
            if (viewHost != null) viewHost.Child = newView;
        }

        protected override IEnumerator LogicalChildren
        {
            get
            {
                var children = new List<object>();
                IEnumerator baseChildren = base.LogicalChildren;
                while (baseChildren != null && baseChildren.MoveNext()) children.Add(baseChildren.Current);
                if (View != null) children.Add(View);
                children.AddRange(columns);
                return children.GetEnumerator();
            }
        }

        protected override void OnPreviewMouseLeftButtonDown(System.Windows.Input.MouseButtonEventArgs e)
        {
            base.OnPreviewMouseLeftButtonDown(e);
            View?.OnGridPreviewMouseLeftButtonDown(e);
        }

        protected override void OnPreviewKeyDown(System.Windows.Input.KeyEventArgs e)
        {
            base.OnPreviewKeyDown(e);
            View?.OnGridPreviewKeyDown(e);
        }

        protected override void OnMouseDoubleClick(System.Windows.Input.MouseButtonEventArgs e)
        {
            base.OnMouseDoubleClick(e);
            View?.OnGridMouseDoubleClick(e);
        }

        internal void OnColumnAdded(GridColumn column) { column.OwnerControl = this; AddLogicalChild(column); }
        internal void OnColumnRemoved(GridColumn column) { if (column.OwnerControl == this) column.OwnerControl = null; RemoveLogicalChild(column); }

        /// <summary>The text a cell shows; CustomColumnDisplayText may replace it.</summary>
        internal string GetDisplayText(int rowHandle, GridColumn column) => GetDisplayText(rowHandle, column, GetCellValue(rowHandle, column));

        internal string GetDisplayText(int rowHandle, GridColumn column, object value)
        {
            string text = column?.ActualEditSettings != null ? column.ActualEditSettings.GetDisplayText(value, true) : Convert.ToString(value);
            var args = new CustomColumnDisplayTextEventArgs(column, rowHandle, value, text) { RoutedEvent = CustomColumnDisplayTextEvent, Source = this };
            RaiseEvent(args);
            return args.DisplayText;
        }

        // ---- sorting and grouping -----------------------------------------------------------------------
        private void ApplySorting()
        {
            using (Items.DeferRefresh())
            {
                Items.SortDescriptions.Clear();
                foreach (GridSortInfo info in sortInfo)
                    if (!string.IsNullOrEmpty(info.FieldName)) Items.SortDescriptions.Add(new SortDescription(info.FieldName, info.SortOrder));
            }
            View?.SyncFocusedRowHandle();
            RaiseEvent(new RoutedEventArgs(EndSortingEvent, this));
        }

        public void ClearSorting() => sortInfo.Clear();
        public void GroupBy(GridColumn column) { if (column != null) column.GroupIndex = GroupCount; }
        /// <summary>Groups by the column at the given grouping level (fixedGroup is kept by the real grid's UI only).</summary>
        public void GroupBy(GridColumn column, int groupIndex, bool fixedGroup) { if (column != null) column.GroupIndex = groupIndex; }
        public void GroupBy(string fieldName) => GroupBy(columns[fieldName]);
        /// <summary>
        /// The body is empty in this stub. In DevExpress, this call expands every group row.
        /// </summary>
        public void ExpandAllGroups() { }

        // ---- summaries -----------------------------------------------------------------------------------
        /// <summary>The value of a total summary, computed over the rows.</summary>
        internal object GetTotalSummaryValue(GridSummaryItem item)
        {
            if (item == null) return null;
            IEnumerable<object> rows = Rows;
            if (item.SummaryType == SummaryItemType.Count) return rows.Count();
            if (item.SummaryType == SummaryItemType.Custom) return CalculateCustomSummary(item);
            var values = rows.Select(r => ReadField(r, item.FieldName)).Where(v => v != null && v != DBNull.Value).ToList();
            switch (item.SummaryType)
            {
                case SummaryItemType.Sum: return values.Sum(v => ToDecimal(v));
                case SummaryItemType.Average: return values.Count == 0 ? (object)null : values.Average(v => ToDecimal(v));
                case SummaryItemType.Min: return values.Count == 0 ? null : values.Min();
                case SummaryItemType.Max: return values.Count == 0 ? null : values.Max();
                default: return null;
            }
        }

        private object CalculateCustomSummary(GridSummaryItem item)
        {
            var args = new CustomSummaryEventArgs(InvalidRowHandle, null, null, CustomSummaryProcess.Start, item);
            CustomSummary?.Invoke(this, args);
            for (int i = 0; i < RowCount && !args.TotalValueReady; i++)
            {
                args.RowHandle = i;
                args.Row = Items[i];
                args.FieldValue = ReadField(Items[i], item.FieldName);
                args.SummaryProcess = CustomSummaryProcess.Calculate;
                CustomSummary?.Invoke(this, args);
            }
            args.SummaryProcess = CustomSummaryProcess.Finalize;
            CustomSummary?.Invoke(this, args);
            return args.TotalValue;
        }

        /// <summary>The custom total summaries are recomputed (through CustomSummary) after the rows change.</summary>
        protected override void OnRowsChanged()
        {
            base.OnRowsChanged();
            if (summaryPending || totalSummary == null || !totalSummary.Any(i => i.SummaryType == SummaryItemType.Custom)) return;
            summaryPending = true;
            Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Background, new Action(() =>
            {
                summaryPending = false;
                foreach (GridSummaryItem item in totalSummary.Where(i => i.SummaryType == SummaryItemType.Custom).ToList()) GetTotalSummaryValue(item);
            }));
        }

        private bool summaryPending;

        private static decimal ToDecimal(object v) { try { return Convert.ToDecimal(v); } catch (Exception) { return 0m; } }


    }

    /// <summary>The columns of a grid; an indexer finds a column by field name.</summary>
    public class GridColumnCollection : ObservableCollection<GridColumn>
    {
        private readonly GridControl owner;
        internal GridColumnCollection(GridControl owner) { this.owner = owner; }

        public GridColumn this[string fieldName] => this.FirstOrDefault(c => c.FieldName == fieldName || c.Name == fieldName);
        public GridColumn GetColumnByFieldName(string fieldName) => this.FirstOrDefault(c => c.FieldName == fieldName);

        /// <summary>
        /// These do nothing in this stub, so each Add or Remove is handled at once. In DevExpress,
        /// BeginUpdate holds back updates until EndUpdate is called.
        /// </summary>
        public void BeginUpdate() { }
        public void EndUpdate() { }

        protected override void InsertItem(int index, GridColumn item) { base.InsertItem(index, item); owner?.OnColumnAdded(item); }
        protected override void SetItem(int index, GridColumn item) { owner?.OnColumnRemoved(this[index]); base.SetItem(index, item); owner?.OnColumnAdded(item); }
        protected override void RemoveItem(int index) { GridColumn old = this[index]; base.RemoveItem(index); owner?.OnColumnRemoved(old); }
        protected override void ClearItems() { foreach (GridColumn c in this.ToList()) owner?.OnColumnRemoved(c); base.ClearItems(); }
    }

    /// <summary>A sort of the rows by a field.</summary>
    public class GridSortInfo : DependencyObject
    {
        public static readonly DependencyProperty FieldNameProperty = DependencyProperty.Register(nameof(FieldName), typeof(string), typeof(GridSortInfo), new PropertyMetadata(null));
        public static readonly DependencyProperty SortOrderProperty = DependencyProperty.Register(nameof(SortOrder), typeof(ListSortDirection), typeof(GridSortInfo), new PropertyMetadata(ListSortDirection.Ascending));

        public GridSortInfo() { }
        public GridSortInfo(string fieldName, ListSortDirection sortOrder) { FieldName = fieldName; SortOrder = sortOrder; }

        public string FieldName { get => (string)GetValue(FieldNameProperty); set => SetValue(FieldNameProperty, value); }
        public ListSortDirection SortOrder { get => (ListSortDirection)GetValue(SortOrderProperty); set => SetValue(SortOrderProperty, value); }
    }

    public class GridSortInfoCollection : ObservableCollection<GridSortInfo> { }

    public class GridGroupSummarySortInfo : DependencyObject
    {
        public GridGroupSummarySortInfo() { }
        public GridGroupSummarySortInfo(GridSummaryItem summaryItem, string fieldName, ListSortDirection sortOrder) { SummaryItem = summaryItem; FieldName = fieldName; SortOrder = sortOrder; }
        public GridSummaryItem SummaryItem { get; set; }
        public string FieldName { get; set; }
        public ListSortDirection SortOrder { get; set; }
    }

    public enum GridSummaryItemAlignment { Default, Left, Right }

    /// <summary>A total or group summary (sum, count, ...) of a field.</summary>
    public class GridSummaryItem : FrameworkContentElement
    {
        public static readonly DependencyProperty FieldNameProperty = DependencyProperty.Register(nameof(FieldName), typeof(string), typeof(GridSummaryItem), new PropertyMetadata(null));
        public static readonly DependencyProperty SummaryTypeProperty = DependencyProperty.Register(nameof(SummaryType), typeof(SummaryItemType), typeof(GridSummaryItem), new PropertyMetadata(SummaryItemType.None));
        public static readonly DependencyProperty DisplayFormatProperty = DependencyProperty.Register(nameof(DisplayFormat), typeof(string), typeof(GridSummaryItem), new PropertyMetadata(null));
        public static readonly DependencyProperty ShowInColumnProperty = DependencyProperty.Register(nameof(ShowInColumn), typeof(string), typeof(GridSummaryItem), new PropertyMetadata(null));
        public static readonly DependencyProperty AlignmentProperty = DependencyProperty.Register(nameof(Alignment), typeof(GridSummaryItemAlignment), typeof(GridSummaryItem), new PropertyMetadata(GridSummaryItemAlignment.Default));
        public static readonly DependencyProperty VisibleProperty = DependencyProperty.Register(nameof(Visible), typeof(bool), typeof(GridSummaryItem), new PropertyMetadata(true));

        public string FieldName { get => (string)GetValue(FieldNameProperty); set => SetValue(FieldNameProperty, value); }
        public SummaryItemType SummaryType { get => (SummaryItemType)GetValue(SummaryTypeProperty); set => SetValue(SummaryTypeProperty, value); }
        public string DisplayFormat { get => (string)GetValue(DisplayFormatProperty); set => SetValue(DisplayFormatProperty, value); }
        public string ShowInColumn { get => (string)GetValue(ShowInColumnProperty); set => SetValue(ShowInColumnProperty, value); }
        public GridSummaryItemAlignment Alignment { get => (GridSummaryItemAlignment)GetValue(AlignmentProperty); set => SetValue(AlignmentProperty, value); }
        public bool Visible { get => (bool)GetValue(VisibleProperty); set => SetValue(VisibleProperty, value); }
    }

    public class GridSummaryItemCollection : ObservableCollection<GridSummaryItem> { }

    /// <summary>A band (header over a group of columns).</summary>
    [ContentProperty(nameof(Columns))]
    public class GridControlBand : BaseColumn
    {
        public ObservableCollection<GridColumn> Columns { get; } = new ObservableCollection<GridColumn>();
    }

    /// <summary>Base of the master-detail descriptors.</summary>
    public abstract class DetailDescriptorBase : FrameworkContentElement
    {
        public static readonly DependencyProperty ShowHeaderProperty = DependencyProperty.Register(nameof(ShowHeader), typeof(bool), typeof(DetailDescriptorBase), new PropertyMetadata(true));
        public bool ShowHeader { get => (bool)GetValue(ShowHeaderProperty); set => SetValue(ShowHeaderProperty, value); }
    }

    /// <summary>Detail shown as a nested data control bound to a collection property of the master row.</summary>
    [ContentProperty(nameof(DataControl))]
    public class DataControlDetailDescriptor : DetailDescriptorBase
    {
        public static readonly DependencyProperty ItemsSourcePathProperty = DependencyProperty.Register(nameof(ItemsSourcePath), typeof(string), typeof(DataControlDetailDescriptor), new PropertyMetadata(null));
        public static readonly DependencyProperty DataControlProperty = DependencyProperty.Register(nameof(DataControl), typeof(DataControlBase), typeof(DataControlDetailDescriptor), new PropertyMetadata(null));
        public static readonly DependencyProperty DataControlDisplayMemberPathProperty = DependencyProperty.Register(nameof(DataControlDisplayMemberPath), typeof(string), typeof(DataControlDetailDescriptor), new PropertyMetadata(null));
        public static readonly DependencyProperty PopulateColumnsProperty = DependencyProperty.Register(nameof(PopulateColumns), typeof(bool), typeof(DataControlDetailDescriptor), new PropertyMetadata(true));
        public static readonly DependencyProperty VerticalDetailScrollBarMaxHeightProperty = DependencyProperty.Register(nameof(VerticalDetailScrollBarMaxHeight), typeof(double), typeof(DataControlDetailDescriptor), new PropertyMetadata(double.PositiveInfinity));

        public string ItemsSourcePath { get => (string)GetValue(ItemsSourcePathProperty); set => SetValue(ItemsSourcePathProperty, value); }
        public DataControlBase DataControl { get => (DataControlBase)GetValue(DataControlProperty); set => SetValue(DataControlProperty, value); }
        public string DataControlDisplayMemberPath { get => (string)GetValue(DataControlDisplayMemberPathProperty); set => SetValue(DataControlDisplayMemberPathProperty, value); }
        public bool PopulateColumns { get => (bool)GetValue(PopulateColumnsProperty); set => SetValue(PopulateColumnsProperty, value); }
        public double VerticalDetailScrollBarMaxHeight { get => (double)GetValue(VerticalDetailScrollBarMaxHeightProperty); set => SetValue(VerticalDetailScrollBarMaxHeightProperty, value); }
    }

    /// <summary>Detail shown with a data template of the master row.</summary>
    public class ContentDetailDescriptor : DetailDescriptorBase
    {
        public static readonly DependencyProperty ContentTemplateProperty = DependencyProperty.Register(nameof(ContentTemplate), typeof(DataTemplate), typeof(ContentDetailDescriptor), new PropertyMetadata(null));
        public DataTemplate ContentTemplate { get => (DataTemplate)GetValue(ContentTemplateProperty); set => SetValue(ContentTemplateProperty, value); }
    }
}
