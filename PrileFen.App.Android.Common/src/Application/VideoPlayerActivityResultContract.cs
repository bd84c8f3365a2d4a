using Android.Content;
using Android.OS;
using AndroidX.Activity.Result;
using AndroidX.Activity.Result.Contract;
using Java.Lang;
using Object = Java.Lang.Object;

namespace PrileFen.App.Android.Common.Application;

/// <summary>
/// Launches the video player with an argument bundle and returns the bundle it reports as result
/// </summary>
public class VideoPlayerActivityResultContract : ActivityResultContract
{
    /// <inheritdoc />
    public override Intent CreateIntent(Context context, Object input)
    {
        var intent = new Intent(context, typeof(VideoPlayerActivity));
        // A non-Bundle input becomes null here, so the player receives no arguments rather than
        // failing at launch.
        intent.PutExtra("Arguments", input as Bundle);
        return intent;
    }

    /// <inheritdoc />
    public override Object? ParseResult(int resultCode, Intent? intent)
    {
        // The result code is ignored; a cancelled player that sent no intent yields null,
        // otherwise the "Result" bundle.
        if (intent == null) return null;
        var result = intent.GetBundleExtra("Result");
        return result;
    }
}
