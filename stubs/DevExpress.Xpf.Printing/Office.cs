// Stand-in for the DevExpress Office core (not served by any registry here): the collection helper of
// its namespace that the program calls (list.ToObservableCollection()).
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
