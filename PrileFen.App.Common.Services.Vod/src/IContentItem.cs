/*
 * Contract for one piece of catalog content as the app shows it: titles, metadata summaries, text,
 * runtime, five images, a video link, and watchlist and playback state.
 */
using System;

namespace PrileFen.App.Common.Services.Vod
{
    public interface IContentItem
    {
        string Id { get; }

        string FullTitle { get; }
        string ShortTitle { get; }

        string FullMetadataSummary { get; }
        string ShortMetadataSummary { get; }

        string Teaser { get; }
        string Summary { get; }
        TimeSpan? Runtime { get; }

        IContentItemIndicator Indicator { get; }

        JpegImage ThumbnailImage { get; }
        JpegImage TeaserImage { get; }
        JpegImage PortraitCoverImage { get; }
        JpegImage LandscapeCoverImage { get; }
        JpegImage BackgroundImage { get; }
        string VideoUri { get; }

        /// <summary>
        /// The three nullable bools here are the only settable members, so holders can update them
        /// on an existing item without rebuilding it.
        /// </summary>
        bool? IsChangingState { get; set; }

        bool? CanChangeWatchlistState { get; set; }
        bool? IsOnWatchlist { get; set; }
        double? PlaybackProgress { get; }
    }
}
