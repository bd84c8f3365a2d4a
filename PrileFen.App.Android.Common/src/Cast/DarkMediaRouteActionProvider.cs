using Android.Content;
using AndroidX.AppCompat.View;
using AndroidX.MediaRouter.App;

namespace PrileFen.App.Android.Common.Cast;

[global::Android.Runtime.Register("PrileFen.App.Android.Common.Cast.DarkMediaRouteActionProvider")]
public class DarkMediaRouteActionProvider : MediaRouteActionProvider
{
    public DarkMediaRouteActionProvider(Context context) : base(context) { }

    /// <summary>
    /// Needed by the Android runtime to wrap an existing Java instance.
    /// </summary>
    protected DarkMediaRouteActionProvider(IntPtr javaReference, global::Android.Runtime.JniHandleOwnership transfer) : base(javaReference, transfer) { }

    /// <summary>
    /// The button is built on a dark-themed context so the cast icon matches the dark theme
    /// regardless of the host's theme.
    /// </summary>
    public override MediaRouteButton OnCreateMediaRouteButton() {
        return new MediaRouteButton(new ContextThemeWrapper(this.Context, Resource.Style.DarkAppTheme));
    }
}
