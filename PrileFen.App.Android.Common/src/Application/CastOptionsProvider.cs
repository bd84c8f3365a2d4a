/*
 * Supplies the Google Cast framework with its configuration. GetCastOptions builds notification
 * and media-controller options, then combines them with default launch options and a receiver
 * application id read from string resources. No extra session providers are given.
 */
using Android.Content;
using Android.Gms.Cast;
using Android.Gms.Cast.Framework;
using Android.Gms.Cast.Framework.Media;
using Android.Runtime;
using Java.Lang;
using System.Collections.Generic;

namespace PrileFen.App.Android.Common.Application
{
    /// <summary>
    /// Fixes the Java class name, so the Cast framework can find this provider by that name.
    /// </summary>
    [Register("PrileFen.App.Android.Common.Application.CastOptionsProvider")]
    public class CastOptionsProvider : Java.Lang.Object, IOptionsProvider
    {
        public IList<SessionProvider> GetAdditionalSessionProviders(Context appContext)
        {
            return null;
        }

        public CastOptions GetCastOptions(Context appContext)
        {
            // The index array {0, 1} picks both listed actions, toggle playback and stop casting,
            // for the compact notification view.
            var notificationOptions = new NotificationOptions.Builder()
                .SetActions(new List<string>()
                {
                    MediaIntentReceiver.ActionTogglePlayback,
                    MediaIntentReceiver.ActionStopCasting
                }, new int[] { 0, 1 })
                .SetTargetActivityClassName(Class.FromType(typeof(MainActivity)).Name)
                .Build();

            var mediaOptions = new CastMediaOptions.Builder()
                .SetNotificationOptions(notificationOptions)
                .SetExpandedControllerActivityClassName(Class.FromType(typeof(CastExpandedControllerActivity)).Name)
                .Build();

            var launchOptions = new LaunchOptions.Builder()
                .Build();

            // The receiver id is looked up by resource name at runtime; if no string named
            // google_cast_application_id exists, GetIdentifier returns 0 and GetString throws.
            return new CastOptions.Builder()
                .SetLaunchOptions(launchOptions)
                .SetReceiverApplicationId(appContext.Resources.GetString(appContext.Resources.GetIdentifier("google_cast_application_id", "string", appContext.PackageName)))
                .SetCastMediaOptions(mediaOptions)
                .Build();
        }
    }
}
