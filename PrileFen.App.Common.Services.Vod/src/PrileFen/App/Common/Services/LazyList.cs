using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace PrileFen.App.Common.Services
{
    /// <summary>
    /// A lazy list provides a kind of virtualized representation of a collection of objects. The collection is represented by a count of the
    /// total number of objects in the collection plus the readily retrievable subset of these objects. The subset can be asynchronously loaded.
    /// </summary>
    /// <typeparam name="T">The type of the objects in this lazy list.</typeparam>
    public class LazyList<T> : IReadOnlyList<T>
    {
        /// <summary>
        /// Slot i holds item i, and unloaded slots hold default(T). Its length is kept equal to
        /// Count, except that the parameterless constructor leaves Count at 0 with an empty list.
        /// </summary>
        private readonly List<T> list;
        private readonly Action<int> loadingAction;
        /// <summary>
        /// These hold the last count or range set while nobody was observing. Only the latest value
        /// is kept, and it is replayed to the first subscriber of the matching event.
        /// </summary>
        private int? pendingCountChanged;
        private Range pendingRangeLoaded;
        private EventHandler<Range> rangeLoaded;
        private EventHandler<int> countChanged;

        /// <summary>
        /// Initializes a new instance of the <see cref="LazyList{T}"/> class.
        /// </summary>
        public LazyList()
        {
            Count = 0;
            list = new List<T>();
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="LazyList{T}"/> class.
        /// </summary>
        /// <param name="count">The total number of items in this lazy list.</param>
        /// <param name="loadingAction">The loading action, which is used to lazily load more items.</param>
        /// <param name="initialItems">The initial items in this lazy list.</param>
        public LazyList(int count, Action<int> loadingAction, IEnumerable<T> initialItems)
        {
            Count = count;
            this.loadingAction = loadingAction;
            // Every index below count is pre-filled with default(T) so the indexer and SetRange
            // can write by position. Initial items beyond count make the copy loop throw.
            list = Enumerable.Range(0, count).Select(i => default(T)).ToList();

            // initialItems is enumerated again on each pass. A lazy sequence therefore gets
            // re-evaluated, costing O(n²) for n items.
            for (var i = 0; i < initialItems.Count(); ++i)
                list[i] = initialItems.ElementAt(i);
        }

        /// <summary>
        /// Occurs when a range of items has been successfully lazily loaded.
        /// </summary>
        public event EventHandler<Range> RangeLoaded
        {
            add
            {
                // Comparing before and after means ObserverChanged fires only when the list moves
                // between "no subscribers" and "some subscribers". Adding a second handler raises
                // nothing.
                var wasObserved = IsObserved;
                rangeLoaded += value;
                var isObserved = IsObserved;
                if (wasObserved == isObserved)
                return;

                // A range loaded while unobserved is delivered now, on the subscribing thread,
                // before ObserverChanged. It is cleared first so it is never delivered twice.
                if (isObserved && pendingRangeLoaded != null)
                {
                    var range = pendingRangeLoaded;
                    pendingRangeLoaded = null;
                    rangeLoaded?.Invoke(this, range);
                }

                ObserverChanged?.Invoke(this, isObserved);
            }
            remove
            {
                var wasObserved = IsObserved;
                rangeLoaded -= value;
                var isObserved = IsObserved;
                if (wasObserved == isObserved)
                    return;

                ObserverChanged?.Invoke(this, isObserved);
            }
        }

        /// <summary>
        /// Occurs when the count of items of this lazy list has changed.
        /// </summary>
        public event EventHandler<int> CountChanged
        {
            add
            {
                var wasObserved = IsObserved;
                countChanged += value;
                var isObserved = IsObserved;
                if (wasObserved == isObserved)
                    return;

                // Same replay as for RangeLoaded. A count set while unobserved reaches the first
                // subscriber, and only once.
                if (isObserved && pendingCountChanged != null)
                {
                    var count = pendingCountChanged.Value;
                    pendingCountChanged = null;
                    countChanged?.Invoke(this, count);
                }

                ObserverChanged?.Invoke(this, isObserved);
            }
            remove
            {
                var wasObserved = IsObserved;
                countChanged -= value;
                var isObserved = IsObserved;
                if (wasObserved == isObserved)
                    return;

                ObserverChanged?.Invoke(this, isObserved);
            }
        }

        /// <summary>
        /// Occurs when the observer count of this lazy list changes from or to zero.
        /// </summary>
        public event EventHandler<bool> ObserverChanged;

        /// <summary>
        /// Gets the total number of items of this lazy list.
        /// </summary>
        public int Count { get; private set; }

        /// <summary>
        /// Gets a value indicating whether or not this lazy list is being observed.
        /// </summary>
        public bool IsObserved => rangeLoaded != null || countChanged != null;

        /// <summary>
        /// Gets the item at the specified index if it has been loaded.
        /// </summary>
        /// <param name="index">The zero-based index of the element to get.</param>
        /// <returns>The item at the specified index or the default value.</returns>
        public T this[int index]
        {
            get
            {
                // An index outside the list returns default instead of throwing. This is the same
                // value an unloaded slot gives, so callers cannot tell the two apart.
                if (index < list.Count && index >= 0) return list[index];
                return default;
            }
        }

        /// <summary>
        /// Returns an enumerator that iterates through the loaded items of this lazy list.
        /// </summary>
        /// <returns>An enumerator that can be used to iterate through this lazy list.</returns>
        public IEnumerator<T> GetEnumerator()
        {
            return list.GetEnumerator();
        }

        /// <summary>
        /// Determines the index of a specific item in the loaded items of this lazy list.
        /// </summary>
        /// <param name="item">The item to locate in this lazy list.</param>
        /// <returns>The index of the item within the loaded items if it was found; otherwise, -1.</returns>
        public int IndexOf(T item)
        {
            return list.IndexOf(item);
        }

        /// <summary>
        /// Returns an enumerator that iterates through the loaded items of this lazy list.
        /// </summary>
        /// <returns>An enumerator that can be used to iterate through this lazy list.</returns>
        IEnumerator IEnumerable.GetEnumerator()
        {
            return list.GetEnumerator();
        }

        /// <summary>
        /// Asynchronously loads the item at the specified <paramref name="index"/>. Can have no effect if the item is already loaded or
        /// is already being loaded.
        /// </summary>
        /// <param name="index">The zero-based index of the element to load.</param>
        public void Load(int index)
        {
            // The loading action runs on a thread-pool thread, and any exception it throws stays
            // in the discarded task. It is expected to call SetRange or SetCount back, so their
            // events may fire off the caller's thread.
            Task.Run(() => loadingAction?.Invoke(index));
        }

        /// <summary>
        /// Sets the loaded state of a range of items.
        /// </summary>
        /// <param name="start">The zero-based index on which to start.</param>
        /// <param name="items">The loaded items.</param>
        public void SetRange(int start, IEnumerable<T> items)
        {
            // The items are written in place, so start + items.Count() must not exceed Count or
            // the write throws. The sequence is re-enumerated on every pass.
            for (var i = 0; i < items.Count(); ++i)
                list[start + i] = items.ElementAt(i);

            // End is inclusive, so 3 items at start 10 give 10..12. An empty sequence still
            // reports the one-slot range start..start.
            var range = new Range(start, items.Count() > 0 ? start + items.Count() - 1 : start);
            // While unobserved, only the most recent range is kept. Earlier pending ranges are
            // overwritten, not merged.
            if (IsObserved)
            {
                rangeLoaded?.Invoke(this, range);
                return;
            }

            pendingRangeLoaded = range;
        }

        /// <summary>
        /// Sets the total number of items of this lazy list.
        /// </summary>
        /// <param name="count">The total number of items of this lazy list.</param>
        public void SetCount(int count)
        {
            if (Count == count)
                return;

            Count = count;
            // Growing pads the list with default(T) slots. Shrinking drops the loaded items past
            // the new count, so index and Count stay in step.
            if (list.Count < count)
                list.AddRange(Enumerable.Range(0, count - list.Count).Select(i => default(T)).ToList());

            if (list.Count > count)
                list.RemoveRange(count, list.Count - count);

            if (IsObserved)
            {
                countChanged?.Invoke(this, count);
                return;
            }

            pendingCountChanged = count;
        }
    }
}
