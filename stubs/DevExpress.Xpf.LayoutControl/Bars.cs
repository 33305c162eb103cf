// Stand-in for DevExpress WPF bars (not served by any registry here): bar items are plain content elements
// (Content, Tag, Background) that keep their sub-items and raise ItemClick when clicked (PerformClick, called
// by whatever menu shows them); no theming, no drawing.
using System;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using System.Windows.Media;

namespace DevExpress.Xpf.Bars
{
    public delegate void ItemClickEventHandler(object sender, ItemClickEventArgs e);

    public class ItemClickEventArgs : EventArgs
    {
        public ItemClickEventArgs(BarItem item) { Item = item; }
        public BarItem Item { get; private set; }
    }

    /// <summary>A bar item: its Content (shown with ContentTemplate), Tag and Background; a click raises ItemClick.</summary>
    public class BarItem : FrameworkContentElement
    {
        public static readonly DependencyProperty ContentProperty = DependencyProperty.Register(nameof(Content), typeof(object), typeof(BarItem));
        public static readonly DependencyProperty ContentTemplateProperty = DependencyProperty.Register(nameof(ContentTemplate), typeof(DataTemplate), typeof(BarItem));
        public static readonly DependencyProperty BackgroundProperty = DependencyProperty.Register(nameof(Background), typeof(Brush), typeof(BarItem));
        public static readonly DependencyProperty IsVisibleProperty = DependencyProperty.Register(nameof(IsVisible), typeof(bool), typeof(BarItem), new PropertyMetadata(true));

        public object Content { get => GetValue(ContentProperty); set => SetValue(ContentProperty, value); }
        public DataTemplate ContentTemplate { get => (DataTemplate)GetValue(ContentTemplateProperty); set => SetValue(ContentTemplateProperty, value); }
        public Brush Background { get => (Brush)GetValue(BackgroundProperty); set => SetValue(BackgroundProperty, value); }
        /// <summary>False hides the item from the menus that show it.</summary>
        public bool IsVisible { get => (bool)GetValue(IsVisibleProperty); set => SetValue(IsVisibleProperty, value); }

        public event ItemClickEventHandler ItemClick;

        /// <summary>Clicks the item: raises ItemClick when it is enabled.</summary>
        public void PerformClick()
        {
            if (IsEnabled) ItemClick?.Invoke(this, new ItemClickEventArgs(this));
        }
    }

    public class BarButtonItem : BarItem
    {
    }

    /// <summary>A sub-menu: its Items hold other bar items.</summary>
    [ContentProperty(nameof(Items))]
    public class BarSubItem : BarItem
    {
        public ObservableCollection<BarItem> Items { get; } = new ObservableCollection<BarItem>();
    }

    /// <summary>Holds bars or other content: a ContentControl.</summary>
    public class BarContainerControl : ContentControl
    {
    }

    public class GalleryItemGroup : FrameworkContentElement
    {
        public static readonly DependencyProperty CaptionProperty = DependencyProperty.Register(nameof(Caption), typeof(object), typeof(GalleryItemGroup));
        public object Caption { get => GetValue(CaptionProperty); set => SetValue(CaptionProperty, value); }
    }
}
