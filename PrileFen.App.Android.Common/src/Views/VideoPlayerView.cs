/*
 * Plays a muted video from a URI in one of two embedded player views, with or without playback
 * controls. SetUri builds a fresh player and media source and discards any previous ones through
 * ClearUri. Play may be called before SetUri: the request is kept in shouldPlay and applied once
 * the player exists. Stop and ClearUri cancel that pending request.
 */
using Android.Content;
using Android.Util;
using Android.Views;
using Android.Widget;
using Com.Google.Android.Exoplayer2;
using Com.Google.Android.Exoplayer2.Source;
using Com.Google.Android.Exoplayer2.UI;
using Com.Google.Android.Exoplayer2.Upstream;
using PrileFen.App.Android.Common;

namespace PrileFen.App.Android.Common.Views
{
    public class VideoPlayerView : FrameLayout
    {
        /// <summary>
        /// Only one of the two player views is shown per URI. Play and Stop use their visibility to
        /// tell which one currently holds the player.
        /// </summary>
        private PlayerView playerViewWithControls;
		private PlayerView playerView;
        private DefaultHttpDataSource.Factory? dataSourceFactory;
        private IMediaSource? mediaSource;
        private SimpleExoPlayer? player;

        /// <summary>
        /// Remembers a Play call made while no player existed. SetUri consumes it.
        /// </summary>
        private bool shouldPlay = false;

        public VideoPlayerView(Context context) : base(context)
        {
            Inflate();
        }

        public VideoPlayerView(Context context, IAttributeSet attrs) : base(context, attrs)
        {
            Inflate();
        }

        public VideoPlayerView(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr)
        {
            Inflate();
        }

        private void Inflate()
        {
            Inflate(Context, Resource.Layout.view_video_player, this);
            playerViewWithControls = FindViewById<PlayerView>(Resource.Id.player_view_with_controls);
			playerView = FindViewById<PlayerView>(Resource.Id.player_view);
		}

        /// <summary>
        /// The player starts muted and paused, so a new URI plays only if Play was already
        /// requested.
        /// </summary>
        public void SetUri(string uri, bool showControls)
        {
            if (mediaSource != null)
            {
                ClearUri();
            }

            player = new SimpleExoPlayer.Builder(Context)
				.Build();
            player.Volume = 0f;
            player.PlayWhenReady = false;
            if (showControls)
            {
                playerViewWithControls.Visibility = ViewStates.Visible;
                playerViewWithControls.Player = player;
            }
            else
            {
                playerView.Visibility = ViewStates.Visible;
                playerView.Player = player;
            }


            dataSourceFactory = new DefaultHttpDataSource.Factory();
            dataSourceFactory.SetUserAgent(Com.Google.Android.Exoplayer2.Util.Util.GetUserAgent(Context, "ExoPlayer"));

            // The retry count passed to the load error policy lets the player keep retrying failed
            // loads up to int.MaxValue times instead of giving up.
            mediaSource = new Com.Google.Android.Exoplayer2.Source.ProgressiveMediaSource.Factory(dataSourceFactory)
                .SetLoadErrorHandlingPolicy(new DefaultLoadErrorHandlingPolicy(int.MaxValue))
                .CreateMediaSource(Com.Google.Android.Exoplayer2.MediaItem.FromUri(uri));
            player.Prepare(mediaSource);
            // This applies a Play made before the player existed and hides the controls so they
            // don't cover the starting video.
            if (shouldPlay)
            {
                player.PlayWhenReady = true;
                if (showControls)
                {
                    playerViewWithControls.HideController();
                }
            }
        }

        public void Play()
        {
            if (player == null)
            {
                shouldPlay = true;
                return;
            }
            // When it is already playing, nothing changes, so the controls are not hidden again.
            if (player.IsPlaying)
            {
                return;
            }
            player.PlayWhenReady = true;
            if (playerViewWithControls.Visibility == ViewStates.Visible)
            {
                playerViewWithControls.HideController();
            }
            if (playerView.Visibility == ViewStates.Visible)
            {
                playerView.HideController();
            }
        }

        /// <summary>
        /// Only a player that is actually playing is rewound to the start. A paused or buffering
        /// player just has PlayWhenReady cleared, so it will not start once ready.
        /// </summary>
        public void Stop()
        {
            shouldPlay = false;
            if (player == null || !player.IsPlaying)
            {
                if (player != null)
                {
                    player.PlayWhenReady = false;
                }
                return;
            }
            player.PlayWhenReady = false;
            player.SeekTo(0);
        }

        public void ClearUri()
        {
            shouldPlay = false;
            // Hides both player views, because either may hold the current player.
            playerView.Visibility = playerViewWithControls.Visibility = ViewStates.Gone;
            if (player != null)
            {
                // Release frees the player's decoders and network use before the managed wrapper
                // is disposed.
                player.Release();
                player.Dispose();
                player = null;
            }
            if (mediaSource != null)
            {
                mediaSource.Dispose();
                mediaSource = null;
            }
            if (dataSourceFactory != null)
            {
                dataSourceFactory.Dispose();
                dataSourceFactory = null;
            }
        }

        /// <summary>
        /// The player is released only when disposing is true. The player view wrappers are
        /// disposed in either case.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && player != null)
            {
                player.Release();
                player.Dispose();
                player = null;
            }

            if (playerViewWithControls != null)
            {
                playerViewWithControls.Dispose();
                playerViewWithControls = null;
            }

            if (playerView != null)
            {
                playerView.Dispose();
                playerView = null;
            }

            base.Dispose(disposing);
        }
    }
}
