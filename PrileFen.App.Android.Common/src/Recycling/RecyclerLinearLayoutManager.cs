/*
 * Linear layout manager that reports layout and scroll events to optional callbacks and works out
 * its own prefetch positions. On each scroll step, CollectAdjacentPrefetchPositions estimates how
 * many items lie just past the visible edge in the scroll direction and passes their adapter
 * positions to PrefetchHandler. LayoutCompletedHandler fires only on the first completed layout.
 * Errors from the base layout pass are dropped.
 */
using System;
using System.Collections.Generic;
using Android.Content;
using Android.Views;
using AndroidX.RecyclerView.Widget;

namespace PrileFen.App.Android.Common.Recycling
{
    public class RecyclerLinearLayoutManager : LinearLayoutManager
    {
        /// <summary>
        /// Scroll distance, in pixels, that counts as one unit of prefetch. The scroll delta is
        /// divided by it before PrefetchPageFactor scales the result.
        /// </summary>
        private readonly int deltaPerPage = 200;

        public RecyclerLinearLayoutManager(Context context, int orientation) : base(context, orientation, false)
        {
            // Turns off the RecyclerView's own initial prefetch count; prefetching is left to
            // PrefetchHandler.
            InitialPrefetchItemCount = 0;

            PrefetchPageFactor = 1;
        }

        public Action? LayoutCompletedHandler { get; set; }

        /// <summary>
        /// Set once by the first OnLayoutCompleted and never reset for the life of this manager.
        /// </summary>
        public bool IsLayoutCompleted { get; private set; }
        /// <summary>
        /// Multiplier on the prefetch estimate. With the default of 1, a 200-pixel scroll step asks
        /// for about one viewport of items.
        /// </summary>
        public double PrefetchPageFactor { get; set; }
        public Action<IEnumerable<int>>? PrefetchHandler { get; set; }
        public Action? ScrollStateHandler { get; set; }

        /// <summary>
        /// Positions are handed to PrefetchHandler, not to layoutPrefetchRegistry, so the base
        /// RecyclerView gets nothing to prefetch from this method. With no handler set, nothing is
        /// computed.
        /// </summary>
        public override void CollectAdjacentPrefetchPositions(int dx, int dy, RecyclerView.State state, ILayoutPrefetchRegistry layoutPrefetchRegistry)
        {
            if (PrefetchHandler == null)
            {
                return;
            }

            var prefetchPositions = new List<int>();

            // Only movement along the layout axis counts. A step with no movement on that axis
            // returns without calling the handler.
            if (Orientation == Horizontal && dx == 0)
            {
                // Do not do anything on vertical dy.
                return;
            }

            if (Orientation == Vertical && dy == 0)
            {
                // Do not do anything on horizontal dx.
                return;
            }

            // With no laid-out children there is no edge item to measure from.
            if (ChildCount == 0)
            {
                return;
            }

            if (Orientation == Vertical)
            {
                if (dy > 0)
                {
                    var child = GetChildAt(ChildCount - 1);
                    var position = GetPosition(child);
                    var height = child.Height;
                    // The count is the scaled scroll share times the viewport height measured in
                    // edge-child heights. For example, with dy 100, factor 1, a height of 1000 and
                    // a child of 250, this gives 0.5 × 4 = 2 positions after the last child.
                    // Ceiling gives at least one for any positive step.
                    var count = (int)Math.Ceiling(1d * dy / deltaPerPage * PrefetchPageFactor * ((1d * Height) / height));

                    for (var i = 1; i <= count; i++)
                    {
                        // Stops at the last adapter item, so the list may hold fewer than count
                        // positions.
                        if (position + i >= ItemCount)
                        {
                            break;
                        }
                        prefetchPositions.Add(position + i);
                    }
                }
                else
                {
                    var child = GetChildAt(0);
                    var position = GetPosition(child);
                    var height = child.Height;
                    // Here dy is negative, so the leading -1 makes the count positive. Counting
                    // goes backward from the first laid-out child.
                    var count = (int)Math.Ceiling(-1d * dy / deltaPerPage * PrefetchPageFactor * ((1d * Height) / height));

                    for (var i = 1; i <= count; i++)
                    {
                        // Stops at position 0 when the first visible item is near the start.
                        if (position - i < 0)
                        {
                            break;
                        }
                        prefetchPositions.Add(position - i);
                    }
                }
            }

            if (Orientation == Horizontal)
            {
                if (dx > 0)
                {
                    var child = GetChildAt(ChildCount - 1);
                    var position = GetPosition(child);
                    var width = child.Width;
                    // Same estimate as the vertical case, measured in widths: (dx / 200 × factor)
                    // × (view width / child width), rounded up.
                    var count = (int)Math.Ceiling(1d * dx / deltaPerPage * PrefetchPageFactor * ((1d * Width) / width));

                    for (var i = 1; i <= count; i++)
                    {
                        if (position + i >= ItemCount)
                        {
                            break;
                        }
                        prefetchPositions.Add(position + i);
                    }
                }
                else
                {
                    var child = GetChildAt(0);
                    var position = GetPosition(child);
                    var width = child.Width;
                    var count = (int)Math.Ceiling(-1d * dx / deltaPerPage * PrefetchPageFactor * ((1d * Width) / width));

                    for (var i = 1; i <= count; i++)
                    {
                        if (position - i < 0)
                        {
                            break;
                        }
                        prefetchPositions.Add(position - i);
                    }
                }
            }

            // Called even when the list is empty, for example when the edge child is already the
            // last or first item.
            PrefetchHandler(prefetchPositions);
        }

        public override void OnLayoutCompleted(RecyclerView.State state)
        {
            // The base runs first, so the handler sees a finished layout.
            base.OnLayoutCompleted(state);

            if (!IsLayoutCompleted)
            {
                IsLayoutCompleted = true;
                // The IsLayoutCompleted guard makes this handler fire once, on the first completed
                // layout only.
                LayoutCompletedHandler?.Invoke();
            }
        }

        public override void OnLayoutChildren(RecyclerView.Recycler recycler, RecyclerView.State state)
        {
            // Any exception from the base layout pass is caught and dropped, so it never reaches
            // the RecyclerView. That pass then leaves the children as they were.
            try
            {
                base.OnLayoutChildren(recycler, state);
            }
            catch { }
        }

        public override void OnScrollStateChanged(int state)
        {
            // The handler runs before the base and is not given the new state value.
            ScrollStateHandler?.Invoke();
            base.OnScrollStateChanged(state);
        }
    }
}
