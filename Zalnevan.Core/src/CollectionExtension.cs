namespace Zalnevan.Core
{
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Linq;

    public static class CollectionExtension
    {
        /// <summary>
        /// Inserts by binary search into a collection already sorted by the comparer; an item
        /// equal to others goes after them.
        /// </summary>
        public static void AddSorted<T>(this ObservableCollection<T> collection, T item, IComparer<T> comparer)
        {
            int low = 0;
            int high = collection.Count;
            while (low < high)
            {
                int middle = (low + high) / 2;
                if (comparer.Compare(collection[middle], item) <= 0)
                {
                    low = middle + 1;
                }
                else
                {
                    high = middle;
                }
            }
            collection.Insert(low, item);
        }

        /// <summary>
        /// Removes every matching item and returns how many went.
        /// </summary>
        public static int RemoveAll<T>(this ObservableCollection<T> collection, Func<T, bool> match)
        {
            int removed = 0;
            for (int i = collection.Count - 1; i >= 0; i--)
            {
                if (match(collection[i]))
                {
                    collection.RemoveAt(i);
                    removed++;
                }
            }
            return removed;
        }

        /// <summary>
        /// Adds the extra items and sorts the whole collection once; equal items keep their order.
        /// </summary>
        public static void ResortWithExtra<T>(this ObservableCollection<T> collection, IEnumerable<T> extra, IComparer<T> comparer)
        {
            var sorted = collection.Concat(extra).OrderBy(x => x, comparer).ToList();
            collection.Clear();
            foreach (var item in sorted)
            {
                collection.Add(item);
            }
        }

        public static bool IsEmpty<T>(this IEnumerable<T> source)
        {
            return !source.Any();
        }
    }
}
