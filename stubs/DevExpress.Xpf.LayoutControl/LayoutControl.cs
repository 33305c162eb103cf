// Stand-in for DevExpress WPF LayoutControl (not served by any registry here): plain WPF panels that hold
// the program's layout items, groups, flow and tile layouts; no theming, no drawing, no drag customisation.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace DevExpress.Xpf.LayoutControl
{
    public enum LayoutGroupView { Group, GroupBox }
    public enum LayoutItemLabelPosition { Left, Top }
    public enum LayoutItemLabelsAlignment { Default, Local }

    static class LayoutChildren
    {
        public static List<FrameworkElement> Get(Panel panel, bool visibleOnly)
        {
            return panel.Children.OfType<FrameworkElement>()
                .Where(x => !visibleOnly || x.Visibility != Visibility.Collapsed).ToList();
        }
    }

    /// <summary>A group of layout items laid out one after the other by Orientation (horizontal by default),
    /// ItemSpace apart. Along a horizontal group the items that stretch horizontally share the width left by the
    /// others; along a vertical group only the items set to stretch vertically share the height left.</summary>
    public class LayoutGroup : Panel
    {
        public static readonly DependencyProperty OrientationProperty = DependencyProperty.Register(nameof(Orientation), typeof(Orientation), typeof(LayoutGroup),
            new FrameworkPropertyMetadata(Orientation.Horizontal, FrameworkPropertyMetadataOptions.AffectsMeasure));
        public static readonly DependencyProperty HeaderProperty = DependencyProperty.Register(nameof(Header), typeof(object), typeof(LayoutGroup));
        /// <summary>
        /// View is only stored in this stub, and GroupBoxStyle is never read, so a group set to
        /// GroupBox is laid out like any other group with no box and no Header shown; DevExpress
        /// draws such a group inside a box titled with its Header.
        /// </summary>
        public static readonly DependencyProperty ViewProperty = DependencyProperty.Register(nameof(View), typeof(LayoutGroupView), typeof(LayoutGroup), new PropertyMetadata(LayoutGroupView.Group));
        public static readonly DependencyProperty ItemSpaceProperty = DependencyProperty.Register(nameof(ItemSpace), typeof(double), typeof(LayoutGroup),
            new FrameworkPropertyMetadata(4.0, FrameworkPropertyMetadataOptions.AffectsMeasure));
        public static readonly DependencyProperty ItemLabelsAlignmentProperty = DependencyProperty.Register(nameof(ItemLabelsAlignment), typeof(LayoutItemLabelsAlignment), typeof(LayoutGroup));
        public static readonly DependencyProperty GroupBorderThicknessProperty = DependencyProperty.Register(nameof(GroupBorderThickness), typeof(Thickness), typeof(LayoutGroup));
        public static readonly DependencyProperty GroupBoxStyleProperty = DependencyProperty.Register(nameof(GroupBoxStyle), typeof(Style), typeof(LayoutGroup));
        public static readonly DependencyProperty PaddingProperty = DependencyProperty.Register(nameof(Padding), typeof(Thickness), typeof(LayoutGroup),
            new FrameworkPropertyMetadata(default(Thickness), FrameworkPropertyMetadataOptions.AffectsMeasure));

        public Orientation Orientation { get => (Orientation)GetValue(OrientationProperty); set => SetValue(OrientationProperty, value); }
        public object Header { get => GetValue(HeaderProperty); set => SetValue(HeaderProperty, value); }
        public LayoutGroupView View { get => (LayoutGroupView)GetValue(ViewProperty); set => SetValue(ViewProperty, value); }
        public double ItemSpace { get => (double)GetValue(ItemSpaceProperty); set => SetValue(ItemSpaceProperty, value); }
        public LayoutItemLabelsAlignment ItemLabelsAlignment { get => (LayoutItemLabelsAlignment)GetValue(ItemLabelsAlignmentProperty); set => SetValue(ItemLabelsAlignmentProperty, value); }
        public Thickness GroupBorderThickness { get => (Thickness)GetValue(GroupBorderThicknessProperty); set => SetValue(GroupBorderThicknessProperty, value); }
        public Style GroupBoxStyle { get => (Style)GetValue(GroupBoxStyleProperty); set => SetValue(GroupBoxStyleProperty, value); }
        public Thickness Padding { get => (Thickness)GetValue(PaddingProperty); set => SetValue(PaddingProperty, value); }

        public List<FrameworkElement> GetLogicalChildren(bool visibleOnly) => LayoutChildren.Get(this, visibleOnly);

        bool Horizontal => Orientation == Orientation.Horizontal;

        bool Shares(UIElement child)
        {
            if (!(child is FrameworkElement element)) return false;
            if (Horizontal) return element.HorizontalAlignment == HorizontalAlignment.Stretch;
            return element.VerticalAlignment == VerticalAlignment.Stretch
                && DependencyPropertyHelper.GetValueSource(element, VerticalAlignmentProperty).BaseValueSource != BaseValueSource.Default;
        }

        List<UIElement> Visible() => InternalChildren.Cast<UIElement>().Where(c => c.Visibility != Visibility.Collapsed).ToList();

        static double Along(Size size, bool horizontal) => horizontal ? size.Width : size.Height;
        static double Across(Size size, bool horizontal) => horizontal ? size.Height : size.Width;
        static Size Make(double along, double across, bool horizontal) => horizontal ? new Size(along, across) : new Size(across, along);

        protected override Size MeasureOverride(Size availableSize)
        {
            var children = Visible();
            bool horizontal = Horizontal;
            var padding = Padding;
            double across = Math.Max(0, Across(availableSize, horizontal) - (horizontal ? padding.Top + padding.Bottom : padding.Left + padding.Right));
            double along = Math.Max(0, Along(availableSize, horizontal) - (horizontal ? padding.Left + padding.Right : padding.Top + padding.Bottom)
                - ItemSpace * Math.Max(0, children.Count - 1));
            double used = 0, maxAcross = 0;
            var sharing = children.Where(Shares).ToList();
            foreach (var child in children.Except(sharing))
            {
                child.Measure(Make(double.PositiveInfinity, across, horizontal));
                used += Along(child.DesiredSize, horizontal);
                maxAcross = Math.Max(maxAcross, Across(child.DesiredSize, horizontal));
            }
            double share = double.IsInfinity(along) ? double.PositiveInfinity : Math.Max(0, along - used) / Math.Max(1, sharing.Count);
            foreach (var child in sharing)
            {
                child.Measure(Make(share, across, horizontal));
                used += Along(child.DesiredSize, horizontal);
                maxAcross = Math.Max(maxAcross, Across(child.DesiredSize, horizontal));
            }
            used += ItemSpace * Math.Max(0, children.Count - 1);
            var size = Make(used, maxAcross, horizontal);
            return new Size(size.Width + padding.Left + padding.Right, size.Height + padding.Top + padding.Bottom);
        }

        protected override Size ArrangeOverride(Size finalSize)
        {
            var children = Visible();
            bool horizontal = Horizontal;
            var padding = Padding;
            double across = Math.Max(0, Across(finalSize, horizontal) - (horizontal ? padding.Top + padding.Bottom : padding.Left + padding.Right));
            double along = Math.Max(0, Along(finalSize, horizontal) - (horizontal ? padding.Left + padding.Right : padding.Top + padding.Bottom)
                - ItemSpace * Math.Max(0, children.Count - 1));
            var sharing = children.Where(Shares).ToList();
            double fixedLength = children.Except(sharing).Sum(c => Along(c.DesiredSize, horizontal));
            double share = Math.Max(0, along - fixedLength) / Math.Max(1, sharing.Count);
            double position = horizontal ? padding.Left : padding.Top;
            foreach (var child in children)
            {
                double length = sharing.Contains(child) ? share : Along(child.DesiredSize, horizontal);
                var rect = horizontal ? new Rect(position, padding.Top, length, across) : new Rect(padding.Left, position, across, length);
                child.Arrange(rect);
                position += length + ItemSpace;
            }
            return finalSize;
        }
    }

    /// <summary>The box of a group shown as GroupBox (the target of GroupBoxStyle).</summary>
    public class GroupBox : System.Windows.Controls.GroupBox
    {
    }

    /// <summary>The root of a layout: a LayoutGroup.</summary>
    public class LayoutControl : LayoutGroup
    {
    }

    /// <summary>A labelled item: shows Label beside (or above) its Content.</summary>
    public class LayoutItem : ContentControl
    {
        static readonly ControlTemplate LeftTemplate = CreateTemplate(Dock.Left);
        static readonly ControlTemplate TopTemplate = CreateTemplate(Dock.Top);

        static ControlTemplate CreateTemplate(Dock dock)
        {
            var panel = new FrameworkElementFactory(typeof(DockPanel));
            var label = new FrameworkElementFactory(typeof(ContentPresenter));
            label.SetValue(DockPanel.DockProperty, dock);
            label.SetValue(ContentPresenter.ContentProperty, new TemplateBindingExtension(LabelProperty));
            label.SetValue(ContentPresenter.ContentTemplateProperty, new TemplateBindingExtension(LabelTemplateProperty));
            label.SetValue(FrameworkElement.HorizontalAlignmentProperty, new TemplateBindingExtension(LabelHorizontalAlignmentProperty));
            label.SetValue(FrameworkElement.VerticalAlignmentProperty, new TemplateBindingExtension(LabelVerticalAlignmentProperty));
            label.SetValue(FrameworkElement.MarginProperty, new Thickness(0, 0, 4, 2));
            var content = new FrameworkElementFactory(typeof(ContentPresenter));
            content.SetValue(FrameworkElement.HorizontalAlignmentProperty, new TemplateBindingExtension(HorizontalContentAlignmentProperty));
            content.SetValue(FrameworkElement.VerticalAlignmentProperty, new TemplateBindingExtension(VerticalContentAlignmentProperty));
            panel.AppendChild(label);
            panel.AppendChild(content);
            return new ControlTemplate(typeof(LayoutItem)) { VisualTree = panel };
        }

        static LayoutItem()
        {
            // Its own style key: the theme's ContentControl style would replace the template below.
            DefaultStyleKeyProperty.OverrideMetadata(typeof(LayoutItem), new FrameworkPropertyMetadata(typeof(LayoutItem)));
            TemplateProperty.OverrideMetadata(typeof(LayoutItem), new FrameworkPropertyMetadata(LeftTemplate));
            HorizontalContentAlignmentProperty.OverrideMetadata(typeof(LayoutItem), new FrameworkPropertyMetadata(HorizontalAlignment.Stretch));
            VerticalContentAlignmentProperty.OverrideMetadata(typeof(LayoutItem), new FrameworkPropertyMetadata(VerticalAlignment.Stretch));
        }

        public static readonly DependencyProperty LabelProperty = DependencyProperty.Register(nameof(Label), typeof(object), typeof(LayoutItem));
        public static readonly DependencyProperty LabelTemplateProperty = DependencyProperty.Register(nameof(LabelTemplate), typeof(DataTemplate), typeof(LayoutItem));
        public static readonly DependencyProperty LabelPositionProperty = DependencyProperty.Register(nameof(LabelPosition), typeof(LayoutItemLabelPosition), typeof(LayoutItem),
            new PropertyMetadata(LayoutItemLabelPosition.Left, (d, e) => ((LayoutItem)d).Template = (LayoutItemLabelPosition)e.NewValue == LayoutItemLabelPosition.Top ? TopTemplate : LeftTemplate));
        public static readonly DependencyProperty LabelHorizontalAlignmentProperty = DependencyProperty.Register(nameof(LabelHorizontalAlignment), typeof(HorizontalAlignment), typeof(LayoutItem), new PropertyMetadata(HorizontalAlignment.Left));
        public static readonly DependencyProperty LabelVerticalAlignmentProperty = DependencyProperty.Register(nameof(LabelVerticalAlignment), typeof(VerticalAlignment), typeof(LayoutItem), new PropertyMetadata(VerticalAlignment.Center));
        /// <summary>
        /// AddColonToLabel is never read in this stub, so the label is shown exactly as set;
        /// DevExpress LayoutItem appends a colon to the label text when this is true.
        /// </summary>
        public static readonly DependencyProperty AddColonToLabelProperty = DependencyProperty.Register(nameof(AddColonToLabel), typeof(bool), typeof(LayoutItem));
        public static readonly DependencyProperty IsRequiredProperty = DependencyProperty.Register(nameof(IsRequired), typeof(bool), typeof(LayoutItem));

        public object Label { get => GetValue(LabelProperty); set => SetValue(LabelProperty, value); }
        /// <summary>The item's editor: an element (the content the label is shown beside).</summary>
        public new UIElement Content { get => base.Content as UIElement; set => base.Content = value; }
        public DataTemplate LabelTemplate { get => (DataTemplate)GetValue(LabelTemplateProperty); set => SetValue(LabelTemplateProperty, value); }
        public LayoutItemLabelPosition LabelPosition { get => (LayoutItemLabelPosition)GetValue(LabelPositionProperty); set => SetValue(LabelPositionProperty, value); }
        public HorizontalAlignment LabelHorizontalAlignment { get => (HorizontalAlignment)GetValue(LabelHorizontalAlignmentProperty); set => SetValue(LabelHorizontalAlignmentProperty, value); }
        public VerticalAlignment LabelVerticalAlignment { get => (VerticalAlignment)GetValue(LabelVerticalAlignmentProperty); set => SetValue(LabelVerticalAlignmentProperty, value); }
        public bool AddColonToLabel { get => (bool)GetValue(AddColonToLabelProperty); set => SetValue(AddColonToLabelProperty, value); }
        public bool IsRequired { get => (bool)GetValue(IsRequiredProperty); set => SetValue(IsRequiredProperty, value); }
    }

    /// <summary>A layout item of a data layout: a LayoutItem.</summary>
    public class DataLayoutItem : LayoutItem
    {
    }

    /// <summary>Lays its children out in a flow (a WrapPanel); IsFlowBreak starts a new line.</summary>
    public class FlowLayoutControl : WrapPanel
    {
        /// <summary>
        /// Nothing in this stub reads IsFlowBreak: the panel is a plain WrapPanel that wraps only
        /// when the next child no longer fits, while DevExpress FlowLayoutControl starts a new line
        /// at an item marked with IsFlowBreak.
        /// </summary>
        public static readonly DependencyProperty IsFlowBreakProperty = DependencyProperty.RegisterAttached("IsFlowBreak", typeof(bool), typeof(FlowLayoutControl));
        public static bool GetIsFlowBreak(DependencyObject element) => (bool)element.GetValue(IsFlowBreakProperty);

        public static readonly DependencyProperty AllowAddFlowBreaksDuringItemMovingProperty = DependencyProperty.Register(nameof(AllowAddFlowBreaksDuringItemMoving), typeof(bool), typeof(FlowLayoutControl), new PropertyMetadata(true));
        public bool AllowAddFlowBreaksDuringItemMoving { get => (bool)GetValue(AllowAddFlowBreaksDuringItemMovingProperty); set => SetValue(AllowAddFlowBreaksDuringItemMovingProperty, value); }

        public List<FrameworkElement> GetLogicalChildren(bool visibleOnly) => LayoutChildren.Get(this, visibleOnly);
    }

    public class TileClickEventArgs : EventArgs
    {
        public TileClickEventArgs(Tile tile) { Tile = tile; }
        public Tile Tile { get; private set; }
    }

    /// <summary>A flow of tiles; raises TileClick when one of its tiles is clicked.</summary>
    public class TileLayoutControl : FlowLayoutControl
    {
        public event EventHandler<TileClickEventArgs> TileClick;
        protected internal virtual void OnTileClick(Tile tile) => TileClick?.Invoke(this, new TileClickEventArgs(tile));
    }

    /// <summary>A clickable tile (ContentControl with a Header): a plain coloured box of a fixed size showing its
    /// Content above its Header; a click raises Click, runs Command and tells its TileLayoutControl.</summary>
    public class Tile : ContentControl
    {
        static Tile()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(Tile), new FrameworkPropertyMetadata(typeof(Tile)));
            var border = new FrameworkElementFactory(typeof(Border));
            border.SetValue(Border.BackgroundProperty, new TemplateBindingExtension(BackgroundProperty));
            border.SetValue(Border.PaddingProperty, new TemplateBindingExtension(PaddingProperty));
            var panel = new FrameworkElementFactory(typeof(DockPanel));
            var header = new FrameworkElementFactory(typeof(ContentPresenter));
            header.SetValue(DockPanel.DockProperty, Dock.Bottom);
            header.SetValue(ContentPresenter.ContentProperty, new TemplateBindingExtension(HeaderProperty));
            header.SetValue(FrameworkElement.HorizontalAlignmentProperty, HorizontalAlignment.Left);
            var content = new FrameworkElementFactory(typeof(ContentPresenter));
            content.SetValue(FrameworkElement.HorizontalAlignmentProperty, HorizontalAlignment.Center);
            content.SetValue(FrameworkElement.VerticalAlignmentProperty, VerticalAlignment.Center);
            panel.AppendChild(header);
            panel.AppendChild(content);
            border.AppendChild(panel);
            TemplateProperty.OverrideMetadata(typeof(Tile), new FrameworkPropertyMetadata(new ControlTemplate(typeof(Tile)) { VisualTree = border }));
            WidthProperty.OverrideMetadata(typeof(Tile), new FrameworkPropertyMetadata(150.0));
            HeightProperty.OverrideMetadata(typeof(Tile), new FrameworkPropertyMetadata(110.0));
            MarginProperty.OverrideMetadata(typeof(Tile), new FrameworkPropertyMetadata(new Thickness(4)));
            PaddingProperty.OverrideMetadata(typeof(Tile), new FrameworkPropertyMetadata(new Thickness(8)));
            BackgroundProperty.OverrideMetadata(typeof(Tile), new FrameworkPropertyMetadata(System.Windows.Media.Brushes.SteelBlue));
            ForegroundProperty.OverrideMetadata(typeof(Tile), new FrameworkPropertyMetadata(System.Windows.Media.Brushes.White));
            FontSizeProperty.OverrideMetadata(typeof(Tile), new FrameworkPropertyMetadata(14.0));
            CursorProperty.OverrideMetadata(typeof(Tile), new FrameworkPropertyMetadata(Cursors.Hand));
        }

        public static readonly DependencyProperty HeaderProperty = DependencyProperty.Register(nameof(Header), typeof(object), typeof(Tile));
        public static readonly DependencyProperty CommandProperty = DependencyProperty.Register(nameof(Command), typeof(ICommand), typeof(Tile));
        public static readonly DependencyProperty CommandParameterProperty = DependencyProperty.Register(nameof(CommandParameter), typeof(object), typeof(Tile));

        public object Header { get => GetValue(HeaderProperty); set => SetValue(HeaderProperty, value); }
        public ICommand Command { get => (ICommand)GetValue(CommandProperty); set => SetValue(CommandProperty, value); }
        public object CommandParameter { get => GetValue(CommandParameterProperty); set => SetValue(CommandParameterProperty, value); }

        public event EventHandler Click;

        /// <summary>A click: the left button pressed and released over the tile.</summary>
        protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            base.OnMouseLeftButtonDown(e);
            e.Handled = CaptureMouse();
        }

        protected override void OnMouseLeftButtonUp(MouseButtonEventArgs e)
        {
            base.OnMouseLeftButtonUp(e);
            if (!IsMouseCaptured) return;
            ReleaseMouseCapture();
            e.Handled = true;
            if (IsMouseOver) OnClick();
        }

        protected virtual void OnClick()
        {
            Click?.Invoke(this, EventArgs.Empty);
            if (Command != null && Command.CanExecute(CommandParameter))
                Command.Execute(CommandParameter);
            (Parent as TileLayoutControl)?.OnTileClick(this);
        }
    }
}
