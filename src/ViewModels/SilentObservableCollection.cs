/*
 * Adds a batch of items to an observable collection while raising one collection change
 * notification for the whole batch instead of one per item.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;

namespace Galvalia.ViewModels
{
    public class SilentObservableCollection<T> : ObservableCollection<T>
    {

        public void AddRange(IEnumerable<T> enumerable)
        {

            CheckReentrancy();
            int startIndex = this.Count;

            // Items is the wrapped inner list, so these adds raise no per-item events; the single
            // Reset below covers the whole batch.
            foreach (T item in enumerable)
                this.Items.Add(item);

            // A single Reset is raised, as collection views do not accept multi-item Add events.
            OnCollectionChanged
             (new NotifyCollectionChangedEventArgs
              (NotifyCollectionChangedAction.Reset));



            OnPropertyChanged(new PropertyChangedEventArgs("Count"));
            OnPropertyChanged(new PropertyChangedEventArgs("Item[]"));

        }
    }
}
