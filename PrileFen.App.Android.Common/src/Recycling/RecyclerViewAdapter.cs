/*
 * RecyclerView adapter whose item count is set directly and whose view creation, binding,
 * unbinding and click handling all come from optional callbacks. Each item's view type is its
 * layout resource id, so OnCreateViewHolder inflates that resource directly. NotifyChanged turns a
 * new count and a range of changed positions into the matching insert, remove and change
 * notifications.
 */
using System;
using PrileFen.App.Common.Services;
using Android.Views;
using AndroidX.RecyclerView.Widget;
using Range = PrileFen.App.Common.Services.Range;

namespace PrileFen.App.Android.Common.Recycling
{
    public class RecyclerViewAdapter : RecyclerView.Adapter
    {
        /// <summary>
        /// Changed only through NotifyChanged, so ItemCount and the notifications sent to the
        /// RecyclerView stay in step.
        /// </summary>
        private int itemCount;

        public RecyclerViewAdapter(int count)
        {
            itemCount = count;
        }

        public Func<int, int>? ViewResourceProvider { get; set; }

        public Action<RecyclerViewHolder, int>? InitializationProvider { get; set; }
        public Action<RecyclerViewHolder, int>? BindingProvider { get; set; }
        public Action<RecyclerViewHolder>? UnbindingProvider { get; set; }

        public Action<RecyclerViewHolder>? ClickedHandler { get; set; }
        public Func<RecyclerViewHolder, bool>? LongClickedHandler { get; set; }

        /// <summary>
        /// Marks every item as changed. With a count of 0 the range is unused, because the overload
        /// returns early.
        /// </summary>
        public void NotifyChanged(int count)
        {
            NotifyChanged(count, count > 0 ? new Range(0, count - 1) : new Range(0, 0));
        }

        /// <summary>
        /// Example: old count 5, new count 8, range (2, 6). Positions 5–7 are reported as inserted,
        /// end = min(min(4, 7), 6) = 4, and positions 2–4 are reported as changed.
        /// </summary>
        public void NotifyChanged(int count, Range range)
        {
            var oldItemCount = itemCount;
            itemCount = count;

            if (oldItemCount < count)
            {
                base.NotifyItemRangeInserted(oldItemCount, count - oldItemCount);
            }
            else if (count < oldItemCount)
            {
                // Example: going from 8 items to 5 removes positions 5–7.
                base.NotifyItemRangeRemoved(count, oldItemCount - count);
            }

            // Nothing is left to mark as changed once the list is empty.
            if (count == 0)
            {
                return;
            }

            var start = range.Start;
            // The changed range is clipped to items that existed both before and after, so newly
            // inserted or removed positions are never also reported as changed.
            var end = Math.Min(Math.Min(oldItemCount - 1, count - 1), range.End);

            if (start > end)
            {
                return;
            }

            // The count covers start through end inclusive.
            base.NotifyItemRangeChanged(range.Start, end - range.Start + 1);
        }

        public override int ItemCount
        {
            get
            {
                return itemCount;
            }
        }

        public override void OnBindViewHolder(RecyclerView.ViewHolder holder, int position)
        {
            // Holders always come from OnCreateViewHolder, so the cast to RecyclerViewHolder
            // holds.
            BindingProvider?.Invoke(holder as RecyclerViewHolder, position);

            // Listeners are set on every bind, and only when the item view is clickable. Each new
            // listener replaces the one from the holder's previous position.
            if (ClickedHandler != null && holder.ItemView.Clickable)
            {
                holder.ItemView.SetOnClickListener(new ItemClickListener(() =>
                {
                    ClickedHandler(holder as RecyclerViewHolder);
                }));
            }

            if (LongClickedHandler != null && holder.ItemView.LongClickable)
            {
                holder.ItemView.SetOnLongClickListener(new ItemLongClickListener(() =>
                {
                    return LongClickedHandler(holder as RecyclerViewHolder);
                }));
            }
        }

        /// <summary>
        /// Only the click listener is cleared here; a long-click listener stays on the view until
        /// the next bind replaces it.
        /// </summary>
        public override void OnViewRecycled(Java.Lang.Object holder)
        {
            UnbindingProvider?.Invoke(holder as RecyclerViewHolder);

            (holder as RecyclerViewHolder).ItemView.SetOnClickListener(null);
            base.OnViewRecycled(holder);
        }

        public override RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType)
        {
            // The viewType argument is the layout resource id returned by GetItemViewType.
            var viewHolder = new RecyclerViewHolder(LayoutInflater.From((parent).Context).Inflate(viewType, parent, false));
            InitializationProvider?.Invoke(viewHolder, viewType);
            return viewHolder;
        }

        /// <summary>
        /// ViewResourceProvider is invoked without a null check, so it must be set before the
        /// RecyclerView asks for view types.
        /// </summary>
        public override int GetItemViewType(int position)
        {
            return ViewResourceProvider(position);
        }

        private class ItemClickListener : Java.Lang.Object, View.IOnClickListener
        {
            private readonly Action handler;

            public ItemClickListener(Action handler)
            {
                this.handler = handler;
            }

            public void OnClick(View v)
            {
                handler();
            }
        }

        private class ItemLongClickListener : Java.Lang.Object, View.IOnLongClickListener
        {
            private readonly Func<bool> handler;

            public ItemLongClickListener(Func<bool> handler)
            {
                this.handler = handler;
            }

            public bool OnLongClick(View v)
            {
                return handler();
            }
        }
    }
}
