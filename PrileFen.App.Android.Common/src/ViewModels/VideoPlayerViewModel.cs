/*
 * Holds the video player's state: the URI result, indicator texts, download id, playback position
 * and the autoplay and next-item values go through GetValue and SetValue, while the DRM flag,
 * current window, track flag, preferred languages, roles and bitrate are plain auto-properties
 * held only on this instance.
 */
using PrileFen.App.Common.Services.Vod.Videos;

namespace PrileFen.App.Android.Common.ViewModels
{
    public class VideoPlayerViewModel : BaseViewModel
    {
        #region Constructors

        public VideoPlayerViewModel(AndroidX.Lifecycle.SavedStateHandle savedStateHandle)
            : base(savedStateHandle)
        {
        }

        #endregion

        #region Properties

        /// <summary>
        /// IsAutoPlayAvailable and IsAutoPlayEnabled are stored differently, the first through
        /// SetValue and the second as a plain field, and nothing here keeps them in step.
        /// </summary>
        public bool IsAutoPlayAvailable
        {
            get => GetValue<bool>();
            set => SetValue(value);
        }

        public SucceededVideoUriResult? UriResult
        {
            get => GetValue<SucceededVideoUriResult>();
            set => SetValue(value);
        }

        public string? IndicatorTitle
        {
            get => GetValue<string>();
            set => SetValue(value);
        }

        public string? IndicatorSubtitle
        {
            get => GetValue<string>();
            set => SetValue(value);
        }

        public string? DownloadId
        {
            get => GetValue<string>();
            set => SetValue(value);
        }

        public bool IsDrmUnsupported { get; set; }

        public int CurrentWindow { get; set; }

        public long CurrentPlaybackPosition
        {
            get => GetValue<long>();
            set => SetValue(value);
        }

        public bool HasStartedCredits
        {
            // Passes false to GetValue explicitly, where IsAutoPlayAvailable uses the
            // parameterless GetValue<bool>().
            get => GetValue<bool>(false);
            set => SetValue(value);
        }

        public bool HasShownIndicator
        {
            get => GetValue<bool>(false);
            set => SetValue(value);
        }

        public bool HasNextItem
        {
            get => GetValue<bool>(false);
            set => SetValue(value);
        }

        /// <summary>
        /// Nullable, so null stays distinct from a stored position of 0.
        /// </summary>
        public long? AutoPlayStartedPosition
        {
            get => GetValue<long?>();
            set => SetValue(value);
        }

        public string? NextItemDescription
        {
            get => GetValue<string>();
            set => SetValue(value);
        }

        public string? NextItemAutoPlayDescription
        {
            get => GetValue<string>();
            set => SetValue(value);
        }

        /// <summary>
        /// The track fields from here on are plain auto-properties; the nullable ints stay null
        /// until assigned, which differs from a role or bitrate of 0.
        /// </summary>
        public bool AreTracksInitialized { get; set; }

        public string? PreferredAudioLanguage { get; set; }

        public int? PreferredAudioLanguageRole { get; set; }

        public string? PreferredSubtitleLanguage { get; set; }

        public int? PreferredSubtitleLanguageRole { get; set; }

        public int? PreferredVideoBitrate { get; set; }

        public bool IsAutoPlayEnabled { get; set; }

        #endregion
    }
}
