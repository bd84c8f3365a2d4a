/*
 * Holds the state of an episode details screen: the series, season and episode identifiers, the
 * loaded seasons and episodes, download, watchlist and rental state, auto-play options and
 * playback-started flags. Members with explicit accessors go through the base class's GetValue and
 * SetValue, keyed by their own property name, so renaming one changes its key. The remaining
 * members are plain auto-properties that never pass through those calls.
 */
using System.Collections.Generic;
using AndroidX.Lifecycle;
using Android.OS;
using PrileFen.App.Android.Common.Services.Downloads;
using PrileFen.App.Common.Services.Vod;
using PrileFen.App.Common.Services.Vod.Seasons;
using PrileFen.App.Common.Services.Vod.Videos;

namespace PrileFen.App.Android.Common.ViewModels.Details;

public class EpisodeViewModel(SavedStateHandle savedStateHandle) : BaseViewModel(savedStateHandle)
{
    public string SeriesIdOrUriId
    {
        get => GetValue<string>(nameof(SeriesIdOrUriId));
        set => SetValue(nameof(SeriesIdOrUriId), value);
    }

    public string SeasonIdOrUriId
    {
        get => GetValue<string>(nameof(SeasonIdOrUriId));
        set => SetValue(nameof(SeasonIdOrUriId), value);
    }

    public string EpisodeIdOrUriId
    {
        get => GetValue<string>(nameof(EpisodeIdOrUriId));
        set => SetValue(nameof(EpisodeIdOrUriId), value);
    }

    public bool IsInitialized { get; set; }

    public Tenant Tenant { get; set; }

    public IEnumerable<Season> Seasons { get; set; }

    public Season SelectedSeason { get; set; }

    public IEnumerable<Episode> EpisodesOfSelectedSeason { get; set; }

    public Episode Episode { get; set; }

    public Download Download { get; set; }

    public bool IsOnWatchlist { get; set; }

    /// <summary>
    /// Nullable, so an unassigned value (null) stays distinct from false.
    /// </summary>
    public bool? HasRentalStarted { get; set; }

    /// <summary>
    /// Passes false as an explicit default to GetValue, as do IsReauthenticatingForDownload and the
    /// two playback-started flags below.
    /// </summary>
    public bool IsReauthenticatingForPlayback
    {
        get => GetValue<bool>(nameof(IsReauthenticatingForPlayback), false);
        set => SetValue(nameof(IsReauthenticatingForPlayback), value);
    }

    public bool IsReauthenticatingForDownload
    {
        get => GetValue<bool>(nameof(IsReauthenticatingForDownload), false);
        set => SetValue(nameof(IsReauthenticatingForDownload), value);
    }

    public string Pin { get; set; }

    public bool AutoPlay { get; set; }

    public long? AutoPlayPlaybackPosition { get; set; }

    /// <summary>
    /// GetValue is called here without a default argument, unlike the reauthentication and
    /// playback-started flags.
    /// </summary>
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

    public bool HasStartedEpisodePlayback
    {
        get => GetValue<bool>(nameof(HasStartedEpisodePlayback), false);
        set => SetValue(nameof(HasStartedEpisodePlayback), value);
    }

    public bool HasStartedTrailerPlayback
    {
        get => GetValue<bool>(nameof(HasStartedTrailerPlayback), false);
        set => SetValue(nameof(HasStartedTrailerPlayback), value);
    }

    public string StartedBonusVideoPlaybackId
    {
        get => GetValue<string>(nameof(StartedBonusVideoPlaybackId));
        set => SetValue(nameof(StartedBonusVideoPlaybackId), value);
    }

    /// <summary>
    /// Starts as an empty dictionary, so callers can index or add into it without a null check;
    /// keys are ints and values are parcelable layout manager states.
    /// </summary>
    public IDictionary<int, IParcelable> SavedInnerLayoutManagerStates { get; set; } = new Dictionary<int, IParcelable>();
}
