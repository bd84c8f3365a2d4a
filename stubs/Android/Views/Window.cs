// Stand-in for the window types: the activity's window and decor view, the window manager's
// metrics, and the input method manager (the keyboard is shown or hidden, nothing else).
using Android.Content;
using Android.Graphics;

namespace Android.Views
{
    /// <summary>
    /// The window only records its bar colours and its size, and most of its other setters do
    /// nothing. Every display size comes from the current resources' metrics, and the input method
    /// manager only flips a keyboard-shown flag.
    /// </summary>
    public class Window : Java.Lang.Object
    {
        internal Window(View decorView)
        {
            this.DecorView = decorView;
        }

        public View DecorView { get; }

        public Color StatusBarColor { get; private set; }

        public Color NavigationBarColor { get; private set; }

        public WindowManagerLayoutParams Attributes { get; set; } = new WindowManagerLayoutParams();

        public void SetStatusBarColor(Color color) => this.StatusBarColor = color;

        public void SetNavigationBarColor(Color color) => this.NavigationBarColor = color;

        public void SetLayout(int width, int height)
        {
            this.Attributes.Width = width;
            this.Attributes.Height = height;
        }

        public void SetSoftInputMode(SoftInput mode)
        {
        }

        public void SetBackgroundDrawable(Android.Graphics.Drawables.Drawable drawable)
        {
        }

        public void SetBackgroundDrawableResource(int resId)
        {
        }

        public void SetWindowAnimations(int resId)
        {
        }

        public void SetGravity(GravityFlags gravity)
        {
        }

        public void SetDimAmount(float amount)
        {
        }

        public void AddFlags(WindowManagerFlags flags)
        {
        }

        public void ClearFlags(WindowManagerFlags flags)
        {
        }

        public void SetFlags(WindowManagerFlags flags, WindowManagerFlags mask)
        {
        }
    }

    public class WindowManagerLayoutParams : ViewGroup.LayoutParams
    {
        public WindowManagerLayoutParams() : base(MatchParent, MatchParent)
        {
        }

        public int WindowAnimations { get; set; }

        public float DimAmount { get; set; }

        public GravityFlags Gravity { get; set; }
    }

    [Flags]
    public enum WindowManagerFlags
    {
        KeepScreenOn = 128,
        Fullscreen = 1024,
        Secure = 8192,
        DimBehind = 2,
        LayoutNoLimits = 512,
        DrawsSystemBarBackgrounds = unchecked((int)0x80000000)
    }

    [Flags]
    public enum SoftInput
    {
        StateUnspecified = 0,
        StateHidden = 2,
        StateAlwaysHidden = 3,
        StateVisible = 4,
        AdjustResize = 16,
        AdjustPan = 32,
        AdjustNothing = 48
    }

    public interface IWindowManager : Android.Runtime.IJavaObject
    {
        Display DefaultDisplay { get; }
        WindowMetrics CurrentWindowMetrics { get; }
    }

    public class WindowManager : Java.Lang.Object, IWindowManager
    {
        public Display DefaultDisplay { get; } = new Display();

        public WindowMetrics CurrentWindowMetrics { get; } = new WindowMetrics();
    }

    public class Display : Java.Lang.Object
    {
        public void GetMetrics(Android.Util.DisplayMetrics outMetrics)
        {
            var metrics = Android.Content.Res.Resources.Current.DisplayMetrics;
            outMetrics.Density = metrics.Density;
            outMetrics.ScaledDensity = metrics.ScaledDensity;
            outMetrics.DensityDpi = metrics.DensityDpi;
            outMetrics.WidthPixels = metrics.WidthPixels;
            outMetrics.HeightPixels = metrics.HeightPixels;
        }

        /// <summary>
        /// This gives the same numbers as GetMetrics, while Android's real metrics also include
        /// system decoration areas such as the navigation bar.
        /// </summary>
        public void GetRealMetrics(Android.Util.DisplayMetrics outMetrics) => this.GetMetrics(outMetrics);

        public void GetSize(Point outSize)
        {
            var metrics = Android.Content.Res.Resources.Current.DisplayMetrics;
            outSize.X = metrics.WidthPixels;
            outSize.Y = metrics.HeightPixels;
        }
    }

    public class WindowMetrics : Java.Lang.Object
    {
        public Rect Bounds
        {
            get
            {
                var metrics = Android.Content.Res.Resources.Current.DisplayMetrics;
                return new Rect(0, 0, metrics.WidthPixels, metrics.HeightPixels);
            }
        }
    }
}

namespace Android.Graphics
{
    public class Point : Java.Lang.Object
    {
        public int X { get; set; }

        public int Y { get; set; }
    }
}

namespace Android.Views.InputMethods
{
    public enum ImeAction
    {
        ImeNull = 0,
        Unspecified = 0,
        None = 1,
        Go = 2,
        Search = 3,
        Send = 4,
        Next = 5,
        Done = 6
    }

    public enum HideSoftInputFlags
    {
        None = 0,
        ImplicitOnly = 1,
        NotAlways = 2
    }

    public enum ShowFlags
    {
        Implicit = 1,
        Forced = 2
    }

    public enum ShowSoftInputFlags
    {
        None = 0,
        Implicit = 1,
        Forced = 2
    }

    public class InputMethodManager : Java.Lang.Object
    {
        public bool IsKeyboardShown { get; private set; }

        public bool HideSoftInputFromWindow(Android.OS.IBinder windowToken, HideSoftInputFlags flags)
        {
            this.IsKeyboardShown = false;
            return true;
        }

        /// <summary>
        /// This ignores the view and always succeeds, whereas Android succeeds only for the view
        /// that is receiving input.
        /// </summary>
        public bool ShowSoftInput(View view, ShowFlags flags)
        {
            this.IsKeyboardShown = true;
            return true;
        }

        public bool ShowSoftInput(View view, ShowSoftInputFlags flags)
        {
            this.IsKeyboardShown = true;
            return true;
        }

        public void ToggleSoftInput(ShowFlags showFlags, HideSoftInputFlags hideFlags) => this.IsKeyboardShown = !this.IsKeyboardShown;
    }
}
