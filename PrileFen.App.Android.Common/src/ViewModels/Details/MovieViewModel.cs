/*
 * Movie details screen state. The id, the reauthentication flags, the auto-play start choices and
 * the started-playback markers go through the base class's GetValue and SetValue, keyed by
 * property name. Loaded data such as the tenant, movie, download, watchlist and rental status, the
 * PIN, and the auto-play flag and position are plain properties that exist only on this instance.
 */
using Android.OS;
using PrileFen.App.Android.Common.Services.Downloads;
using PrileFen.App.Common.Services.Vod;
using PrileFen.App.Common.Services.Vod.Videos;

namespace PrileFen.App.Android.Common.ViewModels.Details
{
    public class MovieViewModel : BaseViewModel
    {
        /// <summary>
        /// Parcelable layout manager states of inner lists, keyed by an int chosen by the caller.
        /// Values may be null.
        /// </summary>
        public IDictionary<int, IParcelable?> SavedInnerLayoutManagerStates { get; set; } = new Dictionary<int, IParcelable?>();

        public MovieViewModel(AndroidX.Lifecycle.SavedStateHandle savedStateHandle)
            : base(savedStateHandle) { }

        public string? IdOrUriId
        {
            get => GetValue<string>(nameof(IdOrUriId));
            set => SetValue(nameof(IdOrUriId), value);
        }

        public bool IsInitialized { get; set; }

        public Tenant? Tenant { get; set; }
        
        public Movie? Movie { get; set; }

        public Download? Download { get; set; }

        public bool IsOnWatchlist { get; set; }

        public bool? HasRentalStarted { get; set; }

        // misc view properties

        public bool IsReauthenticatingForPlayback
        {
            // The false passed here is the value returned when the key is absent.
            // HasStartedMoviePlayback and HasStartedTrailerPlayback use the same explicit default.
            get => GetValue(nameof(IsReauthenticatingForPlayback), false);
            set => SetValue(nameof(IsReauthenticatingForPlayback), value);
        }

        public bool IsReauthenticatingForDownload
        {
            get => GetValue(nameof(IsReauthenticatingForDownload), false);
            set => SetValue(nameof(IsReauthenticatingForDownload), value);
        }

        public string? Pin { get; set; }

        // auto-play

        // note: take a look at MovieFragment.SynchronizeViewState for more understanding
        public bool AutoPlay { get; set; }

        /// <summary>
        /// Unlike AutoPlayFromStart and AutoPlayFromLastPosition, this and AutoPlay are plain
        /// properties rather than keyed values.
        /// </summary>
        public long? AutoPlayPlaybackPosition { get; set; }

        public bool AutoPlayFromStart
        {
            get => GetValue<bool>(nameof(AutoPlayFromStart));
            set => SetValue(nameof(AutoPlayFromStart), value);
        }

        public bool AutoPlayFromLastPosition
        {
            get => GetValue<bool>(nameof(AutoPlayFromLastPosition));
            set => SetValue(nameof(AutoPlayFromLastPosition), value);
        }

        // note: take a look at MovieFragment for more understanding
        public bool HasStartedMoviePlayback
        {
            get => GetValue(nameof(HasStartedMoviePlayback), false);
            set => SetValue(nameof(HasStartedMoviePlayback), value);
        }

        // note: take a look at MovieFragment for more understanding
        public bool HasStartedTrailerPlayback
        {
            get => GetValue(nameof(HasStartedTrailerPlayback), false);
            set => SetValue(nameof(HasStartedTrailerPlayback), value);
        }

        // note: take a look at MovieFragment for more understanding
        public string? StartedBonusVideoPlaybackId
        {
            get => GetValue<string>(nameof(StartedBonusVideoPlaybackId));
            set => SetValue(nameof(StartedBonusVideoPlaybackId), value);
        }
    }
}
