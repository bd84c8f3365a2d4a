// Stand-in for Android.Widget: the widgets keep their state (text, hint, colours, checked, image,
// progress) and raise their events (text changed, editor action, checked change) as Android does.
using Android.Content;
using Android.Content.Res;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Text;
using Android.Text.Method;
using Android.Util;
using Android.Views;
using Android.Views.InputMethods;

namespace Android.Widget
{
    public enum Orientation
    {
        Horizontal = 0,
        Vertical = 1
    }

    public enum ToastLength
    {
        Short = 0,
        Long = 1
    }

    public class TextView : View
    {
        private string text = string.Empty;

        public TextView(Context context) : base(context)
        {
        }

        public TextView(Context context, IAttributeSet attrs) : base(context, attrs)
        {
            if (attrs is LayoutAttributes attributes)
            {
                this.text = attributes.GetString("text") ?? string.Empty;
                this.Hint = attributes.GetString("hint");
                var maxLines = attributes.Get("maxLines");
                this.MaxLines = maxLines == null ? int.MaxValue : int.Parse(maxLines, System.Globalization.CultureInfo.InvariantCulture);
                var ellipsize = attributes.Get("ellipsize");
                this.Ellipsize = ellipsize == null ? null : Enum.Parse<TextUtils.TruncateAt>(ellipsize, true);
                var imeOptions = attributes.Get("imeOptions");
                this.ImeOptions = imeOptions == null ? ImeAction.ImeNull : Enum.Parse<ImeAction>(imeOptions.Substring("action".Length), true);
            }
        }

        /// <summary>
        /// The style attribute is ignored here, whereas Android applies that style before the
        /// layout's own attributes.
        /// </summary>
        public TextView(Context context, IAttributeSet attrs, int defStyleAttr) : this(context, attrs)
        {
        }

        protected TextView(IntPtr javaReference, Android.Runtime.JniHandleOwnership transfer) : base(javaReference, transfer)
        {
        }

        public class EditorActionEventArgs : EventArgs
        {
            public EditorActionEventArgs(bool handled, ImeAction actionId, KeyEvent e)
            {
                this.Handled = handled;
                this.ActionId = actionId;
                this.Event = e;
            }

            public bool Handled { get; set; }

            public ImeAction ActionId { get; }

            public KeyEvent Event { get; }
        }

        public interface IOnEditorActionListener : Android.Runtime.IJavaObject
        {
            bool OnEditorAction(TextView v, ImeAction actionId, KeyEvent e);
        }

        public event EventHandler<TextChangedEventArgs> BeforeTextChanged;

        public event EventHandler<TextChangedEventArgs> TextChanged;

        public event EventHandler<AfterTextChangedEventArgs> AfterTextChanged;

        public event EventHandler<EditorActionEventArgs> EditorAction;

        private readonly List<ITextWatcher> watchers = new List<ITextWatcher>();

        private IOnEditorActionListener editorActionListener;

        /// <summary>Setting the text raises the text-change events, as typing does.</summary>
        public virtual string Text
        {
            get => this.text;
            set => this.SetTextCore(value ?? string.Empty);
        }

        public Java.Lang.ICharSequence TextFormatted
        {
            get => new Java.Lang.String(this.text);
            set => this.SetTextCore(value?.ToString() ?? string.Empty);
        }

        public string Hint { get; set; }

        public Java.Lang.ICharSequence HintFormatted
        {
            get => this.Hint == null ? null : new Java.Lang.String(this.Hint);
            set => this.Hint = value?.ToString();
        }

        /// <summary>
        /// Starts as plain black, whereas Android takes the default text colour from the theme.
        /// </summary>
        public int CurrentTextColor { get; private set; } = Color.Black;

        public ColorStateList TextColors => ColorStateList.ValueOf(new Color(this.CurrentTextColor));

        public int MaxLines { get; set; } = int.MaxValue;

        public int LineCount => this.Layout.LineCount;

        /// <summary>The text laid out at the view's width, cut to its maximum lines (the last one then ellipsized, where an ellipsize is set).</summary>
        public new TextLayout Layout => new TextLayout(new StaticLayout(this.text, new TextPaint { TextSize = this.TextSize * this.Resources.DisplayMetrics.ScaledDensity }, this.Width, Android.Text.Layout.Alignment.AlignNormal, 1, 0, false), this.MaxLines, this.Ellipsize != null);

        public Typeface Typeface { get; set; } = Typeface.Default;

        public GravityFlags Gravity { get; set; }

        public TextUtils.TruncateAt? Ellipsize { get; set; }

        public InputTypes InputType { get; set; }

        public ImeAction ImeOptions { get; set; }

        /// <summary>
        /// Holds the number as set, and the layout reads it as scaled pixels. Android's TextSize
        /// getter returns pixels.
        /// </summary>
        public float TextSize { get; set; } = 14f;

        public IMovementMethod MovementMethod { get; set; }

        public ITransformationMethod TransformationMethod { get; set; }

        public int LinkTextColor { get; private set; }

        public bool LinksClickable { get; set; } = true;

        public float LineSpacingExtra { get; private set; }

        /// <summary>
        /// Always the end of the text here, whereas Android reports the current cursor position.
        /// </summary>
        public int SelectionStart => this.text.Length;

        public void SetText(string value, BufferType type) => this.Text = value;

        public void SetText(Java.Lang.ICharSequence value, BufferType type) => this.TextFormatted = value;

        public void SetText(int resId) => this.Text = this.Resources.GetString(resId);

        public void SetTextColor(Color color) => this.CurrentTextColor = color;

        /// <summary>
        /// Keeps only the list's default colour, so TextColors is a single-colour list. Android
        /// keeps the whole state list, for example for pressed or disabled text.
        /// </summary>
        public void SetTextColor(ColorStateList colors) => this.CurrentTextColor = colors.DefaultColor;

        /// <summary>
        /// Does nothing in this stub, whereas Android draws the hint in that colour.
        /// </summary>
        public void SetHintTextColor(Color color)
        {
        }

        public void SetHintTextColor(ColorStateList colors)
        {
        }

        public void SetLinkTextColor(Color color) => this.LinkTextColor = color;

        public void SetLinkTextColor(ColorStateList colors) => this.LinkTextColor = colors.DefaultColor;

        public void SetMaxLines(int maxLines) => this.MaxLines = maxLines;

        /// <summary>
        /// Android also sets the minimum lines to this count. Here only MaxLines changes.
        /// </summary>
        public void SetLines(int lines) => this.MaxLines = lines;

        public void SetSingleLine(bool singleLine) => this.MaxLines = singleLine ? 1 : int.MaxValue;

        /// <summary>
        /// The unit is ignored here, whereas Android converts the size by the unit given (px, dp,
        /// sp).
        /// </summary>
        public void SetTextSize(ComplexUnitType unit, float size) => this.TextSize = size;

        public void SetTypeface(Typeface typeface, TypefaceStyle style) => this.Typeface = Typeface.Create(typeface, style);

        public void SetTypeface(Typeface typeface) => this.Typeface = typeface;

        /// <summary>
        /// The multiplier is dropped here. Android spaces lines by height times multiplier plus
        /// add.
        /// </summary>
        public void SetLineSpacing(float add, float multiplier) => this.LineSpacingExtra = add;

        /// <summary>
        /// Empty here, whereas Android applies the style's text size, colour and typeface.
        /// </summary>
        public void SetTextAppearance(int resId)
        {
        }

        /// <summary>
        /// The compound drawable setters do nothing here, whereas Android draws the images beside
        /// the text.
        /// </summary>
        public void SetCompoundDrawablesWithIntrinsicBounds(int left, int top, int right, int bottom)
        {
        }

        public void SetCompoundDrawablesRelativeWithIntrinsicBounds(int start, int top, int end, int bottom)
        {
        }

        public void SetCompoundDrawablesWithIntrinsicBounds(Drawable left, Drawable top, Drawable right, Drawable bottom)
        {
        }

        public void SetSelection(int index)
        {
        }

        public void SetSelectAllOnFocus(bool selectAllOnFocus)
        {
        }

        public void AddTextChangedListener(ITextWatcher watcher) => this.watchers.Add(watcher);

        public void RemoveTextChangedListener(ITextWatcher watcher) => this.watchers.Remove(watcher);

        public void SetOnEditorActionListener(IOnEditorActionListener listener) => this.editorActionListener = listener;

        /// <summary>What the keyboard's action key does (Go, Send, Done, ...).</summary>
        public bool OnEditorAction(ImeAction actionId)
        {
            if (this.editorActionListener != null && this.editorActionListener.OnEditorAction(this, actionId, null))
            {
                return true;
            }
            if (this.EditorAction != null)
            {
                var args = new EditorActionEventArgs(false, actionId, null);
                this.EditorAction(this, args);
                return args.Handled;
            }
            return false;
        }

        private void SetTextCore(string value)
        {
            var before = this.text;
            if (this.BeforeTextChanged != null)
            {
                this.BeforeTextChanged(this, new TextChangedEventArgs(before, 0, before.Length, value.Length));
            }
            this.text = value;
            this.TextChanged?.Invoke(this, new TextChangedEventArgs(value, 0, before.Length, value.Length));
            foreach (var watcher in this.watchers.ToList())
            {
                watcher.OnTextChanged(new Java.Lang.String(value), 0, before.Length, value.Length);
            }
            this.AfterTextChanged?.Invoke(this, new AfterTextChangedEventArgs(new Editable(value)));
            foreach (var watcher in this.watchers.ToList())
            {
                watcher.AfterTextChanged(new Editable(value));
            }
        }

        public enum BufferType
        {
            Normal = 0,
            Spannable = 1,
            Editable = 2
        }
    }

    public class EditText : TextView
    {
        public EditText(Context context) : base(context)
        {
            this.Focusable = true;
        }

        public EditText(Context context, IAttributeSet attrs) : base(context, attrs)
        {
            this.Focusable = true;
        }

        public EditText(Context context, IAttributeSet attrs, int defStyleAttr) : this(context, attrs)
        {
        }

        public IEditable EditableText => new Editable(this.Text);
    }

    public class AutoCompleteTextView : EditText
    {
        public AutoCompleteTextView(Context context) : base(context)
        {
        }

        public AutoCompleteTextView(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }

        public event EventHandler<AdapterView.ItemClickEventArgs> ItemClick;

        public event EventHandler<AdapterView.ItemSelectedEventArgs> ItemSelected;

        /// <summary>The entries of the drop-down list.</summary>
        public IListAdapter Adapter { get; set; }

        /// <summary>The drop-down entry selected (the host sets it when the user picks entry n).</summary>
        public int ListSelection { get; set; } = -1;

        /// <summary>
        /// Takes the selected drop-down entry: the text becomes the entry's string, then the item click
        /// listeners run, as a tap on the entry does.
        /// </summary>
        public void PerformCompletion()
        {
            if (this.Adapter == null || this.ListSelection < 0 || this.ListSelection >= this.Adapter.Count)
            {
                return;
            }
            var position = this.ListSelection;
            this.Text = this.Adapter.GetItem(position)?.ToString();
            // Parent and view are null here, whereas Android passes the drop-down list and the
            // tapped row.
            this.ItemClick?.Invoke(this, new AdapterView.ItemClickEventArgs(null, null, position, position));
        }
    }

    public interface IListAdapter : Android.Runtime.IJavaObject
    {
        int Count { get; }

        Java.Lang.Object GetItem(int position);
    }

    /// <summary>The entries of a list or drop-down, each shown as its string.</summary>
    public class ArrayAdapter : Java.Lang.Object, IListAdapter
    {
        private readonly Java.Lang.Object[] objects;

        /// <summary>
        /// Context and resource are ignored. No rows are inflated, and each entry is only its
        /// object.
        /// </summary>
        public ArrayAdapter(Context context, int resource, Java.Lang.Object[] objects)
        {
            this.objects = objects;
        }

        public int Count => this.objects.Length;

        public Java.Lang.Object GetItem(int position) => this.objects[position];
    }

    public abstract class AdapterView : ViewGroup
    {
        protected AdapterView(Context context) : base(context)
        {
        }

        public class ItemClickEventArgs : EventArgs
        {
            public ItemClickEventArgs(AdapterView parent, View view, int position, long id)
            {
                this.Parent = parent;
                this.View = view;
                this.Position = position;
                this.Id = id;
            }

            public AdapterView Parent { get; }

            public View View { get; }

            public int Position { get; }

            public long Id { get; }
        }

        public class ItemSelectedEventArgs : EventArgs
        {
            public ItemSelectedEventArgs(AdapterView parent, View view, int position, long id)
            {
                this.Parent = parent;
                this.View = view;
                this.Position = position;
                this.Id = id;
            }

            public AdapterView Parent { get; }

            public View View { get; }

            public int Position { get; }

            public long Id { get; }
        }
    }

    public class Button : TextView
    {
        public Button(Context context) : base(context)
        {
            this.Clickable = true;
        }

        public Button(Context context, IAttributeSet attrs) : base(context, attrs)
        {
            this.Clickable = true;
        }

        public Button(Context context, IAttributeSet attrs, int defStyleAttr) : this(context, attrs)
        {
        }
    }

    public class CompoundButton : Button
    {
        private bool isChecked;

        public CompoundButton(Context context) : base(context)
        {
        }

        public CompoundButton(Context context, IAttributeSet attrs) : base(context, attrs)
        {
            this.isChecked = attrs is LayoutAttributes attributes && attributes.Get("checked") == "true";
        }

        public class CheckedChangeEventArgs : EventArgs
        {
            public CheckedChangeEventArgs(bool isChecked)
            {
                this.IsChecked = isChecked;
            }

            public bool IsChecked { get; }
        }

        public event EventHandler<CheckedChangeEventArgs> CheckedChange;

        public ColorStateList ButtonTintList { get; set; }

        public virtual bool Checked
        {
            get => this.isChecked;
            set
            {
                if (this.isChecked != value)
                {
                    this.isChecked = value;
                    this.CheckedChange?.Invoke(this, new CheckedChangeEventArgs(value));
                }
            }
        }

        public void Toggle() => this.Checked = !this.Checked;

        /// <summary>A tap toggles the button, then runs the click listeners.</summary>
        public override bool PerformClick()
        {
            if (!this.Enabled)
            {
                return false;
            }
            if (this is RadioButton)
            {
                this.Checked = true;
            }
            else
            {
                this.Toggle();
            }
            base.PerformClick();
            return true;
        }
    }

    public class CheckBox : CompoundButton
    {
        public CheckBox(Context context) : base(context)
        {
        }

        public CheckBox(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }
    }

    public class RadioButton : CompoundButton
    {
        public RadioButton(Context context) : base(context)
        {
        }

        public RadioButton(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }
    }

    public class Switch : CompoundButton
    {
        public Switch(Context context) : base(context)
        {
        }

        public Switch(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }
    }

    public class ImageView : View
    {
        public ImageView(Context context) : base(context)
        {
        }

        public ImageView(Context context, IAttributeSet attrs) : base(context, attrs)
        {
            if (attrs is LayoutAttributes attributes)
            {
                var source = attributes.GetResourceId("src", "drawable");
                if (source != 0)
                {
                    this.Drawable = new ResourceDrawable(source);
                }
            }
        }

        public ImageView(Context context, IAttributeSet attrs, int defStyleAttr) : this(context, attrs)
        {
        }

        public enum ScaleType
        {
            Matrix = 0,
            FitXy = 1,
            FitStart = 2,
            FitCenter = 3,
            FitEnd = 4,
            Center = 5,
            CenterCrop = 6,
            CenterInside = 7
        }

        public Drawable Drawable { get; private set; }

        public ColorStateList ImageTintList { get; set; }

        /// <summary>
        /// Starts as Matrix, the enum's zero, whereas Android's ImageView defaults to FitCenter.
        /// </summary>
        public ScaleType Scale { get; private set; }

        public void SetImageDrawable(Drawable drawable) => this.Drawable = drawable;

        public void SetImageResource(int resId) => this.Drawable = resId == 0 ? null : new ResourceDrawable(resId);

        public void SetImageBitmap(Bitmap bitmap) => this.Drawable = bitmap == null ? null : new BitmapDrawable(this.Resources, bitmap);

        public void SetImageTintList(ColorStateList tint) => this.ImageTintList = tint;

        /// <summary>
        /// Empty here, whereas Android tints the image with that colour.
        /// </summary>
        public void SetColorFilter(Color color)
        {
        }

        public void SetScaleType(ScaleType scaleType) => this.Scale = scaleType;
    }

    public class ImageButton : ImageView
    {
        public ImageButton(Context context) : base(context)
        {
            this.Clickable = true;
        }

        public ImageButton(Context context, IAttributeSet attrs) : base(context, attrs)
        {
            this.Clickable = true;
        }
    }

    public class FrameLayout : ViewGroup
    {
        public FrameLayout(Context context) : base(context)
        {
        }

        public FrameLayout(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }

        public FrameLayout(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs)
        {
        }

        public FrameLayout(Context context, IAttributeSet attrs, int defStyleAttr, int defStyleRes) : base(context, attrs)
        {
        }

        protected FrameLayout(IntPtr javaReference, Android.Runtime.JniHandleOwnership transfer) : base(javaReference, transfer)
        {
        }

        public new class LayoutParams : ViewGroup.MarginLayoutParams
        {
            public LayoutParams(int width, int height) : base(width, height)
            {
            }

            public LayoutParams(int width, int height, GravityFlags gravity) : base(width, height)
            {
                this.Gravity = gravity;
            }

            public LayoutParams(ViewGroup.LayoutParams source) : base(source)
            {
            }

            public GravityFlags Gravity { get; set; }
        }
    }

    public class LinearLayout : ViewGroup
    {
        public LinearLayout(Context context) : base(context)
        {
        }

        public LinearLayout(Context context, IAttributeSet attrs) : base(context, attrs)
        {
            this.Orientation = attrs is LayoutAttributes attributes && attributes.Get("orientation") == "vertical" ? Orientation.Vertical : Orientation.Horizontal;
        }

        public LinearLayout(Context context, IAttributeSet attrs, int defStyleAttr) : this(context, attrs)
        {
        }

        public Orientation Orientation { get; set; }

        public GravityFlags Gravity { get; set; }

        public float WeightSum { get; set; }

        public void SetGravity(GravityFlags gravity) => this.Gravity = gravity;

        public new class LayoutParams : ViewGroup.MarginLayoutParams
        {
            public LayoutParams(int width, int height) : base(width, height)
            {
            }

            public LayoutParams(int width, int height, float weight) : base(width, height)
            {
                this.Weight = weight;
            }

            public LayoutParams(ViewGroup.LayoutParams source) : base(source)
            {
            }

            public float Weight { get; set; }

            public GravityFlags Gravity { get; set; }
        }
    }

    /// <summary>Radio buttons of one choice: checking one unchecks the others.</summary>
    public class RadioGroup : LinearLayout
    {
        public RadioGroup(Context context) : base(context)
        {
            this.Orientation = Orientation.Vertical;
        }

        public RadioGroup(Context context, IAttributeSet attrs) : base(context, attrs)
        {
            this.Orientation = attrs is LayoutAttributes attributes && attributes.Get("orientation") == "horizontal" ? Orientation.Horizontal : Orientation.Vertical;
        }

        /// <summary>
        /// Adding a button that is already checked unchecks nothing here. Android's RadioGroup
        /// unchecks the one checked before.
        /// </summary>
        public override void AddView(View child, int index, ViewGroup.LayoutParams @params)
        {
            base.AddView(child, index, @params);
            if (child is RadioButton radioButton)
            {
                radioButton.CheckedChange += (sender, e) =>
                {
                    if (!e.IsChecked)
                    {
                        return;
                    }
                    foreach (var other in this.Children.OfType<RadioButton>().Where(r => r != sender))
                    {
                        other.Checked = false;
                    }
                };
            }
        }
    }

    public class RelativeLayout : ViewGroup
    {
        public RelativeLayout(Context context) : base(context)
        {
        }

        public RelativeLayout(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }
    }

    public class ScrollView : FrameLayout
    {
        public ScrollView(Context context) : base(context)
        {
        }

        public ScrollView(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }

        public void ScrollTo(int x, int y)
        {
            // Offsets are kept as given, even past the content, whereas Android clamps them to the
            // child's size.
            this.ScrollX = x;
            this.ScrollY = y;
        }

        /// <summary>
        /// Jumps at once, whereas Android animates the scroll.
        /// </summary>
        public void SmoothScrollTo(int x, int y) => this.ScrollTo(x, y);
    }

    public class HorizontalScrollView : FrameLayout
    {
        public HorizontalScrollView(Context context) : base(context)
        {
        }

        public HorizontalScrollView(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }
    }

    public class Space : View
    {
        public Space(Context context) : base(context)
        {
        }

        public Space(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }
    }

    public class ProgressBar : View
    {
        public ProgressBar(Context context) : base(context)
        {
        }

        public ProgressBar(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }

        /// <summary>
        /// The style is ignored here. On Android it chooses between a horizontal bar and a spinning
        /// circle.
        /// </summary>
        public ProgressBar(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs)
        {
        }

        /// <summary>
        /// Not clamped here, whereas Android keeps progress between Min and Max.
        /// </summary>
        public int Progress { get; set; }

        public int Max { get; set; } = 100;

        public int Min { get; set; }

        public bool Indeterminate { get; set; }

        public ColorStateList ProgressTintList { get; set; }

        public ColorStateList ProgressBackgroundTintList { get; set; }

        public void SetProgress(int progress, bool animate) => this.Progress = progress;
    }

    public class Toast : Java.Lang.Object
    {
        private readonly string text;

        private Toast(string text)
        {
            this.text = text;
        }

        /// <summary>
        /// The duration is ignored.
        /// </summary>
        public static Toast MakeText(Context context, string text, ToastLength duration) => new Toast(text);

        /// <summary>
        /// Nothing is drawn. The text is only added to the device's message list.
        /// </summary>
        public void Show() => Android.StandIn.Device.Current.Messages.Add(this.text);
    }
}
