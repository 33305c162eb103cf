// Stand-in for DevExpress WPF editors (not served by any registry here): text, button, spin and password editors
// that keep Text in line with EditValue, shown with a WPF TextBox / PasswordBox and buttons (EditorTemplates.cs);
// no theming.
using System;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Markup;
using System.Windows.Media;

namespace DevExpress.Xpf.Editors
{
    /// <summary>
    /// A mask here never restricts or reformats what is typed. It only selects numeric or date
    /// parsing in ParseText and supplies the display format. DevExpress masks, by contrast, check
    /// the text as each key is pressed.
    /// </summary>
    public enum MaskType { None, Regular, Numeric, DateTime, TimeSpan }

    public partial class TextEditBase : BaseEdit
    {
        bool syncingText;
        bool textInput;

        public static readonly DependencyProperty TextProperty = DependencyProperty.Register(nameof(Text), typeof(string), typeof(TextEditBase),
            new FrameworkPropertyMetadata(string.Empty, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, (d, e) => ((TextEditBase)d).OnTextChanged((string)e.OldValue, (string)e.NewValue)));
        public static readonly DependencyProperty MaskProperty = DependencyProperty.Register(nameof(Mask), typeof(string), typeof(TextEditBase), new FrameworkPropertyMetadata(string.Empty));
        public static readonly DependencyProperty MaskTypeProperty = DependencyProperty.Register(nameof(MaskType), typeof(MaskType), typeof(TextEditBase), new FrameworkPropertyMetadata(MaskType.None));
        public static readonly DependencyProperty MaskUseAsDisplayFormatProperty = DependencyProperty.Register(nameof(MaskUseAsDisplayFormat), typeof(bool), typeof(TextEditBase), new FrameworkPropertyMetadata(false));
        public static readonly DependencyProperty TextWrappingProperty = DependencyProperty.Register(nameof(TextWrapping), typeof(TextWrapping), typeof(TextEditBase), new FrameworkPropertyMetadata(TextWrapping.NoWrap));
        public static readonly DependencyProperty AcceptsReturnProperty = DependencyProperty.Register(nameof(AcceptsReturn), typeof(bool), typeof(TextEditBase), new FrameworkPropertyMetadata(false));
        public static readonly DependencyProperty TextAlignmentProperty = DependencyProperty.Register(nameof(TextAlignment), typeof(TextAlignment), typeof(TextEditBase), new FrameworkPropertyMetadata(TextAlignment.Left));
        public static readonly DependencyProperty VerticalScrollBarVisibilityProperty = DependencyProperty.Register(nameof(VerticalScrollBarVisibility), typeof(ScrollBarVisibility), typeof(TextEditBase), new FrameworkPropertyMetadata(ScrollBarVisibility.Hidden));
        public static readonly DependencyProperty HorizontalScrollBarVisibilityProperty = DependencyProperty.Register(nameof(HorizontalScrollBarVisibility), typeof(ScrollBarVisibility), typeof(TextEditBase), new FrameworkPropertyMetadata(ScrollBarVisibility.Hidden));
        public static readonly DependencyProperty MaxLengthProperty = DependencyProperty.Register(nameof(MaxLength), typeof(int), typeof(TextEditBase), new FrameworkPropertyMetadata(0));
        public static readonly DependencyProperty SelectAllOnGotFocusProperty = DependencyProperty.Register(nameof(SelectAllOnGotFocus), typeof(bool), typeof(TextEditBase), new FrameworkPropertyMetadata(true));
        public static readonly DependencyProperty SelectAllOnMouseUpProperty = DependencyProperty.Register(nameof(SelectAllOnMouseUp), typeof(bool), typeof(TextEditBase), new FrameworkPropertyMetadata(false));
        public static readonly DependencyProperty CharacterCasingProperty = DependencyProperty.Register(nameof(CharacterCasing), typeof(CharacterCasing), typeof(TextEditBase), new FrameworkPropertyMetadata(CharacterCasing.Normal));

        public string Text { get => (string)GetValue(TextProperty); set => SetValue(TextProperty, value); }
        public string Mask { get => (string)GetValue(MaskProperty); set => SetValue(MaskProperty, value); }
        public MaskType MaskType { get => (MaskType)GetValue(MaskTypeProperty); set => SetValue(MaskTypeProperty, value); }
        public bool MaskUseAsDisplayFormat { get => (bool)GetValue(MaskUseAsDisplayFormatProperty); set => SetValue(MaskUseAsDisplayFormatProperty, value); }
        public TextWrapping TextWrapping { get => (TextWrapping)GetValue(TextWrappingProperty); set => SetValue(TextWrappingProperty, value); }
        public bool AcceptsReturn { get => (bool)GetValue(AcceptsReturnProperty); set => SetValue(AcceptsReturnProperty, value); }
        public TextAlignment TextAlignment { get => (TextAlignment)GetValue(TextAlignmentProperty); set => SetValue(TextAlignmentProperty, value); }
        public ScrollBarVisibility VerticalScrollBarVisibility { get => (ScrollBarVisibility)GetValue(VerticalScrollBarVisibilityProperty); set => SetValue(VerticalScrollBarVisibilityProperty, value); }
        public ScrollBarVisibility HorizontalScrollBarVisibility { get => (ScrollBarVisibility)GetValue(HorizontalScrollBarVisibilityProperty); set => SetValue(HorizontalScrollBarVisibilityProperty, value); }
        public int MaxLength { get => (int)GetValue(MaxLengthProperty); set => SetValue(MaxLengthProperty, value); }
        public bool SelectAllOnGotFocus { get => (bool)GetValue(SelectAllOnGotFocusProperty); set => SetValue(SelectAllOnGotFocusProperty, value); }
        public bool SelectAllOnMouseUp { get => (bool)GetValue(SelectAllOnMouseUpProperty); set => SetValue(SelectAllOnMouseUpProperty, value); }
        public CharacterCasing CharacterCasing { get => (CharacterCasing)GetValue(CharacterCasingProperty); set => SetValue(CharacterCasingProperty, value); }

        /// <summary>
        /// These are plain stored values that Select and SelectAll set. They are not read back from
        /// the TextBox, and assigning SelectedText changes no text. In DevExpress they follow the
        /// editor's actual text selection.
        /// </summary>
        public int SelectionStart { get; set; }
        public string SelectedText { get; set; }

        public override void SelectAll()
        {
            SelectionStart = 0;
            (FocusTarget as TextBox)?.SelectAll();
        }

        /// <summary>Empties the text (and so the value).</summary>
        public void Clear() => SetCurrentValue(TextProperty, string.Empty);

        protected override void OnGotKeyboardFocus(KeyboardFocusChangedEventArgs e)
        {
            base.OnGotKeyboardFocus(e);
            if (SelectAllOnGotFocus) SelectAll();
        }

        public void Select(int start, int length)
        {
            SelectionStart = start;
            (FocusTarget as TextBox)?.Select(start, length);
        }

        protected override string FormatDisplayText(object value)
        {
            if (value != null && MaskUseAsDisplayFormat && string.IsNullOrEmpty(DisplayFormatString) && !string.IsNullOrEmpty(Mask) && value is IFormattable f)
            {
                try { return f.ToString(Mask, CultureInfo.CurrentCulture); } catch (FormatException) { }
            }
            return base.FormatDisplayText(value);
        }

        protected override void OnEditValueApplied(object oldValue, object newValue)
        {
            base.OnEditValueApplied(oldValue, newValue);
            SyncTextFromEditValue();
        }

        protected override void UpdateDisplayText() => SyncTextFromEditValue();

        void SyncTextFromEditValue()
        {
            // While the user types, the text stays as typed (it is formatted again when the editor loses focus).
            if (syncingText || textInput) return;
            syncingText = true;
            try { SetCurrentValue(TextProperty, EditValue == null ? string.Empty : FormatDisplayText(EditValue)); }
            finally { syncingText = false; }
        }

        protected virtual void OnTextChanged(string oldText, string newText)
        {
            if (syncingText || IsUpdatingEditValue) return;
            textInput = true;
            try { SetEditValueFromEditor(ParseText(newText)); }
            finally { textInput = false; }
        }

        /// <summary>Turns typed text into an edit value (a number when the mask is numeric).</summary>
        protected virtual object ParseText(string text)
        {
            if (MaskType == MaskType.Numeric)
            {
                if (string.IsNullOrWhiteSpace(text)) return AllowNullInput ? null : (object)0m;
                if (decimal.TryParse(text, NumberStyles.Any, CultureInfo.CurrentCulture, out var d)) return d;
            }
            if (MaskType == MaskType.DateTime && DateTime.TryParse(text, CultureInfo.CurrentCulture, DateTimeStyles.None, out var dt)) return dt;
            return text;
        }
    }

    public class TextEdit : TextEditBase
    {
        public static readonly DependencyProperty AutoHighlightProperty = DependencyProperty.Register(nameof(AutoHighlight), typeof(bool), typeof(TextEdit), new FrameworkPropertyMetadata(false));
        public bool AutoHighlight { get => (bool)GetValue(AutoHighlightProperty); set => SetValue(AutoHighlightProperty, value); }
    }

    public partial class PasswordBoxEdit : TextEditBase
    {
        public static readonly DependencyProperty PasswordProperty = DependencyProperty.Register(nameof(Password), typeof(string), typeof(PasswordBoxEdit),
            new FrameworkPropertyMetadata(string.Empty, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, (d, e) => ((PasswordBoxEdit)d).OnPasswordChanged((string)e.NewValue)));
        public static readonly DependencyProperty PasswordCharProperty = DependencyProperty.Register(nameof(PasswordChar), typeof(char), typeof(PasswordBoxEdit), new FrameworkPropertyMetadata('●'));

        public string Password { get => (string)GetValue(PasswordProperty); set => SetValue(PasswordProperty, value); }
        public char PasswordChar { get => (char)GetValue(PasswordCharProperty); set => SetValue(PasswordCharProperty, value); }

        void OnPasswordChanged(string password)
        {
            if (passwordBox != null && passwordBox.Password != password) passwordBox.Password = password;
            if (!Equals(EditValue as string, password)) SetEditValueFromEditor(password);
        }

        protected override void OnEditValueApplied(object oldValue, object newValue)
        {
            base.OnEditValueApplied(oldValue, newValue);
            SetCurrentValue(PasswordProperty, newValue as string ?? newValue?.ToString() ?? string.Empty);
        }
    }

    public enum GlyphKind { None, User, Custom, Cancel, Down, Edit, Left, Plus, Redo, Refresh, Right, Search, Undo, Up, Regular, Last, Next, NextPage, Previous, First, Clear }

    /// <summary>Base of the buttons shown in a ButtonEdit.</summary>
    public abstract class ButtonInfoBase : FrameworkContentElement
    {
        public static readonly DependencyProperty IsLeftProperty = DependencyProperty.Register(nameof(IsLeft), typeof(bool), typeof(ButtonInfoBase), new FrameworkPropertyMetadata(false));
        public bool IsLeft { get => (bool)GetValue(IsLeftProperty); set => SetValue(IsLeftProperty, value); }
        public ButtonEdit Owner { get; internal set; }
    }

    public class ButtonInfo : ButtonInfoBase, ICommandSource
    {
        public static readonly DependencyProperty ContentProperty = DependencyProperty.Register(nameof(Content), typeof(object), typeof(ButtonInfo), new FrameworkPropertyMetadata(null));
        public static readonly DependencyProperty GlyphKindProperty = DependencyProperty.Register(nameof(GlyphKind), typeof(GlyphKind), typeof(ButtonInfo), new FrameworkPropertyMetadata(GlyphKind.Regular));
        public static readonly DependencyProperty GlyphProperty = DependencyProperty.Register(nameof(Glyph), typeof(ImageSource), typeof(ButtonInfo), new FrameworkPropertyMetadata(null));
        public static readonly DependencyProperty CommandProperty = DependencyProperty.Register(nameof(Command), typeof(ICommand), typeof(ButtonInfo), new FrameworkPropertyMetadata(null));
        public static readonly DependencyProperty CommandParameterProperty = DependencyProperty.Register(nameof(CommandParameter), typeof(object), typeof(ButtonInfo), new FrameworkPropertyMetadata(null));
        public static readonly DependencyProperty CommandTargetProperty = DependencyProperty.Register(nameof(CommandTarget), typeof(IInputElement), typeof(ButtonInfo), new FrameworkPropertyMetadata(null));
        public static readonly RoutedEvent ClickEvent = EventManager.RegisterRoutedEvent(nameof(Click), RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(ButtonInfo));

        public object Content { get => GetValue(ContentProperty); set => SetValue(ContentProperty, value); }
        public GlyphKind GlyphKind { get => (GlyphKind)GetValue(GlyphKindProperty); set => SetValue(GlyphKindProperty, value); }
        public ImageSource Glyph { get => (ImageSource)GetValue(GlyphProperty); set => SetValue(GlyphProperty, value); }
        public ICommand Command { get => (ICommand)GetValue(CommandProperty); set => SetValue(CommandProperty, value); }
        public object CommandParameter { get => GetValue(CommandParameterProperty); set => SetValue(CommandParameterProperty, value); }
        public IInputElement CommandTarget { get => (IInputElement)GetValue(CommandTargetProperty); set => SetValue(CommandTargetProperty, value); }

        public event RoutedEventHandler Click { add => AddHandler(ClickEvent, value); remove => RemoveHandler(ClickEvent, value); }

        /// <summary>What a press of the button does: raises Click and runs Command.</summary>
        public void PerformClick()
        {
            RaiseEvent(new RoutedEventArgs(ClickEvent, this));
            var command = Command;
            if (command is RoutedCommand routed) { if (routed.CanExecute(CommandParameter, CommandTarget)) routed.Execute(CommandParameter, CommandTarget); }
            else if (command != null && command.CanExecute(CommandParameter)) command.Execute(CommandParameter);
        }
    }

    public class ButtonInfoCollection : ObservableCollection<ButtonInfoBase>
    {
        readonly ButtonEdit owner;
        public ButtonInfoCollection() { }
        public ButtonInfoCollection(ButtonEdit owner) { this.owner = owner; }
        protected override void InsertItem(int index, ButtonInfoBase item)
        {
            if (item != null) item.Owner = owner;
            base.InsertItem(index, item);
        }
    }

    [ContentProperty("Buttons")]
    public partial class ButtonEdit : TextEdit
    {
        public static readonly DependencyProperty AllowDefaultButtonProperty = DependencyProperty.Register(nameof(AllowDefaultButton), typeof(bool?), typeof(ButtonEdit), new FrameworkPropertyMetadata(null));
        public static readonly DependencyProperty IsTextEditableProperty = DependencyProperty.Register(nameof(IsTextEditable), typeof(bool?), typeof(ButtonEdit), new FrameworkPropertyMetadata(null));
        public static readonly DependencyProperty ShowTextProperty = DependencyProperty.Register(nameof(ShowText), typeof(bool), typeof(ButtonEdit), new FrameworkPropertyMetadata(true));
        public static readonly RoutedEvent DefaultButtonClickEvent = EventManager.RegisterRoutedEvent(nameof(DefaultButtonClick), RoutingStrategy.Direct, typeof(RoutedEventHandler), typeof(ButtonEdit));

        public ButtonEdit() { Buttons = new ButtonInfoCollection(this); }

        public ButtonInfoCollection Buttons { get; set; }
        public bool? AllowDefaultButton { get => (bool?)GetValue(AllowDefaultButtonProperty); set => SetValue(AllowDefaultButtonProperty, value); }
        public bool? IsTextEditable { get => (bool?)GetValue(IsTextEditableProperty); set => SetValue(IsTextEditableProperty, value); }
        public bool ShowText { get => (bool)GetValue(ShowTextProperty); set => SetValue(ShowTextProperty, value); }

        public event RoutedEventHandler DefaultButtonClick { add => AddHandler(DefaultButtonClickEvent, value); remove => RemoveHandler(DefaultButtonClickEvent, value); }

        /// <summary>What a press of the default button does.</summary>
        protected virtual void OnDefaultButtonClick() => RaiseEvent(new RoutedEventArgs(DefaultButtonClickEvent, this));

        public void PerformDefaultButtonClick() => OnDefaultButtonClick();
    }

    public partial class SpinEdit : ButtonEdit
    {
        public static readonly DependencyProperty ValueProperty = DependencyProperty.Register(nameof(Value), typeof(decimal), typeof(SpinEdit),
            new FrameworkPropertyMetadata(0m, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, (d, e) => ((SpinEdit)d).OnValueChanged((decimal)e.NewValue)));
        public static readonly DependencyProperty MinValueProperty = DependencyProperty.Register(nameof(MinValue), typeof(decimal?), typeof(SpinEdit), new FrameworkPropertyMetadata(null));
        public static readonly DependencyProperty MaxValueProperty = DependencyProperty.Register(nameof(MaxValue), typeof(decimal?), typeof(SpinEdit), new FrameworkPropertyMetadata(null));
        public static readonly DependencyProperty IncrementProperty = DependencyProperty.Register(nameof(Increment), typeof(decimal), typeof(SpinEdit), new FrameworkPropertyMetadata(1m));
        public static readonly DependencyProperty IsFloatValueProperty = DependencyProperty.Register(nameof(IsFloatValue), typeof(bool), typeof(SpinEdit), new FrameworkPropertyMetadata(true));
        public static readonly DependencyProperty AllowSpinProperty = DependencyProperty.Register(nameof(AllowSpin), typeof(bool), typeof(SpinEdit), new FrameworkPropertyMetadata(true));
        public static readonly DependencyProperty AllowSpinOnMouseWheelProperty = DependencyProperty.Register(nameof(AllowSpinOnMouseWheel), typeof(bool), typeof(SpinEdit), new FrameworkPropertyMetadata(true));

        public SpinEdit() { MaskType = MaskType.Numeric; }

        public decimal Value { get => (decimal)GetValue(ValueProperty); set => SetValue(ValueProperty, value); }
        public decimal? MinValue { get => (decimal?)GetValue(MinValueProperty); set => SetValue(MinValueProperty, value); }
        public decimal? MaxValue { get => (decimal?)GetValue(MaxValueProperty); set => SetValue(MaxValueProperty, value); }
        public decimal Increment { get => (decimal)GetValue(IncrementProperty); set => SetValue(IncrementProperty, value); }
        public bool IsFloatValue { get => (bool)GetValue(IsFloatValueProperty); set => SetValue(IsFloatValueProperty, value); }
        public bool AllowSpin { get => (bool)GetValue(AllowSpinProperty); set => SetValue(AllowSpinProperty, value); }
        public bool AllowSpinOnMouseWheel { get => (bool)GetValue(AllowSpinOnMouseWheelProperty); set => SetValue(AllowSpinOnMouseWheelProperty, value); }

        void OnValueChanged(decimal value)
        {
            if (IsUpdatingEditValue) return;
            SetEditValueFromEditor(Clamp(value));
        }

        decimal Clamp(decimal value)
        {
            if (MinValue.HasValue && value < MinValue.Value) value = MinValue.Value;
            if (MaxValue.HasValue && value > MaxValue.Value) value = MaxValue.Value;
            return IsFloatValue ? value : decimal.Truncate(value);
        }

        protected override void OnEditValueApplied(object oldValue, object newValue)
        {
            base.OnEditValueApplied(oldValue, newValue);
            decimal value = 0m;
            if (newValue != null && !(newValue is string s && string.IsNullOrWhiteSpace(s)))
            {
                try { value = Convert.ToDecimal(newValue, CultureInfo.CurrentCulture); } catch (FormatException) { } catch (InvalidCastException) { } catch (OverflowException) { }
            }
            SetCurrentValue(ValueProperty, value);
        }

        public void SpinUp() { if (AllowSpin && !IsReadOnly) SetCurrentValue(ValueProperty, Clamp(Value + Increment)); }
        public void SpinDown() { if (AllowSpin && !IsReadOnly) SetCurrentValue(ValueProperty, Clamp(Value - Increment)); }
    }
}
