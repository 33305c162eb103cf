// Stand-in for DevExpress WPF editors' edit settings (not served by any registry here): the settings objects
// that grid columns carry to describe their cell editor (display format, alignment, ranges, items).
using System;
using System.Collections;
using System.Collections.ObjectModel;
using System.Windows;

namespace DevExpress.Xpf.Editors.Settings
{
    /// <summary>
    /// Edit settings here are WPF dependency objects whose properties only hold editor options with
    /// fixed defaults, and display text is the only logic. BaseEditSettings.GetDisplayText turns
    /// null or DBNull into NullText, or an empty string when that is null. It uses DisplayFormat as
    /// a composite format when it contains a brace and as an IFormattable format string otherwise,
    /// and falls back to ToString on FormatException. The list settings first search ItemsSource,
    /// or Items when that is not enumerable, for the item whose ValueMember value (or the item
    /// itself) equals the value, then format its DisplayMember, read from a DataRowView column or a
    /// property descriptor.
    /// </summary>
    public enum EditSettingsHorizontalAlignment { Default, Left, Right, Center, Stretch }

    /// <summary>Base of every column edit settings.</summary>
    public abstract class BaseEditSettings : FrameworkContentElement
    {
        public static readonly DependencyProperty DisplayFormatProperty = DependencyProperty.Register(nameof(DisplayFormat), typeof(string), typeof(BaseEditSettings), new PropertyMetadata(null));
        public static readonly DependencyProperty HorizontalContentAlignmentProperty = DependencyProperty.Register(nameof(HorizontalContentAlignment), typeof(EditSettingsHorizontalAlignment), typeof(BaseEditSettings), new PropertyMetadata(EditSettingsHorizontalAlignment.Default));
        public static readonly DependencyProperty VerticalContentAlignmentProperty = DependencyProperty.Register(nameof(VerticalContentAlignment), typeof(VerticalAlignment), typeof(BaseEditSettings), new PropertyMetadata(VerticalAlignment.Center));
        public static readonly DependencyProperty MaxWidthProperty = DependencyProperty.Register(nameof(MaxWidth), typeof(double), typeof(BaseEditSettings), new PropertyMetadata(double.PositiveInfinity));
        public static readonly DependencyProperty AllowNullInputProperty = DependencyProperty.Register(nameof(AllowNullInput), typeof(bool), typeof(BaseEditSettings), new PropertyMetadata(true));
        public static readonly DependencyProperty NullTextProperty = DependencyProperty.Register(nameof(NullText), typeof(string), typeof(BaseEditSettings), new PropertyMetadata(null));
        public static readonly DependencyProperty NullValueProperty = DependencyProperty.Register(nameof(NullValue), typeof(object), typeof(BaseEditSettings), new PropertyMetadata(null));

        public string DisplayFormat { get => (string)GetValue(DisplayFormatProperty); set => SetValue(DisplayFormatProperty, value); }
        public EditSettingsHorizontalAlignment HorizontalContentAlignment { get => (EditSettingsHorizontalAlignment)GetValue(HorizontalContentAlignmentProperty); set => SetValue(HorizontalContentAlignmentProperty, value); }
        public VerticalAlignment VerticalContentAlignment { get => (VerticalAlignment)GetValue(VerticalContentAlignmentProperty); set => SetValue(VerticalContentAlignmentProperty, value); }
        public double MaxWidth { get => (double)GetValue(MaxWidthProperty); set => SetValue(MaxWidthProperty, value); }
        public bool AllowNullInput { get => (bool)GetValue(AllowNullInputProperty); set => SetValue(AllowNullInputProperty, value); }
        public string NullText { get => (string)GetValue(NullTextProperty); set => SetValue(NullTextProperty, value); }
        public object NullValue { get => GetValue(NullValueProperty); set => SetValue(NullValueProperty, value); }

        /// <summary>The text a cell shows for a value, with <see cref="DisplayFormat"/> applied.</summary>
        internal virtual string GetDisplayText(object editValue, bool applyFormatting)
        {
            if (editValue == null || editValue == DBNull.Value) return NullText ?? string.Empty;
            string format = DisplayFormat;
            if (applyFormatting && !string.IsNullOrEmpty(format))
            {
                try { return format.Contains("{") ? string.Format(format, editValue) : (editValue is IFormattable f ? f.ToString(format, null) : editValue.ToString()); }
                catch (FormatException) { }
            }
            return editValue.ToString();
        }
    }

    public class TextEditSettings : BaseEditSettings
    {
        public static readonly DependencyProperty MaskProperty = DependencyProperty.Register(nameof(Mask), typeof(string), typeof(TextEditSettings), new PropertyMetadata(null));
        public static readonly DependencyProperty TextWrappingProperty = DependencyProperty.Register(nameof(TextWrapping), typeof(TextWrapping), typeof(TextEditSettings), new PropertyMetadata(TextWrapping.NoWrap));
        public static readonly DependencyProperty MaxLengthProperty = DependencyProperty.Register(nameof(MaxLength), typeof(int), typeof(TextEditSettings), new PropertyMetadata(0));
        public static readonly DependencyProperty UseMaskAsDisplayFormatProperty = DependencyProperty.Register(nameof(UseMaskAsDisplayFormat), typeof(bool), typeof(TextEditSettings), new PropertyMetadata(false));
        public static readonly DependencyProperty SelectAllOnMouseUpProperty = DependencyProperty.Register(nameof(SelectAllOnMouseUp), typeof(bool), typeof(TextEditSettings), new PropertyMetadata(false));
        public static readonly DependencyProperty ValidateOnEnterKeyPressedProperty = DependencyProperty.Register(nameof(ValidateOnEnterKeyPressed), typeof(bool), typeof(TextEditSettings), new PropertyMetadata(false));
        public static readonly DependencyProperty ValidateOnTextInputProperty = DependencyProperty.Register(nameof(ValidateOnTextInput), typeof(bool), typeof(TextEditSettings), new PropertyMetadata(true));

        public string Mask { get => (string)GetValue(MaskProperty); set => SetValue(MaskProperty, value); }
        public TextWrapping TextWrapping { get => (TextWrapping)GetValue(TextWrappingProperty); set => SetValue(TextWrappingProperty, value); }
        public int MaxLength { get => (int)GetValue(MaxLengthProperty); set => SetValue(MaxLengthProperty, value); }
        public bool UseMaskAsDisplayFormat { get => (bool)GetValue(UseMaskAsDisplayFormatProperty); set => SetValue(UseMaskAsDisplayFormatProperty, value); }
        public bool SelectAllOnMouseUp { get => (bool)GetValue(SelectAllOnMouseUpProperty); set => SetValue(SelectAllOnMouseUpProperty, value); }
        public bool ValidateOnEnterKeyPressed { get => (bool)GetValue(ValidateOnEnterKeyPressedProperty); set => SetValue(ValidateOnEnterKeyPressedProperty, value); }
        public bool ValidateOnTextInput { get => (bool)GetValue(ValidateOnTextInputProperty); set => SetValue(ValidateOnTextInputProperty, value); }
    }

    public class ButtonEditSettings : TextEditSettings
    {
        public static readonly DependencyProperty IsTextEditableProperty = DependencyProperty.Register(nameof(IsTextEditable), typeof(bool), typeof(ButtonEditSettings), new PropertyMetadata(true));
        public bool IsTextEditable { get => (bool)GetValue(IsTextEditableProperty); set => SetValue(IsTextEditableProperty, value); }
    }

    public class PopupBaseEditSettings : ButtonEditSettings { }

    public class SpinEditSettings : TextEditSettings
    {
        public static readonly DependencyProperty MinValueProperty = DependencyProperty.Register(nameof(MinValue), typeof(decimal?), typeof(SpinEditSettings), new PropertyMetadata(null));
        public static readonly DependencyProperty MaxValueProperty = DependencyProperty.Register(nameof(MaxValue), typeof(decimal?), typeof(SpinEditSettings), new PropertyMetadata(null));
        public static readonly DependencyProperty IncrementProperty = DependencyProperty.Register(nameof(Increment), typeof(decimal), typeof(SpinEditSettings), new PropertyMetadata(1m));
        public static readonly DependencyProperty AllowSpinProperty = DependencyProperty.Register(nameof(AllowSpin), typeof(bool), typeof(SpinEditSettings), new PropertyMetadata(true));

        public decimal? MinValue { get => (decimal?)GetValue(MinValueProperty); set => SetValue(MinValueProperty, value); }
        public decimal? MaxValue { get => (decimal?)GetValue(MaxValueProperty); set => SetValue(MaxValueProperty, value); }
        public decimal Increment { get => (decimal)GetValue(IncrementProperty); set => SetValue(IncrementProperty, value); }
        public bool AllowSpin { get => (bool)GetValue(AllowSpinProperty); set => SetValue(AllowSpinProperty, value); }
    }

    public class DateEditSettings : PopupBaseEditSettings
    {
        public static readonly DependencyProperty MinValueProperty = DependencyProperty.Register(nameof(MinValue), typeof(DateTime?), typeof(DateEditSettings), new PropertyMetadata(null));
        public static readonly DependencyProperty MaxValueProperty = DependencyProperty.Register(nameof(MaxValue), typeof(DateTime?), typeof(DateEditSettings), new PropertyMetadata(null));
        public DateTime? MinValue { get => (DateTime?)GetValue(MinValueProperty); set => SetValue(MinValueProperty, value); }
        public DateTime? MaxValue { get => (DateTime?)GetValue(MaxValueProperty); set => SetValue(MaxValueProperty, value); }
    }

    public class CheckEditSettings : BaseEditSettings
    {
        public static readonly DependencyProperty IsThreeStateProperty = DependencyProperty.Register(nameof(IsThreeState), typeof(bool), typeof(CheckEditSettings), new PropertyMetadata(false));
        public bool IsThreeState { get => (bool)GetValue(IsThreeStateProperty); set => SetValue(IsThreeStateProperty, value); }
    }

    /// <summary>Edit settings of a list editor (items, display and value members).</summary>
    public abstract class LookUpEditSettingsBase : PopupBaseEditSettings
    {
        public static readonly DependencyProperty ItemsSourceProperty = DependencyProperty.Register(nameof(ItemsSource), typeof(object), typeof(LookUpEditSettingsBase), new PropertyMetadata(null));
        public static readonly DependencyProperty DisplayMemberProperty = DependencyProperty.Register(nameof(DisplayMember), typeof(string), typeof(LookUpEditSettingsBase), new PropertyMetadata(null));
        public static readonly DependencyProperty ValueMemberProperty = DependencyProperty.Register(nameof(ValueMember), typeof(string), typeof(LookUpEditSettingsBase), new PropertyMetadata(null));
        private readonly ObservableCollection<object> items = new ObservableCollection<object>();

        public object ItemsSource { get => GetValue(ItemsSourceProperty); set => SetValue(ItemsSourceProperty, value); }
        public string DisplayMember { get => (string)GetValue(DisplayMemberProperty); set => SetValue(DisplayMemberProperty, value); }
        public string ValueMember { get => (string)GetValue(ValueMemberProperty); set => SetValue(ValueMemberProperty, value); }
        public IList Items => items;

        /// <summary>The items the editor lists: ItemsSource when set, otherwise Items.</summary>
        protected IEnumerable ActualItems => ItemsSource as IEnumerable ?? items;

        internal override string GetDisplayText(object editValue, bool applyFormatting)
        {
            object item = FindItemByValue(editValue);
            if (item != null && !string.IsNullOrEmpty(DisplayMember)) return base.GetDisplayText(ReadMember(item, DisplayMember), applyFormatting);
            return base.GetDisplayText(editValue, applyFormatting);
        }

        private object FindItemByValue(object value)
        {
            if (value == null) return null;
            foreach (object item in ActualItems)
                if (Equals(string.IsNullOrEmpty(ValueMember) ? item : ReadMember(item, ValueMember), value)) return item;
            return null;
        }

        internal static object ReadMember(object item, string member)
        {
            if (item == null || string.IsNullOrEmpty(member)) return item;
            if (item is System.Data.DataRowView drv) return drv.Row.Table.Columns.Contains(member) ? drv[member] : null;
            var prop = System.ComponentModel.TypeDescriptor.GetProperties(item)[member];
            return prop?.GetValue(item);
        }
    }

    public class ComboBoxEditSettings : LookUpEditSettingsBase { }

}
