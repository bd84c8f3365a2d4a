// Stand-in for the ExoPlayer binding (Com.Google.Android.Exoplayer2.*). The player keeps its media
// item, position and play state; while playing, its position follows the clock (there is no media
// to decode, so it knows a duration only when one is set for it). The download manager keeps its
// downloads per database (for the whole host run, like the device's database), runs them one step
// at a time to completion (progress is reported to its listeners) and honours stop reasons and
// removal. Track selection offers one video group (three bitrates), one audio and one text track; a
// download request names the tracks selected (video: those within the selector's bitrate cap).
using global::Android.App;
using global::Android.Content;
using global::Android.StandIn;
using global::Android.Views;
using Com.Google.Android.Exoplayer2.Database;
using Com.Google.Android.Exoplayer2.Drm;
using Com.Google.Android.Exoplayer2.Offline;
using Com.Google.Android.Exoplayer2.Scheduler;
using Com.Google.Android.Exoplayer2.Source;
using Com.Google.Android.Exoplayer2.Trackselection;
using Com.Google.Android.Exoplayer2.Upstream;
using Com.Google.Android.Exoplayer2.Upstream.Cache;

namespace Com.Google.Android.Exoplayer2
{
    public static class C
    {
        public const long TimeUnset = long.MinValue + 1;
        public const int TrackTypeUnknown = -1;
        public const int TrackTypeDefault = 0;
        public const int TrackTypeAudio = 1;
        public const int TrackTypeVideo = 2;
        public const int TrackTypeText = 3;
        public const int FormatHandled = 4;
        public const int FormatUnsupportedType = 1;

        public static Java.Util.UUID WidevineUuid { get; } = new Java.Util.UUID("edef8ba9-79d6-4ace-a3c8-27dcd51d21ed");
    }

    public class MediaItem : Java.Lang.Object
    {
        private MediaItem(string uri)
        {
            this.Uri = uri;
        }

        public string Uri { get; }

        public string MediaId { get; set; }

        /// <summary>The tracks to play (all of them when empty).</summary>
        public IList<Offline.StreamKey> StreamKeys { get; private set; } = new List<Offline.StreamKey>();

        public Java.Util.UUID DrmUuid { get; private set; }

        /// <summary>The offline licence's key set the DRM session is opened with.</summary>
        public byte[] DrmKeySetId { get; private set; }

        public static MediaItem FromUri(string uri) => new MediaItem(uri);

        public class Builder : Java.Lang.Object
        {
            private string uri;

            private IList<Offline.StreamKey> streamKeys = new List<Offline.StreamKey>();

            private Java.Util.UUID drmUuid;

            private byte[] drmKeySetId;

            public Builder SetUri(global::Android.Net.Uri uri)
            {
                this.uri = uri?.ToString();
                return this;
            }

            public Builder SetStreamKeys(IList<Offline.StreamKey> streamKeys)
            {
                this.streamKeys = streamKeys ?? new List<Offline.StreamKey>();
                return this;
            }

            public Builder SetDrmUuid(Java.Util.UUID uuid)
            {
                this.drmUuid = uuid;
                return this;
            }

            public Builder SetDrmKeySetId(byte[] keySetId)
            {
                this.drmKeySetId = keySetId;
                return this;
            }

            public MediaItem Build() => new MediaItem(this.uri) { StreamKeys = this.streamKeys, DrmUuid = this.drmUuid, DrmKeySetId = this.drmKeySetId };
        }

        public static MediaItem FromUri(global::Android.Net.Uri uri) => new MediaItem(uri?.ToString());

        public override string ToString() => this.Uri;
    }

    public class Format : Java.Lang.Object
    {
        public string Id { get; set; }

        /// <summary>
        /// Defaults to 0 here, where ExoPlayer marks an unknown bitrate with Format.NO_VALUE (-1).
        /// </summary>
        public int Bitrate { get; set; }

        public string Language { get; set; }

        public string SampleMimeType { get; set; }

        public int Width { get; set; } = -1;

        public int Height { get; set; } = -1;

        public int RoleFlags { get; set; }

        public DrmInitData DrmInitData { get; set; }
    }

    public class PlaybackException : Java.Lang.Exception
    {
        public PlaybackException(string message) : base(message)
        {
        }

        public int ErrorCode { get; set; }
    }

    public interface IPlayer : global::Android.Runtime.IJavaObject
    {
        public const int StateIdle = 1;
        public const int StateBuffering = 2;
        public const int StateReady = 3;
        public const int StateEnded = 4;

        public interface IListener : global::Android.Runtime.IJavaObject
        {
            void OnPlaybackStateChanged(int playbackState)
            {
            }

            void OnIsPlayingChanged(bool isPlaying)
            {
            }

            void OnPlayerError(PlaybackException error)
            {
            }
        }
    }

    public class DefaultRenderersFactory : Java.Lang.Object
    {
        public DefaultRenderersFactory(Context context)
        {
        }
    }

    /// <summary>The player: media, play state and a position that advances with the clock while playing.</summary>
    public class SimpleExoPlayer : Java.Lang.Object, IPlayer
    {
        private readonly List<IPlayer.IListener> listeners = new List<IPlayer.IListener>();

        private readonly List<MediaItem> mediaItems = new List<MediaItem>();

        private long position;

        private DateTime? playingSince;

        private bool playWhenReady;

        protected SimpleExoPlayer(Context context)
        {
        }

        public class Builder : Java.Lang.Object
        {
            private readonly Context context;

            public Builder(Context context)
            {
                this.context = context;
            }

            public Builder(Context context, DefaultRenderersFactory renderersFactory) : this(context)
            {
            }

            public Builder SetTrackSelector(TrackSelector trackSelector) => this;

            public Builder SetMediaSourceFactory(IMediaSourceFactory factory) => this;

            public SimpleExoPlayer Build() => new SimpleExoPlayer(this.context);
        }

        public int PlaybackState { get; private set; } = IPlayer.StateIdle;

        public MediaItem CurrentMediaItem => this.mediaItems.FirstOrDefault();

        public IMediaSource MediaSource { get; private set; }

        public float Volume { get; set; } = 1f;

        public bool IsReleased { get; private set; }

        /// <summary>The media's length in milliseconds, once known (C.TimeUnset until then).</summary>
        public long Duration { get; set; } = C.TimeUnset;

        public bool PlayWhenReady
        {
            get => this.playWhenReady;
            set
            {
                var wasPlaying = this.IsPlaying;
                this.position = this.CurrentPosition;
                this.playWhenReady = value;
                this.playingSince = value ? DateTime.UtcNow : null;
                if (wasPlaying != this.IsPlaying)
                {
                    this.listeners.ToList().ForEach(l => l.OnIsPlayingChanged(this.IsPlaying));
                }
            }
        }

        public bool IsPlaying => this.playWhenReady && this.PlaybackState == IPlayer.StateReady;

        public long CurrentPosition
        {
            get
            {
                var current = this.position + (this.IsPlaying && this.playingSince != null ? (long)(DateTime.UtcNow - this.playingSince.Value).TotalMilliseconds : 0);
                return this.Duration > 0 ? Math.Min(current, this.Duration) : current;
            }
        }

        public long ContentPosition => this.CurrentPosition;

        public void AddListener(IPlayer.IListener listener) => this.listeners.Add(listener);

        public void RemoveListener(IPlayer.IListener listener) => this.listeners.Remove(listener);

        public void SetMediaItem(MediaItem item)
        {
            this.mediaItems.Clear();
            this.mediaItems.Add(item);
        }

        public void AddMediaItem(MediaItem item) => this.mediaItems.Add(item);

        public void SetMediaSource(IMediaSource source)
        {
            this.MediaSource = source;
            this.SetMediaItem(source.MediaItem);
        }

        public void Prepare(IMediaSource source)
        {
            this.SetMediaSource(source);
            this.Prepare();
        }

        /// <summary>Gets ready to play; the media's length is known when its address carries it (a "duration" in seconds).</summary>
        public void Prepare()
        {
            var address = this.CurrentMediaItem?.Uri;
            var query = address != null && address.Contains('?') ? System.Web.HttpUtility.ParseQueryString(address.Substring(address.IndexOf('?'))) : null;
            if (double.TryParse(query?["duration"], System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out var seconds))
            {
                this.Duration = (long)(seconds * 1000);
            }
            // The player is ready at once, with no StateBuffering in between. ExoPlayer enters
            // StateBuffering on prepare and reaches StateReady only once the media has loaded.
            this.PlaybackState = IPlayer.StateReady;
            this.PlayWhenReady = this.playWhenReady;
            this.listeners.ToList().ForEach(l => l.OnPlaybackStateChanged(this.PlaybackState));
        }

        public void Play() => this.PlayWhenReady = true;

        public void Pause() => this.PlayWhenReady = false;

        /// <summary>
        /// The playback state is left as it is, so a player that has ended stays in StateEnded
        /// after a seek. ExoPlayer leaves the ended state and buffers again.
        /// </summary>
        public void SeekTo(long positionMs)
        {
            this.position = Math.Max(0, positionMs);
            this.playingSince = this.playWhenReady ? DateTime.UtcNow : null;
        }

        public void SeekToDefaultPosition() => this.SeekTo(0);

        /// <summary>Moves the clock of a playing player on (what the host does when time passes).</summary>
        public void Advance(long milliseconds)
        {
            this.position = this.CurrentPosition + milliseconds;
            this.playingSince = this.playWhenReady ? DateTime.UtcNow : null;
            if (this.Duration > 0 && this.position >= this.Duration)
            {
                this.position = this.Duration;
                this.PlaybackState = IPlayer.StateEnded;
                this.listeners.ToList().ForEach(l => l.OnPlaybackStateChanged(this.PlaybackState));
            }
        }

        /// <summary>
        /// This only pauses, so the player stays in StateReady with its media. ExoPlayer's stop
        /// leaves playWhenReady unchanged and moves the player to StateIdle until it is prepared
        /// again.
        /// </summary>
        public void Stop() => this.PlayWhenReady = false;

        public void Release()
        {
            this.playWhenReady = false;
            this.IsReleased = true;
            this.PlaybackState = IPlayer.StateIdle;
        }
    }
}

namespace Com.Google.Android.Exoplayer2.UI
{
    using Com.Google.Android.Exoplayer2;

    public class PlayerView : global::Android.Widget.FrameLayout
    {
        public PlayerView(Context context) : base(context)
        {
        }

        public PlayerView(Context context, global::Android.Util.IAttributeSet attrs) : base(context, attrs)
        {
        }

        public SimpleExoPlayer Player { get; set; }

        /// <summary>How the picture fills the view (AspectRatioFrameLayout.ResizeMode*).</summary>
        public int ResizeMode { get; set; } = AspectRatioFrameLayout.ResizeModeFit;

        public bool UseController { get; set; } = true;

        public bool IsControllerVisible { get; private set; }

        public void HideController() => this.IsControllerVisible = false;

        public void ShowController() => this.IsControllerVisible = this.UseController;
    }
}

namespace Com.Google.Android.Exoplayer2.UI
{
    public static class AspectRatioFrameLayout
    {
        public const int ResizeModeFit = 0;
        public const int ResizeModeZoom = 4;
    }
}

namespace Com.Google.Android.Exoplayer2.Util
{
    public static class Util
    {
        /// <summary>
        /// The app version and Android release are fixed in this string. ExoPlayer builds it from
        /// the app's version name and the device's Android release.
        /// </summary>
        public static string GetUserAgent(Context context, string applicationName) => applicationName + "/StandIn (Linux;Android 14) ExoPlayerLib/2.x";
    }
}

namespace Com.Google.Android.Exoplayer2.Source
{
    using Com.Google.Android.Exoplayer2;

    public interface IMediaSource : global::Android.Runtime.IJavaObject
    {
        MediaItem MediaItem { get; }
    }

    public interface IMediaSourceFactory : global::Android.Runtime.IJavaObject
    {
    }

    public class ProgressiveMediaSource : Java.Lang.Object, IMediaSource
    {
        private ProgressiveMediaSource(MediaItem item)
        {
            this.MediaItem = item;
        }

        public MediaItem MediaItem { get; }

        public class Factory : Java.Lang.Object, IMediaSourceFactory
        {
            /// <summary>
            /// The data source factory is ignored, and so is the load error policy below. The
            /// source holds only its item and loads nothing.
            /// </summary>
            public Factory(IDataSourceFactory dataSourceFactory)
            {
            }

            public Factory SetLoadErrorHandlingPolicy(ILoadErrorHandlingPolicy policy) => this;

            public ProgressiveMediaSource CreateMediaSource(MediaItem item) => new ProgressiveMediaSource(item);
        }
    }

    /// <summary>Makes a media source for an item that reads its data through the given data sources.</summary>
    public class DefaultMediaSourceFactory : Java.Lang.Object, IMediaSourceFactory
    {
        private readonly IDataSourceFactory dataSourceFactory;

        public DefaultMediaSourceFactory(IDataSourceFactory dataSourceFactory)
        {
            this.dataSourceFactory = dataSourceFactory;
        }

        public IMediaSource CreateMediaSource(MediaItem mediaItem) => new Source(mediaItem, this.dataSourceFactory);

        /// <summary>The source kept as it was made: its item and where its data is read from.</summary>
        public sealed class Source : Java.Lang.Object, IMediaSource
        {
            public Source(MediaItem mediaItem, IDataSourceFactory dataSourceFactory)
            {
                this.MediaItem = mediaItem;
                this.DataSourceFactory = dataSourceFactory;
            }

            public MediaItem MediaItem { get; }

            public IDataSourceFactory DataSourceFactory { get; }
        }
    }

    public class TrackGroup : Java.Lang.Object
    {
        private readonly Format[] formats;

        public TrackGroup(params Format[] formats)
        {
            this.formats = formats;
        }

        public int Length => this.formats.Length;

        public Format GetFormat(int index) => this.formats[index];
    }

    public class TrackGroupArray : Java.Lang.Object
    {
        private readonly TrackGroup[] groups;

        public TrackGroupArray(params TrackGroup[] groups)
        {
            this.groups = groups;
        }

        public int Length => this.groups.Length;

        public TrackGroup Get(int index) => this.groups[index];
    }
}

namespace Com.Google.Android.Exoplayer2.Upstream
{
    public interface IDataSourceFactory : global::Android.Runtime.IJavaObject
    {
    }

    public interface ILoadErrorHandlingPolicy : global::Android.Runtime.IJavaObject
    {
    }

    public class DefaultLoadErrorHandlingPolicy : Java.Lang.Object, ILoadErrorHandlingPolicy
    {
        public DefaultLoadErrorHandlingPolicy()
        {
        }

        public DefaultLoadErrorHandlingPolicy(int minimumLoadableRetryCount)
        {
        }
    }

    public class DefaultHttpDataSource : Java.Lang.Object
    {
        public class Factory : Java.Lang.Object, IDataSourceFactory
        {
            public string UserAgent { get; private set; }

            public Factory SetUserAgent(string userAgent)
            {
                this.UserAgent = userAgent;
                return this;
            }
        }
    }
}

namespace Com.Google.Android.Exoplayer2.Upstream.Cache
{
    public interface ICacheEvictor : global::Android.Runtime.IJavaObject
    {
    }

    public class NoOpCacheEvictor : Java.Lang.Object, ICacheEvictor
    {
    }

    /// <summary>A cache folder; downloaded media would be kept here.</summary>
    public class SimpleCache : Java.Lang.Object
    {
        /// <summary>
        /// The evictor and database provider are ignored and no lock is taken on the folder, so a
        /// second cache on the same folder is accepted here. ExoPlayer throws IllegalStateException
        /// for it.
        /// </summary>
        public SimpleCache(Java.IO.File cacheDir, ICacheEvictor evictor, IDatabaseProvider databaseProvider)
        {
            this.CacheDir = cacheDir;
            cacheDir.Mkdirs();
        }

        public Java.IO.File CacheDir { get; }

        public void Release()
        {
        }
    }

    public class CacheDataSource : Java.Lang.Object
    {
        /// <summary>Reads from its cache; with no cache sink it only reads.</summary>
        public class Factory : Java.Lang.Object, IDataSourceFactory
        {
            public SimpleCache Cache { get; private set; }

            public bool IsReadOnly { get; private set; }

            public Factory SetCache(SimpleCache cache)
            {
                this.Cache = cache;
                return this;
            }

            public Factory SetUpstreamDataSourceFactory(IDataSourceFactory factory) => this;

            public Factory SetCacheWriteDataSinkFactory(Java.Lang.Object factory)
            {
                this.IsReadOnly = factory == null;
                return this;
            }
        }
    }
}

namespace Com.Google.Android.Exoplayer2.Database
{
    public interface IDatabaseProvider : global::Android.Runtime.IJavaObject
    {
    }
}

namespace Com.Google.Android.Exoplayer2.Scheduler
{
    public interface IScheduler : global::Android.Runtime.IJavaObject
    {
    }

    public class PlatformScheduler : Java.Lang.Object, IScheduler
    {
        public PlatformScheduler(Context context, int jobId)
        {
            this.JobId = jobId;
        }

        public int JobId { get; }
    }

    public class Requirements : Java.Lang.Object
    {
        public const int Network = 1;
        public const int NetworkUnmetered = 2;
        public const int DeviceIdle = 4;
        public const int DeviceCharging = 8;

        public Requirements(int requirements)
        {
            // The value is kept as given. ExoPlayer adds the Network flag whenever
            // NetworkUnmetered is set, so new Requirements(NetworkUnmetered) reports 3 there and 2
            // here.
            this.RequirementsValue = requirements;
        }

        public int RequirementsValue { get; }

        public bool IsNetworkRequired => (this.RequirementsValue & (Network | NetworkUnmetered)) != 0;

        public bool IsUnmeteredNetworkRequired => (this.RequirementsValue & NetworkUnmetered) != 0;
    }
}

namespace Com.Google.Android.Exoplayer2.Trackselection
{
    public abstract class TrackSelector : Java.Lang.Object
    {
    }

    public class MappingTrackSelector : TrackSelector
    {
        /// <summary>What the renderers can play: one video renderer with three bitrates of a picture, one audio and one text renderer with a track each.</summary>
        public class MappedTrackInfo : Java.Lang.Object
        {
            private readonly int[] rendererTypes = { C.TrackTypeVideo, C.TrackTypeAudio, C.TrackTypeText };

            private readonly Source.TrackGroupArray[] groups;

            internal MappedTrackInfo(bool protectedContent)
            {
                var drm = protectedContent ? new Drm.DrmInitData() : null;
                this.groups = new[]
                {
                    new Source.TrackGroupArray(new Source.TrackGroup(
                        new Format { Id = "video-540", Bitrate = 1_200_000, Width = 960, Height = 540, SampleMimeType = "video/avc", DrmInitData = drm },
                        new Format { Id = "video-720", Bitrate = 2_400_000, Width = 1280, Height = 720, SampleMimeType = "video/avc", DrmInitData = drm },
                        new Format { Id = "video-1080", Bitrate = 6_000_000, Width = 1920, Height = 1080, SampleMimeType = "video/avc", DrmInitData = drm })),
                    new Source.TrackGroupArray(new Source.TrackGroup(new Format { Id = "audio", Bitrate = 128_000, Language = "en", SampleMimeType = "audio/mp4a-latm", DrmInitData = drm })),
                    new Source.TrackGroupArray(new Source.TrackGroup(new Format { Id = "text", Language = "en", SampleMimeType = "text/vtt" }))
                };
            }

            public int RendererCount => this.rendererTypes.Length;

            public int GetRendererType(int rendererIndex) => this.rendererTypes[rendererIndex];

            public Source.TrackGroupArray GetTrackGroups(int rendererIndex) => this.groups[rendererIndex];

            /// <summary>
            /// Every track is reported as handled, whatever its indices. ExoPlayer reports what the
            /// device's renderer can actually play.
            /// </summary>
            public int GetTrackSupport(int rendererIndex, int groupIndex, int trackIndex) => C.FormatHandled;
        }
    }

    public class DefaultTrackSelector : MappingTrackSelector
    {
        public DefaultTrackSelector(Context context)
        {
        }

        public class Parameters : Java.Lang.Object
        {
            public int MaxVideoBitrate { get; set; } = int.MaxValue;
        }

        public class SelectionOverride : Java.Lang.Object
        {
            public SelectionOverride(int groupIndex, params int[] tracks)
            {
                this.GroupIndex = groupIndex;
                this.Tracks = tracks;
            }

            public int GroupIndex { get; }

            public int[] Tracks { get; }
        }
    }
}

namespace Com.Google.Android.Exoplayer2.Drm
{
    public class DrmInitData : Java.Lang.Object
    {
    }

    public interface IExoMediaDrm : global::Android.Runtime.IJavaObject
    {
        public interface IProvider : global::Android.Runtime.IJavaObject
        {
        }

        public class AppManagedProvider : Java.Lang.Object, IProvider
        {
            public AppManagedProvider(IExoMediaDrm exoMediaDrm)
            {
            }
        }
    }

    public class FrameworkMediaDrm : Java.Lang.Object, IExoMediaDrm
    {
        /// <summary>
        /// The scheme is not checked. ExoPlayer throws UnsupportedSchemeException when the device
        /// has no DRM for the UUID.
        /// </summary>
        public static FrameworkMediaDrm NewInstance(Java.Util.UUID uuid) => new FrameworkMediaDrm();
    }

    public class HttpMediaDrmCallback : Java.Lang.Object
    {
        public HttpMediaDrmCallback(string defaultLicenseUrl, IDataSourceFactory dataSourceFactory)
        {
        }
    }

    public class DefaultDrmSessionManager : Java.Lang.Object
    {
        public class Builder : Java.Lang.Object
        {
            public Builder SetUuidAndExoMediaDrmProvider(Java.Util.UUID uuid, IExoMediaDrm.IProvider provider) => this;

            public DefaultDrmSessionManager Build(HttpMediaDrmCallback callback) => new DefaultDrmSessionManager();
        }
    }

    public interface IDrmSessionEventListener : global::Android.Runtime.IJavaObject
    {
        public class EventDispatcher : Java.Lang.Object
        {
        }
    }

    /// <summary>The licence is the licence server's address with the key id, as the device would keep it.</summary>
    public class OfflineLicenseHelper : Java.Lang.Object
    {
        private readonly string licenseUrl;

        private OfflineLicenseHelper(string licenseUrl)
        {
            this.licenseUrl = licenseUrl;
        }

        public static OfflineLicenseHelper NewWidevineInstance(string defaultLicenseUrl, bool forceDefaultLicenseUrl, IDataSourceFactory dataSourceFactory, IDrmSessionEventListener.EventDispatcher eventDispatcher) => new OfflineLicenseHelper(defaultLicenseUrl);

        /// <summary>
        /// No request is made and no check is done. ExoPlayer requires the format to carry
        /// DrmInitData, fetches the key set from the licence server and fails with a DRM session
        /// exception if it cannot.
        /// </summary>
        public byte[] DownloadLicense(Format format) => System.Text.Encoding.UTF8.GetBytes(this.licenseUrl + "#" + format.Id);
    }
}

namespace Com.Google.Android.Exoplayer2.Offline
{
    using Com.Google.Android.Exoplayer2;

    public class DownloadRequest : Java.Lang.Object
    {
        public DownloadRequest(string id, global::Android.Net.Uri uri, byte[] data, IList<StreamKey> streamKeys = null)
        {
            this.Id = id;
            this.Uri = uri;
            this.Data = data;
            this.StreamKeys = streamKeys ?? new List<StreamKey>();
        }

        /// <summary>The tracks to download (all of them when empty).</summary>
        public IList<StreamKey> StreamKeys { get; }

        public string Id { get; }

        public global::Android.Net.Uri Uri { get; }

        public byte[] Data { get; }
    }

    /// <summary>A track of a period: its group (counted over all renderers) and its index in the group.</summary>
    public class StreamKey : Java.Lang.Object
    {
        public StreamKey(int periodIndex, int groupIndex, int streamIndex)
        {
            this.PeriodIndex = periodIndex;
            this.GroupIndex = groupIndex;
            this.StreamIndex = streamIndex;
        }

        public int PeriodIndex { get; }

        public int GroupIndex { get; }

        public int StreamIndex { get; }
    }

    public class Download : Java.Lang.Object
    {
        public const int StateQueued = 0;
        public const int StateStopped = 1;
        public const int StateDownloading = 2;
        public const int StateCompleted = 3;
        public const int StateFailed = 4;
        public const int StateRemoving = 5;
        public const int StateRestarting = 7;
        public const int StopReasonNone = 0;

        internal Download(DownloadRequest request)
        {
            this.Request = request;
        }

        public DownloadRequest Request { get; internal set; }

        public int State { get; internal set; }

        public int StopReason { get; internal set; }

        public float PercentDownloaded { get; internal set; }

        internal Download Snapshot() => new Download(this.Request) { State = this.State, StopReason = this.StopReason, PercentDownloaded = this.PercentDownloaded };
    }

    public interface IDownloadCursor : global::Android.Runtime.IJavaObject
    {
        Download Download { get; }
        bool MoveToFirst();
        bool MoveToNext();
        void Close();
    }

    public interface IDownloadIndex : global::Android.Runtime.IJavaObject
    {
        IDownloadCursor GetDownloads(params int[] states);
    }

    /// <summary>
    /// Runs its downloads: queued ones start when allowed (not stopped, within the parallel limit),
    /// and each turn of its clock moves a running download 20 percent on until it completes.
    /// The downloads live as long as the host run, keyed by the database they are kept in.
    /// </summary>
    public class DownloadManager : Java.Lang.Object
    {
        private readonly List<Download> downloads;

        private readonly List<IListener> listeners = new List<IListener>();

        private readonly Timer clock;

        public DownloadManager(Context context, IDatabaseProvider databaseProvider, SimpleCache cache, IDataSourceFactory upstreamFactory, Java.Util.Concurrent.IExecutorService executor)
        {
            this.downloads = (List<Download>)global::Android.StandIn.Device.Current.SystemState.GetOrAdd("downloads:" + databaseProvider, _ => new List<Download>());
            this.DownloadIndex = new Index(this.downloads);
            var device = Device.Current;
            var application = device.Application;
            this.clock = new Timer(_ =>
            {
                // The clock ends with the app process that made the manager (a restart starts a new one).
                if (Device.Current != device || device.Application != application)
                {
                    this.clock.Dispose();
                }
                else if (this.HasWork)
                {
                    device.Loop.EnqueueClock(this.Step);
                }
            }, null, 1000, 1000);
        }

        public interface IListener : global::Android.Runtime.IJavaObject
        {
            void OnDownloadChanged(DownloadManager downloadManager, Download download, Java.Lang.Exception finalException);
            void OnDownloadRemoved(DownloadManager downloadManager, Download download);
            void OnDownloadsPausedChanged(DownloadManager downloadManager, bool downloadsPaused);
            void OnIdle(DownloadManager downloadManager);
            void OnInitialized(DownloadManager downloadManager);
            void OnRequirementsStateChanged(DownloadManager downloadManager, Scheduler.Requirements requirements, int notMetRequirements);
            void OnWaitingForRequirementsChanged(DownloadManager downloadManager, bool waitingForRequirements);
        }

        public int MaxParallelDownloads { get; set; } = 3;

        /// <summary>
        /// Step never checks these requirements, so downloads run whatever the network state.
        /// ExoPlayer holds them back until the requirements are met.
        /// </summary>
        public Scheduler.Requirements Requirements { get; set; } = new Scheduler.Requirements(Scheduler.Requirements.Network);

        public IDownloadIndex DownloadIndex { get; }

        public bool DownloadsPaused { get; private set; }

        public IReadOnlyList<Download> CurrentDownloads
        {
            get
            {
                lock (this.downloads)
                {
                    return this.downloads.Select(d => d.Snapshot()).ToList();
                }
            }
        }

        private bool HasWork
        {
            get
            {
                lock (this.downloads)
                {
                    return !this.DownloadsPaused && this.downloads.Any(d => d.State is Download.StateQueued or Download.StateDownloading);
                }
            }
        }

        public void AddListener(IListener listener)
        {
            this.listeners.Add(listener);
            // Every listener added is told OnInitialized on the loop. ExoPlayer calls
            // OnInitialized once, when the manager finishes initialising, so a listener added
            // later does not hear it.
            Device.Current.Loop.Enqueue(() => listener.OnInitialized(this));
        }

        public void RemoveListener(IListener listener) => this.listeners.Remove(listener);

        public void AddDownload(DownloadRequest request)
        {
            lock (this.downloads)
            {
                // An earlier download with the same id is dropped and the new request starts again
                // from zero percent. ExoPlayer merges the new request into the existing download
                // and joins their stream keys.
                this.downloads.RemoveAll(d => d.Request.Id == request.Id);
                this.downloads.Add(new Download(request) { State = Download.StateQueued });
            }
            this.Changed(request.Id);
        }

        public void RemoveDownload(string id)
        {
            Download removed;
            lock (this.downloads)
            {
                removed = this.downloads.FirstOrDefault(d => d.Request.Id == id);
                if (removed == null)
                {
                    return;
                }
                // The download leaves the list at once and only OnDownloadRemoved is sent.
                // ExoPlayer first reports it in StateRemoving through OnDownloadChanged, deletes
                // its data and then reports the removal.
                this.downloads.Remove(removed);
                removed.State = Download.StateRemoving;
            }
            var snapshot = removed.Snapshot();
            foreach (var listener in this.listeners.ToList())
            {
                listener.OnDownloadRemoved(this, snapshot);
            }
        }

        public void SetStopReason(string id, int stopReason)
        {
            lock (this.downloads)
            {
                foreach (var download in this.downloads.Where(d => id == null || d.Request.Id == id))
                {
                    download.StopReason = stopReason;
                    if (download.State is Download.StateQueued or Download.StateDownloading or Download.StateStopped)
                    {
                        download.State = stopReason == Download.StopReasonNone ? Download.StateQueued : Download.StateStopped;
                    }
                }
            }
            this.Changed(id);
        }

        public void ResumeDownloads() => this.SetDownloadsPaused(false);

        public void PauseDownloads() => this.SetDownloadsPaused(true);

        /// <summary>The listeners hear of a change only.</summary>
        private void SetDownloadsPaused(bool paused)
        {
            if (this.DownloadsPaused != paused)
            {
                this.DownloadsPaused = paused;
                this.listeners.ToList().ForEach(l => l.OnDownloadsPausedChanged(this, paused));
            }
        }

        public void Release() => this.clock.Dispose();

        private void Changed(string id)
        {
            List<Download> changed;
            lock (this.downloads)
            {
                changed = this.downloads.Where(d => id == null || d.Request.Id == id).Select(d => d.Snapshot()).ToList();
            }
            foreach (var download in changed)
            {
                foreach (var listener in this.listeners.ToList())
                {
                    listener.OnDownloadChanged(this, download, null);
                }
            }
        }

        /// <summary>One turn of the download clock.</summary>
        private void Step()
        {
            if (this.DownloadsPaused)
            {
                return;
            }
            var changed = new List<string>();
            lock (this.downloads)
            {
                var running = this.downloads.Count(d => d.State == Download.StateDownloading);
                foreach (var download in this.downloads.Where(d => d.State == Download.StateQueued && d.StopReason == Download.StopReasonNone))
                {
                    if (running >= this.MaxParallelDownloads)
                    {
                        break;
                    }
                    download.State = Download.StateDownloading;
                    running++;
                    changed.Add(download.Request.Id);
                }
                foreach (var download in this.downloads.Where(d => d.State == Download.StateDownloading && !changed.Contains(d.Request.Id)))
                {
                    download.PercentDownloaded = Math.Min(100f, download.PercentDownloaded + 20f);
                    if (download.PercentDownloaded >= 100f)
                    {
                        download.State = Download.StateCompleted;
                    }
                    // Each progress step is reported through OnDownloadChanged. ExoPlayer calls
                    // that listener on changes of state or stop reason, not on progress, which is
                    // read from CurrentDownloads.
                    changed.Add(download.Request.Id);
                }
            }
            foreach (var id in changed)
            {
                this.Changed(id);
            }
            if (changed.Count > 0 && this.CurrentDownloads.All(d => d.State is not (Download.StateDownloading or Download.StateQueued)))
            {
                this.listeners.ToList().ForEach(l => l.OnIdle(this));
            }
        }

        private sealed class Index : Java.Lang.Object, IDownloadIndex
        {
            private readonly List<Download> downloads;

            public Index(List<Download> downloads)
            {
                this.downloads = downloads;
            }

            public IDownloadCursor GetDownloads(params int[] states)
            {
                lock (this.downloads)
                {
                    return new Cursor(this.downloads.Where(d => states.Length == 0 || states.Contains(d.State)).Select(d => d.Snapshot()).ToList());
                }
            }
        }

        private sealed class Cursor : Java.Lang.Object, IDownloadCursor
        {
            private readonly List<Download> downloads;

            private int position = -1;

            public Cursor(List<Download> downloads)
            {
                this.downloads = downloads;
            }

            public Download Download => this.position >= 0 && this.position < this.downloads.Count ? this.downloads[this.position] : null;

            public bool MoveToFirst()
            {
                this.position = 0;
                return this.downloads.Count > 0;
            }

            public bool MoveToNext()
            {
                this.position++;
                return this.position < this.downloads.Count;
            }

            public void Close()
            {
                this.downloads.Clear();
            }
        }
    }

    /// <summary>
    /// The app's download services: Send* reaches the service's download manager, as the system
    /// would start the service and deliver the intent.
    /// </summary>
    public abstract class DownloadService : global::Android.App.Service
    {
        public const string ActionRestart = "com.google.android.exoplayer.downloadService.action.RESTART";

        protected DownloadService(int foregroundNotificationId)
        {
        }

        protected abstract DownloadManager DownloadManager { get; }

        protected abstract IScheduler Scheduler { get; }

        protected abstract Notification GetForegroundNotification(IList<Download> downloads, int notMetRequirements);

        private static DownloadManager ManagerOf(Java.Lang.Class serviceClass)
        {
            // The service is made once per host run by its parameterless constructor, with none of
            // the service lifecycle, and its manager is then called at once. ExoPlayer's Send*
            // methods start the service with an intent that is handled later, and their foreground
            // argument chooses how it is started; that argument is ignored here.
            var service = (DownloadService)global::Android.StandIn.Device.Current.SystemState.GetOrAdd("service:" + serviceClass.Type.FullName, _ => Activator.CreateInstance(serviceClass.Type));
            return service.DownloadManager;
        }

        public static void SendAddDownload(Context context, Java.Lang.Class serviceClass, DownloadRequest downloadRequest, bool foreground) => ManagerOf(serviceClass).AddDownload(downloadRequest);

        public static void SendRemoveDownload(Context context, Java.Lang.Class serviceClass, string id, bool foreground) => ManagerOf(serviceClass).RemoveDownload(id);

        public static void SendSetStopReason(Context context, Java.Lang.Class serviceClass, string id, int stopReason, bool foreground) => ManagerOf(serviceClass).SetStopReason(id, stopReason);

        public static void SendResumeDownloads(Context context, Java.Lang.Class serviceClass, bool foreground) => ManagerOf(serviceClass).ResumeDownloads();

        public static void SendPauseDownloads(Context context, Java.Lang.Class serviceClass, bool foreground) => ManagerOf(serviceClass).PauseDownloads();
    }

    /// <summary>Prepares a media item for download: the stand-in renderers map one video, audio and text track.</summary>
    public class DownloadHelper : Java.Lang.Object
    {
        private readonly MediaItem mediaItem;

        private readonly bool protectedContent;

        private readonly Trackselection.DefaultTrackSelector.Parameters parameters;

        private DownloadHelper(MediaItem mediaItem, bool protectedContent, Trackselection.DefaultTrackSelector.Parameters parameters)
        {
            this.mediaItem = mediaItem;
            this.protectedContent = protectedContent;
            this.parameters = parameters;
        }

        public interface ICallback : global::Android.Runtime.IJavaObject
        {
            void OnPrepared(DownloadHelper helper);
            void OnPrepareError(DownloadHelper helper, Java.IO.IOException e);
        }

        /// <summary>
        /// There is always one period, whatever the item. ExoPlayer reads the periods from the
        /// media and reports none for progressive media, which has no tracks to select.
        /// </summary>
        public int PeriodCount => 1;

        public List<(int Period, int Renderer, IList<Trackselection.DefaultTrackSelector.SelectionOverride> Overrides)> Selections { get; } = new List<(int, int, IList<Trackselection.DefaultTrackSelector.SelectionOverride>)>();

        public static Trackselection.DefaultTrackSelector.Parameters GetDefaultTrackSelectorParameters(Context context) => new Trackselection.DefaultTrackSelector.Parameters();

        public static DownloadHelper ForMediaItem(MediaItem mediaItem, Trackselection.DefaultTrackSelector.Parameters parameters, DefaultRenderersFactory renderersFactory, IDataSourceFactory dataSourceFactory) => new DownloadHelper(mediaItem, false, parameters);

        public static DownloadHelper ForMediaItem(MediaItem mediaItem, Trackselection.DefaultTrackSelector.Parameters parameters, DefaultRenderersFactory renderersFactory, IDataSourceFactory dataSourceFactory, Drm.DefaultDrmSessionManager drmSessionManager) => new DownloadHelper(mediaItem, true, parameters);

        public void Prepare(ICallback callback)
        {
            if (string.IsNullOrEmpty(this.mediaItem.Uri))
            {
                Device.Current.Loop.Enqueue(() => callback.OnPrepareError(this, new Java.IO.IOException("No media uri")));
                return;
            }
            Device.Current.Loop.Enqueue(() => callback.OnPrepared(this));
        }

        public Trackselection.MappingTrackSelector.MappedTrackInfo GetMappedTrackInfo(int periodIndex) => new Trackselection.MappingTrackSelector.MappedTrackInfo(this.protectedContent);

        public void AddTrackSelectionForSingleRenderer(int periodIndex, int rendererIndex, Trackselection.DefaultTrackSelector.Parameters parameters, IList<Trackselection.DefaultTrackSelector.SelectionOverride> overrides) => this.Selections.Add((periodIndex, rendererIndex, overrides));

        /// <summary>
        /// The request names the selected tracks: a renderer's added overrides, else its default selection
        /// (video: every track within the bitrate cap, or the lowest when none fits; others: the first track).
        /// </summary>
        public DownloadRequest GetDownloadRequest(string id, byte[] data)
        {
            var keys = new List<StreamKey>();
            for (var period = 0; period < this.PeriodCount; period++)
            {
                var info = this.GetMappedTrackInfo(period);
                var groupOffset = 0;
                for (var renderer = 0; renderer < info.RendererCount; renderer++)
                {
                    var groups = info.GetTrackGroups(renderer);
                    var overrides = this.Selections.Where(s => s.Period == period && s.Renderer == renderer).SelectMany(s => s.Overrides).ToList();
                    for (var group = 0; group < groups.Length; group++)
                    {
                        var formats = Enumerable.Range(0, groups.Get(group).Length).Select(i => groups.Get(group).GetFormat(i)).ToList();
                        IEnumerable<int> tracks;
                        if (overrides.Count > 0)
                        {
                            tracks = overrides.Where(o => o.GroupIndex == group).SelectMany(o => o.Tracks);
                        }
                        else if (info.GetRendererType(renderer) == C.TrackTypeVideo)
                        {
                            var fitting = Enumerable.Range(0, formats.Count).Where(i => formats[i].Bitrate <= this.parameters.MaxVideoBitrate).ToList();
                            tracks = fitting.Count > 0 ? fitting : new[] { Enumerable.Range(0, formats.Count).OrderBy(i => formats[i].Bitrate).First() };
                        }
                        else
                        {
                            tracks = new[] { 0 };
                        }
                        keys.AddRange(tracks.Distinct().Select(track => new StreamKey(period, groupOffset + group, track)));
                    }
                    groupOffset += groups.Length;
                }
            }
            return new DownloadRequest(id, global::Android.Net.Uri.Parse(this.mediaItem.Uri), data, keys);
        }

        public void Release()
        {
        }
    }
}

namespace Android.App
{
    public abstract class Service : global::Android.Content.ContextWrapper
    {
        public Application Application => Device.Current.Application;

        public global::Android.Content.Context BaseContext => Device.Current.Application;
    }
}

namespace Android.Media
{
    public class UnsupportedSchemeException : Java.Lang.Exception
    {
        public UnsupportedSchemeException(string message) : base(message)
        {
        }
    }
}

namespace Java.IO
{
    public class IOException : Java.Lang.Exception
    {
        public IOException(string message) : base(message)
        {
        }
    }
}

namespace Java.Util
{
    public sealed class UUID : Java.Lang.Object
    {
        private readonly string value;

        public UUID(string value)
        {
            this.value = value;
        }

        public override string ToString() => this.value;
    }
}

namespace Android.Database.Sqlite
{
    /// <summary>The database the app opens by name; the stand-in keeps no tables (the download index lives with the download manager).</summary>
    public abstract class SQLiteOpenHelper : Java.Lang.Object
    {
        protected SQLiteOpenHelper(global::Android.Content.Context context, string name, Java.Lang.Object factory, int version)
        {
            this.DatabaseName = name;
        }

        public string DatabaseName { get; }

        public abstract void OnCreate(SQLiteDatabase db);

        public abstract void OnUpgrade(SQLiteDatabase db, int oldVersion, int newVersion);

        public override string ToString() => "database " + this.DatabaseName;
    }

    public class SQLiteDatabase : Java.Lang.Object
    {
    }
}
