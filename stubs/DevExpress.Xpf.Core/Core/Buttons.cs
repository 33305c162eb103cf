// Stand-in for DevExpress WPF core controls (not served by any registry here): buttons that are plain WPF buttons
// with a glyph and an optional popup; no theming or drawing.
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;

namespace DevExpress.Xpf.Core
{
    public class SimpleButton : Button
    {
        public static readonly DependencyProperty GlyphProperty = DependencyProperty.Register(nameof(Glyph), typeof(ImageSource), typeof(SimpleButton), new FrameworkPropertyMetadata(null));
        public static readonly DependencyProperty GlyphAlignmentProperty = DependencyProperty.Register(nameof(GlyphAlignment), typeof(Dock), typeof(SimpleButton), new FrameworkPropertyMetadata(Dock.Left));
        /// <summary>
        /// IsChecked is only stored, and a click never toggles it. DevExpress's SimpleButton
        /// toggles it when the button is set up as a toggle button.
        /// </summary>
        public static readonly DependencyProperty IsCheckedProperty = DependencyProperty.Register(nameof(IsChecked), typeof(bool?), typeof(SimpleButton), new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));

        /// <summary>
        /// Glyph and GlyphAlignment are only stored, and the plain Button template draws neither.
        /// DevExpress's SimpleButton shows the glyph beside the content.
        /// </summary>
        public ImageSource Glyph { get => (ImageSource)GetValue(GlyphProperty); set => SetValue(GlyphProperty, value); }
        public Dock GlyphAlignment { get => (Dock)GetValue(GlyphAlignmentProperty); set => SetValue(GlyphAlignmentProperty, value); }
        public bool? IsChecked { get => (bool?)GetValue(IsCheckedProperty); set => SetValue(IsCheckedProperty, value); }
    }

    /// <summary>Base of the buttons that show a popup (drop-down and split buttons).</summary>
    public abstract class DropDownButtonBase : SimpleButton
    {
        public static readonly DependencyProperty PopupContentProperty = DependencyProperty.Register(nameof(PopupContent), typeof(object), typeof(DropDownButtonBase), new FrameworkPropertyMetadata(null));
        public static readonly DependencyProperty PopupContentTemplateProperty = DependencyProperty.Register(nameof(PopupContentTemplate), typeof(DataTemplate), typeof(DropDownButtonBase), new FrameworkPropertyMetadata(null));
        public static readonly DependencyProperty IsPopupOpenProperty = DependencyProperty.Register(nameof(IsPopupOpen), typeof(bool), typeof(DropDownButtonBase),
            new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, (d, e) => ((DropDownButtonBase)d).OnIsPopupOpenChanged((bool)e.NewValue)));
        public static readonly RoutedEvent PopupOpenedEvent = EventManager.RegisterRoutedEvent(nameof(PopupOpened), RoutingStrategy.Direct, typeof(RoutedEventHandler), typeof(DropDownButtonBase));
        public static readonly RoutedEvent PopupClosedEvent = EventManager.RegisterRoutedEvent(nameof(PopupClosed), RoutingStrategy.Direct, typeof(RoutedEventHandler), typeof(DropDownButtonBase));

        public object PopupContent { get => GetValue(PopupContentProperty); set => SetValue(PopupContentProperty, value); }
        public DataTemplate PopupContentTemplate { get => (DataTemplate)GetValue(PopupContentTemplateProperty); set => SetValue(PopupContentTemplateProperty, value); }
        /// <summary>
        /// Opening or closing only raises PopupOpened or PopupClosed, and nothing shows
        /// PopupContent, unlike DevExpress.
        /// </summary>
        public bool IsPopupOpen { get => (bool)GetValue(IsPopupOpenProperty); set => SetValue(IsPopupOpenProperty, value); }

        public event RoutedEventHandler PopupOpened { add => AddHandler(PopupOpenedEvent, value); remove => RemoveHandler(PopupOpenedEvent, value); }
        public event RoutedEventHandler PopupClosed { add => AddHandler(PopupClosedEvent, value); remove => RemoveHandler(PopupClosedEvent, value); }

        void OnIsPopupOpenChanged(bool open) => RaiseEvent(new RoutedEventArgs(open ? PopupOpenedEvent : PopupClosedEvent, this));

        public void ShowPopup() => SetCurrentValue(IsPopupOpenProperty, true);
        public void ClosePopup() => SetCurrentValue(IsPopupOpenProperty, false);
    }

    /// <summary>A button whose click opens its popup.</summary>
    public class DropDownButton : DropDownButtonBase
    {
        protected override void OnClick()
        {
            base.OnClick();
            SetCurrentValue(IsPopupOpenProperty, !IsPopupOpen);
        }
    }

    /// <summary>A button that raises Click, with an arrow part that opens its popup.</summary>
    public class SplitButton : DropDownButtonBase
    {
    }
}
