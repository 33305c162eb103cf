// Stand-in for DevExpress WPF core controls (not served by any registry here): a tab control that keeps the selected
// tab and raises SelectionChanging/SelectionChanged when it changes. It shows a strip of its tabs' headers (a click on
// one selects it) beside the selected tab's content, with plain WPF elements and no theming.
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;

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

    /// <summary>A tab: shows its Header in the tab control's strip (its Content is shown by the tab control while it
    /// is selected); a click on the header selects it.</summary>
    public class DXTabItem : HeaderedContentControl
    {
        static DXTabItem()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(DXTabItem), new FrameworkPropertyMetadata(typeof(DXTabItem)));
            var border = new FrameworkElementFactory(typeof(Border), "Bd");
            border.SetValue(Border.BackgroundProperty, Brushes.Gainsboro);
            border.SetValue(Border.BorderBrushProperty, Brushes.Gray);
            border.SetValue(Border.BorderThicknessProperty, new Thickness(1));
            border.SetValue(Border.PaddingProperty, new Thickness(8, 3, 8, 3));
            border.SetValue(MarginProperty, new Thickness(0, 0, 2, 2));
            border.SetValue(MinWidthProperty, 40.0);
            border.SetValue(MinHeightProperty, 22.0);
            var header = new FrameworkElementFactory(typeof(ContentPresenter));
            header.SetValue(ContentPresenter.ContentProperty, new TemplateBindingExtension(HeaderProperty));
            header.SetValue(ContentPresenter.ContentTemplateProperty, new TemplateBindingExtension(HeaderTemplateProperty));
            header.SetValue(VerticalAlignmentProperty, VerticalAlignment.Center);
            border.AppendChild(header);
            var template = new ControlTemplate(typeof(DXTabItem)) { VisualTree = border };
            var selected = new Trigger { Property = IsSelectedProperty, Value = true };
            selected.Setters.Add(new Setter(Border.BackgroundProperty, Brushes.White, "Bd"));
            template.Triggers.Add(selected);
            TemplateProperty.OverrideMetadata(typeof(DXTabItem), new FrameworkPropertyMetadata(template));
            CursorProperty.OverrideMetadata(typeof(DXTabItem), new FrameworkPropertyMetadata(Cursors.Hand));
        }

        public static readonly DependencyProperty IsSelectedProperty = DependencyProperty.Register(nameof(IsSelected), typeof(bool), typeof(DXTabItem),
            new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, (d, e) => ((DXTabItem)d).OnIsSelectedChanged((bool)e.NewValue)));
        /// <summary>
        /// Glyph is stored, but the template below shows only the Header, so no image appears in
        /// the tab strip. In DevExpress the glyph is displayed in the tab header.
        /// </summary>
        public static readonly DependencyProperty GlyphProperty = DependencyProperty.Register(nameof(Glyph), typeof(System.Windows.Media.ImageSource), typeof(DXTabItem), new FrameworkPropertyMetadata(null));

        public bool IsSelected { get => (bool)GetValue(IsSelectedProperty); set => SetValue(IsSelectedProperty, value); }
        public System.Windows.Media.ImageSource Glyph { get => (System.Windows.Media.ImageSource)GetValue(GlyphProperty); set => SetValue(GlyphProperty, value); }

        internal DXTabControl Owner => ItemsControl.ItemsControlFromItemContainer(this) as DXTabControl;

        void OnIsSelectedChanged(bool selected)
        {
            var owner = Owner;
            if (owner == null) return;
            if (selected) owner.SelectTabItem(this);
        }

        /// <summary>A click on the header selects the tab (the tab control may refuse it in SelectionChanging).</summary>
        protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            base.OnMouseLeftButtonDown(e);
            var owner = Owner;
            if (owner == null || e.Handled) return;
            owner.SelectTabItem(this);
            e.Handled = true;
        }

        /// <summary>Content set (or changed) while the tab is selected shows at once.</summary>
        protected override void OnContentChanged(object oldContent, object newContent)
        {
            base.OnContentChanged(oldContent, newContent);
            Owner?.UpdateSelectedContent();
        }
    }

    /// <summary>A tab control: its items (the tabs) stand in a strip on the TabStripPlacement side, and the selected
    /// tab's Content (SelectedContent) fills the rest.</summary>
    public class DXTabControl : ItemsControl
    {
        static DXTabControl()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(DXTabControl), new FrameworkPropertyMetadata(typeof(DXTabControl)));
            var root = new FrameworkElementFactory(typeof(DockPanel));
            var strip = new FrameworkElementFactory(typeof(ItemsPresenter));
            strip.SetValue(DockPanel.DockProperty, new TemplateBindingExtension(TabStripPlacementProperty));
            var border = new FrameworkElementFactory(typeof(Border));
            border.SetValue(Border.BorderBrushProperty, Brushes.Gray);
            border.SetValue(Border.BorderThicknessProperty, new Thickness(1));
            border.SetValue(Border.BackgroundProperty, new TemplateBindingExtension(BackgroundProperty));
            border.SetValue(Border.PaddingProperty, new TemplateBindingExtension(PaddingProperty));
            var content = new FrameworkElementFactory(typeof(ContentPresenter));
            content.SetValue(ContentPresenter.ContentProperty, new TemplateBindingExtension(SelectedContentProperty));
            border.AppendChild(content);
            root.AppendChild(strip);
            root.AppendChild(border);
            TemplateProperty.OverrideMetadata(typeof(DXTabControl), new FrameworkPropertyMetadata(new ControlTemplate(typeof(DXTabControl)) { VisualTree = root }));
            var panel = new FrameworkElementFactory(typeof(WrapPanel));
            panel.SetBinding(WrapPanel.OrientationProperty, new Binding(nameof(TabStripPlacement))
            {
                RelativeSource = new RelativeSource(RelativeSourceMode.FindAncestor, typeof(DXTabControl), 1),
                Converter = new StripOrientationConverter(),
            });
            ItemsPanelProperty.OverrideMetadata(typeof(DXTabControl), new FrameworkPropertyMetadata(new ItemsPanelTemplate(panel)));
        }

        /// <summary>Tabs stand in a row above or below the content, in a column beside it.</summary>
        private sealed class StripOrientationConverter : IValueConverter
        {
            public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
                => value is Dock dock && (dock == Dock.Left || dock == Dock.Right) ? Orientation.Vertical : Orientation.Horizontal;
            public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) => throw new NotSupportedException();
        }

        static readonly DependencyPropertyKey SelectedContentPropertyKey = DependencyProperty.RegisterReadOnly(nameof(SelectedContent), typeof(object), typeof(DXTabControl), new FrameworkPropertyMetadata(null));
        public static readonly DependencyProperty SelectedContentProperty = SelectedContentPropertyKey.DependencyProperty;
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
        /// <summary>What the control shows below its strip: the selected tab's Content.</summary>
        public object SelectedContent => GetValue(SelectedContentProperty);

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
            UpdateSelectedContent();
        }

        internal void UpdateSelectedContent()
        {
            int index = SelectedIndex;
            object item = index >= 0 && index < Items.Count ? Items[index] : null;
            SetValue(SelectedContentPropertyKey, item is DXTabItem tab ? tab.Content : item);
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
