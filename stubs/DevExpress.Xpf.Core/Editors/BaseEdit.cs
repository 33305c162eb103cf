// Stand-in for DevExpress WPF editors (not served by any registry here): plain controls that keep an EditValue
// and raise EditValueChanging/EditValueChanged when it changes; each shows its value in a plain WPF control
// (EditorTemplates.cs); no theming.
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;

namespace DevExpress.Xpf.Editors
{
    /// <summary>
    /// Editors keep their value in the EditValue dependency property, and a change first raises
    /// EditValueChanging; when a handler sets IsCancel, the old value is put back with
    /// SetCurrentValue while updatingValue is set, so the callback that the revert triggers returns
    /// at once and EditValueChanged is not raised for it. An accepted change calls
    /// OnEditValueApplied, where derived editors bring their own properties in line with EditValue.
    /// That call also runs under updatingValue, so any SetEditValueFromEditor call made from there
    /// is dropped, and only then is EditValueChanged raised. Display text comes from
    /// FormatDisplayText: NullText (or empty) for null, otherwise DisplayFormatString used as a
    /// composite format when it holds a brace or as an IFormattable format, falling back to
    /// ToString when formatting throws.
    /// </summary>
    public delegate void EditValueChangedEventHandler(object sender, EditValueChangedEventArgs e);
    public delegate void EditValueChangingEventHandler(object sender, EditValueChangingEventArgs e);

    public class EditValueChangedEventArgs : RoutedEventArgs
    {
        public EditValueChangedEventArgs(object oldValue, object newValue) : this(BaseEdit.EditValueChangedEvent, oldValue, newValue) { }
        public EditValueChangedEventArgs(RoutedEvent routedEvent, object oldValue, object newValue) : base(routedEvent)
        {
            OldValue = oldValue;
            NewValue = newValue;
        }
        public object OldValue { get; private set; }
        public object NewValue { get; private set; }
    }

    public class EditValueChangingEventArgs : EditValueChangedEventArgs
    {
        public EditValueChangingEventArgs(object oldValue, object newValue) : base(BaseEdit.EditValueChangingEvent, oldValue, newValue) { }
        public bool IsCancel { get; set; }
    }

    public enum ValidationErrorType { Critical, Warning, Information }

    public class ValidationEventArgs : RoutedEventArgs
    {
        public ValidationEventArgs(RoutedEvent routedEvent, object source, object value, System.Globalization.CultureInfo culture) : base(routedEvent, source)
        {
            Value = value;
            Culture = culture;
            IsValid = true;
        }
        public object Value { get; private set; }
        public System.Globalization.CultureInfo Culture { get; private set; }
        public bool IsValid { get; set; }
        public object ErrorContent { get; set; }
        public ValidationErrorType ErrorType { get; set; }
    }

    public enum EditMode { Standalone, InplaceActive, InplaceInactive }

    /// <summary>Base of the editors: keeps EditValue and raises its change events.</summary>
    public partial class BaseEdit : Control
    {
        bool updatingValue;

        public static readonly DependencyProperty EditValueProperty = DependencyProperty.Register(nameof(EditValue), typeof(object), typeof(BaseEdit),
            new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, (d, e) => ((BaseEdit)d).OnEditValueChanged(e.OldValue, e.NewValue), (d, v) => ((BaseEdit)d).CoerceEditValue(v)));
        public static readonly DependencyProperty IsReadOnlyProperty = DependencyProperty.Register(nameof(IsReadOnly), typeof(bool), typeof(BaseEdit), new FrameworkPropertyMetadata(false));
        public static readonly DependencyProperty DisplayFormatStringProperty = DependencyProperty.Register(nameof(DisplayFormatString), typeof(string), typeof(BaseEdit), new FrameworkPropertyMetadata(null, (d, e) => ((BaseEdit)d).UpdateDisplayText()));
        public static readonly DependencyProperty NullTextProperty = DependencyProperty.Register(nameof(NullText), typeof(string), typeof(BaseEdit), new FrameworkPropertyMetadata(null));
        public static readonly DependencyProperty ShowNullTextForEmptyValueProperty = DependencyProperty.Register(nameof(ShowNullTextForEmptyValue), typeof(bool), typeof(BaseEdit), new FrameworkPropertyMetadata(false));
        public static readonly DependencyProperty AllowNullInputProperty = DependencyProperty.Register(nameof(AllowNullInput), typeof(bool), typeof(BaseEdit), new FrameworkPropertyMetadata(true));
        public static readonly DependencyProperty NullValueProperty = DependencyProperty.Register(nameof(NullValue), typeof(object), typeof(BaseEdit), new FrameworkPropertyMetadata(null));
        public static readonly DependencyProperty ValidateOnTextInputProperty = DependencyProperty.Register(nameof(ValidateOnTextInput), typeof(bool), typeof(BaseEdit), new FrameworkPropertyMetadata(true));
        public static readonly DependencyProperty ValidateOnEnterKeyPressedProperty = DependencyProperty.Register(nameof(ValidateOnEnterKeyPressed), typeof(bool), typeof(BaseEdit), new FrameworkPropertyMetadata(true));
        /// <summary>
        /// Stored only: OnEditValueChanged raises EditValueChanged at once whatever this holds,
        /// whereas in DevExpress a positive delay postpones the event.
        /// </summary>
        public static readonly DependencyProperty EditValueChangedDelayProperty = DependencyProperty.Register(nameof(EditValueChangedDelay), typeof(int), typeof(BaseEdit), new FrameworkPropertyMetadata(0));
        public static readonly DependencyProperty ShowBorderProperty = DependencyProperty.Register(nameof(ShowBorder), typeof(bool), typeof(BaseEdit), new FrameworkPropertyMetadata(true));
        public static readonly DependencyProperty EditModeProperty = DependencyProperty.Register(nameof(EditMode), typeof(EditMode), typeof(BaseEdit), new FrameworkPropertyMetadata(EditMode.Standalone));

        public static readonly RoutedEvent EditValueChangedEvent = EventManager.RegisterRoutedEvent(nameof(EditValueChanged), RoutingStrategy.Direct, typeof(EditValueChangedEventHandler), typeof(BaseEdit));
        public static readonly RoutedEvent EditValueChangingEvent = EventManager.RegisterRoutedEvent(nameof(EditValueChanging), RoutingStrategy.Direct, typeof(EditValueChangingEventHandler), typeof(BaseEdit));

        public object EditValue { get => GetValue(EditValueProperty); set => SetValue(EditValueProperty, value); }
        public bool IsReadOnly { get => (bool)GetValue(IsReadOnlyProperty); set => SetValue(IsReadOnlyProperty, value); }
        public string DisplayFormatString { get => (string)GetValue(DisplayFormatStringProperty); set => SetValue(DisplayFormatStringProperty, value); }
        public string NullText { get => (string)GetValue(NullTextProperty); set => SetValue(NullTextProperty, value); }
        public bool ShowNullTextForEmptyValue { get => (bool)GetValue(ShowNullTextForEmptyValueProperty); set => SetValue(ShowNullTextForEmptyValueProperty, value); }
        public bool AllowNullInput { get => (bool)GetValue(AllowNullInputProperty); set => SetValue(AllowNullInputProperty, value); }
        public object NullValue { get => GetValue(NullValueProperty); set => SetValue(NullValueProperty, value); }
        public bool ValidateOnTextInput { get => (bool)GetValue(ValidateOnTextInputProperty); set => SetValue(ValidateOnTextInputProperty, value); }
        public bool ValidateOnEnterKeyPressed { get => (bool)GetValue(ValidateOnEnterKeyPressedProperty); set => SetValue(ValidateOnEnterKeyPressedProperty, value); }
        public int EditValueChangedDelay { get => (int)GetValue(EditValueChangedDelayProperty); set => SetValue(EditValueChangedDelayProperty, value); }
        public bool ShowBorder { get => (bool)GetValue(ShowBorderProperty); set => SetValue(ShowBorderProperty, value); }
        /// <summary>The text the editor shows for its value (formatted, or the display member of the chosen item).</summary>
        public string DisplayText => FormatDisplayText(EditValue);
        public EditMode EditMode { get => (EditMode)GetValue(EditModeProperty); set => SetValue(EditModeProperty, value); }

        public event EditValueChangedEventHandler EditValueChanged { add => AddHandler(EditValueChangedEvent, value); remove => RemoveHandler(EditValueChangedEvent, value); }
        public event EditValueChangingEventHandler EditValueChanging { add => AddHandler(EditValueChangingEvent, value); remove => RemoveHandler(EditValueChangingEvent, value); }

        protected bool IsUpdatingEditValue => updatingValue;

        /// <summary>Lets a derived editor turn a new value into its own kind (numbers, dates).</summary>
        protected virtual object CoerceEditValue(object value) => value;

        protected virtual void OnEditValueChanged(object oldValue, object newValue)
        {
            if (updatingValue) return;
            if (!Equals(oldValue, newValue))
            {
                var changing = new EditValueChangingEventArgs(oldValue, newValue) { Source = this };
                RaiseEvent(changing);
                if (changing.IsCancel)
                {
                    updatingValue = true;
                    try { SetCurrentValue(EditValueProperty, oldValue); } finally { updatingValue = false; }
                    return;
                }
            }
            updatingValue = true;
            try { OnEditValueApplied(oldValue, newValue); } finally { updatingValue = false; }
            RaiseEvent(new EditValueChangedEventArgs(oldValue, newValue) { Source = this });
        }

        /// <summary>Called (once the change is accepted) to bring the editor's own properties in line with EditValue.</summary>
        protected virtual void OnEditValueApplied(object oldValue, object newValue) { }

        /// <summary>Sets EditValue from the editor's own input (text typed, item picked).</summary>
        protected void SetEditValueFromEditor(object value)
        {
            if (updatingValue) return;
            SetCurrentValue(EditValueProperty, value);
        }

        protected virtual string FormatDisplayText(object value)
        {
            if (value == null) return NullText ?? string.Empty;
            var format = DisplayFormatString;
            if (!string.IsNullOrEmpty(format))
            {
                try { return format.Contains("{") ? string.Format(format, value) : (value is IFormattable f ? f.ToString(format, null) : value.ToString()); }
                catch (FormatException) { }
            }
            return value.ToString();
        }

        /// <summary>Called when something the display text depends on changes.</summary>
        protected virtual void UpdateDisplayText() { }

        /// <summary>
        /// Empty body: selects nothing in this stub, while the DevExpress editors select their
        /// text.
        /// </summary>
        public virtual void SelectAll() { }
    }
}
