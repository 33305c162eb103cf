// Stand-in for the DevExpress Office core and rich-edit import (not served by any registry here): the
// collection helpers of their namespaces that the program calls (list.ToObservableCollection(),
// new ObservableRangeCollection<T>(items)).
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace DevExpress.Office.Model
{
    public static class CollectionExtensions
    {
        /// <summary>A new observable collection holding the items, in order.</summary>
        public static ObservableCollection<T> ToObservableCollection<T>(this IEnumerable<T> source)
            => new ObservableCollection<T>(source ?? Enumerable.Empty<T>());
    }
}

namespace DevExpress.XtraRichEdit.Import.OpenXml
{
    /// <summary>An observable collection filled from a sequence (the program binds a look-up to one).</summary>
    public class ObservableRangeCollection<T> : ObservableCollection<T>
    {
        public ObservableRangeCollection() { }
        public ObservableRangeCollection(IEnumerable<T> collection) : base(collection ?? Enumerable.Empty<T>()) { }
    }
}
