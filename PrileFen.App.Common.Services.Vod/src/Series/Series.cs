/*
 * Holds the data of one series as an IContentItem: titles, descriptive texts, images, a video
 * address, playback progress and watchlist flags. Only this assembly can set most of its
 * properties, while the three watchlist flags have public setters so any caller can change them
 * after the series is built.
 */
namespace PrileFen.App.Common.Services.Vod.Series
{
    using System;
    using System.Collections.Generic;

    public class Series : IContentItem
    {
        public string OriginalTitle { get; internal set; }

        public string Title { get; internal set; }

        public string Synopsis { get; internal set; }

        public IEnumerable<string> FurtherTitles { get; internal set; }

        public IEnumerable<string> OriginalLanguages { get; internal set; }

        public IEnumerable<string> Awards { get; internal set; }

        public string Id { get; internal set; }

        public string FullTitle { get; internal set; }

        public string ShortTitle { get; internal set; }

        public string FullMetadataSummary { get; internal set; }

        public string ShortMetadataSummary { get; internal set; }

        public string Teaser { get; internal set; }

        public string Summary { get; internal set; }

        /// <summary>
        /// Nullable, so a series without a known running time keeps null rather than a zero span.
        /// </summary>
        public TimeSpan? Runtime { get; internal set; }

        public IContentItemIndicator Indicator { get; internal set; }

        public JpegImage ThumbnailImage { get; internal set; }

        public JpegImage TeaserImage { get; internal set; }

        public JpegImage PortraitCoverImage { get; internal set; }

        public JpegImage LandscapeCoverImage { get; internal set; }

        public JpegImage BackgroundImage { get; internal set; }

        public string VideoUri { get; internal set; }

        public double? PlaybackProgress { get; internal set; }

        /// <summary>
        /// These three nullable flags stay null until some code sets them.
        /// </summary>
        public bool? IsChangingState { get; set; }

        public bool? CanChangeWatchlistState { get; set; }

        public bool? IsOnWatchlist { get; set; }
    }
}
