// Stand-in for AndroidX.RecyclerView: after an adapter is set or notifies a change, the next turn of
// the UI queue creates and binds a view holder for every item (no scrolling window: all items are
// "on screen"), then lets the layout manager lay out and complete, as on Android.
using Android.Content;
using Android.Graphics;
using Android.StandIn;
using Android.Util;
using Android.Views;

namespace AndroidX.RecyclerView.Widget
{
    public class RecyclerView : ViewGroup
    {
        public const int Horizontal = 0;
        public const int Vertical = 1;
        public const int ScrollStateIdle = 0;
        public const int ScrollStateDragging = 1;
        public const int ScrollStateSettling = 2;
        public const int NoPosition = -1;

        private readonly List<ItemDecoration> decorations = new List<ItemDecoration>();

        private readonly List<OnScrollListener> scrollListeners = new List<OnScrollListener>();

        private readonly List<ViewHolder> holders = new List<ViewHolder>();

        private Adapter adapter;

        private LayoutManager layoutManager;

        private bool layoutPending;

        private int laidOutCount;

        public RecyclerView(Context context) : base(context)
        {
        }

        public RecyclerView(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }

        public RecyclerView(Context context, IAttributeSet attrs, int defStyle) : base(context, attrs)
        {
        }

        public bool HasFixedSize { get; set; }

        public int ScrollState { get; private set; } = ScrollStateIdle;

        public int ItemDecorationCount => this.decorations.Count;

        public ItemAnimator ItemAnimatorValue { get; private set; }

        public bool NestedScrollingEnabled { get; set; } = true;

        public Adapter GetAdapter() => this.adapter;

        public void SetAdapter(Adapter value)
        {
            this.adapter?.Detach(this);
            this.RecycleAll();
            this.adapter = value;
            this.adapter?.Attach(this);
            this.RequestItemsLayout();
        }

        /// <summary>
        /// removeAndRecycleExistingViews is ignored here, and every old holder is recycled as in
        /// SetAdapter. RecyclerView keeps the existing views when the flag is false.
        /// </summary>
        public void SwapAdapter(Adapter value, bool removeAndRecycleExistingViews) => this.SetAdapter(value);

        public LayoutManager GetLayoutManager() => this.layoutManager;

        public void SetLayoutManager(LayoutManager value)
        {
            this.layoutManager = value;
            if (value != null)
            {
                value.RecyclerView = this;
            }
            this.RequestItemsLayout();
        }

        public void SetItemAnimator(ItemAnimator animator) => this.ItemAnimatorValue = animator;

        /// <summary>
        /// The given pool is dropped in this stub. RecyclerView would share it with its other
        /// users.
        /// </summary>
        public void SetRecycledViewPool(RecycledViewPool pool)
        {
        }

        /// <summary>
        /// Returns a new, unconnected pool on each call, unlike RecyclerView, which returns the one
        /// pool it actually uses.
        /// </summary>
        public RecycledViewPool GetRecycledViewPool() => new RecycledViewPool();

        public void AddItemDecoration(ItemDecoration decoration) => this.decorations.Add(decoration);

        public ItemDecoration GetItemDecorationAt(int index) => this.decorations[index];

        public void RemoveItemDecorationAt(int index) => this.decorations.RemoveAt(index);

        public void RemoveItemDecoration(ItemDecoration decoration) => this.decorations.Remove(decoration);

        public void AddOnScrollListener(OnScrollListener listener) => this.scrollListeners.Add(listener);

        public void RemoveOnScrollListener(OnScrollListener listener) => this.scrollListeners.Remove(listener);

        public void ClearOnScrollListeners() => this.scrollListeners.Clear();

        public ViewHolder GetChildViewHolder(View child) => this.holders.FirstOrDefault(h => h.ItemView == child);

        public ViewHolder FindViewHolderForAdapterPosition(int position) => position >= 0 && position < this.holders.Count ? this.holders[position] : null;

        public ViewHolder FindViewHolderForLayoutPosition(int position) => this.FindViewHolderForAdapterPosition(position);

        public int GetChildAdapterPosition(View child) => this.holders.FindIndex(h => h.ItemView == child);

        public int GetChildLayoutPosition(View child) => this.GetChildAdapterPosition(child);

        public int ComputeVerticalScrollOffset() => this.ScrollY;

        public int ComputeHorizontalScrollOffset() => this.ScrollX;

        public void ScrollToPosition(int position) => this.layoutManager?.ScrollToPosition(position);

        /// <summary>
        /// Jumps at once, exactly like ScrollToPosition, where RecyclerView animates a smooth
        /// scroll to the item.
        /// </summary>
        public void SmoothScrollToPosition(int position) => this.ScrollToPosition(position);

        public void ScrollBy(int x, int y) => this.Scroll(x, y);

        /// <summary>
        /// Moves at once and reports dragging, then idle. RecyclerView animates this scroll and
        /// reports ScrollStateSettling while it runs.
        /// </summary>
        public void SmoothScrollBy(int dx, int dy) => this.Scroll(dx, dy);

        /// <summary>
        /// Empty here, since no scroll in this stub runs over time and there is nothing to stop.
        /// </summary>
        public void StopScroll()
        {
        }

        /// <summary>What a drag does: the scroll listeners and the layout manager's prefetch hear it.</summary>
        public void Scroll(int dx, int dy)
        {
            this.ScrollX += dx;
            this.ScrollY += dy;
            this.layoutManager?.OnScrollStateChanged(ScrollStateDragging);
            this.layoutManager?.CollectAdjacentPrefetchPositions(dx, dy, new State(this.adapter?.ItemCount ?? 0), null);
            foreach (var listener in this.scrollListeners.ToList())
            {
                listener.OnScrolled(this, dx, dy);
                listener.OnScrollStateChanged(this, ScrollStateIdle);
            }
            this.layoutManager?.OnScrollStateChanged(ScrollStateIdle);
        }

        internal void RequestItemsLayout()
        {
            if (this.layoutPending)
            {
                return;
            }
            this.layoutPending = true;
            Device.Current.Loop.Enqueue(this.LayoutItems);
        }

        internal void RebindItems(int start, int count)
        {
            if (this.layoutPending || this.adapter == null)
            {
                return;
            }
            Device.Current.Loop.Enqueue(() =>
            {
                for (var position = start; position < start + count && position < this.holders.Count; position++)
                {
                    this.Bind(position);
                }
            });
        }

        /// <summary>One view holder per item, bound in order; holders whose type changed are recycled.</summary>
        private void LayoutItems()
        {
            this.layoutPending = false;
            if (this.adapter == null || this.layoutManager == null)
            {
                return;
            }
            var count = this.adapter.ItemCount;
            while (this.holders.Count > count)
            {
                this.Recycle(this.holders.Count - 1);
            }
            for (var position = 0; position < count; position++)
            {
                this.Bind(position);
            }
            var state = new State(count);
            this.layoutManager.OnLayoutChildren(new Recycler(), state);
            this.layoutManager.OnLayoutCompleted(state);
            // As on Android, a layout that changes the visible range calls the scroll listeners with 0, 0.
            if (count != this.laidOutCount)
            {
                this.laidOutCount = count;
                foreach (var listener in this.scrollListeners.ToList())
                {
                    listener.OnScrolled(this, 0, 0);
                }
            }
        }

        private void Bind(int position)
        {
            var viewType = this.adapter.GetItemViewType(position);
            if (position < this.holders.Count && this.holders[position].ItemViewType != viewType)
            {
                this.Recycle(position);
            }
            if (position >= this.holders.Count || this.holders[position] == null)
            {
                var holder = this.adapter.OnCreateViewHolder(this, viewType);
                holder.ItemViewType = viewType;
                holder.Owner = this;
                if (position >= this.holders.Count)
                {
                    this.holders.Add(holder);
                    this.AddView(holder.ItemView);
                }
                else
                {
                    this.holders[position] = holder;
                    this.AddView(holder.ItemView, position);
                }
            }
            this.adapter.OnBindViewHolder(this.holders[position], position);
        }

        private void Recycle(int position)
        {
            var holder = this.holders[position];
            if (holder == null)
            {
                return;
            }
            this.RemoveView(holder.ItemView);
            if (position == this.holders.Count - 1)
            {
                this.holders.RemoveAt(position);
            }
            else
            {
                this.holders[position] = null;
            }
            this.adapter?.OnViewRecycled(holder);
        }

        private void RecycleAll()
        {
            for (var position = this.holders.Count - 1; position >= 0; position--)
            {
                this.Recycle(position);
            }
            this.holders.Clear();
        }

        public abstract class Adapter : Java.Lang.Object
        {
            private readonly List<RecyclerView> recyclerViews = new List<RecyclerView>();

            public abstract int ItemCount { get; }

            public bool HasStableIds { get; set; }

            public abstract ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType);

            public abstract void OnBindViewHolder(ViewHolder holder, int position);

            public virtual int GetItemViewType(int position) => 0;

            public virtual long GetItemId(int position) => -1;

            public virtual void OnViewRecycled(Java.Lang.Object holder)
            {
            }

            public virtual void OnAttachedToRecyclerView(RecyclerView recyclerView)
            {
            }

            public virtual void OnDetachedFromRecyclerView(RecyclerView recyclerView)
            {
            }

            internal void Attach(RecyclerView recyclerView)
            {
                this.recyclerViews.Add(recyclerView);
                this.OnAttachedToRecyclerView(recyclerView);
            }

            internal void Detach(RecyclerView recyclerView)
            {
                this.recyclerViews.Remove(recyclerView);
                this.OnDetachedFromRecyclerView(recyclerView);
            }

            public void NotifyDataSetChanged() => this.recyclerViews.ForEach(r => r.RequestItemsLayout());

            public void NotifyItemChanged(int position) => this.NotifyItemRangeChanged(position, 1);

            public void NotifyItemRangeChanged(int positionStart, int itemCount) => this.recyclerViews.ForEach(r => r.RebindItems(positionStart, itemCount));

            /// <summary>
            /// Insert, remove and move notices here re-lay out and rebind every item on the next
            /// queue turn. RecyclerView updates only the affected positions and can animate them.
            /// </summary>
            public void NotifyItemInserted(int position) => this.NotifyDataSetChanged();

            public void NotifyItemRangeInserted(int positionStart, int itemCount) => this.NotifyDataSetChanged();

            public void NotifyItemRemoved(int position) => this.NotifyDataSetChanged();

            public void NotifyItemRangeRemoved(int positionStart, int itemCount) => this.NotifyDataSetChanged();

            public void NotifyItemMoved(int fromPosition, int toPosition) => this.NotifyDataSetChanged();
        }

        public abstract class ViewHolder : Java.Lang.Object
        {
            protected ViewHolder(View itemView)
            {
                this.ItemView = itemView;
            }

            public View ItemView { get; }

            public int ItemViewType { get; internal set; }

            internal RecyclerView Owner { get; set; }

            public int BindingAdapterPosition => this.Owner?.holders.IndexOf(this) ?? NoPosition;

            public int AbsoluteAdapterPosition => this.BindingAdapterPosition;

            public int AdapterPosition => this.BindingAdapterPosition;

            public int LayoutPosition => this.BindingAdapterPosition;

            public bool IsRecyclable { get; set; } = true;

            public void SetIsRecyclable(bool recyclable) => this.IsRecyclable = recyclable;
        }

        public class State : Java.Lang.Object
        {
            public State(int itemCount)
            {
                this.ItemCount = itemCount;
            }

            public int ItemCount { get; }
        }

        public class Recycler : Java.Lang.Object
        {
        }

        public abstract class ItemDecoration : Java.Lang.Object
        {
            public virtual void GetItemOffsets(Rect outRect, View view, RecyclerView parent, State state)
            {
            }
        }

        public class ItemAnimator : Java.Lang.Object
        {
        }

        public abstract class OnScrollListener : Java.Lang.Object
        {
            public virtual void OnScrolled(RecyclerView recyclerView, int dx, int dy)
            {
            }

            public virtual void OnScrollStateChanged(RecyclerView recyclerView, int newState)
            {
            }
        }

        public class RecycledViewPool : Java.Lang.Object
        {
            public void SetMaxRecycledViews(int viewType, int max)
            {
            }

            public void Clear()
            {
            }
        }

        public new class LayoutParams : ViewGroup.MarginLayoutParams
        {
            public LayoutParams(int width, int height) : base(width, height)
            {
            }

            public LayoutParams(ViewGroup.LayoutParams source) : base(source)
            {
            }
        }

        public abstract class LayoutManager : Java.Lang.Object
        {
            public interface ILayoutPrefetchRegistry : Android.Runtime.IJavaObject
            {
                void AddPosition(int layoutPosition, int pixelDistance);
            }

            internal RecyclerView RecyclerView { get; set; }

            public int ChildCount => this.RecyclerView?.ChildCount ?? 0;

            public int ItemCount => this.RecyclerView?.adapter?.ItemCount ?? 0;

            public int Width => this.RecyclerView?.Width ?? 0;

            public int Height => this.RecyclerView?.Height ?? 0;

            public bool ItemPrefetchEnabled { get; set; } = true;

            public View GetChildAt(int index) => this.RecyclerView?.GetChildAt(index);

            public int GetPosition(View view) => this.RecyclerView?.GetChildAdapterPosition(view) ?? NoPosition;

            public View FindViewByPosition(int position) => this.RecyclerView?.FindViewHolderForAdapterPosition(position)?.ItemView;

            public virtual void OnLayoutChildren(Recycler recycler, State state)
            {
            }

            public virtual void OnLayoutCompleted(State state)
            {
            }

            public virtual void OnScrollStateChanged(int state)
            {
            }

            public virtual void CollectAdjacentPrefetchPositions(int dx, int dy, State state, ILayoutPrefetchRegistry layoutPrefetchRegistry)
            {
            }

            public virtual void ScrollToPosition(int position)
            {
            }

            public virtual Android.OS.IParcelable OnSaveInstanceState() => new Android.OS.Bundle();

            public virtual void OnRestoreInstanceState(Android.OS.IParcelable state)
            {
            }
        }
    }

    public class LinearLayoutManager : RecyclerView.LayoutManager
    {
        public const int Horizontal = RecyclerView.Horizontal;
        public const int Vertical = RecyclerView.Vertical;

        public LinearLayoutManager(Context context) : this(context, Vertical, false)
        {
        }

        public LinearLayoutManager(Context context, int orientation, bool reverseLayout)
        {
            this.Orientation = orientation;
            this.ReverseLayout = reverseLayout;
        }

        public int Orientation { get; set; }

        public bool ReverseLayout { get; set; }

        public int InitialPrefetchItemCount { get; set; }

        public int FirstVisiblePosition { get; private set; }

        public int FindFirstVisibleItemPosition() => this.ItemCount > 0 ? this.FirstVisiblePosition : RecyclerView.NoPosition;

        /// <summary>
        /// Always the last item, because every item counts as on screen in this stub. A
        /// LinearLayoutManager reports the last item actually visible in its viewport.
        /// </summary>
        public int FindLastVisibleItemPosition() => this.ItemCount - 1;

        public int FindFirstCompletelyVisibleItemPosition() => this.FindFirstVisibleItemPosition();

        public int FindLastCompletelyVisibleItemPosition() => this.FindLastVisibleItemPosition();

        public override void ScrollToPosition(int position) => this.FirstVisiblePosition = Math.Max(0, position);

        /// <summary>
        /// The offset is ignored here, so the item is not placed that many pixels from the edge as
        /// on Android.
        /// </summary>
        public void ScrollToPositionWithOffset(int position, int offset) => this.ScrollToPosition(position);
    }

    public class GridLayoutManager : LinearLayoutManager
    {
        private SpanSizeLookup spanSizeLookup;

        public GridLayoutManager(Context context, int spanCount) : this(context, spanCount, Vertical, false)
        {
        }

        public GridLayoutManager(Context context, int spanCount, int orientation, bool reverseLayout) : base(context, orientation, reverseLayout)
        {
            this.SpanCount = spanCount;
        }

        public int SpanCount { get; set; }

        public void SetSpanSizeLookup(SpanSizeLookup lookup) => this.spanSizeLookup = lookup;

        /// <summary>
        /// Null until SetSpanSizeLookup is called, unlike GridLayoutManager, whose default lookup
        /// gives each item a span of one.
        /// </summary>
        public SpanSizeLookup GetSpanSizeLookup() => this.spanSizeLookup;

        public abstract class SpanSizeLookup : Java.Lang.Object
        {
            public abstract int GetSpanSize(int position);
        }
    }

    public class DefaultItemAnimator : RecyclerView.ItemAnimator
    {
    }

    public class PagerSnapHelper : Java.Lang.Object
    {
        /// <summary>
        /// Does nothing here: no snapping is installed on the list, unlike the AndroidX snap
        /// helpers.
        /// </summary>
        public void AttachToRecyclerView(RecyclerView recyclerView)
        {
        }
    }

    /// <summary>
    /// Derives from PagerSnapHelper only in this stub. In AndroidX both are separate SnapHelper
    /// subclasses, so here a LinearSnapHelper also passes as a PagerSnapHelper.
    /// </summary>
    public class LinearSnapHelper : PagerSnapHelper
    {
    }
}

namespace AndroidX.SwipeRefreshLayout.Widget
{
    /// <summary>Pull to refresh: the host's "refresh" of it raises Refresh, as a pull would.</summary>
    public class SwipeRefreshLayout : ViewGroup
    {
        public SwipeRefreshLayout(Context context) : base(context)
        {
        }

        public SwipeRefreshLayout(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }

        public event EventHandler Refresh;

        public bool Refreshing { get; set; }

        public void SetColorSchemeColors(params int[] colors)
        {
        }

        public void SetProgressBackgroundColorSchemeColor(int color)
        {
        }

        public void PerformRefresh()
        {
            if (this.Enabled)
            {
                this.Refreshing = true;
                this.Refresh?.Invoke(this, EventArgs.Empty);
            }
        }
    }
}

namespace AndroidX.Core.Widget
{
    public class NestedScrollView : Android.Widget.FrameLayout
    {
        public NestedScrollView(Context context) : base(context)
        {
        }

        public NestedScrollView(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }

        public event EventHandler<ScrollChangeEventArgs> ScrollChange;

        /// <summary>
        /// Sets the offsets without raising ScrollChange. NestedScrollView notifies its scroll
        /// change listener whenever the position changes.
        /// </summary>
        public void ScrollTo(int x, int y)
        {
            this.ScrollX = x;
            this.ScrollY = y;
        }

        public void SmoothScrollTo(int x, int y) => this.ScrollTo(x, y);

        public class ScrollChangeEventArgs : EventArgs
        {
        }
    }

}

namespace AndroidX.CoordinatorLayout.Widget
{
    public class CoordinatorLayout : ViewGroup
    {
        public CoordinatorLayout(Context context) : base(context)
        {
        }

        public CoordinatorLayout(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }
    }
}

namespace AndroidX.ConstraintLayout.Widget
{
    public class ConstraintLayout : ViewGroup
    {
        public ConstraintLayout(Context context) : base(context)
        {
        }

        public ConstraintLayout(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }
    }
}

namespace AndroidX.ViewPager2.Adapter
{
    public abstract class FragmentStateAdapter : AndroidX.RecyclerView.Widget.RecyclerView.Adapter
    {
        protected FragmentStateAdapter(AndroidX.Fragment.App.Fragment fragment)
        {
            this.Fragment = fragment;
        }

        internal AndroidX.Fragment.App.Fragment Fragment { get; }

        public abstract AndroidX.Fragment.App.Fragment CreateFragment(int position);

        /// <summary>
        /// Throws here, where AndroidX's FragmentStateAdapter creates its own view holders to host
        /// the page fragments.
        /// </summary>
        public override AndroidX.RecyclerView.Widget.RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType) => throw new NotSupportedException("Pages are shown by ViewPager2");

        /// <summary>
        /// Binding does nothing here, so this adapter never calls CreateFragment or attaches a page
        /// fragment.
        /// </summary>
        public override void OnBindViewHolder(AndroidX.RecyclerView.Widget.RecyclerView.ViewHolder holder, int position)
        {
        }
    }
}
