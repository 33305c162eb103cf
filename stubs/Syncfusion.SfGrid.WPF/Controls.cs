// Stand-in for the Syncfusion WPF editors and containers (Syncfusion.Shared.WPF, Syncfusion.Tools.WPF,
// Syncfusion.SfInput.WPF, Syncfusion.SfGrid.WPF; paid licence, not served here): each derives from
// the nearest WPF control and adds the properties and events the program's XAML and code use.
// No theming; the drop-down button and the colour picker are drawn with plain WPF controls (Presenter.cs), the
// auto-complete text box shows its suggestions in a plain drop-down list.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;

namespace Syncfusion.Windows.Shared
{
    /// <summary>Numeric spin editor: a text box whose Value (double?) is kept within MinValue..MaxValue.</summary>
    public class UpDown : TextBox
    {
        /// <summary>
        /// The text editors here keep a typed value and its text in step. Parsing the text sets the
        /// value through SetCurrentValue, so a binding on it survives, and a flag stops the
        /// rewritten text from being parsed again. The other controls mostly store their properties
        /// for XAML; the only behaviour is in the auto-complete list, the combo box's single
        /// selection and the drop-down toggle.
        /// </summary>
        private bool _updatingText;

        public UpDown()
        {
            TextChanged += (s, e) =>
            {
                if (_updatingText) return;
                if (double.TryParse(Text, NumberStyles.Float, CultureInfo.CurrentCulture, out double v))
                    SetCurrentValue(ValueProperty, v);
                else if (string.IsNullOrWhiteSpace(Text))
                    SetCurrentValue(ValueProperty, null);
            };
            ShowValue();
        }

        public static readonly DependencyProperty ValueProperty = DependencyProperty.Register(
            nameof(Value), typeof(double?), typeof(UpDown),
            new FrameworkPropertyMetadata(0d, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnValueChanged, CoerceValue));
        public double? Value { get => (double?)GetValue(ValueProperty); set => SetValue(ValueProperty, value); }

        public static readonly DependencyProperty MinValueProperty = DependencyProperty.Register(
            nameof(MinValue), typeof(double), typeof(UpDown), new PropertyMetadata(double.MinValue, (d, e) => d.CoerceValue(ValueProperty)));
        public double MinValue { get => (double)GetValue(MinValueProperty); set => SetValue(MinValueProperty, value); }

        public static readonly DependencyProperty MaxValueProperty = DependencyProperty.Register(
            nameof(MaxValue), typeof(double), typeof(UpDown), new PropertyMetadata(double.MaxValue, (d, e) => d.CoerceValue(ValueProperty)));
        public double MaxValue { get => (double)GetValue(MaxValueProperty); set => SetValue(MaxValueProperty, value); }

        public static readonly DependencyProperty NumberDecimalDigitsProperty = DependencyProperty.Register(
            nameof(NumberDecimalDigits), typeof(int), typeof(UpDown), new PropertyMetadata(-1, (d, e) => ((UpDown)d).ShowValue()));
        public int NumberDecimalDigits { get => (int)GetValue(NumberDecimalDigitsProperty); set => SetValue(NumberDecimalDigitsProperty, value); }

        public double Step { get; set; } = 1;
        /// <summary>
        /// FocusedBorderBrush is only stored here and never drawn, unlike the library, which draws
        /// it as the border of the focused editor.
        /// </summary>
        public Brush FocusedBorderBrush { get; set; }
        public bool TextSelectionOnFocus { get; set; }
        public bool IsSelectionActive => IsKeyboardFocusWithin;

        /// <summary>Raised when Value changes.</summary>
        public event PropertyChangedCallback ValueChanged;

        private static object CoerceValue(DependencyObject d, object baseValue)
        {
            var box = (UpDown)d;
            if (baseValue is double v)
                return Math.Max(box.MinValue, Math.Min(box.MaxValue, v));
            return baseValue;
        }

        private static void OnValueChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var box = (UpDown)d;
            box.ShowValue();
            box.ValueChanged?.Invoke(box, e);
        }

        private void ShowValue()
        {
            _updatingText = true;
            try
            {
                double? v = Value;
                string text = v == null ? string.Empty
                    : NumberDecimalDigits >= 0 ? v.Value.ToString("F" + NumberDecimalDigits, CultureInfo.CurrentCulture)
                    : v.Value.ToString(CultureInfo.CurrentCulture);
                if (Text != text && !(IsKeyboardFocusWithin && double.TryParse(Text, NumberStyles.Float, CultureInfo.CurrentCulture, out double typed) && typed == v))
                    Text = text;
            }
            finally { _updatingText = false; }
        }

        protected override void OnGotKeyboardFocus(System.Windows.Input.KeyboardFocusChangedEventArgs e)
        {
            base.OnGotKeyboardFocus(e);
            if (TextSelectionOnFocus) SelectAll();
        }

        /// <summary>
        /// Here the Up and Down keys are the only way to step the value; the library's UpDown also
        /// shows spin buttons.
        /// </summary>
        protected override void OnPreviewKeyDown(System.Windows.Input.KeyEventArgs e)
        {
            base.OnPreviewKeyDown(e);
            if (e.Handled) return;
            if (e.Key == System.Windows.Input.Key.Up) { Value = (Value ?? 0) + Step; e.Handled = true; }
            else if (e.Key == System.Windows.Input.Key.Down) { Value = (Value ?? 0) - Step; e.Handled = true; }
        }
    }

    /// <summary>Text box for a double value (Value, two-way).</summary>
    public class DoubleTextBox : TextBox
    {
        private bool _updatingText;

        public DoubleTextBox()
        {
            TextChanged += (s, e) =>
            {
                if (_updatingText) return;
                if (double.TryParse(Text, NumberStyles.Float, CultureInfo.CurrentCulture, out double v))
                    SetCurrentValue(ValueProperty, v);
                else if (string.IsNullOrWhiteSpace(Text))
                    SetCurrentValue(ValueProperty, null);
            };
        }

        public static readonly DependencyProperty ValueProperty = DependencyProperty.Register(
            nameof(Value), typeof(double?), typeof(DoubleTextBox),
            new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, (d, e) => ((DoubleTextBox)d).OnValueChanged(e)));
        public double? Value { get => (double?)GetValue(ValueProperty); set => SetValue(ValueProperty, value); }

        public Brush FocusedBorderBrush { get; set; }
        public bool TextSelectionOnFocus { get; set; }
        public bool IsSelectionActive => IsKeyboardFocusWithin;
        public int NumberDecimalDigits { get; set; } = -1;

        public event PropertyChangedCallback ValueChanged;

        private void OnValueChanged(DependencyPropertyChangedEventArgs e)
        {
            _updatingText = true;
            try
            {
                double? v = Value;
                string text = v == null ? string.Empty
                    : NumberDecimalDigits >= 0 ? v.Value.ToString("F" + NumberDecimalDigits, CultureInfo.CurrentCulture)
                    : v.Value.ToString(CultureInfo.CurrentCulture);
                if (!(double.TryParse(Text, NumberStyles.Float, CultureInfo.CurrentCulture, out double shown) && shown == v))
                    Text = text;
            }
            finally { _updatingText = false; }
            ValueChanged?.Invoke(this, e);
        }

        protected override void OnGotKeyboardFocus(System.Windows.Input.KeyboardFocusChangedEventArgs e)
        {
            base.OnGotKeyboardFocus(e);
            if (TextSelectionOnFocus) SelectAll();
        }
    }

    /// <summary>Date editor: DateTime (two-way) shown as a short date.</summary>
    public class DateTimeEdit : TextBox
    {
        private bool _updatingText;

        public DateTimeEdit()
        {
            // Here the date can only be changed by typing; the library's DateTimeEdit also opens a
            // calendar drop-down.
            TextChanged += (s, e) =>
            {
                if (_updatingText) return;
                if (System.DateTime.TryParse(Text, CultureInfo.CurrentCulture, DateTimeStyles.None, out System.DateTime v))
                    SetCurrentValue(DateTimeProperty, v);
                else if (string.IsNullOrWhiteSpace(Text))
                    SetCurrentValue(DateTimeProperty, null);
            };
            ShowValue();
        }

        public static readonly DependencyProperty DateTimeProperty = DependencyProperty.Register(
            nameof(DateTime), typeof(DateTime?), typeof(DateTimeEdit),
            new FrameworkPropertyMetadata(System.DateTime.Now, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, (d, e) => ((DateTimeEdit)d).OnDateTimeChanged(e)));
        public DateTime? DateTime { get => (DateTime?)GetValue(DateTimeProperty); set => SetValue(DateTimeProperty, value); }

        private void OnDateTimeChanged(DependencyPropertyChangedEventArgs e) => ShowValue();

        private void ShowValue()
        {
            _updatingText = true;
            try
            {
                DateTime? v = DateTime;
                Text = v?.ToString("d", CultureInfo.CurrentCulture) ?? string.Empty;
            }
            finally { _updatingText = false; }
        }
    }

    /// <summary>Colour picker: the chosen Color (two-way).</summary>
    public partial class ColorPicker : Control
    {
        public static readonly DependencyProperty ColorProperty = DependencyProperty.Register(
            nameof(Color), typeof(Color), typeof(ColorPicker),
            new FrameworkPropertyMetadata(Colors.Black, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));
        public Color Color { get => (Color)GetValue(ColorProperty); set => SetValue(ColorProperty, value); }
    }

    /// <summary>Shows its content; IsBusy and BusyContent tell whether a wait message should be shown.</summary>
    public class BusyIndicator : ContentControl
    {
        public static readonly DependencyProperty IsBusyProperty = DependencyProperty.Register(
            nameof(IsBusy), typeof(bool), typeof(BusyIndicator), new PropertyMetadata(false));
        /// <summary>
        /// Here IsBusy only stores a value; the library's BusyIndicator shows BusyContent over its
        /// content while IsBusy is true.
        /// </summary>
        public bool IsBusy { get => (bool)GetValue(IsBusyProperty); set => SetValue(IsBusyProperty, value); }

        public static readonly DependencyProperty BusyContentProperty = DependencyProperty.Register(
            nameof(BusyContent), typeof(object), typeof(BusyIndicator), new PropertyMetadata(null));
        public object BusyContent { get => GetValue(BusyContentProperty); set => SetValue(BusyContentProperty, value); }
    }

    /// <summary>Command that calls a method (and asks a predicate whether it can run).</summary>
    public class DelegateCommand<T> : System.Windows.Input.ICommand
    {
        private readonly Action<T> _execute;
        private readonly Predicate<T> _canExecute;

        public DelegateCommand(Action<T> execute) : this(execute, null) { }

        public DelegateCommand(Action<T> execute, Predicate<T> canExecute)
        {
            _execute = execute ?? throw new ArgumentNullException(nameof(execute));
            _canExecute = canExecute;
        }

        public event EventHandler CanExecuteChanged
        {
            add => System.Windows.Input.CommandManager.RequerySuggested += value;
            remove => System.Windows.Input.CommandManager.RequerySuggested -= value;
        }

        public bool CanExecute(object parameter) => _canExecute == null || _canExecute(parameter is T t ? t : default);
        public void Execute(object parameter) => _execute(parameter is T t ? t : default);
    }
}

namespace Syncfusion.Windows.Tools.Controls
{
    /// <summary>Combo box with optional multiple selection (SelectedItems) and a text shown when nothing is chosen.</summary>
    public class ComboBoxAdv : ComboBox
    {
        public static readonly DependencyProperty AllowMultiSelectProperty = DependencyProperty.Register(
            nameof(AllowMultiSelect), typeof(bool), typeof(ComboBoxAdv), new PropertyMetadata(false));
        public bool AllowMultiSelect { get => (bool)GetValue(AllowMultiSelectProperty); set => SetValue(AllowMultiSelectProperty, value); }

        public static readonly DependencyProperty SelectedItemsProperty = DependencyProperty.Register(
            nameof(SelectedItems), typeof(IEnumerable), typeof(ComboBoxAdv),
            new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));
        public IEnumerable SelectedItems { get => (IEnumerable)GetValue(SelectedItemsProperty); set => SetValue(SelectedItemsProperty, value); }

        public static readonly DependencyProperty DefaultTextProperty = DependencyProperty.Register(
            nameof(DefaultText), typeof(string), typeof(ComboBoxAdv), new PropertyMetadata(null));
        public string DefaultText { get => (string)GetValue(DefaultTextProperty); set => SetValue(DefaultTextProperty, value); }

        /// <summary>In single selection, SelectedItems follows the selected item.</summary>
        protected override void OnSelectionChanged(SelectionChangedEventArgs e)
        {
            // With AllowMultiSelect on, nothing here changes SelectedItems, and DefaultText is
            // never shown. The library lets the user tick several items and shows DefaultText
            // while none is chosen.
            if (!AllowMultiSelect)
                SetCurrentValue(SelectedItemsProperty, SelectedItem == null ? new ObservableCollection<object>() : new ObservableCollection<object> { SelectedItem });
            base.OnSelectionChanged(e);
        }
    }

    public class ComboBoxItemAdv : ComboBoxItem { }

    public enum DockState { Dock, Float, Hidden, Document }

    /// <summary>A bar of groups of items.</summary>
    public class TaskBar : ItemsControl { }

    /// <summary>Button that opens its drop-down (Content, usually a DropDownMenuGroup) when clicked.</summary>
    public partial class DropDownButtonAdv : ContentControl
    {
        public static readonly DependencyProperty LabelProperty = DependencyProperty.Register(
            nameof(Label), typeof(string), typeof(DropDownButtonAdv), new PropertyMetadata(null));
        public string Label { get => (string)GetValue(LabelProperty); set => SetValue(LabelProperty, value); }

        public static readonly DependencyProperty IsDropDownOpenProperty = DependencyProperty.Register(
            nameof(IsDropDownOpen), typeof(bool), typeof(DropDownButtonAdv), new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));
        public bool IsDropDownOpen { get => (bool)GetValue(IsDropDownOpenProperty); set => SetValue(IsDropDownOpenProperty, value); }

        protected override void OnMouseLeftButtonUp(System.Windows.Input.MouseButtonEventArgs e)
        {
            base.OnMouseLeftButtonUp(e);
            // With its template, the drop-down button (PART_Toggle) opens and closes the drop-down.
            if (GetTemplateChild(ToggleName) == null) IsDropDownOpen = !IsDropDownOpen;
        }
    }

    /// <summary>The menu a DropDownButtonAdv shows.</summary>
    public class DropDownMenuGroup : ItemsControl { }

    /// <summary>Tab control of TabItemExt tabs.</summary>
    public class TabControlExt : TabControl { }

    public class TabItemExt : TabItem { }

    /// <summary>
    /// Nothing here raises these event arguments. The library's TabControlExt raises its close and
    /// selection-change events with them when a tab's close button is used or the selected tab
    /// changes.
    /// </summary>
    public class CloseButtonEventArgs : RoutedEventArgs { }

    /// <summary>The tab selected after a change of tab.</summary>
    public class SelectedItemChangedEventArgs : EventArgs
    {
        public object NewSelectedItem { get; set; }
    }

    public class CloseTabEventArgs : RoutedEventArgs
    {
        public TabItemExt TargetTabItem { get; set; }
    }
}

namespace Syncfusion.Windows.Controls.Input
{
    /// <summary>Text box with auto-complete: while the user types, the items of AutoCompleteSource that match the text
    /// (Filter decides, else those starting with it) show in a drop-down list under the box; a click on one, or Enter on
    /// the one chosen with the arrow keys, puts it in Text. Escape or leaving the box closes the list.</summary>
    public class SfTextBoxExt : TextBox
    {
        public static readonly DependencyProperty AutoCompleteSourceProperty = DependencyProperty.Register(nameof(AutoCompleteSource), typeof(IEnumerable), typeof(SfTextBoxExt), new PropertyMetadata(null));

        private Popup suggestionPopup;
        private ListBox suggestionList;
        private bool picking;

        public AutoCompleteFilterPredicate<object> Filter { get; set; }
        public IEnumerable AutoCompleteSource { get => (IEnumerable)GetValue(AutoCompleteSourceProperty); set => SetValue(AutoCompleteSourceProperty, value); }

        protected override void OnTextChanged(TextChangedEventArgs e)
        {
            base.OnTextChanged(e);
            if (picking || !IsKeyboardFocusWithin || AutoCompleteSource == null) return;
            string text = Text ?? string.Empty;
            List<object> matches = text.Length == 0 ? new List<object>() : AutoCompleteSource.Cast<object>()
                .Where(item => Filter != null ? Filter(text, item) : (Convert.ToString(item, CultureInfo.CurrentCulture) ?? string.Empty).StartsWith(text, StringComparison.CurrentCultureIgnoreCase))
                .ToList();
            if (matches.Count == 0) { CloseSuggestions(); return; }
            if (suggestionPopup == null) CreateSuggestionPopup();
            suggestionList.ItemsSource = matches;
            suggestionPopup.MinWidth = ActualWidth;
            suggestionPopup.IsOpen = true;
        }

        private void CreateSuggestionPopup()
        {
            // The list never takes the focus: the user keeps typing in the box.
            var itemStyle = new Style(typeof(ListBoxItem));
            itemStyle.Setters.Add(new Setter(FocusableProperty, false));
            suggestionList = new ListBox { MaxHeight = 240, Focusable = false, ItemContainerStyle = itemStyle };
            suggestionList.PreviewMouseLeftButtonUp += (s, e) =>
            {
                if (ItemsControl.ContainerFromElement(suggestionList, e.OriginalSource as DependencyObject) is ListBoxItem row)
                    Pick(suggestionList.ItemContainerGenerator.ItemFromContainer(row));
            };
            suggestionPopup = new Popup { PlacementTarget = this, Placement = PlacementMode.Bottom, StaysOpen = false, Child = suggestionList };
        }

        protected override void OnPreviewKeyDown(System.Windows.Input.KeyEventArgs e)
        {
            if (suggestionPopup != null && suggestionPopup.IsOpen)
            {
                int count = suggestionList.Items.Count;
                switch (e.Key)
                {
                    case System.Windows.Input.Key.Down:
                    case System.Windows.Input.Key.Up:
                        suggestionList.SelectedIndex = Math.Max(0, Math.Min(count - 1, suggestionList.SelectedIndex + (e.Key == System.Windows.Input.Key.Down ? 1 : -1)));
                        suggestionList.ScrollIntoView(suggestionList.SelectedItem);
                        e.Handled = true;
                        return;
                    case System.Windows.Input.Key.Enter when suggestionList.SelectedItem != null:
                        Pick(suggestionList.SelectedItem);
                        e.Handled = true;
                        return;
                    case System.Windows.Input.Key.Escape:
                        CloseSuggestions();
                        e.Handled = true;
                        return;
                }
            }
            base.OnPreviewKeyDown(e);
        }

        protected override void OnLostKeyboardFocus(System.Windows.Input.KeyboardFocusChangedEventArgs e)
        {
            base.OnLostKeyboardFocus(e);
            CloseSuggestions();
        }

        /// <summary>A suggestion taken: it becomes the text (and so reaches a binding of Text).</summary>
        private void Pick(object item)
        {
            picking = true;
            try { SetCurrentValue(TextProperty, Convert.ToString(item, CultureInfo.CurrentCulture)); }
            finally { picking = false; }
            CaretIndex = Text?.Length ?? 0;
            CloseSuggestions();
        }

        private void CloseSuggestions()
        {
            if (suggestionPopup != null) suggestionPopup.IsOpen = false;
        }
    }

    public delegate bool AutoCompleteFilterPredicate<T>(string search, T item);
}

namespace Syncfusion.UI.Xaml.Controls.DataPager
{
    /// <summary>Pager over a grid's items (placed in XAML; no pages are shown).</summary>
    public class SfDataPager : Control { }

    public class OnDemandLoadingEventArgs : EventArgs { }
}

namespace Syncfusion.UI.Xaml.Spreadsheet
{
    /// <summary>Spreadsheet view over a real workbook (the XlsIO stand-in); no cells are drawn. It starts with a new one-sheet workbook.</summary>
    public class SfSpreadsheet : Control
    {
        private readonly Syncfusion.XlsIO.ExcelEngine _engine = new Syncfusion.XlsIO.ExcelEngine();

        public SfSpreadsheet()
        {
            Workbook = _engine.Excel.Workbooks.Create(1);
        }

        public Syncfusion.XlsIO.IWorkbook Workbook { get; }
        public Syncfusion.XlsIO.IWorksheet ActiveSheet => Workbook.ActiveSheet;
    }
}

namespace Syncfusion.Windows.Controls
{
    public static class DateTimeExtension
    {
        /// <summary>The date of a nullable date (DateTime.MinValue when null).</summary>
        public static DateTime ToDateTime(this DateTime? value) => value ?? DateTime.MinValue;

        public static DateTime ToDateTime(this DateTime value) => value;

        /// <summary>A boxed date (an editor's EditValue) as a date: DateTime.MinValue when null, else converted.</summary>
        public static DateTime ToDateTime(this object value) => value == null ? DateTime.MinValue : value is DateTime d ? d : Convert.ToDateTime(value, CultureInfo.CurrentCulture);

        /// <summary>The last day of the date's month (same time of day).</summary>
        public static DateTime LastDay(this DateTime value) => value.AddDays(DateTime.DaysInMonth(value.Year, value.Month) - value.Day);
    }
}
