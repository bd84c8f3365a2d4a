// Stand-in for Android.Views.ViewGroup: keeps its children in order; every AddView overload ends in
// AddView(child, index, params), as on Android, so subclasses can redirect children.
using Android.Content;
using Android.Util;

namespace Android.Views
{
    /// <summary>
    /// Children sit in a list in the order they were added. Adding a child sets its parent and
    /// layout params, and if the group is on a window it sends the attach notice down the child's
    /// whole subtree. Removing a child clears its parent and sends the detach notice the same way.
    /// Lookup by id walks the tree depth first.
    /// </summary>
    public class ViewGroup : View, IViewParent
    {
        private readonly List<View> children = new List<View>();

        public ViewGroup(Context context) : base(context)
        {
        }

        public ViewGroup(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }

        public ViewGroup(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs)
        {
        }

        public ViewGroup(Context context, IAttributeSet attrs, int defStyleAttr, int defStyleRes) : base(context, attrs)
        {
        }

        protected ViewGroup(IntPtr javaReference, Android.Runtime.JniHandleOwnership transfer) : base(javaReference, transfer)
        {
        }

        public IReadOnlyList<View> Children => this.children;

        public int ChildCount => this.children.Count;

        public bool ClipChildren { get; set; } = true;

        public bool ClipToPadding { get; set; } = true;

        public View GetChildAt(int index) => index >= 0 && index < this.children.Count ? this.children[index] : null;

        public int IndexOfChild(View child) => this.children.IndexOf(child);

        public virtual void AddView(View child) => this.AddView(child, -1);

        public virtual void AddView(View child, int index) => this.AddView(child, index, child.LayoutParameters ?? new LayoutParams(LayoutParams.MatchParent, LayoutParams.WrapContent));

        public virtual void AddView(View child, LayoutParams @params) => this.AddView(child, -1, @params);

        public virtual void AddView(View child, int width, int height) => this.AddView(child, -1, new LayoutParams(width, height));

        public virtual void AddView(View child, int index, LayoutParams @params)
        {
            if (child.Parent != null)
            {
                throw new Java.Lang.IllegalStateException("The specified child already has a parent. You must call removeView() on the child's parent first.");
            }
            child.LayoutParameters = @params;
            child.Attach(this);
            // An index past the end appends the child here, while Android throws
            // IndexOutOfBoundsException.
            if (index < 0 || index > this.children.Count)
            {
                this.children.Add(child);
            }
            else
            {
                this.children.Insert(index, child);
            }
            if (this.IsAttachedToWindow)
            {
                child.NotifyAttached(true);
            }
        }

        public virtual void RemoveView(View view)
        {
            if (view != null && this.children.Remove(view))
            {
                var attached = this.IsAttachedToWindow;
                view.Attach(null);
                if (attached)
                {
                    view.NotifyAttached(false);
                }
            }
        }

        public void RemoveViewAt(int index) => this.RemoveView(this.GetChildAt(index));

        public virtual void RemoveAllViews()
        {
            foreach (var child in this.children.ToList())
            {
                this.RemoveView(child);
            }
        }

        protected internal override View FindViewTraversal(int id)
        {
            if (this.Id == id)
            {
                return this;
            }
            foreach (var child in this.children)
            {
                var found = child.FindViewTraversal(id);
                if (found != null)
                {
                    return found;
                }
            }
            return null;
        }

        public class LayoutParams : Java.Lang.Object
        {
            public const int MatchParent = -1;
            public const int FillParent = -1;
            public const int WrapContent = -2;

            public LayoutParams(int width, int height)
            {
                this.Width = width;
                this.Height = height;
            }

            public LayoutParams(LayoutParams source) : this(source.Width, source.Height)
            {
            }

            public int Width { get; set; }

            public int Height { get; set; }
        }

        public class MarginLayoutParams : LayoutParams
        {
            public MarginLayoutParams(int width, int height) : base(width, height)
            {
            }

            public MarginLayoutParams(LayoutParams source) : base(source)
            {
                if (source is MarginLayoutParams margins)
                {
                    this.SetMargins(margins.LeftMargin, margins.TopMargin, margins.RightMargin, margins.BottomMargin);
                }
            }

            public int LeftMargin { get; set; }

            public int TopMargin { get; set; }

            public int RightMargin { get; set; }

            public int BottomMargin { get; set; }

            public int MarginStart
            {
                get => this.LeftMargin;
                set => this.LeftMargin = value;
            }

            public int MarginEnd
            {
                get => this.RightMargin;
                set => this.RightMargin = value;
            }

            public void SetMargins(int left, int top, int right, int bottom)
            {
                this.LeftMargin = left;
                this.TopMargin = top;
                this.RightMargin = right;
                this.BottomMargin = bottom;
            }
        }
    }
}
