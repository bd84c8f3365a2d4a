/*
 * Launcher activity that, once the base setup has run, asks the application's playback service for
 * a cast context tied to this activity, enables vector drawables from resources, and then inflates
 * the main layout.
 */
using Android.App;
using Android.Runtime;
using AndroidX.AppCompat.App;
using PrileFen.App.Android.Common.Services.Playback;

namespace PrileFen.App.Android.Common.Application
{
    [Register("PrileFen.App.Android.Common.Application.MainActivity")]
    [Activity(MainLauncher = true, Exported = true, Theme = "@style/AppTheme")]
    public class MainActivity : AppCompatActivity
    {
        protected override void OnCreate(global::Android.OS.Bundle savedInstanceState)
        {
            // The application object is cast with "as", so it must be an AndroidApplication, or
            // the next line throws a NullReferenceException.
            base.OnCreate(savedInstanceState);
            (Application as AndroidApplication).Services.Get<VideoPlaybackService>().GetCastContext(this);

            // This has to be set before SetContentView so vector drawables in the layout can be
            // inflated.
            AppCompatDelegate.CompatVectorFromResourcesEnabled = true;
            SetContentView(Resource.Layout.activity_main);
        }
    }
}
