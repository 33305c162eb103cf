// Stand-in for DevExpress WPF Grid look-up editors (not served by any registry here): LookUpEdit is the
// editors' list editor (selection follows EditValue through ValueMember/DisplayMember) whose popup is a grid;
// the grid of the popup shows the same items and its current item follows the editor's selection. A popup
// template's PART_GridControl shows the editor's items; a click or Enter on a row picks it. Without a popup template,
// the drop-down lists the items in columns (each simple-typed property with AutoPopulateColumns, else DisplayMember),
// with a tick column when several items may be picked.
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using DevExpress.Xpf.Editors;

namespace DevExpress.Xpf.Grid.LookUp
{
    public class LookUpEditStyleSettings : LookUpEditStyleSettingsBase { }
    public class SearchLookUpEditStyleSettings : LookUpEditStyleSettings { }
    public class MultiSelectLookUpEditStyleSettings : LookUpEditStyleSettings { internal override bool IsMultiSelect => true; }
    public class CheckedGroupValueEditStyleSettings : MultiSelectLookUpEditStyleSettings { }

    /// <summary>A list editor showing its items in groups (here: a plain list editor).</summary>
    public class GroupValueEdit : LookUpEditBase { }

    /// <summary>A list editor whose popup shows the items in a grid.</summary>
    public class LookUpEdit : LookUpEditBase
    {
        public static readonly DependencyProperty AutoPopulateColumnsProperty = DependencyProperty.Register(nameof(AutoPopulateColumns), typeof(bool), typeof(LookUpEdit),
            new FrameworkPropertyMetadata(true, (d, e) => ((LookUpEdit)d).SyncGrid()));

        private GridControl popupGrid;

        protected override void OnPropertyChanged(DependencyPropertyChangedEventArgs e)
        {
            base.OnPropertyChanged(e);
            if (e.Property == ItemsSourceProperty || e.Property == SelectedItemProperty) SyncGrid();
        }

        public bool AutoPopulateColumns { get => (bool)GetValue(AutoPopulateColumnsProperty); set => SetValue(AutoPopulateColumnsProperty, value); }

        /// <summary>The grid of the popup (holds the same items as the editor).</summary>
        public GridControl GetGridControl()
        {
            if (popupGrid == null)
            {
                popupGrid = new GridControl();
                popupGrid.CurrentItemChanged += (s, e) => { if (e.NewItem != null && !Equals(SelectedItem, e.NewItem) && IsPopupOpen) SelectedItem = e.NewItem; };
                SyncGrid();
            }
            return popupGrid;
        }

        /// <summary>The grid of a PopupContentTemplate (PART_GridControl) lists the editor's items; a row clicked or
        /// Enter picks the row as the editor's selected item.</summary>
        protected override void OnPopupContentCreated(FrameworkElement content)
        {
            if (!(content is System.Windows.Controls.Control control) || !(control.Template?.FindName("PART_GridControl", control) is GridControl grid)) return;
            object source = ItemsSource is IListSource ls ? ls.GetList() : ItemsSource;
            if (!ReferenceEquals(grid.ItemsSource, source)) grid.ItemsSource = source;
            if (SelectedItem != null) grid.CurrentItem = SelectedItem;
            if (templateGrid == grid) return;
            templateGrid = grid;
            grid.PreviewMouseLeftButtonUp += (s, e) =>
            {
                object row = grid.GetRow(grid.View?.GetRowHandleByTreeElement(e.OriginalSource as DependencyObject) ?? DataControlBase.InvalidRowHandle);
                if (row == null) return;
                SetCurrentValue(SelectedItemProperty, row);
                ClosePopup();
            };
            grid.PreviewKeyDown += (s, e) =>
            {
                if (e.Key != System.Windows.Input.Key.Enter || grid.CurrentItem == null) return;
                SetCurrentValue(SelectedItemProperty, grid.CurrentItem);
                ClosePopup();
                e.Handled = true;
            };
        }

        private GridControl templateGrid;

        /// <summary>The drop-down's list shows the items in columns.</summary>
        internal override ListBox CreatePopupList() => new ListView { MaxWidth = 900 };

        internal override void PreparePopupList(ListBox list)
        {
            if (!(list is ListView listView)) return;
            list.ItemContainerStyle = null;
            list.ItemTemplate = null;
            list.DisplayMemberPath = null;
            var view = new GridView();
            if (IsMultiSelect)
            {
                var tick = new DataTemplate { VisualTree = CreateTickBox(typeof(ListViewItem)) };
                view.Columns.Add(new GridViewColumn { CellTemplate = tick, Width = 28 });
            }
            foreach (PropertyDescriptor field in PopupFields())
                view.Columns.Add(new GridViewColumn { Header = field.DisplayName, DisplayMemberBinding = new Binding(field.Name) });
            if (view.Columns.Count == (IsMultiSelect ? 1 : 0))
                view.Columns.Add(new GridViewColumn { DisplayMemberBinding = new Binding() });
            listView.View = view;
        }

        /// <summary>The columns of the drop-down: the items' simple-typed properties (AutoPopulateColumns), else DisplayMember.</summary>
        private IEnumerable<PropertyDescriptor> PopupFields()
        {
            object first = GetItemsList().FirstOrDefault();
            if (first == null) return Enumerable.Empty<PropertyDescriptor>();
            var fields = TypeDescriptor.GetProperties(first).Cast<PropertyDescriptor>();
            if (!AutoPopulateColumns) return fields.Where(f => f.Name == DisplayMember);
            return fields.Where(f => IsSimple(Nullable.GetUnderlyingType(f.PropertyType) ?? f.PropertyType));
        }

        private static bool IsSimple(Type type)
            => type.IsPrimitive || type.IsEnum || type == typeof(string) || type == typeof(decimal) || type == typeof(DateTime) || type == typeof(DateTimeOffset) || type == typeof(TimeSpan) || type == typeof(Guid);

        private void SyncGrid()
        {
            if (popupGrid == null) return;
            object source = ItemsSource is IListSource ls ? ls.GetList() : ItemsSource;
            if (!ReferenceEquals(popupGrid.ItemsSource, source))
            {
                popupGrid.AutoGenerateColumns = AutoPopulateColumns ? AutoGenerateColumnsMode.AddNew : AutoGenerateColumnsMode.None;
                popupGrid.ItemsSource = source as IEnumerable;
            }
            if (SelectedItem != null) popupGrid.CurrentItem = SelectedItem;
        }
    }
}
