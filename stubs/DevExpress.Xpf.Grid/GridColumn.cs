// Stand-in for DevExpress WPF Grid (not served by any registry here): grid columns (field, header, width,
// editing flags, edit settings) and the column width type with its XAML converter ("100", "*", "2*", "Auto").
using System;
using System.ComponentModel;
using System.Globalization;
using System.Windows;
using System.Windows.Media;
using DevExpress.Data;
using DevExpress.Data.Filtering.Helpers;
using DevExpress.Utils;
using DevExpress.Xpf.Editors.Settings;

namespace DevExpress.Xpf.Grid
{
    /// <summary>
    /// Each column keeps its settings as dependency properties. For a GridColumn, a change to any
    /// of them is passed to the view of the grid that owns it. The edit settings become the
    /// column's logical child, so their bindings resolve against the grid's DataContext. Widths
    /// given as text pass through the converter into a pixel, star or Auto width, and a bare "*"
    /// counts as 1.
    /// </summary>
    public enum FixedStyle { None, Left, Right, Near = Left }
    public enum ColumnFilterMode { Value, DisplayText }
    public enum GridColumnUnitType { Auto, Pixel, Star }

    [TypeConverter(typeof(GridColumnWidthConverter))]
    public struct GridColumnWidth : IEquatable<GridColumnWidth>
    {
        public GridColumnWidth(double value) : this(value, GridColumnUnitType.Pixel) { }
        public GridColumnWidth(double value, GridColumnUnitType type) { Value = value; UnitType = type; }

        public double Value { get; }
        public GridColumnUnitType UnitType { get; }

        public static implicit operator GridColumnWidth(double value) => new GridColumnWidth(value);
        public static implicit operator double(GridColumnWidth width) => width.Value;
        public static bool operator ==(GridColumnWidth a, GridColumnWidth b) => a.Equals(b);
        public static bool operator !=(GridColumnWidth a, GridColumnWidth b) => !a.Equals(b);
        public bool Equals(GridColumnWidth other) => Value.Equals(other.Value) && UnitType == other.UnitType;
        public override bool Equals(object obj) => obj is GridColumnWidth w && Equals(w);
        public override int GetHashCode() => Value.GetHashCode() ^ (int)UnitType;
        public override string ToString() => UnitType == GridColumnUnitType.Auto ? "Auto" : UnitType == GridColumnUnitType.Star ? Value.ToString(CultureInfo.InvariantCulture) + "*" : Value.ToString(CultureInfo.InvariantCulture);
    }

    public class GridColumnWidthConverter : TypeConverter
    {
        public override bool CanConvertFrom(ITypeDescriptorContext context, Type sourceType) => sourceType == typeof(string) || sourceType == typeof(double) || base.CanConvertFrom(context, sourceType);

        public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value)
        {
            if (value is double d) return new GridColumnWidth(d);
            if (value is string s)
            {
                s = s.Trim().Replace(',', '.');
                if (s.Equals("Auto", StringComparison.OrdinalIgnoreCase)) return new GridColumnWidth(1, GridColumnUnitType.Auto);
                if (s.EndsWith("*"))
                {
                    string n = s.Substring(0, s.Length - 1);
                    return new GridColumnWidth(n.Length == 0 ? 1 : double.Parse(n, CultureInfo.InvariantCulture), GridColumnUnitType.Star);
                }
                return new GridColumnWidth(double.Parse(s, CultureInfo.InvariantCulture));
            }
            return base.ConvertFrom(context, culture, value);
        }
    }

    /// <summary>Base of columns and bands: header and visibility.</summary>
    public abstract class BaseColumn : FrameworkContentElement
    {
        public static readonly DependencyProperty HeaderProperty = DependencyProperty.Register(nameof(Header), typeof(object), typeof(BaseColumn), new PropertyMetadata(null));
        public static readonly DependencyProperty VisibleProperty = DependencyProperty.Register(nameof(Visible), typeof(bool), typeof(BaseColumn), new PropertyMetadata(true));
        public object Header { get => GetValue(HeaderProperty); set => SetValue(HeaderProperty, value); }
        public bool Visible { get => (bool)GetValue(VisibleProperty); set => SetValue(VisibleProperty, value); }
    }

    /// <summary>Base of grid and tree list columns.</summary>
    public abstract class ColumnBase : BaseColumn
    {
        public static readonly DependencyProperty FieldNameProperty = DependencyProperty.Register(nameof(FieldName), typeof(string), typeof(ColumnBase), new PropertyMetadata(null));
        public static readonly DependencyProperty HeaderTemplateProperty = DependencyProperty.Register(nameof(HeaderTemplate), typeof(DataTemplate), typeof(ColumnBase), new PropertyMetadata(null));
        public static readonly DependencyProperty CellTemplateProperty = DependencyProperty.Register(nameof(CellTemplate), typeof(DataTemplate), typeof(ColumnBase), new PropertyMetadata(null));
        public static readonly DependencyProperty EditSettingsProperty = DependencyProperty.Register(nameof(EditSettings), typeof(BaseEditSettings), typeof(ColumnBase), new PropertyMetadata(null));
        public static readonly DependencyProperty WidthProperty = DependencyProperty.Register(nameof(Width), typeof(GridColumnWidth), typeof(ColumnBase), new PropertyMetadata(new GridColumnWidth(1, GridColumnUnitType.Star)));
        public static readonly DependencyProperty MinWidthProperty = DependencyProperty.Register(nameof(MinWidth), typeof(double), typeof(ColumnBase), new PropertyMetadata(10d));
        public static readonly DependencyProperty MaxWidthProperty = DependencyProperty.Register(nameof(MaxWidth), typeof(double), typeof(ColumnBase), new PropertyMetadata(double.PositiveInfinity));
        public static readonly DependencyProperty FixedWidthProperty = DependencyProperty.Register(nameof(FixedWidth), typeof(bool), typeof(ColumnBase), new PropertyMetadata(false));
        public static readonly DependencyProperty VisibleIndexProperty = DependencyProperty.Register(nameof(VisibleIndex), typeof(int), typeof(ColumnBase), new PropertyMetadata(-1));
        public static readonly DependencyProperty FixedProperty = DependencyProperty.Register(nameof(Fixed), typeof(FixedStyle), typeof(ColumnBase), new PropertyMetadata(FixedStyle.None));
        public static readonly DependencyProperty AllowEditingProperty = DependencyProperty.Register(nameof(AllowEditing), typeof(DefaultBoolean), typeof(ColumnBase), new PropertyMetadata(DefaultBoolean.Default));
        public static readonly DependencyProperty ReadOnlyProperty = DependencyProperty.Register(nameof(ReadOnly), typeof(bool), typeof(ColumnBase), new PropertyMetadata(false));
        public static readonly DependencyProperty AllowSortingProperty = DependencyProperty.Register(nameof(AllowSorting), typeof(DefaultBoolean), typeof(ColumnBase), new PropertyMetadata(DefaultBoolean.Default));
        public static readonly DependencyProperty AllowResizingProperty = DependencyProperty.Register(nameof(AllowResizing), typeof(DefaultBoolean), typeof(ColumnBase), new PropertyMetadata(DefaultBoolean.Default));
        public static readonly DependencyProperty AllowFocusProperty = DependencyProperty.Register(nameof(AllowFocus), typeof(bool), typeof(ColumnBase), new PropertyMetadata(true));
        public static readonly DependencyProperty TabStopProperty = DependencyProperty.Register(nameof(TabStop), typeof(bool), typeof(ColumnBase), new PropertyMetadata(true));
        public static readonly DependencyProperty HorizontalHeaderContentAlignmentProperty = DependencyProperty.Register(nameof(HorizontalHeaderContentAlignment), typeof(HorizontalAlignment), typeof(ColumnBase), new PropertyMetadata(HorizontalAlignment.Left));
        public static readonly DependencyProperty UnboundTypeProperty = DependencyProperty.Register(nameof(UnboundType), typeof(UnboundColumnType), typeof(ColumnBase), new PropertyMetadata(UnboundColumnType.Bound));
        public static readonly DependencyProperty ColumnFilterModeProperty = DependencyProperty.Register(nameof(ColumnFilterMode), typeof(ColumnFilterMode), typeof(ColumnBase), new PropertyMetadata(ColumnFilterMode.Value));
        public static readonly DependencyProperty AllowConditionalFormattingMenuProperty = DependencyProperty.Register(nameof(AllowConditionalFormattingMenu), typeof(bool?), typeof(ColumnBase), new PropertyMetadata(null));
        public static readonly DependencyProperty ShowCriteriaInAutoFilterRowProperty = DependencyProperty.Register(nameof(ShowCriteriaInAutoFilterRow), typeof(bool?), typeof(ColumnBase), new PropertyMetadata(null));
        public static readonly DependencyProperty IsSmartProperty = DependencyProperty.Register(nameof(IsSmart), typeof(bool), typeof(ColumnBase), new PropertyMetadata(false));
        public static readonly DependencyProperty TextTrimmingProperty = DependencyProperty.Register(nameof(TextTrimming), typeof(TextTrimming), typeof(ColumnBase), new PropertyMetadata(TextTrimming.None));
        public static readonly DependencyProperty AutoFilterCriteriaProperty = DependencyProperty.Register(nameof(AutoFilterCriteria), typeof(ClauseType), typeof(ColumnBase), new PropertyMetadata(ClauseType.Like));
        public static readonly DependencyProperty ActualColumnHeaderContentStyleProperty = DependencyProperty.Register(nameof(ActualColumnHeaderContentStyle), typeof(Style), typeof(ColumnBase), new PropertyMetadata(null));

        public string FieldName { get => (string)GetValue(FieldNameProperty); set => SetValue(FieldNameProperty, value); }
        public DataTemplate HeaderTemplate { get => (DataTemplate)GetValue(HeaderTemplateProperty); set => SetValue(HeaderTemplateProperty, value); }
        public DataTemplate CellTemplate { get => (DataTemplate)GetValue(CellTemplateProperty); set => SetValue(CellTemplateProperty, value); }
        public BaseEditSettings EditSettings { get => (BaseEditSettings)GetValue(EditSettingsProperty); set => SetValue(EditSettingsProperty, value); }
        public GridColumnWidth Width { get => (GridColumnWidth)GetValue(WidthProperty); set => SetValue(WidthProperty, value); }
        public double MinWidth { get => (double)GetValue(MinWidthProperty); set => SetValue(MinWidthProperty, value); }
        public double MaxWidth { get => (double)GetValue(MaxWidthProperty); set => SetValue(MaxWidthProperty, value); }
        public bool FixedWidth { get => (bool)GetValue(FixedWidthProperty); set => SetValue(FixedWidthProperty, value); }
        public int VisibleIndex { get => (int)GetValue(VisibleIndexProperty); set => SetValue(VisibleIndexProperty, value); }
        public FixedStyle Fixed { get => (FixedStyle)GetValue(FixedProperty); set => SetValue(FixedProperty, value); }
        public DefaultBoolean AllowEditing { get => (DefaultBoolean)GetValue(AllowEditingProperty); set => SetValue(AllowEditingProperty, value); }
        public bool ReadOnly { get => (bool)GetValue(ReadOnlyProperty); set => SetValue(ReadOnlyProperty, value); }
        public DefaultBoolean AllowSorting { get => (DefaultBoolean)GetValue(AllowSortingProperty); set => SetValue(AllowSortingProperty, value); }
        public DefaultBoolean AllowResizing { get => (DefaultBoolean)GetValue(AllowResizingProperty); set => SetValue(AllowResizingProperty, value); }
        public bool AllowFocus { get => (bool)GetValue(AllowFocusProperty); set => SetValue(AllowFocusProperty, value); }
        public bool TabStop { get => (bool)GetValue(TabStopProperty); set => SetValue(TabStopProperty, value); }
        public HorizontalAlignment HorizontalHeaderContentAlignment { get => (HorizontalAlignment)GetValue(HorizontalHeaderContentAlignmentProperty); set => SetValue(HorizontalHeaderContentAlignmentProperty, value); }
        public UnboundColumnType UnboundType { get => (UnboundColumnType)GetValue(UnboundTypeProperty); set => SetValue(UnboundTypeProperty, value); }
        public ColumnFilterMode ColumnFilterMode { get => (ColumnFilterMode)GetValue(ColumnFilterModeProperty); set => SetValue(ColumnFilterModeProperty, value); }
        public bool? AllowConditionalFormattingMenu { get => (bool?)GetValue(AllowConditionalFormattingMenuProperty); set => SetValue(AllowConditionalFormattingMenuProperty, value); }
        public bool? ShowCriteriaInAutoFilterRow { get => (bool?)GetValue(ShowCriteriaInAutoFilterRowProperty); set => SetValue(ShowCriteriaInAutoFilterRowProperty, value); }
        public bool IsSmart { get => (bool)GetValue(IsSmartProperty); set => SetValue(IsSmartProperty, value); }
        public TextTrimming TextTrimming { get => (TextTrimming)GetValue(TextTrimmingProperty); set => SetValue(TextTrimmingProperty, value); }
        public ClauseType AutoFilterCriteria { get => (ClauseType)GetValue(AutoFilterCriteriaProperty); set => SetValue(AutoFilterCriteriaProperty, value); }
        public Style ActualColumnHeaderContentStyle => (Style)GetValue(ActualColumnHeaderContentStyleProperty);

        /// <summary>The type of the bound field, read from the grid's rows (object when unknown).</summary>
        public Type FieldType
        {
            // Unlike the DevExpress grid, which takes the field type from the data source's
            // property descriptors, this stub reads it from the first visible row. A grid with no
            // rows, or a field the row does not have, falls back to the UnboundType mapping.
            get
            {
                GridControl grid = OwnerControl;
                object row = grid != null && grid.VisibleRowCount > 0 ? grid.GetRow(0) : null;
                PropertyDescriptor prop = row != null && !string.IsNullOrEmpty(FieldName) ? TypeDescriptor.GetProperties(row)[FieldName] : null;
                if (prop != null) return prop.PropertyType;
                return UnboundType switch
                {
                    UnboundColumnType.Decimal => typeof(decimal),
                    UnboundColumnType.DateTime => typeof(DateTime),
                    UnboundColumnType.String => typeof(string),
                    UnboundColumnType.Boolean => typeof(bool),
                    _ => typeof(object),
                };
            }
        }

        /// <summary>EditSettings, or plain text settings when none is set.</summary>
        public BaseEditSettings ActualEditSettings => EditSettings ?? (actualDefaultSettings ??= new TextEditSettings());
        private BaseEditSettings actualDefaultSettings;

        /// <summary>
        /// This stub gives the width as set for a pixel width and NaN for a star or Auto width,
        /// ignoring MinWidth, MaxWidth and layout. The DevExpress column reports the width it is
        /// actually drawn with.
        /// </summary>
        public double ActualWidth => Width.UnitType == GridColumnUnitType.Pixel ? Width.Value : double.NaN;
        public int ActualVisibleIndex { get => VisibleIndex >= 0 ? VisibleIndex : (OwnerControl?.Columns.IndexOf(this as GridColumn) ?? -1); set => VisibleIndex = value; }
        internal bool IsAutoGenerated { get; set; }

        /// <summary>The grid that holds the column.</summary>
        internal GridControl OwnerControl { get; set; }
        public DataViewBase View => OwnerControl?.View;

        /// <summary>The edit settings join the column's logical tree (their bindings see the grid's DataContext);
        /// the view that shows the column hears of each change.</summary>
        protected override void OnPropertyChanged(DependencyPropertyChangedEventArgs e)
        {
            base.OnPropertyChanged(e);
            if (e.Property == EditSettingsProperty)
            {
                if (e.OldValue is DependencyObject old && LogicalTreeHelper.GetParent(old) == this) RemoveLogicalChild(old);
                if (e.NewValue is DependencyObject settings && LogicalTreeHelper.GetParent(settings) == null) AddLogicalChild(settings);
            }
            if (this is GridColumn column) OwnerControl?.View?.OnColumnChanged(column, e.Property);
        }

        protected override System.Collections.IEnumerator LogicalChildren
            => (EditSettings == null ? new object[0] : new object[] { EditSettings }).GetEnumerator();
    }

    /// <summary>A column of a GridControl.</summary>
    public class GridColumn : ColumnBase
    {
        public static readonly DependencyProperty GroupIndexProperty = DependencyProperty.Register(nameof(GroupIndex), typeof(int), typeof(GridColumn), new PropertyMetadata(-1));
        public static readonly DependencyProperty AllowGroupingProperty = DependencyProperty.Register(nameof(AllowGrouping), typeof(DefaultBoolean), typeof(GridColumn), new PropertyMetadata(DefaultBoolean.Default));

        public GridColumn() { }
        public int GroupIndex { get => (int)GetValue(GroupIndexProperty); set => SetValue(GroupIndexProperty, value); }
        public DefaultBoolean AllowGrouping { get => (DefaultBoolean)GetValue(AllowGroupingProperty); set => SetValue(AllowGroupingProperty, value); }
    }
}
