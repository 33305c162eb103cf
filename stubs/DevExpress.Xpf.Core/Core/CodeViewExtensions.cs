// Stand-in for DevExpress WPF (not served by any registry here): the collection helper of the code
// view namespace that the program calls to append rows to a collection.
using System.Collections.Generic;

namespace DevExpress.Xpf.CodeView
{
    public static class Extensions
    {
        /// <summary>Adds each item of items to collection, in order.</summary>
        public static void AddRange<T>(this ICollection<T> collection, IEnumerable<T> items)
        {
            if (collection == null || items == null) return;
            foreach (T item in items)
                collection.Add(item);
        }
    }
}
