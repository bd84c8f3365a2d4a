using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Views;
using Android.Widget;
using AndroidX.AppCompat.App;
using AndroidX.Lifecycle;
using Com.Google.Android.Exoplayer2;
using Com.Google.Android.Exoplayer2.Source;
using Com.Google.Android.Exoplayer2.UI;
using Com.Google.Android.Exoplayer2.Upstream.Cache;
using Google.Android.Material.Button;
using PrileFen.App.Android.Common.Services;
using PrileFen.App.Android.Common.Services.Downloads;
using PrileFen.App.Android.Common.Services.Playback;
using PrileFen.App.Android.Common.ViewModels;
using PrileFen.App.Common.Services.Vod;
using PrileFen.App.Common.Services.Vod.Events;

namespace PrileFen.App.Android.Common.Application;

/// <summary>
/// The built-in player. It plays what the "Arguments" extra names (a video address result, or a
/// finished download by its id) from the given position, reports the playback to the events
/// service, tells the playback service when the credits start, offers the next item when one is
/// announced, and hands back the position it stopped at in the "Result" extra.
/// </summary>
[Activity(Theme = "@style/FullscreenDialog", Exported = false, ScreenOrientation = ScreenOrientation.SensorLandscape)]
public class VideoPlayerActivity : AppCompatActivity, IPlayer.IListener
{
    private VodService? vodService;
    private VideoPlaybackService? videoPlaybackService;
    private DownloadsService? downloadsService;
    private VideoPlayerViewModel? viewModel;
    private PlayerView? playerView;
    private MaterialButton? nextItemButton;
    private SimpleExoPlayer? player;
    private PlaybackTracker? playbackTracker;
    private readonly Handler handler = new Handler(Looper.MainLooper!);
    private bool isAutoPlayRequested;

    protected override void OnCreate(Bundle? savedInstanceState)
    {
        base.OnCreate(savedInstanceState);

        // Resolve services
        var services = (Application as AndroidApplication)!.Services;
        vodService = services.Get<VodService>();
        videoPlaybackService = services.Get<VideoPlaybackService>();
        downloadsService = services.Get<DownloadsService>();

        // Resolve view model; the arguments are read once, later creations keep the saved state
        viewModel = new ViewModelProvider(this).Get(Java.Lang.Class.FromType(typeof(VideoPlayerViewModel))) as VideoPlayerViewModel;
        if (savedInstanceState == null)
        {
            viewModel!.LoadBundle(Intent!.GetBundleExtra("Arguments"));
        }

        // Resolve views
        SetContentView(Resource.Layout.activity_video_player);
        playerView = FindViewById<PlayerView>(Resource.Id.player_view);

        // Pinching out zooms the picture to fill the screen, pinching in fits it again; taps still
        // reach the player's controls.
        var scaleGestureDetector = new ScaleGestureDetector(this, new ScaleGestureListener
        {
            ScaleHandler = scaleFactor => playerView!.ResizeMode = scaleFactor > 1 ? AspectRatioFrameLayout.ResizeModeZoom : AspectRatioFrameLayout.ResizeModeFit
        });
        playerView!.Touch += (s, e) =>
        {
            scaleGestureDetector.OnTouchEvent(e.Event!);
            e.Handled = false;
        };
        nextItemButton = FindViewById<MaterialButton>(Resource.Id.button_next_item);
        nextItemButton!.Click += NextItemClicked;

        // Show the indicator (e.g. the rental's expiry) once per playback
        if (!viewModel!.HasShownIndicator && viewModel.IndicatorTitle != null)
        {
            viewModel.HasShownIndicator = true;
            FindViewById<TextView>(Resource.Id.text_view_indicator_title)!.Text = viewModel.IndicatorTitle;
            FindViewById<TextView>(Resource.Id.text_view_indicator_subtitle)!.Text = viewModel.IndicatorSubtitle;
            FindViewById<LinearLayout>(Resource.Id.linear_layout_indicator)!.Visibility = ViewStates.Visible;
        }

        if (viewModel.HasNextItem)
        {
            ShowNextItem();
        }

        videoPlaybackService!.NextItemAvailable += NextItemAvailable;
    }

    protected override void OnStart()
    {
        base.OnStart();

        player = new SimpleExoPlayer.Builder(this).Build();
        player.AddListener(this);

        // A download plays its request's tracks from the downloads cache of its storage, read-only,
        // with its stored offline licence; a stream from the address the backend gave
        var download = viewModel!.DownloadId != null ? downloadsService!.Downloads.FirstOrDefault(d => d.Id == viewModel.DownloadId) : null;
        if (download?.DownloadRequest != null)
        {
            var cacheDataSourceFactory = new CacheDataSource.Factory()
                .SetCache(download.IsExternal ? downloadsService!.ExternalDownloadCache : downloadsService!.InternalDownloadCache)
                .SetCacheWriteDataSinkFactory(null);
            var mediaItemBuilder = new MediaItem.Builder()
                .SetUri(download.DownloadRequest.Uri)
                .SetStreamKeys(download.DownloadRequest.StreamKeys);
            if (download.License != null)
            {
                mediaItemBuilder.SetDrmUuid(C.WidevineUuid).SetDrmKeySetId(download.License);
            }
            player.SetMediaSource(new DefaultMediaSourceFactory(cacheDataSourceFactory).CreateMediaSource(mediaItemBuilder.Build()));
        }
        else
        {
            player.SetMediaItem(MediaItem.FromUri(viewModel.UriResult?.MpegDashUri ?? viewModel.UriResult?.HlsUri));
        }
        player.SeekTo(viewModel.CurrentPlaybackPosition);
        player.PlayWhenReady = true;
        player.Prepare();
        playerView!.Player = player;

        handler.PostDelayed(Tick, 1000);
    }

    protected override void OnStop()
    {
        handler.RemoveCallbacksAndMessages(null);
        if (player != null)
        {
            viewModel!.CurrentPlaybackPosition = player.CurrentPosition;
            playbackTracker?.Track(false, player.CurrentPosition / 1000d);
            player.Release();
            player = null;
        }

        base.OnStop();
    }

    protected override void OnDestroy()
    {
        videoPlaybackService!.NextItemAvailable -= NextItemAvailable;
        nextItemButton!.Click -= NextItemClicked;

        base.OnDestroy();
    }

    public void OnPlaybackStateChanged(int playbackState)
    {
        // The length of the media is known once it is ready; the tracker needs it in seconds
        if (playbackState == IPlayer.StateReady && playbackTracker == null && viewModel!.UriResult?.VideoSessionId != null && player!.Duration > 0)
        {
            playbackTracker = vodService!.Events.GetPlaybackTracker(viewModel.UriResult.VideoSessionId, player.Duration / 1000d);
        }

        if (playbackState == IPlayer.StateEnded)
        {
            Finish();
        }
    }

    /// <summary>
    /// Once a second: the position is kept, reported, and checked against the start of the credits.
    /// </summary>
    private void Tick()
    {
        if (player == null)
        {
            return;
        }

        var position = player.CurrentPosition;
        viewModel!.CurrentPlaybackPosition = position;
        playbackTracker?.Track(player.IsPlaying, position / 1000d);

        if (viewModel.DownloadId != null)
        {
            downloadsService!.PlaybackPositionChanged(viewModel.DownloadId, position);
        }

        var creditsStart = viewModel.UriResult?.CreditsStart;
        if (creditsStart != null && position >= creditsStart.Value.TotalMilliseconds && !viewModel.HasStartedCredits)
        {
            viewModel.HasStartedCredits = true;
            videoPlaybackService!.NotifyCreditsStarted();
        }

        handler.PostDelayed(Tick, 1000);
    }

    private void NextItemAvailable(object? sender, (string description, string autoPlayDescription) nextItem)
    {
        RunOnUiThread(() =>
        {
            viewModel!.HasNextItem = true;
            viewModel.NextItemDescription = nextItem.description;
            viewModel.NextItemAutoPlayDescription = nextItem.autoPlayDescription;
            ShowNextItem();
        });
    }

    private void ShowNextItem()
    {
        nextItemButton!.Text = viewModel!.IsAutoPlayAvailable ? viewModel.NextItemAutoPlayDescription ?? viewModel.NextItemDescription : viewModel.NextItemDescription;
        nextItemButton.Visibility = ViewStates.Visible;
    }

    private void NextItemClicked(object? sender, EventArgs e)
    {
        isAutoPlayRequested = true;
        Finish();
    }

    /// <summary>
    /// The caller gets the position reached; asking for the next item adds the "AutoPlay" event,
    /// and the next item starts from its beginning.
    /// </summary>
    public override void Finish()
    {
        if (player != null)
        {
            viewModel!.CurrentPlaybackPosition = player.CurrentPosition;
        }

        playbackTracker?.TrackFinished();

        var result = new Bundle();
        if (isAutoPlayRequested)
        {
            result.SetValue("Event", "AutoPlay");
        }
        result.SetValue("CurrentPlaybackPosition", isAutoPlayRequested ? 0L : viewModel!.CurrentPlaybackPosition);
        var intent = new Intent();
        intent.PutExtra("Result", result);
        SetResult(Result.Ok, intent);

        base.Finish();
    }
}
