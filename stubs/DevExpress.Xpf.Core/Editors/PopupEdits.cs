// Stand-in for DevExpress WPF editors (not served by any registry here): popup editors (date, combo box, memo,
// popup container) that open/close their popup with the usual events and keep the selection in line with EditValue;
// shown with a WPF TextBox, a drop-down button and a Popup, the date editor with a DatePicker (EditorTemplates.cs).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Markup;

namespace DevExpress.Xpf.Editors
{
    public enum PopupCloseMode { Normal, Cancel }
    public enum PopupWidthMode { ContentWidth, SizeToContent, Auto }

    public class OpenPopupEventArgs : RoutedEventArgs
    {
        public OpenPopupEventArgs() { }
        public OpenPopupEventArgs(RoutedEvent routedEvent, object source) : base(routedEvent, source) { }
        public bool Cancel { get; set; }
    }

    public class ClosePopupEventArgs : RoutedEventArgs
    {
        public ClosePopupEventArgs(PopupCloseMode closeMode, object editValue) { CloseMode = closeMode; EditValue = editValue; }
        public ClosePopupEventArgs(RoutedEvent routedEvent, object source, PopupCloseMode closeMode, object editValue) : base(routedEvent, source)
        {
            CloseMode = closeMode;
            EditValue = editValue;
        }
        public PopupCloseMode CloseMode { get; private set; }
        public object EditValue { get; set; }
    }

    public delegate void OpenPopupEventHandler(object sender, OpenPopupEventArgs e);
    public delegate void ClosePopupEventHandler(object sender, ClosePopupEventArgs e);

    public partial class PopupBaseEdit : ButtonEdit
    {
        public static readonly DependencyProperty IsPopupOpenProperty = DependencyProperty.Register(nameof(IsPopupOpen), typeof(bool), typeof(PopupBaseEdit),
            new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, (d, e) => ((PopupBaseEdit)d).OnIsPopupOpenChanged((bool)e.NewValue)));
        public static readonly DependencyProperty PopupContentTemplateProperty = DependencyProperty.Register(nameof(PopupContentTemplate), typeof(ControlTemplate), typeof(PopupBaseEdit), new FrameworkPropertyMetadata(null));
        public static readonly DependencyProperty ShowSizeGripProperty = DependencyProperty.Register(nameof(ShowSizeGrip), typeof(bool), typeof(PopupBaseEdit), new FrameworkPropertyMetadata(true));
        public static readonly DependencyProperty PopupWidthProperty = DependencyProperty.Register(nameof(PopupWidth), typeof(double), typeof(PopupBaseEdit), new FrameworkPropertyMetadata(double.NaN));
        public static readonly DependencyProperty PopupMinWidthProperty = DependencyProperty.Register(nameof(PopupMinWidth), typeof(double), typeof(PopupBaseEdit), new FrameworkPropertyMetadata(0d));
        public static readonly DependencyProperty PopupMaxHeightProperty = DependencyProperty.Register(nameof(PopupMaxHeight), typeof(double), typeof(PopupBaseEdit), new FrameworkPropertyMetadata(double.PositiveInfinity));
        public static readonly DependencyProperty PopupWidthModeProperty = DependencyProperty.Register(nameof(PopupWidthMode), typeof(PopupWidthMode), typeof(PopupBaseEdit), new FrameworkPropertyMetadata(PopupWidthMode.ContentWidth));

        public static readonly RoutedEvent PopupOpeningEvent = EventManager.RegisterRoutedEvent(nameof(PopupOpening), RoutingStrategy.Direct, typeof(OpenPopupEventHandler), typeof(PopupBaseEdit));
        public static readonly RoutedEvent PopupOpenedEvent = EventManager.RegisterRoutedEvent(nameof(PopupOpened), RoutingStrategy.Direct, typeof(RoutedEventHandler), typeof(PopupBaseEdit));
        public static readonly RoutedEvent PopupClosedEvent = EventManager.RegisterRoutedEvent(nameof(PopupClosed), RoutingStrategy.Direct, typeof(ClosePopupEventHandler), typeof(PopupBaseEdit));

        bool changingPopup;

        public bool IsPopupOpen { get => (bool)GetValue(IsPopupOpenProperty); set => SetValue(IsPopupOpenProperty, value); }
        public ControlTemplate PopupContentTemplate { get => (ControlTemplate)GetValue(PopupContentTemplateProperty); set => SetValue(PopupContentTemplateProperty, value); }
        public bool ShowSizeGrip { get => (bool)GetValue(ShowSizeGripProperty); set => SetValue(ShowSizeGripProperty, value); }
        public double PopupWidth { get => (double)GetValue(PopupWidthProperty); set => SetValue(PopupWidthProperty, value); }
        public double PopupMinWidth { get => (double)GetValue(PopupMinWidthProperty); set => SetValue(PopupMinWidthProperty, value); }
        public double PopupMaxHeight { get => (double)GetValue(PopupMaxHeightProperty); set => SetValue(PopupMaxHeightProperty, value); }
        public PopupWidthMode PopupWidthMode { get => (PopupWidthMode)GetValue(PopupWidthModeProperty); set => SetValue(PopupWidthModeProperty, value); }

        public event OpenPopupEventHandler PopupOpening { add => AddHandler(PopupOpeningEvent, value); remove => RemoveHandler(PopupOpeningEvent, value); }
        public event RoutedEventHandler PopupOpened { add => AddHandler(PopupOpenedEvent, value); remove => RemoveHandler(PopupOpenedEvent, value); }
        public event ClosePopupEventHandler PopupClosed { add => AddHandler(PopupClosedEvent, value); remove => RemoveHandler(PopupClosedEvent, value); }

        void OnIsPopupOpenChanged(bool open)
        {
            if (changingPopup) return;
            if (open) ShowPopup(); else ClosePopup();
        }

        void SetPopupOpen(bool open)
        {
            changingPopup = true;
            try { SetCurrentValue(IsPopupOpenProperty, open); } finally { changingPopup = false; }
        }

        public virtual void ShowPopup()
        {
            var opening = new OpenPopupEventArgs(PopupOpeningEvent, this);
            RaiseEvent(opening);
            if (opening.Cancel) { SetPopupOpen(false); return; }
            SetPopupOpen(true);
            RaiseEvent(new RoutedEventArgs(PopupOpenedEvent, this));
        }

        public void ClosePopup() => ClosePopupCore(PopupCloseMode.Normal);
        public void CancelPopup() => ClosePopupCore(PopupCloseMode.Cancel);

        /// <summary>
        /// Closing here has no PopupClosing step, so no handler can cancel the close or change the
        /// value beforehand. The DevExpress PopupBaseEdit raises PopupClosing before PopupClosed.
        /// </summary>
        void ClosePopupCore(PopupCloseMode mode)
        {
            SetPopupOpen(false);
            RaiseEvent(new ClosePopupEventArgs(PopupClosedEvent, this, mode, EditValue));
        }
    }

    public partial class DateEdit : PopupBaseEdit
    {
        public static readonly DependencyProperty DateTimeProperty = DependencyProperty.Register(nameof(DateTime), typeof(DateTime), typeof(DateEdit),
            new FrameworkPropertyMetadata(System.DateTime.MinValue, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, (d, e) => ((DateEdit)d).OnDateTimeChanged((DateTime)e.NewValue)));
        public static readonly DependencyProperty MinValueProperty = DependencyProperty.Register(nameof(MinValue), typeof(DateTime?), typeof(DateEdit), new FrameworkPropertyMetadata(null));
        public static readonly DependencyProperty MaxValueProperty = DependencyProperty.Register(nameof(MaxValue), typeof(DateTime?), typeof(DateEdit), new FrameworkPropertyMetadata(null));

        public DateEdit() { MaskType = MaskType.DateTime; }

        public DateTime DateTime { get => (DateTime)GetValue(DateTimeProperty); set => SetValue(DateTimeProperty, value); }
        public DateTime? MinValue { get => (DateTime?)GetValue(MinValueProperty); set => SetValue(MinValueProperty, value); }
        public DateTime? MaxValue { get => (DateTime?)GetValue(MaxValueProperty); set => SetValue(MaxValueProperty, value); }

        void OnDateTimeChanged(DateTime value)
        {
            if (IsUpdatingEditValue) return;
            SetEditValueFromEditor(value);
        }

        protected override object CoerceEditValue(object value)
        {
            if (value is string s)
            {
                if (string.IsNullOrWhiteSpace(s)) return null;
                if (System.DateTime.TryParse(s, CultureInfo.CurrentCulture, DateTimeStyles.None, out var dt)) return dt;
            }
            return value;
        }

        protected override string FormatDisplayText(object value)
        {
            if (value is DateTime dt && string.IsNullOrEmpty(DisplayFormatString))
            {
                var mask = !string.IsNullOrEmpty(Mask) ? Mask : "d";
                try { return dt.ToString(mask, CultureInfo.CurrentCulture); } catch (FormatException) { }
            }
            return base.FormatDisplayText(value);
        }

        protected override void OnEditValueApplied(object oldValue, object newValue)
        {
            base.OnEditValueApplied(oldValue, newValue);
            SetCurrentValue(DateTimeProperty, newValue is DateTime dt ? dt : (newValue is DateTimeOffset dto ? dto.DateTime : System.DateTime.MinValue));
        }
    }

    public partial class MemoEdit : PopupBaseEdit
    {
        public static readonly DependencyProperty ShowIconProperty = DependencyProperty.Register(nameof(ShowIcon), typeof(bool), typeof(MemoEdit), new FrameworkPropertyMetadata(true));
        public static readonly DependencyProperty MemoTextWrappingProperty = DependencyProperty.Register(nameof(MemoTextWrapping), typeof(TextWrapping), typeof(MemoEdit), new FrameworkPropertyMetadata(TextWrapping.Wrap));
        public static readonly DependencyProperty MemoAcceptsReturnProperty = DependencyProperty.Register(nameof(MemoAcceptsReturn), typeof(bool), typeof(MemoEdit), new FrameworkPropertyMetadata(true));
        public bool ShowIcon { get => (bool)GetValue(ShowIconProperty); set => SetValue(ShowIconProperty, value); }
        public TextWrapping MemoTextWrapping { get => (TextWrapping)GetValue(MemoTextWrappingProperty); set => SetValue(MemoTextWrappingProperty, value); }
        public bool MemoAcceptsReturn { get => (bool)GetValue(MemoAcceptsReturnProperty); set => SetValue(MemoAcceptsReturnProperty, value); }
    }

    public partial class PopupContainerEdit : PopupBaseEdit
    {
        public static readonly DependencyProperty PopupContentProperty = DependencyProperty.Register(nameof(PopupContent), typeof(object), typeof(PopupContainerEdit), new FrameworkPropertyMetadata(null));
        public object PopupContent { get => GetValue(PopupContentProperty); set => SetValue(PopupContentProperty, value); }
    }
}
