/*
 * Holds the details of one download as a plain data object, including the ExoPlayer offline
 * DownloadRequest it may carry and an optional license as raw bytes.
 */
using Com.Google.Android.Exoplayer2.Offline;

namespace PrileFen.App.Android.Common.Services.Downloads;

public class Download
{
    public string Id { get; internal set; }

    public bool IsExternal { get; internal set; }

    public string ContentItemId { get; internal set; }

    public string Title { get; internal set; }

    public TimeSpan Runtime { get; internal set; }

    /// <summary>
    /// Unlike most properties here, which only this assembly can set, the two indicator titles and
    /// the start playback position can be set by any caller.
    /// </summary>
    public string? IndicatorTitle { get; set; }

    public string? IndicatorSubtitle { get; set; }

    public string? Summary { get; internal set; }

    public long? StartPlaybackPosition { get; set; }

    public DateTime? ExpirationDateTime { get; internal set; }

    public global::Android.Net.Uri? ThumbnailUri { get; internal set; }

    public double? Progress { get; internal set; }

    public DownloadState State { get; internal set; }

    public DownloadRequest? DownloadRequest { get; internal set; }

    public byte[]? License { get; internal set; }
}
