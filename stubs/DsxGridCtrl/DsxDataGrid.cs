// Stand-in for DsxGridCtrl (a WPF list grid not served by any registry here): the grid and column types the
// program uses, as a plain WPF ListView with a GridView. The grid keeps its unfiltered source in
// PART_ItemsSource (the program's search box swaps ItemsSource and restores it from there).
using System.Collections;
using System.Windows;
using System.Windows.Controls;

namespace DsxGridCtrl
{
    public enum EArea { AreaLeft, AreaCenter, AreaRight }

    public class DsxColumn : GridViewColumn
    {
        public static readonly DependencyProperty FieldNameProperty =
            DependencyProperty.Register(nameof(FieldName), typeof(string), typeof(DsxColumn));
        public static readonly DependencyProperty IsVisibleProperty =
            DependencyProperty.Register(nameof(IsVisible), typeof(bool), typeof(DsxColumn), new PropertyMetadata(true));
        public static readonly DependencyProperty IsFullWidthProperty =
            DependencyProperty.Register(nameof(IsFullWidth), typeof(bool), typeof(DsxColumn));
        public static readonly DependencyProperty ColumnAreaProperty =
            DependencyProperty.Register(nameof(ColumnArea), typeof(EArea), typeof(DsxColumn), new PropertyMetadata(EArea.AreaCenter));
        public static readonly DependencyProperty ColIndexProperty =
            DependencyProperty.Register(nameof(ColIndex), typeof(int), typeof(DsxColumn));

        public string FieldName { get => (string)GetValue(FieldNameProperty); set => SetValue(FieldNameProperty, value); }
        public bool IsVisible { get => (bool)GetValue(IsVisibleProperty); set => SetValue(IsVisibleProperty, value); }
        public bool IsFullWidth { get => (bool)GetValue(IsFullWidthProperty); set => SetValue(IsFullWidthProperty, value); }
        public EArea ColumnArea { get => (EArea)GetValue(ColumnAreaProperty); set => SetValue(ColumnAreaProperty, value); }
        public int ColIndex { get => (int)GetValue(ColIndexProperty); set => SetValue(ColIndexProperty, value); }
    }

    public class DsxDataGrid : ListView
    {
        public static readonly DependencyProperty HasSerchProperty =
            DependencyProperty.Register(nameof(HasSerch), typeof(bool), typeof(DsxDataGrid));

        private readonly GridView gridView = new GridView();

        public DsxDataGrid()
        {
            View = gridView;
        }

        /// <summary>The grid's columns (those of its GridView).</summary>
        public GridViewColumnCollection Columns => gridView.Columns;

        /// <summary>True while a search shows a filtered copy of the source.</summary>
        public bool HasSerch { get => (bool)GetValue(HasSerchProperty); set => SetValue(HasSerchProperty, value); }

        /// <summary>The unfiltered source: the last ItemsSource set while no search was active.</summary>
        public IEnumerable PART_ItemsSource { get; private set; }

        /// <summary>The left, centre and right parts of the grid. This stand-in shows every column in one
        /// list, the centre part (the grid itself); the left and right parts stay empty.</summary>
        public ListView PART_ListViewLeft { get; } = new ListView();
        public ListView PART_ListViewCenter => this;
        public ListView PART_ListViewRight { get; } = new ListView();

        protected override void OnItemsSourceChanged(IEnumerable oldValue, IEnumerable newValue)
        {
            base.OnItemsSourceChanged(oldValue, newValue);
            if (!HasSerch) PART_ItemsSource = newValue;
        }
    }
}
