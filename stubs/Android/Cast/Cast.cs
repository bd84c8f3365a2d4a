// Stand-in for the Google Cast and Play Services bindings (Android.Gms.*) and the media router: the
// device has Play Services and no cast device nearby, so a cast context exists, no cast session
// runs until one is started (SessionManager.StartSession), and the route button is there to be
// shown. A session's receiver keeps the media it is asked to load.
using Android.Content;
using Android.Gms.Common.Apis;
using Android.Views;

namespace Android.Gms.Common
{
    public static class ConnectionResult
    {
        public const int Success = 0;
        public const int ServiceMissing = 1;
    }

    public class GoogleApiAvailability : Java.Lang.Object
    {
        public static GoogleApiAvailability Instance { get; } = new GoogleApiAvailability();

        /// <summary>
        /// Gives Success for any context, unlike Play Services, which checks the device and can
        /// give other codes such as ServiceMissing.
        /// </summary>
        public int IsGooglePlayServicesAvailable(Context context) => ConnectionResult.Success;
    }
}

namespace Android.Gms.Common.Apis
{
    public interface IResult : Android.Runtime.IJavaObject
    {
    }

    public class Statuses : Java.Lang.Object
    {
        public Statuses(bool isSuccess)
        {
            this.IsSuccess = isSuccess;
        }

        public bool IsSuccess { get; }
    }

    public class PendingResult : Java.Lang.Object
    {
        public class StatusEventArgs : EventArgs
        {
            public StatusEventArgs(Statuses p0)
            {
                this.P0 = p0;
            }

            public Statuses P0 { get; }
        }

        public event EventHandler<StatusEventArgs> Status;

        internal void Complete(bool success) => this.Status?.Invoke(this, new StatusEventArgs(new Statuses(success)));
    }
}

namespace Android.Gms.Common.Images
{
    public class WebImage : Java.Lang.Object
    {
        public WebImage(Android.Net.Uri url, int width, int height)
        {
            this.Url = url;
            this.Width = width;
            this.Height = height;
        }

        public Android.Net.Uri Url { get; }

        public int Width { get; }

        public int Height { get; }
    }
}

namespace Android.Gms.Cast
{
    public class MediaMetadata : Java.Lang.Object
    {
        public const string KeyTitle = "com.google.android.gms.cast.metadata.TITLE";
        public const string KeySubtitle = "com.google.android.gms.cast.metadata.SUBTITLE";

        public Dictionary<string, string> Values { get; } = new Dictionary<string, string>();

        public List<Android.Gms.Common.Images.WebImage> Images { get; } = new List<Android.Gms.Common.Images.WebImage>();

        public void PutString(string key, string value) => this.Values[key] = value;

        public void AddImage(Android.Gms.Common.Images.WebImage image) => this.Images.Add(image);
    }

    public class MediaTrack : Java.Lang.Object
    {
        public const int TypeText = 1;
        public const int TypeAudio = 2;
        public const int TypeVideo = 3;
        public const int SubtypeSubtitles = 1;

        public class Builder : Java.Lang.Object
        {
            /// <summary>
            /// Every argument to this builder is dropped and Build gives an empty track, unlike the
            /// Cast SDK, whose track keeps its id, type, name, subtype, language and content id.
            /// </summary>
            public Builder(long trackId, int trackType)
            {
            }

            public Builder SetName(string name) => this;

            public Builder SetSubtype(int subtype) => this;

            public Builder SetContentId(string contentId) => this;

            public Builder SetLanguage(string language) => this;

            public MediaTrack Build() => new MediaTrack();
        }
    }

    public class MediaInfo : Java.Lang.Object
    {
        public string ContentId { get; private set; }

        public MediaMetadata Metadata { get; private set; }

        public Org.Json.JSONObject CustomData { get; private set; }

        public long StreamDuration { get; private set; }

        public class Builder : Java.Lang.Object
        {
            private readonly MediaInfo info = new MediaInfo();

            public Builder(string contentId)
            {
                this.info.ContentId = contentId;
            }

            public Builder SetMetadata(MediaMetadata metadata)
            {
                this.info.Metadata = metadata;
                return this;
            }

            public Builder SetCustomData(Org.Json.JSONObject customData)
            {
                this.info.CustomData = customData;
                return this;
            }

            /// <summary>
            /// Content URL, content type, stream type and media tracks are ignored by this stub's
            /// builder, while the Cast SDK keeps them on the MediaInfo.
            /// </summary>
            public Builder SetContentUrl(string url) => this;

            public Builder SetContentType(string type) => this;

            public Builder SetStreamType(int type) => this;

            public Builder SetStreamDuration(long duration)
            {
                this.info.StreamDuration = duration;
                return this;
            }

            public Builder SetMediaTracks(IList<MediaTrack> tracks) => this;

            public MediaInfo Build() => this.info;
        }
    }

    public class MediaLoadOptions : Java.Lang.Object
    {
        public bool Autoplay { get; private set; }

        public long PlayPosition { get; private set; }

        public class Builder : Java.Lang.Object
        {
            private readonly MediaLoadOptions options = new MediaLoadOptions();

            public Builder SetAutoplay(bool autoplay)
            {
                this.options.Autoplay = autoplay;
                return this;
            }

            public Builder SetPlayPosition(long position)
            {
                this.options.PlayPosition = position;
                return this;
            }

            public MediaLoadOptions Build() => this.options;
        }
    }

    public class LaunchOptions : Java.Lang.Object
    {
        public class Builder : Java.Lang.Object
        {
            public LaunchOptions Build() => new LaunchOptions();
        }
    }
}

namespace Android.Gms.Cast.Framework
{
    public interface IOptionsProvider : Android.Runtime.IJavaObject
    {
        CastOptions GetCastOptions(Context appContext);
        IList<SessionProvider> GetAdditionalSessionProviders(Context appContext);
    }

    public abstract class SessionProvider : Java.Lang.Object
    {
    }

    public class CastOptions : Java.Lang.Object
    {
        public string ReceiverApplicationId { get; private set; }

        public class Builder : Java.Lang.Object
        {
            private readonly CastOptions options = new CastOptions();

            public Builder SetReceiverApplicationId(string id)
            {
                this.options.ReceiverApplicationId = id;
                return this;
            }

            /// <summary>
            /// Launch options and media options are dropped here, so only the receiver id reaches
            /// CastOptions, unlike the Cast SDK, which keeps both.
            /// </summary>
            public Builder SetLaunchOptions(Android.Gms.Cast.LaunchOptions options) => this;

            public Builder SetCastMediaOptions(Media.CastMediaOptions options) => this;

            public CastOptions Build() => this.options;
        }
    }

    public class CastSession : Java.Lang.Object
    {
        public Media.RemoteMediaClient RemoteMediaClient { get; } = new Media.RemoteMediaClient();
    }

    public class SessionManager : Java.Lang.Object
    {
        public CastSession CurrentCastSession { get; internal set; }

        /// <summary>Connects to the receiver the intent names (the stand-in has one receiver, which plays what it is sent).</summary>
        public void StartSession(Intent intent) => this.CurrentCastSession = new CastSession();

        public void EndCurrentSession(bool stopCasting) => this.CurrentCastSession = null;
    }

    /// <summary>The cast context reads the options provider the manifest names (assembly MetaData).</summary>
    public class CastContext : Java.Lang.Object
    {
        private static CastContext shared;

        private Android.StandIn.Device device;

        private CastContext(CastOptions options)
        {
            this.Options = options;
        }

        public CastOptions Options { get; }

        public SessionManager SessionManager { get; } = new SessionManager();

        public static CastContext GetSharedInstance(Context context)
        {
            // One cast context per device: a new device starts without a session.
            if (shared == null || shared.device != Android.StandIn.Device.Current)
            {
                const string key = "com.google.android.gms.cast.framework.OPTIONS_PROVIDER_CLASS_NAME";
                var name = Android.StandIn.Manifest.MetaData(key)
                    ?? throw new Java.Lang.IllegalStateException("The fully qualified name of the implementation of OptionsProvider must be provided as a metadata in the AndroidManifest.xml with key " + key);
                var type = AndroidX.Fragment.App.FragmentFactory.FindType(name) ?? AppDomain.CurrentDomain.GetAssemblies().Select(a => a.GetType(name, false)).FirstOrDefault(t => t != null);
                var provider = (IOptionsProvider)Activator.CreateInstance(type);
                shared = new CastContext(provider.GetCastOptions(context.ApplicationContext ?? context)) { device = Android.StandIn.Device.Current };
            }
            return shared;
        }
    }

    public static class CastButtonFactory
    {
        /// <summary>
        /// Only looks the item up, whereas the Cast SDK also gives the item a media route provider
        /// bound to the cast route selector.
        /// </summary>
        public static IMenuItem SetUpMediaRouteButton(Context context, IMenu menu, int menuResourceId) => menu.FindItem(menuResourceId);
    }
}

namespace Android.Gms.Cast.Framework.Media
{
    /// <summary>The receiver's media: it keeps what it was asked to load and reports the load as done.</summary>
    public class RemoteMediaClient : Java.Lang.Object
    {
        public Android.Gms.Cast.MediaInfo MediaInfo { get; private set; }

        public Android.Gms.Cast.MediaLoadOptions LoadOptions { get; private set; }

        public Android.Gms.Common.Apis.PendingResult Load(Android.Gms.Cast.MediaInfo mediaInfo, Android.Gms.Cast.MediaLoadOptions options)
        {
            this.MediaInfo = mediaInfo;
            this.LoadOptions = options;
            var result = new Android.Gms.Common.Apis.PendingResult();
            Android.StandIn.Device.Current.Loop.Enqueue(() => result.Complete(true));
            return result;
        }
    }

    public static class MediaIntentReceiver
    {
        public const string ActionTogglePlayback = "com.google.android.gms.cast.framework.action.TOGGLE_PLAYBACK";
        public const string ActionStopCasting = "com.google.android.gms.cast.framework.action.STOP_CASTING";
    }

    public class NotificationOptions : Java.Lang.Object
    {
        public class Builder : Java.Lang.Object
        {
            public Builder SetActions(IList<string> actions, int[] compatActionIndices) => this;

            public Builder SetTargetActivityClassName(string className) => this;

            public NotificationOptions Build() => new NotificationOptions();
        }
    }

    public class CastMediaOptions : Java.Lang.Object
    {
        public class Builder : Java.Lang.Object
        {
            public Builder SetNotificationOptions(NotificationOptions options) => this;

            public Builder SetExpandedControllerActivityClassName(string className) => this;

            public CastMediaOptions Build() => new CastMediaOptions();
        }
    }
}

namespace Android.Gms.Cast.Framework.Media.Widget
{
    public class ExpandedControllerActivity : AndroidX.AppCompat.App.AppCompatActivity
    {
    }
}

namespace AndroidX.MediaRouter.App
{
    public class MediaRouteButton : View
    {
        public MediaRouteButton(Context context) : base(context)
        {
        }
    }

    public class MediaRouteActionProvider : Java.Lang.Object
    {
        public MediaRouteActionProvider(Context context)
        {
            this.Context = context;
        }

        protected MediaRouteActionProvider(IntPtr javaReference, Android.Runtime.JniHandleOwnership transfer) : base(javaReference, transfer)
        {
        }

        public Context Context { get; }

        public virtual MediaRouteButton OnCreateMediaRouteButton() => new MediaRouteButton(this.Context);
    }
}

namespace AndroidX.AppCompat.View
{
    public class ContextThemeWrapper : Android.Content.ContextWrapper
    {
        public ContextThemeWrapper(Context context, int themeResId)
        {
            this.BaseContext = context;
        }

        public Context BaseContext { get; }
    }
}

namespace Org.Json
{
    public class JSONObject : Java.Lang.Object
    {
        private readonly Dictionary<string, string> values;

        public JSONObject(IDictionary<string, string> values)
        {
            this.values = new Dictionary<string, string>(values);
        }

        /// <summary>
        /// A missing name throws KeyNotFoundException from the dictionary in this stub, where
        /// org.json throws JSONException.
        /// </summary>
        public string GetString(string name) => this.values[name];

        public override string ToString() => System.Text.Json.JsonSerializer.Serialize(this.values);
    }
}
