// Stand-in for DevExpress WPF editors (not served by any registry here): list editors (combo box, list box, MRU)
// whose selection follows EditValue (ValueMember/DisplayMember read from the items) and raise SelectedIndexChanged;
// their list is a WPF ListBox (in the drop-down of the combo box), see EditorTemplates.cs.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;

namespace DevExpress.Xpf.Editors
{
    public class ProcessNewValueEventArgs : RoutedEventArgs
    {
        public ProcessNewValueEventArgs(RoutedEvent routedEvent, string displayText) : base(routedEvent) { DisplayText = displayText; }
        public string DisplayText { get; private set; }
    }

    public delegate void ProcessNewValueEventHandler(DependencyObject sender, ProcessNewValueEventArgs e);

    /// <summary>Style settings of an editor (plain or checked list).</summary>
    public class BaseEditStyleSettings : DependencyObject
    {
        internal virtual bool IsMultiSelect => false;
    }
    public class ButtonEditStyleSettings : BaseEditStyleSettings { }
    public class PopupBaseEditStyleSettings : ButtonEditStyleSettings { }
    public class LookUpEditStyleSettingsBase : PopupBaseEditStyleSettings { }
    public class ComboBoxStyleSettings : LookUpEditStyleSettingsBase { }
    public class CheckedComboBoxStyleSettings : ComboBoxStyleSettings { internal override bool IsMultiSelect => true; }

    public class ListItemCollection : ObservableCollection<object> { }

    /// <summary>An item written in XAML inside a ComboBoxEdit.</summary>
    public class ComboBoxEditItem : ListBoxItem
    {
        // Its text carries the type name before the caption, as the program expects when it strips it.
        public override string ToString() => GetType().FullName + "\u00A0: " + Content;
    }

    /// <summary>Reads DisplayMember/ValueMember of list items (properties, DataRowView columns, dictionaries).</summary>
    internal static class MemberReader
    {
        public static object Read(object item, string member)
        {
            if (item == null || string.IsNullOrEmpty(member)) return item;
            object current = item;
            foreach (var part in member.Split('.'))
            {
                if (current == null) return null;
                if (current is IDictionary<string, object> dict) { dict.TryGetValue(part, out current); continue; }
                var pd = TypeDescriptor.GetProperties(current).Find(part, true);
                if (pd == null) return null;
                current = pd.GetValue(current);
            }
            return current;
        }

        public static bool ValueEquals(object a, object b)
        {
            if (Equals(a, b)) return true;
            if (a == null || b == null) return false;
            if (a is IConvertible && b is IConvertible && a.GetType() != b.GetType())
            {
                try { return Equals(Convert.ChangeType(b, a.GetType(), System.Globalization.CultureInfo.InvariantCulture), a); } catch (Exception) { return false; }
            }
            return false;
        }
    }

    [ContentProperty("Items")]
    public partial class LookUpEditBase : PopupBaseEdit
    {
        public static readonly DependencyProperty ItemsSourceProperty = DependencyProperty.Register(nameof(ItemsSource), typeof(object), typeof(LookUpEditBase),
            new FrameworkPropertyMetadata(null, (d, e) => ((LookUpEditBase)d).OnItemsSourceChanged(e.OldValue, e.NewValue)));
        public static readonly DependencyProperty DisplayMemberProperty = DependencyProperty.Register(nameof(DisplayMember), typeof(string), typeof(LookUpEditBase), new FrameworkPropertyMetadata(null, (d, e) => ((LookUpEditBase)d).UpdateDisplayText()));
        public static readonly DependencyProperty ValueMemberProperty = DependencyProperty.Register(nameof(ValueMember), typeof(string), typeof(LookUpEditBase), new FrameworkPropertyMetadata(null, (d, e) => ((LookUpEditBase)d).SyncSelectionFromEditValue()));
        public static readonly DependencyProperty SelectedItemProperty = DependencyProperty.Register(nameof(SelectedItem), typeof(object), typeof(LookUpEditBase),
            new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, (d, e) => ((LookUpEditBase)d).OnSelectedItemChanged(e.NewValue)));
        public static readonly DependencyProperty SelectedIndexProperty = DependencyProperty.Register(nameof(SelectedIndex), typeof(int), typeof(LookUpEditBase),
            new FrameworkPropertyMetadata(-1, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, (d, e) => ((LookUpEditBase)d).OnSelectedIndexChanged((int)e.OldValue, (int)e.NewValue)));
        public static readonly DependencyProperty StyleSettingsProperty = DependencyProperty.Register(nameof(StyleSettings), typeof(BaseEditStyleSettings), typeof(LookUpEditBase), new FrameworkPropertyMetadata(null));
        public static readonly DependencyProperty ShowCustomItemsProperty = DependencyProperty.Register(nameof(ShowCustomItems), typeof(bool?), typeof(LookUpEditBase), new FrameworkPropertyMetadata(null));
        public static readonly DependencyProperty SeparatorStringProperty = DependencyProperty.Register(nameof(SeparatorString), typeof(string), typeof(LookUpEditBase), new FrameworkPropertyMetadata(", "));
        public static readonly DependencyProperty ItemTemplateProperty = DependencyProperty.Register(nameof(ItemTemplate), typeof(DataTemplate), typeof(LookUpEditBase), new FrameworkPropertyMetadata(null));
        public static readonly RoutedEvent SelectedIndexChangedEvent = EventManager.RegisterRoutedEvent(nameof(SelectedIndexChanged), RoutingStrategy.Direct, typeof(RoutedEventHandler), typeof(LookUpEditBase));
        public static readonly RoutedEvent ProcessNewValueEvent = EventManager.RegisterRoutedEvent(nameof(ProcessNewValue), RoutingStrategy.Direct, typeof(ProcessNewValueEventHandler), typeof(LookUpEditBase));

        bool syncing;
        int pendingIndex = -1;

        public LookUpEditBase()
        {
            Items = new ListItemCollection();
            Items.CollectionChanged += (s, e) => { if (ItemsSource == null) SyncSelectionFromEditValue(); };
            SelectedItems = new ObservableCollection<object>();
        }

        public object ItemsSource { get => GetValue(ItemsSourceProperty); set => SetValue(ItemsSourceProperty, value); }
        public ListItemCollection Items { get; private set; }
        public string DisplayMember { get => (string)GetValue(DisplayMemberProperty); set => SetValue(DisplayMemberProperty, value); }
        public string ValueMember { get => (string)GetValue(ValueMemberProperty); set => SetValue(ValueMemberProperty, value); }
        public object SelectedItem { get => GetValue(SelectedItemProperty); set => SetValue(SelectedItemProperty, value); }
        public int SelectedIndex { get => (int)GetValue(SelectedIndexProperty); set => SetValue(SelectedIndexProperty, value); }
        public ObservableCollection<object> SelectedItems { get; private set; }
        public BaseEditStyleSettings StyleSettings { get => (BaseEditStyleSettings)GetValue(StyleSettingsProperty); set => SetValue(StyleSettingsProperty, value); }
        public bool? ShowCustomItems { get => (bool?)GetValue(ShowCustomItemsProperty); set => SetValue(ShowCustomItemsProperty, value); }
        public string SeparatorString { get => (string)GetValue(SeparatorStringProperty); set => SetValue(SeparatorStringProperty, value); }
        public DataTemplate ItemTemplate { get => (DataTemplate)GetValue(ItemTemplateProperty); set => SetValue(ItemTemplateProperty, value); }

        public event RoutedEventHandler SelectedIndexChanged { add => AddHandler(SelectedIndexChangedEvent, value); remove => RemoveHandler(SelectedIndexChangedEvent, value); }
        public event ProcessNewValueEventHandler ProcessNewValue { add => AddHandler(ProcessNewValueEvent, value); remove => RemoveHandler(ProcessNewValueEvent, value); }

        internal bool IsMultiSelect => StyleSettings?.IsMultiSelect ?? false;

        /// <summary>The list the editor picks from: ItemsSource, or the XAML Items.</summary>
        public IList<object> GetItemsList()
        {
            var source = ItemsSource;
            if (source == null) return Items.ToList();
            if (source is IListSource ls) source = ls.GetList();
            return source is IEnumerable e ? e.Cast<object>().ToList() : new List<object>();
        }

        /// <summary>An item's value: its ValueMember; for an item written in XAML (ComboBoxEditItem), its content (the text the program compares).</summary>
        public object GetItemValue(object item) => item is ComboBoxEditItem cbi && string.IsNullOrEmpty(ValueMember) ? cbi.Content : MemberReader.Read(item, ValueMember);
        public object GetDisplayValue(object item) => item is ComboBoxEditItem cbi && string.IsNullOrEmpty(DisplayMember) ? cbi.Content : MemberReader.Read(item, DisplayMember);

        public object GetItemFromValue(object value) => GetItemsList().FirstOrDefault(i => MemberReader.ValueEquals(GetItemValue(i), value));

        public string GetDisplayText(object editValue) => FormatDisplayText(editValue);

        /// <summary>Reads the items again (after the source list changed) and re-selects the item of EditValue.</summary>
        public void RefreshData() => SyncSelectionFromEditValue();

        protected override string FormatDisplayText(object value)
        {
            if (IsMultiSelect && value is IEnumerable values && !(value is string))
                return string.Join(SeparatorString ?? ", ", values.Cast<object>().Select(v => Convert.ToString(GetDisplayValue(GetItemFromValue(v) ?? v))));
            if (value == null) return base.FormatDisplayText(null);
            var item = GetItemFromValue(value);
            return base.FormatDisplayText(item != null ? GetDisplayValue(item) : value);
        }

        void OnItemsSourceChanged(object oldValue, object newValue)
        {
            if (oldValue is INotifyCollectionChanged o) o.CollectionChanged -= OnSourceCollectionChanged;
            if (newValue is INotifyCollectionChanged n) n.CollectionChanged += OnSourceCollectionChanged;
            SyncSelectionFromEditValue();
        }

        void OnSourceCollectionChanged(object sender, NotifyCollectionChangedEventArgs e) => SyncSelectionFromEditValue();

        protected override void OnEditValueApplied(object oldValue, object newValue)
        {
            base.OnEditValueApplied(oldValue, newValue);
            SyncSelectionFromEditValue();
        }

        void SyncSelectionFromEditValue()
        {
            if (syncing) return;
            if (pendingIndex >= 0 && EditValue == null)
            {
                // An index set (in XAML) before the items arrived is applied once they are there.
                var items = GetItemsList();
                if (pendingIndex < items.Count)
                {
                    var item = items[pendingIndex];
                    pendingIndex = -1;
                    SetEditValueFromEditor(GetItemValue(item));
                    if (EditValue != null) return;
                }
            }
            syncing = true;
            int oldIndex = SelectedIndex;
            try
            {
                var list = GetItemsList();
                var value = EditValue;
                if (IsMultiSelect)
                {
                    var values = value is IEnumerable en && !(value is string) ? en.Cast<object>().ToList() : (value == null ? new List<object>() : new List<object> { value });
                    SelectedItems.Clear();
                    foreach (var item in list.Where(i => values.Any(v => MemberReader.ValueEquals(GetItemValue(i), v)))) SelectedItems.Add(item);
                    var first = SelectedItems.FirstOrDefault();
                    SetCurrentValue(SelectedItemProperty, first);
                    SetCurrentValue(SelectedIndexProperty, first == null ? -1 : list.IndexOf(first));
                }
                else
                {
                    int index = -1;
                    if (value != null)
                        for (int i = 0; i < list.Count; i++)
                            if (MemberReader.ValueEquals(GetItemValue(list[i]), value)) { index = i; break; }
                    SetCurrentValue(SelectedItemProperty, index >= 0 ? list[index] : null);
                    SetCurrentValue(SelectedIndexProperty, index);
                    SelectedItems.Clear();
                    if (index >= 0) SelectedItems.Add(list[index]);
                }
            }
            finally { syncing = false; }
            UpdateDisplayText();
            if (oldIndex != SelectedIndex) RaiseEvent(new RoutedEventArgs(SelectedIndexChangedEvent, this));
        }

        void OnSelectedItemChanged(object item)
        {
            if (syncing) return;
            SetEditValueFromEditor(item == null ? null : GetItemValue(item));
            if (EditValue == null && item == null) SyncSelectionFromEditValue();
        }

        void OnSelectedIndexChanged(int oldIndex, int newIndex)
        {
            if (syncing) return;
            var list = GetItemsList();
            if (newIndex >= list.Count) { pendingIndex = newIndex; return; }
            pendingIndex = -1;
            var item = newIndex >= 0 ? list[newIndex] : null;
            SetEditValueFromEditor(item == null ? null : GetItemValue(item));
            if (item == null) SyncSelectionFromEditValue();
            // The index was already the new one when the selection was synced: the change is announced here.
            if (oldIndex != newIndex && SelectedIndex == newIndex) RaiseEvent(new RoutedEventArgs(SelectedIndexChangedEvent, this));
        }

        protected override object ParseText(string text)
        {
            if (string.IsNullOrEmpty(text)) return null;
            var item = GetItemsList().FirstOrDefault(i => string.Equals(Convert.ToString(GetDisplayValue(i)), text, StringComparison.CurrentCultureIgnoreCase));
            if (item != null) return GetItemValue(item);
            var args = new ProcessNewValueEventArgs(ProcessNewValueEvent, text) { Source = this };
            RaiseEvent(args);
            if (args.Handled)
            {
                item = GetItemsList().FirstOrDefault(i => string.Equals(Convert.ToString(GetDisplayValue(i)), text, StringComparison.CurrentCultureIgnoreCase));
                if (item != null) return GetItemValue(item);
            }
            return text;
        }
    }

    public class ComboBoxEdit : LookUpEditBase
    {
    }

    public class MRUEdit : ComboBoxEdit
    {
        public static readonly DependencyProperty AllowEditingInputBoxProperty = DependencyProperty.Register(nameof(AllowEditingInputBox), typeof(bool), typeof(MRUEdit), new FrameworkPropertyMetadata(true));
        public bool AllowEditingInputBox { get => (bool)GetValue(AllowEditingInputBoxProperty); set => SetValue(AllowEditingInputBoxProperty, value); }

        /// <summary>Raised when the list of recent entries opens.</summary>
        public static readonly RoutedEvent PopupEvent = EventManager.RegisterRoutedEvent(nameof(Popup), RoutingStrategy.Direct, typeof(RoutedEventHandler), typeof(MRUEdit));
        public event RoutedEventHandler Popup { add => AddHandler(PopupEvent, value); remove => RemoveHandler(PopupEvent, value); }

        public override void ShowPopup()
        {
            base.ShowPopup();
            if (IsPopupOpen) RaiseEvent(new RoutedEventArgs(PopupEvent, this));
        }
    }

    /// <summary>A list editor: the selected item's value is the EditValue.</summary>
    [ContentProperty("Items")]
    public partial class ListBoxEdit : BaseEdit
    {
        public static readonly DependencyProperty ItemsSourceProperty = DependencyProperty.Register(nameof(ItemsSource), typeof(object), typeof(ListBoxEdit), new FrameworkPropertyMetadata(null, (d, e) => ((ListBoxEdit)d).SyncSelection()));
        public static readonly DependencyProperty DisplayMemberProperty = DependencyProperty.Register(nameof(DisplayMember), typeof(string), typeof(ListBoxEdit), new FrameworkPropertyMetadata(null));
        public static readonly DependencyProperty ValueMemberProperty = DependencyProperty.Register(nameof(ValueMember), typeof(string), typeof(ListBoxEdit), new FrameworkPropertyMetadata(null));
        public static readonly DependencyProperty SelectedItemProperty = DependencyProperty.Register(nameof(SelectedItem), typeof(object), typeof(ListBoxEdit),
            new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, (d, e) => ((ListBoxEdit)d).OnSelectedItemChanged(e.NewValue)));
        public static readonly DependencyProperty SelectedIndexProperty = DependencyProperty.Register(nameof(SelectedIndex), typeof(int), typeof(ListBoxEdit),
            new FrameworkPropertyMetadata(-1, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, (d, e) => ((ListBoxEdit)d).OnSelectedIndexChanged((int)e.NewValue)));
        /// <summary>
        /// Stored only: SyncSelection keeps at most one selected item and EditValue is a single
        /// value whatever settings are given, whereas the DevExpress ListBoxEdit with checked or
        /// multiple-selection settings takes a list of values.
        /// </summary>
        public static readonly DependencyProperty StyleSettingsProperty = DependencyProperty.Register(nameof(StyleSettings), typeof(BaseEditStyleSettings), typeof(ListBoxEdit), new FrameworkPropertyMetadata(null));
        public static readonly RoutedEvent SelectedIndexChangedEvent = EventManager.RegisterRoutedEvent(nameof(SelectedIndexChanged), RoutingStrategy.Direct, typeof(RoutedEventHandler), typeof(ListBoxEdit));

        bool syncing;

        public ListBoxEdit() { Items = new ListItemCollection(); SelectedItems = new ObservableCollection<object>(); }

        public object ItemsSource { get => GetValue(ItemsSourceProperty); set => SetValue(ItemsSourceProperty, value); }
        public ListItemCollection Items { get; private set; }
        public string DisplayMember { get => (string)GetValue(DisplayMemberProperty); set => SetValue(DisplayMemberProperty, value); }
        public string ValueMember { get => (string)GetValue(ValueMemberProperty); set => SetValue(ValueMemberProperty, value); }
        public object SelectedItem { get => GetValue(SelectedItemProperty); set => SetValue(SelectedItemProperty, value); }
        public int SelectedIndex { get => (int)GetValue(SelectedIndexProperty); set => SetValue(SelectedIndexProperty, value); }
        public ObservableCollection<object> SelectedItems { get; private set; }
        public BaseEditStyleSettings StyleSettings { get => (BaseEditStyleSettings)GetValue(StyleSettingsProperty); set => SetValue(StyleSettingsProperty, value); }

        public event RoutedEventHandler SelectedIndexChanged { add => AddHandler(SelectedIndexChangedEvent, value); remove => RemoveHandler(SelectedIndexChangedEvent, value); }

        IList<object> List => ItemsSource is IEnumerable e ? e.Cast<object>().ToList() : Items.ToList();

        void OnSelectedItemChanged(object item)
        {
            if (syncing) return;
            SetEditValueFromEditor(item == null ? null : MemberReader.Read(item, ValueMember));
        }

        void OnSelectedIndexChanged(int index)
        {
            if (syncing) return;
            var list = List;
            SetCurrentValue(SelectedItemProperty, index >= 0 && index < list.Count ? list[index] : null);
        }

        protected override void OnEditValueApplied(object oldValue, object newValue)
        {
            base.OnEditValueApplied(oldValue, newValue);
            SyncSelection();
        }

        void SyncSelection()
        {
            if (syncing) return;
            syncing = true;
            int old = SelectedIndex;
            try
            {
                var list = List;
                int index = -1;
                for (int i = 0; i < list.Count && EditValue != null; i++)
                    if (MemberReader.ValueEquals(MemberReader.Read(list[i], ValueMember), EditValue)) { index = i; break; }
                SetCurrentValue(SelectedItemProperty, index >= 0 ? list[index] : null);
                SetCurrentValue(SelectedIndexProperty, index);
                SelectedItems.Clear();
                if (index >= 0) SelectedItems.Add(list[index]);
            }
            finally { syncing = false; }
            if (old != SelectedIndex) RaiseEvent(new RoutedEventArgs(SelectedIndexChangedEvent, this));
        }
    }
}
