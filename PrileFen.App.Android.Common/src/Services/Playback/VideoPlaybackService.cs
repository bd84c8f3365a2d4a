/*
 * Starts video playback either on a connected Google Cast receiver or in the app's own player, and
 * can end a cast session. The main StartPlayback turns any progress fraction into a millisecond
 * position. It then asks GetCastContext whether a cast session with a remote media client is
 * active. If so, it loads the DASH stream with metadata and reacts to the load result; otherwise
 * it hands a Bundle of arguments to the caller's ActivityResultLauncher. GetCastContext caches
 * whether Play services and the cast framework are usable, so that check runs once per instance,
 * and downloaded items skip casting and open VideoPlayerActivity directly.
 */
using System;
using System.Collections.Generic;
using Android.Content;
using Android.Gms.Cast;
using Android.Gms.Cast.Framework;
using Android.Gms.Common;
using Android.Gms.Common.Apis;
using Android.Gms.Common.Images;
using Android.Net;
using Android.OS;
using AndroidX.Activity.Result;
using AndroidX.AppCompat.App;
using AndroidX.Fragment.App;
using PrileFen.App.Android.Common.Application;
using PrileFen.App.Android.Common.Services.Downloads;
using PrileFen.App.Android.Common.Services.Imaging;
using PrileFen.App.Common.Services.Localization;
using PrileFen.App.Common.Services.Vod;
using PrileFen.App.Common.Services.Vod.Events;
using PrileFen.App.Common.Services.Vod.Videos;
using Google.Android.Material.Dialog;
using Org.Json;
using Boolean = System.Boolean;
using Exception = System.Exception;
using Uri = Android.Net.Uri;

namespace PrileFen.App.Android.Common.Services.Playback
{
    /// <summary>
    /// Holds no per-playback state; only the two cast availability flags persist between calls.
    /// </summary>
    public class VideoPlaybackService
    {
        private readonly VodService vodService;
        private readonly LocalizationService localizationService;
        private readonly ImagingService imagingService;

        /// <summary>
        /// Set once the first GetCastContext check has finished, whichever way it went; from then
        /// on isGoogleApiAvailable is answered from cache.
        /// </summary>
        private Boolean isGoogleApiAvailabilityChecked;
        /// <summary>
        /// Meaningful only when isGoogleApiAvailabilityChecked is true; false covers both missing
        /// Play services and a cast framework that threw when first fetched.
        /// </summary>
        private Boolean isGoogleApiAvailable;

        public VideoPlaybackService(VodService vodService, LocalizationService localizationService, ImagingService imagingService)
        {
            this.vodService = vodService;
            this.localizationService = localizationService;
            this.imagingService = imagingService;
        }

        /// <summary>
        /// Shared implementation behind the public overloads. A non-null playbackProgress is a
        /// fraction of the runtime and takes priority over playbackPosition, which is in
        /// milliseconds.
        /// </summary>
        private void StartPlayback(Fragment fragment, ActivityResultLauncher activityResultLauncher, IContentItem contentItem, SucceededVideoUriResult uriResult, String indicatorTitle, String indicatorSubtitle, Double? playbackProgress, Int64? playbackPosition, Boolean isAutoPlayAvailable)
        {
            // Only a Video with a known runtime can turn progress into a position; for other
            // content items, or a missing runtime, the passed playbackPosition is kept. Example: a
            // runtime of 1 h 30 min is 5,400,000 ms, and progress 0.25 gives a position of
            // 1,350,000 ms.
            if (playbackProgress != null && contentItem is Video video)
            {
                if (video.Runtime != null)
                {
                    playbackPosition = (Int64)(video.Runtime.Value.TotalMilliseconds * playbackProgress.Value);
                }
            }

            var castContext = GetCastContext(fragment.Activity);

            // Casting is chosen only when a session is connected and has a remote media client.
            // Otherwise, including when Play services are unavailable, playback falls through to
            // the local player below. The indicator texts and isAutoPlayAvailable are not sent to
            // the receiver.
            if (castContext != null && castContext.SessionManager.CurrentCastSession?.RemoteMediaClient != null)
            {
                var mediaMetadata = new MediaMetadata();

                var title = contentItem.FullTitle;

                if (!String.IsNullOrWhiteSpace(uriResult.PlayerKind))
                {
                    // The player kind is appended to the receiver's title; for example, title
                    // "Episode 3" with kind "HD" becomes "Episode 3 (HD)".
                    title += $" ({uriResult.PlayerKind})";
                }

                mediaMetadata.PutString(MediaMetadata.KeyTitle, title);

                if (!String.IsNullOrWhiteSpace(contentItem.Summary))
                {
                    mediaMetadata.PutString(MediaMetadata.KeySubtitle, contentItem.Summary);
                }

                // Picks one cover image in order of preference: portrait, then landscape, each
                // only if it has no overlay image, then the thumbnail. If none applies, the
                // metadata carries no image. 1920 by 1920 are the bounds passed to SelectImageUri,
                // and the chosen image's own width and height go into the WebImage.
                if (contentItem.PortraitCoverImage != null && contentItem.PortraitCoverImage.OverlayImage == null)
                {
                    var coverImageUri = imagingService.SelectImageUri(contentItem.PortraitCoverImage, 1920, 1920);
                    mediaMetadata.AddImage(new WebImage(Uri.Parse(coverImageUri.Uri), coverImageUri.Width, coverImageUri.Height));
                }
                else if (contentItem.LandscapeCoverImage != null && contentItem.LandscapeCoverImage.OverlayImage == null)
                {
                    var coverImageUri = imagingService.SelectImageUri(contentItem.LandscapeCoverImage, 1920, 1920);
                    mediaMetadata.AddImage(new WebImage(Uri.Parse(coverImageUri.Uri), coverImageUri.Width, coverImageUri.Height));
                }
                else if (contentItem.ThumbnailImage != null)
                {
                    var coverImageUri = imagingService.SelectImageUri(contentItem.ThumbnailImage, 1920, 1920);
                    mediaMetadata.AddImage(new WebImage(Uri.Parse(coverImageUri.Uri), coverImageUri.Width, coverImageUri.Height));
                }

                // The stream is loaded from the MPEG-DASH URI of the result. When a Widevine
                // license server is set, it travels to the receiver as custom data under the key
                // licenseUrl.
                var mediaInfoBuilder = new MediaInfo.Builder(uriResult.MpegDashUri)
                    .SetMetadata(mediaMetadata);

                if (uriResult.WidevineLicenseServerUri != null)
                {
                    mediaInfoBuilder.SetCustomData(new JSONObject(new Dictionary<String, String>
                    {
                        { "licenseUrl", uriResult.WidevineLicenseServerUri },
                    }));
                }

                // Playback on the receiver always starts automatically; a start position is set
                // only when one was passed or derived above.
                var mediaLoadOptionsBuilder = new MediaLoadOptions.Builder()
                    .SetAutoplay(true);

                if (playbackPosition != null)
                {
                    mediaLoadOptionsBuilder.SetPlayPosition(playbackPosition.Value);
                }

                // Load returns at once; the outcome arrives through the Status handler subscribed
                // below, which may fire after the fragment has been paused.
                PendingResult pendingResult = castContext.SessionManager.CurrentCastSession.RemoteMediaClient.Load(mediaInfoBuilder.Build(), mediaLoadOptionsBuilder.Build());

                pendingResult.Status += (s, e) =>
                {
                    if (e.P0.IsSuccess)
                    {
                        // Cast playback is reported to the playback tracker only for videos with a
                        // session id and a known runtime, and the runtime is passed in seconds.
                        if (uriResult.VideoSessionId != null && contentItem is Video castVideo)
                        {
                            if (castVideo.Runtime != null)
                            {
                                vodService.Events.GetPlaybackTracker(uriResult.VideoSessionId, castVideo.Runtime.Value.TotalSeconds).TrackExternalPlayback();
                            }
                        }

                        // UI follow-ups are skipped if the fragment is no longer resumed when the
                        // result arrives; the tracking above still happens.
                        if (!fragment.IsResumed)
                            return;

                        // Posting to the fragment's view runs the activity start on the UI thread.
                        fragment.View.Post(() =>
                        {
                            var intent = new Intent(fragment.Activity, typeof(CastExpandedControllerActivity));
                            fragment.StartActivity(intent);
                        });
                    }
                    else
                    {
                        // On failure the user sees a localized dialog whose OK button only
                        // dismisses it; nothing is retried, and the local player is not tried
                        // instead.
                        if (!fragment.IsResumed)
                            return;

                        fragment.View.Post(() =>
                        {
                            new MaterialAlertDialogBuilder(fragment.Activity)
                                .SetTitle(localizationService.Get("Views:Dialog:PlaybackFailed:Title"))
                                .SetMessage(localizationService.Get("Views:Dialog:PlaybackFailed:Message"))
                                .SetPositiveButton(localizationService.Get("Views:Dialog:PlaybackFailed:OkButton"), (i, l) => { })
                                .Show();
                        });
                    }
                };
            }
            else
            {
                // Local playback: the launcher receives these arguments, so the key names must
                // match what the player reads. A missing position is sent as 0.
                var arguments = new Bundle();
                arguments.SetValue("UriResult", uriResult);
                arguments.SetValue("CurrentPlaybackPosition", playbackPosition ?? 0);
                arguments.SetValue("IsAutoPlayAvailable", isAutoPlayAvailable);
                arguments.SetValue("IndicatorTitle", indicatorTitle);
                arguments.SetValue("IndicatorSubtitle", indicatorSubtitle);
                activityResultLauncher.Launch(arguments);
            }
        }

        /// <summary>
        /// Returns the shared CastContext, or null when casting can't be used. The first call
        /// checks Play services and tries to fetch the shared instance, and any exception marks
        /// casting as unavailable. The result is kept in the two flags for the life of this
        /// service, so a later change in Play services is not noticed.
        /// </summary>
        public CastContext GetCastContext(Context context)
        {
            if (isGoogleApiAvailabilityChecked)
            {
                return isGoogleApiAvailable ? CastContext.GetSharedInstance(context) : null;
            }

            if (GoogleApiAvailability.Instance.IsGooglePlayServicesAvailable(context) == ConnectionResult.Success)
            {
                try
                {
                    // Called here only to see whether it throws; the instance is fetched again on
                    // return.
                    CastContext.GetSharedInstance(context);
                    isGoogleApiAvailable = true;
                    isGoogleApiAvailabilityChecked = true;
                }
                catch
                {
                    isGoogleApiAvailable = false;
                    isGoogleApiAvailabilityChecked = true;
                }
            }
            else
            {
                isGoogleApiAvailable = false;
                isGoogleApiAvailabilityChecked = true;
            }

            return isGoogleApiAvailable ? CastContext.GetSharedInstance(context) : null;
        }

        /// <summary>
        /// Raises HasStartedCredits; nothing happens when there are no subscribers.
        /// </summary>
        public void NotifyCreditsStarted()
        {
            HasStartedCredits?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Passes both texts to NextItemAvailable subscribers as one named tuple.
        /// </summary>
        public void NotifyNextItemAvailable(String description, String autoPlayDescription)
        {
            NextItemAvailable?.Invoke(this, (description, autoPlayDescription));
        }

        /// <summary>
        /// The public overloads fill the missing arguments of the private StartPlayback. Indicator
        /// texts default to null and auto-play to false, and each overload supplies either a
        /// progress fraction or a millisecond position, never both.
        /// </summary>
        public void StartPlayback(Fragment fragment, ActivityResultLauncher activityResultLauncher, IContentItem contentItem, SucceededVideoUriResult uriResult, Double? playbackProgress, Boolean isAutoPlayAvailable) => StartPlayback(fragment, activityResultLauncher, contentItem, uriResult, null, null, playbackProgress, null, isAutoPlayAvailable);
        public void StartPlayback(Fragment fragment, ActivityResultLauncher activityResultLauncher, IContentItem contentItem, SucceededVideoUriResult uriResult, Double? playbackProgress) => StartPlayback(fragment, activityResultLauncher, contentItem, uriResult, null, null, playbackProgress, null, false);
        public void StartPlayback(Fragment fragment, ActivityResultLauncher activityResultLauncher, IContentItem contentItem, SucceededVideoUriResult uriResult, Int64 playbackPosition, Boolean isAutoPlayAvailable) => StartPlayback(fragment, activityResultLauncher, contentItem, uriResult, null, null, null, playbackPosition, isAutoPlayAvailable);
        public void StartPlayback(Fragment fragment, ActivityResultLauncher activityResultLauncher, IContentItem contentItem, SucceededVideoUriResult uriResult, Int64 playbackPosition) => StartPlayback(fragment, activityResultLauncher, contentItem, uriResult, null, null, null, playbackPosition, false);
        public void StartPlayback(Fragment fragment, ActivityResultLauncher activityResultLauncher, IContentItem contentItem, SucceededVideoUriResult uriResult, Boolean isAutoPlayAvailable) => StartPlayback(fragment, activityResultLauncher, contentItem, uriResult, null, null, null, null, isAutoPlayAvailable);
        public void StartPlayback(Fragment fragment, ActivityResultLauncher activityResultLauncher, IContentItem contentItem, SucceededVideoUriResult uriResult) => StartPlayback(fragment, activityResultLauncher, contentItem, uriResult, null, null, null, null, false);
        public void StartPlayback(Fragment fragment, ActivityResultLauncher activityResultLauncher, IContentItem contentItem, SucceededVideoUriResult uriResult, String indicatorTitle, String indicatorSubtitle, Double? playbackProgress, Boolean isAutoPlayAvailable) => StartPlayback(fragment, activityResultLauncher, contentItem, uriResult, indicatorTitle, indicatorSubtitle, playbackProgress, null, isAutoPlayAvailable);
        public void StartPlayback(Fragment fragment, ActivityResultLauncher activityResultLauncher, IContentItem contentItem, SucceededVideoUriResult uriResult, String indicatorTitle, String indicatorSubtitle, Double? playbackProgress) => StartPlayback(fragment, activityResultLauncher, contentItem, uriResult, indicatorTitle, indicatorSubtitle, playbackProgress, null, false);
        public void StartPlayback(Fragment fragment, ActivityResultLauncher activityResultLauncher, IContentItem contentItem, SucceededVideoUriResult uriResult, String indicatorTitle, String indicatorSubtitle, Int64 playbackPosition, Boolean isAutoPlayAvailable) => StartPlayback(fragment, activityResultLauncher, contentItem, uriResult, indicatorTitle, indicatorSubtitle, null, playbackPosition, isAutoPlayAvailable);
        public void StartPlayback(Fragment fragment, ActivityResultLauncher activityResultLauncher, IContentItem contentItem, SucceededVideoUriResult uriResult, String indicatorTitle, String indicatorSubtitle, Int64 playbackPosition) => StartPlayback(fragment, activityResultLauncher, contentItem, uriResult, indicatorTitle, indicatorSubtitle, null, playbackPosition, false);
        public void StartPlayback(Fragment fragment, ActivityResultLauncher activityResultLauncher, IContentItem contentItem, SucceededVideoUriResult uriResult, String indicatorTitle, String indicatorSubtitle, Boolean isAutoPlayAvailable) => StartPlayback(fragment, activityResultLauncher, contentItem, uriResult, indicatorTitle, indicatorSubtitle, null, null, isAutoPlayAvailable);
        public void StartPlayback(Fragment fragment, ActivityResultLauncher activityResultLauncher, IContentItem contentItem, SucceededVideoUriResult uriResult, String indicatorTitle, String indicatorSubtitle) => StartPlayback(fragment, activityResultLauncher, contentItem, uriResult, indicatorTitle, indicatorSubtitle, null, null, false);
        /// <summary>
        /// Same as the next method with no start position, so playback starts at 0.
        /// </summary>
        public void StartPlayback(Fragment fragment, Download download) => StartPlayback(fragment, download, null);

        /// <summary>
        /// Downloads skip the cast check: playback always opens VideoPlayerActivity, with the
        /// download id and start position in a Bundle under the Arguments extra, rather than going
        /// through an activity result launcher.
        /// </summary>
        public void StartPlayback(Fragment fragment, Download download, Int64? playbackPosition)
        {
            var arguments = new Bundle();
            arguments.SetValue("DownloadId", download.Id);
            arguments.SetValue("CurrentPlaybackPosition", playbackPosition ?? 0);
            var intent = new Intent(fragment.Activity, typeof(VideoPlayerActivity));
            intent.PutExtra("Arguments", arguments);
            fragment.StartActivity(intent);
        }

        /// <summary>
        /// Ends the current cast session with stopCasting set to true; it does nothing when casting
        /// is unavailable or no session exists.
        /// </summary>
        public void StopPlayback(Context context)
        {
            var castContext = GetCastContext(context);

            if (castContext != null && castContext.SessionManager.CurrentCastSession != null)
            {
                castContext.SessionManager.EndCurrentSession(true);
            }
        }

        /// <summary>
        /// Raised by NotifyCreditsStarted.
        /// </summary>
        public event EventHandler HasStartedCredits;
        /// <summary>
        /// Raised by NotifyNextItemAvailable with the item description and the auto-play
        /// description.
        /// </summary>
        public event EventHandler<(String description, String autoPlayDescription)> NextItemAvailable;
    }
}
