/*
 * Two keyed collections for grouped lists, each of which copies the given items into itself when
 * it is built and exposes the group key as Key. Grouping raises change notifications, so items
 * added later appear in a bound list; GroupingList, based on Collection, does not.
 */
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace Weldelia.Mobile.Views.Base
{
    // Generic list grouping helper
    public class Grouping<K, T> : ObservableCollection<T>
    {
        public K Key { get; private set; }
        public Grouping(K key, IEnumerable<T> items)
        {
            Key = key;
            foreach (var item in items)
                Items.Add(item);
        }
    }
    public class GroupingList<K, T> : System.Collections.ObjectModel.Collection<T>
    {
        public K Key { get; private set; }
        public GroupingList(K key, IEnumerable<T> items)
        {
            Key = key;
            foreach (var item in items)
                Items.Add(item);
        }
    }
}
