// Stand-in for DevExpress WPF editors (not served by any registry here): how each editor is shown and takes input,
// with plain WPF controls and no theming. An editor's template is a border that receives its content: a TextBox
// bound to Text (text, spin, button and popup editors, with their buttons and drop-down), a PasswordBox, a CheckBox,
// a DatePicker, an Image, a ListBox. Their input goes to the editor's own properties (Text, IsChecked, EditValue,
// SelectedItem ...), so EditValue (two-way) and EditValueChanging/EditValueChanged follow what the user types or picks.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;

namespace DevExpress.Xpf.Editors
{
    public partial class BaseEdit
    {
        internal const string ContentPartName = "PART_Content";

        static BaseEdit()
        {
            // No theme: the template is a border that receives the editor's content (CreateEditorContent).
            DefaultStyleKeyProperty.OverrideMetadata(typeof(BaseEdit), new FrameworkPropertyMetadata(typeof(BaseEdit)));
            TemplateProperty.OverrideMetadata(typeof(BaseEdit), new FrameworkPropertyMetadata(CreateHostTemplate(typeof(BaseEdit))));
            // Tab goes straight to the inner control.
            IsTabStopProperty.OverrideMetadata(typeof(BaseEdit), new FrameworkPropertyMetadata(false));
        }

        internal static ControlTemplate CreateHostTemplate(Type owner)
        {
            var border = new FrameworkElementFactory(typeof(Border), ContentPartName);
            border.SetValue(Border.BackgroundProperty, new TemplateBindingExtension(BackgroundProperty));
            border.SetValue(Border.BorderBrushProperty, new TemplateBindingExtension(BorderBrushProperty));
            border.SetValue(Border.BorderThicknessProperty, new TemplateBindingExtension(BorderThicknessProperty));
            border.SetValue(Border.PaddingProperty, new TemplateBindingExtension(PaddingProperty));
            return new ControlTemplate(owner) { VisualTree = border };
        }

        private Border contentHost;

        /// <summary>The inner control that takes the keyboard (a TextBox, a CheckBox ...).</summary>
        internal UIElement FocusTarget { get; set; }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            if (contentHost != null) contentHost.Child = null;
            contentHost = GetTemplateChild(ContentPartName) as Border;
            RebuildContent();
        }

        /// <summary>Makes the editor's content again (after a change of what it is made from).</summary>
        internal void RebuildContent()
        {
            if (contentHost == null) return;
            bool focused = IsKeyboardFocusWithin;
            contentHost.Child = null;
            FocusTarget = null;
            contentHost.Child = CreateEditorContent();
            if (focused) FocusTarget?.Focus();
        }

        internal bool HasContent => contentHost?.Child != null;

        /// <summary>The plain WPF control(s) that show and edit the value.</summary>
        internal virtual FrameworkElement CreateEditorContent() => null;

        /// <summary>Focus given to the editor (editor.Focus()) goes on to its inner control.</summary>
        protected override void OnGotKeyboardFocus(KeyboardFocusChangedEventArgs e)
        {
            base.OnGotKeyboardFocus(e);
            if (ReferenceEquals(e.NewFocus, this) && FocusTarget != null && FocusTarget.Focusable) FocusTarget.Focus();
        }

        /// <summary>A one-way binding of an inner control's property to one of the editor's.</summary>
        internal void BindTo(DependencyObject target, DependencyProperty targetProperty, DependencyProperty sourceProperty, IValueConverter converter = null)
            => BindingOperations.SetBinding(target, targetProperty, new Binding { Source = this, Path = new PropertyPath(sourceProperty), Mode = BindingMode.OneWay, Converter = converter });

        internal static readonly IValueConverter Not = new NotConverter();

        private sealed class NotConverter : IValueConverter
        {
            public object Convert(object value, Type targetType, object parameter, CultureInfo culture) => !(value is bool b && b);
            public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) => !(value is bool b && b);
        }
    }

    public partial class TextEditBase
    {
        internal override FrameworkElement CreateEditorContent() => CreateTextBox();

        /// <summary>How typed text reaches Text: at once (text editors) or when the input is done (list editors).</summary>
        internal virtual UpdateSourceTrigger TextUpdateTrigger => UpdateSourceTrigger.PropertyChanged;

        /// <summary>A TextBox bound two-way to Text, with the editor's text options; on leaving it shows the formatted value.</summary>
        internal TextBox CreateTextBox()
        {
            var box = new TextBox();
            box.SetBinding(TextBox.TextProperty, new Binding(nameof(Text)) { Source = this, Mode = BindingMode.TwoWay, UpdateSourceTrigger = TextUpdateTrigger });
            BindTo(box, TextBoxBase.IsReadOnlyProperty, IsReadOnlyProperty);
            BindTo(box, TextBox.TextWrappingProperty, TextWrappingProperty);
            BindTo(box, TextBoxBase.AcceptsReturnProperty, AcceptsReturnProperty);
            BindTo(box, TextBox.TextAlignmentProperty, TextAlignmentProperty);
            BindTo(box, TextBox.MaxLengthProperty, MaxLengthProperty);
            BindTo(box, TextBox.CharacterCasingProperty, CharacterCasingProperty);
            BindTo(box, ScrollViewer.VerticalScrollBarVisibilityProperty, VerticalScrollBarVisibilityProperty);
            BindTo(box, ScrollViewer.HorizontalScrollBarVisibilityProperty, HorizontalScrollBarVisibilityProperty);
            BindTo(box, HorizontalContentAlignmentProperty, HorizontalContentAlignmentProperty);
            BindTo(box, VerticalContentAlignmentProperty, VerticalContentAlignmentProperty);
            box.LostKeyboardFocus += (s, e) => OnTextBoxLostFocus(box);
            FocusTarget = box;
            return box;
        }

        internal virtual void OnTextBoxLostFocus(TextBox box) => SyncTextFromEditValue();
    }

    public partial class PasswordBoxEdit
    {
        private PasswordBox passwordBox;

        internal override FrameworkElement CreateEditorContent()
        {
            passwordBox = new PasswordBox { Password = Password ?? string.Empty, PasswordChar = PasswordChar };
            BindTo(passwordBox, HorizontalContentAlignmentProperty, HorizontalContentAlignmentProperty);
            BindTo(passwordBox, VerticalContentAlignmentProperty, VerticalContentAlignmentProperty);
            BindTo(passwordBox, IsEnabledProperty, IsReadOnlyProperty, Not);
            passwordBox.PasswordChanged += (s, e) => SetCurrentValue(PasswordProperty, passwordBox.Password);
            FocusTarget = passwordBox;
            return passwordBox;
        }
    }

    public partial class ButtonEdit
    {
        /// <summary>The text box, then the buttons: the editor's Buttons and its default button(s).</summary>
        internal override FrameworkElement CreateEditorContent()
        {
            var panel = new DockPanel { LastChildFill = true };
            var right = new StackPanel { Orientation = Orientation.Horizontal };
            var left = new StackPanel { Orientation = Orientation.Horizontal };
            DockPanel.SetDock(right, Dock.Right);
            DockPanel.SetDock(left, Dock.Left);
            panel.Children.Add(right);
            panel.Children.Add(left);
            foreach (ButtonInfoBase info in Buttons ?? new ButtonInfoCollection())
                if (info is ButtonInfo button) (button.IsLeft ? left : right).Children.Add(CreateButton(button));
            if (AllowDefaultButton != false)
                foreach (UIElement button in CreateDefaultButtons()) right.Children.Add(button);
            TextBox box = CreateTextBox();
            var readOnly = new MultiBinding { Converter = new TextReadOnlyConverter() };
            readOnly.Bindings.Add(new Binding { Source = this, Path = new PropertyPath(IsReadOnlyProperty) });
            readOnly.Bindings.Add(new Binding { Source = this, Path = new PropertyPath(IsTextEditableProperty) });
            box.SetBinding(TextBoxBase.IsReadOnlyProperty, readOnly);
            BindTo(box, VisibilityProperty, ShowTextProperty, new BooleanToVisibilityConverter());
            panel.Children.Add(box);
            OnContentCreated(panel, box);
            if (!buttonsHooked && Buttons != null)
            {
                buttonsHooked = true;
                Buttons.CollectionChanged += (s, e) => RebuildContent();
            }
            return panel;
        }

        private bool buttonsHooked;

        protected override void OnPropertyChanged(DependencyPropertyChangedEventArgs e)
        {
            base.OnPropertyChanged(e);
            if (e.Property == AllowDefaultButtonProperty && HasContent) RebuildContent();
        }

        /// <summary>Lets a derived editor add to its content (a drop-down).</summary>
        internal virtual void OnContentCreated(DockPanel panel, TextBox box) { }

        /// <summary>The default button: "..." raising DefaultButtonClick.</summary>
        internal virtual IEnumerable<UIElement> CreateDefaultButtons()
        {
            var button = new Button { Content = "…", Focusable = false, MinWidth = 20, Padding = new Thickness(2, 0, 2, 0) };
            button.Click += (s, e) => PerformDefaultButtonClick();
            yield return button;
        }

        private static Button CreateButton(ButtonInfo info)
        {
            var button = new Button { Focusable = false, MinWidth = 20, Padding = new Thickness(2, 0, 2, 0) };
            button.Content = info.Glyph != null ? new Image { Source = info.Glyph, Width = 16, Height = 16 } : info.Content ?? GlyphText(info.GlyphKind);
            button.Click += (s, e) => info.PerformClick();
            return button;
        }

        /// <summary>
        /// Each GlyphKind is shown here as a plain text character on the button, and any kind not
        /// listed falls back to "…"; DevExpress instead draws a themed glyph image for each kind.
        /// </summary>
        private static string GlyphText(GlyphKind kind)
        {
            switch (kind)
            {
                case GlyphKind.Cancel: case GlyphKind.Clear: return "✕";
                case GlyphKind.Down: return "▼";
                case GlyphKind.Up: return "▲";
                case GlyphKind.Left: case GlyphKind.Previous: return "◄";
                case GlyphKind.Right: case GlyphKind.Next: return "►";
                case GlyphKind.First: return "|◄";
                case GlyphKind.Last: return "►|";
                case GlyphKind.NextPage: return "»";
                case GlyphKind.Plus: return "+";
                case GlyphKind.Edit: return "✎";
                case GlyphKind.Search: return "🔍";
                case GlyphKind.Refresh: return "⟳";
                case GlyphKind.Undo: return "↶";
                case GlyphKind.Redo: return "↷";
                default: return "…";
            }
        }

        /// <summary>The text box is read-only when the editor is, or when its text is not editable (IsTextEditable false).</summary>
        private sealed class TextReadOnlyConverter : IMultiValueConverter
        {
            public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
                => (values[0] is bool readOnly && readOnly) || (values[1] is bool editable && !editable);
            public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture) => throw new NotSupportedException();
        }
    }

    public partial class SpinEdit
    {
        /// <summary>The spin buttons (up, down); the arrow keys and the mouse wheel spin too.</summary>
        internal override IEnumerable<UIElement> CreateDefaultButtons()
        {
            var up = new RepeatButton { Content = "▲", Focusable = false, FontSize = 7, Padding = new Thickness(2, 0, 2, 0) };
            var down = new RepeatButton { Content = "▼", Focusable = false, FontSize = 7, Padding = new Thickness(2, 0, 2, 0) };
            up.Click += (s, e) => SpinUp();
            down.Click += (s, e) => SpinDown();
            var buttons = new UniformGrid { Rows = 2, Columns = 1 };
            buttons.Children.Add(up);
            buttons.Children.Add(down);
            yield return buttons;
        }

        internal override void OnContentCreated(DockPanel panel, TextBox box)
        {
            box.PreviewKeyDown += (s, e) =>
            {
                if (e.Handled || box.IsReadOnly) return;
                if (e.Key == Key.Up) { SpinUp(); e.Handled = true; }
                else if (e.Key == Key.Down) { SpinDown(); e.Handled = true; }
            };
            box.PreviewMouseWheel += (s, e) =>
            {
                if (!AllowSpinOnMouseWheel || !box.IsKeyboardFocusWithin || box.IsReadOnly) return;
                if (e.Delta > 0) SpinUp(); else SpinDown();
                e.Handled = true;
            };
        }
    }

    public partial class PopupBaseEdit
    {
        private Popup popup;
        private ToggleButton dropDown;
        private TextBox popupTextBox;
        private bool popupHandlersAdded;

        /// <summary>The default button opens the drop-down.</summary>
        internal override IEnumerable<UIElement> CreateDefaultButtons()
        {
            dropDown = new ToggleButton { Content = "▼", Focusable = false, MinWidth = 18, FontSize = 8 };
            dropDown.SetBinding(ToggleButton.IsCheckedProperty, new Binding(nameof(IsPopupOpen)) { Source = this, Mode = BindingMode.TwoWay });
            BindTo(dropDown, IsEnabledProperty, IsReadOnlyProperty, Not);
            yield return dropDown;
        }

        internal override void OnContentCreated(DockPanel panel, TextBox box)
        {
            popupTextBox = box;
            popup = new Popup { StaysOpen = false, Placement = PlacementMode.Bottom, PlacementTarget = panel };
            popup.SetBinding(Popup.IsOpenProperty, new Binding(nameof(IsPopupOpen)) { Source = this, Mode = BindingMode.TwoWay });
            popup.Opened += (s, e) =>
            {
                popup.MinWidth = panel.ActualWidth;
                if (dropDown != null) dropDown.IsHitTestVisible = false;
            };
            popup.Closed += (s, e) => { if (dropDown != null) dropDown.IsHitTestVisible = true; };
            DockPanel.SetDock(popup, Dock.Right);
            panel.Children.Insert(0, popup);
            // A text that cannot be typed into opens the drop-down when clicked.
            box.PreviewMouseLeftButtonDown += (s, e) =>
            {
                if (!box.IsReadOnly || IsReadOnly) return;
                box.Focus();
                SetCurrentValue(IsPopupOpenProperty, !IsPopupOpen);
                e.Handled = true;
            };
            panel.PreviewKeyDown += (s, e) =>
            {
                if (IsReadOnly) return;
                if (e.Key == Key.F4 || (e.SystemKey == Key.Down && Keyboard.Modifiers == ModifierKeys.Alt)) { SetCurrentValue(IsPopupOpenProperty, !IsPopupOpen); e.Handled = true; }
                else if (e.Key == Key.Escape && IsPopupOpen) { CancelPopup(); e.Handled = true; }
                else if (e.Key == Key.Enter && IsPopupOpen) { OnPopupEnter(); e.Handled = true; }
            };
            if (popupHandlersAdded) return;
            popupHandlersAdded = true;
            AddHandler(PopupOpenedEvent, new RoutedEventHandler((s, e) =>
            {
                if (!ReferenceEquals(e.OriginalSource, this) || popup == null) return;
                if (popup.Child == null) popup.Child = CreatePopupContent();
                RefreshPopupContent();
            }));
            AddHandler(PopupClosedEvent, new ClosePopupEventHandler((s, e) =>
            {
                if (ReferenceEquals(e.OriginalSource, this) && IsKeyboardFocusWithin) popupTextBox?.Focus();
            }));
        }

        internal TextBox PopupTextBox => popupTextBox;

        /// <summary>What the drop-down shows: PopupContentTemplate, when set.</summary>
        internal virtual FrameworkElement CreatePopupContent()
        {
            if (PopupContentTemplate == null) return null;
            var content = new Control { Focusable = false };
            BindTo(content, TemplateProperty, PopupContentTemplateProperty);
            content.Loaded += (s, e) => OnPopupContentCreated(content);
            return content;
        }

        /// <summary>Called once the drop-down's template content is made (a derived editor may wire its parts).</summary>
        protected virtual void OnPopupContentCreated(FrameworkElement content) { }

        /// <summary>Brings the drop-down's content in line with the editor before it shows.</summary>
        internal virtual void RefreshPopupContent() { }

        /// <summary>Enter while the drop-down is open: closes it.</summary>
        internal virtual void OnPopupEnter() => ClosePopup();

        /// <summary>The drop-down's content is made again when its template changes.</summary>
        protected override void OnPropertyChanged(DependencyPropertyChangedEventArgs e)
        {
            base.OnPropertyChanged(e);
            if (popup != null && e.Property == PopupContentTemplateProperty) popup.Child = null;
        }
    }

    public partial class DateEdit
    {
        /// <summary>A DatePicker bound two-way to EditValue (a picked date keeps the time of day the value had).</summary>
        internal override FrameworkElement CreateEditorContent()
        {
            // Here DateEdit is a plain WPF DatePicker, so it has no masked text box and no popup
            // of its own. In DevExpress, DateEdit is a popup editor: a text box with a calendar
            // drop-down.
            var picker = new DatePicker();
            picker.SetBinding(DatePicker.SelectedDateProperty, new Binding(nameof(EditValue)) { Source = this, Mode = BindingMode.TwoWay, Converter = new DateValueConverter(this) });
            BindTo(picker, IsEnabledProperty, IsReadOnlyProperty, Not);
            BindTo(picker, HorizontalContentAlignmentProperty, HorizontalContentAlignmentProperty);
            BindTo(picker, VerticalContentAlignmentProperty, VerticalContentAlignmentProperty);
            FocusTarget = picker;
            return picker;
        }

        private sealed class DateValueConverter : IValueConverter
        {
            private readonly DateEdit editor;
            public DateValueConverter(DateEdit editor) { this.editor = editor; }

            public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
            {
                switch (value)
                {
                    case DateTime date: return date;
                    case DateTimeOffset offset: return offset.DateTime;
                    case string text when System.DateTime.TryParse(text, CultureInfo.CurrentCulture, DateTimeStyles.None, out DateTime parsed): return parsed;
                    default: return null;
                }
            }

            public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
            {
                if (!(value is DateTime date)) return null;
                return editor.EditValue is DateTime old && date.TimeOfDay == TimeSpan.Zero ? date.Date + old.TimeOfDay : date;
            }
        }
    }

    public partial class MemoEdit
    {
        /// <summary>The drop-down: a multi-line text box bound to Text.</summary>
        internal override FrameworkElement CreatePopupContent()
        {
            if (PopupContentTemplate != null) return base.CreatePopupContent();
            var box = new TextBox { MinHeight = 120, Width = 320 };
            box.SetBinding(TextBox.TextProperty, new Binding(nameof(Text)) { Source = this, Mode = BindingMode.TwoWay, UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged });
            BindTo(box, TextBoxBase.AcceptsReturnProperty, MemoAcceptsReturnProperty);
            BindTo(box, TextBox.TextWrappingProperty, MemoTextWrappingProperty);
            BindTo(box, TextBoxBase.IsReadOnlyProperty, IsReadOnlyProperty);
            box.VerticalScrollBarVisibility = ScrollBarVisibility.Auto;
            return box;
        }

        /// <summary>Enter writes a new line in the memo.</summary>
        internal override void OnPopupEnter() { }
    }

    public partial class PopupContainerEdit
    {
        /// <summary>The drop-down shows PopupContent.</summary>
        internal override FrameworkElement CreatePopupContent()
        {
            if (PopupContentTemplate != null) return base.CreatePopupContent();
            var content = new ContentControl();
            BindTo(content, ContentControl.ContentProperty, PopupContentProperty);
            return content;
        }
    }

    public partial class LookUpEditBase
    {
        private ListBox popupList;
        private bool popupSyncing;

        /// <summary>Typed text is taken when the input is done (Enter, leaving the editor), not at each key.</summary>
        internal override UpdateSourceTrigger TextUpdateTrigger => UpdateSourceTrigger.Explicit;

        internal override void OnContentCreated(DockPanel panel, TextBox box)
        {
            base.OnContentCreated(panel, box);
            box.TextChanged += (s, e) =>
            {
                // Typing filters the list (shown in the drop-down).
                if (!box.IsKeyboardFocusWithin || box.IsReadOnly || box.Text == Text) return;
                if (!IsPopupOpen) SetCurrentValue(IsPopupOpenProperty, true);
                FilterPopupList(box.Text);
            };
            box.PreviewKeyDown += (s, e) =>
            {
                if (e.Key == Key.Enter && !IsPopupOpen && !box.IsReadOnly) CommitTypedText(box);
                // The arrows move through the open list; Enter takes the highlighted item.
                if ((e.Key == Key.Down || e.Key == Key.Up) && IsPopupOpen && popupList != null && !IsMultiSelect && popupList.Items.Count > 0)
                {
                    popupSyncing = true;
                    try { popupList.SelectedIndex = Math.Max(0, Math.Min(popupList.Items.Count - 1, popupList.SelectedIndex + (e.Key == Key.Down ? 1 : -1))); }
                    finally { popupSyncing = false; }
                    popupList.ScrollIntoView(popupList.SelectedItem);
                    e.Handled = true;
                }
            };
        }

        internal override void OnTextBoxLostFocus(TextBox box)
        {
            if (!box.IsReadOnly && !IsPopupOpen) CommitTypedText(box);
            base.OnTextBoxLostFocus(box);
        }

        /// <summary>Typed text: the item whose display text it is; for a list without ValueMember, the text itself
        /// (or what ProcessNewValue makes of it); otherwise the text goes back to the chosen item's.</summary>
        private void CommitTypedText(TextBox box)
        {
            string text = box.Text ?? string.Empty;
            if (text == (Text ?? string.Empty)) return;
            object item = GetItemsList().FirstOrDefault(i => string.Equals(Convert.ToString(GetDisplayValue(i)), text, StringComparison.CurrentCultureIgnoreCase));
            if (item != null) SetCurrentValue(SelectedItemProperty, item);
            else if (text.Length == 0 || string.IsNullOrEmpty(ValueMember)) box.GetBindingExpression(TextBox.TextProperty)?.UpdateSource();
            box.GetBindingExpression(TextBox.TextProperty)?.UpdateTarget();
        }

        /// <summary>The list of items (one or several chosen, with StyleSettings for several), or PopupContentTemplate when set.</summary>
        internal override FrameworkElement CreatePopupContent()
        {
            if (PopupContentTemplate != null) return base.CreatePopupContent();
            popupList = CreatePopupList();
            popupList.MaxHeight = double.IsInfinity(PopupMaxHeight) ? 320 : PopupMaxHeight;
            popupList.BorderThickness = new Thickness(0);
            popupList.SelectionChanged += OnPopupListSelectionChanged;
            popupList.PreviewMouseLeftButtonUp += (s, e) =>
            {
                if (!IsMultiSelect && ItemsControl.ContainerFromElement(popupList, e.OriginalSource as DependencyObject) is ListBoxItem) ClosePopup();
            };
            return popupList;
        }

        /// <summary>The list of the drop-down (a derived editor may show its items in columns).</summary>
        internal virtual ListBox CreatePopupList() => new ListBox();

        /// <summary>Lets a derived editor lay out how the drop-down's list shows its items.</summary>
        internal virtual void PreparePopupList(ListBox list) { }

        /// <summary>With several picks, each row shows a tick box that follows the row's selection (a click on the row ticks it).</summary>
        private static readonly Style CheckedItemStyle = CreateCheckedItemStyle();

        private static Style CreateCheckedItemStyle()
        {
            var border = new FrameworkElementFactory(typeof(Border));
            border.SetValue(Border.BackgroundProperty, new TemplateBindingExtension(BackgroundProperty));
            border.SetValue(Border.PaddingProperty, new Thickness(2, 1, 2, 1));
            var panel = new FrameworkElementFactory(typeof(DockPanel));
            panel.AppendChild(CreateTickBox(typeof(ListBoxItem)));
            panel.AppendChild(new FrameworkElementFactory(typeof(ContentPresenter)));
            border.AppendChild(panel);
            var style = new Style(typeof(ListBoxItem));
            style.Setters.Add(new Setter(TemplateProperty, new ControlTemplate(typeof(ListBoxItem)) { VisualTree = border }));
            style.Setters.Add(new Setter(BackgroundProperty, Brushes.Transparent));
            return style;
        }

        /// <summary>A check box showing whether the row (the ListBoxItem or ListViewItem around it) is selected; clicks go to the row.</summary>
        internal static FrameworkElementFactory CreateTickBox(Type rowType)
        {
            var box = new FrameworkElementFactory(typeof(CheckBox));
            box.SetBinding(ToggleButton.IsCheckedProperty, new Binding(nameof(ListBoxItem.IsSelected)) { RelativeSource = new RelativeSource(RelativeSourceMode.FindAncestor, rowType, 1), Mode = BindingMode.OneWay });
            box.SetValue(IsHitTestVisibleProperty, false);
            box.SetValue(FocusableProperty, false);
            box.SetValue(VerticalAlignmentProperty, VerticalAlignment.Center);
            box.SetValue(MarginProperty, new Thickness(0, 0, 4, 0));
            return box;
        }

        internal override void RefreshPopupContent()
        {
            if (popupList == null) return;
            popupSyncing = true;
            try
            {
                popupList.ItemTemplate = null;
                popupList.DisplayMemberPath = null;
                if (ItemTemplate != null) popupList.ItemTemplate = ItemTemplate;
                else popupList.DisplayMemberPath = DisplayMember;
                popupList.SelectionMode = IsMultiSelect ? SelectionMode.Multiple : SelectionMode.Single;
                popupList.ItemContainerStyle = IsMultiSelect ? CheckedItemStyle : null;
                PreparePopupList(popupList);
                popupList.ItemsSource = GetItemsList();
                if (IsMultiSelect) foreach (object item in SelectedItems) popupList.SelectedItems.Add(item);
                else popupList.SelectedItem = SelectedItem;
                if (popupList.SelectedItem != null) popupList.ScrollIntoView(popupList.SelectedItem);
            }
            finally { popupSyncing = false; }
        }

        private void FilterPopupList(string text)
        {
            if (popupList == null) return;
            popupList.Items.Filter = string.IsNullOrEmpty(text) ? null
                : new Predicate<object>(i => (Convert.ToString(GetDisplayValue(i)) ?? string.Empty).IndexOf(text, StringComparison.CurrentCultureIgnoreCase) >= 0);
            if (!IsMultiSelect && popupList.Items.Count > 0)
            {
                popupSyncing = true;
                try { popupList.SelectedIndex = 0; } finally { popupSyncing = false; }
            }
        }

        /// <summary>Enter in the drop-down takes the highlighted item.</summary>
        internal override void OnPopupEnter()
        {
            if (popupList != null && !IsMultiSelect && popupList.SelectedItem != null) SetCurrentValue(SelectedItemProperty, popupList.SelectedItem);
            ClosePopup();
            PopupTextBox?.GetBindingExpression(TextBox.TextProperty)?.UpdateTarget();
        }

        private void OnPopupListSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // The list's own selection event goes no further than the editor (it raises SelectedIndexChanged).
            e.Handled = true;
            if (popupSyncing) return;
            if (IsMultiSelect) SetEditValueFromEditor(popupList.SelectedItems.Cast<object>().Select(GetItemValue).ToList());
            else if (popupList.SelectedItem != null) SetCurrentValue(SelectedItemProperty, popupList.SelectedItem);
        }
    }

    public partial class ListBoxEdit
    {
        /// <summary>A ListBox of the items; its selected item is the editor's (and so its EditValue).</summary>
        internal override FrameworkElement CreateEditorContent()
        {
            var list = new ListBox { ItemsSource = ItemsSource is IListSource source ? source.GetList() : ItemsSource as IEnumerable ?? Items };
            BindTo(list, ItemsControl.DisplayMemberPathProperty, DisplayMemberProperty);
            list.SetBinding(Selector.SelectedItemProperty, new Binding(nameof(SelectedItem)) { Source = this, Mode = BindingMode.TwoWay });
            BindTo(list, IsEnabledProperty, IsReadOnlyProperty, Not);
            list.SelectionChanged += (s, e) => { if (ReferenceEquals(e.OriginalSource, list)) e.Handled = true; };
            FocusTarget = list;
            return list;
        }

        protected override void OnPropertyChanged(DependencyPropertyChangedEventArgs e)
        {
            base.OnPropertyChanged(e);
            if (e.Property == ItemsSourceProperty && HasContent) RebuildContent();
        }
    }

    public partial class CheckEdit
    {
        /// <summary>A CheckBox bound two-way to IsChecked (and so to EditValue).</summary>
        internal override FrameworkElement CreateEditorContent()
        {
            var box = new CheckBox();
            box.SetBinding(ToggleButton.IsCheckedProperty, new Binding(nameof(IsChecked)) { Source = this, Mode = BindingMode.TwoWay });
            BindTo(box, ToggleButton.IsThreeStateProperty, IsThreeStateProperty);
            BindTo(box, ContentControl.ContentProperty, ContentProperty);
            BindTo(box, ContentControl.ContentTemplateProperty, ContentTemplateProperty);
            BindTo(box, IsHitTestVisibleProperty, IsReadOnlyProperty, Not);
            BindTo(box, HorizontalContentAlignmentProperty, HorizontalContentAlignmentProperty);
            BindTo(box, VerticalContentAlignmentProperty, VerticalContentAlignmentProperty);
            // The check box's own Checked/Unchecked stop at the editor (it raises its own).
            box.Checked += (s, e) => e.Handled = true;
            box.Unchecked += (s, e) => e.Handled = true;
            box.Indeterminate += (s, e) => e.Handled = true;
            FocusTarget = box;
            return box;
        }
    }

    public partial class ImageEdit
    {
        /// <summary>The Image (Source), with a menu to load, save or clear the picture.</summary>
        internal override FrameworkElement CreateEditorContent()
        {
            if (Image.Parent is Border old) old.Child = null;
            BindTo(Image, Image.StretchProperty, StretchProperty);
            var border = new Border { Child = Image, Background = Brushes.Transparent };
            if (ShowMenu)
            {
                var menu = new ContextMenu();
                menu.Items.Add(CreateMenuItem("Load…", Load, true));
                menu.Items.Add(CreateMenuItem("Save…", Save, false));
                menu.Items.Add(CreateMenuItem("Clear", Clear, true));
                border.ContextMenu = menu;
            }
            return border;
        }

        private MenuItem CreateMenuItem(string header, Action action, bool changesValue)
        {
            var item = new MenuItem { Header = header };
            if (changesValue) BindTo(item, IsEnabledProperty, IsReadOnlyProperty, Not);
            item.Click += (s, e) => action();
            return item;
        }
    }

    public partial class SearchControl
    {
        static SearchControl()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(SearchControl), new FrameworkPropertyMetadata(typeof(SearchControl)));
            // The template is a single TextBox bound to SearchText. DevExpress SearchControl also
            // shows its own buttons, such as find and clear, and these are absent in this stub.
            var box = new FrameworkElementFactory(typeof(TextBox), "PART_Text");
            box.SetBinding(TextBox.TextProperty, new Binding(nameof(SearchText)) { RelativeSource = RelativeSource.TemplatedParent, Mode = BindingMode.TwoWay, UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged });
            TemplateProperty.OverrideMetadata(typeof(SearchControl), new FrameworkPropertyMetadata(new ControlTemplate(typeof(SearchControl)) { VisualTree = box }));
            IsTabStopProperty.OverrideMetadata(typeof(SearchControl), new FrameworkPropertyMetadata(false));
        }

        /// <summary>Focus given to the search control goes on to its text box.</summary>
        protected override void OnGotKeyboardFocus(KeyboardFocusChangedEventArgs e)
        {
            base.OnGotKeyboardFocus(e);
            if (ReferenceEquals(e.NewFocus, this) && GetTemplateChild("PART_Text") is TextBox box) box.Focus();
        }
    }
}
