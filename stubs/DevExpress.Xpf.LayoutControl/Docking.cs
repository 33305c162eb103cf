// Stand-in for DevExpress WPF docking (not served by any registry here): a DockLayoutManager that holds
// layout groups and panels for real. A DocumentGroup keeps its panels (given or generated from ItemsSource
// with ItemStyle), shows the selected one under a strip of tab headers (each panel's Caption and a close
// button), and its DockController activates, closes and removes them with the DockItemClosing/DockItemClosed
// events: a header click activates its panel, its close button closes it. No floating, dragging or theming.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Markup;
using System.Windows.Media;
using DevExpress.Xpf.Docking.Base;

namespace DevExpress.Xpf.Docking.Base
{
    public class ItemEventArgs : EventArgs
    {
        public ItemEventArgs(BaseLayoutItem item) { Item = item; }
        public BaseLayoutItem Item { get; private set; }
    }

    public class ItemCancelEventArgs : ItemEventArgs
    {
        public ItemCancelEventArgs(BaseLayoutItem item) : base(item) { }
        public bool Cancel { get; set; }
    }

    public class DockItemClosedEventArgs : ItemEventArgs
    {
        public DockItemClosedEventArgs(BaseLayoutItem item) : base(item) { }
    }

    public class SelectedItemChangedEventArgs : ItemEventArgs
    {
        public SelectedItemChangedEventArgs(BaseLayoutItem item, BaseLayoutItem oldItem) : base(item) { OldItem = oldItem; }
        public BaseLayoutItem OldItem { get; private set; }
    }

    public delegate void DockItemCancelEventHandler(object sender, ItemCancelEventArgs e);
    public delegate void DockItemClosedEventHandler(object sender, DockItemClosedEventArgs e);
    public delegate void SelectedItemChangedEventHandler(object sender, SelectedItemChangedEventArgs e);
}

namespace DevExpress.Xpf.Docking
{
    public static class DockLayoutManagerParameters
    {
        /// <summary>When true, a panel removed from its group lets go of its content.</summary>
        public static bool DisposePanelContentAfterRemovingPanel { get; set; }
    }

    /// <summary>An item of the dock layout: a ContentControl with a Caption, kept by its group.</summary>
    public abstract class BaseLayoutItem : ContentControl
    {
        public static readonly DependencyProperty CaptionProperty = DependencyProperty.Register(nameof(Caption), typeof(object), typeof(BaseLayoutItem));
        public static readonly DependencyProperty AllowCloseProperty = DependencyProperty.Register(nameof(AllowClose), typeof(bool), typeof(BaseLayoutItem), new PropertyMetadata(true));
        public static readonly DependencyProperty IsActiveProperty = DependencyProperty.Register(nameof(IsActive), typeof(bool), typeof(BaseLayoutItem));

        public object Caption { get => GetValue(CaptionProperty); set => SetValue(CaptionProperty, value); }
        public bool AllowClose { get => (bool)GetValue(AllowCloseProperty); set => SetValue(AllowCloseProperty, value); }
        public bool IsActive { get => (bool)GetValue(IsActiveProperty); set => SetValue(IsActiveProperty, value); }

        /// <summary>The group that holds this item (null for a root group or a removed item).</summary>
        public LayoutGroup LayoutParent { get; internal set; }
    }

    public class LayoutPanel : BaseLayoutItem
    {
    }

    public class DocumentPanel : LayoutPanel
    {
    }

    public class BaseLayoutItemCollection : ObservableCollection<BaseLayoutItem>
    {
    }

    /// <summary>A group of layout items. Shows all of them side by side by Orientation; a tabbed group
    /// (DocumentGroup) shows only its selected item.</summary>
    [ContentProperty(nameof(Items))]
    public class LayoutGroup : BaseLayoutItem
    {
        readonly Panel host;
        readonly WrapPanel tabStrip;
        readonly Dictionary<object, BaseLayoutItem> generated = new Dictionary<object, BaseLayoutItem>();
        bool syncingSelection;
        BaseLayoutItem selectedItem;

        public static readonly DependencyProperty OrientationProperty = DependencyProperty.Register(nameof(Orientation), typeof(Orientation), typeof(LayoutGroup),
            new PropertyMetadata(Orientation.Horizontal, (d, e) => ((LayoutGroup)d).UpdateHost()));
        public static readonly DependencyProperty SelectedTabIndexProperty = DependencyProperty.Register(nameof(SelectedTabIndex), typeof(int), typeof(LayoutGroup),
            new PropertyMetadata(-1, (d, e) => ((LayoutGroup)d).OnSelectedTabIndexChanged()));
        public static readonly DependencyProperty ItemsSourceProperty = DependencyProperty.Register(nameof(ItemsSource), typeof(IEnumerable), typeof(LayoutGroup),
            new PropertyMetadata(null, (d, e) => ((LayoutGroup)d).OnItemsSourceChanged((IEnumerable)e.OldValue, (IEnumerable)e.NewValue)));
        public static readonly DependencyProperty ItemStyleProperty = DependencyProperty.Register(nameof(ItemStyle), typeof(Style), typeof(LayoutGroup),
            new PropertyMetadata(null, (d, e) => ((LayoutGroup)d).OnItemStyleChanged()));

        public LayoutGroup()
        {
            Items.CollectionChanged += OnItemsChanged;
            host = IsTabbed ? (Panel)new System.Windows.Controls.Grid() : new UniformGrid();
            if (IsTabbed)
            {
                // A tabbed group shows a strip of headers above its selected panel.
                tabStrip = new WrapPanel();
                var root = new DockPanel();
                DockPanel.SetDock(tabStrip, Dock.Top);
                root.Children.Add(tabStrip);
                root.Children.Add(host);
                Content = root;
            }
            else
                Content = host;
            UpdateHost();
        }

        /// <summary>True when the group shows one item at a time (tabs).</summary>
        protected virtual bool IsTabbed => false;

        public BaseLayoutItemCollection Items { get; } = new BaseLayoutItemCollection();
        public Orientation Orientation { get => (Orientation)GetValue(OrientationProperty); set => SetValue(OrientationProperty, value); }
        public int SelectedTabIndex { get => (int)GetValue(SelectedTabIndexProperty); set => SetValue(SelectedTabIndexProperty, value); }
        public IEnumerable ItemsSource { get => (IEnumerable)GetValue(ItemsSourceProperty); set => SetValue(ItemsSourceProperty, value); }
        public Style ItemStyle { get => (Style)GetValue(ItemStyleProperty); set => SetValue(ItemStyleProperty, value); }

        /// <summary>The selected item (the one a tabbed group shows).</summary>
        public BaseLayoutItem SelectedItem => selectedItem;

        public event SelectedItemChangedEventHandler SelectedItemChanged;

        public void Add(BaseLayoutItem item) => Items.Add(item);
        public bool Remove(BaseLayoutItem item) => Items.Remove(item);

        void UpdateHost()
        {
            if (host is UniformGrid grid)
            {
                grid.Rows = Orientation == Orientation.Horizontal ? 1 : 0;
                grid.Columns = Orientation == Orientation.Vertical ? 1 : 0;
            }
        }

        void OnItemsChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (e.OldItems != null)
                foreach (BaseLayoutItem item in e.OldItems)
                {
                    item.LayoutParent = null;
                    host.Children.Remove(item);
                    foreach (var data in generated.Where(x => x.Value == item).Select(x => x.Key).ToList())
                        generated.Remove(data);
                    if (item is LayoutPanel && DockLayoutManagerParameters.DisposePanelContentAfterRemovingPanel)
                        item.Content = null;
                }
            if (e.Action == NotifyCollectionChangedAction.Reset)
            {
                foreach (var item in host.Children.OfType<BaseLayoutItem>().Where(x => !Items.Contains(x)))
                    item.LayoutParent = null;
                host.Children.Clear();
            }
            foreach (var item in Items)
            {
                if (item.LayoutParent != this)
                {
                    item.LayoutParent?.Items.Remove(item);
                    item.LayoutParent = this;
                }
                if (!host.Children.Contains(item))
                    host.Children.Add(item);
            }
            // The selected item stays selected; when it left the group its neighbour is selected,
            // and the first item added to an empty group is selected.
            if (selectedItem != null && Items.Contains(selectedItem))
                Select(Items.IndexOf(selectedItem));
            else if (Items.Count > 0)
                Select(Math.Min(Math.Max(SelectedTabIndex, 0), Items.Count - 1));
            else
                Select(-1);
        }

        void OnSelectedTabIndexChanged()
        {
            if (!syncingSelection) Select(SelectedTabIndex);
        }

        void Select(int index)
        {
            var item = index >= 0 && index < Items.Count ? Items[index] : null;
            var old = selectedItem;
            selectedItem = item;
            syncingSelection = true;
            try { SelectedTabIndex = item == null ? -1 : index; }
            finally { syncingSelection = false; }
            if (IsTabbed)
            {
                foreach (var child in Items)
                    child.Visibility = child == item ? Visibility.Visible : Visibility.Collapsed;
                UpdateTabStrip();
            }
            if (item != old)
                SelectedItemChanged?.Invoke(this, new SelectedItemChangedEventArgs(item, old));
        }

        /// <summary>Rebuilds the tab headers: one per item, in order, the selected one highlighted.</summary>
        void UpdateTabStrip()
        {
            tabStrip.Children.Clear();
            foreach (var item in Items)
                tabStrip.Children.Add(CreateTabHeader(item));
        }

        /// <summary>A tab header: the item's Caption and, when it may close, a close button. A click on the
        /// header activates the item, a click on the button closes it, both through the DockController.</summary>
        FrameworkElement CreateTabHeader(BaseLayoutItem item)
        {
            var caption = new ContentPresenter { VerticalAlignment = VerticalAlignment.Center };
            caption.SetBinding(ContentPresenter.ContentProperty, new Binding(nameof(Caption)) { Source = item });
            var close = new Button { Content = "\u00D7", Padding = new Thickness(4, 0, 4, 0), Margin = new Thickness(6, 0, 0, 0), ToolTip = "Fermer" };
            close.SetBinding(VisibilityProperty, new Binding(nameof(AllowClose)) { Source = item, Converter = new BooleanToVisibilityConverter() });
            close.Click += (s, e) => FindManager()?.DockController.Close(item);
            var content = new StackPanel { Orientation = Orientation.Horizontal };
            content.Children.Add(caption);
            content.Children.Add(close);
            bool selected = item == selectedItem;
            var header = new Border
            {
                Child = content,
                Padding = new Thickness(8, 3, 4, 3),
                Margin = new Thickness(0, 0, 2, 0),
                BorderBrush = Brushes.Gray,
                BorderThickness = new Thickness(1, 1, 1, selected ? 0 : 1),
                Background = selected ? Brushes.White : Brushes.Gainsboro,
                Cursor = System.Windows.Input.Cursors.Hand,
            };
            header.MouseLeftButtonDown += (s, e) =>
            {
                var manager = FindManager();
                if (manager != null) manager.DockController.Activate(item);
                else Select(item);
            };
            return header;
        }

        /// <summary>The DockLayoutManager that shows this group (up the logical tree), or null.</summary>
        DockLayoutManager FindManager()
        {
            for (DependencyObject node = this; node != null; node = LogicalTreeHelper.GetParent(node))
                if (node is DockLayoutManager manager) return manager;
            return null;
        }

        internal void Select(BaseLayoutItem item)
        {
            int index = Items.IndexOf(item);
            if (index >= 0) Select(index);
        }

        void OnItemsSourceChanged(IEnumerable oldSource, IEnumerable newSource)
        {
            if (oldSource is INotifyCollectionChanged oldNotify)
                oldNotify.CollectionChanged -= OnItemsSourceCollectionChanged;
            RemoveGenerated();
            if (newSource == null) return;
            foreach (var data in newSource)
                AddGenerated(data, Items.Count);
            if (newSource is INotifyCollectionChanged notify)
                notify.CollectionChanged += OnItemsSourceCollectionChanged;
        }

        void OnItemsSourceCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            switch (e.Action)
            {
                case NotifyCollectionChangedAction.Add:
                    int index = e.NewStartingIndex;
                    foreach (var data in e.NewItems)
                        AddGenerated(data, index < 0 || index > Items.Count ? Items.Count : index++);
                    break;
                case NotifyCollectionChangedAction.Remove:
                    foreach (var data in e.OldItems)
                        RemoveGenerated(data);
                    break;
                default:
                    RemoveGenerated();
                    foreach (var data in ItemsSource)
                        AddGenerated(data, Items.Count);
                    break;
            }
        }

        /// <summary>Makes the panel of a data item: the item itself when it is a layout item, else a
        /// DocumentPanel whose DataContext is the item and whose Style is ItemStyle.</summary>
        protected virtual BaseLayoutItem CreateItem(object data)
        {
            if (data is BaseLayoutItem item) return item;
            var panel = new DocumentPanel { DataContext = data };
            if (ItemStyle != null) panel.Style = ItemStyle;
            return panel;
        }

        void OnItemStyleChanged()
        {
            foreach (var pair in generated)
                if (!ReferenceEquals(pair.Key, pair.Value)) pair.Value.Style = ItemStyle;
        }

        void AddGenerated(object data, int index)
        {
            if (data == null || generated.ContainsKey(data)) return;
            var item = CreateItem(data);
            generated[data] = item;
            Items.Insert(Math.Min(index, Items.Count), item);
        }

        void RemoveGenerated(object data)
        {
            if (data != null && generated.TryGetValue(data, out var item))
            {
                generated.Remove(data);
                Items.Remove(item);
            }
        }

        void RemoveGenerated()
        {
            foreach (var data in generated.Keys.ToList())
                RemoveGenerated(data);
        }
    }

    /// <summary>A tabbed group of document panels: shows its selected panel.</summary>
    public class DocumentGroup : LayoutGroup
    {
        protected override bool IsTabbed => true;
    }

    /// <summary>How a tab looks in its normal and active states (the program builds these in a converter).</summary>
    public class Appearance : DependencyObject
    {
        public AppearanceObject Normal { get; set; }
        public AppearanceObject Active { get; set; }
    }

    /// <summary>The colours and font of one state of a tab.</summary>
    public class AppearanceObject : DependencyObject
    {
        public System.Windows.Media.Brush Foreground { get; set; }
        public System.Windows.Media.Brush Background { get; set; }
        public FontWeight FontWeight { get; set; }
        public double FontSize { get; set; }
        public System.Windows.Media.Color TabBackgroundColor { get; set; }
    }

    public static class LayoutItemsHelper
    {
        public static BaseLayoutItem[] GetItems(LayoutGroup group) => group == null ? new BaseLayoutItem[0] : group.Items.ToArray();
    }

    /// <summary>Activates, closes and removes the manager's items.</summary>
    public class DockController
    {
        readonly DockLayoutManager manager;
        internal DockController(DockLayoutManager manager) { this.manager = manager; }

        public bool Activate(BaseLayoutItem item)
        {
            if (item == null || item.LayoutParent == null) return false;
            for (var child = item; child.LayoutParent != null; child = child.LayoutParent)
                child.LayoutParent.Select(child);
            manager.SetActiveItem(item);
            return true;
        }

        /// <summary>Closes an item: DockItemClosing may cancel; the item leaves its group, then DockItemClosed.</summary>
        public bool Close(BaseLayoutItem item)
        {
            if (item == null || !item.AllowClose) return false;
            var args = new ItemCancelEventArgs(item);
            manager.RaiseDockItemClosing(args);
            if (args.Cancel) return false;
            item.LayoutParent?.Remove(item);
            if (manager.ActiveDockItem == item) manager.SetActiveItem(null);
            manager.RaiseDockItemClosed(new DockItemClosedEventArgs(item));
            return true;
        }

        public bool RemovePanel(LayoutPanel panel)
        {
            if (panel == null || panel.LayoutParent == null) return false;
            if (manager.ActiveDockItem == panel) manager.SetActiveItem(null);
            return panel.LayoutParent.Remove(panel);
        }
    }

    /// <summary>The root of the dock layout: shows LayoutRoot and raises the dock item events.</summary>
    [ContentProperty(nameof(LayoutRoot))]
    public class DockLayoutManager : ContentControl
    {
        public static readonly DependencyProperty LayoutRootProperty = DependencyProperty.Register(nameof(LayoutRoot), typeof(LayoutGroup), typeof(DockLayoutManager),
            new PropertyMetadata(null, (d, e) => ((DockLayoutManager)d).Content = e.NewValue));
        public static readonly DependencyProperty ActiveDockItemProperty = DependencyProperty.Register(nameof(ActiveDockItem), typeof(BaseLayoutItem), typeof(DockLayoutManager));

        public DockLayoutManager() { DockController = new DockController(this); }

        public DockController DockController { get; private set; }
        public LayoutGroup LayoutRoot { get => (LayoutGroup)GetValue(LayoutRootProperty); set => SetValue(LayoutRootProperty, value); }
        public BaseLayoutItem ActiveDockItem => (BaseLayoutItem)GetValue(ActiveDockItemProperty);

        public event DockItemCancelEventHandler DockItemClosing;
        public event DockItemClosedEventHandler DockItemClosed;
        public event DockItemCancelEventHandler DockItemStartDocking;

        internal void SetActiveItem(BaseLayoutItem item)
        {
            var old = ActiveDockItem;
            if (old != null) old.IsActive = false;
            SetValue(ActiveDockItemProperty, item);
            if (item != null) item.IsActive = true;
        }

        internal void RaiseDockItemClosing(ItemCancelEventArgs e) => DockItemClosing?.Invoke(this, e);
        internal void RaiseDockItemClosed(DockItemClosedEventArgs e) => DockItemClosed?.Invoke(this, e);
    }
}
