// Stand-in for Android.Views.View: a view keeps its state (id, visibility, enabled, alpha, tag,
// background, layout params) and raises its events when the host performs a click or long click.
using Android.Content;
using Android.Content.Res;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.StandIn;
using Android.Util;

namespace Android.Views
{
    /// <summary>
    /// Views keep every property as a plain value, with no measure, layout or draw pass. Size comes
    /// from the layout params or the screen metrics, and position is always the origin. Clicks and
    /// focus happen only when host code calls PerformClick, PerformLongClick or RequestFocus.
    /// Posted work runs only when the device's UI loop is drained. Child views and attach notices
    /// come from ViewGroup, while ViewTreeObserver and ViewPropertyAnimator finish their work
    /// through that same UI loop.
    /// </summary>
    public enum ViewStates
    {
        Visible = 0,
        Invisible = 4,
        Gone = 8
    }

    public interface IViewParent : Android.Runtime.IJavaObject
    {
        IViewParent Parent { get; }
    }

    public class View : Java.Lang.Object
    {
        private readonly Dictionary<int, Java.Lang.Object> keyedTags = new Dictionary<int, Java.Lang.Object>();

        private IOnClickListener clickListener;

        private IOnLongClickListener longClickListener;

        private ViewPropertyAnimator animator;

        /// <summary>The UI queue of the device the view lives on.</summary>
        private readonly UiLoop loop = Device.Current.Loop;

        public View(Context context)
        {
            this.Context = context;
        }

        public View(Context context, IAttributeSet attrs) : this(context)
        {
            this.ApplyAttributes(attrs);
        }

        public View(Context context, IAttributeSet attrs, int defStyleAttr) : this(context, attrs)
        {
        }

        public View(Context context, IAttributeSet attrs, int defStyleAttr, int defStyleRes) : this(context, attrs)
        {
        }

        protected View(IntPtr javaReference, Android.Runtime.JniHandleOwnership transfer) : base(javaReference, transfer)
        {
        }

        public interface IOnClickListener : Android.Runtime.IJavaObject
        {
            void OnClick(View v);
        }

        public interface IOnLongClickListener : Android.Runtime.IJavaObject
        {
            bool OnLongClick(View v);
        }

        public interface IOnTouchListener : Android.Runtime.IJavaObject
        {
            bool OnTouch(View v, MotionEvent e);
        }

        public interface IOnFocusChangeListener : Android.Runtime.IJavaObject
        {
            void OnFocusChange(View v, bool hasFocus);
        }

        public interface IOnLayoutChangeListener : Android.Runtime.IJavaObject
        {
            void OnLayoutChange(View v, int left, int top, int right, int bottom, int oldLeft, int oldTop, int oldRight, int oldBottom);
        }

        public class LongClickEventArgs : EventArgs
        {
            public LongClickEventArgs(bool handled)
            {
                this.Handled = handled;
            }

            public bool Handled { get; set; }
        }

        public class TouchEventArgs : EventArgs
        {
            public TouchEventArgs(bool handled, MotionEvent e)
            {
                this.Handled = handled;
                this.Event = e;
            }

            public bool Handled { get; set; }

            public MotionEvent Event { get; }
        }

        public class FocusChangeEventArgs : EventArgs
        {
            public FocusChangeEventArgs(bool hasFocus)
            {
                this.HasFocus = hasFocus;
            }

            public bool HasFocus { get; }
        }

        public class KeyEventArgs : EventArgs
        {
            public KeyEventArgs(bool handled, Keycode keyCode, KeyEvent e)
            {
                this.Handled = handled;
                this.KeyCode = keyCode;
                this.Event = e;
            }

            public bool Handled { get; set; }

            public Keycode KeyCode { get; }

            public KeyEvent Event { get; }
        }

        public class LayoutChangeEventArgs : EventArgs
        {
        }

        public event EventHandler Click;

        public event EventHandler<LongClickEventArgs> LongClick;

        public event EventHandler<TouchEventArgs> Touch;

        public event EventHandler<FocusChangeEventArgs> FocusChange;

        public event EventHandler<KeyEventArgs> KeyPress;

        public event EventHandler<LayoutChangeEventArgs> LayoutChange;

        public Context Context { get; private set; }

        public virtual int Id { get; set; } = -1;

        public virtual ViewStates Visibility { get; set; }

        public virtual bool Enabled { get; set; } = true;

        public bool Clickable { get; set; }

        public bool LongClickable { get; set; }

        public bool Focusable { get; set; }

        public bool FocusableInTouchMode { get; set; }

        public bool Activated { get; set; }

        public virtual bool Selected { get; set; }

        public bool IsFocused { get; private set; }

        /// <summary>
        /// This reads only this view's own flag, whereas Android's hasFocus is also true when a
        /// descendant holds focus.
        /// </summary>
        public bool HasFocus => this.IsFocused;

        public float Alpha { get; set; } = 1f;

        public float TranslationX { get; set; }

        public float TranslationY { get; set; }

        public float TranslationZ { get; set; }

        public float ScaleX { get; set; } = 1f;

        public float ScaleY { get; set; } = 1f;

        public float Rotation { get; set; }

        public float Elevation { get; set; }

        public float PivotX { get; set; }

        public float PivotY { get; set; }

        public string ContentDescription { get; set; }

        public Java.Lang.Object Tag { get; set; }

        public IViewParent Parent { get; internal set; }

        public ViewGroup.LayoutParams LayoutParameters { get; set; }

        public Drawable Background { get; set; }

        public ColorStateList BackgroundTintList { get; set; }

        public ViewOutlineProvider OutlineProvider { get; set; }

        public bool ClipToOutline { get; set; }

        public bool HapticFeedbackEnabled { get; set; } = true;

        public bool SoundEffectsEnabled { get; set; } = true;

        public LayoutDirection LayoutDirection { get; set; }

        public TextAlignment TextAlignment { get; set; }

        public StatusBarVisibility SystemUiVisibility { get; set; }

        public int PaddingLeft { get; private set; }

        public int PaddingTop { get; private set; }

        public int PaddingRight { get; private set; }

        public int PaddingBottom { get; private set; }

        /// <summary>
        /// Start and end always map to left and right here, whereas Android swaps them in a
        /// right-to-left layout.
        /// </summary>
        public int PaddingStart => this.PaddingLeft;

        public int PaddingEnd => this.PaddingRight;

        public int MinimumHeight { get; set; }

        public int MinimumWidth { get; set; }

        public Resources Resources => this.Context?.Resources ?? Resources.Current;

        /// <summary>The size a phone would lay the view out at: its fixed size, else the screen's.</summary>
        public int Width => this.LayoutParameters?.Width > 0 ? this.LayoutParameters.Width : this.Resources.DisplayMetrics.WidthPixels;

        /// <summary>
        /// Without a positive fixed size, the view reports the full screen width and a quarter of
        /// the screen height: a 1080 by 2400 screen gives 1080 by 600. On Android, width and height
        /// stay 0 until a layout pass sets them.
        /// </summary>
        public int Height => this.LayoutParameters?.Height > 0 ? this.LayoutParameters.Height : this.Resources.DisplayMetrics.HeightPixels / 4;

        public int MeasuredWidth => this.Width;

        public int MeasuredHeight => this.Height;

        public int Left => 0;

        public int Top => 0;

        public int Right => this.Width;

        public int Bottom => this.Height;

        public int ScrollX { get; set; }

        public int ScrollY { get; set; }

        public View RootView
        {
            get
            {
                var view = this;
                while (view.Parent is View parent)
                {
                    view = parent;
                }
                return view;
            }
        }

        /// <summary>Attached when its root is the content of a window on screen.</summary>
        public bool IsAttachedToWindow => Device.Current.Windows.OfType<IWindowContent>().Any(w => w.ContentView == this.RootView);

        public bool IsShown
        {
            get
            {
                for (View view = this; view != null; view = view.Parent as View)
                {
                    if (view.Visibility != ViewStates.Visible)
                    {
                        return false;
                    }
                }
                return this.IsAttachedToWindow;
            }
        }

        /// <summary>
        /// Each read makes a new Binder, so two tokens from the same attached view are never equal.
        /// On Android the token belongs to the window and stays the same.
        /// </summary>
        public Android.OS.IBinder WindowToken => this.IsAttachedToWindow ? new Android.OS.Binder() : null;

        public ViewTreeObserver ViewTreeObserver { get; } = new ViewTreeObserver();

        public Android.OS.Handler Handler => new Android.OS.Handler();

        public Java.Lang.Object GetTag(int key) => this.keyedTags.TryGetValue(key, out var value) ? value : null;

        public void SetTag(int key, Java.Lang.Object value) => this.keyedTags[key] = value;

        public void SetPadding(int left, int top, int right, int bottom)
        {
            this.PaddingLeft = left;
            this.PaddingTop = top;
            this.PaddingRight = right;
            this.PaddingBottom = bottom;
        }

        public void SetPaddingRelative(int start, int top, int end, int bottom) => this.SetPadding(start, top, end, bottom);

        public void SetBackgroundColor(Color color) => this.Background = new ColorDrawable(color);

        public void SetBackgroundResource(int resourceId) => this.Background = resourceId == 0 ? null : new ResourceDrawable(resourceId);

        public void SetBackgroundDrawable(Drawable drawable) => this.Background = drawable;

        public void SetBackground(Drawable drawable) => this.Background = drawable;

        public void SetOnClickListener(IOnClickListener listener)
        {
            this.clickListener = listener;
            if (listener != null)
            {
                this.Clickable = true;
            }
        }

        public void SetOnLongClickListener(IOnLongClickListener listener)
        {
            this.longClickListener = listener;
            if (listener != null)
            {
                this.LongClickable = true;
            }
        }

        public bool HasOnClickListeners => this.clickListener != null || this.Click != null;

        /// <summary>What a tap does: the listener and the Click event, if the view is enabled.</summary>
        public virtual bool PerformClick()
        {
            // Android's performClick runs the listener even on a disabled view, because only touch
            // handling checks enabled. This stub returns false and runs nothing.
            if (!this.Enabled)
            {
                return false;
            }
            var handled = false;
            if (this.clickListener != null)
            {
                this.clickListener.OnClick(this);
                handled = true;
            }
            if (this.Click != null)
            {
                this.Click(this, EventArgs.Empty);
                handled = true;
            }
            return handled;
        }

        public virtual bool PerformLongClick()
        {
            if (!this.Enabled)
            {
                return false;
            }
            if (this.longClickListener != null && this.longClickListener.OnLongClick(this))
            {
                return true;
            }
            if (this.LongClick != null)
            {
                var args = new LongClickEventArgs(true);
                this.LongClick(this, args);
                return args.Handled;
            }
            return false;
        }

        public bool PerformHapticFeedback(FeedbackConstants feedback) => true;

        /// <summary>Posts to the UI queue of the device the view was made on; a disposed view has no peer to post with.</summary>
        public bool Post(Action action)
        {
            ObjectDisposedException.ThrowIf(this.IsDisposed, this);
            this.loop.Enqueue(action);
            return true;
        }

        public bool Post(Java.Lang.IRunnable runnable) => this.Post(runnable.Run);

        public bool PostDelayed(Action action, long delayMilliseconds)
        {
            ObjectDisposedException.ThrowIf(this.IsDisposed, this);
            this.loop.EnqueueDelayed(action, delayMilliseconds);
            return true;
        }

        /// <summary>
        /// Nothing is removed here, so a runnable that was already posted still runs. Android drops
        /// the pending callback.
        /// </summary>
        public bool RemoveCallbacks(Java.Lang.IRunnable runnable) => true;

        public T FindViewById<T>(int id) where T : View => this.FindViewTraversal(id) as T;

        public View FindViewById(int id) => this.FindViewTraversal(id);

        protected internal virtual View FindViewTraversal(int id) => this.Id == id ? this : null;

        public View FindViewWithTag(Java.Lang.Object tag) => Equals(this.Tag, tag) ? this : null;

        /// <summary>
        /// This focuses even a view that is not focusable, raises FocusChange again when the view
        /// already has focus, and leaves any other view's focus set. Android refuses unfocusable
        /// views and moves focus away from the previous holder.
        /// </summary>
        public bool RequestFocus()
        {
            this.IsFocused = true;
            this.FocusChange?.Invoke(this, new FocusChangeEventArgs(true));
            return true;
        }

        public void ClearFocus()
        {
            if (this.IsFocused)
            {
                this.IsFocused = false;
                this.FocusChange?.Invoke(this, new FocusChangeEventArgs(false));
            }
        }

        public ViewPropertyAnimator Animate() => this.animator ??= new ViewPropertyAnimator(this);

        public void ClearAnimation()
        {
        }

        public void Invalidate()
        {
        }

        public void InvalidateOutline()
        {
        }

        public void RequestLayout()
        {
        }

        public void Measure(int widthMeasureSpec, int heightMeasureSpec)
        {
        }

        public void Layout(int left, int top, int right, int bottom)
        {
        }

        public void SetLayerType(LayerType layerType, Paint paint)
        {
        }

        /// <summary>
        /// This always writes the origin, whereas Android writes the view's real position on
        /// screen.
        /// </summary>
        public void GetLocationOnScreen(int[] location)
        {
            location[0] = 0;
            location[1] = 0;
        }

        public void GetLocationInWindow(int[] location) => this.GetLocationOnScreen(location);

        public bool GetGlobalVisibleRect(Rect rect)
        {
            rect.Set(0, 0, this.Width, this.Height);
            return this.IsShown;
        }

        public static View Inflate(Context context, int resource, ViewGroup root) => LayoutInflater.From(context).Inflate(resource, root);

        protected virtual void OnAttachedToWindow()
        {
        }

        protected virtual void OnDetachedFromWindow()
        {
        }

        protected virtual void OnSizeChanged(int w, int h, int oldw, int oldh)
        {
        }

        protected virtual void OnMeasure(int widthMeasureSpec, int heightMeasureSpec)
        {
        }

        protected virtual void OnLayout(bool changed, int left, int top, int right, int bottom)
        {
        }

        protected virtual void OnDraw(Canvas canvas)
        {
        }

        /// <summary>Applies the XML attributes every view understands.</summary>
        private void ApplyAttributes(IAttributeSet attrs)
        {
            if (attrs is not LayoutAttributes attributes)
            {
                return;
            }
            this.Id = attributes.Id;
            var visibility = attributes.Get("visibility");
            this.Visibility = visibility == "gone" ? ViewStates.Gone : visibility == "invisible" ? ViewStates.Invisible : ViewStates.Visible;
            this.Enabled = attributes.Get("enabled") != "false";
            this.Alpha = attributes.Get("alpha") is string alpha ? float.Parse(alpha, System.Globalization.CultureInfo.InvariantCulture) : 1f;
            this.Clickable = attributes.Get("clickable") == "true";
            this.LongClickable = attributes.Get("longClickable") == "true";
            this.Focusable = attributes.Get("focusable") == "true";
            this.ContentDescription = attributes.GetString("contentDescription");
            var background = attributes.Get("background");
            if (background != null && background.StartsWith("@drawable/", StringComparison.Ordinal))
            {
                this.Background = new ResourceDrawable(Resources.IdOf("drawable", background.Substring(10)));
            }
            this.LayoutParameters = attributes.CreateLayoutParams();
        }

        internal void Attach(IViewParent parent) => this.Parent = parent;

        internal void NotifyAttached(bool attached)
        {
            if (attached)
            {
                this.OnAttachedToWindow();
            }
            else
            {
                this.OnDetachedFromWindow();
            }
            if (this is ViewGroup group)
            {
                foreach (var child in group.Children)
                {
                    child.NotifyAttached(attached);
                }
            }
        }

        public override string ToString() => this.GetType().Name + (this.Id > 0 ? "{" + Resources.NameOf(this.Id) + "}" : string.Empty);
    }

    /// <summary>A window on the device's screen (activity, dialog) and the root view it shows.</summary>
    public interface IWindowContent
    {
        View ContentView { get; }
    }

    /// <summary>Layout listeners hear a layout pass on the next turn of the UI queue after they are added.</summary>
    public class ViewTreeObserver : Java.Lang.Object
    {
        private readonly List<IOnGlobalLayoutListener> layoutListeners = new List<IOnGlobalLayoutListener>();

        public interface IOnGlobalLayoutListener : Android.Runtime.IJavaObject
        {
            void OnGlobalLayout();
        }

        public event EventHandler GlobalLayout;

        public bool IsAlive => true;

        /// <summary>
        /// Each add queues exactly one call, so the listener and the GlobalLayout handlers hear one
        /// notice per add and none on later changes; Android calls them on every layout pass. A
        /// listener removed before the queued turn is skipped, but GlobalLayout still fires.
        /// </summary>
        public void AddOnGlobalLayoutListener(IOnGlobalLayoutListener listener)
        {
            this.layoutListeners.Add(listener);
            Device.Current.Loop.Enqueue(() =>
            {
                if (this.layoutListeners.Contains(listener))
                {
                    listener.OnGlobalLayout();
                }
                this.GlobalLayout?.Invoke(this, EventArgs.Empty);
            });
        }

        public void RemoveOnGlobalLayoutListener(IOnGlobalLayoutListener listener) => this.layoutListeners.Remove(listener);
    }

    public class ScaleGestureDetector : Java.Lang.Object
    {
        public ScaleGestureDetector(Context context, IOnScaleGestureListener listener)
        {
        }

        public float ScaleFactor { get; internal set; } = 1f;

        /// <summary>
        /// This never calls the listener and consumes no events, whereas Android's detector tracks
        /// two-finger gestures and calls OnScale.
        /// </summary>
        public bool OnTouchEvent(MotionEvent e) => false;

        public interface IOnScaleGestureListener : Android.Runtime.IJavaObject
        {
        }

        public class SimpleOnScaleGestureListener : Java.Lang.Object, IOnScaleGestureListener
        {
            public virtual bool OnScaleBegin(ScaleGestureDetector detector) => true;

            public virtual bool OnScale(ScaleGestureDetector detector) => false;

            public virtual void OnScaleEnd(ScaleGestureDetector detector)
            {
            }
        }
    }

    public enum LayerType
    {
        None = 0,
        Software = 1,
        Hardware = 2
    }

    public enum FeedbackConstants
    {
        LongPress = 0,
        VirtualKey = 1,
        KeyboardTap = 3,
        ContextClick = 6
    }

    public enum LayoutDirection
    {
        Ltr = 0,
        Rtl = 1,
        Inherit = 2,
        Locale = 3
    }

    public enum TextAlignment
    {
        Inherit = 0,
        Gravity = 1,
        TextStart = 2,
        TextEnd = 3,
        Center = 4,
        ViewStart = 5,
        ViewEnd = 6,
        Left = 7,
        Right = 8,
        Top = 9,
        Bottom = 10
    }

    [Flags]
    public enum GravityFlags
    {
        NoGravity = 0,
        Left = 3,
        Right = 5,
        Top = 48,
        Bottom = 80,
        CenterVertical = 16,
        CenterHorizontal = 1,
        Center = 17,
        Start = 8388611,
        End = 8388613,
        FillHorizontal = 7,
        FillVertical = 112,
        Fill = 119
    }

    [Flags]
    public enum SystemUiFlags
    {
        Visible = 0,
        LowProfile = 1,
        HideNavigation = 2,
        Fullscreen = 4,
        LayoutStable = 256,
        LayoutHideNavigation = 512,
        LayoutFullscreen = 1024,
        Immersive = 2048,
        ImmersiveSticky = 4096,
        LightStatusBar = 8192,
        LightNavigationBar = 16
    }

    [Flags]
    public enum StatusBarVisibility
    {
        Visible = 0,
        Hidden = 1
    }

    public enum Keycode
    {
        Unknown = 0,
        Back = 4,
        Enter = 66,
        Search = 84
    }

    public enum KeyEventActions
    {
        Down = 0,
        Up = 1,
        Multiple = 2
    }

    public class KeyEvent : Java.Lang.Object
    {
        public KeyEvent(KeyEventActions action, Keycode code)
        {
            this.Action = action;
            this.KeyCode = code;
        }

        public KeyEventActions Action { get; }

        public Keycode KeyCode { get; }
    }

    public enum MotionEventActions
    {
        Down = 0,
        Up = 1,
        Move = 2,
        Cancel = 3
    }

    public class MotionEvent : Java.Lang.Object
    {
        public MotionEventActions Action { get; set; }

        public MotionEventActions ActionMasked => this.Action;

        public float GetX() => 0;

        public float GetY() => 0;

        public float RawX => 0;

        public float RawY => 0;
    }

    public class Outline : Java.Lang.Object
    {
        public float Alpha { get; set; } = 1f;

        public void SetRoundRect(int left, int top, int right, int bottom, float radius)
        {
        }

        public void SetOval(int left, int top, int right, int bottom)
        {
        }

        public void SetRect(int left, int top, int right, int bottom)
        {
        }
    }

    public abstract class ViewOutlineProvider : Java.Lang.Object
    {
        public static ViewOutlineProvider Background { get; } = new PlainOutlineProvider();

        public abstract void GetOutline(View view, Outline outline);

        private sealed class PlainOutlineProvider : ViewOutlineProvider
        {
            public override void GetOutline(View view, Outline outline)
            {
            }
        }
    }

    /// <summary>Animations end at once: the target values are set when they start.</summary>
    public class ViewPropertyAnimator : Java.Lang.Object
    {
        private readonly View view;

        private Action endAction;

        public ViewPropertyAnimator(View view)
        {
            this.view = view;
        }

        private ViewPropertyAnimator Apply(Action<View> change)
        {
            change(this.view);
            return this;
        }

        public ViewPropertyAnimator Alpha(float value) => this.Apply(v => v.Alpha = value);

        public ViewPropertyAnimator TranslationX(float value) => this.Apply(v => v.TranslationX = value);

        public ViewPropertyAnimator TranslationY(float value) => this.Apply(v => v.TranslationY = value);

        public ViewPropertyAnimator ScaleX(float value) => this.Apply(v => v.ScaleX = value);

        public ViewPropertyAnimator ScaleY(float value) => this.Apply(v => v.ScaleY = value);

        public ViewPropertyAnimator Rotation(float value) => this.Apply(v => v.Rotation = value);

        public ViewPropertyAnimator SetDuration(long duration) => this;

        public ViewPropertyAnimator SetStartDelay(long delay) => this;

        public ViewPropertyAnimator SetInterpolator(Java.Lang.Object interpolator) => this;

        public ViewPropertyAnimator SetListener(Java.Lang.Object listener) => this;

        public ViewPropertyAnimator WithEndAction(Java.Lang.IRunnable action)
        {
            this.view.Post(action.Run);
            return this;
        }

        public ViewPropertyAnimator WithEndAction(Action action)
        {
            this.view.Post(action);
            return this;
        }

        public void Start()
        {
        }

        public void Cancel()
        {
        }
    }
}

namespace Android.OS
{
    public interface IBinder : Android.Runtime.IJavaObject
    {
    }

    public class Binder : Java.Lang.Object, IBinder
    {
    }
}
