// Stand-in for Syncfusion.Data (part of the Syncfusion WPF grid, paid licence, not served here):
// the record view the grid shows over its items (records, sorting, filtering, property access),
// with the members the program calls. Works on the item list through reflection.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Reflection;

namespace Syncfusion.Data
{
    public enum DataReflectionMode { Default, Value }

    public enum SummaryType { CountAggregate, DoubleAggregate, Custom }

    public class SortColumnDescription
    {
        public string ColumnName { get; set; }
        public System.ComponentModel.ListSortDirection SortDirection { get; set; }
    }

    public class SortColumnDescriptions : ObservableCollection<SortColumnDescription> { }

    /// <summary>An entry of the view: a record (one item) or a group/summary row.</summary>
    public abstract class NodeEntry
    {
        public int Level { get; set; }
        public virtual bool IsRecords => false;
    }

    public class RecordEntry : NodeEntry
    {
        public RecordEntry(object data)
        {
            Data = data;
        }

        public object Data { get; set; }
        public override bool IsRecords => true;
    }

    public class SummaryRecordEntry : NodeEntry { }

    public class RecordsListBase : List<RecordEntry>
    {
        public RecordsListBase() { }
        public RecordsListBase(IEnumerable<RecordEntry> records) : base(records) { }
    }

    public class RecordsList : RecordsListBase
    {
        public RecordsList() { }
        public RecordsList(IEnumerable<RecordEntry> records) : base(records) { }
    }

    public interface IPropertyAccessProvider
    {
        object GetValue(object record, string propertyName);
        bool SetValue(object record, string propertyName, object value);
    }

    /// <summary>Reads and writes properties by name (dotted paths too) through reflection.</summary>
    public class PropertyAccessProvider : IPropertyAccessProvider
    {
        /// <summary>A property's value; dynamic rows (IDictionary&lt;string, object&gt;, e.g. ExpandoObject) are read by key.</summary>
        public object GetValue(object record, string propertyName)
        {
            object current = record;
            foreach (string part in (propertyName ?? string.Empty).Split('.'))
            {
                if (current == null) return null;
                if (current is IDictionary<string, object> fields)
                {
                    current = fields.TryGetValue(part, out object field) ? field : null;
                    continue;
                }
                PropertyInfo property = current.GetType().GetProperty(part);
                if (property == null) return null;
                current = property.GetValue(current);
            }
            return current;
        }

        public bool SetValue(object record, string propertyName, object value)
        {
            string[] parts = (propertyName ?? string.Empty).Split('.');
            object target = record;
            for (int i = 0; i < parts.Length - 1 && target != null; i++)
                target = target.GetType().GetProperty(parts[i])?.GetValue(target);
            if (target == null) return false;
            if (target is IDictionary<string, object> fields)
            {
                fields[parts[parts.Length - 1]] = value;
                return true;
            }
            PropertyInfo property = target.GetType().GetProperty(parts[parts.Length - 1]);
            if (property == null || !property.CanWrite) return false;
            Type type = Nullable.GetUnderlyingType(property.PropertyType) ?? property.PropertyType;
            object converted = value == null || type.IsInstanceOfType(value) ? value : Convert.ChangeType(value, type);
            property.SetValue(target, converted);
            return true;
        }
    }

    public interface ICollectionViewAdv : ICollectionView
    {
        RecordsList Records { get; }
        Predicate<object> Filter { get; set; }
        SortColumnDescriptions SortDescriptionsAdv { get; }
        IPropertyAccessProvider GetPropertyAccessProvider();
        void RefreshFilter();
        void RefreshFilter(bool refreshView);
        RecordEntry GetRecordAt(int index);
        void BeginInit();
        void EndInit();
    }

    /// <summary>The view over the grid's items: a filtered and sorted list of records.</summary>
    public class CollectionViewAdv : ICollectionViewAdv, INotifyPropertyChanged
    {
        private readonly IEnumerable _source;
        private readonly PropertyAccessProvider _accessor = new PropertyAccessProvider();
        private RecordsList _records = new RecordsList();
        private object _currentItem;
        private int _currentPosition = -1;
        private int _deferLevel;

        public CollectionViewAdv(IEnumerable source)
        {
            _source = source ?? Array.Empty<object>();
            if (_source is System.Collections.Specialized.INotifyCollectionChanged incc)
                incc.CollectionChanged += OnSourceChanged;
            SortDescriptionsAdv.CollectionChanged += (s, e) => Refresh();
            Refresh();
        }

        private void OnSourceChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e) => Refresh();

        /// <summary>Stops following the source (the grid got other items).</summary>
        internal void Detach()
        {
            if (_source is System.Collections.Specialized.INotifyCollectionChanged incc)
                incc.CollectionChanged -= OnSourceChanged;
        }

        public RecordsList Records => _records;
        public IEnumerable SourceCollection => _source;
        public SortColumnDescriptions SortDescriptionsAdv { get; } = new SortColumnDescriptions();

        private Predicate<object> _filter;
        public Predicate<object> Filter
        {
            get => _filter;
            set { _filter = value; Refresh(); }
        }

        public IPropertyAccessProvider GetPropertyAccessProvider() => _accessor;

        public void RefreshFilter() => Refresh();

        /// <summary>Filters the records again (the argument only says whether the grid asked for it).</summary>
        public void RefreshFilter(bool refreshView) => Refresh();

        public RecordEntry GetRecordAt(int index) => index >= 0 && index < _records.Count ? _records[index] : null;

        public void BeginInit() => _deferLevel++;

        public void EndInit()
        {
            if (_deferLevel > 0) _deferLevel--;
            if (_deferLevel == 0) Refresh();
        }

        public void Refresh()
        {
            if (_deferLevel > 0) return;
            IEnumerable<object> items = _source.Cast<object>();
            if (_filter != null)
                items = items.Where(i => _filter(i));
            IOrderedEnumerable<object> ordered = null;
            foreach (SortColumnDescription sort in SortDescriptionsAdv)
            {
                string name = sort.ColumnName;
                Func<object, object> key = i => _accessor.GetValue(i, name);
                bool desc = sort.SortDirection == System.ComponentModel.ListSortDirection.Descending;
                ordered = ordered == null
                    ? (desc ? items.OrderByDescending(key, Comparer<object>.Default) : items.OrderBy(key, Comparer<object>.Default))
                    : (desc ? ordered.ThenByDescending(key, Comparer<object>.Default) : ordered.ThenBy(key, Comparer<object>.Default));
            }
            _records = new RecordsList((ordered ?? items).Select(i => new RecordEntry(i)));
            CollectionChanged?.Invoke(this, new System.Collections.Specialized.NotifyCollectionChangedEventArgs(System.Collections.Specialized.NotifyCollectionChangedAction.Reset));
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Records)));
        }

        // ICollectionView
        public System.Globalization.CultureInfo Culture { get; set; }
        public bool Contains(object item) => _records.Any(r => Equals(r.Data, item));
        Predicate<object> ICollectionView.Filter { get => Filter; set => Filter = value; }
        public bool CanFilter => true;
        public SortDescriptionCollection SortDescriptions { get; } = new SortDescriptionCollection();
        public bool CanSort => true;
        /// <summary>
        /// CanGroup is fixed to false and Groups is null, so this view never groups its records;
        /// Syncfusion's view does group them, by the grid's group column descriptions.
        /// </summary>
        public bool CanGroup => false;
        public ObservableCollection<GroupDescription> GroupDescriptions { get; } = new ObservableCollection<GroupDescription>();
        public ReadOnlyObservableCollection<object> Groups => null;
        public bool IsEmpty => _records.Count == 0;
        public IDisposable DeferRefresh() { BeginInit(); return new Deferral(this); }
        public object CurrentItem => _currentItem;
        public int CurrentPosition => _currentPosition;
        public bool IsCurrentAfterLast => _currentPosition >= _records.Count;
        public bool IsCurrentBeforeFirst => _currentPosition < 0;
        public event CurrentChangingEventHandler CurrentChanging;
        public event EventHandler CurrentChanged;
        public event System.Collections.Specialized.NotifyCollectionChangedEventHandler CollectionChanged;
        public event PropertyChangedEventHandler PropertyChanged;

        public bool MoveCurrentTo(object item)
        {
            int index = _records.FindIndex(r => Equals(r.Data, item));
            return MoveCurrentToPosition(index);
        }

        public bool MoveCurrentToFirst() => MoveCurrentToPosition(0);
        public bool MoveCurrentToLast() => MoveCurrentToPosition(_records.Count - 1);
        public bool MoveCurrentToNext() => MoveCurrentToPosition(_currentPosition + 1);
        public bool MoveCurrentToPrevious() => MoveCurrentToPosition(_currentPosition - 1);

        public bool MoveCurrentToPosition(int position)
        {
            var changing = new CurrentChangingEventArgs();
            CurrentChanging?.Invoke(this, changing);
            if (changing.Cancel) return false;
            _currentPosition = position;
            _currentItem = position >= 0 && position < _records.Count ? _records[position].Data : null;
            CurrentChanged?.Invoke(this, EventArgs.Empty);
            return _currentItem != null;
        }

        public IEnumerator GetEnumerator() => _records.Select(r => r.Data).GetEnumerator();

        private sealed class Deferral : IDisposable
        {
            private readonly CollectionViewAdv _view;
            public Deferral(CollectionViewAdv view) { _view = view; }
            public void Dispose() => _view.EndInit();
        }
    }
}

namespace Syncfusion.Data.Extensions
{
    public static class EnumerableExtensions
    {
        /// <summary>A new observable collection holding the items, in order.</summary>
        public static System.Collections.ObjectModel.ObservableCollection<T> ToObservableCollection<T>(this System.Collections.Generic.IEnumerable<T> source)
            => new System.Collections.ObjectModel.ObservableCollection<T>(source ?? System.Linq.Enumerable.Empty<T>());

        /// <summary>Moves the item at oldIndex to newIndex (the items between shift by one).</summary>
        public static void MoveTo(this IList list, int oldIndex, int newIndex)
        {
            if (list == null || oldIndex == newIndex || oldIndex < 0 || oldIndex >= list.Count || newIndex < 0 || newIndex >= list.Count) return;
            object item = list[oldIndex];
            list.RemoveAt(oldIndex);
            list.Insert(newIndex, item);
        }
    }
}
