// Stand-in for DevExpress WPF core controls (not served by any registry here): a tab control that keeps the selected
// tab and raises SelectionChanging/SelectionChanged when it changes; no theming or drawing.
using System;
using System.Windows;
using System.Windows.Controls;

namespace DevExpress.Xpf.Core
{
    public class TabControlSelectionChangedEventArgs : RoutedEventArgs
    {
        public TabControlSelectionChangedEventArgs(RoutedEvent routedEvent, int newSelectedIndex, int oldSelectedIndex, object newSelectedItem, object oldSelectedItem) : base(routedEvent)
        {
            NewSelectedIndex = newSelectedIndex;
            OldSelectedIndex = oldSelectedIndex;
            NewSelectedItem = newSelectedItem;
            OldSelectedItem = oldSelectedItem;
        }
        public int NewSelectedIndex { get; private set; }
        public int OldSelectedIndex { get; private set; }
        public object NewSelectedItem { get; private set; }
        public object OldSelectedItem { get; private set; }
    }

    public class TabControlSelectionChangingEventArgs : TabControlSelectionChangedEventArgs
    {
        public TabControlSelectionChangingEventArgs(RoutedEvent routedEvent, int newSelectedIndex, int oldSelectedIndex, object newSelectedItem, object oldSelectedItem)
            : base(routedEvent, newSelectedIndex, oldSelectedIndex, newSelectedItem, oldSelectedItem) { }
        public bool Cancel { get; set; }
    }

    public delegate void TabControlSelectionChangedEventHandler(object sender, TabControlSelectionChangedEventArgs e);
    public delegate void TabControlSelectionChangingEventHandler(object sender, TabControlSelectionChangingEventArgs e);

    public class DXTabItem : HeaderedContentControl
    {
        public static readonly DependencyProperty IsSelectedProperty = DependencyProperty.Register(nameof(IsSelected), typeof(bool), typeof(DXTabItem),
            new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, (d, e) => ((DXTabItem)d).OnIsSelectedChanged((bool)e.NewValue)));
        public static readonly DependencyProperty AllowHideProperty = DependencyProperty.Register(nameof(AllowHide), typeof(bool?), typeof(DXTabItem), new FrameworkPropertyMetadata(null));
        public static readonly DependencyProperty GlyphProperty = DependencyProperty.Register(nameof(Glyph), typeof(System.Windows.Media.ImageSource), typeof(DXTabItem), new FrameworkPropertyMetadata(null));

        public bool IsSelected { get => (bool)GetValue(IsSelectedProperty); set => SetValue(IsSelectedProperty, value); }
        public bool? AllowHide { get => (bool?)GetValue(AllowHideProperty); set => SetValue(AllowHideProperty, value); }
        public System.Windows.Media.ImageSource Glyph { get => (System.Windows.Media.ImageSource)GetValue(GlyphProperty); set => SetValue(GlyphProperty, value); }

        internal DXTabControl Owner => ItemsControl.ItemsControlFromItemContainer(this) as DXTabControl;

        void OnIsSelectedChanged(bool selected)
        {
            var owner = Owner;
            if (owner == null) return;
            if (selected) owner.SelectTabItem(this);
        }
    }

    public class DXTabControl : ItemsControl
    {
        public static readonly DependencyProperty SelectedIndexProperty = DependencyProperty.Register(nameof(SelectedIndex), typeof(int), typeof(DXTabControl),
            new FrameworkPropertyMetadata(-1, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, (d, e) => ((DXTabControl)d).OnSelectedIndexChanged((int)e.OldValue, (int)e.NewValue)));
        public static readonly DependencyProperty SelectedItemProperty = DependencyProperty.Register(nameof(SelectedItem), typeof(object), typeof(DXTabControl),
            new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, (d, e) => ((DXTabControl)d).OnSelectedItemChanged(e.NewValue)));
        public static readonly DependencyProperty TabStripPlacementProperty = DependencyProperty.Register(nameof(TabStripPlacement), typeof(Dock), typeof(DXTabControl), new FrameworkPropertyMetadata(Dock.Top));
        public static readonly RoutedEvent SelectionChangedEvent = EventManager.RegisterRoutedEvent(nameof(SelectionChanged), RoutingStrategy.Direct, typeof(TabControlSelectionChangedEventHandler), typeof(DXTabControl));
        public static readonly RoutedEvent SelectionChangingEvent = EventManager.RegisterRoutedEvent(nameof(SelectionChanging), RoutingStrategy.Direct, typeof(TabControlSelectionChangingEventHandler), typeof(DXTabControl));

        bool changing;
        bool startRaised;

        public DXTabControl()
        {
            // The starting tab (taken silently while loading) is announced once the control has loaded.
            Loaded += (s, e) =>
            {
                if (startRaised) return;
                startRaised = true;
                if (SelectedIndex >= 0 && SelectedIndex < Items.Count)
                    RaiseEvent(new TabControlSelectionChangedEventArgs(SelectionChangedEvent, SelectedIndex, -1, Items[SelectedIndex], null) { Source = this });
            };
        }

        public int SelectedIndex { get => (int)GetValue(SelectedIndexProperty); set => SetValue(SelectedIndexProperty, value); }
        public object SelectedItem { get => GetValue(SelectedItemProperty); set => SetValue(SelectedItemProperty, value); }
        public Dock TabStripPlacement { get => (Dock)GetValue(TabStripPlacementProperty); set => SetValue(TabStripPlacementProperty, value); }
        public DXTabItem SelectedContainer => SelectedIndex >= 0 ? ItemContainerGenerator.ContainerFromIndex(SelectedIndex) as DXTabItem ?? SelectedItem as DXTabItem : null;

        public event TabControlSelectionChangedEventHandler SelectionChanged { add => AddHandler(SelectionChangedEvent, value); remove => RemoveHandler(SelectionChangedEvent, value); }
        public event TabControlSelectionChangingEventHandler SelectionChanging { add => AddHandler(SelectionChangingEvent, value); remove => RemoveHandler(SelectionChangingEvent, value); }

        protected override bool IsItemItsOwnContainerOverride(object item) => item is DXTabItem;
        protected override DependencyObject GetContainerForItemOverride() => new DXTabItem();

        protected override void OnItemsChanged(System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            base.OnItemsChanged(e);
            if (SelectedIndex < 0 && Items.Count > 0) SetCurrentValue(SelectedIndexProperty, 0);
            else if (SelectedIndex >= Items.Count) SetCurrentValue(SelectedIndexProperty, Items.Count - 1);
            else if (SelectedIndex >= 0 && !ReferenceEquals(SelectedItem, Items[SelectedIndex])) ApplySelection(SelectedIndex);
        }

        internal void SelectTabItem(DXTabItem item)
        {
            int index = ItemContainerGenerator.IndexFromContainer(item);
            if (index < 0) index = Items.IndexOf(item);
            if (index >= 0) SetCurrentValue(SelectedIndexProperty, index);
        }

        public void SelectNext() { if (SelectedIndex < Items.Count - 1) SetCurrentValue(SelectedIndexProperty, SelectedIndex + 1); }
        public void SelectPrev() { if (SelectedIndex > 0) SetCurrentValue(SelectedIndexProperty, SelectedIndex - 1); }

        /// <summary>Brings SelectedItem and the tabs' IsSelected in line with the index (an index set before the tabs were added).</summary>
        void ApplySelection(int index)
        {
            bool was = changing;
            changing = true;
            try
            {
                SetCurrentValue(SelectedItemProperty, index >= 0 && index < Items.Count ? Items[index] : null);
                for (int i = 0; i < Items.Count; i++)
                {
                    var container = (Items[i] as DXTabItem) ?? ItemContainerGenerator.ContainerFromIndex(i) as DXTabItem;
                    if (container != null) container.SetCurrentValue(DXTabItem.IsSelectedProperty, i == index);
                }
            }
            finally { changing = was; }
        }

        void OnSelectedItemChanged(object item)
        {
            if (changing) return;
            SetCurrentValue(SelectedIndexProperty, item == null ? -1 : Items.IndexOf(item));
        }

        void OnSelectedIndexChanged(int oldIndex, int newIndex)
        {
            if (changing) return;
            if (!IsInitialized || newIndex >= Items.Count)
            {
                // Set while the control is still being loaded (or before its tabs exist): taken silently, as the starting tab.
                ApplySelection(newIndex);
                return;
            }
            object oldItem = oldIndex >= 0 && oldIndex < Items.Count ? Items[oldIndex] : null;
            object newItem = newIndex >= 0 && newIndex < Items.Count ? Items[newIndex] : null;
            var args = new TabControlSelectionChangingEventArgs(SelectionChangingEvent, newIndex, oldIndex, newItem, oldItem) { Source = this };
            RaiseEvent(args);
            changing = true;
            try
            {
                if (args.Cancel) { SetCurrentValue(SelectedIndexProperty, oldIndex); return; }
                ApplySelection(newIndex);
            }
            finally { changing = false; }
            startRaised = true;
            RaiseEvent(new TabControlSelectionChangedEventArgs(SelectionChangedEvent, newIndex, oldIndex, newItem, oldItem) { Source = this });
        }
    }
}
