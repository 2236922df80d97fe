/*
 * An ObservableCollection that can swap its whole content while raising one set of notifications
 * instead of one per item.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;

namespace DraveRen.Models
{
    public class RangeObservableCollection<T> : ObservableCollection<T>
    {
        // Sostituisce tutto il contenuto con una sola notifica Reset
        public void ReplaceWith(IEnumerable<T> items)
        {
            // Throws if called from a CollectionChanged handler while other handlers are
            // subscribed, as the other ObservableCollection changes do.
            CheckReentrancy();
            Items.Clear();
            // Null is accepted and leaves the collection empty.
            if (items != null)
            {
                foreach (var item in items)
                    Items.Add(item);
            }
            // Count and the indexer are announced first; then Reset tells bound lists to reload
            // everything.
            OnPropertyChanged(new PropertyChangedEventArgs("Count"));
            OnPropertyChanged(new PropertyChangedEventArgs("Item[]"));
            OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
        }
    }
}
